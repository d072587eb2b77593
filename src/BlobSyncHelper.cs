/*
 * Keeps the blob destination in static fields: URI and SAS, class ID, root folder, exam folder and
 * temp-folder flag. Every sync method reads these to build a blob path, then hands the work to
 * BlobSyncer, AzureClient or AzureDataMovement. setBlobSyncBaseInfo is called first;
 * setBlobSyncExtraInfo can then switch to the school URI and SAS and decide the "temp/" prefix,
 * and all later uploads, downloads and createAzDataTools use those values. GenBaseJson writes
 * IES/base.json from the activity summary. A background task then may run the SokLite R analysis
 * and send notifications, and after that exports IES/summary.xlsx.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using HiTeach5_Activity;
using HT_ARM;
using HT_BLL;
using HT_DBTools;
using HT_Remote;
using gene;
using ght_utils;
using Newtonsoft.Json;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using TeacherAssistant;
using HT_Bridge;

namespace HT_Mate
{
    public class BlobSyncHelper
    {
        /// <summary>
        /// The teacher URI and SAS are what every transfer uses; setBlobSyncExtraInfo may overwrite
        /// them with the school's values.
        /// </summary>
        private static string blob_uri_teacher = null;
        private static string blob_sas_teacher = null;
        private static string blob_uri_school = null;
        private static string blob_sas_school = null;
        private static string classID = null;
        private static string rootFolder = null;

        private static bool isSchoolPermission = false;
        /// <summary>
        /// Cleared by setBlobSyncBaseInfo and filled by setBlobSyncExtraInfo; syncActivityRecord
        /// reads login_id from it.
        /// </summary>
        private static ies_set ies5Infos = null;
        private static EScope ies5Scope = EScope.Group;
        /// <summary>
        /// Root of blob paths for the sync methods; diversityPushAsync uses the literal "records/"
        /// instead.
        /// </summary>
        private static string examFolder = "records";
        private static exam_scope_for_blob exam_scope = exam_scope_for_blob.teacher;
        /// <summary>
        /// Set from the BLOB/TEMP config entry; only while it is true does setBlobSyncExtraInfo
        /// recompute useTempBlob.
        /// </summary>
        private static bool isTempBlobMode = false;
        /// <summary>
        /// When true, tmpBlobFdr is put before the blob folder in the upload and client-sync
        /// methods.
        /// </summary>
        public static bool useTempBlob = false;
        public static string tmpBlobFdr = "temp/";

        /// <summary>
        /// Cleared at the start of syncFile2blobAsync and set from the AzureClient once the upload
        /// returns.
        /// </summary>
        public static string LastBlobUploadAsyncError;

        /// <summary>
        /// Shared by diversityPushAsync and cancelDiversityPush; syncFolder2blobAsync makes its own
        /// instance, which cancelDiversityPush cannot reach.
        /// </summary>
        private static AzureDataMovement azureDataMove = new AzureDataMovement();

        /// <summary>
        /// Call this before setBlobSyncExtraInfo, because it drops ies5Infos, the scope and the
        /// school flag that call sets. useTempBlob, isTempBlobMode and examFolder are left as they
        /// were.
        /// </summary>
        public static void setBlobSyncBaseInfo(string ClassID, string Blob_uri, string Blob_sas, string RootFolder)
        {
            blob_uri_teacher = Blob_uri;
            blob_sas_teacher = Blob_sas;
            classID = ClassID;
            rootFolder = RootFolder;
            ies5Infos = null;
            ies5Scope = EScope.Group;
            isSchoolPermission = false;
        }

        /// <summary>
        /// Replaces only the URI and SAS; if school values had been put in, these overwrite them.
        /// </summary>
        public static void changeBlobSignature(string Blob_uri, string Blob_sas)
        {
            blob_uri_teacher = Blob_uri;
            blob_sas_teacher = Blob_sas;
        }

        /// <summary>
        /// Any BLOB/SCOPE value other than SCHOOLANDTEACHER (case-insensitive) leaves every field
        /// but ies5Infos unchanged. A missing value counts as SCHOOLANDTEACHER.
        /// </summary>
        private static void setBlobSyncExtraInfo(ies_set ies5Set, EScope ies5scope)
        {
            ies5Infos = ies5Set;
            string BlobScope = HiTeachEnvironment.readHTConfig("BLOB", "SCOPE");
            if (string.IsNullOrEmpty(BlobScope)) BlobScope = "SCHOOLANDTEACHER";
            if (BlobScope.ToUpper() == "SCHOOLANDTEACHER")
            {
                ies5Scope = ies5scope;
                if (ies5Set != null)
                {
                    ies5Infos = ies5Set;
                    // school_sas_write is the value tested, but school_uri and school_sas are the
                    // values put in.
                    if (ies5scope == EScope.School)
                    {
                        if (!string.IsNullOrEmpty(ies5Set.school_sas_write))
                        {
                            isSchoolPermission = true;
                            blob_uri_teacher = ies5Infos.school_uri;
                            blob_sas_teacher = ies5Infos.school_sas;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Precondition: ci must not be null when the scope check passes, since ci.Scope and
        /// ci.GroupLocationType are read.
        /// </summary>
        public static void setBlobSyncExtraInfo(ies_set ies5Set, ClassItem ci, bool isSOK)
        {
            string strTemp = HiTeachEnvironment.readHTConfig("BLOB", "TEMP");
            // A missing entry or exactly "TRUE" turns temp mode on; the test is case-sensitive, so
            // "true" turns it off.
            if (string.IsNullOrEmpty(strTemp))
                isTempBlobMode = true;
            else if(strTemp == "TRUE")
                isTempBlobMode = true;
            else
                isTempBlobMode = false;

            ies5Infos = ies5Set;
            string BlobScope = HiTeachEnvironment.readHTConfig("BLOB", "SCOPE");
            if (string.IsNullOrEmpty(BlobScope)) BlobScope = "SCHOOLANDTEACHER";
            if (BlobScope.ToUpper() == "SCHOOLANDTEACHER")
            {
                ies5Scope = ci.Scope;
                if (ies5Set != null)
                {
                    ies5Infos = ies5Set;
                    if (isTempBlobMode)
                    {
                        // Reduces to isSOK, or a Local group, or an AS group. Example: isSOK false
                        // with a non-Local, non-AS group gives false; isSOK false with an AS group
                        // gives true.
                        if (!(!isSOK && ci.GroupLocationType != EGroupLocationType.Local) || 
                            (ci.GroupLocationType == EGroupLocationType.AS))
                        {
                            useTempBlob = true;
                        }
                        else
                        {
                            useTempBlob = false;
                        }
                    }
                    // With temp mode off, useTempBlob keeps its earlier static value. Uploads into
                    // the temp folder never switch to the school URI and SAS.
                    if(!useTempBlob)
                    {
                        if (ci.Scope == EScope.School)
                            if (!string.IsNullOrEmpty(ies5Set.school_sas_write))
                            {
                                isSchoolPermission = true;
                                blob_uri_teacher = ies5Infos.school_uri;
                                blob_sas_teacher = ies5Infos.school_sas;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Changes the root that the sync methods put before blob paths and that blob-to-local
        /// mapping uses.
        /// </summary>
        public static void setBlobSyncExamFolder(string ExamFolder)
        {
            examFolder = ExamFolder;
        }

        /// <summary>
        /// Assignment replaces any handler set before; it does not add one.
        /// </summary>
        public static void setBlobSyncFinishEvent(BlobSyncer.OnSyncFinishEvent SyncFinishEvent)
        {
            BlobSyncer.SyncFinish = SyncFinishEvent;
        }

        public static void cancelDiversityPush()
        {
            if (azureDataMove != null)
                azureDataMove.cancelUploadFiles();
        }

        /// <summary>
        /// Copies the current static values into a new instance, so later setter calls do not
        /// change tools already created.
        /// </summary>
        public static AzDataTools createAzDataTools()
        {
            return new AzDataTools(blob_uri_teacher, blob_sas_teacher, classID, rootFolder, useTempBlob);
        }

        /// <summary>
        /// Same size and folder steps as AzDataTools.diversityPushAsync, but no temp prefix is
        /// added here. The total is a local that the progress callback captures.
        /// </summary>
        public static async Task<List<string>> diversityPushAsync(List<string> localFileFullPathList,
            IProgress<int> progress = null)
        {
            long totUlFileSize = 0;
            string blobFdr = string.Empty;
            //單筆模式先獲取target folder
            foreach (var fiPath in localFileFullPathList)
            {
                FileInfo fi = new FileInfo(fiPath);
                totUlFileSize += fi.Length;
                if (string.IsNullOrEmpty(blobFdr))
                {
                    var tstr = @"records/" + HT_Remote.IES5.localPath2Blob(localFileFullPathList[0], classID, true);
                    blobFdr = tstr.Replace("/" + fi.Name, "");
                }
            }

            var progressThis = new Progress<long>(uploadProgress =>
            {
                double tmp = 0;
                if (totUlFileSize > 0)
                    tmp = (100.0 * uploadProgress) / totUlFileSize;
                int percent = Convert.ToInt32(tmp);
                if (progress != null)
                    progress.Report(percent);
            });
            bool isSuccess = await azureDataMove.UploadFilesAsync(
                blob_uri_teacher,
                blob_sas_teacher,
                blobFdr,
                localFileFullPathList,
                progressThis,
                false
            );
            // On success, "records/" plus the class ID is removed from each name, e.g.
            // "records/C1/Host/a.png" becomes "/Host/a.png". On failure the names are returned
            // unchanged.
            if (isSuccess)
            {
                List<string> retList = new List<string>();
                foreach (string blb in azureDataMove.FilesTransferredList)
                {
                    var tstr = blb.Replace("records/" + classID, "");
                    retList.Add(tstr);
                }
                return retList;
            }
            return azureDataMove.FilesTransferredList;
        }

        public static async Task<bool> syncFile2blobAsync(string localFileFullPath)
        {
            // Cleared first so an error from an earlier call is not read as this call's.
            LastBlobUploadAsyncError = string.Empty;

            // Example: with useTempBlob the folder is "temp/records"; localPath2Blob supplies the
            // rest of the blob name, class ID included.
            string blobFolder = examFolder;
            if (useTempBlob)
                blobFolder = tmpBlobFdr + blobFolder;
            FileInfo fi = new FileInfo(localFileFullPath);
            var blobFileName = HT_Remote.IES5.localPath2Blob(localFileFullPath, classID, true);
            AzureClient azureClient = new AzureClient();
            bool isSyncSuccess = await azureClient.UploadBlobAsync(
                                blob_uri_teacher,
                                blob_sas_teacher,
                                blobFolder,
                                blobFileName,
                                localFileFullPath,
                                null, true, null);

            LastBlobUploadAsyncError = azureClient.LastBlobUploadAsyncError;
            return isSyncSuccess;
        }

        /// <summary>
        /// Same folder and name rules as syncFile2blobAsync, but the upload is passed to BlobSyncer
        /// under the guid, and no error text is captured.
        /// </summary>
        public static void syncFile2blob(Guid guid, string localFileFullPath)
        {
            string blobFolder = examFolder;
            if (useTempBlob)
                blobFolder = tmpBlobFdr + blobFolder;
            FileInfo fi = new FileInfo(localFileFullPath);
            var blobFileName = HT_Remote.IES5.localPath2Blob(localFileFullPath, classID, true);
            BlobSyncer.SyncLocal2blob(guid,
                                blob_uri_teacher,
                                blob_sas_teacher,
                                localFileFullPath,
                                blobFolder,
                                blobFileName,
                                classID);
        }

        /// <summary>
        /// Uploads a group of host files through BlobSyncer into the exam folder, with the temp
        /// prefix when set.
        /// </summary>
        public static void SyncHostTask(Guid guid, List<string> localFileFullPathList)
        {
            string blobFolder = examFolder;
            if (useTempBlob)
                blobFolder = tmpBlobFdr + blobFolder;
            BlobSyncer.SyncHostTask(guid, blob_uri_teacher, blob_sas_teacher, localFileFullPathList, blobFolder, classID);
        }

        public static async Task<bool> syncFolder2blobAsync(string localFolderPath)
        {
            // The class is not part of the folder; the classID comes in through localPath2Blob.
            string blobFolder = examFolder;
            if (useTempBlob)
                blobFolder = tmpBlobFdr + blobFolder;

            // A local mover, so cancelDiversityPush does not stop this upload.
            AzureDataMovement azureDataMove = new AzureDataMovement();
            // Example: "temp/records/" followed by the mapped path of the folder, which contains
            // the class ID.
            string blobFdr = blobFolder + "/" + HT_Remote.IES5.localPath2Blob(localFolderPath, classID, true);
            bool isSyncSuccess = await azureDataMove.UploadDirectoryAsync(blob_uri_teacher, blob_sas_teacher, blobFdr, localFolderPath, null, true);

            return isSyncSuccess;
        }

        /// <summary>
        /// The class ID goes to BlobSyncer on its own rather than in blobFolder.
        /// </summary>
        public static void syncFolder2blob(Guid guid, string localFolderPath)
        {
            string blobFolder = examFolder;
            if (useTempBlob)
                blobFolder = tmpBlobFdr + blobFolder;
            BlobSyncer.SyncFdr2Blob(guid,
                                blob_uri_teacher,
                                blob_sas_teacher,
                                localFolderPath,
                                blobFolder,
                                classID);
        }

        /// <summary>
        /// The local parent folder is created first so the download has somewhere to write.
        /// </summary>
        public static void syncBlob2Local(Guid guid, string localFilePath, string blobFilePath)
        {
            FileInfo fi = new FileInfo(localFilePath);
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }
            // Example: "C1/Host/a.json" becomes "records/C1/Host/a.json". No temp prefix is added
            // here, and a path already starting with examFolder is used as is.
            if (!blobFilePath.StartsWith(examFolder))
                blobFilePath = examFolder + "/" + blobFilePath;
            BlobSyncer.SyncBlob2Local(guid,
                                blob_uri_teacher,
                                blob_sas_teacher,
                                localFilePath,
                                blobFilePath);
        }

        /// <summary>
        /// Downloads one blob from the class folder to the matching local path through BlobSyncer.
        /// </summary>
        public static void SyncClientsTask(Guid guid, string blobFilePath)
        {
            // Base is examFolder/classID, e.g. "records/C1", or "temp/records/C1" in temp mode.
            string blobFolder = examFolder + "/" + classID;
            if (useTempBlob)
                blobFolder = tmpBlobFdr + blobFolder;
            // Paths that start with "/Clients", "/Groups" or "/Host" are appended as they are; all
            // others get a "/" first. E.g. "Clients/3/a.json" and "/Clients/3/a.json" both give
            // "records/C1/Clients/3/a.json".
            if (blobFilePath.StartsWith("/Clients") || blobFilePath.StartsWith("/Groups"))
                blobFolder += blobFilePath;
            else if (blobFilePath.StartsWith("Clients") || blobFilePath.StartsWith("Groups"))
                blobFolder = blobFolder + "/" + blobFilePath;
            else if (blobFilePath.StartsWith("/Host"))
                blobFolder += blobFilePath;
            else
                blobFolder = blobFolder + "/" + blobFilePath;

            // The local path is mapped from the blob path, relative to examFolder.
            var localFilePath = HT_Remote.IES5.blobPath2Local(blobFolder, examFolder);
            if (useTempBlob)
            {
                // The temp prefix is removed before mapping so the local file lands where it would
                // without temp mode. The marker placed in front lets Replace match only the
                // leading "temp/". E.g. "temp/records/C1/Host/b.json" maps as
                // "records/C1/Host/b.json".
                if (blobFolder.StartsWith(tmpBlobFdr))
                {
                    var bi = "!@#$%" + blobFolder;
                    var bifix = bi.Replace("!@#$%" + tmpBlobFdr, "");
                    localFilePath = HT_Remote.IES5.blobPath2Local(bifix, examFolder);
                }
            }

            BlobSyncer.SyncClientsTask(guid,
                            blob_uri_teacher,
                            blob_sas_teacher,
                            localFilePath,
                            blobFolder);
        }

        /// <summary>
        /// blobFolder is passed on as given: no exam folder or temp prefix is added.
        /// </summary>
        public static void syncBlobFdr2Local(Guid guid, string localFolder, string blobFolder)
        {
            BlobSyncer.SyncBlobFdr2Local(guid,
                                blob_uri_teacher,
                                blob_sas_teacher,
                                localFolder,
                                blobFolder,
                                classID);
            return;
        }

        /// <summary>
        /// Precondition: ies5Infos must have been set by setBlobSyncExtraInfo with a non-null
        /// value, since login_id is read in both branches.
        /// </summary>
        public static void syncActivityRecord(Guid guid, ActivityInfo ai = null, string localFolderPath = null)
        {
            string blobFolder = examFolder;
            if (useTempBlob)
                blobFolder = tmpBlobFdr + blobFolder;
            // Without a folder argument the whole root folder is queued; otherwise only the given
            // folder.
            if (localFolderPath == null)
                BlobSyncer.DelaySyncFdr2Blob(
                    guid,
                    blob_uri_teacher,
                    blob_sas_teacher,
                    rootFolder,
                    blobFolder,
                    classID,
                    ies5Infos.login_id
                );
            else
            {
                BlobSyncer.DelaySyncFdr2Blob(
                    guid,
                    blob_uri_teacher,
                    blob_sas_teacher,
                    localFolderPath,
                    blobFolder,
                    classID,
                    ies5Infos.login_id
                );
            }

        }

        /// <summary>
        /// Order matters. SummaryInfoStr is cleared and the activity backed up through preDelaySync
        /// before GenRealBaseJson runs synchronously, writing base.json and setting SummaryInfoStr
        /// again. A null ai throws inside GenRealBaseJson's try, so nothing is written and no
        /// background work starts.
        /// </summary>
        public static void GenBaseJson(ActivityInfo ai, string localFolderPath)
        {
            BlobSyncer.SummaryInfoStr = null;
            BlobSyncer.aiBkp = BlobSyncer.preDelaySync(ai);
            ActivitySummary ret = GenRealBaseJson(ai, localFolderPath);

            HiTeachEnvironment.writeLog("GenBaseJson() is trigered, Folder:" + localFolderPath, "sokLite.log");
            if (ai != null)
            {
                //在新thread gen soklite result
                Task taskSokResult = Task.Run(() =>
                {
                    // Runs only after a successful IES login and only when the host info has the
                    // soklite flag set.
                    if (HiTeachLink.ConnectStatus.isIes5LoginSuccess())//只要ies登入成功就啟動
                    {
                        HiTeachEnvironment.writeLog("login_id:" + HiTeachLink.ies5Infos.login_id + ", soklite :" + HiTeachLink.ies5Infos.soklite + ""
                                                    , "sokLite.log");

                        bool soklite = HiTeachLink.ies5Infos.soklite;
                        Task<sendnotifiResult> task_sendnotifi = null;
                        Task<CoreService2Result> task_pushnotifi = null;
                        CancellationTokenSource tokenSource = new CancellationTokenSource();

                        if (soklite)
                        {
                            // A 9 minute activity skips the analysis and notification.
                            int minutes = (int)(ai.EndDateTime - ai.StartDateTime).TotalMinutes;

                            if (minutes >= 10)
                            {
                                string notifiMemo = runSokLite(ai.ActivityRecordNumber);
                                HiTeachEnvironment.writeLog("gen SokLite rult :" + Environment.NewLine + notifiMemo, "sokLite.log");

                                // runSokLite copies its results into ARFolder/<record
                                // number>/Sokrates/SokratesResults. The file is found here only
                                // when localFolderPath is that same activity folder.
                                string IESFdr = Path.Combine(localFolderPath, @"Sokrates", "SokratesResults");
                                string geneFile = Path.Combine(IESFdr, @"sok_lite.json");
                                if (File.Exists(geneFile))
                                {
                                    string soklitejson = File.ReadAllText(geneFile);
                                    var sokLiterult = new sokLiteHelper(soklitejson);
                                    // A frequency of 0 or less sends nothing and is logged below.
                                    int freq = sokLiterult.getT_idx_Freq();
                                    if (freq > 0)
                                    {
                                        var rultStr = sokLiterult.getRult(false);
                                        var rultMemo = sokLiterult.getRult(true);
                                        HiTeachEnvironment.writeLog("SokLite notify memo :" + rultMemo, "sokLite.log");
                                        // host_now holds JSON describing the CoreService2 host,
                                        // which both notification calls receive.
                                        var coreInfo = JsonConvert.DeserializeObject<CoreService2Info>(HiTeachLink.ies5Infos.host_now);
                                        if (rultStr != null)
                                        {
                                            task_sendnotifi = CoreService2.sendnotifi(
                                                        HiTeachLink.ies5Infos.id_token,
                                                        HiTeachLink.ies5Infos.login_id,
                                                        HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006801"),
                                                        rultStr,
                                                        coreInfo,
                                                        tokenSource.Token);
                                            // .Result blocks this background thread until the call
                                            // ends. A failure there faults taskSokResult, and the
                                            // continuation logs it.
                                            if (task_sendnotifi.Result.StatusCode == HttpStatusCode.OK)
                                                HiTeachEnvironment.writeLog("sendnotification success , indexNum:"
                                                + task_sendnotifi.Result.indexNum, "sokLite.log");

                                            else
                                                HiTeachEnvironment.writeLog("sendnotification fail , StatusCode : "
                                                    + task_sendnotifi.Result.StatusCode.ToString()
                                                    + " " + task_sendnotifi.Result.message, "sokLite.log");

                                            //push cloudeve2

                                            task_pushnotifi = CoreService2.pushnotify(
                                                HiTeachLink.ies5Infos.id_token,
                                                HiTeachLink.ies5Infos.login_id,
                                                HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006801"),
                                                rultStr,
                                                coreInfo,
                                                tokenSource.Token);
                                            HiTeachEnvironment.writeLog("(V2) PushNotify result : " + task_pushnotifi.Result.StatusCode.ToString(), "sokLite.log");
                                        }
                                    }
                                    else
                                        HiTeachEnvironment.writeLog("T_Idx = " + freq.ToString() + ", Sendnotification cancelled!", "sokLite.log");
                                    // Removed after use so a later run that produces no new
                                    // sok_lite.json does not pick up this one.
                                    File.Delete(geneFile);
                                }
                                else
                                    HiTeachEnvironment.writeLog(geneFile + " not exist!", "sokLite.log");
                            }
                            else
                                HiTeachEnvironment.writeLog("Notification not sent!, Because Activity Time < 10 Mins. ( " + minutes.ToString() + " mins )", "sokLite.log");
                        }
                    }
                });

                // The continuation runs however the task ended, so the Excel export happens even
                // after a SokLite failure.
                taskSokResult.ContinueWith((tsk) =>
                {
                    if (tsk.IsFaulted)
                        HiTeachEnvironment.writeLog("SokLite exception : " + tsk.Exception.GetBaseException().Message, "sokLite.log");
                    if (ret != null)
                    {
                        //除了Json也一起出excel summary
                        List<ExamSummary> examSummaryList = null;
                        List<LSA_Sheet> lsa_SheetList = null;
                        // If either call throws, both lists may stay null, and export2Excel still
                        // receives them.
                        try
                        {
                            examSummaryList = TeacherAssistant.H5AI.GetExamSummaryList();
                            HiTeachEnvironment.writeLog("ExamSummaryList.Count :" + examSummaryList.Count.ToString(), "sokLite.log");
                            lsa_SheetList = TeacherAssistant.H5AI.GetLSA_Results();
                            HiTeachEnvironment.writeLog("LSA_SheetList.Count :" + lsa_SheetList.Count.ToString(), "sokLite.log");
                        }
                        catch (Exception ex)
                        {
                            HiTeachEnvironment.writeLog("GetExamSummaryList() || GetLSA_Results() exception : " + ex.Message, "sokLite.log");
                        }

                        // Written beside base.json in the IES folder, one of the files listed in
                        // IES5FilesInfo.
                        string activitySummaryPath = Path.Combine(localFolderPath, "IES", "summary.xlsx");
                        var activity2Excel = new HT5ActivitySummary();
                        bool exportisok = activity2Excel.export2Excel(activitySummaryPath, ret, examSummaryList, lsa_SheetList);
                        HiTeachEnvironment.writeLog(activitySummaryPath + " export isSuccess ? " + exportisok.ToString()
                                                    , "sokLite.log");
                    }
                });
            }
        }

        /// <summary>
        /// Turns the activity summary into base.json: a summary part, a report part with the same
        /// fields plus quiz and client lists, the student list and an empty teacher-action list.
        /// Returns the summary, or null when GetActivitySummary throws.
        /// </summary>
        private static ActivitySummary GenRealBaseJson(ActivityInfo ai, string localFolderPath)
        {
            HiTeachEnvironment.writeLog("GenRealBaseJson() is trigered, Folder:" + localFolderPath, "sokLite.log");
            ActivityBaseInfo at = new ActivityBaseInfo();
            ActivitySummary activitySummary = null;
            try
            {
                activitySummary = ai.GetActivitySummary();
                HiTeachEnvironment.writeLog("activitySummary.QuizSummaryList.Count :" + activitySummary.QuizSummaryList?.Count.ToString(), "sokLite.log");
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("GetActivitySummary() exception : " + ex.Message, "sokLite.log");
                activitySummary = null;
            }

            if (activitySummary != null)
            {
                SummaryInfo si = new SummaryInfo();
                si.activityName = activitySummary.ActivityName;
                si.hostName = activitySummary.HostName;
                si.meterialName = activitySummary.MeterialName;
                si.date = activitySummary.Date;
                si.startTime = activitySummary.StartTime;
                si.endTime = activitySummary.EndTime;
                si.attendCount = activitySummary.AttendCount;
                si.clientCount = activitySummary.ClientCount;
                si.attendRate = activitySummary.AttendRate;
                si.groupCount = activitySummary.GroupCount;
                si.totalPoint = activitySummary.TotalPoint;
                si.totalInteractPoint = activitySummary.TotalInteractPoint;
                si.collateTaskCount = activitySummary.CollateTaskCount;
                si.collateCount = activitySummary.CollateCount;
                si.pushCount = activitySummary.PushCount;
                si.examCount = activitySummary.ExamCount;
                si.examQuizCount = activitySummary.ExamQuizCount;
                si.examPointRate = activitySummary.ExamPointRate;
                si.interactionCount = activitySummary.InteractionCount;
                si.clientInteractionCount = activitySummary.ClientInteractionCount;
                si.clientInteractionAverge = activitySummary.ClientInteractionAverge;
                si.DiffPushCount = activitySummary.DiffPushCount;
                si.LearningCategory = activitySummary.LearningCategory;

                reportInfo ri = new reportInfo();
                ri.activityName = activitySummary.ActivityName;
                ri.hostName = activitySummary.HostName;
                ri.meterialName = activitySummary.MeterialName;
                ri.date = activitySummary.Date;
                ri.startTime = activitySummary.StartTime;
                ri.endTime = activitySummary.EndTime;
                ri.attendCount = activitySummary.AttendCount;
                ri.clientCount = activitySummary.ClientCount;
                ri.attendRate = activitySummary.AttendRate;
                ri.groupCount = activitySummary.GroupCount;
                ri.totalPoint = activitySummary.TotalPoint;
                ri.totalInteractPoint = activitySummary.TotalInteractPoint;
                ri.collateTaskCount = activitySummary.CollateTaskCount;
                ri.collateCount = activitySummary.CollateCount;
                ri.pushCount = activitySummary.PushCount;
                ri.examCount = activitySummary.ExamCount;
                ri.examQuizCount = activitySummary.ExamQuizCount;
                ri.examPointRate = activitySummary.ExamPointRate;
                ri.interactionCount = activitySummary.InteractionCount;
                ri.clientInteractionCount = activitySummary.ClientInteractionCount;
                ri.clientInteractionAverge = activitySummary.ClientInteractionAverge;
                ri.DiffPushCount = activitySummary.DiffPushCount;
                ri.LearningCategory = activitySummary.LearningCategory;

                // Null quiz or client lists from the summary become empty lists, so the JSON
                // always has both arrays.
                ri.quizSummaryList = new List<quizSummaryInfo>();
                if (activitySummary.QuizSummaryList != null)
                {
                    foreach (var qs in activitySummary.QuizSummaryList)
                    {
                        quizSummaryInfo qs1 = new quizSummaryInfo();
                        qs1.quizID = qs.QuizID;
                        qs1.pageOrderStr = qs.PageOrderStr;
                        qs1.score = qs.Score;
                        qs1.correctAnswer = qs.CorrectAnswer;
                        qs1.correctRateStr = qs.CorrectRateStr;
                        ri.quizSummaryList.Add(qs1);
                    }
                }
                ri.clientSummaryList = new List<clientSummaryInfo>();
                if (activitySummary.ClientSummaryList != null)
                {
                    foreach (var cs in activitySummary.ClientSummaryList)
                    {
                        clientSummaryInfo cs1 = new clientSummaryInfo();
                        cs1.groupName = cs.GroupName;
                        cs1.groupScore = cs.GroupScore;
                        cs1.groupTaskCompleteCount = cs.GroupTaskCompleteCount;
                        cs1.attendState = cs.AttendState;
                        cs1.score = cs.Score;
                        cs1.taskCompleteCount = cs.TaskCompleteCount;
                        cs1.examScoreList = cs.ExamScoreList;
                        cs1.interactScore = cs.InteractScore;
                        cs1.answerList = cs.AnswerList;
                        cs1.seatID = cs.SeatID;
                        cs1.name = cs.Name;
                        ri.clientSummaryList.Add(cs1);
                    }
                }

                at.student = new List<stdInfo>();
                // Students come only from the first class's MembersList; a null or empty ClassList
                // leaves the array empty.
                if (ai.ClassList != null)
                    if (ai.ClassList.Count > 0)
                    {
                        foreach (var s in ai.ClassList[0].MembersList)
                        {
                            stdInfo sti = new stdInfo();
                            sti.id = s.MemberID;
                            sti.type = s.Ies_Type;
                            sti.seatID = s.SeatID;
                            sti.name = s.MemberName.DisplayName;
                            at.student.Add(sti);
                        }
                    }

                at.summary = si;
                at.report = ri;
                at.teacheract = new List<teacheractInfo>();

                HiTeachEnvironment.InitJsonDefaSettings();
                var activityBaseInfo = JsonConvert.SerializeObject(at);
                var activityJsonPath = Path.Combine(localFolderPath, "IES", "base.json");
                // Precondition: the IES subfolder must exist, or WriteAllText throws out of
                // GenBaseJson.
                File.WriteAllText(activityJsonPath, activityBaseInfo);

                //將小summary改為其他task使用
                BlobSyncer.SummaryInfoStr = JsonConvert.SerializeObject(si);
            }
            return activitySummary;
        }

        public static void syncLocalActivityRecord(string localFolderPath, ActivityInfo ai = null)
        {
            // Each call queues the local database sync under a new Guid.
            BlobSyncer.DelaySync2LocalDB(Guid.NewGuid(), localFolderPath);
            return;
        }

        /// <summary>
        /// Runs the R analysis for one record. It prepares a work folder "src" + number + "1" (e.g.
        /// "A12" gives "srcA121"), empties the R output folder and copies SokratesRecords.json in,
        /// runs the script, copies every output file into the record's Sokrates/SokratesResults and
        /// deletes the work folder. Returns the script output. A missing records file throws at
        /// CopyTo.
        /// </summary>
        public static string runSokLite(string ActivityRecordNumber)
        {
            string srcDllFile = @".\Rst.dll";
            string extFdr = "src" + ActivityRecordNumber + "1";
            string extRPath = @".\RESTfulTest\" + extFdr;
            string routputFdr = Sokrates.getRouputFdr();
            string rbaseFdr = Sokrates.getRFdr();
            if (Directory.Exists(rbaseFdr))
            {
                // Cleared first because ExtractToDirectory throws when a file it extracts already
                // exists.
                SystemIO.delDirAndFiles(extRPath);
                if (!Directory.Exists(extRPath))
                    Directory.CreateDirectory(extRPath);
                string rstFDF = extRPath + @"\RstDe.ncz";
                // Rst.dll is decrypted to RstDe.ncz, which is then unzipped as an archive into the
                // work folder.
                ToolLibDesCrypt.DecryptFile(srcDllFile, rstFDF);
                ZipFile.ExtractToDirectory(rstFDF, extRPath);
            }

            //刪除輸出資料夾
            SystemIO.delFilesOfDir(routputFdr);

            //copy soeRecord
            string sokRecordPath = Path.Combine(HiTeachEnvironment.ARFolder, ActivityRecordNumber,
                                              "Sokrates", "SokratesRecords.json");
            FileInfo sokRecordInfo = new FileInfo(sokRecordPath);
            var rrecordFdr = Sokrates.getRrawdataFdr();
            var dstSokRdFile = Path.Combine(rrecordFdr, "en8261.json");
            // Always copied under the fixed name en8261.json, overwriting the copy from any
            // earlier run.
            sokRecordInfo.CopyTo(dstSokRdFile, true);

            var execotStr = Sokrates.run_Rscript(extFdr, "1");

            //Copy routputFdr to Activity Folder 
            //产生新的资料夹
            var folder = "SokratesResults";
            var DirPath = Path.Combine(HiTeachEnvironment.ARFolder, ActivityRecordNumber, "Sokrates", folder);
            if (!Directory.Exists(DirPath))
                Directory.CreateDirectory(DirPath);
            //产生子档案(复制)
            DirectoryInfo dirInfo = new DirectoryInfo(routputFdr);
            FileInfo[] files = dirInfo.GetFiles();
            foreach (FileInfo file in files)
            {
                file.CopyTo(Path.Combine(DirPath, file.Name), true);
            }

            //刪除資料暫存檔     
            SystemIO.delDirAndFiles(extRPath);
            return execotStr;
        }
    }

}
