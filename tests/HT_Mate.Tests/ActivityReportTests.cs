/*
 * Builds one in-memory lesson and checks what the library derives from it: the base.json summary
 * written by GenBaseJson, the per-member interact scores and per-round results, the Excel export,
 * and the request row that syncActivityRecord stores in the ARM SQLite database. xUnit makes a new
 * instance for each test, so the constructor prepares the test environment and the local SQLite
 * store before every test. Each test calls lesson() afresh, so no test sees another's changes to
 * the fixture objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using gene;
using HiTeach5_Activity;
using HT_BLL;
using Newtonsoft.Json;
using Xunit;

namespace HT_Mate.Tests
{
    public class ActivityReportTests
    {
        public ActivityReportTests()
        {
            TestEnv.Ensure();
            HiTeachDBTools.H5LocalDB.InitSqlite();
        }

        /// <summary>
        /// Builds one answer for a seat; only the correct flag decides AnswerCorrectState, and the
        /// seat number is stored as text.
        /// </summary>
        private static AnswerItem ans(int seat, string answer, bool correct)
        {
            return new AnswerItem { SeatID = seat.ToString(), Answer = answer, AnswerCorrectState = correct ? EAnswerCorrectState.AnswerCorrect : EAnswerCorrectState.AnswerInCorrect };
        }

        /// <summary>4 members in 2 groups, 3 attending; 2 questions; one exam; one collection task; 2 pushes.</summary>
        private static ActivityInfo lesson()
        {
            // The single host's display name is what base.json is expected to report as hostName.
            var ci = new ClassItem { ClassName = "7A", HostList = new MemberList { new MemberInfo { MemberName = new MemberName { DisplayName = "Ms Lin" } } } };
            // Seats 1 and 2 go to group 1 and seats 3 and 4 to group 2, and member scores run 1 to
            // 4. Seat 4 is the only absent member, so 3 of 4 attend, which the base.json test
            // expects as attendCount 3 and attendRate 75.
            for (int i = 1; i <= 4; i++)
                ci.MembersList.Add(new MemberInfo { SeatID = i, MemberID = "m" + i, MemberName = new MemberName { DisplayName = "S" + i }, GroupID = i <= 2 ? "1" : "2", Score = i, MemberAttendState = i == 4 ? EAttendState.Absent : EAttendState.Attend });
            ci.GroupsList.Add(new GroupInfo { GroupID = "1", GroupName = "Red", Score = 10 });
            ci.GroupsList.Add(new GroupInfo { GroupID = "2", GroupName = "Blue", Score = 0 });
            // Group member lists are filled with the same MemberInfo objects as MembersList, so
            // each member appears in both.
            ci.GroupsList[0].MemberList.AddRange(ci.MembersList.Take(2));
            ci.GroupsList[1].MemberList.AddRange(ci.MembersList.Skip(2));
            // q1 has two answer rounds: seat 1 answers B and then A, and seat 2 answers C in the
            // second round. In the last round seat 1 is right and seat 2 wrong, matching the
            // expected 50% for q1 and answer A for seat 1.
            var q1 = new PQA_Item { Question = new QuestionInfo { QuizID = "q1", PageOrder = 1, Score = 5, CorrectAnswer = "A" } };
            q1.MemberAnswers[1] = new Member_Answer { ["1"] = ans(1, "B", false) };
            q1.MemberAnswers[2] = new Member_Answer { ["1"] = ans(1, "A", true), ["2"] = ans(2, "C", false) };
            // In q2's only round just seat 1 answers, correctly, so seat 1 answers twice and seat
            // 2 once, matching interact scores 2 and 1.
            var q2 = new PQA_Item { Question = new QuestionInfo { QuizID = "q2", PageOrder = 3, Score = 5, CorrectAnswer = "D" } };
            q2.MemberAnswers[1] = new Member_Answer { ["1"] = ans(1, "D", true) };
            var ai = new ActivityInfo
            {
                ActivityName = "Fractions", MeterialName = "Unit 3",
                StartDateTime = new DateTime(2026, 3, 2, 9, 0, 0), EndDateTime = new DateTime(2026, 3, 2, 9, 45, 0)
            };
            ai.ClassList.Add(ci);
            // The third item is a self-paced entry; interactionCount is expected to be 2, counting
            // only q1 and q2.
            ai.PQA_List.AddRange(new[] { q1, q2, new PQA_Item { IsSelfPaceInfo = true, Question = new QuestionInfo() } });
            // Only seats 1 and 2 have exam scores (80 and 60, mean 70 on a full score of 100);
            // seats 3 and 4 are expected to show 0.
            ai.ExaminationList.Add(new ExaminationItem { ExamName = "Quiz 1", QuizCount = 5, FullScore = 100, Scores = new Dictionary<int, double> { [1] = 80, [2] = 60 } });
            // Seats 1 and 3 each push one work to the collection task, matching collateCount 2 and
            // one completed task for seat 1.
            ai.CollateList.Add(new CollateSummary { CollateJobName = "Essay", StudentPushs = new Dictionary<string, string> { ["1"] = "/w/1.jpg", ["3"] = "/w/3.jpg" } });
            // Of the two materials only the second is a differentiated push, matching
            // DiffPushCount 1.
            ai.MaterialList.AddRange(new[] { new MaterialItem(), new MaterialItem { IsDiffPush = true } });
            return ai;
        }

        [Fact]
        public void GenBaseJson_writes_base_json_whose_figures_match_the_lesson()
        {
            // A fresh folder for each run, with the IES subfolder where base.json is read from
            // below.
            string folder = Path.Combine(TestEnv.WorkFolder, "lesson-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "IES"));

            BlobSyncHelper.GenBaseJson(lesson(), folder);

            var b = JsonConvert.DeserializeObject<ActivityBaseInfo>(File.ReadAllText(Path.Combine(folder, "IES", "base.json")));
            Assert.Equal("Ms Lin", b.summary.hostName);
            Assert.Equal(3, b.summary.attendCount);
            Assert.Equal(75m, b.summary.attendRate);
            // 20 equals the member scores 1 + 2 + 3 + 4 plus the group scores 10 and 0.
            Assert.Equal(20m, b.summary.totalPoint);
            Assert.Equal(2, b.summary.interactionCount);
            Assert.Equal(2, b.summary.clientInteractionCount);
            // 1.5 is the mean interact score of the two members who answered, (2 + 1) / 2.
            Assert.Equal(1.5m, b.summary.clientInteractionAverge);
            Assert.Equal(70m, b.summary.examPointRate);
            Assert.Equal(2, b.summary.collateCount);
            Assert.Equal(1, b.summary.DiffPushCount);
            Assert.Equal("50%", b.report.quizSummaryList[0].correctRateStr);
            var s1 = b.report.clientSummaryList[0];
            Assert.Equal(new[] { "A", "D" }, s1.answerList);
            Assert.Equal(2, s1.interactScore);
            Assert.Equal(1, s1.taskCompleteCount);
            // Seat 1 belongs to group Red, whose score is 10.
            Assert.Equal(10, s1.groupScore);
            Assert.Equal(new[] { 80.0, 60.0, 0.0, 0.0 }, b.report.clientSummaryList.Select(c => c.examScoreList[0]));
            Assert.Equal(new[] { "m1", "m2", "m3", "m4" }, b.student.Select(s => s.id));
        }

        [Fact]
        public void interact_scores_mark_members_without_answers()
        {
            // -9999 stands for seats 3 and 4, which gave no answer, so it is kept apart from a
            // real score of 0.
            Assert.Equal(new[] { 2.0, 1.0, -9999, -9999 }, lesson().GetInteractScoreList());
            var lsa = lesson().GetLSA_Results();
            Assert.Equal(100m, lsa[0].CorrectRate);
            Assert.Equal(0m, lsa[1].CorrectRate);
        }

        [Fact]
        public void export2Excel_writes_a_workbook_under_the_chosen_xls_name_and_fails_on_a_bad_path()
        {
            ActivityInfo ai = lesson();
            // The name ends in .xls, yet the file is opened below as an OpenXML workbook, so the
            // export is expected to write that format whatever the extension.
            string file = Path.Combine(TestEnv.WorkFolder, "summary-" + Guid.NewGuid().ToString("N") + ".xls");

            Assert.True(new HT5ActivitySummary().export2Excel(file, ai.GetActivitySummary(), ai.GetExamSummaryList(), ai.GetLSA_Results()));

            using (var fs = File.OpenRead(file))
            using (var wb = new XLWorkbook(fs))
            {
                Assert.Equal(new[] { "Summary", "Members", "Quizzes", "Exams", "LSA" }, wb.Worksheets.Select(w => w.Name));
                var members = wb.Worksheet("Members");
                // Row 1 holds the headers and rows 2 to 5 the four members.
                Assert.Equal(5, members.LastRowUsed().RowNumber());
                Assert.Contains(members.Row(1).CellsUsed(), c => c.GetString() == "Name");
                Assert.Equal("Quiz 1", wb.Worksheet("Exams").Cell(2, 1).GetString());
            }
            // A path under an existing file cannot be created, so export2Excel is expected to
            // return false rather than throw; this call passes only the summary.
            Assert.False(new HT5ActivitySummary().export2Excel(Path.Combine(file, "x.xlsx"), ai.GetActivitySummary()));
        }

        [Theory]
        [InlineData("SCHOOLANDTEACHER")]
        [InlineData("TEACHER")]
        public void syncActivityRecord_leaves_a_request_row_naming_the_record_and_blob_folders(string blobScope)
        {
            // Points the sync helper at a container, a SAS and a local record root for class A7.
            BlobSyncHelper.setBlobSyncBaseInfo("A7", "http://blob/teacher", "sas", "/records/A7");
            // Any scope keeps the login that names the teacher in the row.
            string ini = Path.Combine(HT_ARM.HiTeachEnvironment.WorkFolder, "HTConfig.ini");
            // setBlobSyncExtraInfo reads the scope from HTConfig.ini in the work folder; the file
            // is deleted in finally so later tests start without it.
            File.WriteAllText(ini, "[BLOB]\nSCOPE=" + blobScope + "\n");
            try
            {
                BlobSyncHelper.setBlobSyncExtraInfo(new ies_set { login_id = "t001" }, new ClassItem(), false);
            }
            finally
            {
                File.Delete(ini);
            }
            // The lesson backup is filled before the call; DatabaseTests shows that delayed syncs
            // write no row while it is null.
            BlobSyncer.aiBkp = BlobSyncer.preDelaySync(lesson());
            Guid id = Guid.NewGuid();

            // The row is written, then the code reaches for the upload program through user32,
            // which Linux does not have.
            Assert.Throws<DllNotFoundException>(() => BlobSyncHelper.syncActivityRecord(id, null, "/records/A7/lesson1"));

            // The row is looked up by the request id passed in. The folders sit in the ReqInfo
            // JSON and the teacher login in its own TMID column.
            DataTable dt = HT_ARM.StaticArmData.defaSqlite33A.query("SELECT ReqInfo, TMID FROM ReqCore WHERE ReqID = @p0", id.ToString());
            var si = JsonConvert.DeserializeObject<SyncInfo>((string)dt.Rows[0]["ReqInfo"]);
            Assert.Equal("/records/A7/lesson1", si.localFolder);
            // Both scopes are expected to give the same blob folder.
            Assert.Equal("records", si.blobFolder);
            Assert.Equal("t001", dt.Rows[0]["TMID"]);
        }
    }
}
