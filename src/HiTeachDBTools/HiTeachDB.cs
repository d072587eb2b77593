/*
 * Opens the main local SQLite database HiTeach.Data and creates it and its tables when the version
 * openDB reports is below lastReleaseVer. It records in dbv whether the database ended up usable,
 * then prepares the ARM database. HiTeachArmDB holds the ARM table schema and stamps that
 * database's own version.
 */
using System;
using HT_ARM;

namespace HiTeachDBTools
{
    public class HiTeachLocalDB
    {
        /// <summary>
        /// NA marks a main database that could not be opened; V33 marks one opened through
        /// csSQLiteV33.
        /// </summary>
        public enum dbVersion { NA = 0, V33 = 33 }

        public dbVersion dbv { get; set; }
    }

    /// <summary>The main local database: HiTeach.Data in the LocalDB folder.</summary>
    public static class H5LocalDB
    {
        /// <summary>
        /// Written as the integer user_version once the tables are created.
        /// </summary>
        public const double lastReleaseVer = 1;

        /// <summary>
        /// Run in order. IF NOT EXISTS lets them run again on a database that already has some of
        /// the tables.
        /// </summary>
        private static readonly string[] tables =
        {
            "CREATE TABLE IF NOT EXISTS HTGroup (GroupID INTEGER PRIMARY KEY AUTOINCREMENT, Class TEXT NOT NULL, GroupType INTEGER NOT NULL DEFAULT 0, TeacherUri TEXT, SourceFile TEXT)",
            "CREATE TABLE IF NOT EXISTS HTStudent (AutoID INTEGER PRIMARY KEY AUTOINCREMENT, GroupID INTEGER NOT NULL, MemberID TEXT NOT NULL, StudentID TEXT, Name TEXT, SeatID INTEGER, SchoolID TEXT, SubGroupID INTEGER NOT NULL DEFAULT 0, SubGroupName TEXT, Photo BLOB)",
            "CREATE TABLE IF NOT EXISTS TestTable (ID INTEGER PRIMARY KEY)"
        };

        /// <summary>Opens (or creates) the main database and the ARM database; dbv is NA when the main one cannot be opened.</summary>
        public static HiTeachLocalDB InitSqlite()
        {
            // Called before LocalDbFolder is read below.
            HiTeachEnvironment.Init();
            HiTeachLocalDB hdb = new HiTeachLocalDB { dbv = HiTeachLocalDB.dbVersion.NA };
            csSQLiteV33 db = new csSQLiteV33();
            db.setDBINfo(HiTeachEnvironment.LocalDbFolder, "HiTeach.Data");
            // Registered in StaticArmData before opening, so it is set there even when opening
            // fails.
            StaticArmData.defaSqlite33 = db;
            if (db.openDB() < lastReleaseVer)
            {
                // Creates the file only when openDB left no connection.
                if (db.Conn == null) db.createDB();
                if (db.sqliteException == null)
                {
                    try
                    {
                        // The version is written only after every table statement succeeds. An
                        // exception skips it and is logged to sqllite.log.
                        foreach (string sql in tables) db.execute(sql);
                        db.execute("PRAGMA user_version = " + (int)lastReleaseVer);
                    }
                    catch (Exception ex)
                    {
                        HiTeachEnvironment.writeLog(ex.Message, "sqllite.log");
                    }
                }
            }
            // Set to V33 only when no SQLite exception was recorded and a connection exists;
            // otherwise dbv stays NA.
            if (db.sqliteException == null && db.Conn != null)
                hdb.dbv = HiTeachLocalDB.dbVersion.V33;
            // Runs whatever the outcome for the main database.
            HT_Mate.sqlite.prepareSqlite33A();
            return hdb;
        }
    }

    /// <summary>Schema of the ARM database HT_ARM.Data.</summary>
    public class HiTeachArmDB
    {
        /// <summary>
        /// Cast to int when stamped, giving a user_version of 2.
        /// </summary>
        public double lastReleaseVer { get { return 2; } }

        /// <summary>Creates the tables in StaticArmData.defaSqlite33A and stamps the version.</summary>
        public void createArmTables()
        {
            // Reads the shared ARM database from StaticArmData, which must be set before this is
            // called.
            csSQLiteV33 db = StaticArmData.defaSqlite33A;
            db.execute("CREATE TABLE IF NOT EXISTS ReqCore (AutoID INTEGER PRIMARY KEY AUTOINCREMENT, ReqID TEXT NOT NULL, ReqType INTEGER NOT NULL DEFAULT 0, ReqInfo TEXT, ActivityInfoMain TEXT, ExaminationList TEXT, PQA_List TEXT, ClassList TEXT, MaterialList TEXT, RecordingInfo TEXT, SocratesHistory TEXT, ActivityName TEXT, StartDateTime TEXT, EndDateTime TEXT, ClassName TEXT, ClassGroupPlayer INTEGER, HostDisplayName TEXT, GL_Type INTEGER, BlobUri TEXT, TMID TEXT, Rem2 TEXT, CreateTime TEXT)");
            db.execute("PRAGMA user_version = " + (int)lastReleaseVer);
        }
    }
}
