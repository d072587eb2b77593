/*
 * Shows a class roll call: a row of group buttons led by an "All" button, a wrap panel of member
 * buttons for the chosen group, and a QR code box with the channel, PIN and visitor link. On load,
 * showGrps lays out the groups and counts their rows, and that count sets both the top of the
 * member area and the QR box margin. While loaded, the control listens to TeacherAssistant's
 * binding, answering and picture notices, and updates the matching shown buttons on the UI thread;
 * it unsubscribes on unload. Clicking the QR area toggles it and redraws the members, while the
 * chart button saves a PNG of g2, hands it to the owning window and closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.IO;
using HiTeach5_Activity;
using HiTeach5_Activity.IRS;
using HiTeach5_Activity.Manage.Class_Announce;
using HT_ARM;
using HT_Bridge;
using ProgLibUIControl;

namespace HT_Mate
{
    public partial class ucCARollCall : UserControl
    {
        /// <summary>
        /// Owning assistant window: closed by the exit text and after the chart snapshot, and used
        /// to raise the file paste event with the saved image.
        /// </summary>
        private WinClassroomAssistant winCA;
        /// <summary>
        /// Static, so the layout chosen by the last toggle outlasts this instance and is reapplied
        /// on the next load. A value of 1 shows the QR box with the member area at 360; any other
        /// value hides the box and moves the members to 12.
        /// </summary>
        private static int vb = 1;

        /// <summary>
        /// Raised only through RaiseFilePasteEvent below, which passes the file paths and collate
        /// options through unchanged.
        /// </summary>
        public event OnFilePasteEventHandler OnImagePasteEvent;
        public delegate void OnFilePasteEventHandler(List<string> filePaths, bool isCollate, ECollateType eCollateType, List<SimpleMemberInfo> memberInfoList, double scale = 1);

        /// <summary>
        /// When ci is null, the first class of TeacherAssistant.H5AI.ClassList is used, so that
        /// list must hold at least one class.
        /// </summary>
        public ucCARollCall(WinClassroomAssistant winCA, ClassItem ci = null)
        {
            InitializeComponent();
            this.winCA = winCA;
            if(ci== null) this.ci = TeacherAssistant.H5AI.ClassList[0];
            else this.ci = ci;
        }

        #region "屬性變數宣告"  ---------------------------------
        /// <summary>
        /// Fallback until Window_Loaded reads the control's real DPI scale; it is passed to the
        /// auto resize of tbVizit.
        /// </summary>
        double pixelsPerDip = 1.25;
        /// <summary>
        /// IsMouseDown, ui, uc and rect hold drag state that the mouse and key handlers below test
        /// and clear.
        /// </summary>
        bool IsMouseDown = false;          
        bool isCtrlDown = false;  
        private UIElement ui = null;
        private Control uc = null;          
        private Rectangle rect = null;        
        /// <summary>
        /// Windows that are hidden, not closed, when Ctrl is released during a drag.
        /// </summary>
        private List<Window> _dragdropWinList = new List<Window>();
        private List<VisualBrush> vbList = new List<VisualBrush>();
        private bool isSameMbr = false;
        private List<ucCAGrpInfoButton> ucGroupInfoButtonList = new List<ucCAGrpInfoButton>();  //目前群組按鈕
        /// <summary>
        /// Replaced by a new list on each showGrpMbrs call, so notices reach only the buttons of
        /// the group now shown.
        /// </summary>
        private List<ucCAMbrInfoButton> ucMbrBtnsCurrList = new List<ucCAMbrInfoButton>();      //目前成員按鈕
        /// <summary>
        /// Top margin of the member scroll area, set by showGrps just below the last group row.
        /// </summary>
        double topMbr = 0;

        ClassItem ci = null;
        /// <summary>
        /// Group button pitch; Window_Loaded reduces it to 142 by 48 on narrow screens.
        /// </summary>
        double groupBtnWidth = 151;
        double groupBtnHeight = 52;
        /// <summary>
        /// Each member cell in panelMember is this size plus 16 by 12 of spacing, giving 174 by 86
        /// by default.
        /// </summary>
        double memberBtnWidth = 158;
        double memberBtnHeight = 74;
        /// <summary>
        /// Gap added for each group row when computing topMbr; it becomes 10 on narrow screens.
        /// </summary>
        int topVar = 12;
        /// <summary>
        /// Group last clicked, or the "All" group made by showGrps. It lets a reset or a layout
        /// toggle redraw the same group.
        /// </summary>
        GroupInfo currGroupInfo = null;
        #endregion

        #region "成員圖片擷圖宣告"  ---------------------------------
        /// <summary>
        /// Sequential layout keeps X then Y as two 32-bit integers in declared order, the same
        /// shape as a Win32 POINT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };
        /// <summary>
        /// Ratio of 96 to the device DPI, set in Window_Loaded; it stays 1 when the control has no
        /// presentation source.
        /// </summary>
        double rateX = 1;
        double rateY = 1;
        #endregion

        /// <summary>
        /// Starts at 1, and showGrps adds one per row, so it ends as the number of group rows plus
        /// one. For example, one row gives 2 and two rows give 3.
        /// </summary>
        int rowCnt = 1;
        /// <summary>
        /// Left margin of the member area: 360 beside the QR box, 12 when the box is hidden.
        /// </summary>
        int mbrAreaLeft = 360;
        int iVz = 1;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Read before tbVizit's SizeChanged is hooked, so the first resize already uses the
            // real scale.
            pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            tbVizit.SizeChanged += Tb_SizeChanged;

            resetAllUnCall();
            // showGrps adds to rowCnt from its current value. Without this reset, each reload
            // would push the members and the QR box one row lower.
            topMbr = 0; rowCnt = 1;
            // showGrps also adds the group buttons again, so the last load's leave gridMain,
            // which holds the QR box as well.
            foreach (ucCAGrpInfoButton btn in ucGroupInfoButtonList) gridMain.Children.Remove(btn);
            ucGroupInfoButtonList.Clear();

            tbNameList.Text = ci.ClassName;
            tbNameListLbl.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005852");
            
            // Reapplies the layout kept in the static vb from the last toggle.
            if (vb == 1)
            {
                vb1.Visibility = Visibility.Visible;
                vb2.Visibility = Visibility.Hidden;
                gridQrCodeBox.Visibility = Visibility.Visible;
                mbrAreaLeft = 360;
            }
            else
            {
                vb1.Visibility = Visibility.Hidden;
                vb2.Visibility = Visibility.Visible;
                gridQrCodeBox.Visibility = Visibility.Hidden;
                mbrAreaLeft = 12;
            }

            // Subscribed on each load and removed in UserControl_Unloaded, so a load/unload pair
            // leaves no handler behind.
            TeacherAssistant.ReciveBinding += memberBindingHappen;
            TeacherAssistant.ReciveAnswering += memberAnsweringHappen;
            TeacherAssistant.PicLoaded += PicLoadedHappen;

            var source = PresentationSource.FromVisual(this);

            double pixelsPerX, pixelsPerY;
            if (source != null)
            {
                // At 150% scaling M11 is 1.5, so pixelsPerX is 144 and rateX is 96 / 144, about
                // 0.67.
                pixelsPerX = 96 * source.CompositionTarget.TransformToDevice.M11;
                pixelsPerY = 96 * source.CompositionTarget.TransformToDevice.M22;

                rateX = 96 / pixelsPerX;
                rateY = 96 / pixelsPerY;
            }

            // PrimaryScreenWidth is in device-independent units. At 1100 or less only the group
            // buttons and row gap shrink; member button sizes stay.
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            if (screenWidth <= 1100)
            {
                groupBtnWidth = 142;
                groupBtnHeight = 48;
                topVar = 10;
            }

            // Must run before showGrpMbrs, which reads topMbr, and before the QR margin below,
            // which reads rowCnt.
            showGrps();
            showGrpMbrs(0);
            // Shows the bound count over the class size, such as "12 / 30".
            tbAttendStatus.Text = TeacherAssistant.getBindingCount() + " / " + ci.MembersList.Count;            
            ImageSource ims = TeacherAssistant.getQrCodeImgSource();
            tbPinChannel.Text = TeacherAssistant.ChannelCode + " : " + TeacherAssistant.PinCode;
            tbVizit.Text = TeacherAssistant.vizitorML;
            cbVizitor.IsChecked = Bridge_Controller.GetAllowVisitor();
            tbURL.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005842") + " "+ TeacherAssistant.vizitUrl;
            tbAttSts.Text= HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005925");
            // Without a QR image source, the brush keeps whatever image it already had.
            if (ims != null) ImgBrushQrCodeBig.ImageSource = ims;
            // One group row (rowCnt 2) puts the QR box at top 92, two rows at 124, and three or
            // more at 156, so each extra row adds 32.
            if (rowCnt > 3) gridQrCodeBox.Margin = new Thickness(8, 156, 0, 0);
            else if (rowCnt > 2) gridQrCodeBox.Margin = new Thickness(8, 124, 0, 0);
            else gridQrCodeBox.Margin = new Thickness(8, 92, 0, 0);

        }


        #region "事件宣告"   -----------------------------------------  

        /// <summary>
        /// The notice text is either "grOUP:" followed by a group ID for a group binding, or a seat
        /// number for a member.
        /// </summary>
        private void memberBindingHappen(object sender, RoutedEventArgs e)
        {
            string inString = ((IES5BtnEventArgs)e).Text;

            // The prefix test is case-sensitive, so only this exact spelling counts as a group
            // notice; any other text is treated as a seat number.
            if(inString.StartsWith("grOUP:"))
            {
                // For example "grOUP:3" gives "3", which is compared with each group button's
                // GroupID.
                string groupID = inString.Replace("grOUP:", "");
                // The notice may come from another thread, so the group list is read on the UI
                // thread, where showGrps fills it.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    foreach (ucCAGrpInfoButton  btn in ucGroupInfoButtonList)
                    {                    
                        if (btn.getGroupInfo().GroupID == groupID)
                        {
                            btn.setIsBinded(true);                        
                        }
                    }
                }));
            }
            else
            {
                // This loop runs on the caller's thread, and each match queues its own action
                // capturing that iteration's btn and mi. Only members with a button in the current
                // group view change state here.
                foreach (ucCAMbrInfoButton btn in ucMbrBtnsCurrList)
                {
                    MemberInfo mi = btn.getMemberInfo();
                    if (mi.SeatID.ToString() == inString)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                        {
                            tbAttendStatus.Text = TeacherAssistant.getBindingCount() + " / " + ci.MembersList.Count;
                            mi.MemberAttendState = EAttendState.Attend;
                            btn.resetInfo(mi.SeatID, mi.MemberName.DisplayName);
                            btn.isExist = true;                                       
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// The whole handler runs on the UI thread at idle priority, and the count text is
        /// refreshed even when no shown button matches.
        /// </summary>
        private void memberAnsweringHappen(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                tbAttendStatus.Text = TeacherAssistant.getBindingCount() + " / " + ci.MembersList.Count;

                string inString = ((IES5BtnEventArgs)e).Text;

                foreach (ucCAMbrInfoButton btn in ucMbrBtnsCurrList)
                {
                    MemberInfo mi = btn.getMemberInfo();
                    if (mi.SeatID.ToString() == inString)
                    {
                        // A member already marked Attend keeps its button untouched, so repeated
                        // answers don't redraw it.
                        if (mi.MemberAttendState != EAttendState.Attend)
                        {
                            tbAttendStatus.Text = TeacherAssistant.getBindingCount() + " / " + ci.MembersList.Count;
                            mi.MemberAttendState = EAttendState.Attend;
                            btn.resetInfo(mi.SeatID, mi.MemberName.DisplayName);
                            btn.isExist = true;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Refreshes the picture of the first shown button whose seat matches the loaded picture;
        /// break stops after it.
        /// </summary>
        private void PicLoadedHappen(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                foreach (ucCAMbrInfoButton btn in ucMbrBtnsCurrList)
                {
                    string seatID = ((PicLoadedEventArgs)e).SeatID;
                    MemberInfo mi = btn.getMemberInfo();
                    if (mi.SeatID.ToString() == seatID)
                    {
                        btn.resetPic(mi.SeatID);
                        break;
                    }
                }
            }));
        }

        #endregion

        #region "群組按鍵處理"   -------------------------------------
        /// <summary>
        /// Buttons are matched by GroupID: each match is selected and shows its members, and all
        /// others are deselected.
        /// </summary>
        private void Group_Click(GroupInfo groupInfo)
        {
            foreach (ucCAGrpInfoButton btn in ucGroupInfoButtonList)
            {
                if (groupInfo.GroupID == btn.getGroupInfo().GroupID)
                {
                    btn.isSelect = true;
                    // GroupIndex 0 is the "All" button, which shows every member.
                    showGrpMbrs(groupInfo.GroupIndex);
                }
                else btn.isSelect = false;
            }            
        }

        private void btnGroup_Click(object sender, RoutedEventArgs e)
        {
            // Saved so resetAllAttendSta and the QR toggle can redraw this same group later.
            currGroupInfo = ((GroupClickEventArgs)e).groupInfo;
                        
            Group_Click(currGroupInfo);
        }
        #endregion

        #region "成員按鍵處理"   -------------------------------------
        private void btnMbr_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region "私有自訂功能"   --------------------------------------
        /// <summary>
        /// Lays out Count + 1 buttons, seven per row. Index 0 is a built "All" group with GroupID
        /// "0" and the class's member count; the rest are ci.GroupsList in order. A group whose
        /// GroupID appears in TeacherAssistant.BindingGroupInfoList starts marked as bound. The
        /// method also sets rowCnt and topMbr for the member area.
        /// </summary>
        private void showGrps()
        {
            double thisLeft = 0;
            double thisTop = 0;
            int Count = ci.GroupsList.Count;
            int col = 0;

            for (int i = 0; i <= Count; ++i)
            {
                // The position comes from the place in the current row. With the default width,
                // the fourth button (col 3) sits at 453.
                thisLeft = (0 + groupBtnWidth) * (col);
                if (i==0)
                {
                    string groupName = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM001304");
                    GroupInfo gi = new GroupInfo()
                    {
                        GroupID = "0",
                        GroupName = groupName,
                        MemberCount = ci.MembersList.Count                        
                    };

                    ucCAGrpInfoButton btn = new ucCAGrpInfoButton(gi, new RoutedEventHandler(btnGroup_Click),false);
                    btn.AllowDrop = false;
                    btn.isSelect = true;
                    btn.Margin = new Thickness(thisLeft, thisTop, 0, 0);
                    btn.showGrpInfo(false);
                    gridMain.Children.Add(btn);
                    ucGroupInfoButtonList.Add(btn);
                    // Only set when nothing was chosen before, so a group clicked earlier in this
                    // instance is kept across reloads.
                    if (currGroupInfo == null) currGroupInfo = gi;
                }
                else
                {
                    ucCAGrpInfoButton btn = new ucCAGrpInfoButton(ci.GroupsList[i - 1], new RoutedEventHandler(btnGroup_Click),false);
                    btn.Margin = new Thickness(thisLeft, thisTop, 0, 0);
                    btn.showGrpInfo(true);
                    btn.isSelect = false;
                    foreach (GroupInfo gi in TeacherAssistant.BindingGroupInfoList)
                        if (gi.GroupID == btn.getGroupInfo().GroupID) btn.setIsBinded(true);
                    
                    gridMain.Children.Add(btn);
                    ucGroupInfoButtonList.Add(btn);
                }

                ++col;
                // After the seventh button, the next one starts a new row at column 0, one
                // groupBtnHeight lower; the topVar gap is not added between group rows.
                if (col >= 7)
                {
                    ++rowCnt;
                    col = 0;
                    thisTop = 0 + (groupBtnHeight) * (rowCnt - 1);
                }
            }
            // With five groups, six buttons fill one row and col ends at 6, so rowCnt becomes 2
            // and topMbr = 2 + (52 + 12) × 1 = 66. With six groups the row fills exactly and col
            // is 0, so rowCnt stays 2 and topMbr = 52 + 12 = 64.
            if (col > 0)
            {
              
                ++rowCnt;
                topMbr = 2 + (groupBtnHeight + topVar) * (rowCnt - 1);
            }
            else topMbr = 0 + thisTop + topVar;
        }
            
        /// <summary>
        /// The argument is compared with each member's GroupIndex, not with a GroupID, and 0
        /// selects every member of the class. The scroll area is repositioned from mbrAreaLeft and
        /// topMbr first, so a layout toggle takes effect on redraw.
        /// </summary>
        private void showGrpMbrs(int groupID)    
        {
            ucMbrBtnsCurrList = new List<ucCAMbrInfoButton>();

            panelMember.ItemWidth = 16 + memberBtnWidth;
            panelMember.ItemHeight = 12 + memberBtnHeight;

            scrolviewrMbr.Margin = new Thickness(mbrAreaLeft, topMbr - 0, 0, 0);
            
            // Each MemberInfo is wrapped for its button. If wrapping throws, the message is shown
            // and the loop goes on to the next member.
            DisposableList<extMemberInfo> memberInfoList = new DisposableList<extMemberInfo>();
            
            if (groupID == 0)
            {
                foreach (MemberInfo mi in ci.MembersList)
                {
                    extMemberInfo exmi = null;
                    try
                    {
                        exmi = new extMemberInfo()
                        {
                            mbemberInfo = mi
                        };
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    memberInfoList.Add(exmi);
                }
                
            }
            else
            {
                foreach (MemberInfo mi in ci.MembersList)
                {
                    if (groupID == mi.GroupIndex)
                    {
                        extMemberInfo exmi = null;
                        try
                        {
                            exmi = new extMemberInfo()
                            {
                                mbemberInfo = mi
                            };
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                        memberInfoList.Add(exmi);
                    }
                }               
            }

            int Count = memberInfoList.Count;
            // Old buttons are removed before the new ones are added, so the panel holds only the
            // chosen group.
            panelMember.Children.Clear();
            for (int i = 0; i < Count; i++)
            {
                ucCAMbrInfoButton btn = new ucCAMbrInfoButton(memberInfoList[i], new RoutedEventHandler(btnMbr_Click), false);

                panelMember.Children.Add(btn);


                btn.showMemberType(false);
                ucMbrBtnsCurrList.Add(btn);
            }
        }
        
        /// <summary>
        /// Only members still in Default become UnCall; members already Attend or UnCall keep their
        /// state.
        /// </summary>
        public void resetAllUnCall()
        {
            foreach (MemberInfo mem in ci.MembersList)
            {
                if (mem.MemberAttendState == EAttendState.Default) mem.MemberAttendState = EAttendState.UnCall;
            }
        }

        /// <summary>
        /// Like resetAllUnCall, but Default members become Attend instead.
        /// </summary>
        public void resetAllAttend()
        {
            foreach (MemberInfo mem in ci.MembersList)
            {
                if (mem.MemberAttendState == EAttendState.Default) mem.MemberAttendState = EAttendState.Attend;                
            }
        }

        /// <summary>
        /// Overwrites every member's state, not only Default ones, after resetting the binding
        /// count. Group_Click then rebuilds the shown buttons so they pick up the new state. It
        /// needs currGroupInfo, which showGrps sets on load.
        /// </summary>
        public void resetAllAttendSta(EAttendState attSts)
        {
            TeacherAssistant.resetBindingCount();
            foreach (MemberInfo mem in ci.MembersList)
            {
                mem.MemberAttendState = attSts;                
            }
            Group_Click(currGroupInfo);
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                tbAttendStatus.Text = TeacherAssistant.getBindingCount() + " / " + ci.MembersList.Count;
            }));
        }
        #endregion

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Removes the handlers added in Window_Loaded, so TeacherAssistant notices stop reaching
        /// this control after it leaves the tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            TeacherAssistant.ReciveBinding -= memberBindingHappen;
            TeacherAssistant.ReciveAnswering -= memberAnsweringHappen;
            TeacherAssistant.PicLoaded -= PicLoadedHappen;
        }

        #region "Icon, button 處理區"   -------------------------------
        private void Icon_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }
        private void Icon_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }
        private void TextBlockExit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            winCA.Close();
        }

        #region "最下方兩個按鈕處理"
        private void GridConfirm_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// Ends a drag on release only when a control is being dragged; it removes no rectangle.
        /// </summary>
        private void g1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown && uc != null)
            {
                IsMouseDown = false;
            }
        }
        /// <summary>
        /// Leaving g1 during a drag cancels it: the rectangle is removed, mouse capture is released
        /// and rect is cleared.
        /// </summary>
        private void g1_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && ui != null)
            {
                IsMouseDown = false;
                g1.Children.Remove(rect);
                Mouse.Capture(null);
                rect = null;
            }
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) isCtrlDown = true;
        }
        /// <summary>
        /// Releasing either Ctrl key ends a drag in progress, releasing capture and hiding every
        /// drag window in the list.
        /// </summary>
        private void Grid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                isCtrlDown = false;
                if (IsMouseDown && uc != null)
                {                    
                    IsMouseDown = false;                    
                    Mouse.Capture(null);                   
                    foreach (Window w in _dragdropWinList) w.Hide();
                }
            }
        }
        #endregion
        private void Grid0_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Every left button release inside this grid flips the QR box and stores the choice in the
        /// static vb. The current group's members are then redrawn at the new left margin.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (gridQrCodeBox.Visibility == Visibility.Hidden)
            {
                vb = 1;

                vb1.Visibility = Visibility.Visible;
                vb2.Visibility = Visibility.Hidden;
                gridQrCodeBox.Visibility = Visibility.Visible;
                mbrAreaLeft = 360;
            }
            else
            {
                vb = 2;

                vb1.Visibility = Visibility.Hidden;
                vb2.Visibility = Visibility.Visible;
                gridQrCodeBox.Visibility = Visibility.Hidden;
                mbrAreaLeft = 12;
            }
            showGrpMbrs(currGroupInfo.GroupIndex);
        }

        private void pieChartBtn_Click(object sender, RoutedEventArgs e)
        {
            doPieChart();
        }

        /// <summary>
        /// The file name comes from a 12-hour "hhmmss" clock, so 2:05:09 PM gives "020509.png" in
        /// the _hiteach5_temp folder under the temp path. The snapshot is handed to winCA with
        /// scale 0.75 before that window closes.
        /// </summary>
        public void doPieChart()
        {
            string sFile = System.IO.Path.GetTempPath() + "_hiteach5_temp\\" +
                DateTime.Now.ToString("hhmmss") +
                ".png";

            CaptureVisualToFile(g2, sFile);
            winCA.RaiseFilePasteEvent(new List<string>() { sFile }, false, ECollateType.NORMAL, null, 0.75);
            winCA.Close();
        }

        /// <summary>
        /// Passes the arguments to OnImagePasteEvent unchanged; with no subscriber it does nothing.
        /// </summary>
        public void RaiseFilePasteEvent(List<String> fileList, bool isCollate = false, ECollateType eCollateType = ECollateType.NORMAL,
                                     List<SimpleMemberInfo> memberInfoList = null, double scale = 1.0)
        {
            if (this.OnImagePasteEvent != null) this.OnImagePasteEvent(fileList, isCollate, eCollateType, memberInfoList, scale);
        }

        /// <summary>
        /// targetVisual must be connected to a presentation source, because its device transform
        /// supplies the capture DPI. The folder is created when missing, and FileMode.Create
        /// replaces any file of the same name.
        /// </summary>
        public void CaptureVisualToFile(Visual targetVisual, String fileName)
        {
            String dir = System.IO.Path.GetDirectoryName(fileName);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            Matrix m = (PresentationSource.FromVisual(targetVisual)).CompositionTarget.TransformToDevice;
            // A device transform of 1.25 gives 120 DPI on each axis.
            double pixelsPerX = m.M11 * 96;
            double pixelsPerY = m.M22 * 96;

            MemoryStream ms = GrabSnapshotStream(targetVisual, pixelsPerX, pixelsPerY);
            using (ms)
            {
                // Rewinds the stream, because the PNG encoder leaves it at the end; the bytes are
                // then copied one by one into the file.
                ms.Position = 0;
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    for (int i = 0; i < ms.Length; i++)
                        fs.WriteByte((byte)ms.ReadByte());
                    fs.Close();
                }
                ms.Close();
            }
        }

        // 取 digram 的 transparent 版
        private MemoryStream GrabSnapshotStream(Visual targetVisual, double dpiX, double dpiY)
        {
            // Renders the visual, encodes the result as a single-frame PNG, and returns the stream
            // positioned after the written data.
            RenderTargetBitmap bmp = CaptureVisualToBitmapSource(targetVisual, dpiX, dpiY);
            PngBitmapEncoder bitmapEncoder = new PngBitmapEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(bmp));
            var ms = new MemoryStream();
            bitmapEncoder.Save(ms);
            return ms;
        }

        private static RenderTargetBitmap CaptureVisualToBitmapSource(Visual targetVisual, double dpiX, double dpiY)
        {
            // The pixel size is the bounds times DPI / 96, so 400 by 300 units at 120 DPI give a
            // 500 by 375 bitmap.
            var bounds = VisualTreeHelper.GetDescendantBounds(targetVisual);
            var size = bounds.Size;

            RenderTargetBitmap bmp = new RenderTargetBitmap(
                (int)(size.Width * dpiX / 96), (int)(size.Height * dpiY / 96), dpiX, dpiY, PixelFormats.Pbgra32);

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                VisualBrush brush = new VisualBrush(targetVisual);
                // A 70% opaque black rounded rectangle with a corner radius of 15 is drawn first.
                // The visual is then painted over it through a VisualBrush, so the PNG has a dark
                // translucent backing behind the content.
                drawingContext.DrawRoundedRectangle(new SolidColorBrush() { Color = Colors.Black, Opacity = 0.7 }, null, new Rect(new System.Windows.Point(), size), 15, 15);
                drawingContext.DrawRectangle(brush, null, new Rect(new System.Windows.Point(), size));
            }

            bmp.Render(drawingVisual);
            return bmp;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void tbURL_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Copies TeacherAssistant.QrUrl followed by a line break to the clipboard, then shows a
        /// localized notice through AutoClosingMessageBox with 2688 passed as its third argument.
        /// </summary>
        private void GridCopyUrl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            StringBuilder vizi = new StringBuilder("");
            vizi.Append(TeacherAssistant.QrUrl  + System.Environment.NewLine);
            string att = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005805");
            string copyText = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005808");

            System.Windows.Clipboard.SetDataObject(vizi.ToString());
            AutoClosingMessageBox.Show(copyText, att, 2688);
        }

        /// <summary>
        /// Sends the checkbox state to Bridge_Controller, then reloads the box from
        /// GetAllowVisitor, so it shows the setting now in effect rather than just the click.
        /// </summary>
        private void cbVizitor_Click(object sender, RoutedEventArgs e)
        {
            bool ckOn = cbVizitor.IsChecked == true;
            if (ckOn == true) Bridge_Controller.ChangeAllowVisitor(true);
            else Bridge_Controller.ChangeAllowVisitor(false);
            cbVizitor.IsChecked = Bridge_Controller.GetAllowVisitor();
        }

        private void Tb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Hooked to tbVizit in Window_Loaded; the pixelsPerDip read there is passed to
            // TbAutoReSize with the other values as given.
            TextBlock tb = (TextBlock)sender;
            tb.TbAutoReSize(20, 13,2, pixelsPerDip);
        }
    }
}
