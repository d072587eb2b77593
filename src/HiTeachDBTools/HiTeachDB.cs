using System;

namespace HiTeachDBTools
{
    public class HiTeachLocalDB
    {
        public enum dbVersion { NA = 0, V33 = 33 }

        public dbVersion dbv { get; set; }
    }

    public static class H5LocalDB
    {
        public static HiTeachLocalDB InitSqlite() { throw new NotImplementedException("Step 3"); }
    }

    public class HiTeachArmDB
    {
        public double lastReleaseVer { get { throw new NotImplementedException("Step 3"); } }

        public void createArmTables() { throw new NotImplementedException("Step 3"); }
    }
}
