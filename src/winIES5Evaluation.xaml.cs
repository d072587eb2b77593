/*
 * Runs a WPF dialog in which a signed-in IES5 user picks an exam, then a subject, then a class,
 * and confirming downloads the exam paper and the class roster and returns both to the caller.
 * ConnectHiTeach5 copies the session tokens from HiTeachLink and fetches teacher info and, when a
 * school applies, school info from CoreService2, then fills the exam, subject and class panels.
 * Each level's click handler updates shared selection fields (currExam, subjectIDCurr, classIDSel,
 * stuListIdSel, ies5ExtraInfo) and rebuilds the levels below it. grant_type is switched by the
 * school and teacher buttons; it picks the source of the class list and later how the roster is
 * requested and mapped. btnConfirm_Click downloads the paper folder through AzureClient into a
 * temp folder, loads the students, maps them into newClass, and on full success closes the window
 * with i5EvaluationInfo filled, while the close and exit paths leave both results null.
 */
using HiTeach5_Activity;
using HT_ARM;
using HT_Remote;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static HT_ARM.HiTeachMultiLang;

namespace HT_Mate
{
    /// <summary>
    /// winIES5Evaluation.xaml 的互動邏輯
    /// </summary>
    public partial class WinIES5Evaluation : Window, SystemLink
    {
        #region privode property & data

        /// <summary>
        /// Tells showExamSubjects which class lister to call: teacher uses showTeacherExamClasses,
        /// which branches on the exam's scope, and school uses showSchoolExamClasses, which reads
        /// only the school info.
        /// </summary>
        private enum examType
        {
            teacher,
            school
        }

        /// <summary>
        /// A new source is made before each CoreService2 call, and its token is passed into the
        /// call that runs inside Task.Run.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// The session values below are copied from HiTeachLink in ConnectHiTeach5, from
        /// ies5DebugInfos in debug mode and from ies5Infos otherwise. Every CoreService2 request
        /// made by this window uses them.
        /// </summary>
        private string id_token = null;
        private string access_token = null;
        private string school_code = null;
        /// <summary>
        /// Filters school exams: showSchoolEvaluations lists only the exams whose period.id equals
        /// this value.
        /// </summary>
        private string periodCurr = null;
        private string login_name = null;
        private string login_picture = null;

        /// <summary>
        /// Endpoint details for CoreService2. The constructor sets them when it gets a non-null
        /// value, and a non-debug connect replaces them with the parsed ies5Infos.host_now.
        /// </summary>
        private HT_Remote.CoreService2Info cs2APIInfo = null;
        /// <summary>
        /// Disposed when the window closes through a fully successful confirm, the close button or
        /// the exit text.
        /// </summary>
        private IES5 i5 = null;

        /// <summary>
        /// In execute mode the confirm and cancel buttons use the UISTRINGITEM005018 and
        /// UISTRINGITEM005019 labels; in any other mode they use UISTRINGITEM001313 and
        /// UISTRINGITEM001312.
        /// </summary>
        private EvaluationShowMode evaluationMode = EvaluationShowMode.open;

        /// <summary>
        /// Exam buttons of the current listing. btnEvaluetion_Click finds the clicked button by
        /// comparing each Name with the event's Text.
        /// </summary>
        private List<ucIES5ExamInfoBtn> IES5ExamInfoBtnList = null;

        /// <summary>
        /// iesBtnConfirm.isSelect doubles as the confirm gate: btnConfirm_Click does nothing unless
        /// it is true, and the listers set it from whether a class with students is selected.
        /// </summary>
        private ucIES5ClassButton iesBtnSchool = null;
        private ucIES5ClassButton iesBtnTeacher = null;
        private ucIES5ClassButton iesBtnConfirm = null;
        private ucIES5ClassButton iesBtnCancel = null;

        /// <summary>
        /// TeacherInfoResult feeds the personal exams, the private-scope classes, the school names
        /// and the blob location for EvaActType 1. TeacherSchoolInfoResult feeds the school exams,
        /// the school-scope classes, grades, subjects and the blob location for EvaActType 3 and 5.
        /// </summary>
        private IES5TeacherInfoResult TeacherInfoResult = null;
        private IES5TeacherSchoolInfoResult TeacherSchoolInfoResult = null;

        /// <summary>
        /// At confirm, personal becomes the mapping string "private" and school becomes "school".
        /// </summary>
        private enum grantType
        {
            school,
            personal
        }

        /// <summary>
        /// Flags for which class sources are available. ConnectHiTeach5 clears all three, then
        /// turns on teacher after the teacher info call and school after the school info call.
        /// </summary>
        private ClassType classType = new ClassType(0);

        /// <summary>
        /// Decides how exam and subject clicks rebuild the class list. getStudentsList can switch
        /// it to school, so btnConfirm_Click saves it first and puts it back at the end.
        /// </summary>
        private grantType grant_type = grantType.school;

        /// <summary>
        /// btnSubjectList is rebuilt in showExamSubjects. btnClassInfoList is also created there,
        /// and the class listers append to it.
        /// </summary>
        private List<ucIES5ClassButton> btnSubjectList = null;
        private List<ucIES5ClassInfoBtn> btnClassInfoList = null;
        //============================================================
        //準備回傳的實體
        public ClassItem newClass = null;
        /// <summary>
        /// Results read by the caller. After a fully successful confirm, i5EvaluationInfo.classItem
        /// is set to newClass. The close and exit handlers set both to null.
        /// </summary>
        public IES5EvaluationInfo i5EvaluationInfo = null;
        //============================================================
        #endregion

        #region private data

        private ucIES5LoginBtn loginBtn = null;

        private int periodPtr = 0;

        /// <summary>
        /// Only ever incremented, so subject button names keep counting across listings. An exam
        /// with two subjects gives btnSubject0 and btnSubject1, and the next listing starts at
        /// btnSubject2.
        /// </summary>
        private int subjectPtr = 0;
        /// <summary>
        /// Id of the selected subject. At confirm it picks the paper and, on the school path, the
        /// subject or course written into newClass.
        /// </summary>
        private string subjectIDCurr = null;

        /// <summary>
        /// The selected class, set by the first listed class or by btnClass_Click. A null
        /// classIDSel means nothing is selected, and btnConfirm_Click then refuses to run.
        /// </summary>
        private string stuListIdSel = null;
        private string classIDSel = null;
        private string classNameSel = null;
        private List<classDetail> classesCurr = null;

        /// <summary>
        /// Exam whose subjects, papers and classes are shown. It is set to the first listed exam
        /// and changed by btnEvaluetion_Click.
        /// </summary>
        private examInfo currExam = null;

        /// <summary>
        /// Extra info of the selected class button, passed to Mapping.IES5Students2ClassItem when
        /// newClass is built.
        /// </summary>
        private Ies5ExtraInfo ies5ExtraInfo = null;
        private WinIESDialog ies5Dialog = null;

        /// <summary>
        /// True while a confirm is in progress, so a second click during the awaited download or
        /// roster request is ignored.
        /// </summary>
        private bool isConfirmRun = false;

        /// <summary>
        /// Created anew for each confirm. userCancel calls cancel on it when the dialog's cancel is
        /// used.
        /// </summary>
        private AzureClient azureClient = null;
        /// <summary>
        /// Set by getEvaActType at confirm: 1 for a private-scope exam, 3 for personal grant with
        /// school courses, and 5 for school grant. getStudentsList and the blob-location choice
        /// read it.
        /// </summary>
        private int EvaActType = 1;
        //============================================================
        #endregion

