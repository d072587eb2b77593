/*
 * Shows one class or course as a selectable tile with a member count and an optional view-roster
 * badge. The constructor builds the title and count texts and stores the counts, name and
 * callback. Loaded then shows or hides the roster badge. A grid mouse-up passes Name in
 * IES5BtnEventArgs to the callback, while the roster border's mouse-up only sets isViewRoster.
 * Each setSelect call clears that flag. Ies5ExtraInfo is a plain string property bag, and a new
 * one is created for each tile.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static HT_ARM.HiTeachMultiLang;
using HT_Remote;
using HT_ARM;

namespace HT_Mate
{
    /// <summary>
    /// ucIES5ClassInfoBtn.xaml 的互動邏輯
    /// </summary>
    public partial class ucIES5ClassInfoBtn : UserControl
    {
        /// <summary>
        /// Invoked on a grid mouse-up; when null, the click is ignored.
        /// </summary>
        private RoutedEventHandler Click;
        public Ies5ExtraInfo ies5ExtraInfo;

        public bool isSelect
        {
            get { return _isSelect; }
            set { _isSelect = value; setSelect(value); }
        }

        public void setStuListId(string stuListId, bool isSchoolClass = false)
        {
            // An empty id is stored as null, so getStuListId returns null for both "" and null.
            if (String.IsNullOrEmpty(stuListId)) this.stuListId = null;
            else this.stuListId = stuListId;
            if (isSchoolClass)
            {
                // School classes show the badge with a localized label on a Chartreuse background.
                bdrSubStu.Visibility = Visibility.Visible;
                tbSubStuID.Text = mlARM.GetUIString("UISTRINGITEM005309");
                bdrSubStu.Background = System.Windows.Media.Brushes.Chartreuse;
            }
            else
            {
                tbSubStuID.Text = "";
                // Hidden, not Collapsed, so the badge keeps its layout space while invisible.
                bdrSubStu.Visibility = Visibility.Hidden;
            }

        }

        public void setSelect(bool b)
        {
            // Every selection change, on or off, resets the roster flag set by Border_MouseUp.
            isViewRoster = false;

            if (b)
            {
                // When selected, the title uses the BackGroundSelected resource as its text
                // colour, matching the roster badge's background.
                tbIes5ClassInfo.Foreground = (Brush)Resources["BackGroundSelected"];
                bdrViewRoster.Background = (Brush)Resources["BackGroundSelected"];
                tbViewRoster.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#24272E"));
            }
            else
            {
                tbIes5ClassInfo.Foreground = (Brush)Resources["ForeGroundMain"];
                bdrViewRoster.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#4d5360"));
                tbViewRoster.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#f2f2f2"));
            }
        }

        public string getStuListId()
        {
            return stuListId;
        }
        public subjectInfo sbjInfo { get; set; }
        public courseDetailInfo corsDetInfo { get; set; }
        public courseInfo corsInfo { get; set; }
        public classInfo clsInfo { get; set; }
        public classDetail clsDet { get; set; }
        public localGroupInfo lGI { get; set; }

        private bool _isSelect = false;
        Brush defTbForeground = Brushes.White;
        string stuListId = null;
        public string classID { get; set; }
        public string className { get; set; }
        public int stuCnt { get; set; }
        public int grpCnt { get; set; }
        public string scope { get; set; }
        /// <summary>
        /// Set true only by Border_MouseUp and set back to false by setSelect.
        /// </summary>
        public bool isViewRoster = false;
        /// <summary>
        /// Read in UserControl_Loaded to show or hide the view-roster badge.
        /// </summary>
        bool isRosterSupport = true;
        public ucIES5ClassInfoBtn(string btnName, string className, string courseName, int stuCnt, int grpCnt, RoutedEventHandler Click, 
            bool isRosterSupport = true)
        {
            InitializeComponent();
            this.isRosterSupport = isRosterSupport;
            ies5ExtraInfo = new Ies5ExtraInfo();
            // A course "Math" with class "7A" gives "Math - 7A"; an empty or null course gives
            // just "7A".
            if (String.IsNullOrEmpty(courseName)) tbIes5ClassInfo.Text = className;
            else tbIes5ClassInfo.Text = courseName + " - " + className;
            this.Click = Click;
            this.Name = btnName;
            // The count line is a localized label, a colon and stuCnt, e.g. 25 becomes
            // "<label>:25"; grpCnt is stored but not shown.
            tbIes5ClassMemberInfo.Text = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005005") + ":" + stuCnt.ToString();
            this.grpCnt = grpCnt;
            this.stuCnt = stuCnt;
            this.className = className;
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without roster support, the badge is Hidden and keeps its space, so tiles stay
            // aligned.
            if (isRosterSupport)
            {
                bdrViewRoster.Visibility = Visibility.Visible;
                tbViewRoster.Text = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005905");
            }
            else bdrViewRoster.Visibility = Visibility.Hidden;
        }

        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Reports the tile by Name, the btnName given to the constructor.
            IES5BtnEventArgs ie5Args = new IES5BtnEventArgs(this.Name);
            if (Click != null) Click.Invoke(sender, ie5Args);
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isViewRoster = true;
        }
    }
    
    
    /// <summary>
    /// All properties start as null; the tile creates an empty instance, and the owner fills it in.
    /// </summary>
    public class Ies5ExtraInfo
    {
        public string school_period_now { get; set; }
        public string school_now { get; set; }
        public string scope { get; set; }
        public string stuListId { get; set; }
        public string idSubject { get; set; }
        public string idCourse { get; set; }
        public string gradeid { get; set; }
        public string courseName { get; set; }
    }
}
