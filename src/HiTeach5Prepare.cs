/*
 * Prepares shared application state: the environment, multilingual strings with the local SQLite
 * databases, and the HiTeach link connection, recording each step in a public static flag. InitEnv
 * only does work while Lang is null, and InitMLDB loads strings before opening the databases so
 * its error dialogs can use localised text. connectHT5 connects once and starts a background
 * cleaner. After a two-minute delay, the cleaner deletes blobs at least three days old under the
 * temp records folder of the teacher container, logging each folder's outcome.
 */
using HT_ARM;
using HT_Remote;
using System;
using System.Collections.Generic;

namespace HT_Mate
{
    public class HiTeach5Prepare
    {
        /// <summary>
        /// These flags are only ever set to true here, so each one records that its step completed
        /// at least once.
        /// </summary>
        public static bool isH5InitEnv = false;
        public static bool isH5InitMLDB = false;
        public static bool isH5connectHT5 = false;
        /// <summary>
        /// An exception from Init is logged and leaves isH5InitEnv false; if Lang is still null, a
        /// later call retries.
        /// </summary>
        public static void InitEnv()
        {
                if (HiTeachEnvironment.Lang == null)
                {
                    try
                    {
                        HiTeachEnvironment.Init();
                    isH5InitEnv = true;
                }
                catch (Exception ex)
                {
                    HiTeachEnvironment.writeLog(ex.Message, "HT_Mate.txt");
                }
            }
        }

