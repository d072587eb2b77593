/*
 * Data classes for a class roster: a class holds its hosts, members and groups, and each group
 * keeps a member list and a score of its own. Several enums give two or more names to one value;
 * for example, attend, present and Attend all mean 2.
 */
using System;
using System.Collections.Generic;

namespace HiTeach5_Activity
{
    /// <summary>List of the activity model; serialised as a plain JSON array.</summary>
    public class DisposableList<T> : List<T>
    {
    }

    /// <summary>
    /// school and SchoolClass are aliases of School (1), and no name has the value 4.
    /// </summary>
    public enum EScope { Class = 0, School = 1, school = School, Group = 2, PrivateClass = 3, SchoolClass = School, Teacher = 5 }

    public enum EGroupState { eNonegroup = 0, eAtGroup = 1, Provisional = 2, enable = 3 }

    public enum EGroupLocationType { eFixLocation = 0, eFreeLocation = 1, eDynamicLocation = 2, Local = 3, AS = 4 }

    /// <summary>
    /// Only Attend, together with its aliases attend and present, counts toward AttendCount in the
    /// lesson summary. Every other state, Default included, counts as not attending.
    /// </summary>
    public enum EAttendState { Default = 0, UnCall = 1, Attend = 2, attend = Attend, present = Attend, Absent = 3, Off_Official = 4, Off_Personal = 5, Off_Sick = 6, Unspecified = 7 }

    public enum EBindMemberStateType { NotExist = 0, Exist = 1 }

    public class MemberName
    {
        public string DisplayName { get; set; }
    }

    public class MemberInfo
    {
        public string MemberID { get; set; }
        public string StudentID { get; set; }
        public MemberName MemberName { get; set; } = new MemberName();
        public string MemberPhoto { get; set; }
        /// <summary>
        /// Compared as text with answer and collate seat ids, and used as an integer key into exam
        /// scores.
        /// </summary>
        public int SeatID { get; set; }
        public int MemberIndex { get; set; }
        public string SchoolID { get; set; }
        public string SchoolName { get; set; }
        /// <summary>
        /// Links the member to the GroupInfo with the same GroupID in its class.
        /// </summary>
        public string GroupID { get; set; }
        public int GroupIndex { get; set; }
        public int Ies_Type { get; set; }
        public int Score { get; set; }
        public int RemoteID { get; set; }
        public EAttendState MemberAttendState { get; set; }
        public EBindMemberStateType BindMemberState { get; set; }
    }

    public class MemberList : DisposableList<MemberInfo>
    {
    }

    public class ScoreChange
    {
    }

    public class BehaviorScore
    {
        public int Score { get; set; }
        public DisposableList<ScoreChange> Changes { get; set; }
        public long TimeStamp { get; set; }
    }

    public class GroupInfo
    {
        public int GroupIndex { get; set; }
        public string GroupID { get; set; }
        public string GroupName { get; set; }
        public int MemberCount { get; set; }
        public int Score { get; set; }
        public BehaviorScore BehaviorScore { get; set; }
        /// <summary>
        /// Kept apart from the class's MembersList; group task counts in the summary walk this
        /// list.
        /// </summary>
        public DisposableList<MemberInfo> MemberList { get; set; } = new DisposableList<MemberInfo>();
    }

    public class ClassItem
    {
        public string ClassName { get; set; }
        public string CID { get; set; }
        public string CourseName { get; set; }
        public string CourseID { get; set; }
        public string SubjectID { get; set; }
        public string SubjectName { get; set; }
        public string GradeID { get; set; }
        public string GradeName { get; set; }
        public string SchoolName { get; set; }
        public string StuListID { get; set; }
        public EScope Scope { get; set; }
        public EGroupState GroupState { get; set; }
        public EGroupLocationType GroupLocationType { get; set; }
        /// <summary>
        /// Has no initializer, so it may be null. The summary takes its first member's display name
        /// as the host.
        /// </summary>
        public MemberList HostList { get; set; }
        public DisposableList<MemberInfo> MembersList { get; set; } = new DisposableList<MemberInfo>();
        public DisposableList<GroupInfo> GroupsList { get; set; } = new DisposableList<GroupInfo>();
    }
}
