/*
 * Shows one class as a strip of group buttons, headed by an All button, and below it a wrapping
 * panel of member buttons for the chosen group, optionally ordered by score. On load, showGrps
 * lays the group buttons out seven to a row and records in topMbr how far down the member area
 * must start. showGrpMbrs then uses that offset, rebuilds the member buttons and replaces
 * ucMbrBtnsCurrList. Binding notices from TeacherAssistant.ReciveBinding mark matching group or
 * member buttons as bound. The control can also snapshot g2 to a PNG and hand it to the owning
 * window as a paste, or export the activity summary to an Excel file.
 */
using HiTeach5_Activity;
using HiTeach5_Activity.Activities.IRS.Survey.Template;
using HiTeach5_Activity.IRS;
using HiTeach5_Activity.Manage.Class_Announce;
using HiTeach5_Activity.Moudles.Game.nGame;
using HiTeach5_Activity.Spinner;
using HT_ARM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using HT_BLL;
using HT_DBTools;
using Microsoft.Win32;

namespace HT_Mate
{
    /// <summary>
    /// Interaction logic for ucCAintegral.xaml
    /// </summary>
    public partial class ucCAIntegral : UserControl
    {
       
        // basic
        private WinClassroomAssistant winCA = null;
        /// <summary>
        /// Set by btnMbr_Click to the member button last clicked, and used as the payload when
        /// g1_MouseMove starts a drag.
        /// </summary>
        private ucMemberInfoButton mbrCurr = null; // select member in members list
        // member container
        private bool IsMouseDown = false;
        /// <summary>
        /// Tracks whether a Ctrl key is held, from the grid's preview key events.
        /// </summary>
        private bool isCtrlDown = false;
        private UIElement ui = null;
        private Control uc = null;
        /// <summary>
        /// Rectangle that g1_MouseLeave removes from g1 and clears.
        /// </summary>
        private System.Windows.Shapes.Rectangle rect = null;

        /// <summary>
        /// Windows hidden by Grid_PreviewKeyUp when Ctrl is released during a mouse-down.
        /// </summary>
        private List<Window> _dragdropWinList = new List<Window>();
        private List<VisualBrush> vbList = new List<VisualBrush>();

        /// <summary>
        /// Group buttons now in gridMain, with All first; searched by Group_Click,
        /// memberBindingHappen and showScoreWGrp.
        /// </summary>
        private List<ucCAGrpInfoButton> ucGroupInfoButtonList = new List<ucCAGrpInfoButton>();
        /// <summary>
        /// Replaced with a new list on each showGrpMbrs call, so only the buttons on show get
        /// binding updates and score refreshes.
        /// </summary>
        private List<ucCAMbrInfoButton> ucMbrBtnsCurrList = new List<ucCAMbrInfoButton>(); // members list in the curr selected groupID

        /// <summary>
        /// Top margin of the member scroll area, computed by showGrps from the number of group
        /// rows; showGrpMbrs applies it, so showGrps must run first.
        /// </summary>
        private double topMbr = 0.0;
        private ClassItem ci = null;

        /// <summary>
        /// Group button size and the gap below the group rows; Window_Loaded shrinks them on
        /// screens 1100 units wide or less.
        /// </summary>
        private double groupBtnWidth = 151;
        private double groupBtnHeight = 52;
        private double memberBtnWidth = 158;
        private double memberBtnHeight = 74;
        private int topVar = 12;

        /// <summary>
        /// Group whose members are shown; showGrps sets it to the All group the first time, and
        /// Grid_PreviewMouseLeftButtonUp and doSortChange use it to rebuild the list.
        /// </summary>
        private GroupInfo currGroupInfo = null;
        /// <summary>
        /// Device-independent units per device pixel, set in Window_Loaded; 1 at 96 DPI.
        /// </summary>
        private double rateX = 1;
        private double rateY = 1;

        public delegate void OnFilePasteEventHandler(List<string> filePaths, bool isCollate, ECollateType eCollateType, List<SimpleMemberInfo> memberInfoList, double scale = 1.0);
        public event OnFilePasteEventHandler OnImagePasteEvent;

        /// <summary>
        /// Static, so shared by every instance; showGrpMbrs reads both: isSortByScore turns sorting
        /// on, and isAddGroupScore makes it rank by member plus group score.
        /// </summary>
        public static bool isAddGroupScore = false;
        public static bool isSortByScore = false;

        /// <summary>
        /// Counts from 1 and ends one past the last group row after showGrps; it feeds the topMbr
        /// calculation.
        /// </summary>
        private int rowCnt = 1;

        private int mbrAreaLeft = 12;