        /// <summary>
        /// Does the full setup only while mlARM is null. Otherwise it runs a table check on the
        /// open database and then reports any exception recorded on defaSqlite33A.
        /// </summary>
        public static void InitMLDB()
        {
                if (HiTeachMultiLang.mlARM == null)
                {
                    try
                    {
                        // Strings load first because the error dialogs below read mlARM and
                        // mlRoster.
                        HiTeachMultiLang.InitML(new List<string>() { "HiTeachARM", "HiTeachRoster" });

                        HiTeachDBTools.HiTeachLocalDB hdb = HiTeachDBTools.H5LocalDB.InitSqlite();
                        // Each database's exception is checked separately, so a failure in both
                        // shows two dialogs in turn.
                        if (StaticArmData.defaSqlite33.sqliteException != null)
                        {
                            HiTeachEnvironment.writeLog(StaticArmData.defaSqlite33.getDbFileName() + " Sqlite exception :" +
                                                    StaticArmData.defaSqlite33.sqliteException.Message, "sqllite.log");

                            string StrMsgContent = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM009001");
                            List<string> LstMsgTitle = new List<string>() { HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00072") };

                            WinMsgDialog WinMsgDialog = new WinMsgDialog(WinMsgDialog.MsgType.error, WinMsgDialog.BtnType.YesOnly, StrMsgContent, LstMsgTitle);
                            WinMsgDialog.setWindowHeight(240);
                            // ShowDialog blocks until the user closes the dialog, so setup pauses
                            // here.
                            WinMsgDialog.ShowDialog();
                        }

                        if (StaticArmData.defaSqlite33A.sqliteException != null)
                        {
                            HiTeachEnvironment.writeLog(StaticArmData.defaSqlite33A.getDbFileName() + " Sqlite exception :" +
                                                    StaticArmData.defaSqlite33A.sqliteException.Message, "sqllite.log");

                            string StrMsgContent = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM009001");
                            List<string> LstMsgTitle = new List<string>() { HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00072") };

                            WinMsgDialog WinMsgDialog = new WinMsgDialog(WinMsgDialog.MsgType.error, WinMsgDialog.BtnType.YesOnly, StrMsgContent, LstMsgTitle);
                            WinMsgDialog.setWindowHeight(240);
                            WinMsgDialog.ShowDialog();
                        }

                        // A dbVersion of NA is treated as an open failure, and the demo database
                        // is prepared only when the version is anything else.
                        if (hdb.dbv == HiTeachDBTools.HiTeachLocalDB.dbVersion.NA)
                        {
                            System.Windows.MessageBox.Show(StaticArmData.defaSqlite33.dbFullPath + " Open Error!");
                        }
                    else
                    {
                        bool isDemoDB = HT_BLL.DemoDB.prepareDemoDB(HiTeachEnvironment.Lang);
                    }

                    // Reached even after error dialogs or the NA message; only an exception skips
                    // setting this flag.
                    isH5InitMLDB = true;
                }
                catch (Exception ex)
                {
                    HiTeachEnvironment.writeLog(ex.Message, "HT_Mate.txt");
                }
            }
            else
            {
                // Unlike the first-time path, only defaSqlite33A's exception is inspected after
                // this check.
                bool isTableExist = HT_BLL.systemData.isTableExist("TestTable");
                if (StaticArmData.defaSqlite33A.sqliteException != null)
                {
                    HiTeachEnvironment.writeLog(StaticArmData.defaSqlite33A.getDbFileName() + " Sqlite exception :" +
                                            StaticArmData.defaSqlite33A.sqliteException.Message, "sqllite.log");

                    string StrMsgContent = HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM009001");
                    List<string> LstMsgTitle = new List<string>() { HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00072") };

                    WinMsgDialog WinMsgDialog = new WinMsgDialog(WinMsgDialog.MsgType.error, WinMsgDialog.BtnType.YesOnly, StrMsgContent, LstMsgTitle);
                    WinMsgDialog.setWindowHeight(240);
                    WinMsgDialog.ShowDialog();
                }
            }
        }

        public static void connectHT5()
        {
            // Connects only when not already connected. isH5connectHT5 is set after the pause
            // without checking whether connect succeeded.
            if(HiTeachLink.ConnectStatus.isConnect() == false)
            {
                HiTeachLink.connect(gene.gene_proj_id.HT5.ToString());
                System.Threading.Thread.Sleep(100);
                isH5connectHT5 = true;
                // The cleaner runs on the thread pool because it sleeps for minutes and blocks on
                // its blob calls.
                System.Threading.Tasks.Task.Run(() => startKiller());
            }
        }

        /// <summary>
        /// Runs synchronously on its worker thread. When ies5Infos is null it does nothing, not
        /// even the start and end log lines, and blob work happens only when both the URI and SAS
        /// are non-empty.
        /// </summary>
        private static void startKiller()
        {
            if (HiTeachLink.ies5Infos != null)
            {
                string blob_uri = HiTeachLink.ies5Infos.teacher_uri;
                string blob_sas = HiTeachLink.ies5Infos.teacher_sas;

                HiTeachEnvironment.writeLog("Temp Blob 回收啟動...", "HT_Mate.txt");

                if (!string.IsNullOrEmpty(blob_uri) && !string.IsNullOrEmpty(blob_sas))
                {
                    // ****************************************
                    // 啟動延後 : 為避免 TestHiTeach 關閉尚未重建新 IES5 Infos 期間 即啟動 killer  
                    // 導致後後之 killer 中的 AzureClient 卻仍使用 前一個已被刪除的 (舊) IES5 Infos 之 teacher 容器資訊
                    // 所以稍為 delay 一下 這個啟動 killer  等候 TestHiTeach 重建 IES5 infos  完成
                    System.Threading.Thread.Sleep(TimeSpan.FromMinutes(2));  //延後一下再啟動
                    // *******************************************
                    AzureClient azapp = new AzureClient();

                    string tmpFdr = BlobSyncHelper.tmpBlobFdr + "records";
                    // Wait blocks this background thread until the folder listing completes.
                    var tres = System.Threading.Tasks.Task.Run(async () => await azapp.getBlobsSubFolderAsync(blob_uri, blob_sas, tmpFdr, null));
                    tres.Wait();

                    if (tres.Result != null)
                    {
                        if (tres.Result.blobFolders != null)
                        {
                            // Each subfolder directly under records is handled on its own, with
                            // its own list, log lines and success or failure message. Blobs lying
                            // directly in records are not visited by this loop.
                            foreach (BlobFolder blobFolder in tres.Result.blobFolders)
                            {
                                List<BlobItemInfo> blobItemList = new List<BlobItemInfo>();
                                getBlbFdrList(blobFolder, blobItemList, 3); //檢查 blob temp/records 中 3 daysAgo 的 blob

                                if (blobItemList.Count > 0)
                                {
                                    writeTmpLogIES5(" ------------", "");
                                    writeTmpLogIES5(" Temp Blob found expire folder : ", blobFolder.Name);

                                    // Stays true only if every delete returned true; a delete that
                                    // throws is logged and clears this flag as well.
                                    bool isAllRemove = true;
                                    foreach (var blobItem in blobItemList)
                                    {
                                        try
                                        {
                                            writeTmpLogIES5(" Temp Blob remove blob : ", blobItem.FullPathName + " (LastModified : " + blobItem.LastModified.ToString() + ")");
                                            // Result blocks until the delete finishes, and a false
                                            // result marks the folder as not fully removed.
                                            var dres = azapp.DeleteBlobFile(blob_uri, blob_sas, blobItem.FullPathName);
                                            if (!dres.Result) isAllRemove = false;
                                            System.Threading.Thread.Sleep(1000);  //每刪完一個 blob 等一下，降低身 timeout
                                        }
                                        catch (Exception ex)
                                        {
                                            HiTeachEnvironment.writeLog(blobFolder.Name + " Blob temp 回收出錯 : " + ex.Message, "HT_Mate.txt");
                                            isAllRemove = false;
                                        }
                                    }

                                    if (isAllRemove)
                                        HiTeachEnvironment.writeLog(blobFolder.Name + " Blob temp 回收成功!", "HT_Mate.txt");
                                    else
                                        HiTeachEnvironment.writeLog(blobFolder.Name + " Blob temp 回收失敗!", "HT_Mate.txt");

                                    System.Threading.Thread.Sleep(3000);  //每一資料夾 blob 清理後 等一下 (此雖非必須)
                                }
                            }
                        }
                    }
                }
                HiTeachEnvironment.writeLog("Temp Blob 回收結束!", "HT_Mate.txt");
            }
        }

        /// <summary>
        /// Appends only when the log file already exists, so this logging stays off until that file
        /// is created. The relative path resolves against the current working directory, and any
        /// exception is swallowed. The timestamp is followed directly by APIName, which is why
        /// callers start it with a space.
        /// </summary>
        private static void writeTmpLogIES5(string APIName, string ParamStr)
        {
            try
            {
                string fullpathname = "tmplog\\HT_Mate.log";

                if (System.IO.File.Exists(fullpathname))
                {
                    FileTools.AppendAllText(fullpathname, DateTime.Now.ToString("MMdd-HHmmss-fff") + APIName + ParamStr +
                        Environment.NewLine);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Walks the tree depth-first, collecting subfolders' blobs before the folder's own into
        /// the caller's list. Age is counted in whole days via TimeSpan.Days, so with ExpDays 3 a
        /// blob modified 2 days 23 hours ago gives Days 2 and is skipped.
        /// </summary>
        public static void getBlbFdrList(BlobFolder blbFolder, List<BlobItemInfo> blobItemList, int ExpDays)
        {
            if (blbFolder.blobFolders != null)
            {
                foreach (BlobFolder sub in blbFolder.blobFolders)
                {
                    getBlbFdrList(sub, blobItemList, ExpDays);
                }
            }

            if (blbFolder.blobs != null)
            {
                foreach (BlobItemInfo blb in blbFolder.blobs)
                {
                    if ((DateTime.Now - blb.LastModified).Days >= ExpDays)
                        blobItemList.Add(blb);
                }
            }
        }


        private void IES5LoginChanged()
        {
            try
            {
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog(ex.Message, "HT_Mate.txt");
            }
        }

    }
}
