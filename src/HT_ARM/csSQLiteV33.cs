using System;
using System.Data.SQLite;
using System.IO;

namespace HT_ARM
{
    /// <summary>
    /// One SQLite database file. The schema version is kept in PRAGMA user_version; a file that
    /// does not exist yet has version 0.
    /// </summary>
    public class csSQLiteV33
    {
        private string folder;
        private string dbFileName;

        public SQLiteConnection Conn { get; private set; }
        public Exception sqliteException { get; private set; }
        public string dbFullPath { get; private set; }

        public string ConnectionString { get { return "Data Source=" + dbFullPath + ";Pooling=False"; } }

        public void setDBINfo(string folder, string dbFileName, string password = null)
        {
            this.folder = folder;
            this.dbFileName = dbFileName;
            dbFullPath = Path.Combine(folder, dbFileName);
        }

        public string getDbFileName()
        {
            return dbFileName;
        }

        /// <summary>Opens the file when it exists and returns its schema version; 0 when it does not exist or cannot be opened.</summary>
        public double openDB()
        {
            sqliteException = null;
            if (!File.Exists(dbFullPath)) return 0;
            try
            {
                Conn = new SQLiteConnection(ConnectionString);
                Conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand("PRAGMA user_version", Conn))
                    return Convert.ToDouble(cmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
                sqliteException = ex;
                return 0;
            }
        }

        /// <summary>Creates a new empty database file (replacing any old one) and opens it.</summary>
        public void createDB()
        {
            sqliteException = null;
            try
            {
                if (Conn != null) Conn.Dispose();
                Directory.CreateDirectory(folder);
                SQLiteConnection.CreateFile(dbFullPath);
                Conn = new SQLiteConnection(ConnectionString);
                Conn.Open();
            }
            catch (Exception ex)
            {
                sqliteException = ex;
            }
        }

        /// <summary>Runs one statement with @p0, @p1, ... bound to the values.</summary>
        public int execute(string sql, params object[] values)
        {
            using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
            {
                c.Open();
                using (SQLiteCommand cmd = command(c, sql, values))
                    return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Runs one query with @p0, @p1, ... bound to the values.</summary>
        public System.Data.DataTable query(string sql, params object[] values)
        {
            using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
            {
                c.Open();
                using (SQLiteCommand cmd = command(c, sql, values))
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    System.Data.DataTable dt = new System.Data.DataTable();
                    dt.Load(r);
                    return dt;
                }
            }
        }

        private static SQLiteCommand command(SQLiteConnection c, string sql, object[] values)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, c);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }
    }

    public static class StaticArmData
    {
        /// <summary>The main local database (local classes and students).</summary>
        public static csSQLiteV33 defaSqlite33;
        /// <summary>The ARM database HT_ARM.Data in the ARM folder (deferred upload requests).</summary>
        public static csSQLiteV33 defaSqlite33A;
    }
}
