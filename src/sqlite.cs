/*
 * Sets up the shared SQLite object for the HT_ARM.Data file in the ARM folder, once, while
 * StaticArmData.defaSqlite33A is still null. After opening, it compares the version the database
 * reports with HiTeachArmDB.lastReleaseVer. An older version makes it drop the connection, bind a
 * fresh object to the same file, create the database and build the tables. Later calls only run
 * HiTeachEnvironment.Init.
 */
using System;
using HT_ARM;

namespace HT_Mate
{
    public class sqlite
    {
        #region 準備sqlite33版面與表格
        /// <summary>
        /// 準備sqlite33版面與表格
        /// </summary>
        public static void prepareSqlite33A()
        {
            HiTeachEnvironment.Init();
            if (StaticArmData.defaSqlite33A == null)
            {
                StaticArmData.defaSqlite33A = new csSQLiteV33();
                // ARM 表格是存放在 ARM Folder
                // 最上層目錄
                StaticArmData.defaSqlite33A.setDBINfo(HiTeachEnvironment.ARMFolder, "HT_ARM.Data", null);

                // openDB returns the stored version as a double; any value below lastReleaseVer
                // leads to recreation.
                double ver = StaticArmData.defaSqlite33A.openDB();

                HiTeachDBTools.HiTeachArmDB mHiTeachArmDB = new HiTeachDBTools.HiTeachArmDB();

                // 沒有舊版存檔資料
                if (ver < mHiTeachArmDB.lastReleaseVer)
                {
                    if (StaticArmData.defaSqlite33A.Conn != null)
                    {
                        if (StaticArmData.defaSqlite33A.Conn.State == System.Data.ConnectionState.Open)
                        {
                            // The open connection is closed, disposed and collected, with short
                            // pauses, before a new object is bound to the same file and createDB
                            // runs.
                            StaticArmData.defaSqlite33A.Conn.Close();
                            StaticArmData.defaSqlite33A.Conn.Dispose();
                            GC.Collect();
                            System.Threading.Thread.Sleep(100);

                            // 先用一個臨時 BD
                            StaticArmData.defaSqlite33A = new csSQLiteV33();
                            StaticArmData.defaSqlite33A.setDBINfo(HiTeachEnvironment.ARMFolder, "HT_ARM.Data", null);
                            System.Threading.Thread.Sleep(200);


                        }
                    }

                    // 創建 HT_ARM.Data
                    StaticArmData.defaSqlite33A.createDB();

                    // 創建表格
                    mHiTeachArmDB.createArmTables();
                }
            }
        }
        #endregion

    }


}
