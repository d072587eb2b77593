/*
 * Names the IES subfolder and the six files expected in it; GenBaseJson writes base.json and
 * summary.xlsx there.
 */
using System.Collections.Generic;

namespace HT_Mate
{
    public class IES5FilesInfo
    {
        public static string IES5JsonFdr = "IES";
        public static List<string> IES5JsonFileList = new List<string>()
        {
            "base.json",
            "IRS.json",
            "Push.json",
            "Task.json",
            "summary.xlsx",
            "TimeLine.json",
        };
    }
}
