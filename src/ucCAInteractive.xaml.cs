/*
 * Shows a class's groups as a grid of group buttons and, below them, the members of the chosen
 * group as buttons that carry interaction scores, optionally sorted by score. On load, showGrps
 * lays out the group buttons and computes topMbr, the vertical offset that showGrpMbrs then gives
 * the member area, so showGrps must run first. Binding notices from TeacherAssistant.ReciveBinding
 * mark matching group or member buttons as bound; the handler is attached on load and detached on
 * unload. The control can also render g2 to a PNG and pass it to the owning window's paste event,
 * or export the activity summary to an Excel file.
 */
using HiTeach5_Activity;
using HiTeach5_Activity.IRS;
using HiTeach5_Activity.Manage.Class_Announce;
using static HT_ARM.HiTeachMultiLang;
using HT_BLL;
using HT_Mate.Classes;
using HT_Mate.Windows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace HT_Mate
{
    public partial class ucCAInteractive : UserControl
    {
        /// <summary>
        /// Static, so one setting is shared by every instance; showGrpMbrs reads it on each
        /// rebuild, and doSortChange rebuilds with the current value.
        /// </summary>
        public static bool isSortByScore = false;
        #region Fields & Properties
        /// <summary>
        /// Owning window, used to raise its paste event and to close it from the exit and chart
        /// actions.
        /// </summary>
        private WinClassroomAssistant winCA;
        private bool IsMouseDown = false;
        private bool isCtrlDown = false;
        private UIElement ui = null;
        private Control uc = null;
        private Rectangle rect = null;

        List<Window> _dragdropWinList = new List<Window>();
        List<VisualBrush> vbList = new List<System.Windows.Media.VisualBrush>();

        /// <summary>
        /// Filled by showGrps in display order, with the synthetic no-group button first;
        /// Group_Click and the binding handler search it by GroupID.
        /// </summary>
        private List<ucCAGrpInfoButton> ucGroupInfoButtonList = new List<ucCAGrpInfoButton>();
        /// <summary>
        /// Replaced with a new list on every showGrpMbrs call, so it only holds the buttons
        /// currently shown in panelMember.
        /// </summary>
        private List<ucCAMbrInfoButton> ucMbrBtnsCurrList = new List<ucCAMbrInfoButton>();

        /// <summary>
        /// Top offset of the member scroll viewer, computed by showGrps from the number of group
        /// rows.
        /// </summary>
        private double topMbr = 0;
        private ClassItem ci = null;

        #region layout setting
        /// <summary>
        /// Group button sizes are in the same units as the margins built from them; Window_Loaded
        /// shrinks them on narrow screens.
        /// </summary>
        private double groupBtnWidth = 151;
        private double groupBtnHeight = 52;
        private double memberBtnWidth = 158;
        private double memberBtnHeight = 74;
        private int topVar = 12;
        #endregion
        #region Events
        /// <summary>
        /// Raised by RaiseFilePasteEvent with the pasted file paths and collation options.
        /// </summary>
        public event OnFilePasteEventHandler OnImagePasteEvent;
        public delegate void OnFilePasteEventHandler(List<string> filePaths,
            bool isCollate, ECollateType eCollateType, List<SimpleMemberInfo> memberInfoList, double scale = 1.0);
        #endregion
        #endregion
        #region Constructor & Event Handlers

        /// <summary>
        /// The last clicked group; showGrps sets it to the no-group entry when it is still null,
        /// and later rebuilds reuse it.
        /// </summary>
        GroupInfo currGroupInfo = null;

        /// <summary>
        /// Ratio of 96 to the device DPI, set in Window_Loaded; stays 1 when the control has no
        /// presentation source.
        /// </summary>
        double rateX = 1;
        double rateY = 1;

        /// <summary>
        /// Without a class argument the first class in TeacherAssistant.H5AI.ClassList is used.
        /// </summary>
        public ucCAInteractive(WinClassroomAssistant winCA, ClassItem ci = null)
        {
            InitializeComponent();
            this.winCA = winCA;

            if (ci == null)
                this.ci = TeacherAssistant.H5AI.ClassList[0];
            else
                this.ci = ci;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // showGrps adds to rowCnt and topMbr from their current values, so both are reset
            // before each layout pass.
            topMbr = 0;
            rowCnt = 1;
            // showGrps adds the group buttons again on each load, so the last load's are dropped.
            gridMain.Children.Clear();
            ucGroupInfoButtonList.Clear();

            tbNameList.Text = ci.ClassName;
            tbNameListLbl.Text = mlARM.GetUIString("UISTRINGITEM005852");

            // Detached in UserControl_Unloaded, so a load after an unload does not leave two
            // subscriptions.
            TeacherAssistant.ReciveBinding += new RoutedEventHandler(memberBindingHappen);

            // FromVisual returns null when the control is not connected to a presentation source,
            // in which case the rates keep their previous values.
            PresentationSource source = PresentationSource.FromVisual(this);

            if (source != null)
            {
                // TransformToDevice scales 96 DIP per inch to device pixels; for example M11 = 1.5
                // gives 144 dpi and rateX = 96 / 144 ≈ 0.667.
                double dpiX = 96.0 * source.CompositionTarget.TransformToDevice.M11;
                double dpiY = 96.0 * source.CompositionTarget.TransformToDevice.M22;

                rateX = 96.0 / dpiX;
                rateY = 96.0 / dpiY;
            }

            // Screens 1100 units wide or narrower get smaller group buttons and a tighter gap
            // above the member area.
            if (SystemParameters.PrimaryScreenWidth <= 1100)
            {
                groupBtnWidth = 142;
                groupBtnHeight = 48;
                topVar = 10;
            }

            // Index 0 means the whole class in showGrpMbrs, so the first view lists every member.
            showGrps();
            showGrpMbrs(0);
        }


        private void memberBindingHappen(object sender, RoutedEventArgs e)
        {
            // The text is either "grOUP:" followed by a group ID, or a seat ID compared against
            // each member button's SeatID as a string.
            string str = ((IES5BtnEventArgs)e).Text;

            if (str.StartsWith("grOUP:"))
            {
                var gp_id = str.Replace("grOUP:", "");
                // The notice may come from another thread, so the group list is read on the UI
                // thread, where showGrps fills it.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (ucCAGrpInfoButton btn in ucGroupInfoButtonList)
                    {
                        if (btn.getGroupInfo().GroupID == gp_id)
                        {
                            btn.setIsBinded(true);
                        }
                    }
                }), DispatcherPriority.ApplicationIdle);
            }
            else
            {
                // Each matching button's update is queued on the dispatcher, capturing that
                // iteration's button and member info.
                foreach (ucCAMbrInfoButton btn in ucMbrBtnsCurrList)
                {

                    var mi = btn.getMemberInfo();
                    if (mi.SeatID.ToString() == str)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Refreshes the button with the member's seat and display name and
                            // flags the member as present.
                            btn.resetInfo(mi.SeatID, mi.MemberName.DisplayName);
                            btn.isExist = true;
                        }), DispatcherPriority.ApplicationIdle);
                    }
                }
            }
        }

        #region Group selection event handler
        /// <summary>
        /// Selects the button whose GroupID matches and clears the rest, then rebuilds the member
        /// area from that group's GroupIndex.
        /// </summary>
        private void Group_Click(GroupInfo groupInfo)
        {
            foreach (ucCAGrpInfoButton ucGrpInfoBtn in ucGroupInfoButtonList)
            {
                if (groupInfo.GroupID == ucGrpInfoBtn.getGroupInfo().GroupID)
                {
                    ucGrpInfoBtn.isSelect = true;
                    showGrpMbrs(groupInfo.GroupIndex);
                }
                else
                    ucGrpInfoBtn.isSelect = false;
            }
        }
        #endregion

        private void btnGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Group buttons raise GroupClickEventArgs, which carries the clicked GroupInfo; it is
            // kept for later rebuilds.
            currGroupInfo = ((GroupClickEventArgs)e).groupInfo;
            Group_Click(currGroupInfo);

            return;
        }

        private void btnMbr_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            return;
        }


        /// <summary>
        /// Builds total + 1 buttons: i = 0 is the synthetic no-group entry and i ≥ 1 maps to
        /// ci.GroupsList[i - 1], placed by margin seven per row.
        /// </summary>
        private void showGrps()
        {

            double topTmp = 0;

            double leftTmp = 0;

            int total = ci.GroupsList.Count;
            int count = 0;


            for (int i = 0; i <= total; i++)
            {

                // Column position; the fourth button in a row (count 3) sits at 3 × 151 = 453.
                leftTmp = 0 + (groupBtnWidth) * (count);

                if (i == 0)
                {

                    //add no group item
                    string UIID_NoGROUP = mlARM.GetUIString("UISTRINGITEM001304");

                    // Synthetic entry with GroupID "0" that counts every class member.
                    GroupInfo grpInfo = new GroupInfo()
                    {
                        GroupID = "0",
                        GroupName = UIID_NoGROUP,
                        MemberCount = ci.MembersList.Count,
                    };

                    // Created selected, with group details hidden and drops disabled.
                    ucCAGrpInfoButton ucGroupBtn = new ucCAGrpInfoButton(grpInfo, new RoutedEventHandler(btnGroup_Click), false);
                    ucGroupBtn.AllowDrop = false;
                    ucGroupBtn.isSelect = true;
                    ucGroupBtn.Margin = new Thickness(leftTmp, topTmp, 0, 0);
                    ucGroupBtn.showGrpInfo(false);
                    gridMain.Children.Add(ucGroupBtn);
                    ucGroupInfoButtonList.Add(ucGroupBtn);

                    if (currGroupInfo == null)
                        currGroupInfo = grpInfo;
                }
                else
                {
                    //groupItems
                    ucCAGrpInfoButton ucGroupBtn = new ucCAGrpInfoButton(ci.GroupsList[i - 1], new RoutedEventHandler(btnGroup_Click), false);
                    ucGroupBtn.Margin = new Thickness(leftTmp, topTmp, 0, 0);
                    ucGroupBtn.showGrpInfo(true);
                    ucGroupBtn.isSelect = false;

                    // Groups already bound before this load are marked from
                    // TeacherAssistant.BindingGroupInfoList.
                    foreach (GroupInfo gi in TeacherAssistant.BindingGroupInfoList)
                        if (gi.GroupID == ucGroupBtn.getGroupInfo().GroupID)
                            ucGroupBtn.setIsBinded(true);

                    gridMain.Children.Add(ucGroupBtn);
                    ucGroupInfoButtonList.Add(ucGroupBtn);


                   
                }


                count++;


                // After seven buttons the column resets and the next row starts one button height
                // lower.
                if (count >= 7)
                {
                    rowCnt++;
                    count = 0;
                    topTmp = 0 + groupBtnHeight * (rowCnt - 1);
                }
            }

            // With 10 groups there are 11 buttons: the first row fills, the second holds 4, so
            // count = 4, rowCnt becomes 3 and topMbr = 2 + (52 + 12) × 2 = 130. With exactly 7
            // buttons the row wrap leaves count 0 and topTmp 52, so topMbr = 52 + 12 = 64.
            if (count > 0)
            {
                rowCnt++;
                topMbr = 2 + (groupBtnHeight + topVar) * (rowCnt - 1);
            }
            else
                topMbr = topTmp + topVar;
        }

        /// <summary>
        /// Starts at 1 for the first row; showGrps increments it and Window_Loaded resets it.
        /// </summary>
        int rowCnt = 1;
        int mbrAreaLeft = 12;
        /// <summary>
        /// groupID is compared to MemberInfo.GroupIndex; 0 lists every member of the class.
        /// </summary>
        private void showGrpMbrs(int groupID)
        {
            // Scores are matched to members by position in ci.MembersList, so index i is the score
            // of the i-th class member.
            List<double> interactScores = TeacherAssistant.H5AI.GetInteractScoreList();

            ucMbrBtnsCurrList = new List<ucCAMbrInfoButton>();
            panelMember.ItemWidth = 16 + memberBtnWidth;
            panelMember.ItemHeight = 12 + memberBtnHeight;

            scrolviewrMbr.Margin = new Thickness(mbrAreaLeft, topMbr, 0, 0);
            DisposableList<extMemberInfo> sortedList = new DisposableList<extMemberInfo>();

            if (groupID == 0)
            {
                int mbrIndex = 0;
                foreach (MemberInfo grp_mbr in ci.MembersList)
                {

                    extMemberInfo extMi = null;
                    // If building the entry throws, such as when the score list is shorter than
                    // the member list, the message is shown and extMi stays null, which is still
                    // added.
                    try
                    {
                        extMi = new extMemberInfo()
                        {
                            InteractScore = interactScores[mbrIndex],
                            mbemberInfo = grp_mbr
                        };
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                    }

                    sortedList.Add(extMi);
                    mbrIndex++;
                }
            }
            else
            {
                int mbrIndex = 0;
                foreach (MemberInfo grp_mbr in ci.MembersList)
                {
                    if (groupID == grp_mbr.GroupIndex)
                    {
                        extMemberInfo extMi = null;
                        try
                        {
                            extMi = new extMemberInfo()
                            {
                                InteractScore = interactScores[mbrIndex],
                                mbemberInfo = grp_mbr
                            };
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }

                        sortedList.Add(extMi);
                    }
                    // mbrIndex advances for every class member, including those outside the chosen
                    // group. This keeps the score index matched to the member's position in the
                    // whole class.
                    mbrIndex++;
                }
            }



            if (isSortByScore)
            {
                // Highest score first; equal scores are ordered by GroupID, then SeatID,
                // ascending. Scores 5, 8, 8 put both 8s first, the lower GroupID ahead.
                sortedList.Sort((x, y) =>
                {
                    if (x.InteractScore == y.InteractScore)
                    {
                        if (x.mbemberInfo.GroupID == y.mbemberInfo.GroupID)
                            return x.mbemberInfo.SeatID.CompareTo(y.mbemberInfo.SeatID);
                        else return x.mbemberInfo.GroupID.CompareTo(y.mbemberInfo.GroupID);
                    }
                    else return (-1) * x.InteractScore.CompareTo(y.InteractScore);
                });
            }

            int maxElementCnt = sortedList.Count;

            // The panel is cleared before refilling so buttons from the previous group do not
            // remain.
            panelMember.Children.Clear();

            for (int i = 0; i < maxElementCnt; i++)
            {
                ucCAMbrInfoButton ucMbrInfoButton = new ucCAMbrInfoButton(sortedList[i], new RoutedEventHandler(btnMbr_Click), false);

                panelMember.Children.Add(ucMbrInfoButton);
                ucMbrBtnsCurrList.Add(ucMbrInfoButton);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate to the same method and target removes the one added on load.
            TeacherAssistant.ReciveBinding -= new RoutedEventHandler(memberBindingHappen);
        }

        private void Icon_MouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        private void Icon_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        private void TextBlockExit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Exiting closes the whole owning window, not only this control.
            winCA.Close();
        }

        private void GridConfirm_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void g1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown && uc != null)
            {
                IsMouseDown = false;
            }
        }

        /// <summary>
        /// Leaving the grid mid-drag ends it: the selection rectangle is removed from g1 and mouse
        /// capture released.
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

        /// <summary>
        /// Tracks whether Ctrl is held; releasing it during a drag ends the drag and hides every
        /// window in _dragdropWinList.
        /// </summary>
        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                isCtrlDown = true;
        }

        private void Grid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                isCtrlDown = false;
                if (IsMouseDown && uc != null)
                {
                    IsMouseDown = false;
                    Mouse.Capture(null);
                    foreach (Window win in _dragdropWinList)
                    {
                        win.Hide();
                    }
                }
            }
        }

        private void Grid0_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Every left-button release in the grid rebuilds the member buttons for the current group,
        /// rereading scores and the sort setting.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            showGrpMbrs(currGroupInfo.GroupIndex);
        }

        /// <summary>
        /// Forwards to subscribers only when any are attached; the defaults ask for individual,
        /// uncollated paste at scale 1.
        /// </summary>
        public void RaiseFilePasteEvent(List<string> fileList,
            bool isCollate = false, ECollateType eCollateType = ECollateType.Individual, List<SimpleMemberInfo> memberInfoList = null, double scale = 1.0)
        {
            if (OnImagePasteEvent != null)
                OnImagePasteEvent(fileList,
                    isCollate, eCollateType, memberInfoList, scale);
        }

        /// <summary>
        /// Creates the target folder if needed, then renders the visual at its device DPI and
        /// writes the PNG bytes to the file, overwriting any existing one.
        /// </summary>
        public void CaptureVisualToFile(Visual targetVisual, string fileName)
        {
            string dirName = System.IO.Path.GetDirectoryName(fileName);
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }
            // Requires the visual to be connected to a presentation source, since its
            // CompositionTarget is read without a null check.
            var presentationSource = PresentationSource.FromVisual(targetVisual);
            var matrix11 = presentationSource.CompositionTarget.TransformToDevice.M11;
            double dpiX = matrix11 * 96;
            var matrix22 = presentationSource.CompositionTarget.TransformToDevice.M22;
            double dpiY = matrix22 * 96;

            using (var stream = this.GrabSnapshotStream(targetVisual, dpiX, dpiY))
            {
                // encoder.Save leaves the stream at its end, so it is rewound before the bytes are
                // copied.
                stream.Position = 0;
                using (FileStream outStream = new FileStream(fileName, FileMode.Create))
                {
                    for (int i = 0; i < stream.Length; i++)
                    {
                        outStream.WriteByte((byte)stream.ReadByte());
                    }
                    outStream.Close();
                }
            }
        }

        /// <summary>
        /// Encodes the captured bitmap as a single-frame PNG in memory; the caller owns and
        /// disposes the returned stream.
        /// </summary>
        private MemoryStream GrabSnapshotStream(Visual targetVisual, double dpiX, double dpiY)
        {
            BitmapSource renderTargetBitmap = CaptureVisualToBitmapSource(targetVisual, dpiX, dpiY);


            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            var stream = new MemoryStream();
            encoder.Save(stream);
            return stream;
        }

        /// <summary>
        /// Pixel size is the visual's bounds scaled by dpi / 96; a 400 DIP wide visual at 144 dpi
        /// gives 600 pixels.
        /// </summary>
        private static BitmapSource CaptureVisualToBitmapSource(Visual targetVisual, double dpiX, double dpiY)
        {
            var bounds = VisualTreeHelper.GetDescendantBounds(targetVisual);
            var size = bounds.Size;
            var renderTargetBitmap = new RenderTargetBitmap(
                (int)(size.Width * dpiX / 96.0),
                (int)(size.Height * dpiY / 96.0),
                dpiX,
                dpiY,
                PixelFormats.Pbgra32);
            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                var visualBrush = new VisualBrush(targetVisual);
                // A 70% opaque black rounded rectangle, radius 15, is drawn first, so transparent
                // parts of the visual show a dark backdrop.
                drawingContext.DrawRoundedRectangle(new SolidColorBrush(Colors.Black) { Opacity=0.7}, null,
                    new Rect(new Point(), size), 15, 15);
                drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(), size));
            }
            renderTargetBitmap.Render(drawingVisual);
            return renderTargetBitmap;
        }
        #endregion

        /// <summary>
        /// Simplifies the point structure to X and Y coords.
        /// </summary>
        internal struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };


        private void pieChartBtn_Click(object sender, RoutedEventArgs e)
        {
            doPieChart();
        }

        /// <summary>
        /// Captures g2 into the temp folder, pastes the image into the owning window at 0.75 scale
        /// and closes that window.
        /// </summary>
        public void doPieChart()
        {
            // The file name uses the 12-hour time to the second; CaptureVisualToFile creates the
            // subfolder if it is missing.
            string temp = System.IO.Path.GetTempPath() + @"_hiteach5_temp\" + DateTime.Now.ToString("hhmmss") + ".png";

            CaptureVisualToFile(g2, temp);

            winCA.RaiseFilePasteEvent(new List<string>() { temp }, false, ECollateType.Individual, null,0.75);
            winCA.Close();
        }

        private void exportSummary_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The summary is fetched before the dialog so its activity name can seed the default
            // file name.
            var activitySummary = TeacherAssistant.H5AI.GetActivitySummary();

            SaveFileDialog sfd = new SaveFileDialog();
            // 設定視窗標題 
            sfd.Title = mlRoster.GetUIString("UISTRINGITEM00174");
            // 設定副檔名
            sfd.DefaultExt = ".xlsx";
            // Offers two choices, the newer .xlsx format and the older .xls format.
            sfd.Filter =
                "Excel files (.xlsx)|*.xlsx|" +
                "Excel 97-2003 files (.xls)|*.xls";
            //設定檔名 
            sfd.FileName = activitySummary.ActivityName + DateTime.Now.ToString("-yyyyMMddHHmm");
            //若有要進行後續存檔動作，則可透過下方這一行來檢查是否有選擇存檔路徑。 
            if (sfd.ShowDialog() == true)
            {
                HT5ActivitySummary hT5ActivitySummary = new HT5ActivitySummary();
                hT5ActivitySummary.export2Excel(sfd.FileName, activitySummary);
            }
        }

        /// <summary>
        /// Reapplies the current group selection, which rebuilds the member buttons using the
        /// current isSortByScore value.
        /// </summary>
        public void doSortChange()
        {
            Group_Click(currGroupInfo);
        }
    }
}
