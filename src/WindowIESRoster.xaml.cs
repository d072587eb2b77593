/*
 * Lets the user pick a class roster and leaves the result in the public newClass field; cancel and
 * exit set it to null. The roster can come from school course classes, the teacher's own classes,
 * local groups, or a new dynamic class. Window_Loaded builds the fixed controls and queues
 * ConnectHiTeach5 at idle priority. ConnectHiTeach5 reads login tokens from HiTeachLink, asks
 * CoreService2 for teacher and school data, creates the source buttons and fills the class panel
 * for a default source. The show methods, click handlers and getClassWGrp share the selection
 * fields (classIDSel, stuListIdSel, classNameSel, ies5ExtraInfo, subjectIDCurr) and grant_type.
 * Confirm turns that selection into a ClassItem, then disposes i5 and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HT_Remote;
using System.Net;
using System.Threading;
using HT_ARM;
using HT_BLL;
using System.IO;
using Newtonsoft.Json;
using HiTeach5_Activity;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace HT_Mate
{
    /// <summary>
    /// WindowIESRoster.xaml 的互動邏輯
    /// </summary>
    public partial class WindowIESRoster : Window, SystemLink
    {
        /// <summary>
        /// Replaced by a new CancellationTokenSource before each CoreService2 request, and its
        /// token is passed to that request; only the most recent source is kept.
        /// </summary>
        private CancellationTokenSource tokenSource;

        /// <summary>
        /// Login values copied from HiTeachLink in ConnectHiTeach5, from the debug or the normal
        /// info set; login_name and login_picture are blanked when IES5 login did not succeed.
        /// </summary>
        private string id_token;
        private string access_token;
        private string school_code;
        /// <summary>
        /// Current period id; showSubjectClass only builds buttons for subjects whose periodId
        /// equals it, and btnPeriod_Click replaces it.
        /// </summary>
        private string periodCurr;
        private string login_name;
        private string login_picture;

        /// <summary>
        /// Endpoint data passed to every CoreService2 call; it may come from the constructor, and
        /// outside debug mode ConnectHiTeach5 overwrites it by deserializing host_now.
        /// </summary>
        private CoreService2Info cs2APIInfo = null;

        /// <summary>
        /// Disposed by each of the four handlers that close the window: confirm, cancel, the exit
        /// text and a completed dynamic class.
        /// </summary>
        private IES5 i5;
        /// <summary>
        /// Set after the first blob sync of local rosters, so later clicks on the local button show
        /// groups without downloading again.
        /// </summary>
        private bool isSyncLocalClass = false;

        /// <summary>
        /// Read once in the constructor; when true only the school source button is created, so the
        /// teacher, local and dynamic buttons stay null.
        /// </summary>
        private bool isSokratesMode = false;

        /// <summary>
        /// Source selector buttons, placed side by side in gridMain by left margins of 5, 155, 305
        /// and 455.
        /// </summary>
        private ucIES5ClassButton iesBtnSchool = null;
        private ucIES5ClassButton iesBtnTeacher = null;
        private ucIES5ClassButton iesBtnLocal = null;
        private ucIES5ClassButton iesBtnDynamic = null;

        /// <summary>
        /// Server results kept for the whole session: TeacherInfoResult supplies the teacher's own
        /// courses and school list, TeacherSchoolInfoResult supplies the school's subjects,
        /// courses, grades and periods.
        /// </summary>
        private IES5TeacherInfoResult TeacherInfoResult = null;
        private IES5TeacherSchoolInfoResult TeacherSchoolInfoResult = null;

        /// <summary>
        /// Flags for which sources are available; ConnectHiTeach5 resets local to true and the
        /// other two to false, then turns them on from the server results.
        /// </summary>
        private ClassType classType = new ClassType(ClassType.CtrlPtr.None);

        /// <summary>
        /// Holds "school", "private" or "local". It picks the request scope in getStudentsList and
        /// chooses between local groups and the server roster on confirm. getStudentsList rewrites
        /// any value other than "private" to "school".
        /// </summary>
        private string grant_type = "school";

        /// <summary>
        /// Mirror the buttons in stkPnlSubject and stkPnlClass, so click handlers can find the
        /// clicked button by Name and clear the selection of the others.
        /// </summary>
        private List<ucIES5ClassButton> btnSubjectList = null;
        private List<ucIES5ClassInfoBtn> btnClassInfoList = null;

        /// <summary>
        /// Result of the dialog: the ClassItem built on confirm or by the dynamic class path, or
        /// null after cancel or exit.
        /// </summary>
        public ClassItem newClass = null;


        /// <summary>
        /// Its isSelect doubles as the enabled state. btnConfirm_Click does nothing unless it is
        /// set. It is set when a class with at least one student is selected.
        /// </summary>
        private ucIES5ClassButton iesBtnConfirm = null;

        /// <summary>
        /// Guards Window_Loaded so the confirm button and login widget are built only once, even if
        /// Loaded fires again.
        /// </summary>
        private bool isloaded = false;
        private ucIES5LoginBtn loginBtn = null;

        private int periodPtr = 0;
        /// <summary>
        /// Used to give subject buttons distinct names; it is never reset, so names keep counting
        /// up across rebuilds and stay unique.
        /// </summary>
        private int subjectPtr = 0;
        /// <summary>
        /// Id of the selected subject; it filters which courses produce class buttons and sets
        /// SubjectID and SubjectName on confirm.
        /// </summary>
        private string subjectIDCurr = null;

        /// <summary>
        /// Current class selection. stuListIdSel may be null for school classes without a list id.
        /// getClassWGrp keys its saved file on classIDSel when that is not empty, and otherwise on
        /// stuListIdSel.
        /// </summary>
        private string stuListIdSel = null;
        private string classIDSel = null;
        private string classNameSel = null;

        /// <summary>
        /// Extra course data of the selected class button, handed to the Mapping calls that build
        /// the ClassItem.
        /// </summary>
        private Ies5ExtraInfo ies5ExtraInfo = null;

        /// <summary>
        /// Roster built only for the view-roster dialog in btnClass_Click, kept apart from newClass
        /// so viewing a roster does not set the dialog result.
        /// </summary>
        private ClassItem newClassT = null;


        /// <summary>
        /// Stores i5 and reads its Sokrates flag; a null cs2APIInfo leaves the field null until
        /// ConnectHiTeach5 may fill it.
        /// </summary>
        public WindowIESRoster(IES5 i5,CoreService2Info cs2APIInfo = null)
        {
            InitializeComponent();

            this.i5 = i5;
            this.isSokratesMode = i5.getSokratesMode();

            if(cs2APIInfo != null )  this.cs2APIInfo = cs2APIInfo;

        }

        /// <summary>
        /// Builds the confirm button and login widget once, shows the wait cursor, and queues
        /// ConnectHiTeach5 at ApplicationIdle so the window can render before any network calls
        /// run.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(!isloaded)
            {
                // 動態製作確認按鈕
                iesBtnConfirm = new ucIES5ClassButton("btnConfirm", "UISTRINGITEM001313", btnConfirm_Click, ucIES5ClassButton.Ies5ButonType.Confirm);

                // Binds tbMain to its multilingual string key.
                HiTeachMultiLang.mlARM.setQueryableMLString(tbMain, "UISTRINGITEM005000");
                gridLoginInfo.Children.Clear();

                loginBtn = new ucIES5LoginBtn();
                loginBtn.Margin = new Thickness(20,0,0,0);
                gridLoginInfo.Children.Add(loginBtn);
                // The name stays blank until ConnectHiTeach5 calls setIES5LoginInfo.
                loginBtn.setIES5LoginName("");

                Cursor = Cursors.Wait;

                gridCover.Visibility = Visibility.Collapsed;

                // ConnectHiTeach5 sets the cursor back to Arrow when it finishes.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    ConnectHiTeach5();
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                isloaded = true;
            }

        }

        /// <summary>
        /// Rebuilds the whole window: clears the panels, loads tokens, fetches teacher info and
        /// then school info, creates the source buttons and shows a default source. The default is
        /// school if available, then teacher, then local. It is async void and is called from
        /// Window_Loaded and IES5LoginInfoChanged.
        /// </summary>
        private async void ConnectHiTeach5()
        {
            // Clears the class id so the confirm state computed at the end reflects only what the
            // default source selects.
            classIDSel = null;

            // 清掉科目按鈕面板
            stkPnlSubject.Children.Clear();
            // 清掉功能按鈕面板
            gridMain.Children.Clear();
            // 清掉班級按鈕面板
            stkPnlClass.Children.Clear();
            // 清掉確認按鈕面板
            stkPnlConfirm.Children.Clear();

            // Local groups are always available; teacher and school are turned on below only when
            // the server returns data.
            classType.setLocalClass(true);
            classType.setTeacherClass(false);
            classType.setSchoolClass(false);

            // Blocks the UI thread briefly, 100 ms if not connected and a further 300 ms if the
            // connect status is below 15, to give the link time before the checks below.
            if (!HiTeachLink.ConnectStatus.isConnect()) Thread.Sleep(100);

            if (HiTeachLink.ConnectStatus.getCurrConnectSts() < 15) Thread.Sleep(300);

            if (HiTeachLink.ConnectStatus.isConnectSuccess())
            {
                if (HiTeachLink.ConnectStatus.isIes5LoginSuccess())
                {
                    // Debug mode reads tokens from ies5DebugInfos and keeps cs2APIInfo as passed
                    // in; normal mode also replaces cs2APIInfo with the host_now JSON.
                    if (HiTeachLink.isDebugMode)
                    {
                        id_token = HiTeachLink.ies5DebugInfos.id_token;
                        access_token = HiTeachLink.ies5DebugInfos.access_token;
                        school_code = HiTeachLink.ies5DebugInfos.school_now;
                        periodCurr = HiTeachLink.ies5DebugInfos.school_period_now;
                        login_name = HiTeachLink.ies5DebugInfos.login_name;
                        login_picture = HiTeachLink.ies5DebugInfos.login_picture;
                    }
                    else
                    {
                        id_token = HiTeachLink.ies5Infos.id_token;
                        access_token = HiTeachLink.ies5Infos.access_token;
                        school_code = HiTeachLink.ies5Infos.school_now;
                        periodCurr = HiTeachLink.ies5Infos.school_period_now;
                        login_name = HiTeachLink.ies5Infos.login_name;
                        login_picture = HiTeachLink.ies5Infos.login_picture;
                        cs2APIInfo = JsonConvert.DeserializeObject<CoreService2Info>(HiTeachLink.ies5Infos.host_now);
                    }
                    // Teacher info comes first because its school list decides whether school info
                    // is fetched; grant_type becomes "private" in case no school follows.
                    await getTeacherInfo();
                    grant_type = "private";

                    if (TeacherInfoResult != null) classType.setTeacherClass(true);

                    if (TeacherInfoResult.schools != null)
                    {
                        if (TeacherInfoResult.schools.Count > 0)
                        {
                            // The school source needs both at least one school in the teacher info
                            // and a non-empty current school_code; when fetched, grant_type
                            // switches to "school".
                            if (!String.IsNullOrEmpty(school_code))
                            {
                                classType.setSchoolClass(true);

                                await getSchoolInfo();
                                grant_type = "school";
                            }
                        }
                    }
                }
                else
                {
                    // Without IES5 login, only the local source stays enabled because classType
                    // keeps its reset values.
                    login_name = "";
                    login_picture = "";
                }
            }
            // Shows the resolved name and picture, which are blank when not logged in.
            loginBtn.setIES5LoginInfo(login_name, login_picture);


            // 動態製作學校按鈕
            if (classType.isSchoolClass())
                iesBtnSchool = new ucIES5ClassButton("b1", "UISTRINGITEM005001", new RoutedEventHandler(btnSchool_Click), ucIES5ClassButton.Ies5ButonType.Class);
            else
                iesBtnSchool = new ucIES5ClassButton("b1", "UISTRINGITEM005001", null, ucIES5ClassButton.Ies5ButonType.Class);
            // Source buttons start unselected; the default-source block below selects one.
            iesBtnSchool.isSelect = false;
            iesBtnSchool.Margin = new Thickness(5, 0, 0, 0);

            gridMain.Children.Add(iesBtnSchool);

            // In Sokrates mode only the school button is created. iesBtnTeacher, iesBtnLocal and
            // iesBtnDynamic stay null, and btnSchool_Click leaves them alone.
            if (!isSokratesMode)
            {

                // 動態製作老師按鈕
                if (classType.isTeacherClass())
                    iesBtnTeacher = new ucIES5ClassButton("b2", "UISTRINGITEM005002", new RoutedEventHandler(btnTeacher_Click), ucIES5ClassButton.Ies5ButonType.Class);
                else
                    iesBtnTeacher = new ucIES5ClassButton("b2", "UISTRINGITEM005002", null, ucIES5ClassButton.Ies5ButonType.Class);
                iesBtnTeacher.isSelect = false;
                iesBtnTeacher.Margin = new Thickness(155, 0, 0, 0);

                gridMain.Children.Add(iesBtnTeacher);


                // 動態製作本機按鈕
                if (classType.isLocalClass())
                    iesBtnLocal = new ucIES5ClassButton("b3", "UISTRINGITEM005003", new RoutedEventHandler(btnLocal_Click), ucIES5ClassButton.Ies5ButonType.Class);
                else
                    iesBtnLocal = new ucIES5ClassButton("b3", "UISTRINGITEM005003", null, ucIES5ClassButton.Ies5ButonType.Class);

                iesBtnLocal.Margin = new Thickness(305, 0, 0, 0);
                gridMain.Children.Add(iesBtnLocal);

                iesBtnLocal.isSelect = false;

                // 動態製作動態班級按鈕
                iesBtnDynamic = new ucIES5ClassButton("b4", "UISTRINGITEM005004", new RoutedEventHandler(btnDynamic_Click), ucIES5ClassButton.Ies5ButonType.Class);
                iesBtnDynamic.Margin = new Thickness(455, 0, 0, 0);
                gridMain.Children.Add(iesBtnDynamic);



                // Picks the default source: school, then teacher, then local as the fallback.
                if (classType.isSchoolClass())
                {
                    iesBtnSchool.isSelect = true;
                    await showSubjectClass();
                }
                else if (classType.isTeacherClass())
                {
                    iesBtnTeacher.isSelect = true;
                    await showTeacherClass();
                }
                else
                {
                    // 設定為本機班級
                    grant_type = "local";
                    // The local fallback syncs the cloud rosters first and marks them synced, so
                    // btnLocal_Click will not download them again.
                    iesBtnLocal.isSelect = true;
                    // 同步Azure 本機班級
                    await syncLocalClass();
                    isSyncLocalClass = true;

                    await showLocalClass();
                }
            }
            else
            {
                // In Sokrates mode, without school access no class list is built and the class
                // panel stays empty.
                if (classType.isSchoolClass())
                {
                    iesBtnSchool.isSelect = true;
                    await showSubjectClass();
                }
            }

            iesBtnConfirm.Name = "btnConfirm";

            // Confirm starts enabled when a default class selection exists in the fields.
            if ((classIDSel != null) || (stuListIdSel != null))
                iesBtnConfirm.isSelect = true;
            else
                iesBtnConfirm.isSelect = false;

            iesBtnConfirm.Margin = new Thickness(12,0,0,0);

            stkPnlConfirm.Children.Add(iesBtnConfirm);

            // 動態製作取消按鈕
            ucIES5ClassButton iesBtnCancel = new ucIES5ClassButton("btnCancel", "UISTRINGITEM001312", new RoutedEventHandler(btnClose_Click), ucIES5ClassButton.Ies5ButonType.Confirm);
            // Confirm and cancel are added to stkPnlConfirm in that order, both with a 12-unit
            // left margin.
            iesBtnCancel.Name = "btnCancel";
            iesBtnCancel.Margin = new Thickness(12, 0, 0, 0);

            stkPnlConfirm.Children.Add(iesBtnCancel);
            // Hides the cover and restores the arrow cursor set by Window_Loaded or
            // IES5LoginInfoChanged.
            gridCover.Visibility = Visibility.Collapsed;
            Cursor = Cursors.Arrow;
        }

        // 取得低端班級名單
        private async Task<IES5StudentInfoResult> getStudentsList(string class_code, string stuListId)
        {
            // Requests the student list for one class with the current grant_type. "private" sends
            // a null school code; every other value is forced to "school" with the stored school
            // code. Returns null on a non-OK status, a non-empty error or any exception, and
            // getClassWGrp logs that case.
            IES5StudentInfoResult StudentInfoResult = null;
            string school_codeCurr = school_code;

            // 由於會議科任班級可能不是校方資料庫內的資料
            if (grant_type == "private")
            {
                school_codeCurr = null;
            }
            else
            {
                grant_type = "school";
                school_codeCurr = school_code;
            }

            // Each request gets a fresh token source, replacing the field.
            tokenSource = new CancellationTokenSource();

            Cursor = Cursors.Wait;
            bool isGetSuccess = false;
            try
            {
                // The CoreService2 call runs on a thread-pool thread so the UI stays responsive
                // while waiting.
                StudentInfoResult = await Task.Run(() => CoreService2.IES5StudentsList(grant_type, school_codeCurr, stuListId, class_code, id_token, access_token, cs2APIInfo, tokenSource.Token));

                // Success needs both HTTP OK and an empty error field; anything else returns null.
                if (StudentInfoResult.StatusCode == HttpStatusCode.OK)
                {
                    if (String.IsNullOrEmpty(StudentInfoResult.error))
                    {
                        isGetSuccess = true;

                        if (CoreService2.LastResponse != null)
                        {
                        }
                    }
                }
                else
                    isGetSuccess = false;
            }
            catch (Exception)
            {


            }

            // The cursor is restored on both paths because the exception is caught above.
            Cursor = Cursors.Arrow;
            if (isGetSuccess)
                return StudentInfoResult;
            else
                return null;
        }

        // 取得老師班級清單
        private async Task getTeacherInfo()
        {
            // Fetches the teacher's schools and own courses into TeacherInfoResult; the result is
            // stored whatever its status or error, and later code reads its fields directly.
            tokenSource = new CancellationTokenSource();

            TeacherInfoResult = await Task.Run(() => CoreService2.IES5TeacherInfo(id_token, access_token, cs2APIInfo, tokenSource.Token));
            if (TeacherInfoResult.StatusCode == HttpStatusCode.OK)
            {
                if (String.IsNullOrEmpty(TeacherInfoResult.error))
                {
                    if (CoreService2.LastResponse != null)
                    {
                    }
                }
            }
        }

        // 取得學校班級清單
        private async Task getSchoolInfo()
        {
            // Fetches the current school's subjects, courses, grades and periods into
            // TeacherSchoolInfoResult, stored whatever its status or error.
            tokenSource = new CancellationTokenSource();

            TeacherSchoolInfoResult = await Task.Run(() => CoreService2.IES5SchoolInfo(school_code, id_token, access_token, cs2APIInfo, tokenSource.Token));
            if (TeacherSchoolInfoResult.StatusCode == HttpStatusCode.OK)
            {
                if (String.IsNullOrEmpty(TeacherSchoolInfoResult.error))
                {
                    if (CoreService2.LastResponse != null)
                    {
                    }
                }
            }
        }

        // 同步 Azure local 班級
        private async Task syncLocalClass()
        {
            // Runs only with IES5 login, because it needs the teacher blob URI and SAS from
            // ies5Infos.
            if (HiTeachLink.ConnectStatus.isIes5LoginSuccess())
            {
                try
                {
                    AzureClient azureClient = new AzureClient();

                    // Deletes BRFolder with its contents before downloading, so rosters removed in
                    // the cloud do not linger locally.
                    if (Directory.Exists(HiTeachEnvironment.BRFolder)) Directory.Delete(HiTeachEnvironment.BRFolder, true);

                    // Downloads the "local/roster" folder of the teacher's blob container into
                    // BRFolder.
                    await azureClient.DownloadFolderSemAsync(HiTeachLink.ies5Infos.teacher_uri, HiTeachLink.ies5Infos.teacher_sas,
                        "local/roster", HiTeachEnvironment.BRFolder);

                    // Applies the downloaded files for this teacher URI; any exception in the sync
                    // is swallowed, and the local list then shows whatever Groups.getHTGroups
                    // returns.
                    bool isSuccess = BlobSync.syncBlobRoser(HiTeachLink.ies5Infos.teacher_uri);
                }
                catch { }
            }

        }

        // 顯示科任班級清單
        private async Task showSubjectClass()
        {
            // Task.Run only posts the UI work to the dispatcher with BeginInvoke, so the await
            // finishes once the work is queued, not once the panels are built.
            await Task.Run(() =>
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    iesBtnConfirm.isSelect = false;
                    // The subject row is shown, and the class grid moves down to a top margin of
                    // 98 to make room for it.
                    gridSubject.Visibility = Visibility.Visible;
                    gridSubject.Margin = new Thickness(20, 60, 20, 0);
                    gridClass.Margin = new Thickness(20, 98, 20, 62);

                    bool isfirst = false;
                    stkPnlSubject.Children.Clear();
                    // Fresh lists, so click handlers only search buttons from this rebuild.
                    btnSubjectList = new List<ucIES5ClassButton>();
                    btnClassInfoList = new List<ucIES5ClassInfoBtn>();

                    // 建立科目按鈕面板
                    if (TeacherSchoolInfoResult.subjects != null)
                    {
                        // A subject gets a button only if some course references it and its
                        // periodId equals periodCurr. Example: subjects A (P1, has a course), B
                        // (P2, has a course), C (P1, no course) with periodCurr P1 give one button
                        // for A; subjectPtr increases for A and B but not for C.
                        foreach (subjectInfo subjects in TeacherSchoolInfoResult.subjects)
                        {
                            bool isSubjectHasClass = false;
                            // Each course's subject id is compared; the first match is enough to
                            // keep the subject.
                            foreach (courseDetailInfo cds in TeacherSchoolInfoResult.courses)
                            {
                                if (cds.subject.id == subjects.id)
                                {

                                    isSubjectHasClass = true;
                                    break;
                                }
                            }

                            if (isSubjectHasClass)
                            {
                                if (subjects.periodId == periodCurr)
                                {
                                    ucIES5ClassButton iesBtnSubject =
                                        new ucIES5ClassButton("btnSubject" + subjectPtr.ToString(),
                                        subjects.name,
                                        btnSubject_Click,
                                        ucIES5ClassButton.Ies5ButonType.Subject,false
                                        );
                                    iesBtnSubject.Name = "btnSubject" + subjectPtr.ToString();

                                    // The first shown subject is selected and its id becomes
                                    // subjectIDCurr, which drives the class buttons below; if no
                                    // subject qualifies, subjectIDCurr keeps its earlier value.
                                    if (!isfirst)
                                    {
                                        iesBtnSubject.isSelect = true;
                                        isfirst = true;
                                        subjectIDCurr = subjects.id;
                                    }
                                    else
                                        iesBtnSubject.isSelect = false;

                                    iesBtnSubject.Margin = new Thickness(6, 0, 0, 0);
                                    iesBtnSubject.subjectID = subjects.id;

                                    stkPnlSubject.Children.Add(iesBtnSubject);
                                    btnSubjectList.Add(iesBtnSubject);
                                }
                                subjectPtr += 1;
                            }
                        }


                        // Resets the flag so the first class button is auto-selected as well.
                        isfirst = false;
                        int x = 0;
                        // 清掉班級按鈕面板
                        stkPnlClass.Children.Clear();
                        // 製作班級按鈕面板
                        if (TeacherSchoolInfoResult.courses != null)
                        {
                            // Several courses can share a subject, so their classes are listed one
                            // after another, and x numbers the buttons across all of them.
                            foreach (courseDetailInfo cds in TeacherSchoolInfoResult.courses)
                            {
                                if (cds.subject.id == subjectIDCurr)
                                {
                                    foreach (classDetail cls in cds.classes)
                                    {
                                        // 這邊啟用可以看名單功能
                                        ucIES5ClassInfoBtn iesBtnClassInfo = new ucIES5ClassInfoBtn("btnClass" + x.ToString(), cls.name, cds.name, cls.stuCnt, cls.grpCnt, btnClass_Click, true);

                                        // Only school classes that came with a list id get one;
                                        // the others keep whatever getStuListId returns by
                                        // default.
                                        if (!String.IsNullOrEmpty(cls.stuListId))
                                        {
                                            iesBtnClassInfo.setStuListId(cls.stuListId, true);

                                        }

                                        iesBtnClassInfo.Margin = new Thickness(0, 0, 0, 10);
                                        // The class id comes from cls.id, and the extra info
                                        // carries scope, subject, course and grade for the Mapping
                                        // calls on view or confirm.
                                        iesBtnClassInfo.classID = cls.id;
                                        iesBtnClassInfo.scope = "school";

                                        iesBtnClassInfo.ies5ExtraInfo.scope = "school";
                                        iesBtnClassInfo.ies5ExtraInfo.idSubject = cds.subject.id;
                                        iesBtnClassInfo.ies5ExtraInfo.idCourse = cds.id;
                                        iesBtnClassInfo.ies5ExtraInfo.courseName = cds.name;
                                        iesBtnClassInfo.ies5ExtraInfo.gradeid = cls.gradeid;
                                        // The first class is auto-selected into the shared fields;
                                        // confirm is enabled only when that class has students.
                                        if (!isfirst)
                                        {
                                            isfirst = true;
                                            iesBtnClassInfo.isSelect = true;
                                            classIDSel = cls.id;
                                            stuListIdSel = iesBtnClassInfo.getStuListId();
                                            classNameSel = cls.name;

                                            ies5ExtraInfo = iesBtnClassInfo.ies5ExtraInfo;
                                            if (cls.stuCnt > 0) iesBtnConfirm.isSelect = true;
                                        }
                                        else
                                            iesBtnClassInfo.isSelect = false;

                                        stkPnlClass.Children.Add(iesBtnClassInfo);
                                        btnClassInfoList.Add(iesBtnClassInfo);
                                        x++;
                                    }
                                }
                            }
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            });




        }

        // 顯示本機班級清單
        private async Task showLocalClass()
        {
            // Same queuing pattern as showSubjectClass: the panel is built later on the dispatcher
            // at idle priority.
            await Task.Run(() =>
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    iesBtnConfirm.isSelect = false;
                    //最下面確認按鈕
                    // 製作班級按鈕面板
                    List<localGroupInfo> localGroupInfoItems = null;

                    // With login, groups tied to the teacher URI are read after the blob sync;
                    // otherwise the default local groups are read.
                    if (HiTeachLink.ConnectStatus.isIes5LoginSuccess())
                        localGroupInfoItems = Groups.getHTGroups(HiTeachLink.ies5Infos.teacher_uri);
                    else
                        localGroupInfoItems = Groups.getHTGroups();


                    // Local groups have no subjects, so the subject row is hidden and the class
                    // grid moves up to a top margin of 60.
                    gridSubject.Visibility = Visibility.Collapsed;
                    gridClass.Margin = new Thickness(20, 60, 20, 62);

                    stkPnlClass.Children.Clear();
                    bool isFirst = false;
                    btnClassInfoList = new List<ucIES5ClassInfoBtn>();



                    isFirst = false;
                    int x = 0;

                    if (localGroupInfoItems != null)
                    {
                        foreach (localGroupInfo cls in localGroupInfoItems)
                        {



                            // Local groups have no course, so the course name is blank. GroupID is
                            // stored as a string for both the list id and classID, and later code
                            // turns classID back into an int with Convert.ToInt32.
                            ucIES5ClassInfoBtn iesBtnClassInfo = new ucIES5ClassInfoBtn("btnClass" + x.ToString(), cls.Class, "", cls.MemberCount, cls.GroupCount, btnClass_Click, true);
                            iesBtnClassInfo.setStuListId(cls.GroupID.ToString(), false);
                            iesBtnClassInfo.Margin = new Thickness(0, 0, 0, 10);
                            iesBtnClassInfo.classID = cls.GroupID.ToString();
                            iesBtnClassInfo.ies5ExtraInfo.courseName = string.Empty;
                            iesBtnClassInfo.className = cls.Class;
                            iesBtnClassInfo.stuCnt = cls.MemberCount;
                            iesBtnClassInfo.grpCnt = cls.GroupCount;
                            iesBtnClassInfo.scope = "local";
                            // The first group is auto-selected; stuListIdSel is not set here, so
                            // the local paths work from classIDSel alone.
                            if (!isFirst)
                            {
                                isFirst = true;
                                iesBtnClassInfo.isSelect = true;
                                classIDSel = cls.GroupID.ToString();
                                classNameSel = cls.Class;

                                ies5ExtraInfo = iesBtnClassInfo.ies5ExtraInfo;
                                if (cls.MemberCount > 0) iesBtnConfirm.isSelect = true;
                            }
                            else
                                iesBtnClassInfo.isSelect = false;

                            stkPnlClass.Children.Add(iesBtnClassInfo);
                            btnClassInfoList.Add(iesBtnClassInfo);
                            x++;
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            });
        }



        /// <summary>
        /// Selects the school source, clears the current selection and rebuilds the subject and
        /// class panels; grant_type is set after the rebuild is queued.
        /// </summary>
        private async void btnSchool_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;

            // The other three buttons exist only outside Sokrates mode, hence the guard.
            iesBtnSchool.isSelect = true;
            // In Sokrates mode only the school button exists.
            if (!isSokratesMode)
            {
                iesBtnTeacher.isSelect = false;
                iesBtnLocal.isSelect = false;
                iesBtnDynamic.isSelect = false;
            }


            classIDSel = null;
            stuListIdSel = null;

            await showSubjectClass();
            grant_type = "school";

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Selects the teacher source and rebuilds the class list from TeacherInfoResult; wired up
        /// only outside Sokrates mode, where all four source buttons exist.
        /// </summary>
        private async void btnTeacher_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;

            iesBtnSchool.isSelect = false;
            iesBtnTeacher.isSelect = true;
            iesBtnLocal.isSelect = false;
            iesBtnDynamic.isSelect = false;


            classIDSel = null;
            stuListIdSel = null;

            await showTeacherClass();
            grant_type = "private";

            Cursor = Cursors.Arrow;
        }


        /// <summary>
        /// Selects the local source. The first time, it clears the panel and hides the subject row
        /// before the blob download so stale buttons are not shown meanwhile; every click then
        /// rebuilds from local groups.
        /// </summary>
        private async void btnLocal_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;

            iesBtnSchool.isSelect = false;
            iesBtnTeacher.isSelect = false;
            iesBtnLocal.isSelect = true;
            iesBtnDynamic.isSelect = false;


            classIDSel = null;
            stuListIdSel = null;
            grant_type = "local";


            if (!isSyncLocalClass)
            {
                gridSubject.Visibility = Visibility.Collapsed;
                gridClass.Margin = new Thickness(20, 60, 20, 62);

                stkPnlClass.Children.Clear();

                await syncLocalClass();

                isSyncLocalClass = true;
            }
            await showLocalClass();


            Cursor = Cursors.Arrow;

        }

        // 顯示老師班級
        private async Task showTeacherClass()
        {
            // Builds one button per class of every course in TeacherInfoResult, queued to the
            // dispatcher like the other show methods.
            await Task.Run(() =>
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    iesBtnConfirm.isSelect = false;
                    //最下面確認按鈕
                    // 製作班級按鈕面板
                    gridSubject.Visibility = Visibility.Collapsed;
                    gridClass.Margin = new Thickness(20, 60, 20, 62);

                    stkPnlClass.Children.Clear();
                    bool isfirst = false;
                    btnClassInfoList = new List<ucIES5ClassInfoBtn>();

                    isfirst = false;
                    int x = 0;
                    if (TeacherInfoResult.courses != null)
                    {
                        foreach (courseInfo cds in TeacherInfoResult.courses)
                        {
                            foreach (classInfo cls in cds.classes)
                            {
                                // 這邊啟用可以看名單功能
                                ucIES5ClassInfoBtn iesBtnClassInfo = new ucIES5ClassInfoBtn("btnClass" + x.ToString(), cls.name, cds.name, cls.stuCnt, cls.grpCnt, btnClass_Click, true);
                                // Teacher classes use stuListId both as the list id and as
                                // classID, so getClassWGrp and the roster request key on it.
                                iesBtnClassInfo.setStuListId(cls.stuListId, false);
                                iesBtnClassInfo.Margin = new Thickness(0, 0, 0, 10);
                                iesBtnClassInfo.classID = cls.stuListId;
                                iesBtnClassInfo.ies5ExtraInfo.idCourse = cds.id;
                                iesBtnClassInfo.ies5ExtraInfo.courseName = cds.name;
                                iesBtnClassInfo.className = cls.name;
                                iesBtnClassInfo.stuCnt = cls.stuCnt;
                                iesBtnClassInfo.grpCnt = cls.grpCnt;
                                iesBtnClassInfo.scope = "private";
                                iesBtnClassInfo.ies5ExtraInfo.scope = "private";
                                // The first class is auto-selected, with classIDSel and
                                // stuListIdSel both set to its stuListId.
                                if (!isfirst)
                                {
                                    isfirst = true;
                                    iesBtnClassInfo.isSelect = true;
                                    classIDSel = cls.stuListId;
                                    stuListIdSel = cls.stuListId;
                                    classNameSel = cls.name;

                                    ies5ExtraInfo = iesBtnClassInfo.ies5ExtraInfo;
                                    if (cls.stuCnt > 0) iesBtnConfirm.isSelect = true;
                                }
                                else
                                    iesBtnClassInfo.isSelect = false;

                                stkPnlClass.Children.Add(iesBtnClassInfo);
                                btnClassInfoList.Add(iesBtnClassInfo);
                                x++;
                            }
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            });
        }


        /// <summary>
        /// Takes the period index from the sender's Name after the "btnPeriod" prefix;
        /// Convert.ToInt32 throws if the rest is not numeric, and indexes not below the period
        /// count are ignored.
        /// </summary>
        private void btnPeriod_Click(object sender, RoutedEventArgs e)
        {

            string tag = ((Button)sender).Name;

            stkPnlSubject.Children.Clear();
            int periodPtr = Convert.ToInt32(tag.Replace("btnPeriod", ""));

            if (periodPtr < TeacherSchoolInfoResult.periods.Count)
            {
                periodCurr = TeacherSchoolInfoResult.periods[periodPtr].id;

                // 建立科目按鈕面板
                int x = 0;
                // x counts every subject, not only the matching ones. Example: subjects in order
                // P1, P2, P1 with periodCurr P1 give buttons btnSubject0 and btnSubject2.
                foreach (subjectInfo subjects in TeacherSchoolInfoResult.subjects)
                {
                    if (subjects.periodId == periodCurr)
                    {
                        Button btnItem = new Button();
                        btnItem.Content = subjects.name;
                        btnItem.Name = "btnSubject" + x.ToString();
                        btnItem.Margin = new Thickness(10, 0, 0, 0);
                        btnItem.Click += btnSubject_Click;
                        stkPnlSubject.Children.Add(btnItem);
                    }
                    x += 1;
                }
            }
        }


        /// <summary>
        /// The event args carry the clicked button's Name in Text; that name selects the subject in
        /// btnSubjectList and sets subjectIDCurr, and the class buttons are rebuilt directly on the
        /// UI thread.
        /// </summary>
        private void btnSubject_Click(object sender, RoutedEventArgs e)
        {
            // 選擇班級之前莫按確定按鈕
            iesBtnConfirm.isSelect = false;

            string tag = ((IES5BtnEventArgs)e).Text;



            // Exactly the button whose Name matches is selected and all others are cleared.
            foreach (ucIES5ClassButton cb in btnSubjectList)
            {
                if (cb.Name == tag)
                {
                    cb.isSelect = true;
                    subjectIDCurr = cb.subjectID;
                }
                else
                    cb.isSelect = false;
            }

            bool isfirst = false;
            int x = 0;
            // 清掉班級按鈕面板
            stkPnlClass.Children.Clear();
            btnClassInfoList = new List<ucIES5ClassInfoBtn>();
            // 製作班級按鈕面板
            if (TeacherSchoolInfoResult.courses != null)
            {
                // Class buttons follow the same rules as in showSubjectClass: classes of every
                // course for the subject, with the first one auto-selected into the shared fields.
                foreach (courseDetailInfo cds in TeacherSchoolInfoResult.courses)
                {
                    if (cds.subject.id == subjectIDCurr)
                    {
                        foreach (classDetail cls in cds.classes)
                        {
                            // 這邊啟用可以看名單功能
                            ucIES5ClassInfoBtn iesBtnClassInfo = new ucIES5ClassInfoBtn("btnClass" + x.ToString(), cls.name, cds.name, cls.stuCnt, cls.grpCnt, btnClass_Click,true);

                             if (!String.IsNullOrEmpty(cls.stuListId))
                                iesBtnClassInfo.setStuListId(cls.stuListId,true);

                            iesBtnClassInfo.Margin = new Thickness(0, 0, 0, 10);
                            iesBtnClassInfo.classID = cls.id;
                            iesBtnClassInfo.scope = "school";
                            iesBtnClassInfo.ies5ExtraInfo.scope = "school";
                            iesBtnClassInfo.ies5ExtraInfo.idSubject = cds.subject.id;
                            iesBtnClassInfo.ies5ExtraInfo.idCourse = cds.id;
                            iesBtnClassInfo.ies5ExtraInfo.courseName = cds.name;
                            if (!isfirst)
                            {
                                iesBtnClassInfo.isSelect = true;
                                isfirst = true;
                                classIDSel = cls.id;
                                stuListIdSel = iesBtnClassInfo.getStuListId();
                                classNameSel = cls.name;

                                ies5ExtraInfo = iesBtnClassInfo.ies5ExtraInfo;

                                if (cls.stuCnt > 0) iesBtnConfirm.isSelect = true;
                            }
                            else
                                iesBtnClassInfo.isSelect = false;

                            stkPnlClass.Children.Add(iesBtnClassInfo);
                            btnClassInfoList.Add(iesBtnClassInfo);
                            x++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the clicked class button by Name and copies its ids, name and extra info into the
        /// selection fields. Confirm is enabled only when the class has students, and the clicked
        /// button ends up selected with all others cleared.
        /// </summary>
        private async void btnClass_Click(object sender, RoutedEventArgs e)
        {
            string btnName = ((IES5BtnEventArgs)e).Text;

            foreach (ucIES5ClassInfoBtn btn in btnClassInfoList)
            {
                if (btn.Name == btnName)
                {
                    stuListIdSel = btn.getStuListId();
                    classIDSel = btn.classID;
                    classNameSel = btn.className;
                    ies5ExtraInfo = btn.ies5ExtraInfo;
                    if (btn.stuCnt > 0)
                        iesBtnConfirm.isSelect = true;
                    else
                        iesBtnConfirm.isSelect = false;

                    // For buttons that allow viewing, the roster is built into newClassT and shown
                    // modally; building it never changes newClass.
                    if(btn.isViewRoster)
                    {
                        if ((classIDSel != null) || (stuListIdSel != null))
                        {
                            // 查看班級名單
                            if (grant_type == "local")
                            {
                                // For local groups, classIDSel holds the numeric GroupID string,
                                // so it converts back to the group key; an empty group leaves
                                // newClassT unchanged.
                                List<localStudentInfo> localStudentInfoList = Groups.getHTGroupStudents(Convert.ToInt32(classIDSel));
                                if (localStudentInfoList.Count > 0)
                                {
                                    newClassT = Mapping.HTStudents2ClassItem(localStudentInfoList, classNameSel, classIDSel, ies5ExtraInfo, grant_type);
                                }
                            }
                            else
                            {
                                newClassT = await getClassWGrp();
                            }

                            if (newClassT != null)
                            {
                                WinClassroomAssistant WinClassAsst = new WinClassroomAssistant(CAShowType.Groups, newClassT,stuListIdSel);
                                WinClassAsst.ShowDialog();
                            }
                        }
                    }



                    btn.setSelect(true);
                }
                else
                    btn.setSelect(false);
            }
        }


        /// <summary>
        /// Builds the selected class's ClassItem from the server roster and merges in a saved group
        /// layout. The key is classIDSel if non-empty, otherwise stuListIdSel; the layout is stored
        /// locally as LocalDbFolder/&lt;key&gt;.Json and in the cloud as
        /// "local/group/&lt;key&gt;.Json".
        /// </summary>
        private async Task<ClassItem> getClassWGrp()
        {
            ClassItem ciRet = null;
            ClassItem ciSaved = null;
            string savePath = string.Empty;
            try
            {
                bool isGrpSynced = false;
                string jsonFn = string.Empty;
                string GroupSyncID = string.Empty;

                if (string.IsNullOrEmpty(classIDSel))
                {
                    // Checks whether this key was already synced in this session through the
                    // shared HiTeachLink.GroupSyncList.
                    foreach (string grpID in HiTeachLink.GroupSyncList) if (grpID == stuListIdSel) isGrpSynced = true;
                    savePath = Path.Combine(HiTeachEnvironment.LocalDbFolder, stuListIdSel + ".Json");
                    jsonFn = stuListIdSel + ".Json";
                    GroupSyncID = stuListIdSel;
                }
                else
                {
                    foreach (string grpID in HiTeachLink.GroupSyncList) if (grpID == classIDSel) isGrpSynced = true;
                    savePath = Path.Combine(HiTeachEnvironment.LocalDbFolder, classIDSel + ".Json");
                    jsonFn = classIDSel + ".Json";
                    GroupSyncID = classIDSel;
                }


                // A download is needed when the key is not yet synced or its saved file is
                // missing. Example: key synced and file present means no download, and the file is
                // read directly.
                bool isNeedDnld = false;
                if (isGrpSynced)
                {
                    if (!File.Exists(savePath)) isNeedDnld = true;
                }
                else
                    isNeedDnld = true;

                if (isNeedDnld)
                {
                    if (HiTeachLink.ConnectStatus.isIes5LoginSuccess())
                    {
                        AzureClient azureClient = new AzureClient();
                        bool isSuccess = await azureClient.DownloadBlobAsync(HiTeachLink.ies5Infos.teacher_uri,
                            HiTeachLink.ies5Infos.teacher_sas, "local/group/" + jsonFn, savePath);

                        // After a successful download, or when the blob does not exist, the key is
                        // marked synced so later calls skip the download; other failures leave it
                        // unmarked, so the next call retries.
                        if (isSuccess)
                        {
                            if (!HiTeachLink.GroupSyncList.Contains(GroupSyncID))
                                HiTeachLink.GroupSyncList.Add(GroupSyncID);
                        }
                        else
                        {
                            if (azureClient.LastBlobDownloadAsyncError == "BlobNotFound")
                                if (!HiTeachLink.GroupSyncList.Contains(GroupSyncID))
                                    HiTeachLink.GroupSyncList.Add(GroupSyncID);
                        }
                    }
                }

                // Any exception in the file or download steps is swallowed and leaves ciSaved
                // null, so the server roster is returned without merging.
                if (File.Exists(savePath))
                {
                    ciSaved = JsonConvert.DeserializeObject<ClassItem>(File.ReadAllText(savePath));
                }

            }
            catch
            {
            }

            // The server roster is always requested; if it fails, the failure is logged and null
            // is returned because ciRet stays null.
            IES5StudentInfoResult StudentInfoResult = await getStudentsList(classIDSel, stuListIdSel);
            if (StudentInfoResult == null)
            {
                HiTeachEnvironment.writeLog("取名單失敗 grant_type :" + grant_type +
                    "school_code :" + school_code + "stuListId :" + stuListIdSel + "class_code :" + classIDSel +
                    Environment.NewLine, "HT_Mate.txt");
            }
            else
            {
                // Seat ids are recalculated on the server result before it is mapped to a
                // ClassItem.
                Mapping.reSeatID(StudentInfoResult, grant_type, classIDSel, stuListIdSel);

                ciRet = Mapping.IES5Students2ClassItem(StudentInfoResult, classNameSel, classIDSel, ies5ExtraInfo, grant_type);
            }

            // 由雲端下來的資料 合併Local JSON
            bool usLocalGroupData = true;
            // Merge rules: if the server roster already has groups, the saved copy replaces it
            // only when the member and group counts, every member's SeatID and DisplayName in
            // order, and every group's name and index in order all match. Otherwise the server
            // groups are kept. If the server roster has no groups, the saved groups are copied in
            // and members are placed by StudentID.
            if (ciSaved != null && ciRet != null)
            {


                bool hasGroup = false;

                // A null or empty GroupsList counts as having no groups.
                if (ciRet.GroupsList != null) if (ciRet.GroupsList.Count > 0) hasGroup = true;

                if (hasGroup)
                {
                    bool isAllSame = true;
                    // Different member or group counts mean a mismatch without any
                    // element-by-element comparison.
                    if (ciRet.MembersList.Count == ciSaved.MembersList.Count && ciRet.GroupsList.Count == ciSaved.GroupsList.Count)
                    {
                        int iMbrPtr = 0;
                        foreach (MemberInfo oMi in ciSaved.MembersList)
                        {
                            try
                            {
                                // Members are compared by position; an index or null error in the
                                // comparison counts as a mismatch.
                                if ((oMi.SeatID != ciRet.MembersList[iMbrPtr].SeatID) ||
                                    (oMi.MemberName.DisplayName != ciRet.MembersList[iMbrPtr].MemberName.DisplayName))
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
                                // Groups are compared by position on name and index; any exception
                                // also counts as a mismatch.
                                if (!gi.GroupName.Equals(ciRet.GroupsList[iGrpPtr].GroupName)
                                || gi.GroupIndex != ciRet.GroupsList[iGrpPtr].GroupIndex) isAllSame = false;
                            }
                            catch
                            {
                                isAllSame = false;
                            }
                            iGrpPtr++;
                        }
                    }
                    else
                        isAllSame = false;

                    // Both outcomes turn off the group copy below, so saved groups are only copied
                    // into a roster that came back with none.
                    if (isAllSame)
                    {
                        //用localData
                        ciRet = ciSaved;
                        usLocalGroupData = false;

                    }
                    else
                        usLocalGroupData = false;
                }




                if (usLocalGroupData)
                {

                    // Working copy of the saved members; a match is removed after the scan, so a
                    // second server member with the same StudentID finds no saved entry left.
                    List<MemberInfo> oldMemberlist = new List<MemberInfo>();
                    foreach (MemberInfo oMi in ciSaved.MembersList)
                    {
                        oldMemberlist.Add(oMi);
                    }

                    foreach (GroupInfo oGi in ciSaved.GroupsList)
                    {
                        // New group objects copy index, id and name from the saved layout but
                        // start with a zero behaviour score and an empty change list.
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



                    foreach (MemberInfo mi in ciRet.MembersList)
                    {
                        // Once no saved members are left, a server member goes into the first
                        // group and is labelled GroupID "1" and GroupIndex 1.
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
                                // A match by StudentID copies the saved group id and index, and
                                // the member is added to every group whose GroupID equals that id.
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

                            // When no saved member matched, mi2Remove is null and
                            // List.Remove(null) just returns false; that new member goes into the
                            // first group.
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


                    // Grouping is enabled on the merged roster.
                    ciRet.GroupState = EGroupState.enable;

                }
            }

            return ciRet;
        }


        /// <summary>
        /// Runs only while the confirm button is selected, meaning a class with students is chosen.
        /// On failure it shows a message and leaves the window open; on success it disposes i5 and
        /// closes.
        /// </summary>
        private async void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (iesBtnConfirm.isSelect == true)
            {
                // Without any selected id, the same message as a failed roster fetch is shown.
                if ((classIDSel == null) && (stuListIdSel == null))
                {
                    MessageBox.Show(HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM99942"));
                    return;
                }

                if (grant_type == "local")
                {
                    // For local groups, an empty group leaves newClass unchanged, and the window
                    // still closes below.
                    List<localStudentInfo> localStudentInfoList = Groups.getHTGroupStudents(Convert.ToInt32(classIDSel));
                    if (localStudentInfoList.Count > 0)
                    {
                        newClass = Mapping.HTStudents2ClassItem(localStudentInfoList, classNameSel, classIDSel, ies5ExtraInfo, grant_type);
                    }
                }
                else
                {
                    // Cloud sources go through getClassWGrp; a null roster or one without members
                    // keeps the window open.
                    newClass = await getClassWGrp();
                    if (newClass == null)
                    {
                        //回傳空=抓不到名單
                        MessageBox.Show(HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM99942"));
                        return;
                    }
                    else
                    {
                        if ((newClass.MembersList == null) || (newClass.MembersList.Count == 0))
                        {
                            MessageBox.Show(HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM99942"));
                            return;
                        }

                    }

                    // Stamps the login name and picture onto the new class.
                    Mapping.updateHostList(newClass, login_name, login_picture);

                    // Only school rosters get school, grade and subject data from the stored
                    // server results.
                    if (grant_type == "school")
                    {

                        // 建立自訂學校與年級屬性
                        if (!String.IsNullOrEmpty(school_code))
                        {
                            if (TeacherInfoResult.schools != null)
                            {
                                if (TeacherInfoResult.schools.Count > 0)
                                {
                                    // The school name is looked up by school_code; with no
                                    // matching school FirstOrDefault leaves it null.
                                    newClass.SchoolName = TeacherInfoResult.schools.Where(schools => schools.schoolId == school_code).Select(schools => schools.name).FirstOrDefault();
                                }
                            }
                        }

                        // A missing GradeID is taken from the matching school class, by class id
                        // when there is no list id and otherwise by list id; First needs at least
                        // one match.
                        if (String.IsNullOrEmpty(newClass.GradeID))
                        {
                            if (TeacherSchoolInfoResult.courses != null)
                            {
                                if (stuListIdSel == null)
                                    newClass.GradeID = TeacherSchoolInfoResult.courses.SelectMany(cls => cls.classes).Where(cls => cls.id == classIDSel).Select(cls => cls.gradeid).First();
                                else
                                    newClass.GradeID = TeacherSchoolInfoResult.courses.SelectMany(cls => cls.classes).Where(cls => cls.stuListId == stuListIdSel).Select(cls => cls.gradeid).First();
                            }
                        }

                        if (TeacherSchoolInfoResult.grades != null)
                        {
                            // A GradeID that matches no grade leaves GradeName null.
                            if (!String.IsNullOrEmpty(newClass.GradeID))
                                newClass.GradeName = TeacherSchoolInfoResult.grades.Where(grades => grades.id == newClass.GradeID).Select(grades => grades.name).FirstOrDefault();
                        }

                        // GradeID is never left null; it becomes an empty string.
                        if (String.IsNullOrEmpty(newClass.GradeID)) newClass.GradeID = String.Empty;

                        if (TeacherSchoolInfoResult.subjects != null)
                        {
                            // The subject comes from subjectIDCurr, the subject selected in the
                            // panel.
                            subjectInfo subject = TeacherSchoolInfoResult.subjects.Where(subjects => subjects.id == subjectIDCurr).First();
                            newClass.SubjectID = subject.id;
                            newClass.SubjectName =subject.name;
                        }

                    }
                    // StuListID is an empty string rather than null when no list id was selected.
                    if (stuListIdSel == null)
                        newClass.StuListID = String.Empty;
                    else
                        newClass.StuListID = stuListIdSel;
                }

                // i5 is disposed before closing, as in every other handler that closes this
                // window.
                i5.Dispose();
                Close();
            }
        }


        /// <summary>
        /// Cancel clears the result, disposes i5 and closes.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            newClass = null;
            i5.Dispose();
            this.Close();
        }


        /// <summary>
        /// Opens the dynamic class dialog. If a name comes back, a new class is built and the
        /// window closes. Otherwise the source button selected before is restored.
        /// </summary>
        private void btnDynamic_Click(object sender, RoutedEventArgs e)
        {

            // Records the previously selected source as 1 for school, 2 for teacher and 3 for
            // local; if several were selected, the later check wins.
            int oldActivityMode = 0; // 記住原本教學活動功能

            if (iesBtnSchool.isSelect)
            {
                iesBtnSchool.isSelect = false;
                oldActivityMode = 1;

            }

            if (iesBtnTeacher.isSelect)
            {
                iesBtnTeacher.isSelect = false;
                oldActivityMode = 2;
            }

            if (iesBtnLocal.isSelect)
            {
                iesBtnLocal.isSelect = false;
                oldActivityMode = 3;
            }


            iesBtnDynamic.isSelect = true;



            // 呼叫動態班級視窗
            WindowDynamicClass wdc = new WindowDynamicClass(i5);
            wdc.ShowDialog();

            // An empty name means the dialog was cancelled.
            if (!String.IsNullOrEmpty(wdc.dynamicClassName))
            {

                int iGroup = 0; int iMbrs = 0;

                try
                {
                    // Convert.ToInt32 returns 0 for a null SelectedValue, so the fallback of 6
                    // groups and 60 members applies only when conversion throws, for example on
                    // non-numeric text.
                    iGroup = Convert.ToInt32(wdc.cboGroup.SelectedValue);
                    iMbrs = Convert.ToInt32(wdc.cboMbrs.SelectedValue);
                }
                catch
                {
                    iGroup = 6;
                    iMbrs = 60;
                }



                // The dynamic class is built from the typed name with the chosen group and member
                // counts.
                newClass = Mapping.newDynamicClassItem(wdc.dynamicClassName, iGroup, iMbrs);

                Mapping.updateHostList(newClass, login_name, login_picture);

                i5.Dispose();
                Close();
            }
            else
            {
                iesBtnDynamic.isSelect = false;
                // Reselects the source that was active before the dialog; mode 0 selects none.
                switch (oldActivityMode)
                {

                    case 1:
                        iesBtnSchool.isSelect = true;
                        break;
                    case 2:
                        iesBtnTeacher.isSelect = true;
                        break;
                    case 3:
                        iesBtnLocal.isSelect = true;
                        break;
                }

                
            }

        }




        private void Icon_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hand cursor while the pointer is over an icon, arrow again when it leaves.
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void Icon_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void TextBlockExit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same as cancel: no result, i5 disposed, window closed.
            newClass = null;
            i5.Dispose();
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void Border_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            // In multilingual query mode, right-clicking a TextBlock shows its ToolTip in a popup
            // placed 180 units left of and 25 below the pointer, measured against the main window.
            if (HiTeachMultiLang.isQueryMLMode)
            {
                IInputElement depObj = Mouse.DirectlyOver;
                if (depObj.GetType() == typeof(TextBlock))
                {
                    TextBlock tb = (TextBlock)depObj;
                    PopupWindow.IsOpen = true;
                    lblInfo.Content = tb.ToolTip;

                    Point point = Mouse.GetPosition(Application.Current.MainWindow);
                    PopupWindow.HorizontalOffset = point.X - 180;
                    PopupWindow.VerticalOffset = point.Y + 25;

                }
            }

        }

        // 介面上有更動則重新登入IES5
        public void IES5LoginInfoChanged()
        {
            // Queues a full rebuild of the window through the dispatcher at idle priority, so it
            // can be called from outside the UI thread; ConnectHiTeach5 sets the cursor back to
            // Arrow when done.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                Cursor = Cursors.Wait;
                ConnectHiTeach5();

            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

        }

    }
}
