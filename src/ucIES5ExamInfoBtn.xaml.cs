/*
 * A WPF user control that shows one exam's summary (start and end dates, a localized type label,
 * student count and name) and passes mouse clicks to a handler supplied by its creator. The
 * constructor fills the text blocks once from the exam data and keeps that data in a public field.
 * isSelect stores the selection flag and repaints the control through setSelect, which takes its
 * brushes from the control's resources. A mouse-up on the grid calls the stored handler with
 * IES5BtnEventArgs that carry the control's Name, so the receiver tells buttons apart by the
 * btnName given at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static HT_ARM.HiTeachMultiLang;


namespace HT_Mate
{
    /// <summary>
    /// ucIES5ExamInfoBtn.xaml 的交互逻辑
    /// </summary>
    public partial class ucIES5ExamInfoBtn : UserControl
    {
        RoutedEventHandler Click;
        bool _isSelect = false;

        public HT_Remote.examInfo examInfo;

        public bool isSelect
        {
            get
            {
                return _isSelect;
            }
            set
            {
                _isSelect = value;
                // Every set repaints, even when the value has not changed; calling setSelect
                // directly changes the colours but leaves _isSelect as it was.
                setSelect(value);
            }
        }
        public void setSelect(bool b)
        {

            if (b)
            {
                tbIes5ClassInfo.Foreground = (Brush)Resources["BackGroundSelected"];
                gridEvalue.Background = (Brush)Resources["ItemBackgroundColorSelected"];
            }
            else
            {
                tbIes5ClassInfo.Foreground = (Brush)Resources["ForeGroundMain"];
                // Transparent as in XAML: a null background would not take clicks.
                gridEvalue.Background = Brushes.Transparent;
            }
        }
        Brush defTbForeground = Brushes.White;
        public ucIES5ExamInfoBtn(string btnName, HT_Remote.examInfo examInfo, RoutedEventHandler Click)
        {
            InitializeComponent();
            // This Name is the identifier passed back to the click handler in IES5BtnEventArgs.
            this.Name = btnName;
            this.Click = Click;


            this.tbIes5ExamDTFr.Text = mlARM.GetUIString("UISTRINGITEM005010", null) + ":  " + examInfo.dtStart.ToString("yyyy-MM-dd");
            this.tbIes5ExamDTTo.Text = mlARM.GetUIString("UISTRINGITEM005011", null) + ":  " + examInfo.dtEnd.ToString("yyyy-MM-dd");
            // A type other than these three leaves tbIes5ExamType with its existing text, because
            // no branch sets it.
            if (examInfo.type == "regular")
                this.tbIes5ExamType.Text = mlARM.GetUIString("UISTRINGITEM005012", null) + ":  " + mlARM.GetUIString("UISTRINGITEM005014", null);
            else if (examInfo.type == "simulation")
                this.tbIes5ExamType.Text = mlARM.GetUIString("UISTRINGITEM005012", null) + ":  " + mlARM.GetUIString("UISTRINGITEM005015", null);
            else if (examInfo.type == "normal")
                this.tbIes5ExamType.Text = mlARM.GetUIString("UISTRINGITEM005012", null) + ":  " + mlARM.GetUIString("UISTRINGITEM005016", null);

            this.tbIes5ExamStdCnt.Text = mlARM.GetUIString("UISTRINGITEM005013", null) + ":  " + examInfo.stuCount.ToString();
            this.tbIes5ClassInfo.Text = examInfo.name;
            this.examInfo = examInfo;
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }


        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            IES5BtnEventArgs ibea = new IES5BtnEventArgs(this.Name);
            // When the control was built with a null handler, clicks are ignored.
            if (this.Click != null)
                this.Click(sender, ibea);
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }
    }
}
