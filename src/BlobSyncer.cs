/*
 * Queues Azure blob upload and download jobs and runs up to four of them at a time on the thread
 * pool, retrying a failed job once before reporting it. It also writes delayed activity backups
 * into the local ARM database. The public Sync* methods each build a SyncInfo and pass it to
 * DoSync, which enqueues it under _lock and calls startJob. startJob starts a startSync loop when
 * permits remain. That loop takes a semaphore permit, dequeues a job, runs the transfer for its
 * blobSyncType, and logs the outcome. It raises SyncFinish, releases the permit and calls startJob
 * again. The delayed paths need aiBkp to be set first, normally from preDelaySync, and they store
 * the job instead of queueing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using HT_ARM;
using HT_Remote;
using HiTeach5_Activity;
using Newtonsoft.Json;
using System.IO;
using Azure;
using HiTeachDBTools;
using System.Threading;
using HT_BLL;
using System.Diagnostics;
using ght_utils;

namespace HT_Mate
{
    public static class BlobSyncer
    {
        /// <summary>
        /// Guards SyncJobQueue: every Enqueue and Dequeue in this class takes this lock, including
        /// the retry re-enqueues inside startSync.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Serializes writes to BlobSync.log, because several startSync loops can finish jobs at
        /// the same moment.
        /// </summary>
        private static readonly object _lockWrite = new object();
        private static Queue<SyncInfo> SyncJobQueue = new Queue<SyncInfo>();
        /// <summary>
        /// Created lazily by the first startJob call with max_outstanding permits, so it stays
        /// null, and getWorkingTask reports 0, until a job has been queued.
        /// </summary>
        private static SemaphoreSlim sem = null;
        /// <summary>
        /// Upper bound on concurrent transfers, because each running job holds one semaphore permit
        /// from WaitAsync until the finally block of startSync.
        /// </summary>
        private static int max_outstanding = 4;
        /// <summary>
        /// RetryCount is incremented before each attempt, so a failed job is re-queued only while
        /// the count is 1 or less. The first attempt gives 1 and is retried; the second gives 2 and
        /// stops. A job therefore makes at most two attempts.
        /// </summary>
        private const int RetryLimit = 1;
        /// <summary>
        /// Snapshot read by DelaySyncFdr2BlobCore and DelaySync2LocalDB. When it is null, those
        /// methods reset or compute class data and then write nothing.
        /// </summary>
        public static H5AIBkp aiBkp = null;
        /// <summary>
        /// Filled from aiBkp.PQA_List by DelaySyncFdr2BlobCore, but only when isGetPQAList is true
        /// and aiBkp is set.
        /// </summary>
        public static DisposableList<PQA_Item> PQA_List = null;
        public static Boolean isGetPQAList = false;
        public static String className = "";                        // 班級名稱
        public static String HostDisplayName = "";                  // 教師名稱
        public static String SummaryInfoStr = null;                 // 活動回顧內容

        /// <summary>
        /// Called with the finished SyncInfo, whose SyncStatus gives the outcome: 5 means done, 4
        /// means failed after the last retry, and the negative values come from the catch blocks of
        /// startSync.
        /// </summary>
        public delegate void OnSyncFinishEvent(SyncInfo evInfo);
        /// <summary>
        /// A single delegate field. setBlobSyncFinishEvent replaces it rather than adding to it,
        /// and every call site checks it for null before invoking.
        /// </summary>
        public static OnSyncFinishEvent SyncFinish;

        /// <summary>
        /// Queues a single-file download from blobFilePath to localFilePath. startSync handles it
        /// in the same case as SyncClientsTask.
        /// </summary>
        public static void SyncBlob2Local(Guid guid, string blob_uri, string blob_sas, string localFilePath, string blobFilePath)
        {
            SyncInfo si = new SyncInfo { blobSyncType = BlobSyncType.SyncBlob2Local, guid = guid, blob_uri = blob_uri, blob_sas = blob_sas, localFilePath = localFilePath, blobFilePath = blobFilePath, SyncStatus = 0 };
            DoSync(si);
        }

        public static void SyncClientsTask(Guid guid, string blob_uri, string blob_sas, string localFilePath, string blobFilePath)
        {
            SyncInfo si = new SyncInfo { blobSyncType = BlobSyncType.SyncClientsTask, guid = guid, blob_uri = blob_uri, blob_sas = blob_sas, localFilePath = localFilePath, blobFilePath = blobFilePath, SyncStatus = 0 };
            DoSync(si);
        }

        /// <summary>
        /// Queues an upload of every listed local file into blobFolder. Each blob name is derived
        /// from the local path and classID when the job runs.
        /// </summary>
        public static void SyncHostTask(Guid guid, string blob_uri, string blob_sas, List<string> localFileFullPathList, string blobFolder, String classID)
        {
            SyncInfo si = new SyncInfo { blobSyncType = BlobSyncType.SyncHostTask, ClassID = classID, guid = guid, blob_uri = blob_uri, blob_sas = blob_sas, localFileFullPathList = localFileFullPathList, blobFolder = blobFolder, SyncStatus = 0 };
            DoSync(si);
        }

        public static void SyncLocal2blob(Guid guid, string blob_uri, string blob_sas, string localFilePath, string blobFolder, string blobFileName, String classID)
        {
            SyncInfo si = new SyncInfo { blobSyncType = BlobSyncType.SyncLocal2blob, ClassID = classID, guid = guid, blob_uri = blob_uri, blob_sas = blob_sas, localFilePath = localFilePath, blobFolder = blobFolder, blobFileName = blobFileName, SyncStatus = 0 };
            DoSync(si);
        }

        /// <summary>
        /// Same as the overload above, but ClassID stays null on the queued job.
        /// </summary>
        public static void SyncLocal2blob(Guid guid, string blob_uri, string blob_sas, string localFilePath, string blobFolder, string blobFileName)
        {
            SyncInfo si = new SyncInfo { blobSyncType = BlobSyncType.SyncLocal2blob, guid = guid, blob_uri = blob_uri, blob_sas = blob_sas, localFilePath = localFilePath, blobFolder = blobFolder, blobFileName = blobFileName, SyncStatus = 0 };
            DoSync(si);
        }

        /// <summary>
        /// Queues a folder download. startSync creates a subfolder of localFolder, named from the
        /// last part of blobFolder, and downloads into it.
        /// </summary>
        public static void SyncBlobFdr2Local(Guid guid, string blob_uri, string blob_sas, string localFolder, string blobFolder, String classID)
        {
            SyncInfo si = new SyncInfo { blobSyncType = BlobSyncType.SyncBlobFdr2Local, ClassID = classID, guid = guid, blob_uri = blob_uri, blob_sas = blob_sas, localFolder = localFolder, blobFolder = blobFolder, SyncStatus = 0 };
            DoSync(si);
        }

        public static void SyncPaper2Local(Guid guid, string blob_uri, string blob_sas, string localFolder, string blobFolder)
        {
            SyncInfo si = new SyncInfo { blobSyncType = BlobSyncType.SyncPaper2Local, guid = guid, blob_uri = blob_uri, blob_sas = blob_sas, localFolder = localFolder, blobFolder = blobFolder, SyncStatus = 0 };
            DoSync(si);
        }

        public static void SyncFdr2Blob(Guid guid, string blob_uri, string blob_sas, string localFolder, string blobFolder, String classID)
        {
            SyncInfo si = new SyncInfo { blobSyncType = BlobSyncType.SyncLocalFdr2blob, ClassID = classID, guid = guid, blob_uri = blob_uri, blob_sas = blob_sas, localFolder = localFolder, blobFolder = blobFolder, SyncStatus = 0 };
            DoSync(si);
        }

        /// <summary>
        /// Same as the overload above with ClassID left null, which is then passed to
        /// localPath2Blob when startSync builds the target folder.
        /// </summary>
        public static void SyncFdr2Blob(Guid guid, string blob_uri, string blob_sas, string localFolder, string blobFolder)
        {
            SyncInfo si = new SyncInfo { blobSyncType = BlobSyncType.SyncLocalFdr2blob, guid = guid, blob_uri = blob_uri, blob_sas = blob_sas, localFolder = localFolder, blobFolder = blobFolder, SyncStatus = 0 };
            DoSync(si);
        }

        /// <summary>
        /// Writes the snapshot in aiBkp to the ARM database for a later upload. It does nothing
        /// when localFolder is null.
        /// </summary>
        public static void DelaySyncFdr2Blob(Guid guid, string blob_uri, string blob_sas, string localFolder, string blobFolder, string classID, string tmid)
        {
            if (localFolder == null) return;
            DelaySyncFdr2BlobCore(guid, blob_uri, blob_sas, localFolder, blobFolder, classID, false, tmid);
        }

        /// <summary>
        /// Sok variant of DelaySyncFdr2Blob. It takes the isSokClass path, which stores the request
        /// but does not raise SyncFinish or start the helper process.
        /// </summary>
        public static void DelaySyncSok2Blob(Guid guid, string blob_uri, string blob_sas, string localFolder, string blobFolder, string classID, string tmid)
        {
            if (localFolder == null) return;
            DelaySyncFdr2BlobCore(guid, blob_uri, blob_sas, localFolder, blobFolder, classID, true, tmid);
        }

        /// <summary>
        /// Stores a sync request in the local database instead of queueing it. The SyncInfo is
        /// serialized to JSON and saved together with the aiBkp snapshot and the class data, so
        /// nothing runs through startSync here.
        /// </summary>
        public static void DelaySyncFdr2BlobCore(Guid guid, string blob_uri, string blob_sas, string localFolder, 
            string blobFolder, string classID, Boolean isSokClass, string tmid)
        {
            if (isGetPQAList && aiBkp != null) PQA_List = aiBkp.PQA_List;

            // Resets the static className and HostDisplayName before getClassDatas refills them,
            // so values from an earlier activity are not carried over. getClassDatas still runs
            // when aiBkp is null and receives a null class list.
            className = "";
            int ClassGroupPlayer = 0;
            HostDisplayName = "";
            BlobSync.getClassDatas(aiBkp?.aiClass, ref className, ref ClassGroupPlayer, ref HostDisplayName);

            if (aiBkp != null)
            {
                // Prepares the ARM SQLite database before BlobSync writes the request rows.
                sqlite.prepareSqlite33A();

                SyncInfo si = new SyncInfo
                {
                    blobSyncType = BlobSyncType.DelaySyncFdr2Blob,
                    ClassID = classID,
                    guid = guid,
                    blob_uri = blob_uri,
                    blob_sas = blob_sas,
                    localFolder = localFolder,
                    blobFolder = blobFolder,
                    SyncStatus = 0
                };

                String siJson = JsonConvert.SerializeObject(si);

                // Group location type of the first class item. It stays 0 when the list is null or
                // empty, or when reading it throws.
                int GL_Type = 0;
                try
                {
                    if (aiBkp.aiClass != null)
                        if (aiBkp.aiClass.Count > 0)
                            GL_Type = (int)aiBkp.aiClass[0].GroupLocationType;
                }
                catch
                {

                }

                // Copies the current IES5 parameter strings onto the snapshot so they are stored
                // together with the request.
                aiBkp.aiT.UpdateLessonParams = IES5.ies5ParamStr;
                aiBkp.aiT.ies_setStr = IES5.ies_setStr;
                aiBkp.aiT.cs2ApiInfoStr = IES5.cs2ApiInfoStr;

                if (isSokClass)
                {
                    BlobSync.insertSokReqCore(
                        guid.ToString(),
                        siJson,
                        aiBkp.aiT, aiBkp.examinationList, aiBkp.pqA_List,
                        aiBkp.classList, aiBkp.materialList, aiBkp.recordingInfo, aiBkp.socratesHistory,
                        className, ClassGroupPlayer, HostDisplayName, GL_Type, blob_uri, tmid
                    );
                }
                else
                {
                    BlobSync.insertReqCore(
                        guid.ToString(),
                        siJson,
                        aiBkp.aiT, aiBkp.examinationList, aiBkp.pqA_List,
                        aiBkp.classList, aiBkp.materialList, aiBkp.recordingInfo, aiBkp.socratesHistory,
                        className, ClassGroupPlayer, HostDisplayName, GL_Type, blob_uri, tmid
                    );
                    // For the non-Sok path the job is reported as done (status 5) as soon as the
                    // request is stored. The transfer itself is left to the HT_ARMR2 process.
                    si.SyncStatus = 5;
                    if (SyncFinish != null) SyncFinish(si);

                    // Starts HT_ARMR2.exe with the hide argument only when no window titled
                    // HT_ARMR2 is found, so a running instance is not launched twice.
                    if (User32.FindWindow(null, "HT_ARMR2").ToInt32() == 0)
                        Process.Start("HT_ARMR2.exe", "hide");
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of the activity for delayed sync. Each list is stored both as JSON and,
        /// for PQA_List and ClassList, as the live object that later steps read directly. A null
        /// activity gives a null snapshot.
        /// </summary>
        public static H5AIBkp preDelaySync(ActivityInfo ai)
        {
            H5AIBkp h5aiBkp = null;
            if (ai != null)
                h5aiBkp = new H5AIBkp(ai);
            else
                return h5aiBkp;
            //檢討單
            String examinationList = JsonConvert.SerializeObject(ai.ExaminationList);
            //學生答題
            String pqA_List = JsonConvert.SerializeObject(ai.PQA_List);
            //學生清單
            String classList = JsonConvert.SerializeObject(ai.ClassList);
            DisposableList<ClassItem> aiClasses = ai.ClassList;
            //素材清單
            String materialList = JsonConvert.SerializeObject(ai.MaterialList);
            //錄音檔
            String recordingInfo = JsonConvert.SerializeObject(ai.RecordingInfo);
            //蘇格拉底的問與答
            String socratesHistory = null;

            h5aiBkp.examinationList = examinationList;
            h5aiBkp.pqA_List = pqA_List;
            h5aiBkp.PQA_List = ai.PQA_List;
            h5aiBkp.classList = classList;
            h5aiBkp.aiClass = ai.ClassList;
            h5aiBkp.materialList = materialList;
            h5aiBkp.recordingInfo = recordingInfo;
            h5aiBkp.socratesHistory = socratesHistory;
            return h5aiBkp;
        }

        /// <summary>
        /// Stores the aiBkp snapshot in the ARM database with an empty SyncInfo JSON and an empty
        /// blob URI, so no upload details are saved. It returns at once when localFolder is null.
        /// </summary>
        public static void DelaySync2LocalDB(Guid guid, string localFolder)
        {
            if (localFolder == null) return;

            // These are locals, so unlike DelaySyncFdr2BlobCore this method leaves the static
            // className and HostDisplayName fields unchanged.
            String className = "";
            int ClassGroupPlayer = 0;
            String HostDisplayName = "";
            BlobSync.getClassDatas(aiBkp?.aiClass, ref className, ref ClassGroupPlayer, ref HostDisplayName);

            if (aiBkp != null)
            {
                sqlite.prepareSqlite33A();

                // Same fallback as in DelaySyncFdr2BlobCore: 0 unless the first class item can be
                // read.
                int GL_Type = 0;
                try
                {
                    if (aiBkp.aiClass != null)
                        if (aiBkp.aiClass.Count > 0)
                            GL_Type = (int)aiBkp.aiClass[0].GroupLocationType;
                }
                catch
                {

                }

                BlobSync.insertReqCore(
                    guid.ToString(),
                    String.Empty,
                    aiBkp.aiT, aiBkp.examinationList, aiBkp.pqA_List,
                    aiBkp.classList, aiBkp.materialList, aiBkp.recordingInfo, aiBkp.socratesHistory,
                    className, ClassGroupPlayer, HostDisplayName, GL_Type, string.Empty
                );

                if (User32.FindWindow(null, "HT_ARMR2").ToInt32() == 0)
                    Process.Start("HT_ARMR2.exe", "hide");
            }
        }

        /// <summary>
        /// Points the given database at HT_ARM.Data in the ARM folder and opens it. For example, a
        /// reported version of 1.5 or 0 is below 2.0, so the database is registered as the default,
        /// created, and its ARM tables are built.
        /// </summary>
        public static void setArmDB(csSQLiteV33 sqlite33)
        {
            sqlite33.setDBINfo(HiTeachEnvironment.ARMFolder, "HT_ARM.Data");
            double dbVer = sqlite33.openDB();
            if (dbVer < 2.0)
            {
                StaticArmData.defaSqlite33A = sqlite33;
                sqlite33.createDB();
                HiTeachArmDB armDB = new HiTeachArmDB();
                armDB.createArmTables();
            }
        }

        /// <summary>
        /// Jobs run in FIFO order, but up to max_outstanding of them run at once, so their
        /// completions can come in any order.
        /// </summary>
        public static void DoSync(SyncInfo syncInfo)
        {
            lock (_lock)
            {
                SyncJobQueue.Enqueue(syncInfo);
            }

            startJob();
        }

        public static void setBlobSyncFinishEvent(OnSyncFinishEvent SyncFinishEvent)
        {
            SyncFinish = SyncFinishEvent;
        }

        /// <summary>
        /// Counts the permits in use. For example, with 4 permits and a CurrentCount of 1, three
        /// jobs are running.
        /// </summary>
        public static int getWorkingTask()
        {
            if (sem == null) return 0;
            return max_outstanding - sem.CurrentCount;
        }

        public static int getQueueCount()
        {
            return SyncJobQueue.Count;
        }

        /// <summary>
        /// Starts another startSync loop only while jobs are waiting and a permit is free. Each
        /// finished job calls this again, so the pool refills after every completion.
        /// </summary>
        private static void startJob()
        {
            if (sem == null)
                sem = new SemaphoreSlim(max_outstanding, max_outstanding);

            //如果有同步工作, 而且目前正在作業的工作數比 max_outstanding 小, 就啟動工作.
            if (SyncJobQueue.Count > 0 && sem.CurrentCount > 0)
            {
                Task.Run(() => startSync());
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and keeps taking jobs until the queue is empty or no permit
        /// is left. Completion is reported only through SyncFinish and the log, so callers never
        /// await it.
        /// </summary>
        private static async void startSync()
        {
            //判斷仍有 Queue, 且還有 Semaphore 可用
            while (SyncJobQueue.Count > 0)
            {
                // When every permit is taken, this loop stops. Loops that are still running call
                // startJob after they release a permit, and that picks up the remaining jobs.
                if (sem.CurrentCount <= 0)
                {
                    break;
                }

                SyncInfo si = null;
                try
                {
                    await sem.WaitAsync();
                    lock (_lock)
                    {
                        // The queue is checked again under the lock, because another loop may have
                        // taken the last job while this one waited for a permit.
                        if (SyncJobQueue.Count > 0)
                        {
                            si = SyncJobQueue.Dequeue();
                            si.SyncStatus = 1;              //made .. 1, sync start.
                        }
                        else
                        {
                            // Returns the permit just taken, since no job will use it. si stays
                            // null, so the finally block neither logs nor releases a second time.
                            sem.Release();
                            break;
                        }
                    }

                    bool isSyncSuccess = false;
                    // New clients are created for each job. The counters and last-error properties
                    // read below therefore describe only this attempt.
                    AzureDataMovement azureDataMove = new AzureDataMovement();
                    AzureClient azureClient = new AzureClient();


                    SyncInfo siBak = si;    //執行時, 有時 si 回傳 NULL. 此為增加保險措施

                    si.SyncStatus = 1;      //made .. 1, sync start.
                    switch (si.blobSyncType)
                    {
                        case BlobSyncType.SyncBlob2Local: // Single File Download
                        case BlobSyncType.SyncClientsTask:
                            // The counter is incremented before the attempt, so the RetryCount <=
                            // RetryLimit test after a failure sees the attempt that just ran.
                            si.RetryCount++;
                            isSyncSuccess = await azureClient.DownloadBlobAsync(si.blob_uri, si.blob_sas, si.blobFilePath, si.localFilePath);
                            if (isSyncSuccess)
                                si.SyncStatus = 5;          //made .. 5, Sync Done..
                            else
                            {
                                si.SyncStatus = 4;          //made .. 4, sync wait fail.
                                si.exception = azureClient.LastBlobDownloadAsyncError;
                                // Re-queueing is the only retry mechanism. The job waits behind
                                // anything queued after it, and this loop or another one picks it
                                // up.
                                if (si.RetryCount <= RetryLimit)
                                {
                                    lock (_lock)
                                    {
                                        SyncJobQueue.Enqueue(si);
                                    }
                                }
                            }
                            break;

                        // Every file is uploaded even after one fails. The job counts as done only
                        // when all succeed. For example, 2 of 3 uploads give status 4 and a retry,
                        // and the retry uploads all 3 files again and rebuilds blobFileNameList.
                        case BlobSyncType.SyncHostTask:     //teacher sync its file to every student
                            si.RetryCount++;
                            int iSuccess = 0;
                            si.blobFileNameList = new List<string>();
                            foreach (string localfile in si.localFileFullPathList)
                            {
                                string blobFileName = HT_Remote.IES5.localPath2Blob(localfile, si.ClassID);
                                si.blobFileNameList.Add(blobFileName);
                                isSyncSuccess = await azureClient.UploadBlobAsync(si.blob_uri, si.blob_sas, si.blobFolder, blobFileName, localfile);
                                if (isSyncSuccess)
                                {
                                    iSuccess++;
                                }
                            }
                            if (iSuccess == si.localFileFullPathList.Count)
                                si.SyncStatus = 5;          //made .. 5, Sync Done..
                            else
                            {
                                si.SyncStatus = 4;          //made .. 4, sync wait fail.
                                // Only the client's last upload error is kept, so when several
                                // files fail only one message is reported.
                                si.exception = azureClient.LastBlobUploadAsyncError;
                                if (si.RetryCount <= RetryLimit)
                                {
                                    lock (_lock)
                                    {
                                        SyncJobQueue.Enqueue(si);
                                    }
                                }
                            }
                            break;

                        case BlobSyncType.SyncLocal2blob:
                            si.RetryCount++;
                            isSyncSuccess = await azureClient.UploadBlobAsync(si.blob_uri, si.blob_sas,
                                si.blobFolder, si.blobFileName, si.localFilePath);
                            if (isSyncSuccess)
                                si.SyncStatus = 5;          //made .. 5, Sync Done..
                            else
                            {
                                si.SyncStatus = 4;          //made .. 4, sync wait fail.
                                si.exception = azureClient.LastBlobUploadAsyncError;
                                if (si.RetryCount <= RetryLimit)
                                {
                                    lock (_lock)
                                    {
                                        SyncJobQueue.Enqueue(si);
                                    }
                                }
                            }
                            break;

                        case BlobSyncType.SyncLocalFdr2blob:

                            si.RetryCount++;
                            string blobFdr = siBak.blobFolder;
                            // The target blob folder is blobFolder plus "/" plus the path derived
                            // from localFolder and ClassID. The whole local folder is uploaded
                            // beneath it.
                            blobFdr = siBak.blobFolder + "/" + HT_Remote.IES5.localPath2Blob(siBak.localFolder, siBak.ClassID);       //將此原本的敘述換成這行, sync/upload 才 OK.
                            bool isSuccess = await azureDataMove.UploadDirectoryAsync(siBak.blob_uri, siBak.blob_sas, blobFdr, siBak.localFolder);
                            if (isSuccess)
                            {
                                si.SyncStatus = 5;
                            }
                            else
                            {
                                si.SyncStatus = 4;          //made .. 4, sync wait fail.
                                si.exception = azureDataMove.LastLocalFdr2BlobSyncError;
                                if (si.RetryCount <= RetryLimit)
                                {
                                    lock (_lock)
                                    {
                                        SyncJobQueue.Enqueue(si);
                                    }
                                }
                            }
                            break;

                        case BlobSyncType.SyncBlobFdr2Local:
                            {
                                si.RetryCount++;

                                string targetFDR = Path.Combine(si.localFolder, HT_Remote.IES5.getBlobButtomFolder(si.blobFolder));
                                // Makes sure the target subfolder exists before downloading into
                                // it.
                                Directory.CreateDirectory(targetFDR);

                                await azureClient.DownloadFolderSemAsync(siBak.blob_uri, siBak.blob_sas, siBak.blobFolder, targetFDR);
                                // A run that downloads nothing also counts as a failure. For
                                // example, downloadCnt 0 with downloadFailCnt 0 still gives status
                                // 4 and a retry.
                                if (azureClient.downloadFailCnt > 0 || azureClient.downloadCnt == 0)
                                {
                                    si.SyncStatus = 4;          //made .. 4, sync wait fail.
                                    si.exception = "有檔案下載失敗, 或下載不到檔案!";

                                    if (si.RetryCount <= RetryLimit)
                                    {
                                        lock (_lock)
                                        {
                                            SyncJobQueue.Enqueue(si);
                                        }
                                    }
                                }
                                else
                                {
                                    si.SyncStatus = 5;
                                }
                            }
                            break;

                        case BlobSyncType.SyncPaper2Local:
                            si.RetryCount++;

                            List<string> PaperFilesList = await azureClient.DownloadPaperSemAsync(siBak.blob_uri, siBak.blob_sas, siBak.blobFolder, siBak.localFolder);
                            // A null file list means failure. An empty list is not null, so it
                            // counts as done.
                            if (PaperFilesList == null)
                            {
                                si.SyncStatus = 4;          //made .. 4, sync wait fail.
                                si.exception = "無此目錄!";

                                if (si.RetryCount <= RetryLimit)
                                {
                                    lock (_lock)
                                    {
                                        SyncJobQueue.Enqueue(si);
                                    }
                                }
                            }
                            else
                            {
                                si.SyncStatus = 5;
                            }
                            break;

                        // Unhandled types, such as DelaySyncFdr2Blob, keep status 1 with
                        // RetryCount 0. They are logged with an exception line, but SyncFinish is
                        // not raised for them.
                        default:
                            break;
                    }
                }
                catch(TaskCanceledException ex)
                {
                    // si is still null when the exception happens before a job is dequeued, for
                    // example while waiting for the permit. A blank SyncInfo then carries the
                    // error to the log and to SyncFinish.
                    if (si == null) si = new SyncInfo();
                    si.SyncStatus = -1001;
                    si.exception = ex.Message;
                }
                catch (RequestFailedException ex)
                {
                    if (si == null) si = new SyncInfo();
                    si.SyncStatus = -1003;
                    si.exception = ex.Message;
                }
                catch (Exception ex)
                {
                    if (si == null) si = new SyncInfo();
                    si.SyncStatus = -1005;
                    si.exception = ex.Message;
                }
                finally
                {
                    // One log entry per attempt: the guid, the type, the status and try count, the
                    // paths for the job type, and the exception text whenever the status is below
                    // 5.
                    if (si != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(si.guid.ToString() + Environment.NewLine);
                        sb.Append(si.blobSyncType.ToString() + ": Status " + si.SyncStatus + "(Try :" + si.RetryCount + ")" + Environment.NewLine);
                        sb.Append("blobFolder :" + si.blobFolder + ", localFolder : " + si.localFolder + Environment.NewLine);
                        if (si.blobSyncType == BlobSyncType.SyncClientsTask ||
                            si.blobSyncType == BlobSyncType.SyncBlob2Local)
                            sb.Append("blobFileName :" + si.blobFilePath + ", localFilePath : " + si.localFilePath + Environment.NewLine);
                        if (si.blobSyncType == BlobSyncType.SyncHostTask)
                        {
                            foreach (string localfile in si.localFileFullPathList)
                                sb.Append("localFilePath : " + localfile + Environment.NewLine);
                        }
                        if (si.blobSyncType == BlobSyncType.SyncLocal2blob)
                            sb.Append("blobFileName :" + si.blobFileName + ", localFilePath : " + si.localFilePath + Environment.NewLine);
                        if (si.SyncStatus < 5)
                            sb.Append("exception :" + si.exception + Environment.NewLine);

                        lock (_lockWrite)
                        {
                            HiTeachEnvironment.writeLog(sb.ToString(), "BlobSync.log");
                        }

                        // SyncFinish fires for a negative status, for status 5, and for a status
                        // below 5 once RetryCount exceeds RetryLimit. An attempt that was
                        // re-queued therefore raises no event.
                        if (SyncFinish != null)
                        {
                            if (si.SyncStatus == -1001 || si.SyncStatus == -1003 || si.SyncStatus == -1005)
                                SyncFinish(si);
                            else
                            {
                                if (si.SyncStatus < 5)
                                {
                                    if (si.RetryCount > RetryLimit)
                                        SyncFinish(si);
                                }
                                else
                                    SyncFinish(si);
                            }
                        }

                        // The permit is released before startJob runs, so startJob sees a free
                        // permit and can start a new loop for re-queued or newly queued jobs.
                        sem.Release();

                        Thread.Sleep(10);   //延長停頓時間 (2019.03.20, 在真的有 Push Task to Student/(Multiple S) 不理想時)
                        startJob();         //再啟動檢查 Sync queue, 以進行接下來的工作.3
                    }

                }
                
                // Clears si so the next pass starts without the job just finished.
                si = null;
            }
        }


    }

    /// <summary>
    /// One queued transfer or stored request. blobSyncType decides which path and file fields
    /// startSync reads, and SyncStatus and RetryCount record progress: 0 queued, 1 started, 4
    /// failed, 5 done, and negative values for exceptions.
    /// </summary>
    public class SyncInfo
    {
        public BlobSyncType blobSyncType { get; set; }
        public Guid guid { get; set; }
        public string ClassID { get; set; }
        public string blob_uri { get; set; }
        public string blob_sas { get; set; }
        public string localFilePath { get; set; }
        public string localFolder { get; set; }
        public string blobFilePath { get; set; }
        public string blobFolder { get; set; }
        public string blobFileName { get; set; }
        public int SyncStatus { get; set; }
        public string exception { get; set; } 
        /// <summary>
        /// Incremented by startSync before each attempt and compared with RetryLimit to decide
        /// whether to re-queue and whether to raise SyncFinish.
        /// </summary>
        public int RetryCount { get; set; } = 0;
        public List<string> localFileFullPathList { get; set; }
        /// <summary>
        /// Filled only for SyncHostTask, with the blob names derived for each local file in the
        /// same order as localFileFullPathList.
        /// </summary>
        public List<string> blobFileNameList { get; set; }
    }

    /// <summary>
    /// Class desc: ActivityInfo 傳入轉用 class
    /// </summary>
    public class H5AIBkp
    {
        /// <summary>
        /// Copies only the listed scalar fields of the activity into aiT. The list properties below
        /// are filled afterwards by BlobSyncer.preDelaySync.
        /// </summary>
        public H5AIBkp(ActivityInfo ai)
        {
            //內部類別 只 Assign 要帶進來的屬性.(aiT)
            aiT = new tActivityInfo();
            aiT.ActivityRecordNumber = ai.ActivityRecordNumber;
            aiT.ActivityName = ai.ActivityName;
            aiT.ActivityExecHostID = ai.ActivityExecHostID;
            aiT.StartDateTime = ai.StartDateTime;
            aiT.EndDateTime = ai.EndDateTime;
            aiT.ActivityMode = ai.ActivityMode;
            aiT.ProductType = ai.ProductType;
            aiT.TeldaDexName = ai.TeldaDexName;
            aiT.TeldaDexID = ai.TeldaDexID;
            aiT.Access_Token = ai.Access_Token;         //20200722_2, secus
            aiT.Account_Token = ai.Account_Token;       //20200722_2, secus
            aiT.Duration = ai.Duration;
            aiT.ActivityName = ai.ActivityName;
            aiT.ActivityBindingNumber = ai.ActivityBindingNumber;
            aiT.ActivityOrder = ai.ActivityOrder;
            aiT.ActivityID = ai.ActivityID;
            aiT.ActivityIndex = ai.ActivityIndex;
            aiT.MeterialName = ai.MeterialName;
        }

        /// <summary>
        /// ActivityInfo 轉用
        /// </summary>
        public tActivityInfo aiT { get; set; }              //ActivityInfo 轉用

        //檢討單
        public string examinationList { get; set; }   //AI_ExaminationList => ExaminationList => Task_ExaminationList
        //學生答題
        public string pqA_List { get; set; }        //PQA_List
        /// <summary>
        /// Live list kept next to the JSON string pqA_List. DelaySyncFdr2BlobCore reads it directly
        /// into BlobSyncer.PQA_List.
        /// </summary>
        public DisposableList<PQA_Item> PQA_List { get; set; }        //PQA_List (2020.0730 為解決 S timeOut 問題, 另增本行)
        //學生清單
        public string classList { get; set; }         //ClassList
        /// <summary>
        /// Live class list read by getClassDatas and by the GL_Type lookup in both DelaySync
        /// methods. The JSON string classList is the copy that goes to the database.
        /// </summary>
        public DisposableList<ClassItem> aiClass { get; set; }        //ClassList (增加此型別, 為解決 S 出現 SQLite 10042 錯誤)
        //素材清單
        public string materialList { get; set; }      //MaterialList
        //錄音檔
        public string recordingInfo { get; set; }     //RecordingInfo
        //蘇格拉底的問與答
        public string socratesHistory { get; set; }   //SummaryInfo
    }

    /// <summary>
    /// Summary Info for tActivityInfo 
    /// </summary>
    public class tActivityBaseInfo
    {
        public SummaryInfo summary { get; set; }
    }
}
