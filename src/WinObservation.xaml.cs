/*
 * Runs a WPF window for preparing, starting and reviewing classroom observation sessions. On load
 * it reads localized labels and the licence flags in sokClassInfo, checks that the R toolchain
 * folders exist, queries the observation API for study levels, subjects and storage, and lists
 * past records from the local database. Start, stop, browse and record-test actions are handed to
 * handlers that the owner installs through the set…Event methods; the window raises them and then
 * hides itself. ClassStarted and ClassFinished are called from outside; the finish path starts the
 * blob upload, counts student answers from BlobSyncer.PQA_List, builds a record button and starts
 * its batch job. The static ObsResult, canSokClass and isFirst, plus the per-class folder fields,
 * are the state these paths share, and most public entry points marshal onto the dispatcher at
 * ApplicationIdle so other threads can call them.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Windows;
using System.Reflection;
using System.Threading;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HiTeach5_Activity;
using gene;
using ght_utils;
using HT_Mate.Utility;
using HT_ARM;
using HT_Bridge;
using HT_DBTools;
using HT_BLL;
using HT_Remote;
using Recorders_Tool;
using ProgLibUIControl;

namespace HT_Mate
{
    /// <summary>
    /// WinObservation.xaml 的互動邏輯
    /// </summary>
	public partial class WinObservation : Window
	{
        /// <summary>
        /// Handlers the owner installs through the set…Event methods below. Each one is null until
        /// it is set, and every place in this class that raises one first checks it for null, so an
        /// unset handler turns that button into a no-op.
        /// </summary>
        public RoutedEventHandler SokBrowseStart;
        public RoutedEventHandler SokClassStart;
        public RoutedEventHandler SokClassStop;
        public RoutedEventHandler SokRecTestStart;
        public RoutedEventHandler BrowSokResult;
        public RoutedEventHandler ClearSocrates;
        public RoutedEventHandler SokRecSts;
        /// <summary>
        /// Static, so it is shared by every instance and outlives a single window. CallObsAPI
        /// replaces it with each response, and ConnectHiTeach5, showSpace, updateSchoolInfo and
        /// getObsComments read from it. An empty or null study_level list in it is what stops an
        /// observation from being started.
        /// </summary>
        public static HT_Remote.SokObsResult ObsResult = new HT_Remote.SokObsResult();
        /// <summary>
        /// The caller must assign this before the window loads. Window_Loaded, updateInfo and the
        /// copy and confirm handlers dereference it without a null check.
        /// </summary>
        public SokClassInfo sokClassInfo = null;
        /// <summary>
        /// Set by ClassStarted, ClassFinished and setClassFinishData. ClassFinished copies these
        /// values into the new record button.
        /// </summary>
        private string ClassID = String.Empty;
        private string ActivityRecordFdr = String.Empty;
        private string SokratesFdr = String.Empty;
        private string RecordFdr = String.Empty;
        /// <summary>
        /// Blob-side paths. ClassFinished builds them with "/" separators, and those are the values
        /// the record button receives. ClassStarted builds fdrBlobRecords with Path.Combine
        /// instead.
        /// </summary>
        private string fdrBlobRecords = String.Empty;
        private string fdrBlobSokrates = String.Empty;

        private ActivityInfo ai;
        private ies_set ies_set;
        public static List<string> RunningClassIDList = new List<string>();

        /// <summary>
        /// True from ClassStarted until ClassFinished for any class. While it is true,
        /// BorderConfirm_MouseUp refuses to start another class, and stopSOK only acts while it is
        /// true.
        /// </summary>
        private bool isClassBegin = false;
        /// <summary>
        /// Tracks only observation classes. selObservationSts uses it to choose between the running
        /// panel and the confirm panel, and GridCopyUrl_MouseUp uses it to decide whether the
        /// copied text gets a start-time line.
        /// </summary>
        private bool isSokClassBegin = false;
        private static bool isSokClass = false;
        /// <summary>
        /// Static, so a new window starts with the last instance's value. Any licence flag sets it
        /// true. A missing R toolchain or an empty study_level list sets it false, and
        /// BorderConfirm_MouseUp does nothing while it is false.
        /// </summary>
        private static bool canSokClass = false;
        private string defSokCourseName = string.Empty;
        /// <summary>
        /// Read from the BLOB/SCOPE config entry and defaulted to "SCHOOLANDTEACHER" when empty. It
        /// is compared after ToUpper, so the config value is matched case-insensitively.
        /// </summary>
        private string BlobProcessScope = String.Empty;

        private string strIES5Space = String.Empty;
        private string strSokNotInst = String.Empty;
        private string strWarnning = String.Empty;
        private string strSokCourseNameLbl = String.Empty;
        private string strSokCourseNameLblof = String.Empty;
        private string strPastFinish = String.Empty;
        private string strSokAutoInst = String.Empty;

        private StringBuilder sbLog = new StringBuilder();
        private ucSokRecButton sokRecBtn = null;
        /// <summary>
        /// Static, so the retry-and-warn block in ConnectHiTeach5 runs only for the first window
        /// shown in the process; later instances skip it.
        /// </summary>
        private static bool isFirst = true;

        /// <summary>
        /// Holds the path of the RecDevName.Text file, not a device name. The file content is
        /// "device" or "device,flag", and a flag of "1" shows the stream-player button.
        /// </summary>
        private string RecDevName = String.Empty;
        private bool isOpenStreamPlayer = false;

        // add for 直撥模式 v624
        private bool isSokAPIUrlMgrLoged = false;

        // add for observation
        private int OBSNbrs = 0;
        /// <summary>
        /// The two halves of the "n/max" counter text. Each show method updates one half and
        /// rebuilds the text from both.
        /// </summary>
        private int OBSMaxNbrs = 0;
        // add blobsync guid for BlobSyncer
        private Guid guid = Guid.Empty;

        /// <summary>
        /// uiLocker covers gridCover while a record test starts. stopClickTimer is the 3000 ms
        /// guard that stopSOK checks before acting.
        /// </summary>
        private UILock uiLocker = new UILock();
        private TimingTools stopClickTimer = new TimingTools();


        public WinObservation()
		{
			this.InitializeComponent();
		}

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The setup is queued with BeginInvoke at ApplicationIdle, so the window renders first
        /// with a wait cursor and grid1 becomes visible only at the end. The environment, language
        /// database and HiTeach connection are set up before anything reads HiTeachLink.ies5Infos
        /// or the language strings.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  WinObservation Loaded event start" + Environment.NewLine);
                HiTeach5Prepare.InitEnv();

                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  HiTeach5Prepare.InitEnv() done " + Environment.NewLine);
                HiTeach5Prepare.InitMLDB();
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  InitMLDB() done " + Environment.NewLine);
                HiTeach5Prepare.connectHT5();
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  HiTeach5Prepare.connectHT5() done " + Environment.NewLine);

                // Registers the Sokrates class's login-change callback with HiTeachLink. This
                // window's own IES5LoginInfoChanged is called directly by ConnectHiTeach5 and
                // updateSchoolInfo instead.
                HT_ARM.HiTeachLink.setIes5ChangeEvent4Mate(new HT_ARM.HiTeachLink.IES5LoginInfoChange(Sokrates.IES5LoginInfoChanged));

                if (sokClassInfo.ImgBrushSokQrCode != null)
                    ImgBrushQrCodeBig.ImageSource = sokClassInfo.ImgBrushSokQrCode.ImageSource;

                tbPin.Text = sokClassInfo.Pin;
                tbCode.Text = sokClassInfo.Code;

                var util = new ToolLibUri(sokClassInfo.SokratesUrl);
                if (util.URLCreateResult == true)
                {
                    tbSokratesUrl.Text = util.getIP();
                }

                strSokNotInst = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005804");
                strWarnning = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005805");
                strSokCourseNameLbl = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005806");
                strSokCourseNameLblof = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005807");
                strPastFinish = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005808");
                strSokAutoInst = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005809");

                tbObsPrompt.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005855");

                // 0619
                string strDevName = string.Empty;
                // The device file lives in the work folder. Content "Cam1,1" gives the device
                // "Cam1" and shows the stream-player button; "Cam1" alone sets only the name and
                // leaves the flag false.
                RecDevName = Path.Combine(HiTeachEnvironment.WorkFolder, "RecDevName.Text");
                if (File.Exists(RecDevName))
                {
                    string txt = File.ReadAllText(RecDevName);
                    // 0630 為了支援檢查是否開啟播放器的功能，但不想刪除變成 strDevName += ",0";
                    string[] str = txt.Split(",");
                    // Only the first two comma-separated parts are read, so any further parts are
                    // ignored.
                    if (str.Length == 1)
                        strDevName = txt;
                    else if (str.Length > 1)
                    {
                        strDevName = str[0];
                        if (str[1] == "1") this.isOpenStreamPlayer = true;
                        else this.isOpenStreamPlayer = false;
                    }
                }
                else
                {
                    // Migration path: a copy of the file in the current directory is moved into
                    // the work folder. Its whole text becomes the device name without any split,
                    // so a flag in it is not applied here.
                    if (File.Exists("RecDevName.Text"))
                    {
                        strDevName = File.ReadAllText("RecDevName.Text");
                        File.WriteAllText(RecDevName, strDevName);
                        File.Delete("RecDevName.Text");
                    }
                }
                tbSchoolNameDesc.Text = sokClassInfo.sn_shcool_name;
                tbCodeLabel.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005810");
                tbPinLabel.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005811");
                gridRefresh.ToolTip = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005856");
                tbReset.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005911");
                tbURL.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005842");
                tbObservationSts.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005801");
                tbObservationList.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005802");

                tbCancel.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM001312");
                tbConfirm.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005812"); ;
                tbRecordTest.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005813");
                tbRecordDesc.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005814");
                tbCourseNameLbl.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005815");
                tbSchoolChnnelLbl.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005816");
                tbRecordDev.Text = strDevName;
                RBNotShare.Content = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005843");
                RBChnnel.Content = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005844");
                RBPlateform.Content = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005845");
                tbCatgLbl.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005817");
                tbGradeLbl.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005818");
                tbSubjectLbl.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005819");
                tbRbCbx.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005820");
                strIES5Space = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005803");
                tbIesSpace.Text = strIES5Space;
                tbAuthorization.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005821");
                tbAuthorization1.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005823");
                tbAuthorization2.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005822");
                tbAuthorization3.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005824");
                tbSokRunning.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005825");
                tbStopSok.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005922");
                tbOpenStreamPlayer.Text = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005926");


                // The status tab starts out selected, using the same brush pairs that
                // selObservationSts applies.
                bdrObservationSts.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00AEFF");
                tbObservationSts.Foreground  = (SolidColorBrush)new BrushConverter().ConvertFrom("#152F3E");
                bdrObservationList.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#373C45");
                tbObservationList.Foreground  = (SolidColorBrush)new BrushConverter().ConvertFrom("#E7E7E7");
                // This sets the confirm button's foreground. Its background is set again further
                // down from canSokClass, so that later value is the one the user sees.
                if (isClassBegin) {
                    bdrConfirm.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#373C45");
                    tbConfirm.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#E7E7E7");
                }
                else {
                    bdrConfirm.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00AEFF");
                    tbConfirm.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#152F3E");
                }

                // Recording defaults to on, matching the record-test button shown here and
                // isRecSok being set true.
                cbRecordVideo.IsEnabled = true;
                bdrRecordTest.Visibility = Visibility.Visible;
                cboGrade.SelectedIndex = 0;
                sokClassInfo.isRecSok = true;

                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  sokClassInfo.sokapp : " + sokClassInfo.sokapp.ToString() + Environment.NewLine);
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  sokClassInfo.sokvdo : "  + sokClassInfo.sokvdo.ToString() + Environment.NewLine);
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  sokClassInfo.ezs : " + sokClassInfo.ezs.ToString() + Environment.NewLine);

                // Each licence flag adds a check mark and, if present, sets canSokClass true. With
                // no flags set, canSokClass keeps whatever value an earlier instance left, because
                // it is static.
                if (sokClassInfo.sokapp)
                {
                    var uic = new ucAuthorizationCheck(true);
                    gAuthorization1.Children.Add(uic);

                    cbRecordVideo.IsEnabled = true;
                    canSokClass = true;
                }

                if (sokClassInfo.sokvdo)
                {
                    var uic = new ucAuthorizationCheck(true);
                    gAuthorization2.Children.Add(uic);

                    cbRecordVideo.IsEnabled = true;
                    canSokClass = true;
                }

                if (sokClassInfo.ezs)
                {
                    var uic = new ucAuthorizationCheck(true);
                    gAuthorization3.Children.Add(uic);

                    canSokClass = true;
                }
                showSokRunning(false);

                #region 正常情況不太可能不存在
                // Checks for the R folder, the raw-data and output folders, and Rscript.exe under
                // the portable R path. Any missing item sets canSokClass false after the licence
                // checks, so missing tools override a granted licence, and an error mark plus a
                // modal message are shown.
                bool isRFdrOk = true;
                string strRFdr = Sokrates.getRFdr();
                string strRsrcFdr = Sokrates.getRsrcFdr();
                string rawdataFdr = Sokrates.getRrawdataFdr();
                string outputFdr = Sokrates.getRouputFdr();
                if (!Directory.Exists(strRFdr)) isRFdrOk = false;
                if (!Directory.Exists(rawdataFdr)) isRFdrOk = false;
                if (!Directory.Exists(outputFdr)) isRFdrOk = false;
                
                string strRPortable = Path.Combine(strRFdr, @"Portable\App\R-Portable\bin\Rscript.exe");
                if (!File.Exists(strRPortable)) isRFdrOk = false;

                if (!isRFdrOk)
                {
                    sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  isRFdrOk : " + isRFdrOk.ToString() + Environment.NewLine);
                    var err = new ucError(true);
                    err.VerticalAlignment = VerticalAlignment.Center;
                    err.HorizontalAlignment = HorizontalAlignment.Center;
                    gridSokErr.Children.Add(err);
                    canSokClass = false;

                    var w = new WinShowMessage(strSokNotInst, "");
                    w.Owner = this;
                    w.ShowDialog();
                }
                #endregion

                // The final button colour reflects canSokClass after both the licence and the R
                // checks. ConnectHiTeach5 may grey it again below.
                if (canSokClass)
                    bdrConfirm.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00AEFF");
                else
                    bdrConfirm.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#494c54");


                #region add for blob share scope v645
                BlobProcessScope = HiTeachEnvironment.readHTConfig("BLOB", "SCOPE");
                if (string.IsNullOrEmpty(BlobProcessScope)) BlobProcessScope = "SCHOOLANDTEACHER";
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  BlobProcessScope : " + BlobProcessScope + Environment.NewLine);
                #endregion

                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  getOldRec() start : " + Environment.NewLine);
                // With no date argument, getOldRec lists every kept record and adds a date header
                // whenever consecutive rows change date.
                getOldRec();
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  getOldRec() done : " + Environment.NewLine);

                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  ConnectHiTeach5() start : " + Environment.NewLine);
                // This may call the observation API synchronously and show a modal warning. If no
                // study levels come back, it sets canSokClass false and greys the button.
                ConnectHiTeach5();
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  ConnectHiTeach5() done, ies5Infos.login_id : " + HiTeachLink.ies5Infos.login_id + Environment.NewLine +
                        "              WinObservation Loaded event finished. " + Environment.NewLine);

                // add Log, this is last log 
                HiTeachEnvironment.writeLog(sbLog.ToString(), "OBS.log") ;

                this.Cursor = Cursors.Arrow;

                grid1.Visibility = Visibility.Visible;
                showSocratesMaxNbrs(Sokrates.getSocrateMaxNumbers());

            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            

        }


        /// <summary>
        /// Waits synchronously on task.Result, so the calling thread blocks until the API answers.
        /// The token comes from a local source that this method never cancels.
        /// </summary>
        public void CallObsAPI(string id_token, string sn_shcool_id, string host_now)
        {
            sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  CallObsAPI start :" + Environment.NewLine);
            var source = new CancellationTokenSource();
            var token = source.Token;

            // host_now is JSON describing the service endpoints. Its sokmgr value becomes the
            // manager URL unless SokTest.txt exists in the current directory, in which case
            // SokAPIUrlMgr keeps its previous value.
            var cs2Info = JsonConvert.DeserializeObject<CoreService2Info>(host_now);

            // add for 直撥模式 v624
            // 檢查是否是 直撥模式，如果是則略過該端口
            if (!File.Exists(@"SokTest.txt")) SokredeoAPI.SokAPIUrlMgr = cs2Info.sokmgr;
            // The manager URL is logged only on this instance's first call.
            if (!isSokAPIUrlMgrLoged) 
            {
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  SokredeoAPI.SokAPIUrlMgr : " + SokredeoAPI.SokAPIUrlMgr + Environment.NewLine);
                isSokAPIUrlMgrLoged = true;
            }
            var task = SokredeoAPI.callObservationApi(id_token, sn_shcool_id, cs2Info, token);
            sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  sn_shcool_id : " + sn_shcool_id + Environment.NewLine);
            // waiting for the result
            ObsResult = task.Result;
            if (ObsResult.StatusCode != HttpStatusCode.OK)
            {
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  ObsResult.StatusCode : " + ObsResult.StatusCode.ToString() + Environment.NewLine);
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  ObsResult.error : " + ObsResult.error + Environment.NewLine);
                sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  ObsResult.message : " + ObsResult.message + Environment.NewLine);
            }

            sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  CallObsAPI finish." + Environment.NewLine);
        }


        /// <summary>
        /// Returns the tag string from the most recent API response, shared across instances.
        /// </summary>
        public string getObsComments()
        {
            return ObsResult.tagstr;
        }


        #region 連線 IES5 功能
        /// <summary>
        /// Refreshes the course name first. Then, only for the first window in the process, it
        /// retries the API when no study levels are cached and greys the start button if the list
        /// is still empty. Finally it fills the storage text, the sharing radios and the two combo
        /// boxes from ObsResult.
        /// </summary>
        private void ConnectHiTeach5()
        {
            IES5LoginInfoChanged();
            
            if (isFirst)
            {
                bool hasObsResult = false;

                // 這影響到可否發起共同觀課
                if (ObsResult.study_level != null)
                {
                    if (ObsResult.study_level.Count > 0) hasObsResult = true;
                }

                // 如果是空的，則重新嘗試獲得
                if (!hasObsResult)
                {
                    sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  HT5 IWB CallObsAPI with no data" + Environment.NewLine);
                    // A null token (not logged in) is logged as length 0.
                    sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  HiTeachLink.ies5Infos.id_token length : " + (HiTeachLink.ies5Infos.id_token ?? "").Length.ToString() + Environment.NewLine);
                    sbLog.Append(DateTime.Now.ToString("HH-mm-ss-fff") + "  sokClassInfo.sn_shcool_id : " + sokClassInfo.sn_shcool_id + Environment.NewLine);
                    // 必要參數是否都有
                    bool canQryObsAPi = true;
                    // All three values are required. If any is missing, the API is not called and
                    // the empty-result warning below follows.
                    if (string.IsNullOrEmpty(HiTeachLink.ies5Infos.id_token)) canQryObsAPi = false;
                    if (string.IsNullOrEmpty(sokClassInfo.sn_shcool_id)) canQryObsAPi = false;
                    if (string.IsNullOrEmpty(HiTeachLink.ies5Infos.host_now)) canQryObsAPi = false;

                    if (canQryObsAPi)
                        CallObsAPI(HiTeachLink.ies5Infos.id_token, sokClassInfo.sn_shcool_id, HiTeachLink.ies5Infos.host_now);

                    hasObsResult = false;
                    if (ObsResult.study_level != null)
                    {
                        if (ObsResult.study_level.Count > 0) hasObsResult = true;
                    }
                    // Both assignments of canSokClass set it false and the button is greyed.
                    // Before that, the warning is shown modally, so this load step waits for the
                    // user to dismiss it.
                    if (!hasObsResult)
                    {
                        canSokClass = false;
                        string msg = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005854");
                        var wshow = new WinShowMessage(msg, "");
                        wshow.Owner = this;
                        wshow.ShowDialog();
                        canSokClass = false;
                        bdrConfirm.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#494c54");
                    }
                }
            }
            

            // Passing true lets showSpace queue an auto-closing warning when storage is exhausted.
            showSpace(true);
            // public_level 1 leaves only "not share" selectable; 2 disables the platform option
            // and preselects the channel; 3 preselects the channel with all options enabled; any
            // other value leaves the radios as they are. This code never re-enables a radio once
            // it is disabled.
            if (ObsResult.public_level == 1)
            {
                RBChnnel.IsEnabled = false;
                RBPlateform.IsEnabled = false;
            }
            else if(ObsResult.public_level == 2)
            {
                RBPlateform.IsEnabled = false;
                RBChnnel.IsChecked = true;
            }
            else if (ObsResult.public_level == 3)
            {
                RBChnnel.IsChecked = true;
            }

            // Study levels show "name" and subjects show "alias", and both use "id" as the value.
            // ClassFinished later reads SelectedItem.id from both, so it needs a non-empty list
            // here to have a selection.
            cboCatg.DisplayMemberPath = "name";
            cboCatg.SelectedValuePath = "id";
            cboCatg.ItemsSource = ObsResult.study_level;
            cboCatg.SelectedIndex = 0;

            cboSubject.DisplayMemberPath = "alias";
            cboSubject.SelectedValuePath = "id";
            cboSubject.ItemsSource = ObsResult.subjects;
            cboSubject.SelectedIndex = 0;
            
            isFirst = false;
        }

        /// <summary>
        /// Converts available_storage to GB by dividing by 1024 and picks the colour by threshold.
        /// For example, 2048 gives "2.00 GB" in the main colour, and 100 gives "0.10 GB" in yellow.
        /// </summary>
        private void showSpace(bool isPrompt)
        {
            double iesGBSpace = ObsResult.available_storage / 1024.0;

            // The colour is reset first so that red or yellow from an earlier call does not stick.
            tbIesSpace.Foreground = (SolidColorBrush)this.Resources["ForeGroundMain"];

            // Zero or negative storage shows red "0.00 GB". With isPrompt set, an auto-closing
            // warning is also queued at idle priority, so it appears after the current work
            // finishes.
            if (ObsResult.available_storage <= 0)
            {
                if (isPrompt)
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                            new ThreadStart(() =>
                            {
                                AutoClosingMessageBox.Show(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005857"),
                                                                       strWarnning, 1998);
                            }));
                tbIesSpace.Text = strIES5Space + "    0.00 GB";
                tbIesSpace.Foreground = Brushes.Red;
            }
            else if (ObsResult.available_storage < 6)
            {
                // Values 1 to 5 show a fixed "0.01 GB" in yellow. For example, 5/1024 ≈ 0.0049
                // would otherwise format as "0.00" and look like no space.
                tbIesSpace.Foreground = Brushes.Yellow;
                tbIesSpace.Text = strIES5Space + "    0.01 GB";
            }
            else
            {
                // For 6 and up the computed figure is shown with the "N" format. It turns yellow
                // below 120 and otherwise keeps the main colour.
                tbIesSpace.Text = strIES5Space + "    " + iesGBSpace.ToString("N") + " GB";
                if (ObsResult.available_storage < 120) tbIesSpace.Foreground = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, and when called on the UI thread it runs inline. Each
        /// call overwrites tbSokCourseName, so a course name the user typed is replaced by the
        /// default label or by the login name plus the suffix label.
        /// </summary>
        public void IES5LoginInfoChanged()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                    new ThreadStart(() =>
                    {
                        // When not logged in, the course name becomes the plain label and the
                        // debug line is left unchanged.
                        defSokCourseName = strSokCourseNameLbl;
                        if (HiTeachLink.ConnectStatus.isIes5LoginSuccess())
                        {
                            defSokCourseName = HiTeachLink.ies5Infos.login_name + strSokCourseNameLblof;
                            // 顯示目前登錄身份
                            if (HT_ARM.Test.isTestOn())
                            {
                                tbloginDebug.Text = "debug : login id=" + HiTeachLink.ies5Infos.login_id + ", Record : " + sokClassInfo.isRecSok.ToString();
                            }
                            else
                            {
                                tbloginDebug.Text = "";
                            }
                        }
                        tbSokCourseName.Text = defSokCourseName;

                    }));
            
        }
        #endregion

        #region 關閉功能
        /// <summary>
        /// Every close is cancelled and the window is hidden instead. Each this.Close() in this
        /// class therefore only hides the window, and the same instance, with its fields, is shown
        /// again later with ShowDialog.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
        #endregion

        /// <summary>
        /// Re-reads the stream-player flag from the device file each time the running panel is
        /// shown. Without a comma, or on any exception, the flag keeps its previous value.
        /// </summary>
        private void chkOpenPlayer()
        {
            try
            {
                RecDevName = Path.Combine(HT_ARM.HiTeachEnvironment.WorkFolder, "RecDevName.Text");
                if (File.Exists(RecDevName))
                {
                    string txt = File.ReadAllText(RecDevName);
                    string[] str = txt.Split(",");
                    if (str.Length > 1)
                    {
                        if (str[1] == "1") this.isOpenStreamPlayer = true;
                        else this.isOpenStreamPlayer = false;
                    }
                }
            }
            catch
            {
                // well do nothing
            }
        }

        /// <summary>
        /// Swaps the confirm grid for the running panel, or back again. The stream-player button
        /// appears only while running and only when the file flag is "1".
        /// </summary>
        private void showSokRunning(bool isRunning)
        {
            if (isRunning)
            {
                GridConfirm.Visibility = Visibility.Hidden;
                gSokRunning.Visibility = Visibility.Visible;
                tbSokRunning.Visibility = Visibility.Visible; ;
                chkOpenPlayer();
                if (isOpenStreamPlayer) bdrOpenStreamPlayer.Visibility = Visibility.Visible;
                else bdrOpenStreamPlayer.Visibility = Visibility.Collapsed;
                bdrStopSok.Visibility = Visibility.Visible;
            }
            else
            {
                GridConfirm.Visibility = Visibility.Visible;
                gSokRunning.Visibility = Visibility.Collapsed;
                tbSokRunning.Visibility = Visibility.Collapsed; ;
                bdrOpenStreamPlayer.Visibility = Visibility.Collapsed;
                bdrStopSok.Visibility = Visibility.Collapsed;
            }
        }



        #region SocratesMgr init events
        /// <summary>
        /// These setters only store the owner's handlers. They can be called at any time, and a
        /// later call replaces the earlier handler.
        /// </summary>
        public void setSocBrowseStartEvent(RoutedEventHandler SokBrowseStart)
        {
            this.SokBrowseStart = SokBrowseStart;
        }

        public void setSocClassStartEvent(RoutedEventHandler SokClassStart)
        {
            this.SokClassStart = SokClassStart;
        }
        public void setSocClassStopEvent(RoutedEventHandler SokClassStop)
        {
            this.SokClassStop = SokClassStop;
        }
        public void setSocRecTestEvent(RoutedEventHandler SokRecTestStart)
        {
            this.SokRecTestStart = SokRecTestStart;
        }

        public void setClearSocratesEvent(RoutedEventHandler ClearSocrates)
        {
            this.ClearSocrates = ClearSocrates;
        }

        public void setSocRecStsEvent(RoutedEventHandler SokRecSts)
        {
            this.SokRecSts = SokRecSts;
        }

        /// <summary>
        /// Synchronous on the dispatcher, so a caller on another thread waits for the update.
        /// </summary>
        public void showSocratesNbrs(int nbrs)
        {
            this.Dispatcher.Invoke(() =>
            {
                OBSNbrs = nbrs;
                SocratesNbrs.Text = OBSNbrs.ToString() + "/" + OBSMaxNbrs.ToString();
                // A wider counter text moves the refresh icon right. For example, "3/40" has
                // length 4 and gives left margin 358, while "12/40" has length 5 and gives 370.
                if (SocratesNbrs.Text.Length < 5)
                    gridRefresh.Margin = new Thickness(358, 36, 0, 0);
                else
                    gridRefresh.Margin = new Thickness(370, 36, 0, 0);
            }, DispatcherPriority.ApplicationIdle);
            
        }

        /// <summary>
        /// Updates the maximum half of the counter. Window_Loaded calls it with the value from
        /// Sokrates.getSocrateMaxNumbers.
        /// </summary>
        public void showSocratesMaxNbrs(int maxNbrs)
        {
            this.Dispatcher.Invoke(() =>
            {
                OBSMaxNbrs = maxNbrs;
                SocratesNbrs.Text = OBSNbrs.ToString() + "/" + OBSMaxNbrs.ToString();
                if (SocratesNbrs.Text.Length < 5)
                    gridRefresh.Margin = new Thickness(358, 36, 0, 0);
                else
                    gridRefresh.Margin = new Thickness(370, 36, 0, 0);
            }, DispatcherPriority.ApplicationIdle);
            
        }

        /// <summary>
        /// 開始上課了
        /// </summary>
        /// <param name="ClassID"></param>
        /// <param name="isSokratesClass"></param>
        public void ClassStarted(string ClassID, bool isSokratesClass)
        {
            // Touches UI elements directly without the dispatcher, so the caller must already be
            // on the UI thread. isClassBegin is set for every class type.
            isClassBegin = true;
            // Only observation classes switch to the running panel and set the local and blob
            // folder paths for this ClassID.
            if (isSokratesClass)
            {
                isSokClassBegin = true;
                showSokRunning(true);

                bool isRecSok = sokClassInfo.isRecSok;
                isSokClass = isSokratesClass;
                this.ClassID = ClassID;
                SokratesFdr = Path.Combine(HiTeachEnvironment.WorkFolder, "ActivityRecords", ClassID, "Sokrates");
                RecordFdr = Path.Combine(HiTeachEnvironment.WorkFolder, "ActivityRecords", ClassID, "Record");
                fdrBlobRecords = Path.Combine("records", ClassID);
                fdrBlobSokrates = "records/" + ClassID + "/Sokrates";
            }
            // The confirm button gets the inactive brush pair while a class runs. ClassFinished
            // restores the active pair.
            bdrConfirm.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#373C45");
            tbConfirm.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#E7E7E7");
        }

        // 右上 play(播放) 或 relaese(發布) 按鈕事件
        public void sokUrl2Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs synchronously on the UI thread. The event arguments must be IES5BtnEventArgs,
            // or the cast throws InvalidCastException.
            this.Dispatcher.Invoke(() =>
            {
                IES5BtnEventArgs arg = (IES5BtnEventArgs)e;
                string strFrBtn = arg.Text;
                // "Play" raises the browse handler and then hides the window.
                if (strFrBtn == "Play")
                {
                    if (SokBrowseStart != null) SokBrowseStart(this, new RoutedEventArgs());
                    this.Close();
                }

                // "SokBatDone" hides the prompt and reloads the observation data from the API,
                // blocking until it answers.
                if (strFrBtn == "SokBatDone")
                {
                    tbObsPrompt.Visibility = Visibility.Hidden;
                    // 檢查是否 revoker 回覆對應資訊
                    CallObsAPI(HiTeachLink.ies5Infos.id_token, this.sokClassInfo.sn_shcool_id, HiTeachLink.ies5Infos.host_now);
                }
            }, DispatcherPriority.ApplicationIdle);

        }

        public void sokUrl1Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // eventData is read now, but browSokResult runs later at idle priority. Only the
            // button built in ClassFinished is given this handler.
            SokBtnEventArgs arg = (SokBtnEventArgs)e;
            SokRecButtonInfo SokRecBtnInfo = arg.eventData;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                browSokResult(SokRecBtnInfo);

            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            
        }
        

        /// <summary>
        /// Stores values for a later finish. ClassFinished sets ClassID again from its own
        /// argument.
        /// </summary>
        public void setClassFinishData(string lesson_id, ActivityInfo ai, ies_set ies_set01)
        {
            this.ClassID = lesson_id;
            this.ai = ai;
            this.ies_set = ies_set01;
        }

        /// <summary>
        /// 上課結束了
        /// </summary>
        /// <param name="ClassID"></param>
        /// <param name="isSokratesClass"></param>
        public void ClassFinished(string ClassID, bool isSokratesClass, EScope ies5scope = EScope.School)
        { 
            // Everything runs synchronously on the UI thread, and for observation classes it ends
            // in ShowDialog, so the caller of ClassFinished waits until that dialog ends.
            this.Dispatcher.Invoke(() =>
            {
                isSokClass = isSokratesClass;
                this.ClassID = ClassID;
                // Local folders sit under the work folder's ActivityRecords/<ClassID>, while the
                // blob paths use "records/<ClassID>" with "/" separators.
                ActivityRecordFdr = Path.Combine(HiTeachEnvironment.WorkFolder, "ActivityRecords", ClassID);
                SokratesFdr = Path.Combine(HiTeachEnvironment.WorkFolder, "ActivityRecords", ClassID, "Sokrates");
                RecordFdr = Path.Combine(HiTeachEnvironment.WorkFolder, "ActivityRecords", ClassID, "Record");
                fdrBlobRecords = "records/" + ClassID;
                fdrBlobSokrates = "records/" + ClassID + "/Sokrates";

                bdrConfirm.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00AEFF");
                tbConfirm.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#152F3E");
                isClassBegin = false;
                // Only observation classes go on to the list tab, the blob upload and the new
                // record button. Other classes stop after restoring the confirm button.
                if (isSokratesClass)
                {
                    isSokClassBegin = false;
                    this.Dispatcher.Invoke(() =>
                    {
                        tbObsPrompt.Visibility = Visibility.Visible;
                        selObservationList();
                    }, DispatcherPriority.ApplicationIdle);

                    // 進入 blob 動作
                    guid = Guid.NewGuid();
                    // isGetPQAList is raised only around the sync call and lowered again before
                    // PQA_List is read below.
                    BlobSyncer.isGetPQAList = true;

                    // Container choice: with the temp blob, the teacher container is always used.
                    // Otherwise the school container is used only when the scope is School and
                    // BlobProcessScope is SCHOOLANDTEACHER, and the teacher container in every
                    // other case. The record button below applies the same rule.
                    if (BlobSyncHelper.useTempBlob)
                        BlobSyncer.DelaySyncSok2Blob(guid, HiTeachLink.ies5Infos.teacher_uri, HiTeachLink.ies5Infos.teacher_sas, ActivityRecordFdr, fdrBlobRecords, ClassID, HiTeachLink.ies5Infos.login_id);
                    else
                    {
                        if (ies5scope == EScope.School && BlobProcessScope.ToUpper() == "SCHOOLANDTEACHER")
                            BlobSyncer.DelaySyncSok2Blob(guid, HiTeachLink.ies5Infos.school_uri, HiTeachLink.ies5Infos.school_sas, ActivityRecordFdr, fdrBlobRecords, ClassID, HiTeachLink.ies5Infos.login_id);
                        else
                            BlobSyncer.DelaySyncSok2Blob(guid, HiTeachLink.ies5Infos.teacher_uri, HiTeachLink.ies5Infos.teacher_sas, ActivityRecordFdr, fdrBlobRecords, ClassID, HiTeachLink.ies5Infos.login_id);
                    }

                    // 組 Sokrates stHistroy 資料
                    int nbrsStudents = 0;
                    // nbrsIrs counts answers and nbrsStudents counts distinct seats. Both stay 0
                    // when PQA_List is null.
                    int nbrsIrs = 0;
                    BlobSyncer.isGetPQAList = false;
                    if (BlobSyncer.PQA_List != null)
                    {
                        List<string> pqaStudent = new List<string>();
                        foreach (var pqa_item in BlobSyncer.PQA_List)
                        {
                            // Null items, self-paced items and items without a Question are
                            // skipped.
                            if (pqa_item == null) continue;
                            if (pqa_item.IsSelfPaceInfo) continue;
                            if (pqa_item.Question != null)
                            {
                                // The walk over MemberAnswers leaves answerItem holding the value
                                // of the last entry enumerated, so only that entry's answers are
                                // counted for this question.
                                Dictionary<int, Member_Answer>.Enumerator memberAnswer = pqa_item.MemberAnswers.GetEnumerator();
                                Dictionary<string, AnswerItem> answerItem = null;
                                while (memberAnswer.MoveNext())
                                {
                                    answerItem = memberAnswer.Current.Value;
                                }

                                if (answerItem != null)
                                {
                                    Dictionary<string, AnswerItem>.Enumerator item = answerItem.GetEnumerator();
                                    while (item.MoveNext())
                                    {
                                        var anw = item.Current.Value;
                                        // Only correct, incorrect or timed-out answers count. For
                                        // example, a final entry with seats A and B correct and C
                                        // timed out adds 3 answers and 3 seats; a second question
                                        // whose entry has A incorrect adds 1 answer and no new
                                        // seat, giving 4 answers and 3 students.
                                        if ((anw.AnswerCorrectState == EAnswerCorrectState.AnswerCorrect) ||
                                            (anw.AnswerCorrectState == EAnswerCorrectState.AnswerInCorrect) ||
                                            (anw.AnswerCorrectState == EAnswerCorrectState.AnswerTimeOut))
                                        { 
                                            if (!pqaStudent.Contains(anw.SeatID)) 
                                                pqaStudent.Add(anw.SeatID);
                                            nbrsIrs += 1;
                                        }
                                    }
                                }
                            }
                        }
                        nbrsStudents = pqaStudent.Count;
                    }

                    // 從 BlobSyncer 拿到 AI 的 start/end 時間
                    DateTime dt_start = Convert.ToDateTime(BlobSyncer.aiBkp.aiT.StartDateTime.ToString());
                    DateTime dt_end   = Convert.ToDateTime(BlobSyncer.aiBkp.aiT.EndDateTime.ToString());
                    string std_start = dt_start.ToString(@"HH:mm");
                    string std_end   = dt_end.ToString(@"HH:mm");

                    // The list is rebuilt with today's header first and the new record button on
                    // top. getOldRec is then called with today's date, so older records from today
                    // do not add a second header.
                    stkPnlSocRec.Children.Clear();

                    var ucDateInfo = new ucSokDateInfo(DateTime.Today.ToString("yyyy/M/d"));
                    stkPnlSocRec.Children.Add(ucDateInfo);

                    // A new record starts with its report switched off and a No cursor on its
                    // button.
                    sokRecBtn = new ucSokRecButton(true, sokUrl2Click, sokUrl1Click);
                    sokRecBtn.SokRecBtnInfo.isSokRep = sokClassInfo.sokvdo;

                    sokRecBtn.gSokBtn.Cursor = Cursors.No;
                    sokRecBtn.setSokOnOff(false);
                    sokRecBtn.sokInfo = new SokratesInfo();
                    sokRecBtn.sokInfo.school_shortcode = sokClassInfo.sn_shcool_id;

                    // An empty course name falls back to the activity name. SokCourseName is set
                    // only when the user's course name exists.
                    string strName = tbSokCourseName.Text;
                    if (string.IsNullOrEmpty(tbSokCourseName.Text))
                    {
                        sokRecBtn.sokInfo.name = BlobSyncer.aiBkp.aiT.ActivityName;
                        sokRecBtn.sokInfo.description = BlobSyncer.aiBkp.aiT.ActivityName;
                        strName = BlobSyncer.aiBkp.aiT.ActivityName;
                    }
                    else
                    {
                        sokRecBtn.sokInfo.name = tbSokCourseName.Text;
                        sokRecBtn.sokInfo.description = tbSokCourseName.Text;
                        sokRecBtn.SokRecBtnInfo.SokCourseName = tbSokCourseName.Text;
                        strName = tbSokCourseName.Text;
                    }
                    sokRecBtn.sokInfo.teacher = HiTeachLink.ies5Infos.login_name;
                    sokRecBtn.sokInfo.teldadex_id = HiTeachLink.ies5Infos.login_id;

                    // The "as" casts give null when a combo box has no selection, and the .id read
                    // that follows then throws inside this Invoke.
                    var subjectInfo = cboSubject.SelectedItem as sok_subject_info;
                    sokRecBtn.sokInfo.subject = subjectInfo.id;

                    var studyInfo = cboCatg.SelectedItem as sok_study_level_info;

                    sokRecBtn.sokInfo.study = studyInfo.id;
                    sokRecBtn.sokInfo.educational_stage_id = 7;
                    // The grade is the combo index plus one, so the first item gives grade 1.
                    sokRecBtn.sokInfo.grade = cboGrade.SelectedIndex + 1;
                    sokRecBtn.sokInfo.lecture_date = dt_start.ToString(@"yyyy-MM-dd");
                    // locale_id is chosen from HiTeachEnvironment.Lang, with separate values for
                    // zh-CN and zh-TW and a third value for any other language.
                    if (HiTeachEnvironment.Lang == "zh-CN") sokRecBtn.sokInfo.locale_id = 37;
                    else if (HiTeachEnvironment.Lang == "zh-TW") sokRecBtn.sokInfo.locale_id = 40;
                    else sokRecBtn.sokInfo.locale_id = 65;
                    sokRecBtn.sokInfo.binding_number = ClassID;
                    sokRecBtn.sokInfo.student_count = nbrsStudents;
                    sokRecBtn.sokInfo.irs_count = nbrsIrs;
                    
                    // Platform sharing maps to 3, channel sharing to 2, and "not share" or no
                    // choice to 4.
                    if (RBPlateform.IsChecked == true) sokRecBtn.sokInfo.content_public = 3;
                    else if (RBChnnel.IsChecked == true) sokRecBtn.sokInfo.content_public = 2;
                    else sokRecBtn.sokInfo.content_public = 4;

                    // Blob settings are filled only when logged in. Otherwise setBlobSas is not
                    // called, blobUri stays unset and isSchoolBlob stays false.
                    sokRecBtn.SokRecBtnInfo.isSchoolBlob = false;
                    if (HiTeachLink.ConnectStatus.isIes5LoginSuccess())
                    {
                        // With the temp blob, the URI is
                        // <teacher_uri>/<tmpBlobFdr>records/<ClassID> and abbr is empty.
                        if (BlobSyncHelper.useTempBlob)
                        {
                            sokRecBtn.setBlobSas(HiTeachLink.ies5Infos.teacher_uri, HiTeachLink.ies5Infos.teacher_sas);
                            sokRecBtn.SokRecBtnInfo.blobUri = HiTeachLink.ies5Infos.teacher_uri + "/" + BlobSyncHelper.tmpBlobFdr + "records/" + ClassID;
                            sokRecBtn.SokRecBtnInfo.abbr = "";
                        }
                        else 
                        { 
                            // The school container is used only when the scope is School and
                            // BlobProcessScope is SCHOOLANDTEACHER. In that case abbr takes the
                            // current school value; in every other case it is empty.
                            if (ies5scope == EScope.School && BlobProcessScope.ToUpper() == "SCHOOLANDTEACHER")
                            {
                                sokRecBtn.SokRecBtnInfo.isSchoolBlob = true;
                                sokRecBtn.setBlobSas(HiTeachLink.ies5Infos.school_uri, HiTeachLink.ies5Infos.school_sas);
                                sokRecBtn.SokRecBtnInfo.blobUri = HiTeachLink.ies5Infos.school_uri + "/records/" + ClassID;
                                sokRecBtn.SokRecBtnInfo.abbr = HiTeachLink.ies5Infos.school_now;
                            }
                            else
                            {
                                sokRecBtn.setBlobSas(HiTeachLink.ies5Infos.teacher_uri, HiTeachLink.ies5Infos.teacher_sas);
                                sokRecBtn.SokRecBtnInfo.blobUri = HiTeachLink.ies5Infos.teacher_uri + "/records/" + ClassID;
                                sokRecBtn.SokRecBtnInfo.abbr = "";
                            }
                        }
                    }

                    // browSokResult later uses these service endpoints and this token to get a
                    // login ticket.
                    sokRecBtn.SokRecBtnInfo.cs2APIInfo = JsonConvert.DeserializeObject<CoreService2Info>(HiTeachLink.ies5Infos.host_now);
                    sokRecBtn.SokRecBtnInfo.id_token = HiTeachLink.ies5Infos.id_token;

                    sokRecBtn.Margin = new Thickness(0, 0, 0, 6);
                    stkPnlSocRec.Children.Add(sokRecBtn);

                    // The folder paths computed above are copied onto the button so its batch job
                    // can find the local and blob files.
                    sokRecBtn.SokRecBtnInfo.ClassID = this.ClassID;
                    sokRecBtn.SokRecBtnInfo.ActivityRecordFdr = ActivityRecordFdr;
                    sokRecBtn.SokRecBtnInfo.SokratesFdr = SokratesFdr;
                    sokRecBtn.SokRecBtnInfo.fdrBlobRecords = fdrBlobRecords;
                    sokRecBtn.SokRecBtnInfo.fdrBlobSokrates = fdrBlobSokrates;
                    sokRecBtn.SokRecBtnInfo.RecordFdr = RecordFdr;
                    sokRecBtn.SokRecBtnInfo.teldadex_id = HiTeachLink.ies5Infos.login_id;

                    sokRecBtn.setDetail(strName, BlobSyncer.aiBkp.aiT.ActivityName, BlobSyncer.className, 
                                        BlobSyncer.HostDisplayName, HiTeachLink.ies5Infos.login_id, std_start, std_end);

                    getOldRec(DateTime.Today.ToString("yyyy/M/d"));

                    // This is the same guid passed to DelaySyncSok2Blob above, which ties the
                    // button to that upload.
                    sokRecBtn.SokRecBtnInfo.guid = guid;
                    sokRecBtn.setUseTempBlob(BlobSyncHelper.useTempBlob);

                    // The batch job is started before the window is shown, so it runs while the
                    // dialog is open.
                    sokRecBtn.startBatchJob("WinOBS");

                    // The window is shown modally and this Invoke blocks until it is hidden.
                    this.ShowDialog();
                }
            }, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Builds one date header plus one record button per stored request row. Headers are added
        /// whenever a row's start date differs from the previous row's, so the row order from
        /// getSokReqAll decides the grouping.
        /// </summary>
        private void getOldRec(string strDateInf = null)
        {
            string std_start = string.Empty;
            string std_end = string.Empty;
            // Rows whose Rem2 is null are skipped before idx is incremented, so idx counts only
            // rows that have stored data.
            DataTable dt = HT_BLL.BlobSync.getSokReqAll();
            int idx = 0;
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["Rem2"] == DBNull.Value) continue;
                idx++;
                string strSoc = HT_BLL.BlobSync.getSokReqRem2ByAutoID(Convert.ToInt64(dr["AutoID"].ToString()));
                DateTime dt_start = Convert.ToDateTime(dr["StartDateTime"].ToString());
                // The first 120 such rows, or 30 in test mode, are always kept. Later rows are
                // dropped when older than that many whole days; for example, row 121 started 200
                // days ago is dropped, while row 5 of the same age is kept.
                if (Test.isTestOn())
                {
                    if (idx > 30)
                    {
                        if ((DateTime.Now - dt_start).Days > 30) continue;
                    }
                }
                else
                {
                    if (idx > 120)
                    {
                        if ((DateTime.Now - dt_start).Days > 120) continue;
                    }
                }

                // strSoc holds the JSON for this row, read again by AutoID.
                SokRecButtonInfo sokData = JsonConvert.DeserializeObject<SokRecButtonInfo>(strSoc);
                // Empty stored JSON gives no record, so the row is skipped.
                if (sokData == null) continue;
                bool isTempBlob = false;
                // Removing the container URI leaves the path inside it; a path starting with
                // "/temp/" marks an upload to the temp blob. A record finished while not logged in
                // has no container URI and is not a temp upload.
                string pathInContainer = string.IsNullOrEmpty(sokData.blob_uri) ? string.Empty : sokData.blobUri.Replace(sokData.blob_uri, "");
                if (pathInContainer.StartsWith("/temp/"))
                {
                    isTempBlob = true;
                }

                // The local folders are rebuilt under ARFolder from the stored ClassID instead of
                // using the paths in the JSON.
                sokData.ActivityRecordFdr = Path.Combine(HiTeachEnvironment.ARFolder, sokData.ClassID);
                sokData.SokratesFdr = Path.Combine(HiTeachEnvironment.ARFolder, sokData.ClassID, "Sokrates");
                sokData.RecordFdr = Path.Combine(HiTeachEnvironment.ARFolder, sokData.ClassID, "Record");

                if (string.IsNullOrEmpty(sokData.ClassID)) continue;

                bool isSokReport = false;
                bool isSokOn = false;
                bool hasComment = false;
                string FiSokratesInfo = Path.Combine(sokData.ActivityRecordFdr, "Sokrates", "SokratesInfo.json");

                // Three status marks come from the stored record: a finished video, a comments
                // result of "success", and a non-empty report link. A report link switches the
                // button on.
                if (sokData.SokRecInfo != null)
                {
                    if (sokData.SokRecInfo.sokVideoInfo != null)
                        if (sokData.SokRecInfo.sokVideoInfo.SokVideoFin)
                            isSokOn = true;
                    if (sokData.SokRecInfo.allCommentsInf != null)
                        if (sokData.SokRecInfo.allCommentsInf.result == "success")
                            hasComment = true;
                    if (sokData.SokRecInfo.sokradeoInf != null)
                        if (!string.IsNullOrEmpty(sokData.SokRecInfo.sokradeoInf.sokradeoLink))
                            isSokReport = true;
                }

                DateTime dt_end = Convert.ToDateTime(dr["EndDateTime"].ToString());
                string strClassName = sokData.SokCourseName;
                string Classname = dr["ClassName"].ToString();
                string Actname = dr["ActivityName"].ToString();
                string HostDisplayName = dr["HostDisplayName"].ToString();
                // An empty course name in the record falls back to the row's ActivityName.
                if (string.IsNullOrEmpty(strClassName)) strClassName = Actname;

                std_start = dt_start.ToString(@"HH:mm");
                std_end   = dt_end.ToString(@"HH:mm");
                
                // Without a date argument, the first kept row adds its header and builds its
                // button with true. strDateInf is then set, so every later row takes the else
                // branch with false.
                if (string.IsNullOrEmpty(strDateInf))
                {
                    strDateInf = dt_start.ToString("yyyy/M/d");
                    var ucDateInfo = new ucSokDateInfo(dt_start.ToString("yyyy/M/d"));

                    stkPnlSocRec.Children.Add(ucDateInfo);


                    var ucSRB = new ucSokRecButton(true, sokUrl2Click, sokUrl2Click);

                    if (isSokReport) ucSRB.setSokOnOff(true);
                    else ucSRB.setSokOnOff(false);

                    ucSRB.Margin = new Thickness(0, 0, 0, 6);

                    if (!string.IsNullOrEmpty(strSoc))
                    {
                        ucSRB.setDetail(strClassName, Actname, Classname, HostDisplayName, sokData.teldadex_id, std_start, std_end);
                        ucSRB.SokRecBtnInfo = sokData;
                    }
                    else ucSRB.setDetail(strClassName + "X", Actname, Classname, HostDisplayName, sokData.teldadex_id, std_start, std_end);

                    stkPnlSocRec.Children.Add(ucSRB);

                    // The first argument is always false here; the video and comment marks come
                    // from the stored record.
                    ucSRB.setAthCheck(false, isSokOn, hasComment);

                    // The button's info is rebuilt from SokratesInfo.json in the local Sokrates
                    // folder, and a missing file gives an empty object.
                    ucSRB.sokInfo = constrToCls(ucSRB.sokInfo, FiSokratesInfo);
                    ucSRB.setUseTempBlob(isTempBlob);
                }
                else
                {
                    string strDate = dt_start.ToString("yyyy/M/d");
                    var ucDateInfo = new ucSokDateInfo(strDate);

                    // A header is added only when this row's date differs from the last one shown,
                    // so same-day rows share one header.
                    if (strDateInf != strDate)
                    {
                        stkPnlSocRec.Children.Add(ucDateInfo);
                        strDateInf = strDate;
                    }

                    var ucSRB = new ucSokRecButton(false, sokUrl2Click, sokUrl2Click);


                    if (isSokReport) ucSRB.setSokOnOff(true);
                    else ucSRB.setSokOnOff(false);

                    ucSRB.Margin = new Thickness(0, 0, 0, 6);

                    if (!string.IsNullOrEmpty(strSoc))
                    {
                        ucSRB.setDetail(strClassName, Actname, Classname, HostDisplayName, sokData.teldadex_id, std_start, std_end);
                        ucSRB.SokRecBtnInfo = sokData;
                    }
                    else ucSRB.setDetail(strClassName + "X", Actname, Classname, HostDisplayName, sokData.teldadex_id, std_start, std_end);

                    stkPnlSocRec.Children.Add(ucSRB);

                    ucSRB.setAthCheck(false, isSokOn, hasComment);
                    ucSRB.sokInfo = constrToCls(ucSRB.sokInfo, FiSokratesInfo);
                    ucSRB.setUseTempBlob(isTempBlob);
                }
            }
        }

        /// <summary>
        /// The incoming object is ignored and a new SokratesInfo is filled from the file. The file
        /// must hold a JSON object for Properties() to work.
        /// </summary>
        private SokratesInfo constrToCls(SokratesInfo sokInfo, string fiSokratesInfo)
        {
            sokInfo = new SokratesInfo();

            if (File.Exists(fiSokratesInfo))
            {
                string source = File.ReadAllText(fiSokratesInfo);
                dynamic json = JToken.Parse(source);

                // Property names must match exactly, including case. Only top-level scalar values
                // with non-empty text are copied, and only into string, int or long properties;
                // arrays, objects and other property types are skipped.
                foreach (var jsonProperty in json.Properties())
                {
                    foreach (PropertyInfo property in sokInfo.GetType().GetProperties())
                    {
                        if (property.Name == jsonProperty.Name)
                        {
                            JToken value = jsonProperty.Value;
                            if (value is JValue)
                            {
                                if (!string.IsNullOrEmpty(value.ToString()))
                                {
                                    // For example, {"name":"Math","grade":"3"} sets name to "Math"
                                    // and, if grade is an int, sets it to 3. Non-numeric text for
                                    // an int or long property makes Convert throw FormatException
                                    // out of this method.
                                    if (property.PropertyType == typeof(string)) property.SetValue(sokInfo, value.ToString());
                                    if (property.PropertyType == typeof(int)) property.SetValue(sokInfo, Convert.ToInt32(value.ToString()));
                                    if (property.PropertyType == typeof(long)) property.SetValue(sokInfo, Convert.ToInt64(value.ToString()));
                                }
                            }
                            break;
                        }
                    }
                }
            }
            return sokInfo;
        }
        #endregion

        #region icon event
        private void Icon_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void Icon_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion

        /// <summary>
        /// Close is cancelled by Window_Closing, so this only hides the window.
        /// </summary>
        private void TextBlockExit_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Unchecking hides the record-test button and clears isRecSok. BorderConfirm_MouseUp sets
        /// isRecSok again from the checkbox before starting.
        /// </summary>
        private void RecCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool isChecked = cbRecordVideo.IsChecked == true;
            if (isChecked)
            {
                bdrRecordTest.Visibility = Visibility.Visible;
                sokClassInfo.isRecSok = true;
            }
            else
            {
                bdrRecordTest.Visibility = Visibility.Hidden;
                sokClassInfo.isRecSok = false;
            }
        }

        private void BorderObservationSts_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            selObservationSts();
        }

        /// <summary>
        /// Restores the selected look on the status tab and shows either the running panel or the
        /// confirm panel, depending on whether an observation class is running.
        /// </summary>
        private void selObservationSts()
        {
            bdrObservationSts.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00AEFF");
            tbObservationSts.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#152F3E");
            bdrObservationList.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#373C45");
            tbObservationList.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#E7E7E7");

            gSts.Visibility = Visibility.Visible;
            gList.Visibility = Visibility.Hidden;
            showSokRunning(isSokClassBegin);
        }

        private void BorderObservationList_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            selObservationList();
        }

        /// <summary>
        /// GridConfirm is hidden as well, so the start button cannot be reached from the list tab.
        /// </summary>
        private void selObservationList()
        {
            bdrObservationSts.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#373C45");
            tbObservationSts.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#E7E7E7");
            bdrObservationList.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00AEFF");
            tbObservationList.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#152F3E");

            gSts.Visibility = Visibility.Hidden;
            gList.Visibility = Visibility.Visible;
            GridConfirm.Visibility = Visibility.Hidden;
        }

        private void BorderCancel_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Raises the test handler under a wait cover, then polls off the UI thread for a window
        /// titled "TestWindow". It checks up to 28 times at 250 ms, about 7 seconds, and stops
        /// early once the window is found.
        /// </summary>
        private async void BorderRecordTest_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SokRecTestStart != null)
            {

                uiLocker.showWaitCover(true, gridCover);
                SokRecTestStart(this, new RoutedEventArgs());

                await Task.Run(() => {
                    int idx = 0;
                    while (idx < 28)
                    {
                        if (User32.FindWindow(null, "TestWindow").ToInt32() > 0 )
                            return;
                        System.Threading.Thread.Sleep(250);
                        idx++;
                    }
                });

                // The window is hidden whether or not the test window appeared. H5RecordTestFinish
                // shows it again.
                this.Close();

                uiLocker.showWaitCover(false, gridCover);
            }
        }



        private void ButtonSokClear_Click(object sender, RoutedEventArgs e)
        {
            if (ClearSocrates != null) ClearSocrates(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Synchronous on the UI thread, and it shows the window modally, so the caller waits for
        /// the dialog. "CancelTest" keeps the previous device text.
        /// </summary>
        public void H5RecordTestFinish(string strDev)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (strDev != "CancelTest")
                {
                    tbRecordDev.Text = strDev;
                }
                this.ShowDialog();
            }, DispatcherPriority.ApplicationIdle);
            
        }

        private void BorderConfirm_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Starting needs a licence and no class already running. An exception here (a failed
            // roster read or start event) is shown in a message box and nothing starts.
            if (canSokClass)
            {
                if (!isClassBegin)
                {
                    try
                    {
                        // The client limit comes from agent_set0, or 0 when it is null. A null
                        // roster ends the click without a message.
                        IES5 ies5 = null;
                        if (Sokrates.agent_set0 != null) ies5 = new IES5(Sokrates.agent_set0.sn_clientmax);
                        else ies5 = new IES5(0);
                        var cl = ies5.getRoster();
                        if (cl != null)
                        {
                            // With recording on, the status string is cleared and the handler is
                            // raised. The loop then sleeps on the UI thread 300 ms at a time,
                            // breaking after the 11th sleep (about 3.3 seconds), so the handler
                            // must set HT5RecordStatusStr synchronously or from another thread.
                            if (cbRecordVideo.IsChecked == true)
                            {
                                Sokrates.HT5RecordStatusStr = string.Empty;
                                if (SokRecSts != null)
                                {
                                    SokRecSts(this, new RoutedEventArgs());
                                    int waitCount = 0;
                                    while (string.IsNullOrEmpty(Sokrates.HT5RecordStatusStr))
                                    {
                                        Thread.Sleep(300);
                                        waitCount++;
                                        if (waitCount > 10)
                                        {
                                            break;
                                        }
                                    }

                                    // Any value other than "0", including a string still empty
                                    // after the wait, shows a message and starts nothing.
                                    if (Sokrates.HT5RecordStatusStr != "0")
                                    {
                                        MessageBox.Show(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005924"));
                                        return;
                                    }
                                }
                            }

                            // The roster and the recording choice are stored on sokClassInfo
                            // before the start handler reads them.
                            sokClassInfo.ci = cl;

                            if (cbRecordVideo.IsChecked == true)
                                sokClassInfo.isRecSok = true;
                            else
                                sokClassInfo.isRecSok = false;

                            if (SokClassStart != null) SokClassStart(this, new RoutedEventArgs());
                            this.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
                else
                {
                    MessageBox.Show(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005853"));
                }
            }
        }

        private void bdrOpenStreamPlayer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Tools.OpenStreamPlayer();
        }

        private void BorderStopSok_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // stopSOK is queued with BeginInvoke, so it runs after the click's mouse handling
            // finishes.
            this.Dispatcher.BeginInvoke(() => {
                stopSOK();
            });
        }

        /// <summary>
        /// Acts only when the timer allows it after 3000 ms and a class is running. It does not
        /// clear isClassBegin itself; ClassFinished does that.
        /// </summary>
        private void stopSOK()
        {
            if (stopClickTimer.isElapsedOver(3000))
            {
                if (isClassBegin)
                {
                    if (SokClassStop != null) SokClassStop(this, new RoutedEventArgs());
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Builds the invitation text in a fixed order: header, optional school name, grade (combo
        /// index plus one), course name, teacher, a time line while running, the link, then the LAN
        /// address, code and PIN. The text is copied to the clipboard.
        /// </summary>
        private void GridCopyUrl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005826") + Environment.NewLine);
            sb.Append(Environment.NewLine);
            if (!string.IsNullOrEmpty(sokClassInfo.sn_shcool_name))
            {
                sb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005827") + sokClassInfo.sn_shcool_name + Environment.NewLine);
            }
            sb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005828") + (cboGrade.SelectedIndex + 1).ToString() + "年級" + Environment.NewLine);
            sb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005830") + tbSokCourseName.Text + Environment.NewLine);
            sb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005831") + HiTeachLink.ies5Infos.login_name + Environment.NewLine);
            // The time written is the current clock time when copied, not the recorded start time.
            if (isSokClassBegin)
                sb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005832") + DateTime.Now.ToString("yyyy-M-d HH:mm") + Environment.NewLine);
            sb.Append(Environment.NewLine + Environment.NewLine);
            sb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005833") + Environment.NewLine);
            sb.Append(sokClassInfo.SokratesUrl + Environment.NewLine);
            sb.Append(Environment.NewLine + Environment.NewLine);
            sb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005834") + Environment.NewLine);
            sb.Append("URL：" + tbSokratesUrl.Text + Environment.NewLine);
            sb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005835") + sokClassInfo.Code + Environment.NewLine);
            sb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005836") + sokClassInfo.Pin + Environment.NewLine);

            System.Windows.Clipboard.SetDataObject(sb.ToString());
            AutoClosingMessageBox.Show(strPastFinish, strWarnning, 2688);
        }

        /// <summary>
        /// Focuses the course name box and moves the caret to the end of its text.
        /// </summary>
        private void Grid_Edit_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            tbSokCourseName.Focus();
            tbSokCourseName.SelectionStart = tbSokCourseName.Text.Length;
        }

        /// <summary>
        /// Refreshes the QR code, PIN, code and address from sokClassInfo and rebuilds the licence
        /// marks. canSokClass is only ever set true here, and the confirm button's colour is left
        /// unchanged.
        /// </summary>
        public void updateInfo()
        {
            this.Dispatcher.Invoke(() =>
            {
                if (sokClassInfo.ImgBrushSokQrCode != null)
                    ImgBrushQrCodeBig.ImageSource = sokClassInfo.ImgBrushSokQrCode.ImageSource;
                tbPin.Text = sokClassInfo.Pin;
                tbCode.Text = sokClassInfo.Code;

                var util = new ToolLibUri(sokClassInfo.SokratesUrl);
                if (util.URLCreateResult == true)
                {
                    tbSokratesUrl.Text = util.getIP();
                }

                // The grids are cleared first so that repeated refreshes leave one mark per
                // licence rather than stacking them.
                gAuthorization1.Children.Clear();
                gAuthorization2.Children.Clear();
                gAuthorization3.Children.Clear();
                if (sokClassInfo.sokapp)
                {
                    var uic = new ucAuthorizationCheck(true);
                    gAuthorization1.Children.Add(uic);

                    cbRecordVideo.IsEnabled = true;
                    canSokClass = true;
                }

                if (sokClassInfo.sokvdo)
                {
                    var uic = new ucAuthorizationCheck(true);
                    gAuthorization2.Children.Add(uic);

                    cbRecordVideo.IsEnabled = true;
                    canSokClass = true;
                }

                if (sokClassInfo.ezs)
                {
                    var uic = new ucAuthorizationCheck(true);
                    gAuthorization3.Children.Add(uic);

                    canSokClass = true;
                }

                // Passing false refreshes the storage text without the auto-closing warning.
                showSpace(false);

            }, DispatcherPriority.ApplicationIdle);
        }


        /// <summary>
        /// Reloads the observation data and sets canSokClass from it: no study levels greys the
        /// start button and disables starting, even when a licence mark was just set above; study
        /// levels enable it again only with a licence flag. The API call blocks the UI thread.
        /// </summary>
        public void updateSchoolInfo()
        {

            // Everything runs synchronously on the UI thread, including the API call, so the
            // caller waits for the refresh.
            this.Dispatcher.Invoke(() =>
            {
                IES5LoginInfoChanged();

                // When not logged in, the API is not called and the previous shared ObsResult is
                // reused for the steps below.
                if (HiTeachLink.ConnectStatus.isIes5LoginSuccess())
                    CallObsAPI(HiTeachLink.ies5Infos.id_token, this.sokClassInfo.sn_shcool_id, HiTeachLink.ies5Infos.host_now);

                tbSchoolNameDesc.Text = sokClassInfo.sn_shcool_name;

                // Same mapping as in ConnectHiTeach5, and radios disabled here are not re-enabled.
                if (ObsResult.public_level == 1)
                {
                    RBChnnel.IsEnabled = false;
                    RBPlateform.IsEnabled = false;
                }
                else if (ObsResult.public_level == 2)
                {
                    RBPlateform.IsEnabled = false;
                    RBChnnel.IsChecked = true;
                }
                else if (ObsResult.public_level == 3)
                {
                    RBChnnel.IsChecked = true;
                }

                cboCatg.DisplayMemberPath = "name";
                cboCatg.SelectedValuePath = "id";
                cboCatg.ItemsSource = ObsResult.study_level;
                cboCatg.SelectedIndex = 0;

                cboSubject.DisplayMemberPath = "alias";
                cboSubject.SelectedValuePath = "id";
                cboSubject.ItemsSource = ObsResult.subjects;
                cboSubject.SelectedIndex = 0;

                if (sokClassInfo.ImgBrushSokQrCode != null)
                    ImgBrushQrCodeBig.ImageSource = sokClassInfo.ImgBrushSokQrCode.ImageSource;
                tbPin.Text = sokClassInfo.Pin;
                tbCode.Text = sokClassInfo.Code;

                var util = new ToolLibUri(sokClassInfo.SokratesUrl);
                if (util.URLCreateResult == true)
                {
                    tbSokratesUrl.Text = util.getIP();
                }

                // As in updateInfo, the marks are cleared before re-adding, so this method can be
                // called repeatedly.
                gAuthorization1.Children.Clear();
                gAuthorization2.Children.Clear();
                gAuthorization3.Children.Clear();
                if (sokClassInfo.sokapp)
                {
                    var uic = new ucAuthorizationCheck(true);
                    gAuthorization1.Children.Add(uic);

                    cbRecordVideo.IsEnabled = true;
                    canSokClass = true;
                }

                if (sokClassInfo.sokvdo)
                {
                    var uic = new ucAuthorizationCheck(true);
                    gAuthorization2.Children.Add(uic);

                    cbRecordVideo.IsEnabled = true;
                    canSokClass = true;
                }

                if (sokClassInfo.ezs)
                {
                    var uic = new ucAuthorizationCheck(true);
                    gAuthorization3.Children.Add(uic);

                    canSokClass = true;
                }

                showSpace(false);

                bool hasObsResult = false;
                if (ObsResult.study_level != null)
                {
                    if (ObsResult.study_level.Count > 0) hasObsResult = true;
                }

                if (!hasObsResult)
                {
                    canSokClass = false;
                    bdrConfirm.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#494c54");
                }
                else if (sokClassInfo.sokapp || sokClassInfo.sokvdo || sokClassInfo.ezs)
                {
                    canSokClass = true;
                    bdrConfirm.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00AEFF");
                    tbConfirm.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#152F3E");
                }

            }, DispatcherPriority.ApplicationIdle);
        }


        private void tbURL_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// 顯示社觀訪談情況
        /// </summary>
        /// <param name="SokRecBtnInfo"></param>
        public void browSokResult(SokRecButtonInfo SokRecBtnInfo)
        {
            var source = new CancellationTokenSource();
            var token = source.Token;

            // The stored report link must exist, because sokradeoInf is dereferenced directly. A
            // link that ToolLibUri cannot parse leaves the window as it is.
            var util = new ToolLibUri(SokRecBtnInfo.SokRecInfo.sokradeoInf.sokradeoLink);
            if (util.URLCreateResult == true)
            {
                var task = CoreService2.loginCode(HiTeachLink.ies5Infos.id_token, SokRecBtnInfo.cs2APIInfo, token);
                // Waits synchronously for a login code. A non-OK status shows the status code,
                // while an OK reply that carries an error does nothing.
                if (task.Result.StatusCode == HttpStatusCode.OK)
                {
                    if (string.IsNullOrEmpty(task.Result.error))
                    {
                        string strTicket = task.Result.code;
                        // The ticket is appended with "&", which presumes the stored link already
                        // has a query string. The window is hidden after the browser is asked to
                        // open it.
                        BrowserUtility.BrowUrl(SokRecBtnInfo.SokRecInfo.sokradeoInf.sokradeoLink + "&ticket=" + strTicket);
                        this.Close();
                    }
                }
                else MessageBox.Show(task.Result.StatusCode.ToString());
            }

        }
    }
}
