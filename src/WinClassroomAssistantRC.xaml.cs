/*
 * Shows one classroom's groups as a grid of buttons and the chosen group's members in a wrapping
 * panel, next to a large QR code that a click can swap for a smaller image view. From Loaded until
 * Closing the window listens to TeacherAssistant.ReciveBinding and marks group or member buttons
 * as bound when notices arrive. Loaded must call showGrps before showGrpMbrs, because showGrps
 * computes rowCnt and topMbr, which place the member area and the QR code. Mouse and key handlers
 * share drag and selection state that deSelAll resets. The pie chart button renders g2 to a
 * temporary PNG, hands its path to OnImagePasteEvent subscribers and closes the window.
 */
using HiTeach5_Activity;
using HiTeach5_Activity.IRS;
using HiTeach5_Activity.Manage.Class_Announce;
using HT_ARM;
using HT_Share;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace HT_Mate
{
    public partial class WinClassroomAssistantRC : System.Windows.Window
    {

        /// <summary>
        /// Last member button clicked, set by btnMbr_Click and passed as the drag data in
        /// g1_MouseMove.
        /// </summary>
        private ucMemberInfoButton mbrCurr;
        /// <summary>
        /// Press, Ctrl and drag state read by the g1 and Grid key handlers; deSelAll sets all of
        /// these flags back to false.
        /// </summary>
        private bool IsMouseDown = false;
        private bool isCtrlDown = false;
        private UIElement ui = null;
        private Control uc = null;
        private Rectangle rect = null;
        /// <summary>
        /// Drag helper windows; Ctrl release only hides them, while deSelAll closes them and starts
        /// a new list.
        /// </summary>
        private List<System.Windows.Window> _dragdropWinList = new List<System.Windows.Window>();
        private List<VisualBrush> vbList = new List<VisualBrush>();
        private bool isSameMbr = false;
        /// <summary>
        /// Group buttons in creation order; the first is the all-members entry added by showGrps.
        /// </summary>
        List<ucGroupInfoButton> ucGroupInfoButtonList = new List<ucGroupInfoButton>();
        /// <summary>
        /// Selected member buttons; deSelAll unselects each one and replaces the list.
        /// </summary>
        private List<ucMemberInfoButton> ucMbrBtnSelList = new List<ucMemberInfoButton>();
        /// <summary>
        /// Buttons of the group now shown, rebuilt by showGrpMbrs and searched when a seat binding
        /// notice arrives.
        /// </summary>
        private List<ucMemberInfoButton> ucMbrBtnsCurrList = new List<ucMemberInfoButton>();
        /// <summary>
        /// Top offset of the member scroll area, computed by showGrps from the number of group
        /// rows.
        /// </summary>
        private double topMbr = 0;
        ClassItem ci = null;
        /// <summary>
        /// Group button size, reduced to 142 by 48 in Loaded when the primary screen is at most
        /// 1100 wide.
        /// </summary>
        double groupBtnWidth = 151;
        double groupBtnHeight = 52;
        double memberBtnWidth = 158;
        double memberBtnHeight = 74;
        /// <summary>
        /// Gap between the group rows and the member area; 10 on small screens.
        /// </summary>
        int topVar = 12;
        /// <summary>
        /// Group whose members are shown; showGrps sets it to the all-members entry if none was
        /// chosen yet.
        /// </summary>
        GroupInfo currGroupInfo = null;
        /// <summary>
        /// Ratio of 96 to the window's DPI, for example 0.667 at 144 DPI; stays 1 if no
        /// presentation source exists at load.
        /// </summary>
        double rateX = 1;
        double rateY = 1;
        /// <summary>
        /// Starts at 1 and is incremented by showGrps, so after it runs the value is one more than
        /// the number of full rows of seven, plus one for a partial row.
        /// </summary>
        int rowCnt = 1;
        /// <summary>
        /// Left edge of the member area: 360 leaves room for the large QR code, 12 is used when the
        /// QR code is hidden.
        /// </summary>
        int mbrAreaLeft = 360;
        /// <summary>
        /// Static, so the QR or image mode chosen in one window carries over to the next one
        /// opened: 1 shows the QR code, 2 shows the image view.
        /// </summary>
        static int vb = 1;


        #region constructor
        /// <summary>
        /// A null class makes the window show the first entry of TeacherAssistant.H5AI.ClassList.
        /// </summary>
        public WinClassroomAssistantRC(ClassItem ci = null)
        {
            InitializeComponent();
            if (ci == null)
                this.ci = TeacherAssistant.H5AI.ClassList[0];
            else
                this.ci = ci;
        }
        #endregion

        #region Events        
        /// <summary>
        /// Sets the labels, applies the saved QR or image mode, subscribes to binding notices,
        /// builds the group and member buttons, then places the QR code according to the row count.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            tbNameList.Text = ci.ClassName;
            tbNameListLbl.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005852");

            if (vb == 1) //current 會顯示 QRCode，then show vb1, hide vb2
            {
                vb1.Visibility = Visibility.Visible;
                vb2.Visibility = Visibility.Hidden;
                gridQrCodeBig.Visibility = Visibility.Visible;
                mbrAreaLeft = 360;
            }
            else
            {
                //current Image button ，then show vb2, hide vb1
                vb1.Visibility = Visibility.Hidden;
                vb2.Visibility = Visibility.Visible;
                gridQrCodeBig.Visibility = Visibility.Hidden;
                mbrAreaLeft = 12;
            }

            // Removed in Window_Closing, so a closed window no longer takes the binding notices.
            TeacherAssistant.ReciveBinding += memberBindingHappen;

            // TransformToDevice.M11 is device pixels per DIP, so 1.5 gives 144 DPI and a rate of
            // 96 / 144 = 0.667.
            var source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                var dpiX = 96.0 * source.CompositionTarget.TransformToDevice.M11;
                var dpiY = 96.0 * source.CompositionTarget.TransformToDevice.M22;
                rateX = (96.0 / dpiX);
                rateY = (96.0 / dpiY);
            }

            // Small screens get g1 scaled to 92 percent and smaller group buttons; this must
            // happen before showGrps lays the buttons out.
            if (System.Windows.SystemParameters.PrimaryScreenWidth <= 1100)
            {
                g1.RenderTransform = new System.Windows.Media.ScaleTransform(0.92, 0.92);
                groupBtnWidth = 142;
                groupBtnHeight = 48;
                topVar = 10;
            }

            // Shows all members first; index 0 selects the whole MembersList.
            showGrps();
            showGrpMbrs(0);

            // When no QR image is available, the brush keeps its default source.
            ImageSource iSource = TeacherAssistant.getQrCodeImgSource();
            if (iSource != null) ImgBrushQrCodeBig.ImageSource = iSource;

            // More group rows push the QR code down; 8 groups make 9 buttons, two rows, rowCnt 3,
            // so the top margin is 176.
            if (rowCnt > 3) gridQrCodeBig.Margin = new Thickness(8, 184, 0, 0);
            else if (rowCnt > 2) gridQrCodeBig.Margin = new Thickness(8, 176, 0, 0);
            else            gridQrCodeBig.Margin = new Thickness(8, 152, 0, 0);
        }

        /// <summary>
        /// Text is either "grOUP:" followed by a group ID, or a seat ID; only buttons of the group
        /// now shown can be updated for a seat.
        /// </summary>
        private void memberBindingHappen(object sender, RoutedEventArgs e)
        {
            string grpOrStuID = ((IES5BtnEventArgs)e).Text;
            if (grpOrStuID.StartsWith("grOUP:"))
            {
                string groupID = grpOrStuID.Replace("grOUP:", "");
                // Like the member branch, this goes through the dispatcher, so the group list is
                // read on the UI thread, where showGrps fills it.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (ucGroupInfoButton uc in ucGroupInfoButtonList)
                    {
                        if (uc.getGroupInfo().GroupID == groupID)
                        {
                            uc.setIsBinded(true);
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
            else
            {
                // This loop runs on the raising thread; only the button update is posted to the UI
                // thread at idle priority.
                foreach (ucMemberInfoButton btn in ucMbrBtnsCurrList)
                {
                    MemberInfo mi = btn.getMemberInfo();
                    // Seat IDs are compared as text, and every button with that seat is updated.
                    if (mi.SeatID.ToString() == grpOrStuID)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            btn.resetInfo(mi.SeatID, mi.MemberName.DisplayName);//DisplayName
                            btn.isExist = true;
                        }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                    }
                }
            }
        }


        /// <summary>
        /// Selects the matching group button, unselects the rest, rebuilds the member panel for
        /// that group, then clears member selection and closes drag windows.
        /// </summary>
        private void Group_Click(GroupInfo groupInfo)
        {
            foreach (ucGroupInfoButton uc in ucGroupInfoButtonList)
            {
                if (groupInfo.GroupID == uc.getGroupInfo().GroupID)
                {
                    uc.isSelect = true;
                    showGrpMbrs(groupInfo.GroupIndex);
                }
                else uc.isSelect = false;

            }

            deSelAll();

        }


        private void btnGroup_Click(object sender, RoutedEventArgs e)
        {
            // Stored so a QR mode toggle can rebuild the same group's members.
            currGroupInfo = ((GroupClickEventArgs)e).groupInfo;
            Group_Click(currGroupInfo);
        }



        /// <summary>
        /// Lists are replaced with new ones rather than cleared, after each selected button is
        /// unselected and each drag window closed.
        /// </summary>
        private void deSelAll()
        {
            IsMouseDown = false;
            isCtrlDown = false;
            isSameMbr = false;

            if (ucMbrBtnSelList.Count > 0)
            {
                foreach (ucMemberInfoButton uc in ucMbrBtnSelList) uc.isSelect = false;
                ucMbrBtnSelList = new List<ucMemberInfoButton>();
            }

            vbList = new List<VisualBrush>();
            isSameMbr = false;

            if (_dragdropWinList.Count > 0)
            {
                foreach (System.Windows.Window win in _dragdropWinList)
                {
                    win.Close();
                }
                _dragdropWinList = new List<System.Windows.Window>();
            }
        }

        //single click on a member
        private void btnMbr_Click(object sender, RoutedEventArgs e)
        {
            mbrCurr = ((MbrBtnClickEventArgs)e).mbrInfoButton;
        }

        /// <summary>
        /// Lays out one extra button before the class groups for all members, seven per row with no
        /// gap between rows, and derives topMbr. Three groups give four buttons in one row, rowCnt
        /// 2 and topMbr = 2 + (52 + 12) × 1 = 66.
        /// </summary>
        void showGrps()
        {
            double left = 0;
            double top = 0;
            int ttl = ci.GroupsList.Count;
            int col = 0;
            // The upper bound is inclusive because index 0 is the all-members button, so
            // GroupsList entries sit at i - 1.
            for (int i = 0; i <= ttl; i++)
            {
                left = groupBtnWidth * col;
                if (i == 0)
                {
                    string unGroup = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM001304");
                    GroupInfo gi = new GroupInfo
                    {
                        GroupID = "0",
                        GroupName = unGroup,
                        MemberCount = ci.MembersList.Count
                    };
                    ucGroupInfoButton uc = new ucGroupInfoButton(gi, this.btnGroup_Click, false);
                    uc.AllowDrop = false;
                    uc.isSelect = true;
                    uc.Margin = new Thickness(left, top, 0, 0);
                    uc.showMbrs(true);
                    gridMain.Children.Add(uc);
                    ucGroupInfoButtonList.Add(uc);
                    if (currGroupInfo == null) currGroupInfo = gi;
                }
                else
                {

                    ucGroupInfoButton uc = new ucGroupInfoButton(ci.GroupsList[i - 1], this.btnGroup_Click, false);
                    uc.Margin = new Thickness(left, top, 0, 0);
                    uc.showMbrs(true);
                    uc.isSelect = false;
                    // Groups already bound before the window opened start out marked as bound.
                    foreach (GroupInfo gi in TeacherAssistant.BindingGroupInfoList)
                        if (gi.GroupID == uc.getGroupInfo().GroupID) uc.setIsBinded(true);
                    gridMain.Children.Add(uc);
                    ucGroupInfoButtonList.Add(uc);
                }
                col++;
                // Wraps after seven buttons and moves the next row down by one button height.
                if (col >= 7)
                {
                    rowCnt++;
                    col = 0;
                    top = 0 + groupBtnHeight * (rowCnt - 1);
                }
            }
            // With a partial last row, rowCnt counts it. With exactly seven buttons, top is
            // already 52, so topMbr becomes 52 + 12 = 64.
            if (col > 0)
            {
                rowCnt++;
                topMbr = 2 + (groupBtnHeight + topVar) * (rowCnt - 1);
            }
            else topMbr = top + topVar;
        }

        /// <summary>
        /// The argument is a position, not an ID: 0 shows every class member, n shows GroupsList[n
        /// - 1]. The panel and the current button list are rebuilt from scratch.
        /// </summary>
        void showGrpMbrs(int groupID)
        {
            ucMbrBtnsCurrList = new List<ucMemberInfoButton>();
            // Each cell adds padding to the button, giving 174 by 86.
            panelMember.ItemWidth = 16 + memberBtnWidth;
            panelMember.ItemHeight = 12 + memberBtnHeight;
            // Re-applied on every call, so a QR mode change takes effect when the members are
            // rebuilt.
            scrolviewrMbr.Margin = new Thickness(mbrAreaLeft, topMbr, 0, 0);
            DisposableList<MemberInfo> members = null;
            if (groupID == 0)
            {
                members = ci.MembersList;
            }
            else
            {
                // GroupIndex is the 1-based position in GroupsList.
                members = ci.GroupsList[groupID - 1].MemberList;
            }
            int count = members.Count;
            panelMember.Children.Clear();
            for (int i = 0; i < count; i++)
            {
                ucMemberInfoButton uc = new ucMemberInfoButton(members[i], this.btnMbr_Click);
                panelMember.Children.Add(uc);
                ucMbrBtnsCurrList.Add(uc);
            }
        }

        /// <summary>
        /// Unsubscribing stops a closed window from receiving binding notices.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            TeacherAssistant.ReciveBinding -= memberBindingHappen;
        }
        private void Icon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void Icon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Cursor = System.Windows.Input.Cursors.Arrow;
        }


        private void TextBlockExit_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void GridConfirm_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// DoDragDrop blocks until the drop finishes, offering the last clicked member as a move.
        /// </summary>
        private void g1_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && uc != null)
            {
                var data = mbrCurr;
                isDrag = true;

                System.Windows.DragDrop.DoDragDrop((e.Source as DependencyObject), data, System.Windows.DragDropEffects.Move);
            }
        }

        private bool isDrag = false;

        private void g1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown && uc != null)
            {
                IsMouseDown = false;
            }
        }

        /// <summary>
        /// Leaving g1 during a press ends it, removes the selection rectangle and releases mouse
        /// capture.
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
        /// Releasing Ctrl during a press ends the press and releases capture; drag windows are
        /// hidden, not closed.
        /// </summary>
        private void Grid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                isCtrlDown = false;

                if (IsMouseDown)
                {
                    if (uc != null)
                    {
                        IsMouseDown = false;
                        Mouse.Capture(null);
                        foreach (System.Windows.Window win in _dragdropWinList)
                        {
                            win.Hide();
                        }
                    }
                }
            }
        }

        private void Grid0_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            deSelAll();
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Swaps between QR and image mode, saves the choice in the static vb, and rebuilds the
        /// current group's members so the new left margin applies.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (gridQrCodeBig.Visibility == Visibility.Hidden)
            {
                //current is IMAGE button, then will change to QRCode
                vb = 1;
                vb1.Visibility = Visibility.Visible;
                vb2.Visibility = Visibility.Hidden;
                gridQrCodeBig.Visibility = Visibility.Visible;
                mbrAreaLeft = 360;
            }
            else
            {
                //current is QRCODE already, then will change to IMAGE
                vb = 2;
                vb1.Visibility = Visibility.Hidden;
                vb2.Visibility = Visibility.Visible;
                gridQrCodeBig.Visibility = Visibility.Hidden;
                mbrAreaLeft = 12;
            }

            showGrpMbrs(currGroupInfo.GroupIndex);
        }

        #endregion

        /// <summary>
        /// The file name is the 12-hour clock time, for example 020509.png at 14:05:09, in a
        /// _hiteach5_temp folder under the temp path; an existing file of that name is overwritten.
        /// </summary>
        private void pieChartBtn_Click(object sender, RoutedEventArgs e)
        {
            string path = System.IO.Path.GetTempPath() + "_hiteach5_temp"+ "\\" + DateTime.Now.ToString("hhmmss") +".png";
            CaptureVisualToFile(g2, path);

            // Passes one file, not collated, with 0.75 scale and no members; subscribers run
            // before the window closes.
            RaiseFilePasteEvent(new List<string> { path }, false, ECollateType.blackone, null, 0.75);
            this.Close();
        }


        /// <summary>
        /// Signature of OnImagePasteEvent subscribers; scale defaults to 1.
        /// </summary>
        public delegate void OnFilePasteEventHandler(List<string> filePaths, bool isCollate, ECollateType eCollateType, List<SimpleMemberInfo> memberInfoList, double scale = 1);
        /// <summary>
        /// 當己按下 Original、Shadow、Blackone、Takeall Button 時，所發生的 Event
        /// </summary>
        public event OnFilePasteEventHandler OnImagePasteEvent;

        /// <summary>
        /// 發生此 Event，用來通知 Callabck 接收端，己接收到要處理的相簿影像
        /// </summary>
        public void RaiseFilePasteEvent(List<string> fileList, bool isCollate = false, ECollateType eCollateType = ECollateType.blackone, List<SimpleMemberInfo> memberInfoList = null, double scale = 1)
        {
            // With no subscribers nothing is raised, though any captured file stays on disk.
            if (OnImagePasteEvent != null)
                OnImagePasteEvent.Invoke(fileList, isCollate, eCollateType, memberInfoList, scale);
        }

        /// <summary>
        /// The visual must be shown in a window: its presentation source supplies the DPI, and a
        /// null source fails at CompositionTarget. The directory is created when missing.
        /// </summary>
        public void CaptureVisualToFile(Visual targetVisual, string fileName)
        {
            var targetDirectory = System.IO.Path.GetDirectoryName(fileName);
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            var source = PresentationSource.FromVisual(targetVisual);
            var matrix = source.CompositionTarget.TransformToDevice;

            var dpiX = matrix.M11 * 96;
            var dpiY = matrix.M22 * 96;

            using (var snapshotStream = GrabSnapshotStream(targetVisual, dpiX,dpiY))
            {
                snapshotStream.Position = 0;
                // Create truncates, so an older, longer file with this name leaves no bytes after
                // the new PNG.
                using (var fileStream = new FileStream(fileName, FileMode.Create))
                {
                    // Copies the whole PNG from position 0, one byte at a time.
                    for (int i = 0; i < snapshotStream.Length; i++)
                    {
                        fileStream.WriteByte((byte)snapshotStream.ReadByte());
                    }
                }
            }
        }

        /// <summary>
        /// Encodes the rendered bitmap as a single-frame PNG in memory; the caller disposes the
        /// stream.
        /// </summary>
        private MemoryStream GrabSnapshotStream(Visual targetVisual, double dpiX, double dpiY)
        {
            var snapshot = CaptureVisualToBitmapSource(targetVisual, dpiX, dpiY);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(snapshot));

            var snapshotStream = new MemoryStream();
            encoder.Save(snapshotStream);

            return snapshotStream;
        }

        /// <summary>
        /// Bitmap pixels are DIP size scaled by DPI, so 400 by 300 at 144 DPI gives 600 by 450. A
        /// 70 percent black rounded rectangle with radius 15 is drawn under the visual, so
        /// transparent parts come out dark.
        /// </summary>
        private static BitmapSource CaptureVisualToBitmapSource(Visual targetVisual, double dpiX, double dpiY)
        {
            Rect boundsOf = VisualTreeHelper.GetDescendantBounds(targetVisual);
            Size s = boundsOf.Size;

            var snapshot = new RenderTargetBitmap((int)(s.Width * dpiX / 96),
                                                  (int)(s.Height * dpiY / 96),
                                                  dpiX,
                                                  dpiY,
                                                  PixelFormats.Pbgra32);
            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                // This local brush hides the static vb mode field inside this method.
                var vb = new VisualBrush(targetVisual);

                dc.DrawRoundedRectangle(new SolidColorBrush { Color = System.Windows.Media.Colors.Black, Opacity = 0.7}, null, new Rect(new System.Windows.Point(), s), 15, 15);
                dc.DrawRectangle(vb, null, new Rect(new System.Windows.Point(), s));

            }

            snapshot.Render(dv);
            return snapshot;
        }

        /// <summary>
        /// Pair of integer X and Y coordinates in the layout of the Win32 POINT structure.
        /// </summary>
        internal struct Win32Point
        {
            public int X;
            public int Y;
        }
    }
}
