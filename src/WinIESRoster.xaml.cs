/*
 * Runs a roster picker window where the user chooses a class from four tabs: school courses, the
 * teacher's own courses, locally stored groups, or a quick dynamic class. On load and on each
 * sign-in change, it reads the sign-in state. It then starts background work: it always syncs the
 * local roster folder from blob storage, and when signed in it also fetches the teacher's courses
 * and the school's subjects. Each job ends by marshalling back to the dispatcher to build its
 * tab's buttons. Clicking a class either previews its roster in a classroom assistant dialog or
 * marks it as the confirm target. Confirming turns that target into the public newClass, with
 * cloud rosters merged against a saved group file in getClassWGrp, and starts a background photo
 * download. The field classType, set by setMenu and Window_Loaded, decides which tab's button list
 * and confirm target the click handlers use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using HT_BLL;
using HiTeach5_Activity;
using HT_ARM;
using static HT_ARM.HiTeachLink;
using HT_Remote;

namespace HT_Mate
{
    /// <summary>
    /// WinIESRoster.xaml 的互動邏輯
    /// </summary>
    public partial class WinIESRoster : System.Windows.Window
    {
        private bool isSyncLocalClass = false;
        private IES5 i5;
        private bool isSokratesMode = false;
        /// <summary>
        /// Current tab: 1 school, 2 teacher, 3 local, 4 dynamic, matching the cases in setMenu. It
        /// decides which button list and confirm target btnClass_Click, BorderConfirm_MouseUp and
        /// getClassWGrp read. Window_Loaded starts it at 3.
        /// </summary>
        private int classType = 0;
        private ucIES5LoginBtn loginBtn = null;
        /// <summary>
        /// Guards Window_Loaded so the login button and the first load are set up once, even if WPF
        /// raises Loaded again for the same window.
        /// </summary>
        private bool isloaded = false;

        #region Info
        /// <summary>
        /// The window's result. The confirm border or the dynamic-class path fill it before
        /// closing, and exit and cancel set it to null. It is public, so the opener can read it
        /// once the window has closed.
        /// </summary>
        public ClassItem newClass = null;
        private string id_token;
        private string access_token;
        private string school_code;
        private string periodCurr;
        private string login_name;
        private string login_picture;
        /// <summary>
        /// Replaced with a new source before each teacher, school or student request. Its token is
        /// handed to the CoreService2 call that follows.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Written by the background request tasks and read by their ContinueWith callbacks, which
        /// run only after the writing task has ended. Both results stay null until the first reply,
        /// and the confirm path later reads them for grade and school names.
        /// </summary>
        private HT_Remote.IES5TeacherInfoResult TeacherInfoResult = null;
        private HT_Remote.IES5TeacherSchoolInfoResult TeacherSchoolInfoResult = null;
        /// <summary>
        /// Numbers the subject buttons. It is never reset, so each reload keeps counting and button
        /// names stay distinct across reloads. It also advances for in-course subjects of other
        /// periods, which get no button.
        /// </summary>
        private int subjectPtr = 0;
        /// <summary>
        /// Subject buttons of the school tab; btnSubject_Click walks this list to move the
        /// selection.
        /// </summary>
        private List<ucIES5ClassButton> btnSubjectList = null;
        /// <summary>
        /// Per-tab class button lists, rebuilt by chagneSbjClass, showTeacherClass and
        /// showLocalClass. Each tab restarts its button names at btnClass0, so btnClass_Click must
        /// pick the list by classType rather than search all three.
        /// </summary>
        private List<ucIES5ClassInfoBtn> btnClassInfoListSchool = null;
        private List<ucIES5ClassInfoBtn> btnClassInfoListTeacher = null;
        private List<ucIES5ClassInfoBtn> btnClassInfoListLocal = null;
        /// <summary>
        /// The subject whose classes fill the school tab. showSubjectClass sets it to the first
        /// current-period subject, and btnSubject_Click changes it.
        /// </summary>
        private HT_Remote.subjectInfo siCurr = null;
        /// <summary>
        /// Confirm target of each tab: school, teacher and local. Each is null unless the chosen
        /// class has at least one student. The matching confirm text is drawn in the accent color
        /// only while the field is set.
        /// </summary>
        private ucIES5ClassInfoBtn iesBtnClass1 = null;
        private ucIES5ClassInfoBtn iesBtnClass2 = null;
        private ucIES5ClassInfoBtn iesBtnClass3 = null;

        #region 以下字串為此類別的預設值, 以求最佳顯示, 載入畫面時會用多語言的內容加以取代
        private string strMsgNotLogin = "無課程資料, 請先登入";
        private string strMsgNoCalass = "無課程資料";
        private string strMsgNetWorkError = "網路讀取異常";
        private string strMsgSyncAbort = "同步已取消";
        private string strMsgSyncError = "同步失敗";
        private string strMsgNoSyncClass = "您選擇的是同步班級,在未完成同步下仍可進行活動,但名單可能不是最新的,確定要繼續嗎?";
        #endregion

        /// <summary>
        /// Outcome of the last syncLocalClass run. It stays false on failure, cancel, missing
        /// network or exception, and is set true when not signed in. While false, local groups of
        /// type 5 ask before they are used.
        /// </summary>
        private bool isSyncLocalClassSuccess = false;
        private CoreService2Info cs2APIInfo;
        /// <summary>
        /// Created anew on the dispatcher at the start of each loadClass, before the sync task
        /// starts. syncLocalClass, showLocalClass and BorderCancelSync_MouseUp therefore all act on
        /// the current run's source.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Roster built only for the preview dialog in btnClass_Click; unlike newClass it never
        /// becomes the window's result.
        /// </summary>
        private ClassItem newClassT = null;
        /// <summary>
        /// GroupID for which the user already agreed in btnClass_Click to use an unsynced roster.
        /// BorderConfirm_MouseUp skips its own prompt for that group. -1 means no group has been
        /// accepted yet.
        /// </summary>
        private int lstGroupIDAsked = -1;
        #endregion

        #region 建構式
        public WinIESRoster()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the passed cs2APIInfo only when it is non-null. In a non-debug sign-in,
        /// ConnectHiTeach5 later replaces it with the value parsed from the sign-in info.
        /// </summary>
        public WinIESRoster(IES5 i5, CoreService2Info cs2APIInfo = null, IES5CreateLlessonParamInfos createLlessonParamInfos = null)
        {
            InitializeComponent();
            this.i5 = i5;
            this.isSokratesMode = i5.getSokratesMode();
            if (cs2APIInfo != null) this.cs2APIInfo = cs2APIInfo;
        }
        #endregion

        // 在畫面載入完成後,執行下列動作
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isloaded)
            {
                // Swaps the built-in message defaults for the multilingual strings. This must
                // happen before loadClass, because its continuations show these messages.
                strMsgNotLogin = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005025");
                strMsgNoCalass = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005026");
                strMsgNetWorkError = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005027");
                strMsgSyncAbort = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005030");
                strMsgSyncError = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005031");
                strMsgNoSyncClass = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005032");

                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbCancelSync, "UISTRINGITEM005029");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbLocalNoClass, "UISTRINGITEM005028");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbMain, "UISTRINGITEM005000");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbSchool, "UISTRINGITEM005001");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbTeacher, "UISTRINGITEM005002");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbLocal, "UISTRINGITEM005003");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbDynamic, "UISTRINGITEM005004");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbConfirm1, "UISTRINGITEM001313");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbCancel1, "UISTRINGITEM001312");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbConfirm2, "UISTRINGITEM001313");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbCancel2, "UISTRINGITEM001312");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbConfirm3, "UISTRINGITEM001313");
                HiTeachMultiLang.mlARM.setQueryableMLString<TextBlock>(this.tbCancel3, "UISTRINGITEM001312");

                // Opens on the local tab: its header is highlighted and classType becomes 3. This
                // matches setMenu(3) except that the other grids are not collapsed here.
                this.bdrLocal.Background = (new BrushConverter().ConvertFrom("#1eacf5") as SolidColorBrush);
                this.tbLocal.Foreground = this.Resources["BackGroundMain"] as SolidColorBrush;
                this.gridLocal.Visibility = Visibility.Visible;
                this.classType = 3;

                // The login button is created in code and added to gridLoginInfo before
                // ConnectHiTeach5 runs, because that method queues a setIES5LoginInfo call on it.
                loginBtn = new ucIES5LoginBtn();
                loginBtn.Margin = new Thickness(20, 0, 0, 0);
                this.gridLoginInfo.Children.Add(loginBtn);
                loginBtn.setIES5LoginName("");

                isloaded = true;

                // Reads the sign-in state first so that loadClass has the tokens and school code.
                // The call can block this UI thread for up to 400 ms while it waits.
                ConnectHiTeach5();
                loadClass();
                // This blank name is set immediately. The name and picture that ConnectHiTeach5
                // queued at ApplicationIdle run after this handler returns, so they still end up
                // on the button.
                loginBtn.setIES5LoginName("");
            }
        }

        // 關閉視窗時,執行的動作
        private void Window_Closing(object sender, CancelEventArgs e) { }

        // 按下 exit
        private void TextBlockExit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Exit leaves no result: newClass is cleared before the window closes.
            newClass = null;
            i5.Dispose();
            this.Close();
        }

        // 右鍵 按下 !!!
        private void Border_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only in multilingual query mode: a right click directly over a TextBlock opens
            // PopupWindow with that TextBlock's ToolTip. The popup sits 180 units left of and 25
            // below the pointer, measured against the application's main window.
            if (HiTeachMultiLang.isQueryMLMode)
            {
                System.Windows.IInputElement q = System.Windows.Input.Mouse.DirectlyOver;
                if (q.GetType() == typeof(System.Windows.Controls.TextBlock))
                {
                    System.Windows.Controls.TextBlock tbIES = (System.Windows.Controls.TextBlock)q;
                    this.PopupWindow.IsOpen = true;
                    this.lblInfo.Content = tbIES.ToolTip;
                    Point qOffset = Mouse.GetPosition(Application.Current.MainWindow);
                    this.PopupWindow.HorizontalOffset = qOffset.X - 180;
                    this.PopupWindow.VerticalOffset = qOffset.Y + 25;
                }
            }
        }

        /// <summary>
        /// Can be called from outside the window. The reconnect and the full reload are queued on
        /// the dispatcher at ApplicationIdle, so they run on the UI thread after pending work, and
        /// every list is rebuilt.
        /// </summary>
        public void IES5LoginInfoChanged()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ConnectHiTeach5();
                loadClass();
            }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Copies the sign-in values into fields for later requests. Debug mode takes them from
        /// ies5DebugInfos and keeps the existing cs2APIInfo; otherwise they come from ies5Infos,
        /// with cs2APIInfo parsed from the host_now JSON. Each wait is a single sleep, not a retry
        /// loop. If the connection check fails, nothing changes and nothing is logged. If connected
        /// but not signed in, only the name and picture are blanked; tokens and school code keep
        /// their earlier values.
        /// </summary>
        private void ConnectHiTeach5()
        {
            if (ConnectStatus.isConnect()) { } else { Thread.Sleep(100); } // 有可能操作到建構式的 屬性參數, 這時 HiTeach5程式還沒有 MateRoster, 會發生錯誤
            if (ConnectStatus.getCurrConnectSts() < 15) { Thread.Sleep(300); } // main 還沒有撈 app.config
            if (ConnectStatus.isConnectSuccess())
            {
                if (ConnectStatus.isIes5LoginSuccess())
                {
                    if (HiTeachLink.isDebugMode)
                    {
                        this.id_token = HiTeachLink.ies5DebugInfos.id_token;
                        this.access_token = HiTeachLink.ies5DebugInfos.access_token;
                        this.school_code = HiTeachLink.ies5DebugInfos.school_now;
                        this.periodCurr = HiTeachLink.ies5DebugInfos.school_period_now;
                        this.login_name = HiTeachLink.ies5DebugInfos.login_name;
                        this.login_picture = HiTeachLink.ies5DebugInfos.login_picture;
                    }
                    else
                    {
                        this.id_token = HiTeachLink.ies5Infos.id_token;
                        this.access_token = HiTeachLink.ies5Infos.access_token;
                        this.school_code = HiTeachLink.ies5Infos.school_now;
                        this.periodCurr = HiTeachLink.ies5Infos.school_period_now;
                        this.login_name = HiTeachLink.ies5Infos.login_name;
                        this.login_picture = HiTeachLink.ies5Infos.login_picture;
                        cs2APIInfo = JsonConvert.DeserializeObject<CoreService2Info>(HiTeachLink.ies5Infos.host_now);
                    }
                }
                else
                {
                    this.login_name = "";
                    this.login_picture = "";
                }

                // Queued at idle priority so it runs after the caller finishes, on the UI thread
                // that owns loginBtn.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    loginBtn.setIES5LoginInfo(this.login_name, this.login_picture);
                }), DispatcherPriority.ApplicationIdle);

                writeTmpLog("ConnectHiTeach5()", "school_code :" + school_code, "periodCurr :" + periodCurr);
            }
        }

        /// <summary>
        /// Clears every class panel, then starts up to three independent loads. The local roster
        /// sync always runs; the teacher course list and school subject list run only when signed
        /// in. Each background task ends in a ContinueWith that uses Dispatcher.Invoke, because
        /// continuations run on pool threads. Nothing is awaited, so the method returns at once and
        /// the tabs fill in whatever order the requests finish.
        /// </summary>
        private void loadClass()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.stkPnlSubject1.Children.Clear();
                this.stkPnlClass1.Children.Clear();
                this.stkPnlClass2.Children.Clear();
                this.stkPnlClass3.Children.Clear();

                this.gridSchool.Cursor = Cursors.Wait;
                this.gridTeacher.Cursor = Cursors.Wait;
                this.gridLocal.Cursor = Cursors.Wait;
                this.gridLocalCover.Visibility = Visibility.Visible;
                // A fresh source for this load. syncLocalClass reads it once t1 starts, so it must
                // be created first, inside this synchronous Invoke.
                cancellationTokenSource = new CancellationTokenSource();
                tbSyncError.Visibility = Visibility.Hidden;
                this.gridLocalConfirm.Visibility = Visibility.Hidden;
            }));
            var t1 = Task.Run(async () =>
            {
                await syncLocalClass();
            });
            // Runs whether the sync succeeded, failed, threw or was cancelled; showLocalClass
            // reads the outcome and the cancel state to choose its message. The local header text
            // is dimmed only when the local tab is not the one on show.
            t1.ContinueWith((tsk) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    gridLocalCover.Visibility = Visibility.Collapsed;
                    gridLocalConfirm.Visibility = Visibility.Visible;
                    showLocalClass();
                    if (this.gridLocal.Visibility == Visibility.Collapsed) tbLocal.Foreground = new BrushConverter().ConvertFrom("#D3D4D6") as SolidColorBrush;
                    this.gridLocal.Cursor = Cursors.Arrow;
                }));
            });

            // Teacher and school loads start only after a successful sign-in. The school load also
            // needs a school code; without one the school tab shows the no-class cover.
            if (ConnectStatus.isIes5LoginSuccess())
            {
                // The covers are lifted before the requests run. showGetTeacherInfoError or
                // showGetSchoolInfoError put them back if a request fails.
                this.gridSchoolCover.Visibility = Visibility.Collapsed;
                this.stkPnlConfirm1.Visibility = Visibility.Visible;
                this.gridTeacherCover.Visibility = Visibility.Collapsed;
                this.stkPnlConfirm2.Visibility = Visibility.Visible;

                var t2 = Task.Run(async () =>
                {
                    await getTeacherInfo();
                });
                // Checks run in this order: a missing result or a non-OK status means network
                // error; null or empty courses means no classes; non-empty error text means
                // network error. Only when all pass are the teacher buttons built. The cursor is
                // reset in every case.
                t2.ContinueWith((tsk) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (TeacherInfoResult == null) showGetTeacherInfoError(strMsgNetWorkError);
                        else
                        {
                            if (TeacherInfoResult.StatusCode == HttpStatusCode.OK)
                            {
                                if (TeacherInfoResult.courses == null) showGetTeacherInfoError(strMsgNoCalass);
                                else
                                {
                                    if (TeacherInfoResult.courses.Count == 0) showGetTeacherInfoError(strMsgNoCalass);
                                    else
                                    {
                                        if (string.IsNullOrEmpty(TeacherInfoResult.error))
                                        {
                                            showTeacherClass();
                                            if (this.gridTeacher.Visibility == Visibility.Collapsed) tbTeacher.Foreground = new BrushConverter().ConvertFrom("#D3D4D6") as SolidColorBrush;
                                        }
                                        else showGetTeacherInfoError(strMsgNetWorkError);
                                    }
                                }
                            }
                            else showGetTeacherInfoError(strMsgNetWorkError);
                        }
                        this.gridTeacher.Cursor = Cursors.Arrow;
                    }));
                });

                if (!string.IsNullOrEmpty(school_code))
                {
                    var t3 = Task.Run(async () =>
                    {
                        await getSchoolInfo();
                    });
                    // Applies the same checks as the teacher result, but to the school's subjects
                    // list, and builds the subject buttons on success.
                    t3.ContinueWith((tsk) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (TeacherSchoolInfoResult == null) showGetSchoolInfoError(strMsgNetWorkError);
                            else
                            {
                                if (TeacherSchoolInfoResult.StatusCode == HttpStatusCode.OK)
                                {
                                    if (TeacherSchoolInfoResult.subjects == null) showGetSchoolInfoError(strMsgNoCalass);
                                    else
                                    {
                                        if (TeacherSchoolInfoResult.subjects.Count == 0) showGetSchoolInfoError(strMsgNoCalass);
                                        else
                                        {
                                            if (string.IsNullOrEmpty(TeacherSchoolInfoResult.error))
                                            {
                                                showSubjectClass();
                                                if (this.gridSchool.Visibility == Visibility.Collapsed) tbSchool.Foreground = new BrushConverter().ConvertFrom("#D3D4D6") as SolidColorBrush;
                                            }
                                            else showGetSchoolInfoError(strMsgNetWorkError);
                                        }
                                    }
                                }
                                else showGetSchoolInfoError(strMsgNetWorkError);
                            }
                            this.gridSchool.Cursor = Cursors.Arrow;
                        }));
                    });
                }
                else
                {
                    this.gridSchool.Cursor = Cursors.Arrow;
                    showGetSchoolInfoError(strMsgNoCalass);
                }
            }
            else
            {
                // Not signed in: both cloud tabs stay covered with the not-signed-in text, and
                // only the local sync runs.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.gridSchool.Cursor = Cursors.Arrow;
                    this.gridTeacher.Cursor = Cursors.Arrow;
                    showGetTeacherInfoError(strMsgNotLogin);
                    showGetSchoolInfoError(strMsgNotLogin);
                }));
            }
        }

        /// <summary>
        /// Covers the teacher tab, hides its confirm panel and shows errStr. It touches controls
        /// directly, so it must be called on the UI thread, as every caller here is.
        /// </summary>
        private void showGetTeacherInfoError(string errStr)
        {
            this.gridTeacherCover.Visibility = Visibility.Visible;
            this.stkPnlConfirm2.Visibility = Visibility.Collapsed;
            this.tbTeacherNoClass.Text = errStr;
        }

        /// <summary>
        /// School-tab twin of showGetTeacherInfoError.
        /// </summary>
        private void showGetSchoolInfoError(string errStr)
        {
            this.gridSchoolCover.Visibility = Visibility.Visible;
            this.stkPnlConfirm1.Visibility = Visibility.Collapsed;
            this.tbSchoolNoClass.Text = errStr;
        }

        /// <summary>
        /// Fetches the teacher's courses and schools on a pool thread into TeacherInfoResult.
        /// loadClass's continuation reads it, and so does the confirm path when it looks up school
        /// names. If the call throws, the task faults and the field keeps its earlier value; the
        /// continuation still runs.
        /// </summary>
        private async Task getTeacherInfo()
        {
            tokenSource = new CancellationTokenSource();

            TeacherInfoResult = await Task.Run(() => CoreService2.IES5TeacherInfo(id_token, access_token, this.cs2APIInfo, tokenSource.Token));
            if (TeacherInfoResult.StatusCode == HttpStatusCode.OK)
            {
                if (string.IsNullOrEmpty(TeacherInfoResult.error))
                {
                    if (CoreService2.LastResponse != null)
                    {
                    }
                }
            }
            writeTmpLog("getTeacherInfo()", "StatusCode :" + TeacherInfoResult.StatusCode, " error :" + TeacherInfoResult.error);
        }

        /// <summary>
        /// Same pattern for the current school_code. The result feeds showSubjectClass,
        /// chagneSbjClass and the grade names in getClassWGrp.
        /// </summary>
        private async Task getSchoolInfo()
        {
            tokenSource = new CancellationTokenSource();

            TeacherSchoolInfoResult = await Task.Run(() => CoreService2.IES5SchoolInfo(this.school_code, id_token, access_token, this.cs2APIInfo, tokenSource.Token));
            if (TeacherSchoolInfoResult.StatusCode == HttpStatusCode.OK)
            {
                if (string.IsNullOrEmpty(TeacherSchoolInfoResult.error))
                {
                    if (CoreService2.LastResponse != null)
                    {
                    }
                }
            }
            writeTmpLog("getSchoolInfo()", "StatusCode :" + TeacherSchoolInfoResult.StatusCode, " error :" + TeacherSchoolInfoResult.error);
        }

        /// <summary>
        /// Downloads the teacher's local/roster blob folder into BRFolder. Success needs every one
        /// of these: network available, no cancel, a folder result, and either no listed blobs, or
        /// both matching MD5s and syncBlobRoser success. Any exception is logged to
        /// HT_Mate_Roster.txt and leaves the flag false. When not signed in there is nothing to
        /// sync, and the flag is set true so local groups are used without a prompt.
        /// </summary>
        private async Task syncLocalClass()
        {
            if (ConnectStatus.isIes5LoginSuccess())
            {
                try
                {
                    isSyncLocalClassSuccess = false;
                    if (HWMonitor.IsNetworkAvailable())
                    {
                        AzureClient azureClient = new AzureClient();
                        // Deleting first means no files from an earlier sync remain alongside a
                        // new download.
                        if (Directory.Exists(HiTeachEnvironment.BRFolder)) Directory.Delete(HiTeachEnvironment.BRFolder, true);
                        var blbFolder = await azureClient.DownloadFolderSemMd5Async(HiTeachLink.ies5Infos.teacher_uri, HiTeachLink.ies5Infos.teacher_sas, "local/roster",
                            HiTeachEnvironment.BRFolder, cancellationTokenSource);
                        // Cancellation is checked only after the folder download call has
                        // returned.
                        if (cancellationTokenSource.IsCancellationRequested)isSyncLocalClassSuccess = false;
                        else
                        {
                            if (blbFolder == null)isSyncLocalClassSuccess = false;
                            else 
                            {
                                // Each local file's Base64 MD5 is compared with the blob's stored
                                // hash. One mismatch marks the sync as failed, but every blob is
                                // still checked and syncBlobRoser still runs.
                                bool isMD5AllSame = true;
                                if (blbFolder.blobs == null) isSyncLocalClassSuccess = true;
                                else 
                                {
                                    foreach (var bti in blbFolder.blobs) 
                                    {
                                        string localFn = Path.Combine(HiTeachEnvironment.BRFolder, bti.Name);
                                        string strMD5 = MD5Helper.getFileMD5B64Str(localFn);
                                        if (!bti.MD5ContHashB64.Equals(strMD5)) isMD5AllSame = false;
                                    }

                                    BlobSync.syncBlobRoser(HiTeachLink.ies5Infos.teacher_uri);
                                    // Both the BlobSync success flag and the MD5 check must hold.
                                    // syncBlobRoser runs only when the folder listed blobs.
                                    if (BlobSync.isSyncBlobRoserSuccess & isMD5AllSame) isSyncLocalClassSuccess = true;
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    HiTeachEnvironment.writeLog("同步名單失敗 :" + ex.Message + Environment.NewLine, @"HT_Mate_Roster.txt");
                }
            }
            else isSyncLocalClassSuccess = true;
        }

        /// <summary>
        /// Logs the reply sizes, then at idle priority builds one button per subject that is in the
        /// current period and appears in at least one of the teacher's courses at this school. The
        /// first such button is selected and its subject becomes siCurr; chagneSbjClass then fills
        /// the class list.
        /// </summary>
        private void showSubjectClass()
        {
            this.writeTmpLog("showSubjectClass()", "Start...", null);
            if (TeacherSchoolInfoResult.subjects == null) this.writeTmpLog("showSubjectClass()", "subjects = null", null);
            else this.writeTmpLog("showSubjectClass()", "subjects :" + TeacherSchoolInfoResult.subjects.Count, null);
            if (TeacherSchoolInfoResult.courses == null) this.writeTmpLog("showSubjectClass()", "courses =null", null);
            else this.writeTmpLog("showSubjectClass()", "courses :" + TeacherSchoolInfoResult.courses.Count, null);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.stkPnlSubject1.Children.Clear();
                bool isFirst = false;
                btnSubjectList = new List<ucIES5ClassButton>();
                if (TeacherSchoolInfoResult.subjects != null)
                {
                    foreach (subjectInfo s in TeacherSchoolInfoResult.subjects)
                    {
                        // 先看看現在週期的科目, 是否有在老師課表裏面, 不是的話, 就不可能有班級來做連動
                        bool isInCoures = false;
                        foreach (courseDetailInfo ai in TeacherSchoolInfoResult.courses ?? new List<courseDetailInfo>())
                        {
                            if (ai.subject.id == s.id)
                            {
                                isInCoures = true;
                                break;
                            }
                        }

                        // Example with subjectPtr at 0 and three in-course subjects, where A and C
                        // are in periodCurr and B is not. A gets btnSubject0, B only moves the
                        // counter to 2, and C gets btnSubject2.
                        if (isInCoures)
                        {
                            if (s.periodId == periodCurr)
                            {
                                ucIES5ClassButton btn = new ucIES5ClassButton("btnSubject" + subjectPtr.ToString(), s.name, new RoutedEventHandler(btnSubject_Click), ucIES5ClassButton.Ies5ButonType.Subject, false);
                                // btnSubject_Click finds the clicked subject by comparing this
                                // Name with the Text carried in the click's event args.
                                btn.Name = "btnSubject" + subjectPtr.ToString();
                                if (!isFirst)
                                {
                                    btn.isSelect = true;
                                    isFirst = true;
                                    siCurr = s;
                                }
                                else btn.isSelect = false;
                                btn.Margin = new Thickness(6, 0, 0, 0);
                                btn.subjectID = s.id;
                                btn.sbjInfo = s;
                                this.stkPnlSubject1.Children.Add(btn);
                                btnSubjectList.Add(btn);
                            }
                            subjectPtr += 1;
                        }
                    }
                }
                // chagneSbjClass does nothing while siCurr is null, so on a first load with no
                // matching subject the class panel stays empty.
                chagneSbjClass();
                if (siCurr == null) this.writeTmpLog("showSubjectClass()", "Finish", "siCurr = null");
                else this.writeTmpLog("showSubjectClass()", "Finish", "siCurr id:" + siCurr.id + ", siCurr period :" + siCurr.periodId);
            }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Rebuilds the school tab's class list for siCurr, with one button per class of every
        /// course whose subject id matches. Names restart at btnClass0. The confirm text starts in
        /// the disabled color and iesBtnClass1 is cleared. Only a first class with students becomes
        /// the confirm target, so if the first class is empty nothing can be confirmed until
        /// another class is clicked.
        /// </summary>
        private void chagneSbjClass()
        {
            this.writeTmpLog("chagneSbjClass()", "Start", null);
            if (siCurr != null)
            {
                this.stkPnlClass1.Children.Clear();
                bool isFirst = false;
                int ptr = 0;
                this.tbConfirm1.Foreground = (new BrushConverter().ConvertFrom("#F2F2F2") as SolidColorBrush);
                btnClassInfoListSchool = new List<ucIES5ClassInfoBtn>();
                this.iesBtnClass1 = null;
                if (TeacherSchoolInfoResult.courses != null)
                {
                    foreach (courseDetailInfo s in TeacherSchoolInfoResult.courses)
                    {
                        if (s.subject.id == siCurr.id)
                        {
                            foreach (classDetail c in s.classes)
                            {
                                ucIES5ClassInfoBtn btn = new ucIES5ClassInfoBtn("btnClass" +  ptr.ToString(), c.name, s.name, c.stuCnt, c.grpCnt, new RoutedEventHandler(btnClass_Click), true);
                                // Only a non-empty stuListId is attached here, with true as the
                                // second argument; the teacher and local tabs pass false.
                                if (!string.IsNullOrEmpty(c.stuListId))btn.setStuListId(c.stuListId, true);
                                btn.Margin = new Thickness(0, 0, 0, 10);
                                btn.scope = "school";
                                btn.sbjInfo = this.siCurr;
                                btn.corsDetInfo = s;
                                btn.clsDet = c;
                                if (!isFirst)
                                {
                                    btn.isSelect = true;
                                    isFirst = true;
                                    if (c.stuCnt > 0)
                                    {
                                        this.iesBtnClass1 = btn;
                                        this.tbConfirm1.Foreground = (new BrushConverter().ConvertFrom("#1eacf5") as SolidColorBrush);
                                    }
                                }
                                else btn.isSelect = false;
                                this.stkPnlClass1.Children.Add(btn);
                                btnClassInfoListSchool.Add(btn);
                                ptr += 1;
                            }
                        }
                    }
                }
                this.writeTmpLog("chagneSbjClass()", "Finish", null);
            }
        }

        /// <summary>
        /// Same layout as chagneSbjClass, but covers every class of every teacher course. Buttons
        /// get scope private and a classID taken from stuListId, and the work is queued at idle
        /// priority.
        /// </summary>
        private void showTeacherClass()
        {
            Dispatcher.BeginInvoke(new Action(() => 
            {
                btnClassInfoListTeacher = new List<ucIES5ClassInfoBtn>();

                bool isFirst = false;
                int ptr = 0;
                this.iesBtnClass2 = null;
                this.tbConfirm2.Foreground = (new BrushConverter().ConvertFrom("#F2F2F2") as SolidColorBrush);
                if (TeacherInfoResult.courses != null)
                {
                    foreach (courseInfo s in TeacherInfoResult.courses)
                    {
                        foreach (classInfo c in s.classes)
                        {
                            ucIES5ClassInfoBtn btn = new ucIES5ClassInfoBtn("btnClass" + ptr.ToString(), c.name, s.name, c.stuCnt, c.grpCnt, new RoutedEventHandler(btnClass_Click), true);
                            btn.setStuListId(c.stuListId, false);
                            btn.Margin = new Thickness(0, 0, 0, 10);
                            btn.classID = c.stuListId;
                            btn.scope = "private";
                            btn.corsInfo = s;
                            btn.clsInfo = c;
                            if (!isFirst)
                            {
                                isFirst = true;
                                btn.isSelect = true;
                                if (c.stuCnt > 0)
                                {
                                    this.iesBtnClass2 = btn;
                                    this.tbConfirm2.Foreground = (new BrushConverter().ConvertFrom("#1eacf5") as SolidColorBrush);
                                }
                            }
                            else btn.isSelect = false;
                            this.stkPnlClass2.Children.Add(btn);
                            btnClassInfoListTeacher.Add(btn);
                            ptr += 1;
                        }
                    }
                    if (this.gridTeacher.Visibility == Visibility.Collapsed) this.tbTeacher.Foreground = (new BrushConverter().ConvertFrom("#D3D4D6") as SolidColorBrush);
                }
            }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Reports the sync outcome first: a cancel wins over a failure, and on success tbSyncError
        /// keeps the hidden state loadClass gave it. It then lists local groups, passing
        /// teacher_uri when signed in and using the no-argument overload otherwise.
        /// </summary>
        private void showLocalClass()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.cancellationTokenSource.IsCancellationRequested)
                {
                    this.tbSyncError.Text = this.strMsgSyncAbort;
                    this.tbSyncError.Visibility = Visibility.Visible;
                }
                else if (!isSyncLocalClassSuccess)
                {
                    this.tbSyncError.Text = this.strMsgSyncError;
                    this.tbSyncError.Visibility = Visibility.Visible;
                }

                List<localGroupInfo> localGroupInfoList = null;
                if (ConnectStatus.isIes5LoginSuccess()) localGroupInfoList = Groups.getHTGroups(HiTeachLink.ies5Infos.teacher_uri);
                else localGroupInfoList = Groups.getHTGroups();

                bool isFirst = false;
                btnClassInfoListLocal = new List<ucIES5ClassInfoBtn>();

                isFirst = false;
                int ptr = 0;
                this.iesBtnClass3 = null;
                this.tbConfirm3.Foreground = (new BrushConverter().ConvertFrom("#F2F2F2") as SolidColorBrush);
                if (localGroupInfoList != null)
                {
                    foreach (localGroupInfo s in localGroupInfoList)
                    {
                        // Local groups have no course name, so an empty string is passed. GroupID,
                        // as text, becomes the button's list id, and MemberCount decides whether
                        // the first group can be confirmed.
                        ucIES5ClassInfoBtn btn = new ucIES5ClassInfoBtn("btnClass" + ptr.ToString(), s.Class, "", s.MemberCount, s.GroupCount, new RoutedEventHandler(btnClass_Click), true);
                        btn.setStuListId(s.GroupID.ToString(), false);
                        btn.Margin = new Thickness(0, 0, 0, 10);
                        btn.scope = "local";
                        btn.lGI = s;
                        if (!isFirst)
                        {
                            isFirst = true;
                            btn.isSelect = true;
                            if (s.MemberCount > 0)
                            {
                                this.iesBtnClass3 = btn;
                                this.tbConfirm3.Foreground = (new BrushConverter().ConvertFrom("#1eacf5") as SolidColorBrush);
                            }
                        }
                        else btn.isSelect = false;
                        this.stkPnlClass3.Children.Add(btn);
                        btnClassInfoListLocal.Add(btn);
                        ptr += 1;
                    }
                }
            }), DispatcherPriority.ApplicationIdle);
        }

        private void btnSchool_Click(object sender, MouseButtonEventArgs e)
        {
            setMenu(1);
        }

        private void btnTeacher_Click(object sender, MouseButtonEventArgs e)
        {
            setMenu(2);
        }

        private void btnLocal_Click(object sender, MouseButtonEventArgs e)
        {
            setMenu(3);
        }

        /// <summary>
        /// Highlights the quick tab while the dialog is open. A non-empty class name builds a
        /// dynamic class, sets it as the result and closes the window. Otherwise the tab that was
        /// active before is restored.
        /// </summary>
        private void btnDynamic_Click(object sender, MouseButtonEventArgs e)
        {
            int iPrevClassType = this.classType;
            setMenu(4);

            WindowDynamicClass wndDynamicClass = new WindowDynamicClass(i5);
            wndDynamicClass.ShowDialog();

            if (!string.IsNullOrEmpty(wndDynamicClass.dynamicClassName))
            {
                int iGroup = 0;
                int iMbrs = 0;
                // Convert.ToInt32 returns 0 for a null selection but throws on text that is not a
                // number. Only a throw falls back to 6 groups and 60 members.
                try
                {
                    iGroup = Convert.ToInt32(wndDynamicClass.cboGroup.SelectedValue);
                    iMbrs = Convert.ToInt32(wndDynamicClass.cboMbrs.SelectedValue);
                }
                catch
                {
                    iGroup = 6;
                    iMbrs = 60;
                }

                this.newClass = Mapping.newDynamicClassItem(wndDynamicClass.dynamicClassName, iGroup, iMbrs);
                Mapping.updateHostList(this.newClass, login_name, this.login_picture);
                TeacherAssistant.resetStdPicInfoList();
                i5.Dispose();
                this.Close();
                return;
            }
            else
            {
                setMenu(iPrevClassType);
            }
        }

        /// <summary>
        /// Collapses all three class grids and resets every header, then lights only the chosen
        /// one. Case 4 has no grid, so no class list is visible on the quick tab. Any value outside
        /// 1 to 4 leaves every tab unlit.
        /// </summary>
        private void setMenu(int iMenu)
        {
            this.classType = iMenu;
            this.gridSchool.Visibility = Visibility.Collapsed;
            this.gridTeacher.Visibility = Visibility.Collapsed;
            this.gridLocal.Visibility = Visibility.Collapsed;

            bdrSchool.Background = this.Resources["BackGroundMain"] as SolidColorBrush;
            bdrTeacher.Background = this.Resources["BackGroundMain"] as SolidColorBrush;
            bdrLocal.Background = this.Resources["BackGroundMain"] as SolidColorBrush;
            bdrDynamic.Background = this.Resources["BackGroundMain"] as SolidColorBrush;

            tbSchool.Foreground = (new BrushConverter().ConvertFrom("#D3D4D6") as SolidColorBrush);
            tbTeacher.Foreground = (new BrushConverter().ConvertFrom("#D3D4D6") as SolidColorBrush);
            tbLocal.Foreground = (new BrushConverter().ConvertFrom("#D3D4D6") as SolidColorBrush);
            tbDynamic.Foreground = (new BrushConverter().ConvertFrom("#D3D4D6") as SolidColorBrush);
            switch (iMenu)
            {
                case 1:
                    this.gridSchool.Visibility = Visibility.Visible;
                    bdrSchool.Background = (new BrushConverter().ConvertFrom("#1eacf5") as SolidColorBrush);
                    tbSchool.Foreground = this.Resources["BackGroundMain"] as SolidColorBrush;
                    break;
                case 2:
                    this.gridTeacher.Visibility = Visibility.Visible;
                    bdrTeacher.Background = (new BrushConverter().ConvertFrom("#1eacf5") as SolidColorBrush);
                    tbTeacher.Foreground = this.Resources["BackGroundMain"] as SolidColorBrush;
                    break;
                case 3:
                    this.gridLocal.Visibility = Visibility.Visible;
                    bdrLocal.Background = (new BrushConverter().ConvertFrom("#1eacf5") as SolidColorBrush);
                    tbLocal.Foreground = this.Resources["BackGroundMain"] as SolidColorBrush;
                    break;
                case 4:
                    bdrDynamic.Background = (new BrushConverter().ConvertFrom("#1eacf5") as SolidColorBrush);
                    tbDynamic.Foreground = this.Resources["BackGroundMain"] as SolidColorBrush;
                    break;
            }
        }

        /// <summary>
        /// PrivateClass requests use grant type private with no school code; every other scope uses
        /// school and the current school_code. The window cursor shows wait during the call. That
        /// UI access holds because the callers run from UI handlers and the awaits resume there.
        /// The result is returned only when the status is OK and the error is empty; failures and
        /// exceptions give null.
        /// </summary>
        private async Task<IES5StudentInfoResult> getStudentsList(EScope scope, string class_code, string stuListId)
        {
            IES5StudentInfoResult StudentInfoResult = null;
            string school_codeCurr = this.school_code;
            string grant_type = "private";
            if (scope == EScope.PrivateClass)
            {
                school_codeCurr = null;
            }
            else
            {
                grant_type = "school";
                school_codeCurr = this.school_code;
            }
            tokenSource = new CancellationTokenSource();

            this.Cursor = Cursors.Wait;
            bool isGetSuccess = false;
            try
            {
                StudentInfoResult = await Task.Run(() =>
                        CoreService2.IES5StudentsList(grant_type, school_codeCurr, stuListId,
                        class_code, id_token, access_token, this.cs2APIInfo, tokenSource.Token));
                if (StudentInfoResult.StatusCode == HttpStatusCode.OK)
                {
                    if (string.IsNullOrEmpty(StudentInfoResult.error))
                    {
                        isGetSuccess = true;
                        if (CoreService2.LastResponse != null)
                        {
                        }
                    }
                }
                else isGetSuccess = false;
            }
            catch (Exception)
            {
            }
            this.Cursor = Cursors.Arrow;

            if (isGetSuccess) return StudentInfoResult;
            else return null;
        }

        /// <summary>
        /// Appends only if tmplog\HT_Mate.Roster.log already exists relative to the current
        /// directory, so creating that file turns logging on. Each entry is a blank line, then a
        /// timestamp in MMdd-HHmmss-fff form, the item name and logStr1, plus a comma and logStr2
        /// when that is non-empty. Write errors are ignored.
        /// </summary>
        private void writeTmpLog(string ItemCheck, string logStr1, string logStr2 = null)
        {
            try
            {
                string strFile = @"tmplog\HT_Mate.Roster.log";
                if (System.IO.File.Exists(strFile))
                {
                    if (string.IsNullOrEmpty(logStr2))HT_ARM.FileTools.AppendAllText(strFile, Environment.NewLine + DateTime.Now.ToString("MMdd-HHmmss-fff") + " " + ItemCheck + " : " + logStr1 + Environment.NewLine);
                        else HT_ARM.FileTools.AppendAllText(strFile, Environment.NewLine + DateTime.Now.ToString("MMdd-HHmmss-fff") + " " + ItemCheck + " : " + logStr1 + ", " + logStr2 + Environment.NewLine);
                }
            }
            catch { }
        }

        /// <summary>
        /// Selects the clicked subject, clears the others, stores its subject in siCurr and
        /// rebuilds the class list. It assumes e is an IES5BtnEventArgs whose Text holds the
        /// button's Name.
        /// </summary>
        private void btnSubject_Click(object sender, RoutedEventArgs e)
        {
            string strBtnName = (e as IES5BtnEventArgs).Text;
            foreach (ucIES5ClassButton i in this.btnSubjectList)
            {
                if (i.Name == strBtnName)
                {
                    i.isSelect = true;
                    this.siCurr = i.sbjInfo;
                }
                else i.isSelect = false;
            }
            chagneSbjClass();
        }

        /// <summary>
        /// Handles a class button on the current tab. It clears that tab's confirm target, then
        /// sets it back to the clicked button only if that class has students. Buttons with
        /// isViewRoster set also build a roster and open it in WinClassroomAssistant as a preview,
        /// leaving newClass unchanged. Finally the clicked button is selected, the others are
        /// cleared and the cover is lifted.
        /// </summary>
        private async void btnClass_Click(object sender, RoutedEventArgs e)
        {
            showCover(true);
            string strBtnName = (e as IES5BtnEventArgs).Text;
            // lstBtnList stays empty for the quick-class tab, so a click there has no effect.
            List<ucIES5ClassInfoBtn> lstBtnList = new List<ucIES5ClassInfoBtn>();
            if (this.classType == 1)
            {
                lstBtnList = this.btnClassInfoListSchool;
                this.tbConfirm1.Foreground = (new BrushConverter().ConvertFrom("#F2F2F2") as SolidColorBrush);
                this.iesBtnClass1 = null;
            }
            else if (this.classType == 2)
            {
                lstBtnList = this.btnClassInfoListTeacher;
                this.tbConfirm2.Foreground = (new BrushConverter().ConvertFrom("#F2F2F2") as SolidColorBrush);
                this.iesBtnClass2 = null;
            }
            else if(this.classType == 3)
            {
                lstBtnList = this.btnClassInfoListLocal;
                this.tbConfirm3.Foreground = (new BrushConverter().ConvertFrom("#F2F2F2") as SolidColorBrush);
                this.iesBtnClass3 = null;
            }
            foreach (ucIES5ClassInfoBtn i in lstBtnList)
            {
                if (i.Name == strBtnName)
                {
                    // scope tells which detail object the button carries: clsDet for school,
                    // clsInfo for private and lGI for local. The student count is read from that
                    // object.
                    if (i.scope == "school")
                    {
                        if (i.clsDet.stuCnt > 0)
                        {
                            this.iesBtnClass1 = i;
                            this.tbConfirm1.Foreground = (new BrushConverter().ConvertFrom("#1eacf5") as SolidColorBrush);
                        }
                    }
                    else if (i.scope == "private")
                    {
                        if (i.clsInfo.stuCnt > 0)
                        {
                            this.iesBtnClass2 = i;
                            this.tbConfirm2.Foreground = (new BrushConverter().ConvertFrom("#1eacf5") as SolidColorBrush);
                        }
                    }
                    else if (i.scope == "local")
                    {
                        if (i.lGI.MemberCount > 0)
                        {
                            this.iesBtnClass3 = i;
                            this.tbConfirm3.Foreground = (new BrushConverter().ConvertFrom("#1eacf5") as SolidColorBrush);
                        }
                    }
                    // Only buttons with isViewRoster open a preview; otherwise the click just
                    // moves the confirm target and the selection.
                    if (i.isViewRoster)
                    {
                        if (i.scope == "local") // 在家裡撈的
                        {
                            if (i.lGI.GroupType == 5) // 同步
                            {
                                // An unsynced group of this type needs consent before preview. No
                                // lifts the cover and leaves; Yes records the GroupID so
                                // confirming the same group later does not ask again.
                                if (!isSyncLocalClassSuccess)
                                {
                                    var btnContentList = new List<string>()
                                    {
                                        HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00072"),
                                        HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00073")
                                    };

                                    WinMsgDialog msgDlg = new WinMsgDialog(WinMsgDialog.MsgType.MT_YesNo, WinMsgDialog.BtnType.BT_Custom, this.strMsgNoSyncClass, btnContentList);
                                    msgDlg.setWindowHeight(240);
                                    msgDlg.ShowDialog();

                                    if (!msgDlg.isYesClick)
                                    {
                                        showCover(false);
                                        return;
                                    }
                                    else lstGroupIDAsked = i.lGI.GroupID;
                                }
                            }

                            // An empty local group clears newClassT, so no roster is shown below.
                            List<localStudentInfo> localStudentInfoList = Groups.getHTGroupStudents(i.lGI.GroupID);
                            
                            if (localStudentInfoList.Count > 0)
                            {
                                newClassT = Mapping.HTStudents2ClassItem(localStudentInfoList, i.lGI.Class, i.lGI.GroupID.ToString(), null, i.scope);
                                TeacherAssistant.loadLocalStdPicInfoList(i.lGI.GroupID, localStudentInfoList);
                            }
                            else newClassT = null;
                        }
                        else // 在雲端撈的
                        {
                            // getClassWGrp builds from iesBtnClass1 or iesBtnClass2 as set just
                            // above, so this click must update them first. Stored picture info is
                            // reset, and photos then download on a separate task that is not
                            // awaited.
                            this.newClassT = await getClassWGrp();
                            TeacherAssistant.resetStdPicInfoList();

                            Task dlPicTask = new Task(() =>
                            {
                                dlPrepareAllPic(this.newClassT);
                            });
                            dlPicTask.Start();
                        }

                        if (this.newClassT != null)
                        {
                            // Tells the assistant which list is selected: the school class's
                            // stuListId (empty if null), the teacher class's stuListId, or the
                            // local GroupID as text. It stays empty when the tab has no confirm
                            // target.
                            string stuListIdSel1 = string.Empty;
                            if (classType == 1)
                            {
                                if (this.iesBtnClass1 != null)
                                {
                                    if (this.iesBtnClass1.clsDet.stuListId == null) stuListIdSel1 = string.Empty;
                                    else stuListIdSel1 = this.iesBtnClass1.clsDet.stuListId;
                                }
                            }
                            if (classType == 2)
                            {
                                if (this.iesBtnClass2 != null) stuListIdSel1 = this.iesBtnClass2.clsInfo.stuListId;
                            }
                            if (classType == 3)
                            {
                                if (this.iesBtnClass3 != null) stuListIdSel1 = iesBtnClass3.lGI.GroupID.ToString();
                            }

                            // Invoke waits here until the preview dialog closes, and the cover
                            // stays shown the whole time.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                WinClassroomAssistant wca = new WinClassroomAssistant(CAShowType.Groups, this.newClassT, stuListIdSel1);
                                wca.ShowDialog();
                            }), DispatcherPriority.ApplicationIdle);
                        }
                    }
                    i.setSelect(true);
                }
                else i.setSelect(false);
            }
            showCover(false);
        }
        /// <summary>
        /// 顯示一個Cover,防止使用者的不當操作
        /// </summary>
        ///  <param name="isShowCover">顯示/隱藏</param>
        public void showCover(bool isShowCover)
        {
            if (isShowCover)
            {
                // isLockKBM mirrors the cover's visibility so getCoverIsShow can report it.
                this.isLockKBM = true;
                this.gridCover.Visibility = Visibility.Visible;
            }
            else
            {
                this.isLockKBM = false;
                this.gridCover.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 當Cover被顯示時,回傳 true; 當Cover被隱藏時,回傳 false
        /// </summary>
        public bool getCoverIsShow()
        {
            if (this.isLockKBM) return true;
            else return false;
        } private bool isLockKBM = false;

        /// <summary>
        /// Turns the current tab's confirm target into newClass and closes the window. Local groups
        /// come from the local store; an unsynced group of type 5 asks first unless its GroupID was
        /// already accepted in btnClass_Click. Cloud classes come from getClassWGrp and need at
        /// least one member, or a message is shown and the window stays open. With no confirm
        /// target, as on the quick tab, only the cover is shown and hidden again.
        /// </summary>
        private async void BorderConfirm_MouseUp(object sender, MouseButtonEventArgs e)
        {
            showCover(true);
            ucIES5ClassInfoBtn iesBtnClass = null;
            string classIDSel = String.Empty;
            string stuListIdSel = String.Empty;
            string classNameSel = String.Empty;
            string SubjectID = String.Empty;
            string SubjectName = String.Empty;
            string CourseID = String.Empty;
            string CourseName = String.Empty;
            string GradeID = String.Empty;
            string GradeName = String.Empty;
            string SchoolName = String.Empty;
            HiTeach5_Activity.EScope scope = EScope.PrivateClass;
            if (this.classType == 1)
            {
                if (this.iesBtnClass1 != null)
                {
                    iesBtnClass = this.iesBtnClass1;
                    classIDSel = this.iesBtnClass1.clsDet.id;
                    if (this.iesBtnClass1.clsDet.stuListId == null) stuListIdSel = String.Empty;
                    else stuListIdSel = this.iesBtnClass1.clsDet.stuListId;
                    classNameSel = this.iesBtnClass1.clsDet.name;
                    SubjectID = this.iesBtnClass1.sbjInfo.id;
                    SubjectName = this.iesBtnClass1.sbjInfo.name;
                    CourseID = this.iesBtnClass1.corsDetInfo.id;
                    CourseName = this.iesBtnClass1.corsDetInfo.name;
                    if (this.iesBtnClass1.clsDet.gradeid == null) GradeID = string.Empty;
                    else GradeID = this.iesBtnClass1.clsDet.gradeid;
                    if (TeacherSchoolInfoResult.grades != null)
                    {
                        foreach (HT_Remote. gradeInfo gai in TeacherSchoolInfoResult.grades) if (gai.id == this.iesBtnClass1.clsDet.gradeid) GradeName = gai.name;
                    }
                    if (this.iesBtnClass1.corsDetInfo.scope.ToLower() == "school") scope = EScope.SchoolClass;
                    else scope = EScope.PrivateClass;
                    // The teacher info request may have failed while the school info succeeded.
                    if (TeacherInfoResult != null && TeacherInfoResult.schools != null && TeacherInfoResult.schools.Count > 0)
                    {
                        foreach (schoolInfo si in this.TeacherInfoResult.schools)
                            if (si.schoolId == this.school_code) SchoolName = si.name;
                    }
                }
            }
            else if (this.classType == 2)
            {
                if (this.iesBtnClass2 != null)
                {
                    iesBtnClass = this.iesBtnClass2;
                    classIDSel = this.iesBtnClass2.clsInfo.stuListId;
                    stuListIdSel = this.iesBtnClass2.clsInfo.stuListId;
                    classNameSel = this.iesBtnClass2.clsInfo.name;
                    SubjectID = string.Empty;
                    SubjectName = string.Empty;
                    CourseID = this.iesBtnClass2.corsInfo.id;
                    CourseName = this.iesBtnClass2.corsInfo.name;
                    if (this.iesBtnClass2.corsInfo.scope.ToLower() == "private") scope = EScope.PrivateClass;
                    else scope = EScope.SchoolClass;
                }
            }
                if (this.classType == 3)
                {
                    if (this.iesBtnClass3 != null)
                    {
                        iesBtnClass = this.iesBtnClass3;
                    }
                }

            if (iesBtnClass != null)
            {
                if (iesBtnClass.scope == "local") // 在家裡撈的
                {
                    if (iesBtnClass.lGI.GroupType == 5) // 同步
                    {
                        if (!isSyncLocalClassSuccess)
                        {
                            if (!(lstGroupIDAsked == iesBtnClass.lGI.GroupID))
                            {
                                var btnContentList = new List<string>()
                                {
                                    HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00072"),
                                    HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00073")
                                };

                                WinMsgDialog msgDlg = new WinMsgDialog(WinMsgDialog.MsgType.MT_YesNo, WinMsgDialog.BtnType.BT_Custom, this.strMsgNoSyncClass, btnContentList);
                                msgDlg.setWindowHeight(240);
                                msgDlg.ShowDialog();

                                if (!msgDlg.isYesClick)
                                {
                                    showCover(false);
                                    return;
                                }
                            }
                        }
                    }

                    List<localStudentInfo> localStudentInfoList = Groups.getHTGroupStudents(iesBtnClass.lGI.GroupID);
                    // With an empty group, newClass keeps its earlier value, and the window still
                    // closes below.
                    if (localStudentInfoList.Count > 0)
                    {
                        this.newClass = Mapping.HTStudents2ClassItem(localStudentInfoList, iesBtnClass.lGI.Class, iesBtnClass.lGI.GroupID.ToString(), null, iesBtnClass.scope);
                        TeacherAssistant.loadLocalStdPicInfoList(iesBtnClass.lGI.GroupID, localStudentInfoList);
                    }
                }
                else // 在雲端撈的
                {
                    this.newClass = await getClassWGrp();
                    bool isMbrEmpty = true;
                    if (this.newClass != null && this.newClass.MembersList != null)
                    {
                        if (this.newClass.MembersList.Count > 0)
                        {
                            isMbrEmpty = false;
                        }
                    }

                    if (isMbrEmpty)
                    {
                        MessageBox.Show(HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM99942"));
                        showCover(false);
                        return;
                    }
                        // The host list and the photo task use newClass only after the empty
                        // check, so the photo loop has members to work through.
                        Mapping.updateHostList(newClass, login_name, this.login_picture);
                        TeacherAssistant.resetStdPicInfoList();

                        Task dlPicTask = new Task(() =>
                        {
                            dlPrepareAllPic(this.newClass);
                        });
                        dlPicTask.Start();
                }
                // Reached after either path has run; closing here leaves newClass as the result.
                i5.Dispose();
                this.Close();
            }
            showCover(false);
        }

        /// <summary>
        /// Downloads each member's photo into a fresh folder under the system temp path, named
        /// IES5Pic plus an id; the id is stored in TeacherAssistant.tmpIESPicFdr. Each photo is
        /// saved as SeatID.png and then renamed by its Content-Type: for seat 7, image/jpeg gives
        /// 7.jpeg, while image/png keeps 7.png. Files with any other or missing type stay on disk
        /// unregistered. Any exception outside a single download ends the whole loop silently.
        /// </summary>
        private void dlPrepareAllPic(ClassItem newClass)
        {
            try
            {
                string sysTmpPath = Path.GetTempPath();
                Snowflake sf = new Snowflake(1, 1);
                TeacherAssistant.tmpIESPicFdr = sf.GetId().ToString();
                string tmpPath = Path.Combine(sysTmpPath, "IES5Pic" + TeacherAssistant.tmpIESPicFdr);
                if (Directory.Exists(tmpPath)) Directory.Delete(tmpPath, true);
                Directory.CreateDirectory(tmpPath);

                foreach (MemberInfo mi in newClass.MembersList)
                {
                    string urlPhoto = mi.MemberPhoto;
                    if (!string.IsNullOrEmpty(urlPhoto))
                    {
                        using (WebClient webClient = new WebClient())
                        {
                            string strSavedSeatIDPic = Path.Combine(tmpPath, mi.SeatID.ToString() + ".png");
                            // A failed photo skips only that student.
                            try { webClient.DownloadFile(urlPhoto, strSavedSeatIDPic); }
                            catch (Exception) { continue; }

                            // ResponseHeaders holds the headers of the DownloadFile call just
                            // made, so the type belongs to this photo.
                            string contentType = webClient.ResponseHeaders["Content-Type"];
                            string strRenamedSeatIDPic = String.Empty;
                            if (!string.IsNullOrEmpty(contentType))
                            {
                                bool isOK = false;
                                switch (contentType.ToLower())
                                {
                                    case "image/png":
                                        isOK = true;
                                        strRenamedSeatIDPic = Path.Combine(tmpPath, mi.SeatID.ToString() + ".png");
                                        break;
                                    case "image/jpeg":
                                        isOK = true;
                                        strRenamedSeatIDPic = Path.Combine(tmpPath, mi.SeatID.ToString() + ".jpeg");
                                        break;
                                    case "image/jpg":
                                        isOK = true;
                                        strRenamedSeatIDPic = Path.Combine(tmpPath, mi.SeatID.ToString() + ".jpg");
                                        break;
                                    case "image/gif":
                                        isOK = true;
                                        strRenamedSeatIDPic = Path.Combine(tmpPath, mi.SeatID.ToString() + ".gif");
                                        break;
                                }
                                if (isOK)
                                {
                                    if (File.Exists(strSavedSeatIDPic))
                                    {
                                        if (strSavedSeatIDPic != strRenamedSeatIDPic)
                                            File.Move(strSavedSeatIDPic, strRenamedSeatIDPic);
                                        // Registers the final file for the seat and announces it,
                                        // so listeners can load that seat's picture at once
                                        // instead of waiting for the whole class.
                                        TeacherAssistant.addIESStdPicInfo(mi.SeatID.ToString(), strRenamedSeatIDPic);
                                        TeacherAssistant.OnRecivePicLoadedEvent(mi.SeatID.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Same as exit: the window closes with no result.
        /// </summary>
        private void BorderCancel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            newClass = null;
            i5.Dispose();
            this.Close();
        }

        /// <summary>
        /// Only requests cancellation; the sync notices it after the folder download returns, and
        /// showLocalClass then shows the aborted message. Meanwhile the text shows the localized
        /// string followed by three dots.
        /// </summary>
        private void BorderCancelSync_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.tbLocalNoClass.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006930") + "...";
            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Builds the cloud roster for the school or teacher tab. First it makes sure a saved group
        /// file is present, downloading it from the teacher's local/group blob path when needed.
        /// Then it requests the current student list and, when both rosters exist, decides how to
        /// combine them. If the student request fails it logs the ids and returns null.
        /// </summary>
        private async Task<ClassItem> getClassWGrp()
        {
            string classIDSel = String.Empty;
            string stuListIdSel = String.Empty;
            string classNameSel = String.Empty;
            string SubjectID = String.Empty;
            string SubjectName = String.Empty;
            string CourseID = String.Empty;
            string CourseName = String.Empty;
            string GradeID = String.Empty;
            string GradeName = String.Empty;
            string SchoolName = String.Empty;
            EScope scope = EScope.PrivateClass;
            if (this.classType == 1)
            {
                if (this.iesBtnClass1 != null)
                {
                    classIDSel = this.iesBtnClass1.clsDet.id;
                    if (this.iesBtnClass1.clsDet.stuListId == null) stuListIdSel = String.Empty;
                    else stuListIdSel = this.iesBtnClass1.clsDet.stuListId;
                    classNameSel = this.iesBtnClass1.clsDet.name;
                    SubjectID = this.iesBtnClass1.sbjInfo.id;
                    SubjectName = this.iesBtnClass1.sbjInfo.name;
                    CourseID = this.iesBtnClass1.corsDetInfo.id;
                    CourseName = this.iesBtnClass1.corsDetInfo.name;
                    if (this.iesBtnClass1.clsDet.gradeid == null) GradeID = string.Empty;
                    else GradeID = this.iesBtnClass1.clsDet.gradeid;
                    if (TeacherSchoolInfoResult.grades != null)
                    {
                        foreach (HT_Remote.gradeInfo gai in TeacherSchoolInfoResult.grades) if (gai.id == this.iesBtnClass1.clsDet.gradeid) GradeName = gai.name;
                    }
                    if (this.iesBtnClass1.corsDetInfo.scope.ToLower() == "school") scope = EScope.SchoolClass;
                    else scope = EScope.PrivateClass;
                    if (TeacherInfoResult != null && TeacherInfoResult.schools != null && TeacherInfoResult.schools.Count > 0)
                    {
                        foreach (schoolInfo si in this.TeacherInfoResult.schools)
                            if (si.schoolId == this.school_code) SchoolName = si.name;
                    }
                }
            }
            else if (this.classType == 2)
            {
                if (this.iesBtnClass2 != null)
                {
                    // Teacher classes have no separate class code, so stuListId serves as both
                    // ids. Grade and school names are null here rather than empty.
                    classIDSel = this.iesBtnClass2.clsInfo.stuListId;
                    stuListIdSel = this.iesBtnClass2.clsInfo.stuListId;
                    classNameSel = this.iesBtnClass2.clsInfo.name;
                    SubjectID = string.Empty;
                    SubjectName = string.Empty;
                    CourseID = this.iesBtnClass2.corsInfo.id;
                    CourseName = this.iesBtnClass2.corsInfo.name;
                    GradeID = null;
                    GradeName = null;
                    if (this.iesBtnClass2.corsInfo.scope.ToLower() == "private") scope = EScope.PrivateClass;
                    else scope = EScope.SchoolClass;
                    SchoolName = null;
                }
            }

            ClassItem ciRet = null;

            ClassItem ciSaved = null;
            string savePath = string.Empty;
            try
            {
                // get_roster : Json檔 PATH - 1-1. data in redis
                // sync_roster : Json檔 PATH - 2-2. data in blob
                bool isGrpSynced = false;
                string jsonFn = string.Empty;
                string GroupSyncID = string.Empty;
                // The file and list key is classIDSel, or stuListIdSel when there is no class id.
                // Example: an empty class id with list id abc gives LocalDbFolder\abc.Json and
                // blob local/group/abc.Json.
                if (string.IsNullOrEmpty(classIDSel))
                {
                    // 收集一開始啟動時那些要同步但還沒同步完的, 第一次點擊來自blob下載, 並且剔除ghosting選項
                    foreach (string grpID in HiTeachLink.GroupSyncList) if (grpID == stuListIdSel) isGrpSynced = true;
                    savePath = Path.Combine(HiTeachEnvironment.LocalDbFolder, stuListIdSel + ".Json");
                    jsonFn = stuListIdSel + ".Json";
                    GroupSyncID = stuListIdSel;
                }
                else
                {
                    // 收集一開始啟動時那些要同步但還沒同步完的, 第一次點擊來自blob下載, 並且剔除ghosting選項
                    foreach (string grpID in HiTeachLink.GroupSyncList) if (grpID == classIDSel) isGrpSynced = true;
                    savePath = Path.Combine(HiTeachEnvironment.LocalDbFolder, classIDSel + ".Json");
                    jsonFn = classIDSel + ".Json";
                    GroupSyncID = classIDSel;
                }

                // A download is skipped only when the id is already in GroupSyncList and its file
                // exists; every other case downloads.
                bool isNeedDnld = false;
                // 正常暫存設計, 首次時會從遠端下載
                if (isGrpSynced)
                {
                    // 由 GroupSyncList 取用
                    if (!File.Exists(savePath)) isNeedDnld = true;
                }
                else isNeedDnld = true;

                if (isNeedDnld)
                {
                    if (ConnectStatus.isIes5LoginSuccess())
                    {
                        AzureClient azureClient = new AzureClient();
                        bool isSuccess = await azureClient.DownloadBlobAsync(HiTeachLink.ies5Infos.teacher_uri, HiTeachLink.ies5Infos.teacher_sas,
                            @"local/group/" + jsonFn, savePath);
                        // A successful download or a BlobNotFound error adds the id to
                        // GroupSyncList. After BlobNotFound no file exists, so the next call
                        // downloads again anyway.
                        if (isSuccess)
                        {
                            if (!HiTeachLink.GroupSyncList.Contains(GroupSyncID)) HiTeachLink.GroupSyncList.Add(GroupSyncID);
                        }
                        else
                        {
                            if (azureClient.LastBlobDownloadAsyncError == "BlobNotFound")
                                if (!HiTeachLink.GroupSyncList.Contains(GroupSyncID)) HiTeachLink.GroupSyncList.Add(GroupSyncID);
                        }
                    }
                }

                // ciSaved stays null if the file is missing or unreadable. Errors anywhere above
                // are swallowed so that the student list is still fetched.
                if (File.Exists(savePath))
                {
                    ciSaved = JsonConvert.DeserializeObject<ClassItem>(File.ReadAllText(savePath));
                }
            }
            catch
            {
            }

            IES5StudentInfoResult StudentInfoResult = await getStudentsList(scope, classIDSel, stuListIdSel);
            if (StudentInfoResult == null)
            {
                HiTeachEnvironment.writeLog("取名單失敗 grant_type :" + scope.ToString() +
                    "school_code :" + this.school_code +
                    "stuListId :" + stuListIdSel +
                    "class_code :" + classIDSel + Environment.NewLine,
                    @"HT_Mate_Roster.txt");
            }
            else
            {
                // 雲端 0號座位的 SeatID = 0, 當已經有配座並且和雲端合併的情形時, 必須取得原來的 SeatID, 同 GroupID 在後面被指定
                // 沒配座時, 組 ClassItem 時, 每個人的 SeatID, 都是以進入 StudnetsList 的順序為索引, 而時並不一定按照 StudnetsList 的順序, 所以必須重置以備有配座時的合併
                Mapping.reSeatID(StudentInfoResult, scope.ToString(), classIDSel, stuListIdSel);

                ciRet = Mapping.IES5Students2ClassItemN(
                    StudentInfoResult, classNameSel, classIDSel, CourseName, SubjectID, SubjectName, CourseID, GradeID, GradeName, SchoolName, stuListIdSel, scope);
                
            }

            // Merge rules when both rosters exist. If the cloud roster has groups, it is compared
            // position by position with the saved roster: equal member and group counts, the same
            // SeatID and display name, and the same group name and index. If all match, the saved
            // roster is returned; otherwise the cloud roster is returned unchanged. Only when the
            // cloud roster has no groups are the saved groups copied in and members redistributed.
            bool usLocalGroupData = true;
            if (ciSaved != null && ciRet != null)
            {
                // 從雲端撈的結果, 雙方都必須有 groupList, 而且比較結果要一致, 否則用雲端撈的結果取代
                bool hasGroup = false;
                if (ciRet.GroupsList != null)
                    if (ciRet.GroupsList.Count > 0) hasGroup = true;
 
                if (hasGroup)
                {
                    bool isAllSame = true;
                    if (ciRet.MembersList.Count == ciSaved.MembersList.Count && ciRet.GroupsList.Count == ciSaved.GroupsList.Count)
                    {
                        int iMbrPtr = 0;
                        foreach (MemberInfo oMi in ciSaved.MembersList)
                        {
                            try
                            {
                                if (oMi.SeatID != ciRet.MembersList[iMbrPtr].SeatID || oMi.MemberName.DisplayName != ciRet.MembersList[iMbrPtr].MemberName.DisplayName)
                                {

                                    isAllSame = false;
                                }
                            }
                            catch
                            {
                                isAllSame = false;
                            }
                            iMbrPtr++;
                        }

                        int iGrpPtr = 0;
                        foreach (GroupInfo gi in ciSaved.GroupsList)
                        {
                            try
                            {
                                if (!gi.GroupName.Equals(ciRet.GroupsList[iGrpPtr].GroupName) || gi.GroupIndex != ciRet.GroupsList[iGrpPtr].GroupIndex)
                                    isAllSame = false;
                            }
                            catch
                            {
                                isAllSame = false;
                            }
                            iGrpPtr++;
                        }
                    }
                    else isAllSame = false;

                    if (isAllSame)
                    {
                        ciRet = ciSaved;
                        usLocalGroupData = false; // 繼續沿用本次的名單
                    }
                    else usLocalGroupData = false;
                }

                if (usLocalGroupData)
                {
                    // 重新分配名單
                    List<MemberInfo> oldMemberlist = new List<MemberInfo>();
                    foreach (MemberInfo oMi in ciSaved.MembersList)
                    {
                        oldMemberlist.Add(oMi);
                    }

                    #region 沒配座, 會連 Group 都沒有
                    // Saved groups are copied with only their index, id and name. Behavior scores
                    // start at zero with an empty change list and a zero timestamp.
                    foreach (GroupInfo oGi in ciSaved.GroupsList)
                    {
                        GroupInfo nGi = new GroupInfo();
                        nGi.GroupIndex = oGi.GroupIndex;
                        nGi.GroupID = oGi.GroupID;
                        nGi.GroupName = oGi.GroupName;
                        nGi.BehaviorScore = new BehaviorScore();
                        nGi.BehaviorScore.Score = 0;
                        nGi.BehaviorScore.Changes = new DisposableList<ScoreChange>();
                        nGi.BehaviorScore.TimeStamp = 0;

                        ciRet.GroupsList.Add(nGi);
                    }

                    // Each cloud member takes the group of the saved member with the same
                    // StudentID. Example: saved S1 in g2 and S2 in g1, cloud members S1 and S3. S1
                    // joins g2, S3 matches nothing and joins the first group. An empty saved
                    // member list puts every member in GroupsList[0] with GroupID 1 and index 1.
                    foreach (MemberInfo mi in ciRet.MembersList)
                    {
                        if (oldMemberlist.Count == 0)
                        {
                            mi.GroupID = "1";
                            mi.GroupIndex = 1;
                            ciRet.GroupsList[0].MemberList.Add(mi);
                        }
                        else
                        {
                            MemberInfo mi2Remove = null;
                            foreach (MemberInfo oMi in oldMemberlist)
                            {
                                if (oMi.StudentID == mi.StudentID)
                                {
                                    mi2Remove = oMi;
                                    mi.GroupID = oMi.GroupID;
                                    mi.GroupIndex = oMi.GroupIndex;
                                    foreach (GroupInfo nGi in ciRet.GroupsList)
                                    {
                                        if (nGi.GroupID == oMi.GroupID)
                                        {
                                            nGi.MemberList.Add(mi);
                                        }
                                    }
                                }
                            }
                            // Removing the matched entry keeps one saved member from being handed
                            // to two cloud members. When no match is found, mi2Remove is null and
                            // Remove does nothing; that new member goes into the first group.
                            oldMemberlist.Remove(mi2Remove);
                            if (mi2Remove == null && ciRet.GroupsList.Count > 0)
                            {
                                mi.GroupID = ciRet.GroupsList[0].GroupID;
                                mi.GroupIndex = ciRet.GroupsList[0].GroupIndex;
                                ciRet.GroupsList[0].MemberList.Add(mi);
                            }
                            mi2Remove = null;
                        }
                    }
                    #endregion
                    // Only this carried-over grouping is flagged Provisional; the other return
                    // paths keep the chosen roster's GroupState.
                    ciRet.GroupState = EGroupState.Provisional;
                }
            }

            return ciRet;
        }
    }
}
