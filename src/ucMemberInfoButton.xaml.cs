using HiTeach5_Activity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HT_Mate
{
    /// <summary>
    /// ucMemberInfoButton.xaml 的互動邏輯
    /// Member tile of WinClassroomAssistantRC: seat ID, name and photo. A click raises
    /// MbrBtnClickEventArgs to the handler given.
    /// </summary>
    public partial class ucMemberInfoButton : UserControl
    {
        RoutedEventHandler Click;
        MemberInfo mbrInfo;
        bool _isExist = false;
        bool _isSelect = false;

        /// <summary>
        /// A bound member's silhouette turns green; a photo, when there is one, covers it.
        /// </summary>
        public bool isExist
        {
            get { return _isExist; }
            set { _isExist = value; pathMbr.Fill = (SolidColorBrush)new BrushConverter().ConvertFrom(value ? "#67EB90" : "#888888"); }
        }

        public bool isSelect
        {
            get { return _isSelect; }
            set { _isSelect = value; bdrMember.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(value ? "#00ACFF" : "#24272E"); }
        }

        public ucMemberInfoButton(MemberInfo mbrInfo, RoutedEventHandler Click)
        {
            InitializeComponent();
            this.mbrInfo = mbrInfo;
            this.Click = Click;
            resetInfo(mbrInfo.SeatID, mbrInfo.MemberName.DisplayName);
            isExist = mbrInfo.BindMemberState == EBindMemberStateType.Exist;
        }

        public MemberInfo getMemberInfo()
        {
            return mbrInfo;
        }

        /// <summary>
        /// Also reloads the photo from TeacherAssistant's cache, which may have filled since.
        /// </summary>
        public void resetInfo(int seatID, string mbrName)
        {
            tbSeatID.Text = seatID.ToString();
            tbMbrName.Text = mbrName;
            ibPhoto.ImageSource = TeacherAssistant.getStudentImgSrc(seatID.ToString());
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Click?.Invoke(this, new MbrBtnClickEventArgs(this));
        }
    }
}
