/*
 * Models one recorded lesson (its class roster, questions with answering rounds, exams, collected
 * work and pushed material), derives report figures from it and writes them to an Excel workbook.
 * ActivityInfo reads only the first class's members and only the last answering round of each
 * non-self-paced question that has a question set. GetInteractScoreList, GetLSA_Results and
 * GetActivitySummary build on those two helpers and match answers to members by seat id as text.
 * GetActivitySummary reuses GetInteractScoreList and pairs its entries with members by position.
 * HT5ActivitySummary.export2Excel then lays an ActivitySummary, with optional exam and LSA lists,
 * out as worksheets by reflecting over their properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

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
        /// <summary>
        /// Compared as text with MemberInfo.SeatID.ToString(), so seat 7 only matches "7", not
        /// "07".
        /// </summary>
        public string SeatID { get; set; }
        public string Answer { get; set; }
        public EAnswerCorrectState AnswerCorrectState { get; set; }
    }

    /// <summary>The answers of one answering round, keyed by seat id.</summary>
    public class Member_Answer : Dictionary<string, AnswerItem>
    {
    }

    public class QuestionInfo
    {
        public string QuizID { get; set; }
        public int PageOrder { get; set; }
        public int Score { get; set; }
        public string CorrectAnswer { get; set; }
    }

    /// <summary>One question of the lesson with its answering rounds (key = round, from 1); the last round counts.</summary>
    public class PQA_Item
    {
        public bool IsSelfPaceInfo { get; set; }
        public QuestionInfo Question { get; set; }
        /// <summary>
        /// The key is the round number; LastAnswers picks the highest key, not the last one added.
        /// </summary>
        public Dictionary<int, Member_Answer> MemberAnswers { get; set; } = new Dictionary<int, Member_Answer>();

        /// <summary>The answers of the last round, or none.</summary>
        public IEnumerable<AnswerItem> LastAnswers()
        {
            // Max over the keys chooses the round: with rounds 1, 3 and 2 stored, round 3's
            // answers come back. The Count check avoids calling Max on an empty key set, which
            // would throw.
            return MemberAnswers.Count == 0 ? Enumerable.Empty<AnswerItem>() : MemberAnswers[MemberAnswers.Keys.Max()].Values;
        }
    }

    /// <summary>An exam given in the lesson: its quiz count, full score and each seat's score.</summary>
    public class ExaminationItem
    {
        public string ExamName { get; set; }
        public int QuizCount { get; set; }
        public double FullScore { get; set; }
        /// <summary>
        /// Keyed by integer seat id. Scores.Count is taken as the number of examinees, and a seat
        /// missing here gets 0 in ClientSummary.ExamScoreList.
        /// </summary>
        public Dictionary<int, double> Scores { get; set; } = new Dictionary<int, double>();
    }

    public class ExamSummary
    {
        public string ExamName { get; set; }
        public int QuizCount { get; set; }
        public int ExamineeCount { get; set; }
        public double AverageScore { get; set; }
        /// <summary>
        /// Percent of points earned over points possible, rounded to two decimals.
        /// </summary>
        public decimal PointRate { get; set; }
    }

    /// <summary>In-lesson assessment of one member over the lesson's questions.</summary>
    public class LSA_Sheet
    {
        public int SeatID { get; set; }
        public string Name { get; set; }
        public int AnswerCount { get; set; }
        public int CorrectCount { get; set; }
        /// <summary>
        /// Percent of this member's answers marked correct, or 0 when none were given.
        /// </summary>
        public decimal CorrectRate { get; set; }
    }

    /// <summary>A work-collection task: its name and the file each student handed in (student key to path).</summary>
    public class CollateSummary
    {
        public string CollateJobName { get; set; }
        /// <summary>
        /// Keys are matched against a member's seat id as text when counting completed tasks.
        /// </summary>
        public Dictionary<string, string> StudentPushs { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>A material page pushed to students; a differentiated push gives students different pages.</summary>
    public class MaterialItem
    {
        public bool IsDiffPush { get; set; }
    }

    public class IES_LearningCategory
    {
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
        /// <summary>
        /// Answers per answering member, not per member of the class.
        /// </summary>
        public decimal ClientInteractionAverge { get; set; }
        public int DiffPushCount { get; set; }
        public IES_LearningCategory LearningCategory { get; set; }
        public List<QuizSummary> QuizSummaryList { get; set; }
        public List<ClientSummary> ClientSummaryList { get; set; }
    }

    /// <summary>One lesson: its classes, questions and answers, exams, collected work and pushes.</summary>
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
        /// <summary>
        /// Only the first class feeds the summaries; any further classes are not read.
        /// </summary>
        public DisposableList<ClassItem> ClassList { get; set; } = new DisposableList<ClassItem>();
        public DisposableList<PQA_Item> PQA_List { get; set; } = new DisposableList<PQA_Item>();
        public DisposableList<ExaminationItem> ExaminationList { get; set; } = new DisposableList<ExaminationItem>();
        public DisposableList<CollateSummary> CollateList { get; set; } = new DisposableList<CollateSummary>();
        public DisposableList<MaterialItem> MaterialList { get; set; } = new DisposableList<MaterialItem>();
        public object RecordingInfo { get; set; }

        /// <summary>
        /// Gives part as a percentage of whole, rounded to two places, and returns 0 when whole is
        /// zero instead of dividing by it; rate(1, 3) is 33.33 and rate(3, 8) is 37.5.
        /// </summary>
        private static decimal rate(double part, double whole)
        {
            return whole == 0 ? 0 : Math.Round((decimal)(part * 100 / whole), 2);
        }

        private DisposableList<MemberInfo> members()
        {
            // Returns the first class's own list, not a copy. With no class, a fresh empty list
            // stands in, so every figure built from it comes out empty or zero.
            return ClassList.Count > 0 ? ClassList[0].MembersList : new DisposableList<MemberInfo>();
        }

        /// <summary>Last-round answers of the lesson's questions (self-paced ones left out).</summary>
        private IEnumerable<AnswerItem> answers()
        {
            // Uses the same filter as the quizzes list in GetActivitySummary, so the answers
            // counted there come from exactly the questions it reports.
            return PQA_List.Where(q => q != null && !q.IsSelfPaceInfo && q.Question != null).SelectMany(q => q.LastAnswers());
        }

        /// <summary>Per member of the first class: answers given in the lesson, -9999 for a member who gave none.</summary>
        public List<double> GetInteractScoreList()
        {
            List<AnswerItem> all = answers().ToList();
            // Counts, for each member in roster order, their answers across all counted questions:
            // a member who answered 3 of 4 questions gets 3. The -9999 marker for no answer is
            // dropped from TotalInteractPoint and shown as 0 in ClientSummary.InteractScore.
            return members().Select(m => { int n = all.Count(a => a.SeatID == m.SeatID.ToString()); return n == 0 ? -9999.0 : n; }).ToList();
        }

        public List<ExamSummary> GetExamSummaryList()
        {
            // Builds one summary per exam, in list order. Examinees are the seats holding a score,
            // and the point rate sets the score total against FullScore per examinee. With
            // FullScore 100 and scores 80 and 60, AverageScore is 70 and PointRate is rate(140,
            // 200) = 70.00. An exam with no scores gets 0 for both.
            return ExaminationList.Select(e => new ExamSummary
            {
                ExamName = e.ExamName,
                QuizCount = e.QuizCount,
                ExamineeCount = e.Scores.Count,
                AverageScore = e.Scores.Count == 0 ? 0 : Math.Round(e.Scores.Values.Average(), 2),
                PointRate = rate(e.Scores.Values.Sum(), e.FullScore * e.Scores.Count)
            }).ToList();
        }

        public List<LSA_Sheet> GetLSA_Results()
        {
            List<AnswerItem> all = answers().ToList();
            return members().Select(m =>
            {
                // All of this member's last-round answers over the counted questions.
                List<AnswerItem> mine = all.Where(a => a.SeatID == m.SeatID.ToString()).ToList();
                // Only AnswerCorrect counts as correct. Incorrect, timed-out and unknown answers
                // still count as answered, so 4 answers with 3 correct give a CorrectRate of
                // 75.00.
                int correct = mine.Count(a => a.AnswerCorrectState == EAnswerCorrectState.AnswerCorrect);
                return new LSA_Sheet { SeatID = m.SeatID, Name = m.MemberName.DisplayName, AnswerCount = mine.Count, CorrectCount = correct, CorrectRate = rate(correct, mine.Count) };
            }).ToList();
        }

        public List<CollateSummary> GetCollateSummaryList()
        {
            // Returns a new list holding the same CollateSummary objects: adding to or removing
            // from it leaves CollateList alone, but editing an item changes the lesson's record.
            return CollateList.ToList();
        }

        public ActivitySummary GetActivitySummary()
        {
            DisposableList<MemberInfo> mbrs = members();
            // A fresh ClassItem stands in when there is no class. Its GroupsList is empty and its
            // HostList is null, so the host name falls back to TeldaDexName.
            ClassItem ci = ClassList.Count > 0 ? ClassList[0] : new ClassItem();
            List<PQA_Item> quizzes = PQA_List.Where(q => q != null && !q.IsSelfPaceInfo && q.Question != null).ToList();
            List<AnswerItem> all = answers().ToList();
            // Built over the same members() list in the same order as mbrs, which lets
            // ClientSummaryList read interact[i] for member i.
            List<double> interact = GetInteractScoreList();
            int attend = mbrs.Count(m => m.MemberAttendState == EAttendState.Attend);
            // Distinct seat ids that gave at least one answer; ClientInteractionAverge divides the
            // total answer count by this.
            int answering = all.Select(a => a.SeatID).Distinct().Count();
            // Number of collection tasks in which this member's seat id has a handed-in file.
            Func<MemberInfo, int> tasksDone = m => CollateList.Count(c => c.StudentPushs.ContainsKey(m.SeatID.ToString()));

            // TotalPoint adds every member's and every group's score. ExamPointRate pools all
            // exams: exam A with two examinees, full score 10 and scores 8 and 6, plus exam B with
            // one examinee, full score 20 and score 10, gives rate(24, 40) = 60.00.
            ActivitySummary s = new ActivitySummary
            {
                ActivityName = ActivityName,
                HostName = ci.HostList != null && ci.HostList.Count > 0 ? ci.HostList[0].MemberName.DisplayName : TeldaDexName,
                MeterialName = MeterialName,
                Date = StartDateTime.ToString("yyyy-MM-dd"),
                StartTime = StartDateTime.ToString("HH:mm:ss"),
                EndTime = EndDateTime.ToString("HH:mm:ss"),
                AttendCount = attend,
                ClientCount = mbrs.Count,
                AttendRate = rate(attend, mbrs.Count),
                GroupCount = ci.GroupsList.Count,
                TotalPoint = mbrs.Sum(m => m.Score) + ci.GroupsList.Sum(g => g.Score),
                TotalInteractPoint = (decimal)interact.Where(v => v != -9999).Sum(),
                CollateTaskCount = CollateList.Count,
                CollateCount = CollateList.Sum(c => c.StudentPushs.Count),
                PushCount = MaterialList.Count,
                DiffPushCount = MaterialList.Count(p => p.IsDiffPush),
                ExamCount = ExaminationList.Count,
                ExamQuizCount = ExaminationList.Sum(e => e.QuizCount),
                ExamPointRate = rate(ExaminationList.Sum(e => e.Scores.Values.Sum()), ExaminationList.Sum(e => e.FullScore * e.Scores.Count)),
                InteractionCount = quizzes.Count,
                ClientInteractionCount = answering,
                ClientInteractionAverge = answering == 0 ? 0 : Math.Round((decimal)all.Count / answering, 2),
                QuizSummaryList = quizzes.Select(q =>
                {
                    // Last-round answers to this one question.
                    List<AnswerItem> qa = q.LastAnswers().ToList();
                    // CorrectRateStr is the percent of those answers marked correct, followed by a
                    // percent sign: 2 of 3 correct gives "66.67%", and no answers gives "0%".
                    return new QuizSummary
                    {
                        QuizID = q.Question.QuizID,
                        PageOrderStr = q.Question.PageOrder.ToString(),
                        Score = q.Question.Score.ToString(),
                        CorrectAnswer = q.Question.CorrectAnswer,
                        CorrectRateStr = rate(qa.Count(a => a.AnswerCorrectState == EAnswerCorrectState.AnswerCorrect), qa.Count) + "%"
                    };
                }).ToList()
            };
            // Filled after the initializer. Each member's index i lines up with interact because
            // both walk the same list.
            s.ClientSummaryList = mbrs.Select((m, i) =>
            {
                // The group is found by GroupID. With no match, the name is null and the group
                // score and group task count are 0.
                GroupInfo g = ci.GroupsList.FirstOrDefault(x => x.GroupID == m.GroupID);
                // GroupTaskCompleteCount sums tasksDone over the group's own MemberList, not the
                // class roster. AnswerList holds, per counted question in order, this seat's
                // answer or null. A missing exam score shows as 0, the same as a score of zero.
                return new ClientSummary
                {
                    SeatID = m.SeatID,
                    Name = m.MemberName.DisplayName,
                    AttendState = m.MemberAttendState,
                    Score = m.Score,
                    GroupName = g == null ? null : g.GroupName,
                    GroupScore = g == null ? 0 : g.Score,
                    GroupTaskCompleteCount = g == null ? 0 : g.MemberList.Sum(tasksDone),
                    TaskCompleteCount = tasksDone(m),
                    ExamScoreList = ExaminationList.Select(e => e.Scores.TryGetValue(m.SeatID, out double v) ? v : 0).ToList(),
                    InteractScore = interact[i] == -9999 ? 0 : interact[i],
                    AnswerList = quizzes.Select(q => q.LastAnswers().Where(a => a.SeatID == m.SeatID.ToString()).Select(a => a.Answer).FirstOrDefault()).ToList()
                };
            }).ToList();
            return s;
        }
    }

    /// <summary>Writes a lesson summary as an .xlsx workbook.</summary>
    public class HT5ActivitySummary
    {
        /// <summary>Sheets Summary, Members and Quizzes, plus Exams and LSA when given; false when the file cannot be written.</summary>
        public bool export2Excel(string file, ActivitySummary summary, List<ExamSummary> exams = null, List<LSA_Sheet> lsa = null)
        {
            // Any exception, whether from building the workbook or from writing the file, is
            // caught and reported as false.
            try
            {
                using (XLWorkbook wb = new XLWorkbook())
                {
                    IXLWorksheet ws = wb.AddWorksheet("Summary");
                    int row = 1;
                    // Only value-type and string properties fit one cell each, written as one
                    // name/value pair per row. The list properties get their own sheets, and
                    // LearningCategory is left out.
                    foreach (var p in typeof(ActivitySummary).GetProperties().Where(p => p.PropertyType.IsValueType || p.PropertyType == typeof(string)))
                    {
                        ws.Cell(row, 1).Value = p.Name;
                        ws.Cell(row++, 2).Value = XLCellValue.FromObject(p.GetValue(summary));
                    }
                    addSheet(wb, "Members", summary.ClientSummaryList);
                    addSheet(wb, "Quizzes", summary.QuizSummaryList);
                    if (exams != null) addSheet(wb, "Exams", exams);
                    if (lsa != null) addSheet(wb, "LSA", lsa);
                    // File.Create replaces any existing file at that path.
                    using (FileStream fs = File.Create(file))
                        wb.SaveAs(fs);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>A header row of property names, then one row per item; lists are joined with ", ".</summary>
        private static void addSheet<T>(XLWorkbook wb, string name, List<T> items)
        {
            IXLWorksheet ws = wb.AddWorksheet(name);
            // Columns follow the order GetProperties returns.
            var props = typeof(T).GetProperties();
            for (int c = 0; c < props.Length; c++)
                ws.Cell(1, c + 1).Value = props[c].Name;
            // A null list leaves just the header row.
            for (int r = 0; items != null && r < items.Count; r++)
                for (int c = 0; c < props.Length; c++)
                {
                    object v = props[c].GetValue(items[r]);
                    // Collections other than strings become one cell joined with ", ", so an
                    // ExamScoreList of 80 and 0 reads "80, 0". Enums are written by name rather
                    // than by number.
                    ws.Cell(r + 2, c + 1).Value = v is System.Collections.IEnumerable list && !(v is string) ? string.Join(", ", list.Cast<object>()) : XLCellValue.FromObject(v is Enum ? v.ToString() : v);
                }
        }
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
