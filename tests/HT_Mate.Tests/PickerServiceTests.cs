/*
 * Calls the three CoreService2 picker lookups synchronously against the stub, for teacher info,
 * school info and a class's student list. It checks the data they return for the signed-in school
 * and its current period. host_now from the sign-in record is parsed into the CoreService2Info
 * that every call needs.
 */
using System.Linq;
using System.Net;
using System.Threading;
using gene;
using HT_Remote;
using Newtonsoft.Json;
using Xunit;

namespace HT_Mate.Tests
{
    public class PickerServiceTests
    {
        public PickerServiceTests() { TestEnv.Ensure(); }

        [Fact]
        public void roster_and_exam_pickers_get_classes_exams_and_students_from_the_service()
        {
            ies_set ies = TestEnv.SignIn();
            var info = JsonConvert.DeserializeObject<CoreService2Info>(ies.host_now);
            var ct = CancellationToken.None;

            // The teacher has one personal class, found by its student list with three students,
            // one school matching school_now, and an exam whose paper blob path is returned as is.
            IES5TeacherInfoResult t = CoreService2.IES5TeacherInfo(ies.id_token, ies.access_token, info, ct);
            Assert.Equal(HttpStatusCode.OK, t.StatusCode);
            classInfo club = t.courses.SelectMany(c => c.classes).Single();
            Assert.Equal(("list-club", 3), (club.stuListId, club.stuCnt));
            Assert.Equal(ies.school_now, t.schools.Single().schoolId);
            Assert.Equal("exam/ex-t1/pp-t1", t.exams.Single().papers[0].blob);

            IES5TeacherSchoolInfoResult s = CoreService2.IES5SchoolInfo(ies.school_now, ies.id_token, ies.access_token, info, ct);
            Assert.Equal(HttpStatusCode.OK, s.StatusCode);
            // Every subject returned belongs to the school's current period.
            Assert.All(s.subjects, x => Assert.Equal(ies.school_period_now, x.periodId));
            classDetail c7a = s.courses.SelectMany(c => c.classes).First();
            Assert.Equal(("cls-7a", "g7", 4, 2), (c7a.id, c7a.gradeid, c7a.stuCnt, c7a.grpCnt));
            Assert.Equal("Grade 7", s.grades.Single(g => g.id == c7a.gradeid).name);
            Assert.Equal(new[] { "cls-7a" }, s.exams.Single(e => e.period.id == ies.school_period_now).classes);

            // A school class without a student list goes by its class code, a personal class by its list.
            Assert.Equal(4, CoreService2.IES5StudentsList("school", ies.school_now, "", "cls-7a", ies.id_token, ies.access_token, info, ct).students.Count);
            // A private class passes no school id and uses its list id as the class code.
            Assert.Equal(3, CoreService2.IES5StudentsList("private", null, "list-club", "list-club", ies.id_token, ies.access_token, info, ct).students.Count);
        }
    }
}
