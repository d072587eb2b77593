/*
 * Checks how Mapping turns service student lists and local student lists into ClassItem members
 * and groups. Seat numbers come from no, or from irs after reSeatID. Groups are sorted by id, and
 * students without a group share the "_zzZZZ!" bucket, which sorts last. It also covers dynamic
 * round-robin classes and the single-entry host list.
 */
using System.Collections.Generic;
using System.Linq;
using HiTeach5_Activity;
using HT_ARM;
using HT_Remote;
using Xunit;

namespace HT_Mate.Tests
{
    public class MappingTests
    {
        public MappingTests() { TestEnv.Ensure(); }

        /// <summary>
        /// Builds a student whose fields are derived from the id, with a fixed school and type, so
        /// that only no, group and irs vary between cases.
        /// </summary>
        private static studentInfo Stu(string id, string no, string groupId = null, string groupName = null, string irs = null)
        {
            return new studentInfo { id = id, name = "N" + id, no = no, irs = irs, groupId = groupId, groupName = groupName, schoolId = "S1", picture = "http://p/" + id, type = 1 };
        }

        [Fact]
        public void IES5Students2ClassItem_builds_members_groups_and_one_ungrouped_bucket_for_empty_group_ids()
        {
            // Two students share g1 and one has a blank group, which gives three groups: g1, g2
            // and the ungrouped bucket.
            var res = new IES5StudentInfoResult { students = new List<studentInfo> {
                Stu("a", "1", "g2", "Two"), Stu("b", "2", "g1", ""), Stu("c", "3", "g1", "One"), Stu("d", "4", "") } };
            var extra = new Ies5ExtraInfo { courseName = "Math", idSubject = "sub", idCourse = "c1", gradeid = "G7", scope = "School" };

            ClassItem ci = Mapping.IES5Students2ClassItem(res, "7A", "cls1", extra, "school");

            Assert.Equal(EScope.School, ci.Scope);
            Assert.Equal("G7", ci.GradeID);
            // SeatID is parsed from each student's no.
            Assert.Equal(new[] { 1, 2, 3, 4 }, ci.MembersList.Select(m => m.SeatID));
            Assert.Equal(EGroupState.eAtGroup, ci.GroupState);
            Assert.Equal(new[] { "g1", "g2", "_zzZZZ!" }, ci.GroupsList.Select(g => g.GroupID));
            // b names g1 with an empty string, yet the group keeps the name "One" from c.
            Assert.Equal("One", ci.GroupsList[0].GroupName);
            Assert.Equal(new[] { "b", "c" }, ci.GroupsList[0].MemberList.Select(m => m.StudentID));
            // d has an empty group id, so it points at index 3, the bucket, which is the third
            // group (index origin aside, as the mapping assigns it).
            Assert.Equal(3, ci.MembersList.Single(m => m.StudentID == "d").GroupIndex);
            // All four students land in exactly one group.
            Assert.Equal(4, ci.GroupsList.Sum(g => g.MemberList.Count));
        }

        [Fact]
        public void IES5Students2ClassItem_with_one_group_or_other_scope_stays_ungrouped_class()
        {
            var res = new IES5StudentInfoResult { students = new List<studentInfo> { Stu("a", "1", "g1"), Stu("b", "2", "g1") } };
            // With a single real group the class stays ungrouped, and the private scope maps to
            // EScope.Class with an empty CourseID.
            ClassItem ci = Mapping.IES5Students2ClassItem(res, "7A", "cls1", new Ies5ExtraInfo { scope = "private" }, "private");

            Assert.Equal(EScope.Class, ci.Scope);
            Assert.Equal(EGroupState.eNonegroup, ci.GroupState);
            Assert.Empty(ci.GroupsList);
            Assert.Equal(string.Empty, ci.CourseID);
        }

        [Fact]
        public void IES5Students2ClassItemN_keeps_course_fields_and_member_ids()
        {
            var res = new IES5StudentInfoResult { students = new List<studentInfo> { Stu("a", "5", "1"), Stu("b", "6", "2"), Stu("c", "7", "") } };
            ClassItem ci = Mapping.IES5Students2ClassItemN(res, "7A", "cls1", "Math", "sub", "Maths", "c1", "G7", "Grade 7", "School A", "list1", EScope.SchoolClass);

            Assert.Equal("G7", ci.GradeID);
            Assert.Equal("Grade 7", ci.GradeName);
            Assert.Equal("list1", ci.StuListID);
            Assert.Equal(EScope.SchoolClass, ci.Scope);
            Assert.Equal(new[] { "a", "b", "c" }, ci.MembersList.Select(m => m.MemberID));
            // Numeric group ids "1" and "2" keep their text; the blank one goes to the bucket.
            Assert.Equal(new[] { "1", "2", "_zzZZZ!" }, ci.GroupsList.Select(g => g.GroupID));
        }

