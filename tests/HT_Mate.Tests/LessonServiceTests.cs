/*
 * Drives IES5 lesson calls against the service stub and reads back what the stub received through
 * TestEnv.StubState. A lesson is created, and a lesson record is created and then updated twice.
 * The stub must be running and SignIn supplies the tokens and host info. The last test covers
 * refused requests and a missing host.
 */
using System;
using System.Linq;
using System.Threading;
using gene;
using HiTeach5_Activity;
using HT_Remote;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HT_Mate.Tests
{
    public class LessonServiceTests
    {
        public LessonServiceTests() { TestEnv.Ensure(); }

        [Fact]
        public void createLesson_sends_a_school_class_as_a_school_lesson_with_school_id_and_group_id()
        {
            ies_set ies = TestEnv.SignIn();
            var ci = new ClassItem { Scope = EScope.SchoolClass, CID = "cls-7a", CourseID = "sc-math7" };
            var agent = new agent_set { channel = new agent_channel { channel = "ch9", host = "host1" } };

            IES5CreateLessonResult r = IES5.createLesson(ci, ies, agent, CancellationToken.None).Result;

            Assert.Equal(200, r.status);
            // The stub keeps every request body it receives, so the newest entry is the one this
            // call sent.
            JObject sent = (JObject)TestEnv.StubState()["lessons"].Last;
            Assert.Equal("school", (string)sent["lesson_scope"]);
            Assert.Equal("s001", (string)sent["school_id"]);
            Assert.Equal("cls-7a", (string)sent["group_id"]);
            Assert.Equal("ch9", (string)sent["channel"]);
            // The lesson name begins with the teacher name followed by a space.
            Assert.StartsWith("Ms Lin ", (string)sent["lesson_name"]);
        }

        [Fact]
        public void lesson_record_is_created_then_updated_with_duration_and_attending_count()
        {
            ies_set ies = TestEnv.SignIn();
            string lessonId = Guid.NewGuid().ToString();
            var ci = new ClassItem { Scope = EScope.Class, CID = "cls-club", StuListID = "list-club", CourseID = "tc-reading" };
            // One Absent and two non-absent members; the update later reports up-mCount 2, so only
            // the absent one is left out.
            ci.MembersList.Add(new MemberInfo { MemberAttendState = EAttendState.Attend });
            ci.MembersList.Add(new MemberInfo { MemberAttendState = EAttendState.Absent });
            ci.MembersList.Add(new MemberInfo { MemberAttendState = EAttendState.present });

            // A Class scope is sent as private, with no school_id, and the group list holds
            // StuListID, not CID.
            Assert.True(IES5.createLessonLecord(lessonId, ci, ies, CancellationToken.None).Result);
            JObject rec = TestEnv.StubState()["lessonRecords"].Children<JObject>().Single(x => (string)x["lesson_id"] == lessonId);
            Assert.Equal("private", (string)rec["lesson_scope"]);
            Assert.Null(rec["school_id"]);
            Assert.Equal(new[] { "list-club" }, rec["group_list"].Select(x => (string)x));

            // 2730.6 seconds arrives as up-duration 2731, so the fraction is rounded up rather
            // than dropped.
            var ai = new ActivityInfo { Duration = TimeSpan.FromSeconds(2730.6), MeterialName = "Unit 3" };
            ai.ClassList.Add(ci);
            Assert.True(IES5.updateLessonLecord(lessonId, ai, ies, CancellationToken.None).Result);
            // Reuses the static ies5ParamStr and cs2ApiInfoStr, so this call comes after
            // updateLessonLecord in the test.
            Assert.True(IES5.updateLessonRecord(IES5.ies5ParamStr, ies, JsonConvert.DeserializeObject<CoreService2Info>(IES5.cs2ApiInfoStr), CancellationToken.None).Result);

            // Each update is appended to the record's updates list; the last one is checked.
            JObject upd = (JObject)TestEnv.StubState()["lessonRecords"].Children<JObject>().Single(x => (string)x["lesson_id"] == lessonId)["updates"].Last;
            Assert.Equal("Unit 3", (string)upd["lesson_name"]);
            var grants = upd["grant_types"].ToDictionary(g => (string)g["grant_type"], g => g["data"]);
            Assert.Equal(2731, (int)grants["up-duration"]);
            Assert.Equal(2, (int)grants["up-mCount"]);
            Assert.True(grants.ContainsKey("up-TimeLine") && grants.ContainsKey("up-ActivityInfo"));
        }

        [Fact]
        public void refused_or_failed_calls_give_false_or_the_400_result()
        {
            ies_set ies = TestEnv.SignIn();
            var info = JsonConvert.DeserializeObject<CoreService2Info>(ies.host_now);
            // An unknown lesson_id is reported as false, not as an exception.
            Assert.False(IES5.updateLessonRecord("{\"lesson_id\":\"none\"}", ies, info, CancellationToken.None).Result);
            ies.id_token = "forged";
            Assert.False(IES5.createLessonLecord("x", new ClassItem { CID = "c" }, ies, CancellationToken.None).Result);

            // Without host_now, createLesson returns a 400 result with error "-1" and a message
            // instead of throwing.
            ies.host_now = null;
            IES5CreateLessonResult r = IES5.createLesson(new ClassItem(), ies, new agent_set { channel = new agent_channel() }, CancellationToken.None).Result;
            Assert.Equal(400, r.status);
            Assert.Equal("-1", r.error);
            Assert.False(string.IsNullOrEmpty(r.message));
        }
    }
}
