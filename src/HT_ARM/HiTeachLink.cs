using System;
using System.Collections.Generic;
using System.IO;
using gene;
using Newtonsoft.Json;

namespace HT_ARM
{
    /// <summary>
    /// Client side of the link to the host program. The host hands over the teacher's login record
    /// (gene.ies_set as JSON) in the file HiTeachLink/&lt;projId&gt;.json of the work folder and
    /// rewrites it when the login changes; the link reads it on connect and watches it afterwards,
    /// calling the registered change handlers after each new record.
    /// </summary>
    public static class HiTeachLink
    {
        public delegate void IES5LoginInfoChange();

        public const string R2MainTitle = "HT_ARMR2";
        public const string DSMMainTitle = "HT5DSM";

        public static ies_set ies5Infos { get; private set; }

        /// <summary>Login of config section [IES5DEBUG], used when isDebugMode.</summary>
        public static ies_set ies5DebugInfos { get; private set; }

        public static bool isDebugMode { get; private set; }

        /// <summary>Class ids whose cached group file was refreshed from blob storage in this run.</summary>
        public static List<string> GroupSyncList = new List<string>();

        private static IES5LoginInfoChange ies5ChangeRoster, ies5ChangeMaterial, ies5ChangeEvaluation, ies5ChangeMate;
        private static FileSystemWatcher watcher;
        private static string linkFile;
        private static int connectSts = 0;

        public static string LinkFolder { get { return Path.Combine(HiTeachEnvironment.WorkFolder, "HiTeachLink"); } }

        public static void setIes5ChangeEvent4Roster(IES5LoginInfoChange h) { ies5ChangeRoster = h; }
        public static void setIes5ChangeEvent4Material(IES5LoginInfoChange h) { ies5ChangeMaterial = h; }
        public static void setIes5ChangeEvent4Evaluation(IES5LoginInfoChange h) { ies5ChangeEvaluation = h; }
        public static void setIes5ChangeEvent4Mate(IES5LoginInfoChange h) { ies5ChangeMate = h; }

        /// <summary>Opens the link for projId: reads the host's record now and watches it for changes.</summary>
        public static void connect(string projId)
        {
            isDebugMode = HiTeachEnvironment.readHTConfig("IES5DEBUG", "DEBUG") == "1";
            if (isDebugMode)
            {
                ies5DebugInfos = new ies_set
                {
                    id_token = HiTeachEnvironment.readHTConfig("IES5DEBUG", "id_token"),
                    access_token = HiTeachEnvironment.readHTConfig("IES5DEBUG", "access_token"),
                    school_now = HiTeachEnvironment.readHTConfig("IES5DEBUG", "school_now"),
                    school_period_now = HiTeachEnvironment.readHTConfig("IES5DEBUG", "school_period_now"),
                    login_name = HiTeachEnvironment.readHTConfig("IES5DEBUG", "login_name"),
                    login_picture = HiTeachEnvironment.readHTConfig("IES5DEBUG", "login_picture")
                };
            }
            Directory.CreateDirectory(LinkFolder);
            linkFile = Path.Combine(LinkFolder, projId + ".json");
            if (watcher != null) watcher.Dispose();
            watcher = new FileSystemWatcher(LinkFolder, projId + ".json");
            watcher.Changed += (s, e) => readRecord(true);
            watcher.Created += (s, e) => readRecord(true);
            watcher.Renamed += (s, e) => readRecord(true);
            watcher.EnableRaisingEvents = true;
            connectSts = 10;
            readRecord(false);
        }

        private static readonly object readLock = new object();
        private static string lastJson;

        /// <summary>Takes the host's record when it is new; raise: call the change handlers after it.</summary>
        private static void readRecord(bool raise)
        {
            lock (readLock)
            {
                string json = null;
                for (int i = 0; i < 5; i++)
                {
                    try { if (File.Exists(linkFile)) json = File.ReadAllText(linkFile); break; }
                    catch (IOException) { System.Threading.Thread.Sleep(50); }
                }
                if (string.IsNullOrWhiteSpace(json) || json == lastJson) return;
                try { ies5Infos = JsonConvert.DeserializeObject<ies_set>(json); }
                catch (JsonException) { return; }
                lastJson = json;
                connectSts = 20;
            }
            if (raise)
            {
                foreach (IES5LoginInfoChange h in new[] { ies5ChangeRoster, ies5ChangeMaterial, ies5ChangeEvaluation, ies5ChangeMate })
                    if (h != null) h();
            }
        }

        public static class ConnectStatus
        {
            /// <summary>The link is open (connect was called).</summary>
            public static bool isConnect() { return connectSts >= 10; }

            /// <summary>The host has handed over its record.</summary>
            public static bool isConnectSuccess() { return connectSts >= 20; }

            /// <summary>0 not connected, 10 link open and waiting for the host, 20 host record read.</summary>
            public static int getCurrConnectSts() { return connectSts; }

            public static bool isIes5LoginSuccess() { return ies5Infos != null && !string.IsNullOrEmpty(ies5Infos.id_token); }
        }
    }
}
