using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace HT_ARM
{
    /// <summary>
    /// Language, work folders, config file and logs. The work folder is HT_WORKFOLDER when that
    /// environment variable is set, otherwise "HiTeach" in the user's local application data.
    /// The config file is HTConfig.ini in the work folder: "[SECTION]" lines and "KEY=value" lines.
    /// </summary>
    public static class HiTeachEnvironment
    {
        public static string Lang { get; private set; }

        public static string WorkFolder
        {
            get
            {
                string fdr = Environment.GetEnvironmentVariable("HT_WORKFOLDER");
                if (string.IsNullOrEmpty(fdr))
                    fdr = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HiTeach");
                return fdr;
            }
        }

        public static string ARFolder { get { return Path.Combine(WorkFolder, "ActivityRecords"); } }
        public static string ARMFolder { get { return Path.Combine(WorkFolder, "ARM"); } }
        public static string BRFolder { get { return Path.Combine(WorkFolder, "BR"); } }
        public static string LocalDbFolder { get { return Path.Combine(WorkFolder, "LocalDB"); } }
        public static string ResourceFolder { get { return Path.Combine(WorkFolder, "Resource"); } }
        public static string LogFolder { get { return Path.Combine(WorkFolder, "Log"); } }

        /// <summary>Sets Lang (config SYSTEM/LANG, else the UI culture) and creates the folders.</summary>
        public static void Init()
        {
            foreach (string fdr in new[] { WorkFolder, ARFolder, ARMFolder, BRFolder, LocalDbFolder, ResourceFolder, LogFolder })
                Directory.CreateDirectory(fdr);
            string lang = readHTConfig("SYSTEM", "LANG");
            if (string.IsNullOrEmpty(lang))
                lang = CultureInfo.CurrentUICulture.Name;
            if (lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                Lang = (lang.EndsWith("CN", StringComparison.OrdinalIgnoreCase) || lang.Contains("Hans")) ? "zh-CN" : "zh-TW";
            else
                Lang = "en-US";
        }

        /// <summary>"tw", "cn" or "en" for the current Lang.</summary>
        public static string getShortLang()
        {
            switch (Lang)
            {
                case "zh-TW": return "tw";
                case "zh-CN": return "cn";
                default: return "en";
            }
        }

        /// <summary>Value of KEY in [SECTION] of HTConfig.ini, or null when the file or key is missing.</summary>
        public static string readHTConfig(string section, string key)
        {
            string file = Path.Combine(WorkFolder, "HTConfig.ini");
            if (!File.Exists(file)) return null;
            string curr = null;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    curr = line.Substring(1, line.Length - 2).Trim();
                else if (string.Equals(curr, section, StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                {
                    int i = line.IndexOf('=');
                    if (string.Equals(line.Substring(0, i).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(i + 1).Trim();
                }
            }
            return null;
        }

        private static readonly object logLock = new object();

        /// <summary>Appends a time-stamped line to fileName in the log folder.</summary>
        public static void writeLog(string message, string fileName)
        {
            lock (logLock)
            {
                Directory.CreateDirectory(LogFolder);
                File.AppendAllText(Path.Combine(LogFolder, fileName), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
            }
        }

        /// <summary>App-wide JSON format: nulls left out, dates as "yyyy-MM-dd HH:mm:ss".</summary>
        public static void InitJsonDefaSettings()
        {
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatString = "yyyy-MM-dd HH:mm:ss"
            };
        }
    }
}