        private bool isDrag = false;

        /// <summary>
        /// With no class given, the first entry of TeacherAssistant.H5AI.ClassList is used, so that
        /// list must not be empty.
        /// </summary>
        public ucCAIntegral(WinClassroomAssistant winCA, ClassItem ci=null)
        {
            InitializeComponent();
            this.winCA = winCA;
            if (ci == null) this.ci = TeacherAssistant.H5AI.ClassList[0];
            else this.ci = ci;
        }

        /// <summary>
        /// Rebuilds the whole view on every load: resets layout state, subscribes to binding
        /// notices, works out the DPI scale, then draws the groups and the All members.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            topMbr = 0;
            rowCnt = 1;
            // showGrps adds the group buttons again on each load, so the last load's are dropped.
            gridMain.Children.Clear();
            ucGroupInfoButtonList.Clear();

            tbNameList.Text = ci.ClassName;
            tbNameListLbl.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005852");

            TeacherAssistant.ReciveBinding += memberBindingHappen;

            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                // TransformToDevice scales DIPs to pixels, so an M11 of 1.5 gives 144 DPI and a
                // rateX of 96/144, about 0.67.
                double dpiX = 96 * source.CompositionTarget.TransformToDevice.M11;
                double dpiY = 96 * source.CompositionTarget.TransformToDevice.M22;

                rateX = 96 / dpiX;
                rateY = 96 / dpiY;
            }

            // On narrow screens the group buttons and the gap under them shrink before showGrps
            // lays them out.
            if (SystemParameters.PrimaryScreenWidth <= 1100)
            {
                groupBtnWidth = 142;
                groupBtnHeight = 48;
                topVar = 10;
            }

