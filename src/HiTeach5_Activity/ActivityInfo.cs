using System;
using System.Collections.Generic;

namespace HiTeach5_Activity
{
    public enum EAnswerCorrectState { Unknown = 0, AnswerCorrect = 1, AnswerInCorrect = 2, AnswerTimeOut = 3 }

    public enum ECollateType { NORMAL = 0, single = 1, Individual = 2, blackone = 3 }

    public enum ERemoteType { Unknown = 0 }

    public enum ERemoteAction { Unknown = 0 }

    public class SimpleMemberInfo
    {
    }

    /// <summary>One student's answer to a question.</summary>
    public class AnswerItem
    {
        public string SeatID { get; set; }
        public EAnswerCorrectState AnswerCorrectState { get; set; }
    }

    /// <summary>A member's answers keyed by answer id.</summary>
    public class Member_Answer : Dictionary<string, AnswerItem>
    {
    }

    /// <summary>One question of the lesson with the answers of each member (key = seat id).</summary>
    public class PQA_Item
    {
        public bool IsSelfPaceInfo { get; set; }
        public object Question { get; set; }
        public Dictionary<int, Member_Answer> MemberAnswers { get; set; } = new Dictionary<int, Member_Answer>();
    }

    public class IES_LearningCategory
    {
    }

    public class ExamSummary
    {
    }

    public class LSA_Sheet
    {
    }

    public class CollateSummary
    {
        public string CollateJobName { get; set; }
        public Dictionary<string, string> StudentPushs { get; set; } = new Dictionary<string, string>();
    }

    public class QuizSummary
    {
        public string QuizID { get; set; }
        public string PageOrderStr { get; set; }
        public string Score { get; set; }
        public string CorrectAnswer { get; set; }
        public string CorrectRateStr { get; set; }
    }

    public class ClientSummary
    {
        public string GroupName { get; set; }
        public int GroupScore { get; set; }
        public int GroupTaskCompleteCount { get; set; }
        public EAttendState AttendState { get; set; }
        public int Score { get; set; }
        public int TaskCompleteCount { get; set; }
        public List<double> ExamScoreList { get; set; }
        public double InteractScore { get; set; }
        public List<string> AnswerList { get; set; }
        public int SeatID { get; set; }
        public string Name { get; set; }
    }

    public class ActivitySummary
    {
        public string ActivityName { get; set; }
        public string HostName { get; set; }
        public string MeterialName { get; set; }
        public string Date { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int AttendCount { get; set; }
        public int ClientCount { get; set; }
        public decimal AttendRate { get; set; }
        public int GroupCount { get; set; }
        public decimal TotalPoint { get; set; }
        public decimal TotalInteractPoint { get; set; }
        public int CollateTaskCount { get; set; }
        public int CollateCount { get; set; }
        public int PushCount { get; set; }
        public int ExamCount { get; set; }
        public int ExamQuizCount { get; set; }
        public decimal ExamPointRate { get; set; }
        public int InteractionCount { get; set; }
        public int ClientInteractionCount { get; set; }
        public decimal ClientInteractionAverge { get; set; }
        public int DiffPushCount { get; set; }
        public IES_LearningCategory LearningCategory { get; set; }
        public List<QuizSummary> QuizSummaryList { get; set; }
        public List<ClientSummary> ClientSummaryList { get; set; }
    }

    /// <summary>One lesson: its classes, answers, exams, materials and record data.</summary>
    public class ActivityInfo
    {
        public string ActivityRecordNumber { get; set; }
        public string ActivityName { get; set; }
        public string ActivityExecHostID { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public int ActivityMode { get; set; }
        public int ProductType { get; set; }
        public string TeldaDexName { get; set; }
        public string TeldaDexID { get; set; }
        public string Access_Token { get; set; }
        public string Account_Token { get; set; }
        public TimeSpan Duration { get; set; }
        public string ActivityBindingNumber { get; set; }
        public int ActivityOrder { get; set; }
        public string ActivityID { get; set; }
        public int ActivityIndex { get; set; }
        public string MeterialName { get; set; }
        public DisposableList<ClassItem> ClassList { get; set; } = new DisposableList<ClassItem>();
        public DisposableList<PQA_Item> PQA_List { get; set; } = new DisposableList<PQA_Item>();
        public DisposableList<object> ExaminationList { get; set; } = new DisposableList<object>();
        public DisposableList<object> MaterialList { get; set; } = new DisposableList<object>();
        public object RecordingInfo { get; set; }

        public ActivitySummary GetActivitySummary() { throw new NotImplementedException("Step 7"); }
        public List<ExamSummary> GetExamSummaryList() { throw new NotImplementedException("Step 7"); }
        public List<LSA_Sheet> GetLSA_Results() { throw new NotImplementedException("Step 7"); }
        public List<CollateSummary> GetCollateSummaryList() { throw new NotImplementedException("Step 7"); }
        public List<double> GetInteractScoreList() { throw new NotImplementedException("Step 7"); }
    }

    public class HT5ActivitySummary
    {
        public bool export2Excel(string file, ActivitySummary summary, List<ExamSummary> exams = null, List<LSA_Sheet> lsa = null) { throw new NotImplementedException("Step 7"); }
    }
}

namespace HiTeach5_Activity.IRS
{
    public class IRS_Answer
    {
    }
}

namespace HiTeach5_Activity.Manage.Class_Announce { }
namespace HiTeach5_Activity.Activities.IRS.Survey.Template { }
namespace HiTeach5_Activity.Moudles.Game.nGame { }
namespace HiTeach5_Activity.Spinner { }