        #region public method
        public WinIES5Evaluation(IES5 i5, EvaluationShowMode evaluationMode = EvaluationShowMode.open, CoreService2Info cs2APIInfo = null)
        {
            InitializeComponent();

            this.i5 = i5;
            this.evaluationMode = evaluationMode;

            // A null argument leaves the field null until ConnectHiTeach5 reads host_now. In debug
            // mode that read is skipped, so the value passed here is what the requests use.
            if (cs2APIInfo != null) this.cs2APIInfo = cs2APIInfo;
        }
        #endregion

        #region private method
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The login button is rebuilt on each load and receives its name and picture at the
            // end of ConnectHiTeach5.
            loginBtn = new ucIES5LoginBtn();
            loginBtn.Margin = new Thickness(20, 0, 0, 0);
            gridLoginInfo.Children.Clear();
            gridLoginInfo.Children.Add(loginBtn);

            mlARM.setQueryableMLString(tbMain, "UISTRINGITEM005007");
            loginBtn.setIES5LoginName("");
            this.Cursor = Cursors.Wait;
            // Queued at ApplicationIdle, so the connect work starts only after higher-priority
            // dispatcher work such as layout and rendering of the new window.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                ConnectHiTeach5();
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private async void ConnectHiTeach5()
        {
            // IES5LoginInfoChanged also re-runs this method, so it first clears the class
            // selection, the paper text and every panel.
            classIDSel = null;

            clearSbjInfo();
            stkPnlEvaluation.Children.Clear();
            stkPnlSubject.Children.Clear();
            gridMain.Children.Clear();
            stkPnlClass.Children.Clear();
            stkPnlConfirm.Children.Clear();

            // The labels of the confirm and cancel buttons depend on evaluationMode, but both
            // modes wire the same two handlers.
            if (this.evaluationMode == EvaluationShowMode.execute)
            {
                iesBtnConfirm = new ucIES5ClassButton("btnConfirm", "UISTRINGITEM005018", btnConfirm_Click, ucIES5ClassButton.Ies5ButonType.Confirm);
                iesBtnCancel = new ucIES5ClassButton("btnCancel", "UISTRINGITEM005019", btnClose_Click, ucIES5ClassButton.Ies5ButonType.Confirm);
            }
            else
            {
                iesBtnConfirm = new ucIES5ClassButton("btnConfirm", "UISTRINGITEM001313", btnConfirm_Click, ucIES5ClassButton.Ies5ButonType.Confirm);
                iesBtnCancel = new ucIES5ClassButton("btnCancel", "UISTRINGITEM001312", btnClose_Click, ucIES5ClassButton.Ies5ButonType.Confirm);
            }

            // All three class sources start off. Each is turned on below only after the matching
            // info call.
            classType.setLocalClass(false);
            classType.setTeacherClass(false);
            classType.setSchoolClass(false);

            //最多等100ms, 讓連回來運算占一下時間
            if (HiTeachLink.ConnectStatus.isConnect() == false)
                System.Threading.Thread.Sleep(100);

            //如果回來狀態太小, 等連回來運算ok
            if (HiTeachLink.ConnectStatus.getCurrConnectSts() < 15)
                System.Threading.Thread.Sleep(300);

            // With no successful connection, both class flags stay false, and login_name and
            // login_picture keep whatever values they held before. Without an IES5 login, the
            // flags also stay false and both values are set to empty strings.
            if (HiTeachLink.ConnectStatus.isConnectSuccess())
            {
                if (HiTeachLink.ConnectStatus.isIes5LoginSuccess())
                {
                    // Debug mode reads the same fields from ies5DebugInfos and leaves cs2APIInfo
                    // as the constructor set it.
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
                        // host_now is parsed as JSON into the endpoint details, replacing any
                        // value the constructor set.
                        cs2APIInfo = JsonConvert.DeserializeObject<CoreService2Info>(HiTeachLink.ies5Infos.host_now);
                    };

                    // getTeacherInfo stores its result whatever the status, so the checks below
                    // read whatever came back.
                    await getTeacherInfo();

                    // Personal is the default. It becomes school only when the teacher info lists
                    // at least one school and school_code is non-empty, and only after the school
                    // info has been fetched.
                    grant_type = grantType.personal;

                    if (TeacherInfoResult != null) classType.setTeacherClass(true);

                    if (TeacherInfoResult.schools != null)
                    {
                        if (TeacherInfoResult.schools.Count > 0)
                        {
                            if (string.IsNullOrEmpty(school_code))
                            {

                            }
                            else
                            {
                                classType.setSchoolClass(true);
                                await getSchoolInfo();
                                grant_type = grantType.school;
                            }

                        }
                    }
                }
                else
                {
                    login_name = "";
                    login_picture = "";
                }

            };


            loginBtn.setIES5LoginInfo(login_name, login_picture);

            gridMain.Children.Clear();

            // When school classes are unavailable, the button is built with no click handler. The
            // teacher button below follows the same rule.
            if (classType.isSchoolClass()) iesBtnSchool = new ucIES5ClassButton("b1", "UISTRINGITEM005008", btnSchool_Click, ucIES5ClassButton.Ies5ButonType.Class);
            else iesBtnSchool = new ucIES5ClassButton("b1", "UISTRINGITEM005008", null, ucIES5ClassButton.Ies5ButonType.Class);
            iesBtnSchool.isSelect = false;

            if (classType.isTeacherClass()) iesBtnTeacher = new ucIES5ClassButton("b2", "UISTRINGITEM005009", btnTeacher_Click, ucIES5ClassButton.Ies5ButonType.Class);
            else iesBtnTeacher = new ucIES5ClassButton("b2", "UISTRINGITEM005009", null, ucIES5ClassButton.Ies5ButonType.Class);
            iesBtnTeacher.isSelect = false;

            // The school path is tried first. showSchoolEvaluations sets currExam to the first
            // exam in periodCurr, or leaves it null when there is none.
            if (classType.isSchoolClass())
            {
                iesBtnSchool.isSelect = true;
                showSchoolEvaluations();

                await showSubjectClass(examType.school);
            }

            // currExam is null here when the school path was skipped or found no exam for
            // periodCurr. In that case the teacher's own exams are listed instead, and only the
            // teacher button is added to gridMain.
            if (currExam == null)
            {
                //只有教師才會有院長提供的考試, 而學校教師本身也有考試, 所以只有教師才需要顯示校長考試按鈕
                if (classType.isTeacherClass())
                {
                    // Set to personal so that later exam and subject clicks rebuild the classes
                    // from the teacher info.
                    grant_type = grantType.personal;
                    iesBtnTeacher.Margin = new Thickness(10, 0, 0, 0);
                    gridMain.Children.Add(iesBtnTeacher);

                    iesBtnTeacher.isSelect = true;
                    showTeacherEvaluations();

                    await showExamClass(examType.teacher);
                }
            }
            else
            {
                // When a school exam was found, both source buttons are shown and the school
                // listing stays active.
                iesBtnTeacher.Margin = new Thickness(220, 0, 0, 0);
                gridMain.Children.Add(iesBtnTeacher);
                gridMain.Children.Add(iesBtnSchool);
            }

