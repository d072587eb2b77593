using System;
using System.Data.SQLite;

namespace HT_ARM
{
    public class csSQLiteV33
    {
        public SQLiteConnection Conn { get; private set; }
        public Exception sqliteException { get; private set; }
        public string dbFullPath { get; private set; }

        public void setDBINfo(string folder, string dbFileName, string password = null) { throw new NotImplementedException("Step 3"); }
        public double openDB() { throw new NotImplementedException("Step 3"); }
        public void createDB() { throw new NotImplementedException("Step 3"); }
        public string getDbFileName() { throw new NotImplementedException("Step 3"); }
    }

    public static class StaticArmData
    {
        public static csSQLiteV33 defaSqlite33;
        public static csSQLiteV33 defaSqlite33A;
    }
}