        [Fact]
        public void reSeatID_uses_irs_when_complete_and_unique()
        {
            // The irs values are all filled and distinct, so they replace no and the list is
            // re-sorted: b (11) before a (12).
            var res = new IES5StudentInfoResult { students = new List<studentInfo> { Stu("a", "1", irs: "12"), Stu("b", "2", irs: "11") } };
            Mapping.reSeatID(res, "school", "c", "l");
            Assert.Equal(new[] { "11", "12" }, res.students.Select(s => s.no));
            Assert.Equal(new[] { "b", "a" }, res.students.Select(s => s.id));
        }

        [Fact]
        public void reSeatID_renumbers_repeated_then_blank_numbers_past_the_maximum()
        {
            // irs repeats 5, so irs is not used; no is fixed instead. The first 3 stays, the
            // repeated 3 becomes 4 (max 3 plus 1), the blank becomes 5 and the non-numeric "x"
            // becomes 6, in list order.
            var res = new IES5StudentInfoResult { students = new List<studentInfo> {
                Stu("a", "1", irs: "5"), Stu("b", "3", irs: "5"), Stu("c", "3", irs: "6"), Stu("d", "", irs: "7"), Stu("e", "x", irs: "8") } };
            Mapping.reSeatID(res, "school", "c", "l");
            Assert.Equal(new[] { "1", "3", "4", "5", "6" }, res.students.Select(s => s.no));
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, res.students.Select(s => s.id));
        }

        [Fact]
        public void HTStudents2ClassItem_orders_local_groups_by_number()
        {
            // Group ids 10 and 2 compare as numbers, giving 2 before 10, where a text sort would
            // give the reverse; group 0 means no group.
            var list = new List<localStudentInfo> {
                new localStudentInfo { MemberID = "1", name = "A", seatId = 1, groupId = 10, groupName = "Ten" },
                new localStudentInfo { MemberID = "2", name = "B", seatId = 2, groupId = 2, groupName = "Two" },
                new localStudentInfo { MemberID = "3", name = "C", seatId = 3, groupId = 0 } };
            ClassItem ci = Mapping.HTStudents2ClassItem(list, "Local", "7", new Ies5ExtraInfo(), "");

            Assert.Equal(EGroupLocationType.eFreeLocation, ci.GroupLocationType);
            Assert.Equal(new[] { "2", "10", "_zzZZZ!" }, ci.GroupsList.Select(g => g.GroupID));
            Assert.Equal("_zzZZZ!", ci.MembersList[2].GroupID);
        }

        [Fact]
        public void newDynamicClassItem_deals_members_round_robin()
        {
            // Seat n goes to group (n-1) mod 3, so group 0 gets seats 1, 4, 7 and 10 and the sizes
            // come out 4, 3, 3.
            ClassItem ci = Mapping.newDynamicClassItem("Quick", 3, 10);

            Assert.Equal(10, ci.MembersList.Count);
            Assert.Equal(new[] { 4, 3, 3 }, ci.GroupsList.Select(g => g.MemberList.Count));
            Assert.Equal(new[] { 1, 4, 7, 10 }, ci.GroupsList[0].MemberList.Select(m => m.SeatID));
            Assert.Equal(EGroupState.eAtGroup, ci.GroupState);
            // A single group produces no group list at all.
            Assert.Empty(Mapping.newDynamicClassItem("Solo", 1, 4).GroupsList);
        }

        [Fact]
        public void updateHostList_adds_one_host_then_updates_it()
        {
            var ci = new ClassItem();
            // The host always has MemberID "0"; the second call overwrites its name and photo
            // instead of adding an entry.
            Mapping.updateHostList(ci, "Teacher", "p1");
            Mapping.updateHostList(ci, "Teacher B", "p2");

            Assert.Single(ci.HostList);
            Assert.Equal("0", ci.HostList[0].MemberID);
            Assert.Equal("Teacher B", ci.HostList[0].MemberName.DisplayName);
            Assert.Equal("p2", ci.HostList[0].MemberPhoto);
        }
    }
}
