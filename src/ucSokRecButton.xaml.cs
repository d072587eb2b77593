/*
 * Drives one recorded class activity through a batch pipeline: an R analysis (Rsokrates, R2), a
 * video check (checkVideo or noVideo), a comment merge from blob storage (checkCommentsB), and
 * then, in JobProcess, an upload, a zip and a post through SokredeoAPI. startBatchJob starts this
 * on background tasks. JobProcess passes its gate only when the R, video and comment results in
 * SokRecBtnInfo.SokRecInfo are all set; otherwise it reschedules itself through CheckJobLoader up
 * to a limit. The fields step, batchCaller, BatchType, NoVideoMode, isAllDone and retryCount are
 * shared across threads, and UI changes go through Dispatcher.Invoke. Each pass ends by writing
 * SokRecBtnInfo back as JSON under its guid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using HT_ARM;

using Azure.Storage.Blobs;

using HT_Remote;
using gene;

using HT_BLL;

using Microsoft.Win32;

using Recorders_Tool;
using HT_Mate.Item;

namespace HT_Mate
{
    public partial class ucSokRecButton : UserControl
    {
        /// <summary>
        /// Handlers handed in by the two-handler constructor. sokUrl2Click is raised with an
        /// IES5BtnEventArgs tagged "SokBatDone" when a batch pass completes, and "Play" when the
        /// report is opened. Callers check it for null first, so with the single-argument
        /// constructor both stay null and those raises are skipped.
        /// </summary>
        private RoutedEventHandler sokUrl1Click;
        private RoutedEventHandler sokUrl2Click;

        /// <summary>
        /// Working folders that Rsokrates fills in and R2 reads later. rOutputFdr is where the R
        /// script writes its files, and diOutput wraps that same folder. SokratesResultsFdr is
        /// where results are copied, and rSrcFdr holds the error background images. R2 therefore
        /// has to run after Rsokrates has set them on the same control.
        /// </summary>
        private string rOutputFdr;
        private DirectoryInfo diOutput;
        private string SokratesResultsFdr;
        private string rSrcFdr;

        /// <summary>
        /// azureClient lists and reads single blobs for the comment merge, the upload check and the
        /// tree view; azureDataMove uploads the whole activity folder in Upload2Blob.
        /// </summary>
        private AzureClient azureClient = new AzureClient();
        private AzureDataMovement azureDataMove = new AzureDataMovement();

        /// <summary>
        /// startBatchJob sets 'A', which makes Rsokrates and checkCommentsB run on the calling
        /// thread and tick the check marks. The R icon click sets 'U', which makes them run on
        /// their own task and report through message boxes. The value stays until the other path
        /// sets it again.
        /// </summary>
        private char BatchType = 'A';  // A: Auto 'U': Manual  
        /// <summary>
        /// Public state shared with the owner: folders, blob uri and SAS, ClassID, request guid
        /// and, in SokRecInfo, the per-step results that JobProcess checks. The whole object is
        /// serialised to JSON and stored after each pass.
        /// </summary>
        public SokRecButtonInfo SokRecBtnInfo = new SokRecButtonInfo();

        // 系統檔名
        private string fdrSokratesResults = "SokratesResults";    //Sokrates 結果產生的資料夾
        /// <summary>
        /// Names used under SokratesFdr and on blob storage. fiSokAllComments is the JSON list that
        /// checkComments1 writes, and fiSokComments is matched as a suffix of blob names.
        /// fiSokratesRecords is copied into the R raw data folder under the name fiRawdata.
        /// fiMergePng is the image R2 writes into the results folder.
        /// </summary>
        private string fiSokAllComments = "SokratesAllComments.json";
        private string fiSokComments = "comments.json";
        private string fiSokratesRecords = "SokratesRecords.json";
        private string fiMergePng = "event.png";

        private string fiRawdata = "en8261.json";

        /// <summary>
        /// Names inside RecordFdr that checkVideo, noVideo and showErrRetry test. default.symbol
        /// puts the run into no-video mode, finish.symbol marks the video as complete, and
        /// .Recording.json describes the recording. The Process folder is counted for iActive
        /// recordings.
        /// </summary>
        private string RecordJson = ".Recording.json";
        private string drProcess = "Process";
        private string defaultSymbol = "default.symbol";
        private string finishSymbol = "finish.symbol";

        // Msg lbl
        private string strVideoLbl = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005837");
        /// <summary>
        /// Filled at construction and read again in UserControl_Loaded, so the text follows the
        /// language that is active when the control loads.
        /// </summary>
        private string strCommentLbl = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005838");
        private string strSokProgress1 = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005839");
        private string strSokProgress2 = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005840");
        private string strSokProgress3 = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005841");
        private string strSokProgressErr1 = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005910");

        /// <summary>
        /// Status words appended after each step name in the showErrRetry dialog, plus the message
        /// startBatchJob shows when the activity folders are not there.
        /// </summary>
        private string prcsStsFinish = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005913");    //完成
        private string prcsStsUnfinish = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005914");  //未完成
        private string prcsErrorFdrNotExist = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005915");

        /// <summary>
        /// Check marks for the R, video and comment steps. UserControl_Loaded places them into
        /// their grids, and each is ticked as its step succeeds in auto mode. setAthCheck can tick
        /// them before they are shown.
        /// </summary>
        private ucAuthorizationCheck athCheckC = new ucAuthorizationCheck(false);
        private ucAuthorizationCheck athCheckV = new ucAuthorizationCheck(false);
        private ucAuthorizationCheck athCheckR = new ucAuthorizationCheck(false);

        /// <summary>
        /// The owner must assign this before a batch runs: checkVideo and noVideo write its fields
        /// and save it as SokratesInfo.json in SokratesFdr.
        /// </summary>
        public SokratesInfo sokInfo = null;

        /// <summary>
        /// isSelRec picks the selection background; isSokOn dims the report button and decides
        /// whether the hand cursor appears over the icons.
        /// </summary>
        private bool isSelRec = false;
        private bool isSokOn = false;

        /// <summary>
        /// When set, checkCommentsB, Upload2Blob and checkUpload prefix their blob paths with
        /// BlobSyncHelper.tmpBlobFdr, and checkComments1 reads its name one path segment further
        /// along to match.
        /// </summary>
        private bool useTempBlob = false;
        public void setUseTempBlob(bool isUse)
        {
            useTempBlob = isUse;
        }
        /// <summary>
        /// batchCaller is "WinOBS" for the automatic start, which adds a pre-pass, or "SokRecBtn"
        /// for the dialog retry, which first runs videoRecovery. retryCount counts rescheduled
        /// JobProcess passes. CheckJobLoader raises it, checkVideo resets it while an iActive
        /// Process folder grows, and checkUpload pushes it past the limit when the blob check times
        /// out.
        /// </summary>
        private string batchCaller = string.Empty;
        private int retryCount = 0;

        /// <summary>
        /// 0 during the WinOBS pre-pass and again after a successful submission, 1 during the full
        /// pass. Only step 1 uploads to blob and only step 1 retries; callSokAPI sends "0" or "1"
        /// from it.
        /// </summary>
        private int step = 0;  // 0: 初始  1:全部有列入js
        /// <summary>
        /// Result of the current JobProcess pass. Besides JobProcess itself, checkUpload sets it to
        /// true once the video blob is found, which is how the video branch marks a pass done.
        /// </summary>
        private bool isAllDone = false;

        /// <summary>
        /// Parsed from the request row in JobProcess each time it passes its gate.
        /// </summary>
        private tActivityInfo aiT = null;
        private ies_set ies_set01 = null;
        private CoreService2Info cs2ApiInfo = null;

        /// <summary>
        /// True after noVideo, or when default.symbol exists. JobProcess then counts the pass done
        /// without checking the uploaded video. The full pass sets it back to false so that
        /// checkVideo decides anew.
        /// </summary>
        private bool NoVideoMode = false;

        /// <summary>
        /// Encoder name cached from .Recording.json; "iActive" makes checkVideo count files in the
        /// Process folder.
        /// </summary>
        private string encoderName = string.Empty;

        /// <summary>
        /// iProcessFiles is the largest file count seen in the Process folder. iCommentsCnt is the
        /// number of comments.json blobs met in the last merge, including those whose content was
        /// not a JSON array.
        /// </summary>
        private int iProcessFiles = 0;
        private int iCommentsCnt = 0;

        /// <summary>
        /// Fixed label text, readable by bindings once DataContext is this control.
        /// </summary>
        public string cbDontShowContent { get { return "不再顯示此訊息"; } }

        /// <summary>
        /// Leaves DataContext and both handlers unset.
        /// </summary>
        public ucSokRecButton(bool isSel)
        {
            InitializeComponent();
            this.isSelRec = isSel;
        }

        public ucSokRecButton(bool isSel, RoutedEventHandler Click2, RoutedEventHandler Click1)
        {
            InitializeComponent();
            this.isSelRec = isSel;
            this.sokUrl2Click = Click2;
            this.sokUrl1Click = Click1;

            // Lets bindings in the control's markup resolve against its own public members, such
            // as cbDontShowContent.
            this.DataContext = this;
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// For azure cloud
        /// Initial setting
        /// </summary>
        /// <param name="blob_uri"></param>
        /// <param name="blob_sas"></param>
        public void setBlobSas(string blob_uri, string blob_sas)
        {
            // Container uri and SAS used for every blob call. startBatchJob and the tree view
            // click may replace them with the logged-in account's current pair when the SAS has
            // expired.
            SokRecBtnInfo.blob_uri = blob_uri;
            SokRecBtnInfo.blob_sas = blob_sas;
        }

        /// <summary>
        /// For ucCheckItem
        /// </summary>
        /// <param name="SokClassName"></param>
        /// <param name="ActivityName"></param>
        /// <param name="ClassName"></param>
        /// <param name="TeacherName"></param>
        /// <param name="TeacherID"></param>
        /// <param name="StartTime"></param>
        /// <param name="FinTime"></param>
        public void setDetail(string SokClassName, string ActivityName, string ClassName, string TeacherName, string TeacherID, string StartTime, string FinTime)
        {
            // Only copies the texts to their TextBlocks; nothing here feeds the batch.
            this.tbSokCourseName.Text = SokClassName;
            this.tbClassName.Text = ClassName;
            this.tbCourseName.Text = ActivityName;
            this.tbTeacherName.Text = TeacherName;
            this.tbTeacherID.Text = TeacherID;
            this.tbStartTime.Text = StartTime;
            this.tbFinTime.Text = FinTime;
        }

        /// <summary>
        /// For ucCheckItem
        /// </summary>
        /// <param name="isSel"></param>
        public void setSelected(bool isSel)
        {
            // Uses the same colouring as UserControl_Loaded, so a change made after load shows at
            // once.
            isSelRec = isSel;

            if (isSelRec)
                this.bdrSeleRec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#DDDDDD");
            else
                this.bdrSeleRec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#4D5360");
        }

        /// <summary>
        /// ctor() or set it through this function.
        /// </summary>
        /// <param name="bR"></param>
        /// <param name="bV"></param>
        /// <param name="bC"></param>
        public void setAthCheck(bool bR, bool bV, bool bC)
        {
            // Only turns marks on; a false argument leaves a mark as it was.
            if (bR) this.athCheckR.setISChecked(true);
            if (bV) this.athCheckV.setISChecked(true);
            if (bC) this.athCheckC.setISChecked(true);
        }

        public void setSokOnOff(bool isTrue)
        {
            // Opacity 0.2 dims the report button; JobProcess raises it to 1 once the API returns a
            // link.
            this.isSokOn = isTrue;

            if(isTrue)
            {
                this.gSokBtn.Opacity = 1;
            }
            else
            {
                this.gSokBtn.Opacity = 0.2;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloaded here so the labels follow the language active at load time;
            // strSokProgressErr1 is replaced by fixed text.
            strVideoLbl = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005837");
            strCommentLbl = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005838");
            strSokProgress1 = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005839");
            strSokProgress2 = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005840");
            strSokProgress3 = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005841");
            strSokProgressErr1 = "Blob 金鑰已過期!";

            // This background follows isSokOn at load time only; setSokOnOff later changes the
            // button's opacity, not this colour.
            if (this.isSokOn)
                this.bdrSokRec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#4D5260");
            else
                this.bdrSokRec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#373C45");

            if (this.isSelRec)
                this.bdrSeleRec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#DDDDDD");
            else
                this.bdrSeleRec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#4D5360");

            // The check marks join the visual tree only here, so a tick set earlier becomes
            // visible from this point.
            this.athCheckR.VerticalAlignment = VerticalAlignment.Center;
            this.athCheckR.HorizontalAlignment = HorizontalAlignment.Center;
            this.gROutput.Children.Add(this.athCheckR);
            this.athCheckV.VerticalAlignment = VerticalAlignment.Center;
            this.athCheckV.HorizontalAlignment = HorizontalAlignment.Center;
            this.gVideo.Children.Add(this.athCheckV);
            this.athCheckC.VerticalAlignment = VerticalAlignment.Center;
            this.athCheckC.HorizontalAlignment = HorizontalAlignment.Center;
            this.gComments.Children.Add(this.athCheckC);

            this.tbVideoLbl.Text = this.strVideoLbl;
            this.tbCommentLbl.Text = this.strCommentLbl;
        }

        private void Icon_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only while the report button is on.
            if (isSokOn) this.Cursor = Cursors.Hand;
        }

        private void Icon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (isSokOn) this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Removes the ClassID from the shared WinObservation.RunningClassIDList when a batch ends,
        /// whether done or given up. An empty ClassID is ignored and not logged.
        /// </summary>
        private void delogBatchJob(string ClassID)
        {
            if (!string.IsNullOrEmpty(ClassID))
            {
                if (WinObservation.RunningClassIDList.Contains(ClassID))
                {
                    WinObservation.RunningClassIDList.Remove(ClassID);
                }

                writeTmpLog("clear startBatchJob running Log", "ClassID : " + ClassID);
            }
        }

        /// <summary>
        /// Adds the ClassID at most once, so the list marks which classes have a batch in progress.
        /// </summary>
        private void logBatchJob(string ClassID)
        {
            if (!string.IsNullOrEmpty(ClassID))
            {
                if (! WinObservation.RunningClassIDList.Contains(ClassID))
                {
                    WinObservation.RunningClassIDList.Add(ClassID);
                }

                writeTmpLog("startBatchJob running Log", "ClassID : " + ClassID);
            }
        }


        /// <summary>
        /// Starts a batch for this activity. It returns early when neither ActivityRecordFdr nor
        /// ARFolder\ClassID exists, or when the SAS is about to expire and cannot be renewed from
        /// the current login. Otherwise it marks the class as running, resets per-run state and
        /// queues two tasks: a pre-pass that does work only for the "WinOBS" caller, then the full
        /// pass as its continuation. The method returns as soon as the tasks are queued.
        /// </summary>
        public void startBatchJob(string caller)
        {
            if (!Directory.Exists(this.SokRecBtnInfo.ActivityRecordFdr))
            {
                string ClassFolder = Path.Combine(HiTeachEnvironment.ARFolder, this.SokRecBtnInfo.ClassID);
                if (!Directory.Exists(ClassFolder))
                {
                    MessageBox.Show(prcsErrorFdrNotExist );
                    return ;
                }
            }

            // The dialog retry first tries to restore a video or cover image that was not
            // produced; see videoRecovery.
            if (caller == "SokRecBtn")
            {
                this.videoRecovery();
            }

            // With under 20 seconds left, or the expiry already past, the SAS is renewed only when
            // this record belongs to the logged-in account (teldadex_id equals login_id).
            // isSokSchoolBlob is not involved; isSchoolBlob picks the school or teacher pair.
            // Example: an expiry 10 s away gives 10 < 20, so renewal is tried; a record of another
            // account shows the expired message and the batch does not start.
            DateTime? sasExpire = CoreService2.getSasExpire(this.SokRecBtnInfo.blob_sas);
            TimeSpan dts = (TimeSpan)(sasExpire - DateTime.Now);
            if (dts.TotalSeconds < 20)
            {
                bool isMyBlob = false;

                if (!string.IsNullOrEmpty(HiTeachLink.ies5Infos.login_id))
                    if (this.SokRecBtnInfo.teldadex_id == HiTeachLink.ies5Infos.login_id)
                    {
                        isMyBlob = true;
                        if (this.SokRecBtnInfo.isSchoolBlob)
                        {
                            this.SokRecBtnInfo.blob_uri = HiTeachLink.ies5Infos.school_uri;
                            this.SokRecBtnInfo.blob_sas = HiTeachLink.ies5Infos.school_sas;
                        }
                        else
                        {
                            this.SokRecBtnInfo.blob_uri = HiTeachLink.ies5Infos.teacher_uri;
                            this.SokRecBtnInfo.blob_sas = HiTeachLink.ies5Infos.teacher_sas;
                        }
                    }

                if (!isMyBlob)
                {
                    MessageBox.Show(this.SokRecBtnInfo.teldadex_id + " Blob SAS Expired!");
                    return ;
                }
            }
            
            // Logged before any work, so the class shows as running while both tasks are pending.
            this.logBatchJob(this.SokRecBtnInfo.ClassID);

            // A new run starts its retry budget at zero.
            this.retryCount = 0;
            this.batchCaller = caller;

            writeTmpLog("startBatchJob", "trigger by " + this.batchCaller);

            // Fresh result objects mean that no flag from an earlier run counts toward
            // JobProcess's gate; each step must succeed again in this run.
            this.SokRecBtnInfo.SokRecInfo = new SokratesRecInfo();
            this.SokRecBtnInfo.SokRecInfo.rRecInf = new SokRrecInfo();
            this.SokRecBtnInfo.SokRecInfo.sokVideoInfo = new SokVideoInfo();
            this.SokRecBtnInfo.SokRecInfo.allCommentsInf = new AllCommentsInfo();
            this.SokRecBtnInfo.SokRecInfo.sokradeoInf = new SokradeoInfo();


            // Auto mode: later steps run on the task's own thread and tick the check marks.
            BatchType = 'A';

            this.Dispatcher.Invoke(() =>
            {
                this.tmSpinner.Visibility = Visibility.Visible;

                this.tbSokProgress.Text = strSokProgress1;
                this.tbSokProgress.Visibility = Visibility.Visible;
            });

            // For "WinOBS" this is a quick pre-pass at step 0. It runs the R analysis, then
            // noVideo (which marks the video done without looking for it), then the comment merge
            // and JobProcess. JobProcess skips the upload and, with NoVideoMode set, can post the
            // zip with "0" right away. For any other caller the task body does nothing and the
            // continuation does all the work.
            Task task = Task.Factory.StartNew(() =>
            {
                if (this.batchCaller == "WinOBS")
                {
                    this.step = 0;
                    Rsokrates();
                    this.noVideo();
                    checkCommentsB();
                    this.JobProcess();

                    string resInfoStr = JsonConvert.SerializeObject(SokRecBtnInfo);
                    HT_BLL.BlobSync.updateSokReqRem2(SokRecBtnInfo.guid, resInfoStr);

                    System.Threading.Thread.Sleep(168);

                    // When the pre-pass got back an http link, the help adorner is shown for eight
                    // seconds and then hidden on the UI thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        if (!string.IsNullOrEmpty(SokRecBtnInfo.SokRecInfo.sokradeoInf.sokradeoLink))
                            if (SokRecBtnInfo.SokRecInfo.sokradeoInf.sokradeoLink.StartsWith("http"))
                            {
                                ProgLibUIControl.Adorners.SetIsVisible(this.lblHelp, true);

                                Task task2 = Task.Run(async () => await TaskTools.Delay(8000));
                                task2.ContinueWith((tsk)=>
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        ProgLibUIControl.Adorners.SetIsVisible(this.lblHelp, false);
                                    });
                                });
                            }
                    });
                }
            }).ContinueWith(q =>
            {
                // Full pass at step 1. NoVideoMode is cleared so that checkVideo, not the
                // pre-pass, decides whether the video is ready. The R and comment steps are
                // skipped when the pre-pass already set them to success.
                this.step = 1;
                this.NoVideoMode = false;

                this.Dispatcher.Invoke(() =>
                {
                    // The WinOBS full pass shows tmSpinner1 instead of tmSpinner; JobProcess and
                    // checkCommentsB make the same choice.
                    if (this.batchCaller == "WinOBS")
                    {
                        this.tmSpinner1.Visibility = Visibility.Visible;
                        this.tmSpinner.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.tmSpinner1.Visibility = Visibility.Hidden;
                        this.tmSpinner.Visibility = Visibility.Visible;
                    }

                    this.tbSokProgress.Text = strSokProgress1;
                    this.tbSokProgress.Visibility = Visibility.Visible;
                });
                
                //有可能跳過 (Manual mode)
                if (this.SokRecBtnInfo.SokRecInfo.rRecInf.result != "success") Rsokrates();

                // Always rechecked, because the pre-pass only assumed the video was done.
                this.checkVideo();

                //有可能跳過
                if (this.SokRecBtnInfo.SokRecInfo.allCommentsInf.result != "success") checkCommentsB();

                // If this pass is not done, JobProcess itself queues the retries.
                this.JobProcess();

                // Saved after JobProcess returns, which may be after it has already queued the
                // next pass.
                string resInfoStr = JsonConvert.SerializeObject(SokRecBtnInfo);
                HT_BLL.BlobSync.updateSokReqRem2(SokRecBtnInfo.guid, resInfoStr);
            });

        }

        /// <summary>
        /// One link of the retry chain. It waits one second on the calling thread, then runs
        /// JobProcess on a new task and raises retryCount after that call returns. That JobProcess
        /// may call back here, so each not-done pass queues the next one. The count for a pass is
        /// raised only after that pass has queued its successor.
        /// </summary>
        private void CheckJobLoader()
        {
            writeTmpLog("CheckJobLoader", "");
            System.Threading.Thread.Sleep(1000);
            
            Task task = Task.Factory.StartNew(() =>
            {
                this.JobProcess();
                this.retryCount++;
            });
        }
        
        /// <summary>
        /// Batch job 
        /// </summary>
        private void JobProcess()
        {
            // Runs one pass: behind the three-flag gate, it reads the request row, measures and
            // (at step 1) uploads the activity folder, and zips it. It then confirms the video
            // blob, unless in no-video mode, and posts the zip. A done pass notifies the owner and
            // clears the running entry. A not-done pass at step 1 rechecks the video and queues
            // another pass until retryCount reaches 120, then shows an error view.
            writeTmpLog("JobProcess", "step == " + this.step.ToString() + " flag :" + this.SokRecBtnInfo.SokRecInfo.rRecInf.result + ", " + SokRecBtnInfo.SokRecInfo.sokVideoInfo.SokVideoFin.ToString() + ", "
                                        + SokRecBtnInfo.SokRecInfo.allCommentsInf.result);

            this.Dispatcher.Invoke(() =>
            {
                if (this.step == 1 && this.batchCaller == "WinOBS")
                    this.tmSpinner1.Visibility = Visibility.Visible;
                else
                    this.tmSpinner.Visibility = Visibility.Visible;
            });

            // Reset before the gate. A pass can only become done when the R result is "success",
            // the video is finished and the comments result is "success". If any of these is not
            // met, nothing below the gate runs and, at step 1, the retry branch at the end takes
            // over.
            this.isAllDone = false;

            //Sok Rec lbl icon 必須是 success
            if (SokRecBtnInfo.SokRecInfo.rRecInf.result == "success")
                if (SokRecBtnInfo.SokRecInfo.sokVideoInfo.SokVideoFin)
                    if (SokRecBtnInfo.SokRecInfo.allCommentsInf.result == "success")
                    {
                        //先到資料庫取得請求的內容
                        //取出請求Blob SAS   Blob是班級的
                        DataTable dtk = HT_BLL.BlobSync.getSokReqByReqID(SokRecBtnInfo.guid);
                        // A missing request row for the guid also leaves the pass not done.
                        if (dtk.Rows.Count > 0)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                this.tbSokProgress.Text = strSokProgress2;
                            });

                            // Only the first row is used. ReqInfo holds a SyncInfo and
                            // ActivityInfoMain holds a tActivityInfo, both as JSON.
                            DataRow sel_req = dtk.Rows[0];
                            string Req = sel_req["ReqInfo"].ToString();
                            string atInfoStr = sel_req["ActivityInfoMain"].ToString();

                            this.aiT = JsonConvert.DeserializeObject<tActivityInfo>(atInfoStr);

                            // The nested settings are parsed only when their strings are present.
                            if (!string.IsNullOrEmpty(this.aiT.ies_setStr))
                                this.ies_set01 = JsonConvert.DeserializeObject<ies_set>(this.aiT.ies_setStr);

                            if (!string.IsNullOrEmpty(this.aiT.cs2ApiInfoStr))
                                this.cs2ApiInfo = JsonConvert.DeserializeObject<CoreService2Info>(this.aiT.cs2ApiInfoStr);

                            SyncInfo sync = JsonConvert.DeserializeObject<SyncInfo>(Req);

                            DateTime? blobSasExpireDT = CoreService2.getSasExpire(sync.blob_sas);
                            TimeSpan blobSasExpireDTS = (TimeSpan)(blobSasExpireDT - DateTime.Now);

                            //取出班級活動資料夾FolderPath
                            string FolderPath = SokRecBtnInfo.ActivityRecordFdr;

                            //計算上傳檔案大小
                            TimeSpan ts1 = new TimeSpan(DateTime.Now.Ticks);
                            // Total size of the activity folder, used for the upload percentage
                            // and the average speed.
                            long dirSize = SystemIO.CalculateDirectorySize(FolderPath);

                            //Upload
                            if(this.step == 1)
                                this.Upload2Blob(dirSize);

                            // Upload2Blob contains no await, so despite being declared async void
                            // it runs to the end before its call returns, and the time up to here
                            // covers the whole upload.
                            TimeSpan ts2 = new TimeSpan(DateTime.Now.Ticks);
                            // Megabytes divided by elapsed seconds; Duration keeps the interval
                            // positive. Example: 52,428,800 bytes in 10 s gives 50 MB / 10 s = 5
                            // MB/s. The interval also includes the size calculation; at step 0,
                            // with no upload, it is only that.
                            double AvgUlSpeed = (dirSize / (1024.0 * 1024.0)) / (ts1.Subtract(ts2).Duration()).TotalSeconds;

                            // The zip goes to the temp folder as <ClassID>.zip and doZip rebuilds
                            // it from scratch on every pass.
                            string zipFilPath = Path.Combine(Path.GetTempPath(), SokRecBtnInfo.ClassID + ".zip");

                            //Zip
                            bool isZipped = doZip(zipFilPath);
                        
                            // In no-video mode the pass counts as done without looking at blob
                            // storage. Otherwise only checkUpload can set isAllDone, by finding
                            // the uploaded video; it polls for up to 18 listings.
                            if (NoVideoMode) this.isAllDone = true;
                            else
                            {
                                //檢查Azure影片檔lbl
                                string md5 = string.Empty;
                                int retryTimes = 1;
                                bool IsBlobVideoFinExist = checkUpload(out md5, out retryTimes);
                                // The tooltip shows the video blob's MD5, the retryTimes value
                                // from checkUpload and the average upload speed. It also shows the
                                // seconds from the end of the upload until now, which include
                                // zipping and the blob check.
                                if (IsBlobVideoFinExist)
                                {
                                    TimeSpan ts3 = new TimeSpan(DateTime.Now.Ticks);
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        this.athCheckV.ToolTip = md5 + "(" + retryTimes.ToString() + ", "
                                                                    + AvgUlSpeed.ToString("N") + " MB/S, "
                                                                    + (ts2.Subtract(ts3).Duration()).TotalSeconds.ToString() + ")";
                                    });
                                }
                            }

                            // 檢查全部條件
                            // A zip that failed is not submitted: the pass stays not done.
                            if (!isZipped) this.isAllDone = false;
                            SokApiResult sokApiResult = null;
                            if (this.isAllDone)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    this.tbSokProgress.Text = strSokProgress3 + "2";
                                });

                                //post到Sokrates API
                                writeTmpLog("callSokAPI", "");
                                sokApiResult = callSokAPI(zipFilPath);
                                // A call that throws (network error, timeout) gives null: the pass
                                // is then not done, and the retry below sends it again.
                                this.isAllDone = sokApiResult != null;
                            }

                            if (this.isAllDone)
                            {
                                // The API's answer is copied into sokradeoInf. The message is kept
                                // only when no link came back, so a successful result leaves it
                                // empty.
                                this.SokRecBtnInfo.SokRecInfo.sokradeoInf.StatusCode = sokApiResult.StatusCode;
                                this.SokRecBtnInfo.SokRecInfo.sokradeoInf.result = sokApiResult.result;
                                this.SokRecBtnInfo.SokRecInfo.sokradeoInf.sokradeoLink = sokApiResult.sokradeoLink;
                                this.SokRecBtnInfo.SokRecInfo.sokradeoInf.error = sokApiResult.error;
                                if (string.IsNullOrEmpty(sokApiResult.sokradeoLink))
                                {
                                    this.SokRecBtnInfo.SokRecInfo.sokradeoInf.message = sokApiResult.message;
                                    writeTmpLog("callSokAPI fin.", "StatusCode" + sokApiResult.StatusCode.ToString() + ", message :" + sokApiResult.message + ", error :" + sokApiResult.error);
                                }
                                else
                                {
                                    this.SokRecBtnInfo.SokRecInfo.sokradeoInf.message = string.Empty;
                                    writeTmpLog("callSokAPI fin.", "sokradeoLink" + sokApiResult.sokradeoLink);
                                }

                                // 流程重入為0
                                this.step = 0;

                                // The report button gets full opacity only when a link exists; an
                                // answer without one keeps it dimmed.
                                this.Dispatcher.Invoke(() =>
                                {
                                    this.gSokBtn.Cursor = Cursors.Arrow;

                                    if (!string.IsNullOrEmpty(sokApiResult.sokradeoLink))
                                        this.gSokBtn.Opacity = 1;
                                });

                                string resInfoStr = JsonConvert.SerializeObject(SokRecBtnInfo);
                                HT_BLL.BlobSync.updateSokReqRem2(SokRecBtnInfo.guid, resInfoStr);
                            }
                        }
                    }

            // Clear batch job log
            if (this.isAllDone)
            {
                // Done: hides the spinners and any error view, tells the owner with "SokBatDone",
                // and clears the running-class entry.
                this.Dispatcher.Invoke(() =>
                {
                    this.gError.Visibility = Visibility.Collapsed;
                    this.tbSokProgress.Visibility = Visibility.Hidden;
                    this.tmSpinner.Visibility = Visibility.Hidden;
                    this.tmSpinner1.Visibility = Visibility.Hidden;



                    IES5BtnEventArgs IES5args = new IES5BtnEventArgs("SokBatDone");
                    if (sokUrl2Click != null) sokUrl2Click(this, IES5args);

                    ProgLibUIControl.Adorners.SetIsVisible(this.lblHelp, false);
                });

                this.delogBatchJob(this.SokRecBtnInfo.ClassID);
            }
            // Only the full pass (step 1) retries or gives up. A WinOBS pre-pass (step 0) that is
            // not done leaves that to the full pass that follows it, so one retry chain runs.
            else if (this.step == 1)
            {
                //連續20分鐘都未完成則停止重試
                if (retryCount < 120)
                {
                    // Rechecked before the next pass so that new marker files are picked up. For
                    // iActive recordings, a growing Process folder also resets retryCount, which
                    // keeps the chain going as long as files keep arriving.
                    checkVideo();

                    CheckJobLoader();

                    string resInfoStr = JsonConvert.SerializeObject(SokRecBtnInfo);
                    HT_BLL.BlobSync.updateSokReqRem2(SokRecBtnInfo.guid, resInfoStr);
                }
                else
                {
                    // Out of retries: an error view is shown, and clicking it opens the status
                    // dialog. The class then leaves the running list. A new ucError is added each
                    // time this branch runs.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.gError.Visibility = Visibility.Visible;
                        ucError ucError = new ucError(true);
                        this.gError.Children.Add(ucError);

                        this.tmSpinner.Visibility = Visibility.Hidden;
                        this.tmSpinner1.Visibility = Visibility.Hidden;

                        this.tbSokProgress.Text = "";

                        ProgLibUIControl.Adorners.SetIsVisible(this.lblHelp, false);
                    });
                    this.delogBatchJob(this.SokRecBtnInfo.ClassID);
                }
            }
        }

        /// <summary>
        /// Rebuilds the zip at zipFilPath from the activity folder. Any existing file is deleted
        /// first, so OpenOrCreate starts from an empty stream; zipsubdirR chooses the entries.
        /// </summary>
        private bool doZip( string zipFilPath  )
        {
            writeTmpLog("doZip", "");
            
            if (File.Exists(zipFilPath)) File.Delete(zipFilPath);

            string root_dir = SokRecBtnInfo.ActivityRecordFdr;

            // A zip failure is logged and returned, so JobProcess does not submit the file.
            try
            {
                using (FileStream fsOut = new FileStream(zipFilPath, FileMode.OpenOrCreate))  //zipFilename 存在時刪除，不存在時建立它
                {
                    using (ZipArchive zipArchive = new ZipArchive(fsOut, ZipArchiveMode.Update))
                    {
                        this.zipsubdirR(zipArchive, root_dir, root_dir);
                    }
                }

                HiTeachEnvironment.writeLog("doZip success.", "OBS.log");
                return true;
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("doZip fail, exception : " + ex.Message, "OBS.log");
                return false;
            }
        }

        /// <summary>
        /// 依deep 依順序搜尋子目錄建立zip檔
        /// </summary>
        /// <param name="archive"></param>
        /// <param name="root_dir"></param>
        /// <param name="now_dir"></param>
        private void zipsubdirR(ZipArchive archive, string root_dir, string now_dir)
        {
            // Recurses only into the subfolder whose full path equals SokratesFdr, and from there
            // into its SokratesResults folder when isSokRep is set; every other subfolder is
            // skipped. The comparison is an exact string match, so SokratesFdr must be a direct
            // child of ActivityRecordFdr, spelled as Directory.GetDirectories returns it.
            // Otherwise nothing under it is zipped.
            string[] subdirs = Directory.GetDirectories(now_dir);

            foreach (string subdir in subdirs)
            {
                bool isSubDirOK = false;

                if(subdir == SokRecBtnInfo.SokratesFdr)
                    isSubDirOK = true;

                if (subdir == Path.Combine(this.SokRecBtnInfo.SokratesFdr, this.fdrSokratesResults))
                {
                    if (this.SokRecBtnInfo.isSokRep)
                    {
                        isSubDirOK = true;
                        HiTeachEnvironment.writeLog(" SokRecBtnInfo.isSokRep :" + SokRecBtnInfo.isSokRep.ToString() + ", SokratesResults 加入 zip 檔中.", "OBS.log");
                    }
                    else
                    {
                        HiTeachEnvironment.writeLog(" SokRecBtnInfo.isSokRep :" + SokRecBtnInfo.isSokRep.ToString() + ", SokratesResults 刪除.", "OBS.log");
                    }
                }

                if (isSubDirOK == true)
                {
                    zipsubdirR(archive, root_dir, subdir);
                }
            }

            // In the root folder only Note.pdf is added, under its bare name; all other root files
            // are skipped.
            string[] files = Directory.GetFiles(now_dir);
            foreach (string file in files)
            {

                if (now_dir == root_dir)
                {
                    string NotePdfFile = Path.Combine(this.SokRecBtnInfo.ActivityRecordFdr, "Note.pdf");
                    if( file == NotePdfFile)
                    {
                        try
                        {
                            archive.CreateEntryFromFile(file, Path.GetFileName(file));
                            HiTeachEnvironment.writeLog("Zip add : " + file, "OBS.log");
                        }
                        catch
                        {
                            // A file that cannot be read fails the zip, so no incomplete archive
                            // is submitted.
                            throw;
                        }
                    }
                    else
                        continue;  //Root 底下的檔案不加入
                }
                else
                {
                    try
                    {
                        string entryname = "";
                        // The SokratesResults prefix is tested first, because those paths also
                        // start with SokratesFdr. Entry names use the fixed folder names, whatever
                        // SokratesFdr is called on disk. Example: if SokratesFdr is C:\AR\X\Sok,
                        // then C:\AR\X\Sok\a.json is stored as "Sokrates/a.json".
                        if (file.StartsWith(Path.Combine(this.SokRecBtnInfo.SokratesFdr, fdrSokratesResults)))
                            entryname = "Sokrates/SokratesResults";
                        else if (file.StartsWith(this.SokRecBtnInfo.SokratesFdr))
                            entryname = "Sokrates";

                        archive.CreateEntryFromFile(file, entryname + "/" + Path.GetFileName(file));
                        HiTeachEnvironment.writeLog("Zip add : " + file, "OBS.log");
                    }
                    catch
                    {
                        throw;
                    }
                }
                
            }
        }

        /// <summary>
        /// Posts the zip through SokredeoAPI.callSokVideoApi and blocks on the result. abbr is
        /// passed only for a school blob with a non-empty abbr, and an empty string otherwise. The
        /// fifth argument is "0" during the pre-pass and "1" otherwise. Any exception, including
        /// one raised inside the task and surfaced by Result as an AggregateException, is logged
        /// and turns into null, which JobProcess treats as not done.
        /// </summary>
        private SokApiResult callSokAPI( string zipFilPath )
        {
            try
            {
                CancellationTokenSource cancelTest = new CancellationTokenSource();

                Task<SokApiResult> SokInsertTask = null;

                if ((this.SokRecBtnInfo.isSchoolBlob == true) && (!string.IsNullOrEmpty(this.SokRecBtnInfo.abbr)))
                {
                    if (step == 0)
                        SokInsertTask = SokredeoAPI.callSokVideoApi(this.SokRecBtnInfo.id_token, 
                                                        this.SokRecBtnInfo.abbr,
                                                        this.SokRecBtnInfo.blobUri, //主blob
                                                        zipFilPath,
                                                        "0", this.SokRecBtnInfo.cs2APIInfo,
                                                        cancelTest.Token);
                    else
                        SokInsertTask = SokredeoAPI.callSokVideoApi(this.SokRecBtnInfo.id_token,
                                                        this.SokRecBtnInfo.abbr,
                                                        this.SokRecBtnInfo.blobUri, //主blob
                                                        zipFilPath,
                                                        "1", this.SokRecBtnInfo.cs2APIInfo,
                                                        cancelTest.Token);
                }
                else
                {
                    if (step == 0)
                        SokInsertTask = SokredeoAPI.callSokVideoApi(this.SokRecBtnInfo.id_token, "",
                                                        this.SokRecBtnInfo.blobUri, //主blob
                                                        zipFilPath,
                                                        "0", this.SokRecBtnInfo.cs2APIInfo,
                                                        cancelTest.Token);
                    else
                        SokInsertTask = SokredeoAPI.callSokVideoApi(this.SokRecBtnInfo.id_token, "",
                                                        this.SokRecBtnInfo.blobUri, //主blob
                                                        zipFilPath,
                                                        "1", this.SokRecBtnInfo.cs2APIInfo,
                                                        cancelTest.Token);
                }

                //分析結果
                HiTeachEnvironment.writeLog("callSokAPI success, Result : " + SokInsertTask.Result.StatusCode.ToString()
                                            + " : " + SokInsertTask.Result.sokradeoLink, "OBS.log");

                return SokInsertTask.Result;
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("callSokAPI fail, exception : " + ex.Message, "OBS.log");

                return null;
            }
        }

        /// <summary>
        /// Manual R run from the icon. It switches BatchType to 'U', so Rsokrates runs the script
        /// on its own task and reports through a message box. BatchType stays 'U' until
        /// startBatchJob sets it back. Results go into SokRecBtnInfo.SokRecInfo.rRecInf, which
        /// startBatchJob creates.
        /// </summary>
        private void ROutput_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BatchType = 'U';

            this.tmSpinner.Visibility = Visibility.Visible;
            Rsokrates();
        }
        
        /// <summary>
        /// Sokrates
        /// 正式執行時由 startBatchJob() 背景呼叫
        /// 手動執行時時，人工呼叫。
        /// 在背景內ucSokRecButton的R狀態必須為true
        /// 前景人工手動執行。
        /// </summary>
        private void Rsokrates(bool isTest = false)
        {
            // When no report is wanted (isSokRep false), the R step is marked success without
            // running anything. Otherwise it prepares the R inputs, clears old output, runs the
            // script through Sokrates.run_Rscript and hands the text output to R2. If the R root
            // folder does not exist, it shows an error mark and leaves the result unset. The retry
            // passes do not call it again, so the gate in JobProcess stays closed for them.
            writeTmpLog("Rsokrates", "SokRecBtnInfo.isSokRep : " + SokRecBtnInfo.isSokRep.ToString());

            if (!SokRecBtnInfo.isSokRep)
            {
                SokRecBtnInfo.SokRecInfo.rRecInf.result = "success";

                //略過 mv_Rst.dll 直接通過
                return;
            }

            // Relative paths resolve against the process's current directory.
            string ext_k = ".\\Rst.dll";

            string srcFdr = "src" + SokRecBtnInfo.ClassID;

            // Built by plain string joining, so the folder text returned by getRsrcFdr is followed
            // directly by ClassID.
            rSrcFdr = Sokrates.getRsrcFdr() + SokRecBtnInfo.ClassID;

            string extractPath = ".\\RESTfulTest\\" + srcFdr;

            rOutputFdr = Sokrates.getRouputFdr();
            string rRootFdr = Sokrates.getRFdr();

            if (!Directory.Exists(rRootFdr))
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.gROutput.Children.Remove(this.athCheckR);
                    ucError ucError = new ucError(true);
                    ucError.VerticalAlignment = VerticalAlignment.Bottom;
                    ucError.HorizontalAlignment = HorizontalAlignment.Center;
                    gROutput.Children.Add(ucError);

                    this.tmSpinner.Visibility = Visibility.Hidden;
                    this.tmSpinner1.Visibility = Visibility.Hidden;
                });
            }
            else
            {
                //刪除舊資料
                SystemIO.delDirAndFiles(extractPath);

                // The per-class extract folder has just been cleared. Rst.dll is decrypted into
                // RstDe.ncz there, and that archive is extracted into the same folder.
                if (!Directory.Exists(extractPath)) Directory.CreateDirectory(extractPath);
                string DecPath = extractPath + "\\RstDe.ncz";
                ToolLibDesCrypt.DecryptFile(ext_k, DecPath);

                ZipFile.ExtractToDirectory(DecPath, extractPath);

                //取 Records.json 放入 Rdata
                if (isTest)
                {
                    // Test mode takes en8261.json from the class source folder instead of the
                    // activity's records.
                    string rawdataPath = Path.Combine(rSrcFdr, "en8261.json");
                    FileInfo sysRst = new FileInfo(rawdataPath);
                    string rawDataPath = Sokrates.getRrawdataFdr();
                    string rstFile = Path.Combine(rawDataPath, fiRawdata);
                    sysRst.CopyTo(rstFile, true);      //DATA
                }
                else
                {
                    // FileInfo.CopyTo throws if SokratesRecords.json is not there, and that
                    // exception leaves Rsokrates. The copy overwrites the raw data file from any
                    // earlier run.
                    string recrodsPath = Path.Combine(SokRecBtnInfo.SokratesFdr, fiSokratesRecords);
                    FileInfo sysRst = new FileInfo(recrodsPath);
                    string rawDataPath = Sokrates.getRrawdataFdr();
                    string rstFile = Path.Combine(rawDataPath, fiRawdata);
                    
                    sysRst.CopyTo(rstFile, true);      //DATA
                }
                    

                //建立結果資料夾
                SokratesResultsFdr = Path.Combine(SokRecBtnInfo.SokratesFdr, fdrSokratesResults);
                if (!Directory.Exists(SokratesResultsFdr)) Directory.CreateDirectory(SokratesResultsFdr);

                //刪除舊結果
                diOutput = new DirectoryInfo(rOutputFdr);
                // Old R output is cleared, so R2 never merges images from an earlier run.
                SystemIO.delFilesOfDir(rOutputFdr);

                string rult = string.Empty;

                // Auto mode waits for the script on this thread. Manual mode runs it on a task,
                // and the continuation calls R2 even if run_Rscript threw. In that case rult is
                // still empty and R2 records "fail" with "-111".
                if (this.BatchType == 'A')
                {
                    rult = Sokrates.run_Rscript(srcFdr, "0");

                    HiTeachEnvironment.writeLog("run_Rscript rult :" + rult, "OBS.log");

                    R2(isTest, rult, extractPath);
                }
                else
                {
                    Task tsk = Task.Factory.StartNew(() =>
                    {
                        rult = Sokrates.run_Rscript(srcFdr, "0");
                    }).ContinueWith((q)=>
                    {
                        HiTeachEnvironment.writeLog("run_Rscript rult :" + rult, "OBS.log");

                        R2(isTest, rult, extractPath);
                    });
                }
            }
        }

        /// <summary>
        /// Deletes only the files directly inside extractPath before calling Directory.Delete,
        /// which is not recursive and throws if any subfolder remains.
        /// </summary>
        private void delRsrc( string extractPath )
        {
            if (Directory.Exists(extractPath))
            {
                DirectoryInfo deltmpfdr = new DirectoryInfo(extractPath);
                foreach (var p in deltmpfdr.GetFiles())
                {
                    p.Delete();
                }
                Directory.Delete(extractPath);
            }
        }

        /// <summary>
        /// Reads the R output line by line and records the outcome in rRecInf. A line starting with
        /// "[1] \"P99: OK" sets isFinish, and one starting with "[1] \"P24: FINISH" sets isSuccess.
        /// For E01 to E03 lines, the last such code and its line are kept. With both markers a
        /// merged chart image is built. With only P99 an error image is drawn, and the step still
        /// counts as success with the code stored. Any other case outside test mode ends as "fail".
        /// </summary>
        private void R2(bool isTest, string rult, string extractPath )
        {
            // Split on Environment.NewLine, which is "\r\n" on Windows. Output using bare "\n"
            // would stay one item, and only its first line could match a marker.
            string[] split = rult.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            bool isSuccess = false;
            bool isFinish = false;
            string errString = "???";
            string errorCode = string.Empty;
            foreach (string item in split)
            {
                if (item.StartsWith("[1] \"P99: OK")) isFinish = true;
                if (item.StartsWith("[1] \"P24: FINISH")) isSuccess = true;
                if (item.StartsWith("[1] \"E01: ")) { errorCode = "E01"; errString = item; }
                if (item.StartsWith("[1] \"E02: ")) { errorCode = "E02"; errString = item; }
                if (item.StartsWith("[1] \"E03: ")) { errorCode = "E03"; errString = item; }
            }

            // Neither marker and no error line means the script stopped early: the result becomes
            // "fail" with "-111", and the method returns before the extract folder is deleted.
            // With an error line but no marker it falls through, and outside test mode it ends as
            // "fail" with "-1".
            if((isFinish | isSuccess)  )
            {
                //执行完成
            }
            else
            {
                HiTeachEnvironment.writeLog("run_Rscript error : 'P99: OK' || 'P24: FINISH' Not found!", "OBS.log");

                //執行中被關掉的情況
                if(errString == "???" && errorCode == string.Empty )
                {
                    this.SokRecBtnInfo.SokRecInfo.rRecInf.result = "fail";
                    this.SokRecBtnInfo.SokRecInfo.rRecInf.errorCode = "-111";
                    this.SokRecBtnInfo.SokRecInfo.rRecInf.errorMsg = "Fail to run Sok.";
                    return;
                }
            }

            // Test mode only reports through a message box and stores no result.
            if (isTest)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.tmSpinner.Visibility = Visibility.Hidden;
                    if (isFinish) //有FINISH
                    {
                        if (isSuccess) //成功
                            MessageBox.Show("R Test finish, result : Success");
                        else
                            MessageBox.Show("R Test finish, result : " + errorCode);
                    }
                    else
                    {
                        MessageBox.Show("R Test finish, result : Fail");
                    }
                });

            }
            else
            {
                // isSuccess without isFinish also lands in the "fail" / "-1" branch.
                if (isFinish)
                {
                    if (isSuccess)
                    {
                        // Seven chart images from the R output folder. Any one that is absent is
                        // left out of the merge, but freq.png must exist, because its pixel size
                        // sets the tile size for all of them.
                        string fiFreq = Path.Combine(this.rOutputFdr, "freq.png");
                        string fiTime = Path.Combine(this.rOutputFdr, "time.png");
                        string fiP4 = Path.Combine(this.rOutputFdr, "p4.png");
                        string fiP5 = Path.Combine(this.rOutputFdr, "p5.png");
                        string fiP6 = Path.Combine(this.rOutputFdr, "p6.png");
                        string fiP3 = Path.Combine(this.rOutputFdr, "p3.png");
                        string fiPl = Path.Combine(this.rOutputFdr, "pl.png");

                        BitmapFrame imgFreq = null;
                        BitmapFrame imgTime = null;
                        BitmapFrame imgP4 = null;
                        BitmapFrame imgP5 = null;
                        BitmapFrame imgP6 = null;
                        BitmapFrame imgP3 = null;
                        BitmapFrame imgPl = null;

                        if (File.Exists(fiFreq)) imgFreq = BitmapDecoder.Create(new Uri(fiFreq), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                        if (File.Exists(fiTime)) imgTime = BitmapDecoder.Create(new Uri(fiTime), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                        if (File.Exists(fiP4)) imgP4 = BitmapDecoder.Create(new Uri(fiP4), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                        if (File.Exists(fiP5)) imgP5 = BitmapDecoder.Create(new Uri(fiP5), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                        if (File.Exists(fiP6)) imgP6 = BitmapDecoder.Create(new Uri(fiP6), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                        if (File.Exists(fiP3)) imgP3 = BitmapDecoder.Create(new Uri(fiP3), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                        if (File.Exists(fiPl)) imgPl = BitmapDecoder.Create(new Uri(fiPl), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];

                        int tileWidth = imgFreq.PixelWidth;
                        int tileHeight = imgFreq.PixelHeight;

                        // The layout is five tiles across and two down. The first row holds freq,
                        // time, p4, p5 and p6; on the second row p3 is stretched over four tiles
                        // and pl sits in the fifth column. Example: 480 by 360 tiles give a 2400
                        // by 720 image, with p3 at (0, 360) sized 1920 by 360 and pl at (1920,
                        // 360).
                        DrawingVisual drawingVisual = new DrawingVisual();
                        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                        {
                            if (imgFreq != null) drawingContext.DrawImage(imgFreq, new Rect(0, 0, tileWidth, tileHeight));
                            if (imgTime != null) drawingContext.DrawImage(imgTime, new Rect(tileWidth, 0, tileWidth, tileHeight));
                            if (imgP4 != null) drawingContext.DrawImage(imgP4, new Rect(tileWidth * 2, 0, tileWidth, tileHeight));
                            if (imgP5 != null) drawingContext.DrawImage(imgP5, new Rect(tileWidth * 3, 0, tileWidth, tileHeight));
                            if (imgP6 != null) drawingContext.DrawImage(imgP6, new Rect(tileWidth * 4, 0, tileWidth, tileHeight));
                            if (imgP3 != null) drawingContext.DrawImage(imgP3, new Rect(0, tileHeight, tileWidth * 4, tileHeight));
                            if (imgPl != null) drawingContext.DrawImage(imgPl, new Rect(tileWidth * 4, tileHeight, tileWidth, tileHeight));
                        }

                        int actualWidth = tileWidth * 5;
                        int actualHeight = tileHeight * 2;

                        // At 96 DPI one device-independent unit is one pixel, so the Rect values
                        // above are pixel positions.
                        RenderTargetBitmap renderTarget = new RenderTargetBitmap(actualWidth, actualHeight, 96, 96, PixelFormats.Pbgra32);
                        renderTarget.Render(drawingVisual);

                        PngBitmapEncoder pngImage = new PngBitmapEncoder();
                        pngImage.Frames.Add(BitmapFrame.Create(renderTarget));

                        // Written as event.png in the results folder, replacing any earlier one.
                        using (Stream stream = File.Create(
                                                Path.Combine(
                                                    Path.Combine(SokratesResultsFdr, fiMergePng)
                                                )))
                        {
                            pngImage.Save(stream);
                        }

                        //複製所有結果檔到資料夾
                        FileInfo[] fileResults = diOutput.GetFiles();
                        // Every R output file is copied beside it, overwriting older copies.
                        foreach (FileInfo fileTmp in fileResults)
                        {
                            fileTmp.CopyTo(Path.Combine(SokratesResultsFdr, fileTmp.Name), true);
                        }

                        this.Dispatcher.Invoke(() =>
                        {
                            this.tmSpinner.Visibility = Visibility.Hidden;
                            this.tmSpinner1.Visibility = Visibility.Hidden;

                            // Auto mode ticks the R mark; manual mode reports with a message box.
                            if (BatchType == 'A')
                            {
                                this.athCheckR.setISChecked(true);
                            }
                            else
                            {
                                MessageBox.Show("Sokrates run finish, result : success.");
                            }
                        });

                        this.SokRecBtnInfo.SokRecInfo.rRecInf.result = "success";
                        this.SokRecBtnInfo.SokRecInfo.rRecInf.errorCode = string.Empty;
                        this.SokRecBtnInfo.SokRecInfo.rRecInf.errorMsg = string.Empty;
                    }

                    else //Finish but not success
                    {
                        // The text's x position depends on the error code, with 700 for an unknown
                        // or empty code; the y position is fixed below.
                        double textX = 700;

                        switch (errorCode)
                        {
                            case "E01":
                                textX = 1100;
                                break;
                            case "E02":
                                textX = 700;
                                break;
                            case "E03":
                                textX = 1050;
                                break;
                        }

                        string rsPath = string.Empty;
                        // Only zh-TW, zh-CN and en-US have a background image. Any other
                        // language takes the zh-TW one, as run_Rscript runs the script in zh-TW.
                        switch (HiTeachEnvironment.Lang)
                        {
                            case "zh-TW":
                            default:
                                rsPath = Path.Combine(this.rSrcFdr, "eeeTW.png");
                                break;
                            case "zh-CN":
                                rsPath = Path.Combine(this.rSrcFdr, "eeeCN.png");

                                break;
                            case "en-US":
                                rsPath = Path.Combine(this.rSrcFdr, "eeeEN.png");

                                break;
                        }

                        BitmapFrame source = null;
                        // The background image must exist, since its pixel size is read next and
                        // sets the output size.
                        if (File.Exists(rsPath)) source = BitmapDecoder.Create(new Uri(rsPath), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                        int pixelWidth = source.PixelWidth;
                        int pixelHeight = source.PixelHeight;

                        DrawingVisual drawingVisual = new DrawingVisual();
                        // For a language other than the three handled, getSokMLErrStr returns an
                        // empty string, so the zh-TW background is drawn with no message.
                        string detailstr = this.getSokMLErrStr(errorCode, HiTeachEnvironment.Lang);
                        FormattedText formattedText =
						new FormattedText(
							detailstr,
							System.Globalization.CultureInfo.GetCultureInfo("zh-TW"),
							FlowDirection.LeftToRight,
							new Typeface(new System.Windows.Media.FontFamily("JhengHei"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
							72,
							Brushes.Black,
							VisualTreeHelper.GetDpi(this).PixelsPerDip);
                        // The text is created at size 72; this sets the whole text to 96.
                        formattedText.SetFontSize(96);

                        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                        {
                            if (source != null)
                                drawingContext.DrawImage(
                                    source,
                                    new Rect(0, 0, pixelWidth, pixelHeight));
                            drawingContext.DrawText(formattedText, new System.Windows.Point(textX, 1760));
                        }

                        RenderTargetBitmap renderTargetBitmap =
                            new RenderTargetBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32);
                        renderTargetBitmap.Render(drawingVisual);

                        PngBitmapEncoder pngImage = new PngBitmapEncoder();
                        pngImage.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                        using (Stream stream =
                                    File.Create(
                                            Path.Combine(
                                                Path.Combine(SokratesResultsFdr, fiMergePng)
                                                )))
                        {
                            pngImage.Save(stream);
                        }

                        //複製所有結果檔到資料夾
                        FileInfo[] fileResults = diOutput.GetFiles();
                        foreach (FileInfo fileTmp in fileResults)
                        {
                            fileTmp.CopyTo(Path.Combine(SokratesResultsFdr, fileTmp.Name), true);
                        }

                        this.Dispatcher.Invoke(() =>
                        {
                            this.tmSpinner.Visibility = Visibility.Hidden;
                            this.tmSpinner1.Visibility = Visibility.Hidden;
                            if (BatchType == 'A')
                            {
                                this.athCheckR.setISChecked(true);
                            }
                            else
                            {
                                // This already runs on the dispatcher thread, so the inner Invoke
                                // runs the message box directly.
                                this.Dispatcher.Invoke(() =>
                                {
                                    MessageBox.Show("Sokrates run finish, result : error (" + errString + ")");
                                });
                            }

                        });
                        // An E code still counts as success for the R step, so JobProcess goes on
                        // with the error image in the results folder. The code and its line are
                        // kept in the record.
                        this.SokRecBtnInfo.SokRecInfo.rRecInf.result = "success";
                        this.SokRecBtnInfo.SokRecInfo.rRecInf.errorCode = errorCode;
                        this.SokRecBtnInfo.SokRecInfo.rRecInf.errorMsg = errString;
                    }

                }
                else
                {
                    this.SokRecBtnInfo.SokRecInfo.rRecInf.result = "fail";
                    this.SokRecBtnInfo.SokRecInfo.rRecInf.errorCode = "-1";
                    this.SokRecBtnInfo.SokRecInfo.rRecInf.errorMsg = "Fail to run Sok.";
                }

                writeTmpLog("R2 fin.", "result " + this.SokRecBtnInfo.SokRecInfo.rRecInf.result.ToString());
            }

            // The extract folder is removed on every path that reaches here; the early "-111"
            // return skips it.
            SystemIO.delDirAndFiles(extractPath);
        }

        /// <summary>
        /// for error return (zh-TW, zh-CN, en-US) 
        /// </summary>
        /// <param name="errCode"></param>
        /// <param name="Lang"></param>
        /// <returns></returns>
        public string getSokMLErrStr( string errCode, string Lang)
        {
            // Returns the message for E01, E02 or E03 in zh-TW, zh-CN or en-US; any other code or
            // language gives an empty string.
            string strMLstr_005925 = "蘇格拉底數據檔可能遺失，請聯絡技術人員";
            string strMLstr_005926 = "本節課沒有採集到足夠可用的互動數據，老師可嘗試使用其他互動性較高的工具";
            string strMLstr_005927 = "蘇格拉底數據檔可能內容有誤，請聯絡技術人員";
            string strMLstr_005928 = "苏格拉底数据档可能遗失，请联络技术人员";
            string strMLstr_005929 = "本节课没有采集到足够可用的互动数据，老师可尝试使用其他互动性较高的工具";
            string strMLstr_005930 = "苏格拉底数据档可能内容有误，请联络技术人员";
            string strMLstr_005931 = "Data file is missing! Please contact technical support.";
            string strMLstr_005932 = "We cannot generate a Sokrates report owing to a lack of sufficient interaction data.\nPlease try other interaction tools.";
            string strMLstr_005933 = "Data may be invalid! Please contact technical support.";

            #region get multilang string
            string retErrorCode = string.Empty;
            switch (errCode)
            {
                case "E01":
                    switch (Lang)
                    {
                        case "zh-TW":
                            retErrorCode = strMLstr_005925;
                            break;
                        case "zh-CN":
                            retErrorCode = strMLstr_005928;
                            break;
                        case "en-US":
                            retErrorCode = strMLstr_005931;
                            break;
                    }
                    break;
                case "E02":
                    switch (Lang)
                    {
                        case "zh-TW":
                            retErrorCode = strMLstr_005926;
                            break;
                        case "zh-CN":
                            retErrorCode = strMLstr_005929;
                            break;
                        case "en-US":
                            retErrorCode = strMLstr_005932;
                            break;
                    }
                    break;
                case "E03":
                    switch (Lang)
                    {
                        case "zh-TW":
                            retErrorCode = strMLstr_005927;
                            break;
                        case "zh-CN":
                            retErrorCode = strMLstr_005930;
                            break;
                        case "en-US":
                            retErrorCode = strMLstr_005933;
                            break;
                    }
                    break;
            }

            return retErrorCode;
            #endregion
        }

        private void Video_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// check video and check Blob exist (on local)
        /// </summary>
        private void checkVideo()
        {
            // Decides whether the video is ready and fills sokInfo. default.symbol means no video:
            // the video counts as finished and sokInfo is cleared of video data. Otherwise the
            // whole check runs on the dispatcher thread. In auto mode finish.symbol ticks the
            // mark, and for iActive recordings the Process folder is counted; in manual mode a
            // message box reports the result. Once the video is finished and .Recording.json
            // exists, sokInfo is filled from it and saved.
            string fiRecordVideoJson = Path.Combine(SokRecBtnInfo.RecordFdr, RecordJson); //錄影資訊
            string dirProcess = Path.Combine(SokRecBtnInfo.RecordFdr, drProcess);
            string fiVideoDefault = Path.Combine(SokRecBtnInfo.RecordFdr, defaultSymbol); // 原本的標記檔名
            string fiVideoFinishi = Path.Combine(SokRecBtnInfo.RecordFdr, finishSymbol);  //20.01.12 新增的標記檔名
            
            // Cleared first, so only a marker found now can set it.
            SokRecBtnInfo.SokRecInfo.sokVideoInfo.SokVideoFin = false;

            if (File.Exists(fiVideoDefault)) // default symbol
            {
                NoVideoMode = true;

                SokRecBtnInfo.SokRecInfo.sokVideoInfo.SokVideoFin = true;


                this.sokInfo.cover_image = string.Empty;
                this.sokInfo.record_file = string.Empty;
                this.sokInfo.encoder = string.Empty;
                this.sokInfo.record_filesize = 0;
                this.sokInfo.record_duration = 0;

                // binding_number falls back to ClassID only while it is still empty.
                if (string.IsNullOrEmpty(this.sokInfo.binding_number))
                {
                    if (!string.IsNullOrEmpty(SokRecBtnInfo.ClassID))
                        this.sokInfo.binding_number = SokRecBtnInfo.ClassID;
                }

                string sokInfoStr = JsonConvert.SerializeObject(this.sokInfo);
                File.WriteAllText(Path.Combine(SokRecBtnInfo.SokratesFdr, "SokratesInfo.json"), sokInfoStr);

                writeTmpLog("checkVideo", "Done, NoVideoMode :" + NoVideoMode.ToString());
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (this.BatchType == 'A')
                    {
                        //work around
                        //確認是否為未轉的 iActive 且收到包的tmp檔數量有新增
                        if (File.Exists(fiVideoFinishi))    //Video 錄製完成
                        {
                            SokRecBtnInfo.SokRecInfo.sokVideoInfo.SokVideoFin = true;
                            athCheckV.setISChecked(true);
                        }
                        else
                        {
                            //判斷錄影種類
                            if (string.IsNullOrEmpty(encoderName))
                            {
                                // The encoder name is read only while the cached value is empty;
                                // noVideo may already have set it.
                                if (File.Exists(fiRecordVideoJson))
                                {
                                    string json = File.ReadAllText(fiRecordVideoJson);
                                    RecordingJson RecordingJsonInfo = JsonConvert.DeserializeObject<RecordingJson>(json);
                                    encoderName = RecordingJsonInfo.encoderName;
                                }
                            }

                            if (encoderName == "iActive")
                            {
                                // 判斷 Process 目錄有無新檔案
                                if (Directory.Exists(dirProcess))
                                {
                                    string[] filesProcess = Directory.GetFiles(dirProcess);
                                    // A growing count resets retryCount, so retries continue while
                                    // new files arrive. Example: going from 0 to 3 files resets
                                    // the count and stores 3; a later pass still at 3 leaves
                                    // retryCount to grow.
                                    if (filesProcess.Length > this.iProcessFiles)
                                    {
                                        this.retryCount = 0;
                                        this.iProcessFiles = filesProcess.Length;
                                    }
                                }

                                writeTmpLog("checkVideo", "Process :" + iProcessFiles.ToString());

                                this.tbSokProgress.Text = this.strSokProgress1 + "(" + iProcessFiles.ToString() + ")";
                            }
                        }
                    }
                    else
                    {
                        if (File.Exists(fiVideoFinishi))
                        {
                            SokRecBtnInfo.SokRecInfo.sokVideoInfo.SokVideoFin = true;
                            MessageBox.Show("Video exist!");
                        }
                        else
                            MessageBox.Show("Video not exist!");
                    }

                    // The recording details are taken only when the video is finished and
                    // .Recording.json is present. VideoFilePath and CoverImgFilePath, set below,
                    // are the names checkUpload looks for under Record on blob storage.
                    if ((SokRecBtnInfo.SokRecInfo.sokVideoInfo.SokVideoFin == true) && (File.Exists(fiRecordVideoJson)))  //Video.mp4 and .Recording.json 存在
                    {
                        NoVideoMode = false; 

                        string json = File.ReadAllText(fiRecordVideoJson);
                        RecordingJson RecordingJsonInfo = JsonConvert.DeserializeObject<RecordingJson>(json);


                        //確認影片及 CoverImage 檔存在及完整性
                        //若 Covering 檔在影片檔時間完成後尚未產生，。以下會作延遲等待認檔無誤
                        int retCoverImgExistCount = 0;
                        // Waits for the cover image for at most five seconds, checking once per
                        // second, then continues even if it never appears. Example: a file that
                        // appears after 2 s is found on the third check.
                        while (!File.Exists(RecordingJsonInfo.coverImageUrl))
                        {
                            Thread.Sleep(1000);
                            retCoverImgExistCount++;
                            if (retCoverImgExistCount >= 5)
                            {
                                break;
                            }
                        }

                        // Takes the first fragment, so .Recording.json must list at least one.
                        SokRecBtnInfo.SokRecInfo.sokVideoInfo.VideoFilePath = RecordingJsonInfo.fragments[0].filename;

                        this.sokInfo.record_file = RecordingJsonInfo.fragments[0].filename;

                        FileInfo fih = null;

                        this.sokInfo.record_filesize = 0;
                        // The size comes from the streamUrl file and stays 0 when that file is
                        // absent; cover_image stores only the file name.
                        if (!string.IsNullOrEmpty(RecordingJsonInfo.streamUrl))
                        {
                            fih = new FileInfo(RecordingJsonInfo.streamUrl);
                            if (fih.Exists)
                                this.sokInfo.record_filesize = fih.Length;
                        }

                        this.sokInfo.record_duration = RecordingJsonInfo.duration;

                        this.sokInfo.cover_image = string.Empty;
                        if (!string.IsNullOrEmpty(RecordingJsonInfo.coverImageUrl))
                        {
                            fih = new FileInfo(RecordingJsonInfo.coverImageUrl);
                            if (fih.Exists)
                            {
                                this.sokInfo.cover_image = fih.Name;
                                SokRecBtnInfo.SokRecInfo.sokVideoInfo.CoverImgFilePath = fih.Name;
                            }
                        }
                        
                        this.sokInfo.encoder = RecordingJsonInfo.encoderName;
                        // SRL and FFMPEG recordings are reported as "HiEncoder"; other names pass
                        // through.
                        if (RecordingJsonInfo.encoderName == "SRL" || RecordingJsonInfo.encoderName == "FFMPEG")
                            this.sokInfo.encoder = "HiEncoder";

                        if (string.IsNullOrEmpty(this.sokInfo.binding_number))
                        {
                            if (!string.IsNullOrEmpty(SokRecBtnInfo.ClassID))
                            {
                                this.sokInfo.binding_number = SokRecBtnInfo.ClassID;
                            }
                        }

                        string sokInfoStr = JsonConvert.SerializeObject(this.sokInfo);
                        File.WriteAllText(Path.Combine(SokRecBtnInfo.SokratesFdr, "SokratesInfo.json"), sokInfoStr);
                    }
                    
                    writeTmpLog("checkVideo", "Done, NoVideoMode :" + NoVideoMode.ToString()
                        , "VideoFilePath :" + this.SokRecBtnInfo.SokRecInfo.sokVideoInfo.VideoFilePath);
                });
            }
        }

        /// <summary>
        /// Used in the WinOBS pre-pass. It marks the video as finished and sets NoVideoMode without
        /// testing any marker, keeping only the encoder name from .Recording.json. sokInfo is saved
        /// with empty video data so the pre-pass can submit; the full pass clears NoVideoMode and
        /// calls checkVideo to replace it.
        /// </summary>
        private void noVideo()
        {
            writeTmpLog("noVideo", "");

            string fiRecordVideoJson = Path.Combine(SokRecBtnInfo.RecordFdr, RecordJson); //錄影資訊
            string fiVideoDefault = Path.Combine(SokRecBtnInfo.RecordFdr, defaultSymbol); // 原本的標記檔名
            string fiVideoFinishi = Path.Combine(SokRecBtnInfo.RecordFdr, finishSymbol);  //20.01.12 新增的標記檔名
            

            if (File.Exists(fiRecordVideoJson))
            {
                string json = File.ReadAllText(fiRecordVideoJson);
                RecordingJson RecordingJsonInfo = JsonConvert.DeserializeObject<RecordingJson>(json);
                this.encoderName = RecordingJsonInfo.encoderName;
            }

            SokRecBtnInfo.SokRecInfo.sokVideoInfo.SokVideoFin = false;
            NoVideoMode = true;

            SokRecBtnInfo.SokRecInfo.sokVideoInfo.SokVideoFin = true;

            this.sokInfo.cover_image = string.Empty;
            this.sokInfo.record_file = string.Empty;
            this.sokInfo.encoder = string.Empty;
            this.sokInfo.record_filesize = 0;
            this.sokInfo.record_duration = 0;
            this.sokInfo.encoder = this.encoderName;
            
            if (string.IsNullOrEmpty(this.sokInfo.binding_number))
            {
                if (!string.IsNullOrEmpty(SokRecBtnInfo.ClassID))
                    this.sokInfo.binding_number = SokRecBtnInfo.ClassID;
            }

            string sokInfoStr = JsonConvert.SerializeObject(this.sokInfo);
            File.WriteAllText(Path.Combine(SokRecBtnInfo.SokratesFdr, "SokratesInfo.json"), sokInfoStr);
        }

        private void Comments_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Merge所有Comment.json
        /// </summary>
        private void checkComments()
        {
            //確認 BlobClient
            if (this.SokRecBtnInfo.blob_uri != null && this.SokRecBtnInfo.blob_sas != null)
            {
                // Lists the blob comments folder with the async client call on a task, merges it,
                // then marks the comments done in a continuation. Unlike checkCommentsB, it does
                // not add the temp-blob prefix.
                this.Dispatcher.Invoke(() =>
                {
                    this.tmSpinner.Visibility = Visibility.Visible;
                });

                Task task = Task.Factory.StartNew(() =>
                {
                    //異步同步解法
                    Task<BlobFolder> t = Task.Run(async () => await azureClient.getBlobsSubFolderAsync(
                                                        SokRecBtnInfo.blob_uri,
                                                        SokRecBtnInfo.blob_sas,
                                                        SokRecBtnInfo.fdrBlobSokrates,
                                                        null
                                                        ));
                    t.Wait();
                    checkComments1(t.Result);
                }).ContinueWith(q =>
                {
                    checkComments2();
                });
            }
        }

        // 2020.05.15 Blob 優化
        private void checkCommentsB()
        {
            // Does nothing when the blob uri or SAS is null, which leaves the comment result unset
            // and JobProcess's gate closed. Auto mode lists and merges on this thread. Manual mode
            // runs the listing and merge on a task, with checkComments2 as its continuation.
            writeTmpLog("checkCommentsB", "BatchType : " + BatchType.ToString());

            //確認 BlobClient
            if (this.SokRecBtnInfo.blob_uri != null && this.SokRecBtnInfo.blob_sas != null)
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (this.step == 1 && this.batchCaller == "WinOBS")
                        this.tmSpinner1.Visibility = Visibility.Visible;
                    else
                        this.tmSpinner.Visibility = Visibility.Visible;
                });

                string BlobSubFolder = SokRecBtnInfo.fdrBlobSokrates;
                if(this.useTempBlob)
                    BlobSubFolder = BlobSyncHelper.tmpBlobFdr + BlobSubFolder;

                if (this.BatchType == 'A')
                {
                    BlobFolder BlbFolder = azureClient.getBlobsSubFolder(
                                                SokRecBtnInfo.blob_uri,
                                                SokRecBtnInfo.blob_sas,
                                                BlobSubFolder,
                                                null
                                                );
                    checkComments1(BlbFolder);

                    checkComments2();
                }
                else
                {
                    BlobFolder blobFolder = null;
                    Task task = Task.Factory.StartNew(() =>
                    {
                        blobFolder = azureClient.getBlobsSubFolder(
                                                SokRecBtnInfo.blob_uri,
                                                SokRecBtnInfo.blob_sas,
                                                BlobSubFolder,
                                                null
                                                );
                        checkComments1(blobFolder);

                    }).ContinueWith(q =>
                    {
                        checkComments2();
                    });
                }

            }
        }

        /// <summary>
        /// Writes SokratesAllComments.json as a JSON array of names. For each blob ending in
        /// comments.json whose text starts with "[" and ends with "]", the path segment at index
        /// iPath is appended in quotes, with commas between. Example: "a/b/c/S01/comments.json"
        /// with iPath 3 splits into a, b, c, S01 and comments.json, and adds "S01", giving ["S01"].
        /// A null listing still produces the file "[]".
        /// </summary>
        private void checkComments1(BlobFolder rult)
        {
            writeTmpLog("checkComments1", "");

            //資料產生在本機上
            string fiJsonPath = Path.Combine(SokRecBtnInfo.SokratesFdr, fiSokAllComments);
            File.WriteAllText(fiJsonPath, "[");

            this.iCommentsCnt = 0;
            // k counts the names written, for the comma; iCommentsCnt counts every comments.json
            // blob, valid or not.
            int k = 1;

            if (null != rult)
            {
                if (rult.blobFolders != null)
                {
                    int iPath = 3;
                    if (this.useTempBlob) iPath = 4;

                    foreach (var BlbFolder in rult.blobFolders)
                    {
                        foreach (BlobItemInfo bItemI in BlbFolder.blobs)
                        {
                            if (bItemI.FullPathName.EndsWith(fiSokComments))
                            {
                                string retStr = azureClient.RadBlobAsync(
                                                SokRecBtnInfo.blob_uri, SokRecBtnInfo.blob_sas,
                                                bItemI.FullPathName);

                                if (retStr.StartsWith("[") && retStr.EndsWith("]"))
                                {
                                    string[] parts = bItemI.FullPathName.Split('/');
                                    if (parts.Length > iPath)
                                    {
                                        if (k > 1)
                                        {
                                            File.AppendAllText(fiJsonPath, ", \"" + parts[iPath] + "\"");
                                        }
                                        else
                                        {
                                            File.AppendAllText(fiJsonPath, "\"" + parts[iPath] + "\"");
                                        }
                                        k++;
                                    }
                                }

                                this.iCommentsCnt++;
                            }
                        }                        
                    }
                }
            }

            File.AppendAllText(fiJsonPath, "]");
        }
        /// <summary>
        /// Marks the comments step success in every case, even for an empty listing, and stores the
        /// count. The gate in JobProcess therefore only needs the merge to have run without
        /// throwing.
        /// </summary>
        private void checkComments2()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.tmSpinner.Visibility = Visibility.Hidden;
                this.tmSpinner1.Visibility = Visibility.Hidden;

                if (BatchType == 'A')
                {
                    this.athCheckC.setISChecked(true);
                    this.athCheckC.ToolTip = this.iCommentsCnt.ToString() + " Comments merged!";
                }
                else
                {
                    MessageBox.Show(this.iCommentsCnt.ToString() + " Comments merged!");
                }
            });

            this.SokRecBtnInfo.SokRecInfo.allCommentsInf.result = "success";
            this.SokRecBtnInfo.SokRecInfo.allCommentsInf.commentsCnt = this.iCommentsCnt;

            writeTmpLog("checkComments2", "result : " + this.SokRecBtnInfo.SokRecInfo.allCommentsInf.result, "commentsCnt : " + this.SokRecBtnInfo.SokRecInfo.allCommentsInf.commentsCnt.ToString());
        }


        //uploadProgress
        private async void Upload2Blob(long tot2Upload)
        {
            // Uploads ActivityRecordFdr to records/<ClassID>, with the temp prefix when set.
            // Before that it waits for the IES JSON files and supplies a cover image from Memo if
            // none exists. Progress callbacks marshal themselves to the UI thread. Exceptions are
            // logged, and isBlobSyncSuccess is then left as it was.
            var progress = new Progress<long>(uploadTot =>
            {
                Dispatcher.Invoke(() =>
                {
                    string strPercent = "";
                    // A known total shows a percentage: 50 MB sent of 200 MB gives 25%. With a
                    // total of 0 the amount sent is shown instead: 3,145,728 bytes show as "(3.00
                    // M)" and 800 bytes as "(800 B)".
                    if (tot2Upload > 0)
                    {
                        strPercent = (int)(100 * uploadTot / tot2Upload) + "%";
                        tbSokProgress.Text = strSokProgress2 + " " + strPercent;
                    }
                    else
                    {
                        if (uploadTot > 1048576)
                        {
                            strPercent = ((double)uploadTot / 1048576).ToString("N") + " M";
                        }
                        else
                        {
                            strPercent = uploadTot.ToString() + " B";
                        }

                        tbSokProgress.Text = "(" + strPercent + ")";
                    }
                });

            });

            Stopwatch sw = new Stopwatch();
            sw.Reset(); sw.Start();

            // Checks up to ten times, 500 ms apart, that every file in
            // IES5FilesInfo.IES5JsonFileList exists under ARFolder\ClassID\IES5JsonFdr; the upload
            // proceeds either way, and only the log differs. Trace: retries starts at 1, and each
            // failed check raises it and sleeps. After the tenth failed check it becomes 11 and
            // the loop breaks, about 4.5 s in all. An empty list passes at once.
            bool isIES5JsonFilesOK = false;
            short retries = 1;
            do
            {
                short existCount = 0;
                foreach (string fi in IES5FilesInfo.IES5JsonFileList)
                {
                    string jsonFile = Path.Combine(HiTeachEnvironment.ARFolder, this.SokRecBtnInfo.ClassID, IES5FilesInfo.IES5JsonFdr, fi);
                    if (File.Exists(jsonFile))
                    {
                        existCount++;
                    }
                }

                if(existCount == IES5FilesInfo.IES5JsonFileList.Count)
                {
                    isIES5JsonFilesOK = true;
                    break;
                }

                retries++;
                if ( retries > 10)
                {
                    break;
                }

                System.Threading.Thread.Sleep(500);
            } while (! isIES5JsonFilesOK);


            sw.Stop();

            if (isIES5JsonFilesOK)
                HiTeachEnvironment.writeLog(SokRecBtnInfo.ClassID + "\\IES\\*.json 已產生完畢.(" + "檢查花費 " + sw.Elapsed.TotalSeconds.ToString() + " secs." + ")", "OBS.log");
            else
                HiTeachEnvironment.writeLog(SokRecBtnInfo.ClassID + "\\IES\\*.json 產生逾時." + "(等待時間 " + sw.Elapsed.TotalSeconds.ToString() + " secs." + ")", "OBS.log");

            
            // Without a recorded cover image, the first file in Memo (when there is one) is copied
            // as Record\CoverImage.jpg, so the upload still has a cover.
            string strCoverImage = System.IO.Path.Combine(SokRecBtnInfo.ActivityRecordFdr, "Record", "CoverImage.jpg");
            if (!System.IO.File.Exists(strCoverImage))
            {
                string memoDir = System.IO.Path.Combine(SokRecBtnInfo.ActivityRecordFdr, "Memo");
                var memoStrArry = System.IO.Directory.Exists(memoDir) ? System.IO.Directory.GetFiles(memoDir) : new string[0];
                if (memoStrArry.Length != 0)
                {
                    
                    System.IO.File.Copy(memoStrArry[0], strCoverImage);
                    HiTeachEnvironment.writeLog("複製 " + memoStrArry[0] + " 至 Record\\CoverImage.jpg", "OBS.log");
                }
            }

            string remoteSubFolder = "records/" + SokRecBtnInfo.ClassID;    //一個班級所有內容皆存在一個blob url 及其 sas下
            if (this.useTempBlob)
                remoteSubFolder = BlobSyncHelper.tmpBlobFdr + remoteSubFolder;

            writeTmpLog("Upload2Blob", "remoteSubFolder : " + remoteSubFolder);
            try
            {
                Task<bool> t = azureDataMove.UploadDirectoryAsync(
                                                this.SokRecBtnInfo.blob_uri,
                                                this.SokRecBtnInfo.blob_sas,
                                                remoteSubFolder,
                                                this.SokRecBtnInfo.ActivityRecordFdr,
                                                progress,
                                                true);
                // Blocks until the upload task ends; the sync flag is only ever set to true here.
                t.Wait();

                if (t.Result)
                    this.SokRecBtnInfo.SokRecInfo.isBlobSyncSuccess = true;

                writeTmpLog("Upload2Blob", "Result : " + t.Result.ToString());

                HiTeachEnvironment.writeLog("Upload2Blob success 2 " + remoteSubFolder + " : " + t.Result.ToString(), "OBS.log");
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("Upload2Blob fail, exception :" + ex.Message, "OBS.log");
            }
        }

        /// <summary>
        /// 上傳檔案正確性檢查
        /// </summary>
        /// <param name="md5"></param>
        /// <param name="retryTimes"></param>
        private bool checkUpload(out string md5, out int retryTimes)
        {
            // Confirms that the uploaded video is on blob storage. It lists fdrBlobRecords (with
            // the temp prefix when set) and looks in its Record folder for a blob named
            // VideoFilePath. On a match it returns that blob's MD5 and sets isAllDone. The cover
            // image is noted but not required. A listing that throws ends the loop, and false is
            // returned.
            md5 = string.Empty;

            // The SAS becomes the uri's query, giving a container client authorised by the SAS
            // alone.
            UriBuilder sasUri = new UriBuilder(this.SokRecBtnInfo.blob_uri);
            sasUri.Query = this.SokRecBtnInfo.blob_sas;
            BlobContainerClient cclient = new BlobContainerClient(sasUri.Uri, null);
            retryTimes = 1;

            bool isResultAllOK = false;
            bool IsblobCoverImgExist = false;
            bool IsblobSokVideoFinExist = false;

            try
            {

                do
                {
                    writeTmpLog("checkUpload", "retryTimes " + retryTimes.ToString());

                    this.Dispatcher.Invoke(() =>
                    {
                        this.tbSokProgress.Text = strSokProgress3 + "1";
                    });

                    //20.05.23 Merge
                    //為了能對應檔案更新。所以目錄結構 (Blob 上的) datetime+classID 的結構
                    //所有資料建置都在機上都完成。每次 Merge 後，程式檢查目錄內容。被刪除的 Blob 會增加上去，被更新的會蓋上去
                    //所以 Blob 因此須進行整個目錄完成上傳，而不只是單個檔案上傳。(對於手動 update blob 機制不會影響)

                    string BlobSubFolder = SokRecBtnInfo.fdrBlobRecords;
                    if (this.useTempBlob)
                        BlobSubFolder = BlobSyncHelper.tmpBlobFdr + BlobSubFolder;

                    var BlobRecTask = this.azureClient.getBlobsHierarchyAsync(cclient, null, BlobSubFolder);

                    BlobFolder bf = BlobRecTask.Result;

                    if (bf != null)
                    {
                        foreach (var item in bf.blobFolders)
                        {
                            if (item.fullPath == BlobSubFolder + "/Record")
                            {

                                foreach (BlobItemInfo itemF in item.blobs)
                                {
                                    if (itemF.FullPathName == BlobSubFolder + "/Record/" + SokRecBtnInfo.SokRecInfo.sokVideoInfo.CoverImgFilePath)
                                        IsblobCoverImgExist = true;

                                    if (itemF.FullPathName == BlobSubFolder + "/Record/" + SokRecBtnInfo.SokRecInfo.sokVideoInfo.VideoFilePath)
                                    {
                                        md5 = itemF.MD5ContHashB64;
                                        IsblobSokVideoFinExist = true;
                                    }

                                    if (IsblobSokVideoFinExist)
                                    {
                                        isResultAllOK = true;
                                        this.isAllDone = true;
                                        break;
                                    }
                                }

                                if (isResultAllOK)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    
                    // Up to 18 listings, 5 s apart, which is about 85 s plus listing time.
                    // retryTimes is raised after each listing, including the successful one, so a
                    // match on the first listing reports 2.
                    retryTimes++;

                    //retryTime * 5 是每次秒數
                    if (retryTimes > 18)
                    {
                        // Pushes retryCount past JobProcess's limit of 120, so that pass gives up
                        // instead of queueing another.
                        retryCount = 121;
                        break;
                    }

                    if(!isResultAllOK) Thread.Sleep(5000);  //等Blog VideoFin是否產生

                } while (!isResultAllOK);

                HiTeachEnvironment.writeLog("checkUpload success.", "OBS.log");
            }
            catch(Exception ex)
            {
                HiTeachEnvironment.writeLog("checkUpload fail, exception : " + ex.Message, "OBS.log");
            }

            return isResultAllOK;
        }
        /// <summary>
        /// Right-click opens the status dialog.
        /// </summary>
        private void gSokBtn_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.showErrRetry();
        }

        /// <summary>
        /// Opens the report on a task. A valid sokradeoLink leads to CoreService2.loginCode with
        /// the current login token. An OK answer without an error opens the link with the returned
        /// code as a ticket, then raises "Play". A non-OK status is shown, and an OK answer that
        /// carries an error does nothing. An empty link opens the status dialog instead. The wait
        /// cursor is restored through BeginInvoke.
        /// </summary>
        private void RSok_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            this.gSokBtn.Cursor = Cursors.Wait;

            Task.Factory.StartNew(() =>
            {
                if(this.SokRecBtnInfo != null)
                    if(this.SokRecBtnInfo.SokRecInfo != null)
                    {
                        ToolLibUri reportUri = new ToolLibUri(this.SokRecBtnInfo.SokRecInfo.sokradeoInf.sokradeoLink);
                        if (reportUri.URLCreateResult)
                        {

                            CancellationTokenSource cancelTest = new CancellationTokenSource();

                            var rulogin = CoreService2.loginCode(HiTeachLink.ies5Infos.id_token, this.SokRecBtnInfo.cs2APIInfo, cancelTest.Token);
                            if (rulogin.Result.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                if(string.IsNullOrEmpty(rulogin.Result.error))
                                {
                                    string ticket = rulogin.Result.code;
                                    
                                    // The ticket is joined with "&", which makes it an extra query
                                    // parameter only when the stored link already has a "?" part.
                                    BrowserUtility.BrowUrl(this.SokRecBtnInfo.SokRecInfo.sokradeoInf.sokradeoLink + "&ticket=" + ticket);
                                    writeTmpLog("RSok_MouseLeftButtonUp", "code :" + ticket);
                                    IES5BtnEventArgs IES5args = new IES5BtnEventArgs("Play");
                                    if (sokUrl2Click != null) sokUrl2Click(sender, IES5args);
                                }
                            }
                            else
                            {
                                MessageBox.Show(rulogin.Result.StatusCode.ToString());
                            }
                        }
                        else if (string.IsNullOrEmpty(this.SokRecBtnInfo.SokRecInfo.sokradeoInf.sokradeoLink))
                        {
                            this.showErrRetry();
                        }
                    }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.gSokBtn.Cursor = Cursors.Arrow;
                }), null);
            });
        }

        /// <summary>
        /// Builds the status dialog text. With a valid link it lists every step as finished or not,
        /// then the API status and the link. Without one it starts with a heading, lists only
        /// unfinished steps, and shows the API status only when its text is neither "0" nor "OK".
        /// Pressing the retry button restarts the batch.
        /// </summary>
        private void showErrRetry()
        {
            StringBuilder stb = new StringBuilder();

            ToolLibUri reportUri = new ToolLibUri(this.SokRecBtnInfo.SokRecInfo.sokradeoInf.sokradeoLink);
            if (reportUri.URLCreateResult)
            {
                if (this.SokRecBtnInfo.SokRecInfo.rRecInf.result != "success")
                    stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005846") + " : " + prcsStsUnfinish + Environment.NewLine);
                else
                    stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005846") + " : " + prcsStsFinish + Environment.NewLine);

                if (!SokRecBtnInfo.SokRecInfo.sokVideoInfo.SokVideoFin)
                {
                    //檢查 Video 檔案是否存在 
                    string fiVideoDefault = Path.Combine(SokRecBtnInfo.RecordFdr, defaultSymbol); // 原本的標記檔名
                    string fiVideoFinishi = Path.Combine(SokRecBtnInfo.RecordFdr, finishSymbol);  //20.01.12 新增的標記檔名

                    // Four cases: a marker exists but no video file name was recorded; the named
                    // video file exists in RecordFdr; it does not; or no marker exists at all.
                    if (File.Exists(fiVideoFinishi) || File.Exists(fiVideoDefault))     //如果以原檢查方式來判斷
                    {
                        if (string.IsNullOrEmpty(SokRecBtnInfo.SokRecInfo.sokVideoInfo.VideoFilePath))
                            stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005917") + Environment.NewLine);
                        else
                        {
                            if( File.Exists( Path.Combine(SokRecBtnInfo.RecordFdr, SokRecBtnInfo.SokRecInfo.sokVideoInfo.VideoFilePath)) )
                                stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005918") + Environment.NewLine);
                            else
                                stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005919") + Environment.NewLine);
                        }
                    }
                    else
                            stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005920") + Environment.NewLine);
                }

                if (this.SokRecBtnInfo.SokRecInfo.allCommentsInf.result != "success")
                    stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005848") + " : " + prcsStsUnfinish + Environment.NewLine);
                else
                    stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005848") + " : " + prcsStsFinish + Environment.NewLine);

                if (this.SokRecBtnInfo.SokRecInfo.isBlobSyncSuccess)
                    stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005849") + " : " + prcsStsFinish + Environment.NewLine);
                else
                    stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005849") + " : " + prcsStsUnfinish + Environment.NewLine);

                stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005850") + " : " + this.SokRecBtnInfo.SokRecInfo.sokradeoInf.StatusCode.ToString() + "-" + this.SokRecBtnInfo.SokRecInfo.sokradeoInf.result + Environment.NewLine);
                stb.Append(this.SokRecBtnInfo.SokRecInfo.sokradeoInf.sokradeoLink);
            }
            else
            {
                stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005916") + Environment.NewLine + Environment.NewLine);
                if (this.SokRecBtnInfo.SokRecInfo.rRecInf.result != "success")
                    stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005846") + " : " + prcsStsUnfinish + Environment.NewLine);

                if (!SokRecBtnInfo.SokRecInfo.sokVideoInfo.SokVideoFin)
                {
                    //檢查 Video 檔案是否存在 
                    string fiVideoDefault = Path.Combine(SokRecBtnInfo.RecordFdr, defaultSymbol); // 原本的標記檔名
                    string fiVideoFinishi = Path.Combine(SokRecBtnInfo.RecordFdr, finishSymbol);  //20.01.12 新增的標記檔名

                    if (File.Exists(fiVideoFinishi) || File.Exists(fiVideoDefault))     //如果以原檢查方式來判斷
                    {
                        if (string.IsNullOrEmpty(SokRecBtnInfo.SokRecInfo.sokVideoInfo.VideoFilePath))
                            stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005917") + Environment.NewLine);
                        else
                        {
                            if (File.Exists(Path.Combine(SokRecBtnInfo.RecordFdr, SokRecBtnInfo.SokRecInfo.sokVideoInfo.VideoFilePath)))
                                stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005918") + Environment.NewLine);
                            else
                                stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005919") + Environment.NewLine);
                        }
                    }
                    else
                        stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005920") + Environment.NewLine);
                }

                if (this.SokRecBtnInfo.SokRecInfo.allCommentsInf.result != "success")
                    stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005848") + " : " + prcsStsUnfinish + Environment.NewLine);

                if (!this.SokRecBtnInfo.SokRecInfo.isBlobSyncSuccess)
                    stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005849") + " : " + prcsStsUnfinish + Environment.NewLine);

                if ((this.SokRecBtnInfo.SokRecInfo.sokradeoInf.StatusCode.ToString() == "0") || (this.SokRecBtnInfo.SokRecInfo.sokradeoInf.StatusCode.ToString() == "OK"))
                {
                }
                else
                    stb.Append(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005850") + " : " + this.SokRecBtnInfo.SokRecInfo.sokradeoInf.StatusCode.ToString() + "-" + this.SokRecBtnInfo.SokRecInfo.sokradeoInf.result + Environment.NewLine);

                stb.Append(Environment.NewLine + HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005921"));
            }

            // Shown through BeginInvoke, because this method is also called from the background
            // task of RSok_MouseLeftButtonUp. Retry calls startBatchJob("SokRecBtn"), which first
            // runs videoRecovery.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                List<string> strBtnYesNo = new List<string>() { HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00072"),
                                                            HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005851")};

                WinMsgDialog dlg = new WinMsgDialog(WinMsgDialog.MsgType.information, WinMsgDialog.BtnType.twobtn, stb.ToString(), strBtnYesNo);
                                    dlg.ShowDialog();

                if (dlg.isRetry)
                {
                    startBatchJob("SokRecBtn");
                }
            }), null);
        }

        // 2020.05.16

        private void writeTmpLog(string ItemCheck, string logStr1, string logStr2 = null)
        {
            // Appends a time-stamped line (MMdd-HHmmss-fff) to tmplog\HT_Sok.Obs.log, relative to
            // the current directory, only when that file already exists. The file is never created
            // here, and write errors are ignored. The optional second text is added after a comma.
            string logfilename = "tmplog\\HT_Sok.Obs.log";
            try
            {
                if (File.Exists(logfilename))
                {
                    if (string.IsNullOrEmpty(logStr2))
                        FileTools.AppendAllText(logfilename, Environment.NewLine + System.DateTime.Now.ToString("MMdd-HHmmss-fff") + " " + ItemCheck + " : " + logStr1 + Environment.NewLine);
                    else
                        FileTools.AppendAllText(logfilename, Environment.NewLine + System.DateTime.Now.ToString("MMdd-HHmmss-fff") + " " + ItemCheck + " : " + logStr1 + ", " + logStr2 + Environment.NewLine);

                }
            }
            catch
            {
            }
        }

        private void videoRecovery()
        {
            string fiVideoRecording = Path.Combine(HiTeachEnvironment.ARFolder, this.SokRecBtnInfo.ClassID , @"Record\.Recording.json");  //相容IES&HT的目錄結構
            string fiVideoCourseRecord = Path.Combine(HiTeachEnvironment.ARFolder, this.SokRecBtnInfo.ClassID , @"Record\CourseRecord.mp4");
            string fdrRecord = Path.Combine(HiTeachEnvironment.ARFolder, this.SokRecBtnInfo.ClassID , @"Record");
            string fiFinishSymbol = Path.Combine(HiTeachEnvironment.ARFolder, this.SokRecBtnInfo.ClassID , @"Record\finish.symbol");
            string fiCoverImage = Path.Combine(HiTeachEnvironment.ARFolder, this.SokRecBtnInfo.ClassID , @"Record\CoverImage.jpg");

            try
            {
                dynamic jsonData = JObject.Parse(File.ReadAllText(fiVideoRecording));
                string Encoder_Port = "http://" + jsonData.encoderIp + jsonData.streamUrl;

                if (!File.Exists(fiFinishSymbol))
                {
                    if (!File.Exists(fiVideoCourseRecord))
                    {
                        if (jsonData.encoderName == "iActive")
                            Tools.Download_iActiveVideo(Encoder_Port, fiVideoCourseRecord);
                        else
                        {
                            //Convert 至 mp4
                            Task tMerge = Tools.MergeVideo(fdrRecord);
                        }
                            
                    }
                    else
                    {
                        //看看是做截圖
                        if (!File.Exists(fiCoverImage))
                        {
                            int duration = Convert.ToInt32(jsonData.duration);
                            bool isSnapshot = Tools.GetSnapshot(fiVideoCourseRecord, duration);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
            }

        }

        /// <summary>
        /// Right-click shows the uploaded blobs of this class. Only an already expired SAS (under 0
        /// s, unlike startBatchJob's 20 s) is renewed, and only when the logged-in account's school
        /// or teacher uri equals the stored uri; otherwise the expired message with the uri is
        /// shown. The listing of records/&lt;ClassID&gt; is loaded into a tree and opened in a
        /// topmost dialog with the SAS URL.
        /// </summary>
        private async void GridSeleRec_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            //檢查影片
            this.videoRecovery();

            //判斷 SAS 有無過期
            DateTime? ExpireDT = CoreService2.getSasExpire(SokRecBtnInfo.blob_sas);
            TimeSpan ts = (TimeSpan)(ExpireDT - DateTime.Now);
            bool isSasExpired = false;
            if (ts.TotalSeconds < 0)
            {
                this.Cursor = Cursors.Wait;

                if (SokRecBtnInfo.isSchoolBlob)
                {
                    if (HiTeachLink.ConnectStatus.isIes5LoginSuccess() && this.SokRecBtnInfo.blob_uri == HiTeachLink.ies5Infos.school_uri)
                    {
                        this.SokRecBtnInfo.blob_uri = HiTeachLink.ies5Infos.school_uri;
                        this.SokRecBtnInfo.blob_sas = HiTeachLink.ies5Infos.school_sas;
                    }
                    else
                        isSasExpired = true;
                }
                else
                {
                    if (HiTeachLink.ConnectStatus.isIes5LoginSuccess() && this.SokRecBtnInfo.blob_uri == HiTeachLink.ies5Infos.teacher_uri)
                    {
                        this.SokRecBtnInfo.blob_uri = HiTeachLink.ies5Infos.teacher_uri;
                        this.SokRecBtnInfo.blob_sas = HiTeachLink.ies5Infos.teacher_sas;
                    }
                    else
                        isSasExpired = true;
                }


                this.Cursor = Cursors.Arrow;
            }

            if (!isSasExpired)
            {
                string IES5subFolder = "records/" + SokRecBtnInfo.ClassID;
                UriBuilder sasUri = new UriBuilder(SokRecBtnInfo.blob_uri);
                sasUri.Query = SokRecBtnInfo.blob_sas;
                BlobContainerClient cclient = new BlobContainerClient(sasUri.Uri, null);
                string prefix = IES5subFolder;

                BlobFolder BlbFolder = await this.azureClient.getBlobsHierarchyAsync(cclient, null, IES5subFolder);

                if (BlbFolder != null)
                {
                    string jstr = JsonConvert.SerializeObject(BlbFolder);

                    WinTreeView winTreeView = new WinTreeView();
                    TreeView tv = new TreeView();
                    TreeViewHelper.LoadJsonToTreeView(tv, jstr, SokRecBtnInfo.blob_uri);
                    string SasUrl = SokRecBtnInfo.blob_uri + "?" + SokRecBtnInfo.blob_sas;

                    winTreeView.setTreeView(tv, SasUrl);
                    winTreeView.setTopMost(true);

                    winTreeView.ShowDialog();
                }
            }
            else
                MessageBox.Show(HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005910") + this.SokRecBtnInfo.blob_uri);
        }

        /// <summary>
        /// Clicking the error view opens the status dialog, whose retry restarts the batch.
        /// </summary>
        private void gError_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.showErrRetry();

        }

        private void btnHelpClose_Click(object sender, RoutedEventArgs e)
        {
            ProgLibUIControl.Adorners.SetIsVisible(this.lblHelp, false);
        }
    }
}