            showGrps();
            // Index 0 shows every member of the class.
            showGrpMbrs(0);
        }

        /// <summary>
        /// Text starting with "grOUP:" carries a group ID and marks that group's button bound; any
        /// other text is compared with each shown member's SeatID and refreshes the matching
        /// button.
        /// </summary>
        private void memberBindingHappen(object sender, RoutedEventArgs e)
        {
            string text = ((IES5BtnEventArgs)e).Text;
            if (text.StartsWith("grOUP:"))
            {
                string gid = text.Replace("grOUP:", "");
                // The notice may come from another thread, so the group list is read on the UI
                // thread, where showGrps fills it.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (ucCAGrpInfoButton btnGrp in ucGroupInfoButtonList)
                    {
                        GroupInfo gi = btnGrp.getGroupInfo();
                        if (gi.GroupID == gid)
                        {
                            btnGrp.setIsBinded(true);
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
            else
            {
                foreach (var btn in this.ucMbrBtnsCurrList)
                {
                    var mi = btn.getMemberInfo();
                    if (mi.SeatID.ToString() == text)
                    {
                        // The button update is queued at ApplicationIdle priority rather than made
                        // here.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            btn.resetInfo(mi.SeatID, mi.MemberName.DisplayName);
                            btn.isExist = true;
                        }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                    }
                }
            }
        }

        /// <summary>
        /// Selects the button whose GroupID matches, deselects the rest, and rebuilds the member
        /// panel for the match.
        /// </summary>
        private void Group_Click(GroupInfo groupInfo)
        {
            foreach (ucCAGrpInfoButton btnGrp in ucGroupInfoButtonList)
            {
                GroupInfo gi = btnGrp.getGroupInfo();

                if (groupInfo.GroupID == gi.GroupID)
                {
                    btnGrp.isSelect = true;
                    // GroupIndex 0 is the All button, and n shows GroupsList[n - 1].
                    showGrpMbrs(groupInfo.GroupIndex);
                }
                else btnGrp.isSelect = false;
            }
        }

        /// <summary>
        /// Remembers the clicked group so later refreshes keep showing it.
        /// </summary>
        private void btnGroup_Click(object sender, RoutedEventArgs e)
        {
            currGroupInfo = ((GroupClickEventArgs)e).groupInfo;
            Group_Click(currGroupInfo);
        }

        private void btnMbr_Click(object sender, RoutedEventArgs e)
        {
            mbrCurr = ((MbrBtnClickEventArgs)e).mbrInfoButton;
        }

        /// <summary>
        /// Places buttons left to right, seven per row. With 7 groups there are 8 buttons: the
        /// first 7 fill row one, the 8th goes to left 0, top 52, j ends at 1, rowCnt becomes 3 and
        /// topMbr is 2 + (52 + 12) * 2 = 130.
        /// </summary>
        private void showGrps()
        {
            double marginLeft = 0; double marginTop = 0;
            int cnt = ci.GroupsList.Count;

            int j = 0;
            // Runs one more time than there are groups, since the All button comes first.
            for (int i = 0; i <= cnt; i++)
            {
                marginLeft = (0 + groupBtnWidth) * j;
                if (i == 0)
                {
                    // All
                    string text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM001304");
                    // The All button is built from a new GroupInfo with ID "0" holding the class's
                    // member count; it cannot be a drop target and starts selected.
                    GroupInfo gi = new GroupInfo() { GroupID = "0", GroupName = text, MemberCount = ci.MembersList.Count };
                    ucCAGrpInfoButton btnGrp = new ucCAGrpInfoButton(gi, btnGroup_Click, false);
                    btnGrp.AllowDrop = false;
                    btnGrp.isSelect = true;

                    btnGrp.Margin = new Thickness(marginLeft, marginTop, 0, 0);
                    btnGrp.showGrpInfo(false, false);
                    gridMain.Children.Add(btnGrp);
                    ucGroupInfoButtonList.Add(btnGrp);

                    // Only the first load picks All as current; later loads keep the group chosen
                    // before.
                    if (currGroupInfo == null) currGroupInfo = gi;
                }
                else
                {
                    ucCAGrpInfoButton btnGrp = new ucCAGrpInfoButton(ci.GroupsList[i - 1], btnGroup_Click, false);
                    btnGrp.Margin = new Thickness(marginLeft, marginTop, 0, 0);
                    btnGrp.showGrpInfo(true, true);

                    btnGrp.isSelect = false;
                    // Groups already in TeacherAssistant.BindingGroupInfoList start out marked
                    // bound.
                    foreach (GroupInfo gi in TeacherAssistant.BindingGroupInfoList)
                        if (gi.GroupID == btnGrp.getGroupInfo().GroupID)
                            btnGrp.setIsBinded(true);

                    gridMain.Children.Add(btnGrp);
                    ucGroupInfoButtonList.Add(btnGrp);
                }

                j++;
                // After the 7th button of a row the column resets and the next row starts one
                // button height lower.
                if (j >= 7)
                {
                    rowCnt++;

                    j = 0;
                    marginTop = 0 + groupBtnHeight * (rowCnt - 1);
                }

            }

            // A part-filled last row is counted before the member offset is computed; with only
            // full rows, marginTop already points at the empty next row and just the gap is added,
            // so 6 groups give 7 buttons, marginTop 52 and topMbr 64.
            if (j > 0)
            {
                rowCnt++;
                topMbr = 2 + (groupBtnHeight + topVar) * (rowCnt - 1);
            }
            else
            {
                topMbr = marginTop + topVar;
            }
        }

        /// <summary>
        /// Takes a group index as Group_Click passes it, not a GroupID.
        /// </summary>
        private void showGrpMbrs(int groupID)
        {
            ucMbrBtnsCurrList = new List<ucCAMbrInfoButton>();

            // Each cell is the button size plus spacing: 174 by 86 with the default sizes.
            panelMember.ItemWidth = 16 + memberBtnWidth;
            panelMember.ItemHeight = 12 + memberBtnHeight;

            scrolviewrMbr.Margin = new Thickness(mbrAreaLeft, topMbr, 0, 0);

            // list all 
            DisposableList<extMemberInfo> members = new DisposableList<extMemberInfo>();
            int cnt;
            if (groupID == 0)
            {
                foreach (MemberInfo mi in ci.MembersList)
                {
                    extMemberInfo emi = new extMemberInfo() { mbemberInfo = mi };
                    // The combined score uses the group with the member's GroupID; a member with
                    // no matching group keeps the ScoreWithGrp that extMemberInfo starts with.
                    foreach (GroupInfo gi in ci.GroupsList)
                    {
                        if (gi.GroupID == mi.GroupID)
                        {
                            emi.ScoreWithGrp = gi.Score + mi.Score;
                            break;
                        }
                    }
                    members.Add(emi);
                }
            }
            else
            {
                // score plus group selected 
                foreach (MemberInfo mi in ci.GroupsList[groupID - 1].MemberList)
                {
                    extMemberInfo emi = new extMemberInfo() { mbemberInfo = mi };
                    emi.ScoreWithGrp = ci.GroupsList[groupID - 1].Score + mi.Score;
                    members.Add(emi);
                }
            }

            // 改為按照域成員內的總體是否要算上小組分，來決定
            if (isSortByScore)
            {
                // Both orderings rank scores from high to low by negating CompareTo, and break
                // ties by GroupID, then SeatID, both ascending. Scores 8 and 5 put 8 first; two
                // members on 5 in groups "1" and "2" put group "1" first. Without isSortByScore
                // the list keeps class or group order.
                if (isAddGroupScore)
                    members.Sort((x, y) => {
                        if (x.ScoreWithGrp == y.ScoreWithGrp)
                        {
                            if (x.mbemberInfo.GroupID == y.mbemberInfo.GroupID)
                                return x.mbemberInfo.SeatID.CompareTo(y.mbemberInfo.SeatID);
                            else
                                return x.mbemberInfo.GroupID.CompareTo(y.mbemberInfo.GroupID);
                        }
                        else
                            return -x.ScoreWithGrp.CompareTo(y.ScoreWithGrp);
                    });
                else
                    members.Sort((x, y) => {
                        if (x.mbemberInfo.Score == y.mbemberInfo.Score)
                        {
                            if (x.mbemberInfo.GroupID == y.mbemberInfo.GroupID)
                                return x.mbemberInfo.SeatID.CompareTo(y.mbemberInfo.SeatID);
                            else
                                return x.mbemberInfo.GroupID.CompareTo(y.mbemberInfo.GroupID);
                        }
                        else
                            return -x.mbemberInfo.Score.CompareTo(y.mbemberInfo.Score);
                    });
            }

            cnt = members.Count;
            // Old member buttons are dropped before the new ones are added.
            panelMember.Children.Clear();

            for (int i = 0; i < cnt; i++)
            {
                // Each button gets the member's own group, or null when no group has its GroupID,
                // even when All is shown.
                GroupInfo gi = null;
                foreach (GroupInfo gitem in ci.GroupsList)
                {
                    if (gitem.GroupID == members[i].mbemberInfo.GroupID)
                    {
                        gi = gitem;
                        break;
                    }
                }
                
                ucCAMbrInfoButton btnMbr = new ucCAMbrInfoButton(members[i], btnMbr_Click, true, gi);
                panelMember.Children.Add(btnMbr);
                ucMbrBtnsCurrList.Add(btnMbr);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the subscription made in Window_Loaded.
            TeacherAssistant.ReciveBinding -= memberBindingHappen;
            
        }

        private void Icon_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void Icon_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void TextBlockExit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            winCA.Close();
        }

        private void GridConfirm_MouseUp(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void g1_MouseMove(object sender, MouseEventArgs e)
        {
            // Starts a move drag carrying the last clicked member button; DoDragDrop returns only
            // when the drag ends.
            if (IsMouseDown && uc != null)
            {
                object data = mbrCurr;
                isDrag = true;
                DragDrop.DoDragDrop((DependencyObject)e.Source, data, DragDropEffects.Move);
            }
        }
        
        private void g1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown && uc != null)
            {
                IsMouseDown = false;
            }
        }

        private void g1_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving g1 with the mouse down ends the gesture: the rectangle is removed and mouse
            // capture released.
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
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                isCtrlDown = true;
        }

        private void Grid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Ctrl during a mouse-down ends the gesture, releases capture and hides
            // every window in _dragdropWinList.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                isCtrlDown = false;
                if (IsMouseDown && uc != null)
                {
                    IsMouseDown = false;
                    Mouse.Capture(null);

                    foreach (var win in _dragdropWinList)
                    {
                        win.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// Two 32-bit integers laid out like a Win32 POINT.
        /// </summary>
        internal struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        }

        private void Grid0_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every left-button release in the grid, in the tunneling phase ahead of handlers
        /// on elements inside it. It rebuilds the member buttons for currGroupInfo so the shown
        /// scores and order follow any change.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // refresh current selected mbrs
            showGrpMbrs(currGroupInfo.GroupIndex);
        }

        /// <summary>
        /// Forwards to OnImagePasteEvent only when something has subscribed.
        /// </summary>
        public void RaiseFilePasteEvent(List<string> fileList, bool isCollate = false, ECollateType eCollateType = ECollateType.single, List<SimpleMemberInfo> memberInfoList = null, double scale = 1.0)
        {
            if (OnImagePasteEvent != null)
                OnImagePasteEvent(fileList, isCollate, eCollateType, memberInfoList, scale);
        }

        /// <summary>
        /// The visual must be connected to a presentation source, since its DPI is read from there;
        /// a missing folder is created first.
        /// </summary>
        public void CaptureVisualToFile(Visual targetVisual, string fileName)
        {
            string folderCapture = Path.GetDirectoryName(fileName);

            if (!(Directory.Exists(folderCapture)))
            {
                Directory.CreateDirectory(folderCapture);
            }

            var matrix = PresentationSource.FromVisual(targetVisual).CompositionTarget.TransformToDevice;
            var dpiX = matrix.M11 * 96;
            var dpiY = matrix.M22 * 96;

            var stream = GrabSnapshotStream(targetVisual, dpiX, dpiY);
            using (stream)
            {
                stream.Position = 0;
                // FileMode.Create overwrites a file of the same name; the PNG bytes are copied one
                // at a time for the stream's full length.
                FileStream fout = new FileStream(fileName, FileMode.Create);
                using (fout)
                {
                    for (int i = 0; i < stream.Length; i++)
                    {
                        fout.WriteByte((byte)stream.ReadByte());
                    }
                }
                fout.Close();
            }
            stream.Close();
        }

        private MemoryStream GrabSnapshotStream(Visual targetVisual, double dpiX, double dpiY)
        {
            BitmapSource bs = CaptureVisualToBitmapSource(targetVisual, dpiX, dpiY);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bs));
            MemoryStream stream = new MemoryStream();
            encoder.Save(stream);
            return stream;
        }

        /// <summary>
        /// Pixel size is the DIP size times DPI / 96, so a 400 by 300 visual at 120 DPI gives 500
        /// by 375 pixels.
        /// </summary>
        private static BitmapSource CaptureVisualToBitmapSource(Visual targetVisual, double dpiX, double dpiY)
        {
            var bounds = VisualTreeHelper.GetDescendantBounds(targetVisual);
            var size = bounds.Size;

            var bitmap = new RenderTargetBitmap(
                (int)(size.Width * dpiX / 96.0),
                (int)(size.Height * dpiY / 96.0),
                dpiX, dpiY, PixelFormats.Pbgra32);

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
                {
                    var visualBrush = new VisualBrush(targetVisual);
                    // A 70% opaque black rounded rectangle with 15-unit corners is drawn first, so
                    // the visual drawn next sits on top of it.
                    drawingContext.DrawRoundedRectangle(new SolidColorBrush(Colors.Black) { Opacity = 0.7 }, null, new Rect(new Point(), size), 15, 15);
                    drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(), size));
                }
            bitmap.Render(drawingVisual);

            return bitmap;
        }

        private void pieChartBtn_Click(object sender, RoutedEventArgs e)
        {
            doPieChart();
        }

        /// <summary>
        /// Snapshots g2 into a temp file, passes it to the owning window as a single paste at 0.75
        /// scale, then closes that window.
        /// </summary>
        public void doPieChart()
        {
            // The name is the 12-hour clock time to the second, inside a _hiteach5_temp folder
            // under the user temp path.
            var tempFile = Path.GetTempPath() + @"_hiteach5_temp\" + DateTime.Now.ToString("hhmmss") + ".png";
            CaptureVisualToFile(g2, tempFile);
            winCA.RaiseFilePasteEvent(new List<string>() { tempFile }, false, ECollateType.single, null, 0.75);
            winCA.Close();
        }

        /// <summary>
        /// Asks where to save and exports the current activity summary there; nothing is written if
        /// the dialog is cancelled.
        /// </summary>
        private void exportSummary_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ActivitySummary asm = TeacherAssistant.H5AI.GetActivitySummary();
            SaveFileDialog saveDlg = new SaveFileDialog();
            saveDlg.Title = HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00174");
            saveDlg.DefaultExt = ".xlsx";
            saveDlg.Filter = "Excel files (.xlsx)|*.xlsx|Excel 97-2003 files (.xls)|*.xls";
            // The suggested name is the activity name, a dash, and a time stamp in year, month,
            // day, hour, minute order.
            saveDlg.FileName = asm.ActivityName + DateTime.Now.ToString("-yyyyMMddHHmm");
            if (saveDlg.ShowDialog() == true)
            {
                // export
                HT5ActivitySummary summary = new HT5ActivitySummary();
                summary.export2Excel(saveDlg.FileName, asm, null, null);
            }
        }

        /// <summary>
        /// Re-selects the current group, which rebuilds the member list under the present sort
        /// flags.
        /// </summary>
        public void doSortChange()
        {
            Group_Click(currGroupInfo);
        }

        /// <summary>
        /// Calls showDynamicScore on every group button except All, which has ID "0", and
        /// showScoreWGrp on each member button on show.
        /// </summary>
        public void showScoreWGrp()
        {
            foreach (ucCAGrpInfoButton btnGrp in ucGroupInfoButtonList)
            {
                GroupInfo gi = btnGrp.getGroupInfo();
                if(gi.GroupID != "0")
                    btnGrp.showDynamicScore();
            }

            foreach (ucCAMbrInfoButton btnMbr in ucMbrBtnsCurrList)
            {
                btnMbr.showScoreWGrp();
            }
        }
    }
}
