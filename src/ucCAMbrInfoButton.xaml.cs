/*
 * A WPF tile for one class member that shows its seat number and name with one of three layouts: a
 * points counter, a read-only score, or a photo with attendance state. The constructor stores the
 * member record and the mode flags, and UserControl_Loaded later fills the texts and picks the
 * layout, with canIntegral taking priority over isShowScore. In points mode a click on the tile
 * adds a point and the minus area removes one. In attendance mode a click cycles the attendance
 * state; no click changes anything once TeacherAssistant.isClassFinished is set. setExist,
 * resetPic and UserControl_Loaded each rebuild the photo area, first asking
 * TeacherAssistant.getStudentImgSrc for an image keyed by seat number.
 */
using HiTeach5_Activity;
using static HT_ARM.HiTeachMultiLang;
using HT_Utils;
using ProgLibUIControl;
using System;
using HT_DBTools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace HT_Mate
{
    /// <summary>
    /// ucCAMbrInfoButton.xaml 的互動邏輯
    /// </summary>
    public partial class ucCAMbrInfoButton : UserControl
    {
        RoutedEventHandler Click;

        BitmapImage bi = null;
        /// <summary>
        /// Member record taken from extMi; the click handlers read and write its Score and
        /// MemberAttendState directly on this object.
        /// </summary>
        MemberInfo mbrInfo;
        /// <summary>
        /// Group whose Score is added to the shown points when ucCAIntegral.isAddGroupScore is set;
        /// stays null when the tile has no group.
        /// </summary>
        GroupInfo grpInfo = null;
        /// <summary>
        /// Wrapper record; score mode reads its InteractScore.
        /// </summary>
        extMemberInfo extMi;
        /// <summary>
        /// Copied from the member at construction and replaced by resetInfo or resetPic; SeatID is
        /// also the key for the student image lookup.
        /// </summary>
        int SeatID = 0;
        String MbrName = "";
        bool _isExist = false;
        /// <summary>
        /// Points mode, fixed at construction; when true it wins over isShowScore in every handler.
        /// </summary>
        bool canIntegral = false;
        bool _isSelect = false;

        /// <summary>
        /// Localized labels are read once per tile, when the field initializers run before the
        /// constructor body.
        /// </summary>
        String MLAttendStateAttended =
        mlARM.GetUIString("UISTRINGITEM006001");

        String MLAttendStateAbsent =
        mlARM.GetUIString("UISTRINGITEM006002");

        String MLAttendStateOff_Sick =
        mlARM.GetUIString("UISTRINGITEM006615");

        String MLAttendStateOff_Personal =
        mlARM.GetUIString("UISTRINGITEM006614");

        String MLAttendStateOff_Official =
        mlARM.GetUIString("UISTRINGITEM006613");

        /// <summary>
        /// Defaults to true, so a tile shows the score layout unless showMemberType(false) is
        /// called before it loads.
        /// </summary>
        bool isShowScore = true;

        /// <summary>
        /// Setting the value rebuilds the photo at once through setExist; reading only returns the
        /// stored flag.
        /// </summary>
        public bool isExist
        {
            set
            {
                _isExist = value;
                setExist(value);
            }
            get
            {
                return _isExist;
            }
        }

        public void setBI(BitmapImage bi)
        {
            this.bi = bi;
        }

        /// <summary>
        /// Picks the photo in order: the seat-number image, then the MemberPhoto path, then a
        /// resource drawing chosen by b. A found seat image also gets a grey frame. MemberPhoto
        /// must be an absolute path or URI, because new Uri(string) rejects a relative one.
        /// </summary>
        private void setExist(bool b)
        {
            Border bd = new Border();
            bd.CornerRadius = new CornerRadius(6, 6, 6, 6);
            bd.BorderThickness = new Thickness(1);
            bd.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#24272E");
            
            ImageBrush ib = new ImageBrush();
            ib.ImageSource = TeacherAssistant.getStudentImgSrc(this.SeatID.ToString());
            String photoPath = this.mbrInfo.MemberPhoto;
            if (ib.ImageSource == null)
            {
                if (String.IsNullOrEmpty(photoPath))
                {
                    if (b)
                        ib.ImageSource = this.Resources["MbrExistDrawingImage"]as ImageSource;
                    else
                        ib.ImageSource = this.Resources["MbrDefaultDrawingImage"] as ImageSource;
                }
                else
                {
                    ib.ImageSource = new BitmapImage(new Uri(photoPath));
                }
            }
            else
            { 
                bd.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#888888");
            }
            bd.Background = ib;

            uiElement.setUniformFillRate(bd, gMbrImgBrush, ib.ImageSource.Height, ib.ImageSource.Width);
            // Clearing before adding keeps only the newest photo border in the grid.
            gMbrImgBrush.Children.Clear();
            gMbrImgBrush.Children.Add(bd);

            // The attendance label and colours belong only to the attendance layout, so they are
            // refreshed only there.
            if(!isShowScore)
                showAttendSts();
        }

        public bool isSelect
        {
            set
            {
                _isSelect = value;
                setSelect(value);
            }
            get
            {
                return _isSelect;
            }
        }

        /// <summary>
        /// Blue frame when selected, dark frame when not. showAttendSts and UserControl_Loaded also
        /// set bdrMember's frame, so whichever runs last decides the colour.
        /// </summary>
        private void setSelect(bool b)
        {
            SolidColorBrush sb;

            if (b)
            {
                sb = (SolidColorBrush)new BrushConverter().ConvertFrom("#00ACFF");
                bdrMember.BorderBrush = sb;
            }
            else
            {
                sb = (SolidColorBrush)new BrushConverter().ConvertFrom("#24272E");
                bdrMember.BorderBrush = sb;
            }

        }

        /// <summary>
        /// Needs mbrInfo.mbemberInfo and its MemberName to be non-null. It only stores values; the
        /// UI texts are filled later by UserControl_Loaded.
        /// </summary>
        public ucCAMbrInfoButton(extMemberInfo mbrInfo, RoutedEventHandler Click, bool canIntegral = false, GroupInfo grpInfo = null)
        {
            InitializeComponent();
            this.canIntegral = canIntegral;
            this.extMi = mbrInfo;
            this.mbrInfo = mbrInfo.mbemberInfo;
            this.SeatID = mbrInfo.mbemberInfo.SeatID;
            this.MbrName = mbrInfo.mbemberInfo.MemberName.DisplayName;

            this.Click = Click;
            if (grpInfo != null)
                this.grpInfo = grpInfo;
        }

        public MemberInfo getMemberInfo()
        {
            return mbrInfo;
        }

        public int getSeatID()
        {
            return SeatID;
        }

        public String getName()
        {
            return MbrName;
        }

        /// <summary>
        /// Updates the fields and both text blocks at once but leaves the picture alone; resetPic
        /// handles the picture.
        /// </summary>
        public void resetInfo(int seatID, String mbrName)
        {
            SeatID = seatID;
            MbrName = mbrName;

            tbSeatID.Text = SeatID.ToString();
            tbMbrName.Text = MbrName;
        }

        /// <summary>
        /// Changes SeatID first, then replaces the picture only when an image exists for the new
        /// seat. Otherwise the old picture stays while SeatID already holds the new number.
        /// </summary>
        public void resetPic(int seatID)
        {
            SeatID = seatID;
            ImageBrush ib = new ImageBrush();
            ib.ImageSource = TeacherAssistant.getStudentImgSrc(this.SeatID.ToString());
            if (ib.ImageSource != null)
            {
                Border bd = new Border();
                bd.CornerRadius = new CornerRadius(6, 6, 6, 6);
                bd.BorderThickness = new Thickness(1);
                bd.Background = ib;
                uiElement.setUniformFillRate(bd, gMbrImgBrush, ib.ImageSource.Height, ib.ImageSource.Width);
                gMbrImgBrush.Children.Clear();
                gMbrImgBrush.Children.Add(bd);
            }
        }

        /// <summary>
        /// Lets callers redraw the points total from the current member and group scores.
        /// </summary>
        public void showScoreWGrp()
        {
            showDynaScore();
        }

        /// <summary>
        /// Only stores the flag. UserControl_Loaded reads it to choose the layout, and setExist
        /// reads it later, so calling this after load does not switch the layout.
        /// </summary>
        public void showMemberType(bool isShowScore)
        {
            this.isShowScore = isShowScore;
        }

        /// <summary>
        /// Green with the attended label for Attend, amber for the three leave states, and red with
        /// the absent label for Unspecified and any other value, such as Absent or UnCall, through
        /// the shared default.
        /// </summary>
        private void showAttendSts()
        {
            switch (mbrInfo.MemberAttendState)
            {
                case EAttendState.Attend:
                    tbAttendSts.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#67EB90");
                    bdrMember.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#67EB90");
                    bdrSeatID.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#67EB90");
                    tbAttendSts.Text = MLAttendStateAttended;
                    break;
                case EAttendState.Off_Official:
                    tbAttendSts.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC95F");
                    bdrMember.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC95F");
                    bdrSeatID.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC95F");
                    tbAttendSts.Text = MLAttendStateOff_Official;
                    break;
                case EAttendState.Off_Personal:
                    tbAttendSts.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC95F");
                    bdrMember.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC95F");
                    bdrSeatID.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC95F");
                    tbAttendSts.Text = MLAttendStateOff_Personal;
                    break;
                case EAttendState.Off_Sick:
                    tbAttendSts.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC95F");
                    bdrMember.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC95F");
                    bdrSeatID.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC95F");
                    tbAttendSts.Text = MLAttendStateOff_Sick;
                    break;
                default:
                case EAttendState.Unspecified:
                    tbAttendSts.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FD5763");
                    bdrMember.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FD5763");
                    bdrSeatID.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FD5763");
                    tbAttendSts.Text = MLAttendStateAbsent;
                    break;
            }
        }

        /// <summary>
        /// Fills the texts and then chooses the layout: points mode with the minus button,
        /// otherwise the score or attendance layout by isShowScore. In every layout it then builds
        /// the photo.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbSeatID.Text = SeatID.ToString();
            tbMbrName.Text = MbrName;

            if (canIntegral)
            {
                tbAttendSts.Visibility = Visibility.Collapsed;
                tbScoreBig.Visibility = Visibility.Visible;
                tbScoreBig.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC56A");
                gMbrImgBrush.Visibility = Visibility.Collapsed;
                gridMinus.Visibility = Visibility.Visible;
                showDynaScore();
            }
            else
            {
                if(isShowScore)
                {
                    tbAttendSts.Visibility = Visibility.Collapsed;
                    tbScoreBig.Visibility = Visibility.Visible;
                    tbScoreBig.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#F2F2F2");
                    gMbrImgBrush.Visibility = Visibility.Collapsed;
                    // -9999 marks a member with no score and shows "--". Otherwise "0.#" keeps at
                    // most one decimal, so 7.0 shows "7" and 7.46 shows "7.5".
                    if (extMi.InteractScore == -9999)
                        tbScoreBig.Text = "--";
                    else
                        tbScoreBig.Text = string.Format("{0:0.#}", extMi.InteractScore);
                    gridMinus.Visibility = Visibility.Collapsed;
                    bdrMember.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#1EAFFC");
                    bdrSeatID.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#1eacf5");
                }
                else
                {
                    tbScoreBig.Visibility = Visibility.Collapsed;
                    gMbrImgBrush.Visibility = Visibility.Visible;
                    tbAttendSts.Visibility = Visibility.Visible;
                    showAttendSts();
                }
            }

            // The photo is built even when gMbrImgBrush is collapsed. Without a seat image, the
            // fallback drawing is chosen by BindMemberState; unlike setExist, this path does not
            // try MemberPhoto.
            Border bd = new Border();
            bd.CornerRadius = new CornerRadius(6, 6, 6, 6);
            bd.BorderThickness = new Thickness(1);

            ImageBrush ib = new ImageBrush();
            ib.ImageSource = TeacherAssistant.getStudentImgSrc(this.SeatID.ToString());
            if (ib.ImageSource == null)
            {
                if (mbrInfo.BindMemberState == EBindMemberStateType.Exist)
                    ib.ImageSource = this.Resources["MbrExistDrawingImage"] as ImageSource;
                else
                    ib.ImageSource = this.Resources["MbrDefaultDrawingImage"] as ImageSource;
            }
            else
            {
                bd.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#888888");
            }
            bd.Background = ib;

            uiElement.setUniformFillRate(bd, gMbrImgBrush, ib.ImageSource.Height, ib.ImageSource.Width);
            gMbrImgBrush.Children.Clear();
            gMbrImgBrush.Children.Add(bd);

            // On a primary screen 1100 units wide or narrower, the tile content is shrunk to 92%.
            if (System.Windows.SystemParameters.PrimaryScreenWidth <= 1100)
            {
                g1.RenderTransform = new ScaleTransform(0.92, 0.92);
            }
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Points mode adds one point with no upper limit. Attendance mode advances the state.
        /// Score mode ignores the click.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(!TeacherAssistant.isClassFinished)
            {
                if (canIntegral)
                {
                    mbrInfo.Score = mbrInfo.Score + 1;
                    showDynaScore();
                }
                else
                {
                    if(!isShowScore)
                    {
                        // The cycle is Absent → Attend → Off_Official → Off_Personal → Off_Sick →
                        // Absent.
                        if (mbrInfo.MemberAttendState == EAttendState.Absent)
                            mbrInfo.MemberAttendState = EAttendState.Attend;
                        else if (mbrInfo.MemberAttendState == EAttendState.Attend)
                            mbrInfo.MemberAttendState = EAttendState.Off_Official;
                        else if (mbrInfo.MemberAttendState == EAttendState.Off_Official)
                            mbrInfo.MemberAttendState = EAttendState.Off_Personal;
                        else if (mbrInfo.MemberAttendState == EAttendState.Off_Personal)
                            mbrInfo.MemberAttendState = EAttendState.Off_Sick;
                        else if (mbrInfo.MemberAttendState == EAttendState.Off_Sick)
                            mbrInfo.MemberAttendState = EAttendState.Absent;
                        // This is a separate check after the chain. The chain never produces
                        // Unspecified or UnCall (roll call's "not yet called"), so only a student
                        // who started out in one of them is moved straight to Attend.
                        if (mbrInfo.MemberAttendState == EAttendState.Unspecified || mbrInfo.MemberAttendState == EAttendState.UnCall)
                            mbrInfo.MemberAttendState = EAttendState.Attend;

                        // Redraws the label and colours for the new state.
                        showAttendSts();
                    }
                }
            }
        }

        /// <summary>
        /// The shown total is the member score plus, when ucCAIntegral.isAddGroupScore is set and a
        /// group exists, the group score. Member 3 with group 5 shows "8"; with the flag off or no
        /// group it shows "3".
        /// </summary>
        void showDynaScore()
        {
            int grpScore = 0;
            if (ucCAIntegral.isAddGroupScore)
            {
                if (grpInfo != null) 
                    grpScore = grpInfo.Score;
            }
            tbScoreBig.Text = (mbrInfo.Score + grpScore).ToString();
        }

        /// <summary>
        /// Only acts in points mode. The score stops at 0: a click at 0 leaves it at 0 but still
        /// redraws.
        /// </summary>
        private void gridMinus_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (canIntegral)
            {
                if(mbrInfo.Score > 0)
                    mbrInfo.Score = mbrInfo.Score - 1;
                showDynaScore();
                // Handled, so the tile's own click (which adds a point) does not follow.
                e.Handled = true;
            }
        }
    }
}
