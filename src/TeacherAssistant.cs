/*
 * Static hub for the classroom session state that the UI and the activity bridge share.
 * ClassStarted stores the current ActivityInfo, the QR and pin values, and fresh response lists;
 * ClassFinished clears the codes. Incoming student events (answers, remote presses, binding, task
 * submissions) follow one pattern: if a RoutedEventHandler is registered the seat is forwarded to
 * it, otherwise the matching member of the first class is marked present. In both cases the seat
 * ID is recorded once in EchoMemberList. Student pictures live in stdPicInfoList and are loaded
 * eagerly or lazily. exportSummary2Excel pulls summaries from the activity, may zip student works,
 * writes the spreadsheet on background tasks and reports back through exportSummary2Excel2 on the
 * UI dispatcher. All fields are static and are not locked.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using HiTeach5_Activity;
using HT_BLL;
using HT_ARM;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO.Compression;

namespace HT_Mate
{
    public class TeacherAssistant
    {

        #region 變數與屬性        
        public static int XXX = 0;

        /// <summary>
        /// Appended to "IES5Pic" to name the temp subfolder that loadIESStdPicInfoList reads. With
        /// the empty default the folder is just "IES5Pic"; with "A1" it becomes "IES5PicA1".
        /// </summary>
        public static string tmpIESPicFdr = string.Empty;

        private static List<MemberInfo> BindingMemberInfoList = new List<MemberInfo>();

        /// <summary>
        /// Distinct IDs of students who have answered, bound or submitted since the last reset.
        /// Answer and binding events share this one list, so getBindingCount counts both kinds.
        /// Most paths add SeatID text, while ReciveRemote adds its memberID string as given.
        /// </summary>
        private static List<string> EchoMemberList = new List<string>();

        /// <summary>
        /// ClassStarted replaces this only when given a non-null brush, but setQrCode replaces it
        /// unconditionally, possibly with null, which getQrCodeImgSource allows for.
        /// </summary>
        private static ImageBrush ImgBrushQrCode = new ImageBrush();

        public static string PinCode = null;

        public static string ChannelCode = null;

        /// <summary>
        /// Holds what ToolLibUri.getIP returns for the QR URL when the URL parses. On failure
        /// setQrCode leaves the raw URL here, while ClassStarted keeps the previous value.
        /// </summary>
        public static string vizitUrl = null;

        public static string QrUrl = null;

        public static string vizitorML = null;


        /// <summary>
        /// Each GroupInfo is added once, based on List.Contains equality, by ReciveGroupBinding,
        /// and the list is emptied by ClassStarted.
        /// </summary>
        public static List<GroupInfo> BindingGroupInfoList = new List<GroupInfo>();

        /// <summary>
        /// Current activity, set by ClassStarted. The no-handler event paths use only ClassList[0],
        /// and the export reads its summaries; while it is null, those paths do nothing.
        /// </summary>
        public static ActivityInfo H5AI = null;

        /// <summary>
        /// One entry per seat picture. The load methods replace the whole list, while
        /// addIESStdPicInfo appends without checking for an existing entry for the same seat.
        /// </summary>
        public static List<stdPicInfo> stdPicInfoList = new List<stdPicInfo>();

        /// <summary>
        /// Cleared by ClassStarted and set by ClassFinished; nothing else in this class changes it.
        /// </summary>
        public static bool isClassFinished = false;

        /// <summary>
        /// Written together with isExcelExpSuccess inside the dispatcher call in
        /// exportSummary2Excel2, so both reflect the most recent export attempt.
        /// </summary>
        public static string excelExpFileName = string.Empty;

        public static bool isExcelExpSuccess = false;
        #endregion

        /// <summary>
        /// Event: Student Click Binding
        /// </summary>
        public static RoutedEventHandler ReciveBinding;

        /// <summary>
        /// Event: Student Click Answering
        /// </summary>
        public static RoutedEventHandler ReciveAnswering;

        /// <summary>
        /// Event: PicLoaded
        /// </summary>
        public static RoutedEventHandler PicLoaded;

        /// <summary>
        /// Event: Teacher to play
        /// </summary>
        public static RoutedEventHandler AfterClassStart;

        /// <summary>
        /// 重置學生圖面資料
        /// </summary>
        public static void resetStdPicInfoList()
        {
            // Assigns a new list instead of clearing the old one, so a list handed out earlier by
            // getStudentImgSrcList keeps its contents.
            stdPicInfoList = new List<stdPicInfo>();
        }

        /// <summary>
        /// 讀取課堂學生圖片
        /// </summary>
        public static void loadLocalStdPicInfoList(int grpID, List<localStudentInfo> localStudentInfoList)
        {
            stdPicInfoList = new List<stdPicInfo>();

            // Adds one entry per student in input order; when no picture bytes come back, the
            // entry keeps a null bi.
            foreach (localStudentInfo student in localStudentInfoList)
            {
                stdPicInfo stdPic = new stdPicInfo();
                stdPic.SeatID = student.seatId.ToString();
                byte[] img = HT_BLL.Groups.getGroupMemberPic(grpID, Convert.ToInt32(student.MemberID));
                if (img != null)
                {
                    System.Drawing.Image bmp = csImageDrawing.BufferToImage(img);
                    System.Drawing.Image newbmp = null;
                    // If the resize call reports success, its output image is converted; otherwise
                    // the original bytes are decoded as they are.
                    if (csImageDrawing.ImageReMaxSize(bmp, 160, out newbmp))
                    {
                        BitmapImage bi = csImageDrawing.ImageToBitmapImage(newbmp);
                        stdPic.bi = bi;
                    }
                    else
                        stdPic.bi = csImageDrawing.byteToBitmapImage(img);
                    // The BitmapImage holds its own copy, so the GDI images are released here.
                    bmp.Dispose();
                    // newbmp stays null when the resize produced no image, hence the check before
                    // disposing it.
                    if (newbmp != null) newbmp.Dispose();
                }
                stdPicInfoList.Add(stdPic);
            }
        }

        /// <summary>
        /// 讀取課堂學生圖片
        /// </summary>
        /// <param name="newClass"></param>
        public static void loadIESStdPicInfoList(ClassItem newClass)
        {
            string tempDir = Path.GetTempPath();
            // The folder sits under the user temp path; for example, seat 12 is looked up as
            // IES5Pic<suffix>\12.png there.
            string tempPicDir = Path.Combine(tempDir, "IES5Pic" + tmpIESPicFdr);
            stdPicInfoList = new List<stdPicInfo>();
            foreach (MemberInfo m in newClass.MembersList)
            {
                string filePath = Path.Combine(tempPicDir, m.SeatID.ToString() + ".png");
                // Members without a picture file get no entry at all, unlike
                // loadLocalStdPicInfoList, which adds an entry for every student.
                if (File.Exists(filePath))
                {
                    stdPicInfo stdPic = new stdPicInfo();
                    stdPic.SeatID = m.SeatID.ToString();
                    stdPic.bi = new BitmapImage(new Uri(filePath));
                    stdPicInfoList.Add(stdPic);
                }
            }
        }

        /// <summary>
        /// Stores only the path; the bitmap is created later by getStudentImgSrcList or
        /// getStudentImgSrc, so the file may arrive after this call. A null SeatID throws here.
        /// </summary>
        public static void addIESStdPicInfo(string SeatID, string localPicPath)
        {
            stdPicInfo stdPic = new stdPicInfo();
            stdPic.SeatID = SeatID.ToString();
            stdPic.LocalPicPath = localPicPath;
            stdPicInfoList.Add(stdPic);
        }

        /// <summary>
        /// Fills in bitmaps for path-only entries whose file now exists, and leaves missing ones
        /// null for a later retry. It returns the shared list itself, not a copy.
        /// </summary>
        public static List<stdPicInfo> getStudentImgSrcList()
        {
            foreach (stdPicInfo stdpicInfo in stdPicInfoList)
            {
                if (!String.IsNullOrEmpty(stdpicInfo.LocalPicPath) && stdpicInfo.bi == null)
                {
                    if (File.Exists(stdpicInfo.LocalPicPath))
                        stdpicInfo.bi = new BitmapImage(new Uri(stdpicInfo.LocalPicPath));
                }
            }

            return stdPicInfoList;
        }

        /// <summary>
        /// Scans every entry without stopping, so later matches override earlier ones. An entry
        /// without a path sets the result even when its bi is null, while a path entry changes the
        /// result only when it has, or can now load, an image. Returns null if no seat matches.
        /// </summary>
        public static BitmapImage getStudentImgSrc(string SeatID)
        {
            BitmapImage biRet = null;
            foreach (stdPicInfo stdpicInfo in stdPicInfoList)
                if (String.IsNullOrEmpty(stdpicInfo.LocalPicPath))
                {
                    if (stdpicInfo.SeatID.Equals(SeatID))
                        biRet = stdpicInfo.bi;
                }
                else
                {
                    if (stdpicInfo.SeatID.Equals(SeatID))
                    {
                        if (stdpicInfo.bi == null)
                        {
                            if (File.Exists(stdpicInfo.LocalPicPath))
                            {
                                stdpicInfo.bi = new BitmapImage(new Uri(stdpicInfo.LocalPicPath));
                                biRet = stdpicInfo.bi;
                            }
                        }
                        else
                            biRet = stdpicInfo.bi;
                    }

                }

            return biRet;

        }

        /// <summary>
        ///  新課堂功能---接收到IES5 context的訊息
        /// </summary>
        /// <param name="answer"></param>
        /// <param name="mi"></param>
        public static void Bridge_Controller_OnReciveAnswerEvent(HiTeach5_Activity.IRS.IRS_Answer answer, HiTeach5_Activity.MemberInfo mi = null)
        {
            // A null member is ignored completely: nothing is recorded and no event is raised.
            if (mi != null)
            {
                if (ReciveAnswering != null)
                {
                    // Unlike the other event paths, the handler runs before the seat is recorded,
                    // so a handler calling getBindingCount does not yet see this seat.
                    IES5BtnEventArgs args = new IES5BtnEventArgs(mi.SeatID.ToString());
                    ReciveAnswering(null, args);
                    if (!EchoMemberList.Contains(mi.SeatID.ToString()))
                        EchoMemberList.Add(mi.SeatID.ToString());
                }
                else
                {
                    // Without a handler the seat is recorded only if an activity with at least one
                    // class exists; otherwise the event is lost.
                    if (TeacherAssistant.H5AI != null)
                        if (TeacherAssistant.H5AI.ClassList.Count > 0)
                        {
                            if (!EchoMemberList.Contains(mi.SeatID.ToString()))
                                EchoMemberList.Add(mi.SeatID.ToString());
                            // The loop does not break, so every member in the first class with
                            // this seat ID is marked present.
                            foreach (MemberInfo memberInfo in TeacherAssistant.H5AI.ClassList[0].MembersList)
                            {
                                if (mi.SeatID == memberInfo.SeatID)
                                    if (memberInfo.MemberAttendState != EAttendState.present)
                                    {
                                        memberInfo.MemberAttendState = EAttendState.present;
                                    }
                            }
                        }
                }
            }

        }

        /// <summary>
        /// RemotePic載入後
        /// </summary>
        /// <param name="SeatID"></param>
        public static void OnRecivePicLoadedEvent(string SeatID)
        {
            // Null or empty seat IDs are dropped, and with no PicLoaded handler nothing happens.
            if (!string.IsNullOrEmpty(SeatID))
            {
                if (PicLoaded != null)
                {
                    PicLoadedEventArgs args = new PicLoadedEventArgs(SeatID);
                    PicLoaded(null, args);
                }
                else
                {
                    // 沒有被實作的話，什麼事都不用做
                }
            }
        }

        /// <summary>
        /// 接收檢視學生遙控器訊息
        /// </summary>
        /// <param name="remoteType"></param>
        /// <param name="memberID"></param>
        /// <param name="remoteAction"></param>
        /// <param name="remoteCode"></param>
        /// <param name="timeStamp"></param>
        /// <param name="qid"></param>
        public static void ReciveRemote(ERemoteType remoteType, string memberID, ERemoteAction remoteAction, int[] remoteCode, long timeStamp, string qid = "")
        {
            // memberID is both the recorded key and the value compared with SeatID text; for
            // example "7" matches the member whose SeatID is 7.
            if (ReciveAnswering != null)
            {
                if (!EchoMemberList.Contains(memberID))
                    EchoMemberList.Add(memberID);
                IES5BtnEventArgs args = new IES5BtnEventArgs(memberID);
                ReciveAnswering(null, args);
            }
            else
            {
                if (TeacherAssistant.H5AI != null)
                    if (TeacherAssistant.H5AI.ClassList.Count > 0)
                    {
                        if (!EchoMemberList.Contains(memberID))
                            EchoMemberList.Add(memberID);
                        foreach (MemberInfo memberInfo in TeacherAssistant.H5AI.ClassList[0].MembersList)
                        {
                            if (memberID.Equals(memberInfo.SeatID.ToString()))
                                if (memberInfo.MemberAttendState != EAttendState.present)
                                {
                                    memberInfo.MemberAttendState = EAttendState.present;
                                }
                        }
                    }
            }
        }

        /// <summary>
        /// 重設綁定情形
        /// </summary>
        public static void resetBindingCount()
        {
            // New list rather than Clear, matching ClassStarted; getBindingCount then returns 0.
            EchoMemberList = new List<string>();
        }

        /// <summary>
        /// Binding count.
        /// </summary>
        /// <returns></returns>
        public static int getBindingCount()
        {
            // Counts distinct IDs since the last reset, because every add is guarded by Contains.
            return EchoMemberList.Count;
        }

        /// <summary>
        /// 接收個人綁定訊息
        /// </summary>
        /// <param name="mi"></param>
        public static void ReciveRemoteBinding(MemberInfo mi = null)
        {
            // Same record-then-forward pattern as ReciveClientsTask, but routed to ReciveBinding
            // instead of ReciveAnswering.
            if (mi != null)
            {
                string showSeatID = mi.SeatID.ToString();
                if (ReciveBinding != null)
                {
                    if (!EchoMemberList.Contains(showSeatID))
                        EchoMemberList.Add(showSeatID);
                    IES5BtnEventArgs args = new IES5BtnEventArgs(showSeatID);
                    ReciveBinding(null, args);
                }
                else
                {
                    if (TeacherAssistant.H5AI != null)
                        if (TeacherAssistant.H5AI.ClassList.Count > 0)
                        {
                            if (!EchoMemberList.Contains(showSeatID))
                                EchoMemberList.Add(showSeatID);
                            foreach (MemberInfo memberInfo in TeacherAssistant.H5AI.ClassList[0].MembersList)
                            {
                                if (mi.SeatID == memberInfo.SeatID)
                                    if (memberInfo.MemberAttendState != EAttendState.present)
                                    {
                                        memberInfo.MemberAttendState = EAttendState.present;
                                    }
                            }
                        }
                }
            }
        }

        /// <summary>
        /// 接收個人綁定訊息
        /// </summary>
        /// <param name="mi"></param>
        public static void ReciveClientsTask(MemberInfo mi = null)
        {
            if (mi != null)
            {
                string showSeatID = mi.SeatID.ToString();
                if (ReciveAnswering != null)
                {
                    if (!EchoMemberList.Contains(showSeatID))
                        EchoMemberList.Add(showSeatID);
                    IES5BtnEventArgs args = new IES5BtnEventArgs(mi.SeatID.ToString());
                    ReciveAnswering(null, args);
                }
                else
                {
                    if (TeacherAssistant.H5AI != null)
                        if (TeacherAssistant.H5AI.ClassList.Count > 0)
                        {
                            if (!EchoMemberList.Contains(showSeatID))
                                EchoMemberList.Add(showSeatID);
                            foreach (MemberInfo memberInfo in TeacherAssistant.H5AI.ClassList[0].MembersList)
                            {
                                if (mi.SeatID == memberInfo.SeatID)
                                    if (memberInfo.MemberAttendState != EAttendState.present)
                                    {
                                        memberInfo.MemberAttendState = EAttendState.present;
                                    }
                            }
                        }
                }
            }
        }

        /// <summary>
        /// 團體綁定的訊息
        /// </summary>
        /// <param name="gi"></param>
        public static void ReciveGroupBinding(GroupInfo gi = null)
        {
            // Groups never go into EchoMemberList, so group binding does not change
            // getBindingCount. The event is raised again for a group already in the list.
            if (gi != null)
            {
                if (!BindingGroupInfoList.Contains(gi))
                    BindingGroupInfoList.Add(gi);
                // The "grOUP:" prefix lets one ReciveBinding handler tell group events from seat
                // IDs; GroupID 3 arrives as "grOUP:3".
                IES5BtnEventArgs args = new IES5BtnEventArgs("grOUP:" + gi.GroupID);
                if (ReciveBinding != null)
                    ReciveBinding(null, args);
            }
        }

        /// <summary>
        /// Plain assignment replaces any handler already registered instead of adding to it.
        /// </summary>
        public static void setBindRoute(RoutedEventHandler newRoute)
        {
            ReciveBinding = newRoute;
        }


        public static void ClassStarted()
        {
            // Teacher 開始上課
        }

        /// <summary>
        /// 開始上課
        /// </summary>
        /// <param name="ActivityInfo"></param>
        /// <param name="ibQrCode"></param>
        /// <param name="pinCode"></param>
        /// <param name="channelCode"></param>
        /// <param name="qrUrl"></param>
        /// <param name="VizitorML"></param>
        public static void ClassStarted(ref ActivityInfo ActivityInfo, ImageBrush ibQrCode = null, string pinCode = null, string channelCode = null, string qrUrl = null, string VizitorML = null)
        {
            HiTeachEnvironment.writeLog("Enter ClassStarted, pinCode = " + pinCode + ", channelCode = " + channelCode + ", qrUrl = " + qrUrl, "HT_Mate.txt");
            // Resets the session before anything else, so responses and groups from a previous
            // class do not leak into this one; the picture list is not touched here.
            isClassFinished = false;
            H5AI = ActivityInfo;
            BindingMemberInfoList = new List<MemberInfo>();
            EchoMemberList = new List<string>();
            BindingGroupInfoList = new List<GroupInfo>();
            if (ibQrCode != null)
                ImgBrushQrCode = ibQrCode;
            PinCode = pinCode;
            ChannelCode = channelCode;
            QrUrl = qrUrl;
            vizitorML = VizitorML;
            // vizitUrl is updated only when the URL parses; otherwise it keeps its old value,
            // which is null after ClassFinished.
            ToolLibUri uri = new ToolLibUri(qrUrl);
            if (uri.URLCreateResult)
                vizitUrl = uri.getIP();
            // Raised last, so the handler sees the new activity, codes and empty lists.
            if (AfterClassStart != null)
            {
                IES5BtnEventArgs args = new IES5BtnEventArgs("ClassStarted");
                AfterClassStart(null, args);
            }
        }

        /// <summary>
        /// Updates only the QR-related values; unlike ClassStarted it leaves the activity, the
        /// lists and isClassFinished alone.
        /// </summary>
        public static void setQrCode(ImageBrush ibQrCode, string pinCode = null, string channelCode = null, string qrUrl = null, string VizitorML = null)
        {
            HiTeachEnvironment.writeLog("Enter setQrCode(), pinCode = " + pinCode + ", channelCode = " + channelCode + ", qrUrl = " + qrUrl, "HT_Mate.txt");
            ImgBrushQrCode = ibQrCode;
            PinCode = pinCode;
            ChannelCode = channelCode;
            QrUrl = qrUrl;
            vizitUrl = qrUrl;
            vizitorML = VizitorML;
            ToolLibUri uri = new ToolLibUri(qrUrl);
            if (uri.URLCreateResult)
                vizitUrl = uri.getIP();
        }

        public static ImageSource getQrCodeImgSource()
        {
            if (ImgBrushQrCode == null)
                return null;
            else
                return ImgBrushQrCode.ImageSource;
        }

        /// <summary>
        /// Clears the pin, channel and URLs only; the activity, response lists, QR brush and
        /// vizitorML remain, so getQrCodeImgSource can still return the old image.
        /// </summary>
        public static void ClassFinished()
        {
            HiTeachEnvironment.writeLog("Enter ClassFinished(), pinCode = null, channelCode = null, qrUrl = null", "HT_Mate.txt");
            // 下課
            PinCode = null;
            ChannelCode = null;
            vizitUrl = null;
            QrUrl = null;
            isClassFinished = true;
        }

        /// <summary>
        /// 匯出 Summary excel
        /// </summary>
        /// <param name="uiCtrl"></param>
        /// <param name="closeEvent"></param>
        public static void exportSummary2Excel(Grid uiCtrl, RoutedEventHandler closeEvent)
        {
            // Each data source is fetched in its own try, so one failure only logs and leaves its
            // flag false. isHaveExam is true only if both the exam and LSA calls succeed, and a
            // null H5AI makes every fetch fail this way.
            bool ret = false;
            /// 課堂結束前，最後一次把 LSA(課中評量匯總表) 和 ExamSummary(測驗評量匯總表) 寫到資料中
            HT5ActivitySummary HT5ActSummary = new HT5ActivitySummary();
            List<LSA_Sheet> LSA_SheetList = null;
            List<ExamSummary> ExamSummaryList = null;
            List<CollateSummary> CollateSummaryList = null;
            ActivitySummary activitySummary = null;
            bool isHaveExam = false, isHaveColation = false, isHaveActSummary = false;
            int studentPushsCnt = 0;
            try
            {

                ExamSummaryList = TeacherAssistant.H5AI.GetExamSummaryList();
                LSA_SheetList = TeacherAssistant.H5AI.GetLSA_Results();
                isHaveExam = true;

            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("GetExamSummaryList() exception : " + ex.Message, "HT_Mate.txt");
            }

            #region 收集作業
            // Total submitted works over all collection jobs; for example, jobs with 3 and 4
            // pushes give 7.
            studentPushsCnt = 0;
            try
            {
                CollateSummaryList = TeacherAssistant.H5AI.GetCollateSummaryList();
                isHaveColation = true;
                if (CollateSummaryList != null)
                {
                    foreach (CollateSummary colateInfo in CollateSummaryList)
                    {
                        foreach (KeyValuePair<string, string> studentPushInfo in colateInfo.StudentPushs)
                        {
                            studentPushsCnt++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("GetCollateSummaryList() exception : " + ex.Message, "HT_Mate.txt");
            }
            #endregion

            HiTeachEnvironment.writeLog("共取得作品收集任務 : " + studentPushsCnt.ToString(), "HT_Mate.txt");

            #region 活動
            try
            {
                activitySummary = TeacherAssistant.H5AI.GetActivitySummary();
                isHaveActSummary = true;
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("GetActivitySummary() exception : " + ex.Message, "HT_Mate.txt");
            }
            #endregion

            var msg = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006617");
            List<string> myMsgStr = new List<string>() { HT_ARM.HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00072"), HT_ARM.HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00073"), };
            // The question dialog and its two options are always built, but it is shown only when
            // there are submitted works; its Yes and first-option state are read later by the zip
            // task.
            WinMsgDialog msgDlg = new WinMsgDialog(WinMsgDialog.MsgType.Q, WinMsgDialog.BtnType.YESNO, msg, myMsgStr);
            List<string> myOptMsgStr = new List<string>() { HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006618"), HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006619"), };
            msgDlg.setOptContList(myOptMsgStr);
            if (studentPushsCnt > 0)
            {
                msgDlg.ShowDialog();
            }

            // With no submitted works the export goes ahead without asking; otherwise only a Yes
            // answer continues.
            bool goNext = false;
            if (studentPushsCnt == 0)
                goNext = true;
            else
            {
                if (msgDlg.isYesClick)
                    goNext = true;
            }

            if (goNext)
            {
                // Without an activity summary the method ends silently, with no save dialog.
                if (activitySummary != null)
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.Title = HT_ARM.HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00174");
                    dlg.DefaultExt = ".xlsx";
                    dlg.Filter = "Excel files (.xlsx)|*.xlsx|Excel 97-2003 files (.xls)|*.xls";
                    // Default name is the activity name followed by a "-yyyyMMddHHmm" timestamp of
                    // the current time.
                    dlg.FileName = activitySummary.ActivityName + DateTime.Now.ToString("-yyyyMMddHHmm");
                    if (dlg.ShowDialog() == true)
                    {
                        // The wait cursor is put back to Arrow by exportSummary2Excel2 through the
                        // dispatcher, on both the success and failure paths.
                        uiCtrl.Cursor = Cursors.Wait;

                        if (isHaveColation)
                        {
                            /// 學生作品打包至ZIP
                            Task task = new Task(() =>
                            {
                                if (msgDlg.isYesClick && msgDlg.isOp1Check) // 打包
                                {
                                    try
                                    {
                                        FileInfo myDlgFInfo = new FileInfo(dlg.FileName);
                                        // The zip goes next to the chosen file with the same base
                                        // name; choosing "report.xlsx" yields "report.zip" in that
                                        // folder.
                                        string myZIPFname = Path.Combine(myDlgFInfo.Directory.FullName, Path.GetFileNameWithoutExtension(myDlgFInfo.Name) + ".zip");
                                        // OpenOrCreate with Update mode opens an existing zip of
                                        // that name and adds entries to it instead of replacing
                                        // it.
                                        using (FileStream zipToOpen = new FileStream(myZIPFname, FileMode.OpenOrCreate))
                                        {
                                            using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
                                            {
                                                foreach (CollateSummary cn in CollateSummaryList)
                                                {
                                                    #region 收集作業
                                                    if (cn.StudentPushs.Count > 0)
                                                    {
                                                        foreach (KeyValuePair<string, string> kv in cn.StudentPushs)
                                                        {
                                                            try
                                                            {
                                                                string keyName = kv.Key;
                                                                string filename = kv.Value;
                                                                myDlgFInfo = new FileInfo(filename);
                                                                // Each work is stored under its job name with the
                                                                // student key and the source extension; job "Essay",
                                                                // key "05" and file "x.jpg" give "Essay/05.jpg". The
                                                                // inner try lets one unreadable file be skipped
                                                                // without stopping the rest.
                                                                archive.CreateEntryFromFile(filename, cn.CollateJobName + "/" + keyName + myDlgFInfo.Extension);
                                                            }
                                                            catch (Exception ex1)
                                                            {
                                                                HiTeachEnvironment.writeLog("匯出學生作品Zip 出錯, file : " + kv.Key + "=>" + kv.Value + ":" + ex1.Message, "HT_Mate.txt");
                                                            }
                                                        }
                                                    }
                                                    #endregion
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        HiTeachEnvironment.writeLog("匯出學生作品Zip exception : " + ex.Message, "HT_Mate.txt");
                                    }




                                }

                            });
                            task.Start();
                        }


                        // The spreadsheet is written only when both exam and activity summaries
                        // were fetched; otherwise nothing is exported, and the failure is recorded
                        // and the cursor put back as for a failed export.
                        if (isHaveExam && isHaveActSummary)
                        {
                            // The export result goes to exportSummary2Excel2, and ret is written
                            // from this task; the continuation reads it only after the task has
                            // finished.
                            Task task = new Task(() =>
                            {
                                bool bRet = HT5ActSummary.export2Excel(dlg.FileName, activitySummary, ExamSummaryList, LSA_SheetList);
                                ret = exportSummary2Excel2(uiCtrl, bRet, dlg.FileName);
                            });

                            // closeEvent fires only if the user chose to open the exported file,
                            // and it is invoked from the continuation without going through the
                            // Dispatcher.
                            task.ContinueWith((q) =>
                            {
                                if (closeEvent != null)
                                    if (ret)
                                        closeEvent(null, new RoutedEventArgs());
                            });
                            task.Start();
                        }
                        else exportSummary2Excel2(uiCtrl, false, dlg.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// 匯出作業
        /// </summary>
        public static bool exportSummary2Excel2(Grid uiCtrl, bool isSuccess, string dlgFileName)
        {
            // Dispatcher.Invoke is synchronous, so ret is final when the method returns even
            // though the work runs on the UI thread at ApplicationIdle priority.
            bool ret = false;
            string msgOpenErr = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006609");
            string msgExport = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006608");

            uiCtrl.Dispatcher.Invoke(new Action(() =>
            {
                excelExpFileName = dlgFileName;
                isExcelExpSuccess = isSuccess;
                uiCtrl.Cursor = Cursors.Arrow;
                if (isSuccess)
                {
                    string msg_caption = dlgFileName + " " + msgExport;
                    string msg_title = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005805"); // 提示
                    List<string> myMsgStr = new List<string>() { HT_ARM.HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00072"), HT_ARM.HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00073"), };
                    WinMsgDialog msgForm = new WinMsgDialog(WinMsgDialog.MsgType.INFO, WinMsgDialog.BtnType.YESNO, msg_caption, myMsgStr);
                    msgForm.ShowDialog();
                    // ret is true only after a successful export that the user asked to open; it
                    // stays true even if starting the program fails and the error box is shown.
                    if (msgForm.isYesClick)
                    {
                        ret = true;
                        uiCtrl.Cursor = Cursors.Wait;
                        ProcessStartInfo procInfo = new ProcessStartInfo();
                        procInfo.FileName = dlgFileName;
                        // Shell execution opens the file with whatever program is associated with
                        // its extension.
                        procInfo.UseShellExecute = true;
                        try
                        {
                            Process.Start(procInfo);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(msgOpenErr + Environment.NewLine + ex.Message);
                        }
                    }
                }
            }), DispatcherPriority.ApplicationIdle);
            return ret;
        }
        // End of exportSummary2Excel2

    }
}
