/*
 * Defines plain property holders for an activity report. ActivityBaseInfo groups a summary, a
 * report, teacher event frequencies and the student list. reportInfo extends SummaryInfo with
 * per-quiz and per-client lists, so a report also carries every summary field. None of the types
 * holds logic; values are set and read only through public auto-properties.
 */
using System.Collections.Generic;

using HT_DBTools;
using HT_ARM;
using System.Data.SQLite;
using Newtonsoft.Json;
using HiTeach5_Activity;
using System.Net.Http.Headers;

namespace HT_Mate
{
    public class ActivityBaseInfo
    {
        public SummaryInfo summary { get; set; }
        public reportInfo report { get; set; }
        public List<teacheractInfo> teacheract { get; set; }
        public List<stdInfo> student { get; set; }
    }

    /// <summary>
    /// Because it inherits SummaryInfo, one reportInfo is a full summary record with the quiz and
    /// client lists added on top.
    /// </summary>
    public class reportInfo : SummaryInfo
    {
        public List<quizSummaryInfo> quizSummaryList { get; set; }
        public List<clientSummaryInfo> clientSummaryList { get; set; }
    }

    /// <summary>
    /// Counts are int and rates and points are decimal, but date, startTime and endTime are
    /// strings, so their format is whatever the code that fills them writes.
    /// </summary>
    public class SummaryInfo
    {
        public string activityName { get; set; }
        public string hostName { get; set; }
        public string meterialName { get; set; }
        public string date { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public int attendCount { get; set; }
        public int clientCount { get; set; }
        public decimal attendRate { get; set; }
        public int groupCount { get; set; }
        public decimal totalPoint { get; set; }
        public decimal totalInteractPoint { get; set; }
        public int collateTaskCount { get; set; }
        public int collateCount { get; set; }
        public int pushCount { get; set; }
        public int examCount { get; set; }
        public int examQuizCount { get; set; }
        public decimal examPointRate { get; set; }
        public int interactionCount { get; set; }
        public int clientInteractionCount { get; set; }
        public decimal clientInteractionAverge { get; set; }
        public int DiffPushCount { get; set; }
        public IES_LearningCategory LearningCategory { get; set; }
    }

    /// <summary>
    /// All five values are strings, including score and correctRateStr, so they hold text that is
    /// already formatted rather than numbers to compute with.
    /// </summary>
    public class quizSummaryInfo
    {
        public string quizID { get; set; }
        public string pageOrderStr { get; set; }
        public string score { get; set; }
        public string correctAnswer { get; set; }
        public string correctRateStr { get; set; }
    }

    /// <summary>
    /// Group-level values (groupName, groupScore, groupTaskCompleteCount) sit beside the client's
    /// own values. Note that score is an int while examScoreList and interactScore use double.
    /// </summary>
    public class clientSummaryInfo
    {
        public string groupName { get; set; }
        public int groupScore { get; set; }
        public int groupTaskCompleteCount { get; set; }
        public EAttendState attendState { get; set; }
        public int score { get; set; }
        public int taskCompleteCount { get; set; }
        public List<double> examScoreList { get; set; }
        public double interactScore { get; set; }
        public List<string> answerList { get; set; }
        public int seatID { get; set; }
        public string name { get; set; }
    }

    public class teacheractInfo
    {
        public string Event { get; set; }
        public int Freq { get; set; }
    }

    public class stdInfo
    {
        public string id { get; set; }
        public int seatID { get; set; }
        public string name { get; set; }
        public int type { get; set; }
    }

    /// <summary>
    /// Has the same Event and Freq pair as teacheractInfo plus a Desc text. ActivityBaseInfo has no
    /// list of this type.
    /// </summary>
    public class sokInfo
    {
        public string Event { get; set; }
        public string Desc { get; set; }
        public int Freq { get; set; }
    }
}