            stkPnlConfirm.Children.Clear();

            iesBtnConfirm.Name = "btnConfirm";
            // Enabled when a class is selected. The queued listing work sets this flag again once
            // it has run.
            if (classIDSel == null) iesBtnConfirm.isSelect = false;
            else iesBtnConfirm.isSelect = true;

            iesBtnConfirm.Margin = new Thickness(12, 0, 0, 0);
            stkPnlConfirm.Children.Add(iesBtnConfirm);

            iesBtnCancel.Name = "btnCancel";
            iesBtnCancel.Margin = new Thickness(12, 0, 0, 0);
            stkPnlConfirm.Children.Add(iesBtnCancel);

            //若目前有教師考試項目，顯示分隔線
            if (currExam != null)
            {
                //教師分隔線
                this.SeparatorMain.Visibility = Visibility.Visible;
                this.SeparatorEvaluation.Visibility = Visibility.Visible;
            }

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Example: a school-scope exam picked under personal grant, with school info that has
        /// courses, gives 3. The same exam under school grant gives 5. Any private-scope exam gives
        /// 1 whatever the grant. currExam must be set.
        /// </summary>
        private int getEvaActType()
        {
            //有考試codeID可能是學校考試(school) or 教師考試(school.teacher)
            if (currExam.scope == "private")
            {
                return 1;
            }
            else
            {
                bool course_exist = false;
                // The courses list only needs to be non-null; an empty list still gives 3.
                if (grant_type == grantType.personal)
                {
                    if (TeacherSchoolInfoResult != null)
                        if (TeacherSchoolInfoResult.courses != null)
                        {
                            course_exist = true;
                        }

                    //personal主採無courseID
                    if (course_exist) return 3;
                    else return 1;
                }
                else
                {
                    //school主採校長考試
                    return 5;
                }
            }

        }

        /// <summary>
        /// Returns the roster for class_code and stuListId. It returns null when the request
        /// throws, returns a status other than OK, or returns error text. EvaActType 1 sends
        /// "private" with no school code, and EvaActType 3 and 5 send "school" with school_code.
        /// </summary>
        private async Task<IES5StudentInfoResult> getStudentsList(string class_code, string stuListId)
        {
            IES5StudentInfoResult StudentInfoResult = null;
            string school_codeCurr = school_code;
            //==========================================================
            //取得學生資訊
            //EvaActType = 1~5 ,但是班級隸屬 teacher or school, 而非 teacher.school 
            //5, 3為校長考試,考試由校長設定，school.teacher教師考試由學校老師設定
            if (EvaActType == 1) school_codeCurr = null;
            else if (EvaActType == 3)
            {
                {
                    // Side effect: EvaActType 3 and 5 set grant_type to school. btnConfirm_Click
                    // reads it right after this call to choose the mapping string, and only then
                    // restores its saved value.
                    grant_type = grantType.school;
                    school_codeCurr = school_code;
                }
            }
            else if (EvaActType == 5)
            {
                {
                    grant_type = grantType.school;
                    school_codeCurr = school_code;
                }
            }

            tokenSource = new CancellationTokenSource();

            this.Cursor = Cursors.Wait;

            bool isGetSuccess = false;

            try
            {
                // Exactly one of the two requests runs for the values getEvaActType produces: the
                // "school" scope for 3 and 5, the "private" scope for 1.
                if (EvaActType == 3 || EvaActType == 5)
                    StudentInfoResult = await Task.Run(() => CoreService2.IES5StudentsList("school", school_codeCurr, stuListId, class_code, id_token, access_token, cs2APIInfo, tokenSource.Token));

                if (EvaActType == 1)
                    StudentInfoResult = await Task.Run(() => CoreService2.IES5StudentsList("private", school_codeCurr, stuListId, class_code, id_token, access_token, cs2APIInfo, tokenSource.Token));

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
            catch (Exception ex)
            {
                //資料庫已刪東西, 但 IES 沒有刪的異常訊息
                string msg = ex.Message;
            }

            // Every path reaches this line, including the caught exception, so the wait cursor set
            // above is always cleared before returning.
            this.Cursor = Cursors.Arrow;

            if (isGetSuccess) return StudentInfoResult;
            else return null;
        }

        /// <summary>
        /// Fetches the teacher info off the UI thread and stores it in TeacherInfoResult whatever
        /// the status. ConnectHiTeach5 awaits it before reading schools from it.
        /// </summary>
        private async Task getTeacherInfo()
        {
            tokenSource = new CancellationTokenSource();

            TeacherInfoResult = await Task.Run(() => CoreService2.IES5TeacherInfo(id_token, access_token, cs2APIInfo, tokenSource.Token));

            if (TeacherInfoResult.StatusCode == HttpStatusCode.OK)
            {
                if (string.IsNullOrEmpty(TeacherInfoResult.error))
                {
                    if (CoreService2.LastResponse != null)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the info for the school in school_code. It is called only from ConnectHiTeach5,
        /// after checking that school_code is non-empty and that the teacher has at least one
        /// school.
        /// </summary>
        private async Task getSchoolInfo()
        {
            tokenSource = new CancellationTokenSource();

            TeacherSchoolInfoResult = await Task.Run(() => CoreService2.IES5SchoolInfo(school_code, id_token, access_token, cs2APIInfo, tokenSource.Token));

            if (TeacherSchoolInfoResult.StatusCode == HttpStatusCode.OK)
            {
                if (string.IsNullOrEmpty(TeacherSchoolInfoResult.error))
                {
                    if (CoreService2.LastResponse != null)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Lists every exam in the teacher info, with no period filter, and selects the first.
        /// Button names start at btnExam1 because ptr starts at 1.
        /// </summary>
        private void showTeacherEvaluations()
        {
            classIDSel = null;
            clearSbjInfo();
            stkPnlEvaluation.Children.Clear();
            stkPnlSubject.Children.Clear();
            stkPnlClass.Children.Clear();

            int ptr = 1;
            currExam = null;
            IES5ExamInfoBtnList = new List<ucIES5ExamInfoBtn>();
            foreach (examInfo examInfo in TeacherInfoResult.exams)
            {
                {
                    ucIES5ExamInfoBtn btnPeriod = new ucIES5ExamInfoBtn("btnExam" + ptr.ToString(), examInfo, btnEvaluetion_Click);

                    if (ptr == 1)
                    {
                        currExam = examInfo;
                        btnPeriod.isSelect = true;
                    }

                    stkPnlEvaluation.Children.Add(btnPeriod);
                    IES5ExamInfoBtnList.Add(btnPeriod);

                    ptr++;
                }
            }
        }

        /// <summary>
        /// Lists only the school exams of periodCurr. ptr counts just the matches, so the first
        /// matching exam is the one selected. Example: exam periods [P2, P1, P1] with periodCurr P1
        /// give btnExam1 for the second exam, selected, and btnExam2 for the third.
        /// </summary>
        private void showSchoolEvaluations()
        {
            classIDSel = null;
            clearSbjInfo();
            stkPnlEvaluation.Children.Clear();
            stkPnlSubject.Children.Clear();
            stkPnlClass.Children.Clear();

            currExam = null;
            IES5ExamInfoBtnList = new List<ucIES5ExamInfoBtn>();
            int ptr = 1;
            foreach (examInfo examInfo in TeacherSchoolInfoResult.exams)
            {
                if (examInfo.period.id == periodCurr)
                {
                    ucIES5ExamInfoBtn btnPeriod = new ucIES5ExamInfoBtn("btnExam" + ptr.ToString(), examInfo, btnEvaluetion_Click);

                    if (ptr == 1)
                    {
                        currExam = examInfo;
                        btnPeriod.isSelect = true;
                    }

                    stkPnlEvaluation.Children.Add(btnPeriod);
                    IES5ExamInfoBtnList.Add(btnPeriod);

                    ptr++;
                }
            }
        }

        /// <summary>
        /// Makes the clicked exam current and rebuilds its subjects and classes. The class source
        /// follows grant_type, not which exam list produced the button.
        /// </summary>
        private async void btnEvaluetion_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            string btnName = ((IES5BtnEventArgs)e).Text;
            foreach (ucIES5ExamInfoBtn btn in IES5ExamInfoBtnList)
            {
                if (btn.Name == btnName)
                {
                    btn.setSelect(true);
                    currExam = btn.examInfo;
                }
                else btn.setSelect(false);
            }

            if (grant_type == grantType.personal) await showExamClass(examType.teacher);
            if (grant_type == grantType.school) await showExamClass(examType.school);
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Task.Run here only queues the listing on the dispatcher at ApplicationIdle, so the
        /// awaited task finishes once the work is queued. The listing and the confirm-button update
        /// run later on the UI thread.
        /// </summary>
        private async Task showSubjectClass(examType exmTyp)
        {
            await Task.Run(() =>
            {
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    showExamSubjects(exmTyp);
                    if (classIDSel == null) iesBtnConfirm.isSelect = false;
                    else iesBtnConfirm.isSelect = true;
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            });
        }

        /// <summary>
        /// Builds one button per subject of currExam, selects the first and shows its paper name,
        /// then lists classes with the lister chosen by exmTyp.
        /// </summary>
        private void showExamSubjects(examType exmTyp)
        {
            gridSubject.Visibility = Visibility.Visible;
            gridSubject.Margin = new Thickness(20, 60.0, 20, 0);
            // The class grid's top margin is 128 (60 + 60 + 8), which is 68 below the subject
            // grid's top margin of 60.
            gridClass.Margin = new Thickness(20, 60.0 + 60.0 + 8.0, 20, 62.0);

            bool isFirst = false;

            stkPnlSubject.Children.Clear();
            btnSubjectList = new List<ucIES5ClassButton>();
            btnClassInfoList = new List<ucIES5ClassInfoBtn>();

            if (currExam != null)
            {
                // A null subjects list also skips the class listing, so stkPnlClass keeps whatever
                // it held before.
                if (currExam.subjects != null)
                {
                    foreach (examSubjectInfo subjectInfo in currExam.subjects)
                    {
                        bool isSelect = false;
                        // The name built from subjectPtr is what btnSubject_Click compares with
                        // the event's Text.
                        ucIES5ClassButton btnSubject = new ucIES5ClassButton("btnSubject" + subjectPtr.ToString(), subjectInfo.name, btnSubject_Click, ucIES5ClassButton.Ies5ButonType.Subject, isSelect);
                        btnSubject.Name = "btnSubject" + subjectPtr.ToString();

                        // Each button keeps its paper, so a later subject click can show the paper
                        // name without another lookup.
                        examPaperInfo currExamPaperInfo = getExmSbjtPaper(subjectInfo.id);

                        if (!isFirst)
                        {
                            btnSubject.isSelect = true;
                            isFirst = true;
                            // The first subject becomes current, which decides the paper used at
                            // confirm unless another subject is clicked.
                            subjectIDCurr = subjectInfo.id;
                            showSbjInfo(currExamPaperInfo);
                        }
                        else btnSubject.isSelect = false;

                        btnSubject.Margin = new Thickness(6, 0, 0, 0);
                        btnSubject.subjectID = subjectInfo.id;
                        btnSubject.ePI = currExamPaperInfo;
                        stkPnlSubject.Children.Add(btnSubject);
                        btnSubjectList.Add(btnSubject);

                        subjectPtr++;
                    }

                    if (exmTyp == examType.teacher) showTeacherExamClasses(currExam);
                    if (exmTyp == examType.school) showSchoolExamClasses(currExam);
                }
            }
        }

        /// <summary>
        /// Papers line up with subjects by position, so the n-th subject gets papers[n]. Subjects
        /// [A, B, C] with two papers give papers[0] for A, papers[1] for B and null for C. If an id
        /// appears twice, the last match wins, because the loop does not stop at a match.
        /// </summary>
        private examPaperInfo getExmSbjtPaper(string sbjID)
        {
            //IES5 的papers可能為null
            examPaperInfo ePI = null;

            int paperPtr = 0;
            foreach (examSubjectInfo subjectInfo in currExam.subjects)
            {
                if (sbjID == subjectInfo.id)
                {
                    if (currExam.papers == null || paperPtr > currExam.papers.Count - 1) ePI = null;
                    else ePI = currExam.papers[paperPtr];
                }

                paperPtr++;
            }

            return ePI;
        }

        /// <summary>
        /// With a null paper, the ?. operator leaves just the label text followed by " : ".
        /// </summary>
        private void showSbjInfo(examPaperInfo ePI)
        {
            gEvaluetion.Background = Brushes.LightGray;
            tbEvaName.Text = mlARM.GetUIString("UISTRINGITEM005017") + " : " + ePI?.name;
        }

        private void clearSbjInfo()
        {
            // Restores the window's BackGroundMain resource and clears the paper name whenever the
            // selection is reset.
            gEvaluetion.Background = (Brush)this.Resources["BackGroundMain"];
            tbEvaName.Text = "";
        }

        /// <summary>
        /// Lists the school exams for periodCurr and queues their classes. grant_type is switched
        /// to school after that, which affects later exam and subject clicks.
        /// </summary>
        private async void btnSchool_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            iesBtnSchool.isSelect = true;
            iesBtnTeacher.isSelect = false;

            classIDSel = null;

            showSchoolEvaluations();

            await showSubjectClass(examType.school);

            grant_type = grantType.school;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Lists all of the teacher's exams and queues their classes. grant_type is switched to
        /// personal afterward for later clicks.
        /// </summary>
        private async void btnTeacher_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            iesBtnSchool.isSelect = false;
            iesBtnTeacher.isSelect = true;

            classIDSel = null;

            showTeacherEvaluations();

            await showExamClass(examType.teacher);

            grant_type = grantType.personal;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Works like showSubjectClass, but clears classIDSel inside the queued work, so confirm
        /// stays off unless the listing selects a class.
        /// </summary>
        private async Task showExamClass(examType exmTyp)
        {
            await Task.Run(() =>
            {
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    classIDSel = null;
                    showExamSubjects(exmTyp);
                    if (classIDSel == null) iesBtnConfirm.isSelect = false;
                    else iesBtnConfirm.isSelect = true;
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            });
        }

        /// <summary>
        /// Both class listers read only currExam, so a subject click rebuilds the same classes and
        /// resets the class selection to the first one. Only subjectIDCurr and the shown paper name
        /// depend on the clicked subject.
        /// </summary>
        private void btnSubject_Click(object sender, RoutedEventArgs e)
        {
            string btnName = ((IES5BtnEventArgs)e).Text;
            foreach (ucIES5ClassButton btn in btnSubjectList)
            {
                if (btn.Name == btnName)
                {
                    btn.isSelect = true;
                    subjectIDCurr = btn.subjectID;
                    showSbjInfo(btn.ePI);
                }
                else btn.isSelect = false;
            }

            if (grant_type == grantType.school) showSchoolExamClasses(currExam);
            if (grant_type == grantType.personal) showTeacherExamClasses(currExam);
        }

        /// <summary>
        /// Lists the classes of a teacher-side exam. School-scope exams are matched against the
        /// school info's courses, and private-scope exams against the teacher info's courses.
        /// </summary>
        private void showTeacherExamClasses(examInfo curExam)
        {
            bool isFirst = false;

            int ptr = 0;

            // Confirm starts off. The school-scope branch turns it on when the first class has
            // students; the private branch leaves it off, and showExamClass then sets it from
            // classIDSel.
            iesBtnConfirm.isSelect = false;

            stkPnlClass.Children.Clear();

            // When classes is null nothing is listed, even if stuLists has entries.
            if (curExam.classes != null)
            {
                //也包括教師的classStuList
                List<(string classStuListID, int type)> classStuList = new List<(string classStuListID, int type)>();

                //取得class ID 及 studlist ID
                if (curExam.classes != null)
                {
                    foreach (string s in curExam.classes)
                    {
                        // Type 1 marks a class id and type 2 a student list id. Both are positive,
                        // so below they only signal that a match was found.
                        classStuList.Add((s, 1));
                    }
                }

                if (curExam.stuLists != null)
                {
                    foreach (string s in curExam.stuLists)
                    {
                        classStuList.Add((s, 2));
                    }
                }

                // School-scope exams read TeacherSchoolInfoResult.courses, so the school info must
                // have been loaded.
                if (curExam.scope == "school")
                {
                    //教師的exam同樣返回 school 環境的檢查班級, classStuList列表
                    foreach ((string classStuListID, int type) in classStuList)
                    {
                        bool breakWhile = false;

                        // For each wanted id, the search stops at the first class whose id or
                        // stuListId matches. Each id therefore gives at most one button, taken
                        // from the first course that contains it.
                        foreach (courseDetailInfo cdi in TeacherSchoolInfoResult.courses)
                        {
                            foreach (classDetail classes in cdi.classes)
                            {
                                int typeBk = 0;
                                if (classes.id == classStuListID) typeBk = type;
                                if (classes.stuListId == classStuListID) typeBk = type;

                                if (typeBk > 0)
                                {
                                    ucIES5ClassInfoBtn btnClassInfo = new ucIES5ClassInfoBtn("btnClass" + ptr.ToString(), classes.name, "", classes.stuCnt, classes.grpCnt, btnClass_Click, false);
                                    // The student list id is set only when the class has one.
                                    // getStuListId on the button later supplies stuListIdSel.
                                    if (!string.IsNullOrEmpty(classes.stuListId)) btnClassInfo.setStuListId(classes.stuListId, true);

                                    btnClassInfo.Margin = new Thickness(0, 0, 0, 10);
                                    btnClassInfo.classID = classes.id;
                                    btnClassInfo.scope = "school";
                                    btnClassInfo.ies5ExtraInfo.scope = "school";
                                    btnClassInfo.ies5ExtraInfo.idSubject = cdi.subject.id;
                                    btnClassInfo.ies5ExtraInfo.gradeid = classes.gradeid;
                                    btnClassInfo.ies5ExtraInfo.courseName = cdi.name;

                                    // The first matched class becomes the selection used by a
                                    // confirm without any class click.
                                    if (!isFirst)
                                    {
                                        isFirst = true;
                                        btnClassInfo.isSelect = true;
                                        classIDSel = classes.id;
                                        stuListIdSel = btnClassInfo.getStuListId();
                                        classNameSel = classes.name;//apply
                                        ies5ExtraInfo = btnClassInfo.ies5ExtraInfo;

                                        // Confirm is enabled only when the selected class has at
                                        // least one student.
                                        if (classes.stuCnt > 0) iesBtnConfirm.isSelect = true;
                                        else iesBtnConfirm.isSelect = false;
                                    }
                                    else btnClassInfo.isSelect = false;

                                    stkPnlClass.Children.Add(btnClassInfo);
                                    btnClassInfoList.Add(btnClassInfo);
                                    ptr++;

                                    breakWhile = true;
                                    break;
                                }
                            }

                            if (breakWhile)
                            {
                                break;
                            }
                        }
                    }
                }
                else // scope為private
                {
                    string theOneSubID = string.Empty;
                    if (curExam.subjects != null)
                        if (curExam.subjects.Count > 0)
                        {
                            // Only the exam's first subject id is used. A course is kept when its
                            // id equals that subject id; when the exam has no subjects, every
                            // course is kept.
                            theOneSubID = curExam.subjects[0].id;
                        }

                    //老師考試任一老師必須顯示所有班級
                    foreach ((string classStuListID, int type) in classStuList)
                    {
                        bool breakWhile = false;

                        if (TeacherInfoResult.courses != null)
                        {
                            foreach (courseInfo ci in TeacherInfoResult.courses)
                            {
                                foreach (classInfo classes in ci.classes)
                                {
                                    //teacher對應courses不顯示
                                    bool showFlag = false;
                                    if (string.IsNullOrEmpty(theOneSubID))
                                    {
                                        showFlag = true;
                                    }
                                    else
                                    {
                                        if (ci.id == theOneSubID) showFlag = true;
                                    }


                                    if (showFlag)
                                    {
                                        int typeBk = 0;
                                        if (classes.id == classStuListID) typeBk = type;
                                        if (classes.stuListId == classStuListID) typeBk = type;

                                        if (typeBk > 0)
                                        {
                                            ucIES5ClassInfoBtn btnClassInfo = new ucIES5ClassInfoBtn("btnClass" + ptr.ToString(), classes.name, "", classes.stuCnt, classes.grpCnt, btnClass_Click, false);
                                            //判斷有無
                                            btnClassInfo.setStuListId(classes.stuListId, false);

                                            btnClassInfo.Margin = new Thickness(0, 0, 0, 10);
                                            // In this branch the button's classID, and so
                                            // classIDSel, is the class's stuListId rather than its
                                            // id.
                                            btnClassInfo.classID = classes.stuListId;
                                            btnClassInfo.ies5ExtraInfo.idCourse = ci.id;//teacher here
                                            btnClassInfo.ies5ExtraInfo.gradeid = classes.gradeid;
                                            btnClassInfo.ies5ExtraInfo.courseName = ci.name;
                                            btnClassInfo.className = classes.name;
                                            btnClassInfo.stuCnt = classes.stuCnt;
                                            btnClassInfo.grpCnt = classes.grpCnt;
                                            btnClassInfo.scope = "private";

                                            // The first match becomes the selection. Unlike the
                                            // school branch, this branch does not touch
                                            // iesBtnConfirm.
                                            if (!isFirst)
                                            {
                                                isFirst = true;
                                                btnClassInfo.isSelect = true;
                                                classIDSel = classes.stuListId;
                                                stuListIdSel = btnClassInfo.getStuListId();
                                                classNameSel = classes.name;//apply
                                                ies5ExtraInfo = btnClassInfo.ies5ExtraInfo;
                                            }
                                            else btnClassInfo.isSelect = false;

                                            stkPnlClass.Children.Add(btnClassInfo);
                                            btnClassInfoList.Add(btnClassInfo);
                                            ptr++;
                                        }
                                    }
                                }
                            }

                            // breakWhile is not set in this branch, so every match in every kept
                            // course gets a button. An id that matches classes in two courses
                            // lists both.
                            if (breakWhile)
                            {
                                break;
                            }
                        }
                    }
                }

            }
        }

        //學校對應類型一定是school
        private void showSchoolExamClasses(examInfo curExam)
        {
            // Lists school-scope classes with the same first-match search as the school branch of
            // showTeacherExamClasses. In addition, a class whose id appears in finishClasses gets
            // "finish" as the button's extra text.
            bool isFirst = false;

            int ptr = 0;

            iesBtnConfirm.isSelect = false;

            stkPnlClass.Children.Clear();

            if (curExam.classes != null)
            {
                //也包括教師的classStuList
                List<(string classStuListID, int type)> classStuList = new List<(string classStuListID, int type)>();

                //取得class ID 及 studlist ID
                if (curExam.classes != null)
                {
                    foreach (string s in curExam.classes)
                    {
                        classStuList.Add((s, 1));
                    }
                }

                if (curExam.stuLists != null)
                {
                    foreach (string s in curExam.stuLists)
                    {
                        classStuList.Add((s, 2));
                    }
                }

                //教師的exam同樣返回 school 環境的檢查班級, classStuList列表
                foreach ((string classStuListID, int type) in classStuList)
                {
                    bool breakWhile = false;

                    // TeacherSchoolInfoResult.courses must be non-null here, since this lister
                    // reads only the school info.
                    foreach (courseDetailInfo cdi in TeacherSchoolInfoResult.courses)
                    {
                        foreach (classDetail classes in cdi.classes)
                        {
                            int typeBk = 0;
                            if (classes.id == classStuListID) typeBk = type;
                            if (classes.stuListId == classStuListID) typeBk = type;

                            if (typeBk > 0)
                            {
                                bool isFinish = false;
                                string extraInfo = "";
                                // Finished classes are matched by class id only, not by student
                                // list id.
                                if (curExam.finishClasses != null)
                                {
                                    foreach (string classIDFinish in curExam.finishClasses)
                                        if (classIDFinish == classes.id)
                                        {
                                            isFinish = true;
                                            extraInfo = "finish";
                                            break;
                                        }
                                }

                                ucIES5ClassInfoBtn btnClassInfo = new ucIES5ClassInfoBtn("btnClass" + ptr.ToString(), classes.name, extraInfo, classes.stuCnt, classes.grpCnt, btnClass_Click, false);
                                if (!string.IsNullOrEmpty(classes.stuListId)) btnClassInfo.setStuListId(classes.stuListId, true);

                                btnClassInfo.Margin = new Thickness(0, 0, 0, 10);
                                btnClassInfo.classID = classes.id;
                                btnClassInfo.scope = "school";
                                btnClassInfo.ies5ExtraInfo.scope = "school";
                                btnClassInfo.ies5ExtraInfo.idSubject = cdi.subject.id;
                                btnClassInfo.ies5ExtraInfo.gradeid = classes.gradeid;
                                btnClassInfo.ies5ExtraInfo.courseName = cdi.name;

                                if (!isFirst)
                                {
                                    isFirst = true;
                                    btnClassInfo.isSelect = true;
                                    classIDSel = classes.id;
                                    stuListIdSel = btnClassInfo.getStuListId();
                                    classNameSel = classes.name;//apply
                                    ies5ExtraInfo = btnClassInfo.ies5ExtraInfo;

                                    // As in the other lister, confirm is enabled only when the
                                    // first class has students.
                                    if (classes.stuCnt > 0) iesBtnConfirm.isSelect = true;
                                    else iesBtnConfirm.isSelect = false;
                                }
                                else btnClassInfo.isSelect = false;

                                stkPnlClass.Children.Add(btnClassInfo);
                                btnClassInfoList.Add(btnClassInfo);
                                ptr++;

                                breakWhile = true;
                                break;
                            }
                        }

                        if (breakWhile)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// classIDSel is cleared first, so it stays null if no button name matches. The selected
        /// button's student count decides whether confirm is enabled.
        /// </summary>
        private void btnClass_Click(object sender, RoutedEventArgs e)
        {
            classIDSel = null;
            string btnName = ((IES5BtnEventArgs)e).Text;
            foreach (ucIES5ClassInfoBtn btn in btnClassInfoList)
            {
                if (btn.Name == btnName)
                {
                    btn.setSelect(true);
                    stuListIdSel = btn.getStuListId();
                    classIDSel = btn.classID;
                    classNameSel = btn.className;
                    ies5ExtraInfo = btn.ies5ExtraInfo;

                    if (btn.stuCnt > 0) iesBtnConfirm.isSelect = true;
                    else iesBtnConfirm.isSelect = false;
                }
                else btn.setSelect(false);
            }
        }

        private void doDownload(string blob_uri, string blob_sas, string blob, string localFolder)
        {
        }

        /// <summary>
        /// Confirm runs in order: paper lookup, path check, exam fields, download, roster request,
        /// mapping to newClass, then a download-status check that closes the window or shows a
        /// message.
        /// </summary>
        private async void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (iesBtnConfirm.isSelect)
            {
                // A disabled button never gets here; this catches an enabled button with no class
                // selected.
                if (classIDSel == null)
                {
                    MessageBox.Show("未選擇正確班級!");
                    return;
                }

                if (!isConfirmRun)
                {
                    // EvaActType is fixed from the current exam and grant_type before
                    // getStudentsList can change grant_type.
                    EvaActType = getEvaActType();
                    // getStudentsList may switch grant_type; it is put back when the window stays
                    // open.
                    grantType grantTypeSel = grant_type;

                    isConfirmRun = true;
                    iesBtnConfirm.Cursor = Cursors.Wait;
                    this.Cursor = Cursors.Wait;

                    // A new result object is created and newClass is cleared, so a failed run does
                    // not keep the previous class.
                    this.i5EvaluationInfo = new IES5EvaluationInfo();
                    newClass = null;

                    // 1. 依目前選擇的科目取得對應考卷, PaperUrl 指向本地下載資料夾
                    int paperPtr = 0;
                    // Same position rule as getExmSbjtPaper, applied to subjectIDCurr.
                    examPaperInfo ePI = null;
                    foreach (examSubjectInfo esi in currExam.subjects)
                    {
                        if (subjectIDCurr == esi.id)
                        {
                            // No papers, or an index past their end, yields null instead of throwing.
                            if (currExam.papers == null || paperPtr > currExam.papers.Count - 1) ePI = null;
                            else ePI = currExam.papers[paperPtr];
                        }

                        paperPtr++;
                    }

                    // These stay empty strings when no paper is found and are passed to the
                    // download unchanged.
                    string blob_uri = string.Empty;
                    string blob_sas = string.Empty;
                    string blob = string.Empty;
                    string localFolder = string.Empty;

                    if (ePI != null)
                    {
                        i5EvaluationInfo.PaperName = ePI.name;
                        i5EvaluationInfo.PaperCode = ePI.code;
                        i5EvaluationInfo.PaperId = ePI.id;

                        // Example: a paper named Quiz resolves to
                        // <temp>/hiteach_temp/ies_download/Quiz. Path.Combine with a rooted paper
                        // name would drop blobFdr and return that rooted path instead.
                        string blobFdr = System.IO.Path.Combine
                                (System.IO.Path.GetTempPath(), "hiteach_temp", "ies_download");
                        localFolder = System.IO.Path.Combine(blobFdr, ePI.name);

                        // A name with ".." segments, or a rooted name, that resolves outside
                        // blobFdr fails this check. The run then stops with the error message and
                        // the confirm flags reset.
                        if (!isInsideFolder(blobFdr, localFolder))
                        {
                            MessageBox.Show(mlARM.GetUIString("UISTRINGITEM005023"));
                            isConfirmRun = false;
                            iesBtnConfirm.Cursor = Cursors.Arrow;
                            this.Cursor = Cursors.Arrow;
                            return;
                        }

                        i5EvaluationInfo.PaperUrl = localFolder;
                        i5EvaluationInfo.PaperScope = ePI.scope;

                        i5EvaluationInfo.examCode = currExam.code;
                        i5EvaluationInfo.examId = currExam.id;
                        i5EvaluationInfo.examName = currExam.name;
                        i5EvaluationInfo.examCreateTime = currExam.createTime;
                        i5EvaluationInfo.examStartTime = currExam.startTime;
                        i5EvaluationInfo.examEndTime = currExam.endTime;
                        //既有資料以外，請在ies5足跡中儲存「考試開始小時」、「考試結束小時」兩個欄位(給考後分析用)
                        //for teacher use, dbDate is UTC
                        i5EvaluationInfo.examDtCreate = currExam.dtCreate;
                        i5EvaluationInfo.examDtStart = currExam.dtStart;
                        i5EvaluationInfo.examDtEnd = currExam.dtEnd;
                        i5EvaluationInfo.examYear = currExam.year;
                        i5EvaluationInfo.examSource = currExam.source;
                        i5EvaluationInfo.examType = currExam.type;
                        i5EvaluationInfo.examScope = currExam.scope;
                        i5EvaluationInfo.examOwner = currExam.owner;
                        i5EvaluationInfo.examCreateTime = currExam.createTime;

                        // The blob container comes from the teacher info for EvaActType 1 and from
                        // the school info for 3 and 5.
                        if (EvaActType == 1)
                        {
                            blob_uri = TeacherInfoResult.blob_uri;
                            blob_sas = TeacherInfoResult.blob_sas;
                        }

                        if (EvaActType == 3 || EvaActType == 5)
                        {
                            blob_uri = TeacherSchoolInfoResult.blob_uri;
                            blob_sas = TeacherSchoolInfoResult.blob_sas;
                        }

                        blob = ePI.blob;
                    }

                    // ies5Dialog is read each time progress is reported, so reports reach the
                    // dialog created just below. Dispatcher.Invoke runs the update on the UI
                    // thread.
                    var progress = new Progress<int>(uploadProgress =>
                    {
                        Dispatcher.Invoke(() =>
                        {
                            ies5Dialog.UpdateProgress(uploadProgress);
                        });
                    });

                    // With no paper found above, the download below gets nothing and the error
                    // message is shown.
                    this.ies5Dialog = new WinIESDialog(userCancel, ePI?.name);
                    this.ies5Dialog.Owner = this;
                    this.ies5Dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.ies5Dialog.ShowDownload(mlARM.GetUIString("UISTRINGITEM005021"));

                    // userCancel, handed to the dialog above, calls cancel on this client.
                    azureClient = new AzureClient();

                    //這裡面用了 async, await 意味著 , 裡面要等待的 task 做好後才繼續
                    List<string> downloadedFiles = await azureClient.DownloadBlbFdrSemAsync(blob_uri, blob_sas, blob, localFolder, progress);

                    // After a user cancel, the method returns with the flags reset. No roster is
                    // requested and the window stays open.
                    if (azureClient.IsCancelRequested())
                    {
                        isConfirmRun = false;
                        iesBtnConfirm.Cursor = Cursors.Arrow;
                        this.Cursor = Cursors.Arrow;
                        return;
                    }

                    // The download dialog is closed before the roster request; a new dialog is
                    // built later if a message is needed.
                    this.ies5Dialog.Close();

                    // For EvaActType 3 and 5 this call also sets grant_type to school.
                    IES5StudentInfoResult StudentInfoResult = await getStudentsList(classIDSel, stuListIdSel);

                    // A null roster leaves newClass null. classItem then ends up null and the
                    // error message is shown.
                    if (StudentInfoResult != null)
                    {
                        string grant_typeStr = "school";

                        // Example: a school-scope exam under personal grant with school courses is
                        // EvaActType 3. getStudentsList has already switched grant_type to school,
                        // so the string here is "school".
                        if (grant_type == grantType.school) grant_typeStr = "school";
                        if (grant_type == grantType.personal) grant_typeStr = "private";

                        // The roster passes through Mapping.reSeatID before
                        // Mapping.IES5Students2ClassItem builds newClass from it.
                        // Mapping.updateHostList then receives newClass together with the login
                        // name and picture.
                        Mapping.reSeatID(StudentInfoResult, grant_typeStr, classIDSel, stuListIdSel );

                        newClass = Mapping.IES5Students2ClassItem(StudentInfoResult, classNameSel, classIDSel, ies5ExtraInfo, grant_typeStr);

                        Mapping.updateHostList(newClass, login_name, login_picture);

                        //要為school環境下教師加入檢查班級的classID給服務端
                        //要在 student list 種加入, school ID(or school name) subject name course name grade name
                        if (EvaActType == 3 || EvaActType == 5)
                        {
                            if (!string.IsNullOrEmpty(school_code))
                            {
                                if (TeacherInfoResult.schools != null)
                                {
                                    if (TeacherInfoResult.schools.Count > 0)
                                    {
                                        // FirstOrDefault leaves SchoolName null when no school has
                                        // school_code as its id.
                                        newClass.SchoolName = TeacherInfoResult.schools
                                        .Where(schools => schools.schoolId == school_code)
                                        .Select(schools => schools.name)
                                        .FirstOrDefault();
                                    }
                                }
                            }

                            if (TeacherSchoolInfoResult.courses != null)
                            {
                                try
                                {
                                    // The grade is looked up in the school's courses, by class id
                                    // when no student list is selected, else by student list id. A
                                    // failed First() is swallowed and leaves GradeID unset.
                                    if (stuListIdSel == null)
                                    {
                                        newClass.GradeID = TeacherSchoolInfoResult.courses
                                            .SelectMany(cls => cls.classes)
                                            .Where(cls => cls.id != null && cls.id ==  classIDSel)
                                            .Select(cls => cls.gradeid)
                                            .First();
                                    }
                                    else
                                    {
                                        newClass.GradeID = TeacherSchoolInfoResult.courses
                                            .SelectMany(cls => cls.classes)
                                            .Where(cls => cls.stuListId == stuListIdSel)
                                            .Select(cls => cls.gradeid)
                                            .First();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string msg = ex.Message;
                                }

                            }

                            if (TeacherSchoolInfoResult.grades != null)
                            {
                                // A GradeID that matches no grade leaves GradeName null.
                                if (!string.IsNullOrEmpty(newClass.GradeID))
                                    newClass.GradeName = TeacherSchoolInfoResult.grades
                                    .Where(grades => grades.id == newClass.GradeID)
                                    .Select(grades => grades.name)
                                    .FirstOrDefault();
                            }

                            // GradeID ends as an empty string rather than null, whether the lookup
                            // failed or found a null grade.
                            if (string.IsNullOrEmpty(newClass.GradeID)) newClass.GradeID = string.Empty;

                            if (TeacherSchoolInfoResult.subjects != null)
                            {
                                // For a teacher-owned exam with EvaActType 3, subjectIDCurr is
                                // matched against course ids; otherwise it is matched against
                                // subject ids. In both cases First() needs a match.
                                if (EvaActType == 3 && currExam.owner == "teacher")
                                {
                                    courseDetailInfo currCdi = TeacherSchoolInfoResult.courses
                                    .Where(courses => courses.id == subjectIDCurr)
                                    .First();

                                    newClass.SubjectID = currCdi.id;
                                    newClass.SubjectName = currCdi.name;
                                }
                                else
                                {
                                    subjectInfo currSbji = TeacherSchoolInfoResult.subjects
                                    .Where(subjects => subjects.id == subjectIDCurr)
                                    .First();

                                    newClass.SubjectID = currSbji.id;
                                    newClass.SubjectName = currSbji.name;
                                }
                            }
                        }

                        // Stored as an empty string rather than null when no student list is
                        // selected.
                        if (stuListIdSel == null) newClass.StuListID = string.Empty;
                        else newClass.StuListID = stuListIdSel;

                        // Any scope other than "school", in any letter case, maps to Teacher.
                        if (currExam.scope.ToLower() == "school") newClass.Scope = EScope.School;
                        else newClass.Scope = EScope.Teacher;
                    }

                    // Status codes: 0 when downloadedFiles is null or has at most one entry, 1
                    // when it has more than one but index.json is missing, and 3 when index.json
                    // is present.
                    int dlMeterialsts = 0;

                    // Example: 12 files with index.json give status 3, and classItem becomes
                    // newClass when a paper was found. With exactly one file or none, classItem is
                    // not assigned here.
                    if (downloadedFiles == null) i5EvaluationInfo.classItem = null;
                    else if(downloadedFiles.Count > 1)
                    {
                        dlMeterialsts = 1;

                        //確認本地檔案, 若下載不成功, index.json 不會存在
                        string indexJsonPath = System.IO.Path.Combine(localFolder, "index.json");
                        // The existence of index.json is the only success marker checked; an
                        // incomplete folder is written to the log.
                        if (System.IO.File.Exists(indexJsonPath))
                        {
                            dlMeterialsts = 3;
                        }
                        else
                        {
                            HiTeachEnvironment.writeLog("ExamId :" + this.i5EvaluationInfo.examId + ", PaperId :" +
                                this.i5EvaluationInfo.PaperId + "Download errror!" + Environment.NewLine, "HT_Mate.txt");
                        }

                        // When no paper was found, classItem stays null even if the roster loaded,
                        // which leads to the error message.
                        if (ePI != null) i5EvaluationInfo.classItem = newClass;
                        else i5EvaluationInfo.classItem = null;
                    }

                    // 2. 連線失敗則跳錯誤訊息視窗
                    if (i5EvaluationInfo.classItem == null)
                    {
                        // Shown for a null download list, a missing paper or a failed roster; the
                        // window stays open for another try.
                        MessageBox.Show
                    (mlARM.GetUIString("UISTRINGITEM005023"));
                    }
                    else
                    {
                        // Below status 3 the roster is kept, but an OK message about the download
                        // is shown and the window stays open.
                        if (dlMeterialsts < 3)
                        {
                            // ePI is non-null here, because this method gives classItem a non-null
                            // value only inside the ePI != null branch.
                            this.ies5Dialog = new WinIESDialog(userCancel, ePI.name);

                            this.ies5Dialog.skpnlCancel.Visibility = Visibility.Collapsed;
                            this.ies5Dialog.skpnlOkYesNo.Visibility = Visibility.Visible;

                            this.ies5Dialog.Owner = this;
                            this.ies5Dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                            this.ies5Dialog.ShowMessage
                                (mlARM.GetUIString("UISTRINGITEM005022"),
                                 mlARM.GetUIString("UISTRINGITEM005024"), MessageBoxButton.OK);
                        }
                        else
                        {
                            // Full success: the picture list is reset, i5 is disposed and the
                            // window closes with i5EvaluationInfo and newClass set.
                            TeacherAssistant.resetStdPicInfoList();

                            isConfirmRun = false;
                            iesBtnConfirm.Cursor = Cursors.Arrow;
                            this.Cursor = Cursors.Arrow;

                            i5.Dispose();
                            this.Close();
                        };
                    }

                    // Runs on every path that reaches the end of the method, restoring the
                    // grant_type that getStudentsList may have changed. On the success path it
                    // runs after Close.
                    grant_type = grantTypeSel;
                    isConfirmRun = false;
                    iesBtnConfirm.Cursor = Cursors.Arrow;
                    this.Cursor = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// The callback given to both dialogs; it cancels the current azureClient, which the
        /// download then reports through IsCancelRequested.
        /// </summary>
        private void userCancel()
        {
            azureClient.cancel();
        }

        private static bool isInsideFolder(string baseFolder, string path)
        {
            // The base gets exactly one trailing separator, so a sibling such as ies_download2
            // does not count as inside ies_download. The comparison ignores case. A path that
            // resolves to the base itself, for example a paper named ".", fails, because its full
            // path has no trailing separator.
            string fullBase = System.IO.Path.GetFullPath(baseFolder)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private void downloadFinish(bool isSuccess)
        {

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Clearing both results tells the caller that nothing was chosen; i5 is disposed
            // before the window closes.
            i5EvaluationInfo = null;
            newClass = null;

            i5.Dispose();
            this.Close();
        }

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
            // Same exit as the close button: both results are cleared, i5 is disposed and the
            // window closes.
            i5EvaluationInfo = null;
            newClass = null;

            i5.Dispose();
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Border_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Works only in query mode. A right-click on a TextBlock opens the popup with that
            // block's ToolTip.
            if (HiTeachMultiLang.isQueryMLMode)
            {
                IInputElement overElement = Mouse.DirectlyOver;

                // The type must match exactly, so elements derived from TextBlock do not open the
                // popup.
                if (overElement.GetType() == typeof(TextBlock))
                {
                    TextBlock textBlock = (TextBlock)Mouse.DirectlyOver;

                    PopupWindow.IsOpen = true;
                    this.lblInfo.Content = textBlock.ToolTip;
                    // The position is taken relative to the application's main window, and the
                    // popup is placed 180 to the left of the mouse and 25 below it.
                    System.Windows.Point pos = Mouse.GetPosition(Application.Current.MainWindow);
                    PopupWindow.HorizontalOffset = pos.X - 180;
                    PopupWindow.VerticalOffset = pos.Y + 25;
                }
            }
        }
        #endregion

        #region SystemLink
        /// <summary>
        /// SystemLink callback for a changed IES5 login. It re-runs the whole connect and listing
        /// at ApplicationIdle; ConnectHiTeach5 resets the cursor to an arrow when it finishes.
        /// </summary>
        public void IES5LoginInfoChanged()
        {
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                this.Cursor = Cursors.Wait;
                ConnectHiTeach5();
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }
        #endregion
    }
}
