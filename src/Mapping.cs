/*
 * Builds HiTeach5_Activity.ClassItem rosters from IES5 student lists, from local student lists, or
 * from generated placeholder members, and keeps a class's host entry up to date. Each builder
 * fills the class fields, then adds one MemberInfo per student with a 1-based MemberIndex in input
 * order, collecting distinct group IDs in a private Ies5Group list as it goes. Only when at least
 * two distinct groups were found does it create GroupInfo entries, link members to them, and
 * append a catch-all group for members without one. reSeatID rewrites IES5 students' no values in
 * place into distinct integer strings, the field the IES5 builders turn into SeatID with
 * Convert.ToInt32.
 */
using static HT_ARM.HiTeachLink;
using HT_Remote;
using System;
using System.Collections.Generic;

namespace HT_Mate
{
    public class Mapping
    {
        /// <summary>
        /// Working record for one distinct group found while scanning members. groupId is the key
        /// compared against each member's GroupID, groupName keeps the first non-empty name seen
        /// for that ID, and gId holds a numeric ID that only HTStudents2ClassItem fills and sorts
        /// by.
        /// </summary>
        private class Ies5Group
        {
            public int gId { get; set; }

			public string groupId { get; set; }
			
			public string groupName { get; set; }
		}

        /// <summary>
        /// Keeps exactly one host entry in view: the first HostList entry is either updated in
        /// place or created, so calling this repeatedly never grows the list beyond its existing
        /// size or one.
        /// </summary>
        public static void updateHostList(HiTeach5_Activity.ClassItem ci, string HostName, string MemberPhoto)
        {
            if (ci.HostList == null)
            {
                ci.HostList = new HiTeach5_Activity.MemberList();
            }

            // Only entry 0 is changed; any further entries stay as they are. The existing entry's
            // MemberName is written to directly, so it must not be null.
            if (ci.HostList.Count > 0)
            {
                HiTeach5_Activity.MemberInfo mi = ci.HostList[0];
                HiTeach5_Activity.MemberName mn = mi.MemberName;
				mn.DisplayName = HostName;
                mi.MemberPhoto = MemberPhoto;
            }
            else
            {
                HiTeach5_Activity.MemberInfo mi = new HiTeach5_Activity.MemberInfo();
                HiTeach5_Activity.MemberName mn = new HiTeach5_Activity.MemberName();
                // A newly created host always gets MemberID "0" and a MemberName object made here,
                // unlike students, whose MemberName is taken from the new MemberInfo.
                mi.MemberID = "0";
                mi.MemberName = mn;
				mn.DisplayName = HostName;
                ci.HostList.Add(mi);
                mi.MemberPhoto = MemberPhoto;
            }
        }

        /// <summary>
        /// 暫存
        /// </summary>
        public static HiTeach5_Activity.ClassItem IES5Students2ClassItemN(IES5StudentInfoResult StudentInfoResult, string className, string classID, string CourseName, string SubjectID, string SubjectName, string CourseID, string GradeID, string GradeName, string SchoolName, string stuListIdSel, HiTeach5_Activity.EScope scope)
        {
            // Copies every argument onto the new ClassItem as given, with no null-to-empty
            // substitution as in IES5Students2ClassItem. It fixes the location type to
            // eFixLocation and leaves members and groups to buildNewClass.
            HiTeach5_Activity.ClassItem ci = new HiTeach5_Activity.ClassItem();

            ci.CourseName = CourseName;
            ci.ClassName = className;
            ci.CID = classID;
            ci.SubjectID = SubjectID;
            ci.SubjectName = SubjectName;
            ci.CourseID = CourseID;
            ci.GradeID = GradeID;
            ci.GradeName = GradeName;
            ci.SchoolName = SchoolName;
            ci.GroupLocationType = HiTeach5_Activity.EGroupLocationType.eFixLocation;
            ci.Scope = scope;
            ci.StuListID = stuListIdSel;

            return buildNewClass(StudentInfoResult, ci);
        }

        /// <summary>
        /// 換成 IES5班級資訊
        /// </summary>
        public static HiTeach5_Activity.ClassItem IES5Students2ClassItem(IES5StudentInfoResult StudentInfoResult, string className, string classID, Ies5ExtraInfo ies5ExtraInfo, string grant_type)
        {
            HiTeach5_Activity.ClassItem ci = new HiTeach5_Activity.ClassItem();

			// Null or empty values from the extra info become string.Empty so the ClassItem never
			// holds null for these fields. GradeID below is only assigned when present, so it
			// otherwise keeps the ClassItem default.
			if ((ies5ExtraInfo.courseName==null) || (ies5ExtraInfo.courseName.Length==0)) {
				ci.CourseName = string.Empty;
			}
			else {
				ci.CourseName = ies5ExtraInfo.courseName;
			}
            ci.ClassName = className;
            ci.CID = classID;
			if ((ies5ExtraInfo.idSubject==null) || (ies5ExtraInfo.idSubject.Length==0)) {
				ci.SubjectID = string.Empty;
			}
			else {
				ci.SubjectID = ies5ExtraInfo.idSubject;
			}
			if ((ies5ExtraInfo.idCourse==null) || (ies5ExtraInfo.idCourse.Length==0)) {
				ci.CourseID = string.Empty;
			}
			else {
				ci.CourseID = ies5ExtraInfo.idCourse;
			}
			if (!string.IsNullOrEmpty(ies5ExtraInfo.gradeid)) {
				ci.GradeID = ies5ExtraInfo.gradeid;
			}
            ci.GroupLocationType = HiTeach5_Activity.EGroupLocationType.eFixLocation;

			// Matching is case-insensitive through ToLower: "School" or "SCHOOL" give
			// EScope.School, while null, empty or any other text gives EScope.Class.
			if ((ies5ExtraInfo.scope==null) || (ies5ExtraInfo.scope.Length==0)) {
				ci.Scope = HiTeach5_Activity.EScope.Class;
			}
			else {
				if (ies5ExtraInfo.scope.ToLower()=="school") { ci.Scope = HiTeach5_Activity.EScope.School; }
                else { ci.Scope = HiTeach5_Activity.EScope.Class; }
			}

            int index = 1;
            List<Ies5Group> g = new List<Ies5Group>();

            #region MemberList
            int Mbrcnt=0;
            int GroupID_none =0;            
            // Students are taken in list order, so MemberIndex follows the order of
            // StudentInfoResult.students. Unlike buildNewClass, MemberID and Ies_Type are not set
            // here.
            foreach (studentInfo mbr in StudentInfoResult.students) {
                HiTeach5_Activity.MemberInfo mi = new HiTeach5_Activity.MemberInfo();
                // DisplayName is written on a freshly created MemberInfo, so this relies on the
                // new MemberInfo already holding a MemberName object.
                mi.MemberName.DisplayName = mbr.name;
                mi.StudentID = mbr.id;
                // Convert.ToInt32 turns a null no into 0 but throws FormatException on non-numeric
                // text, which aborts the whole build. reSeatID rewrites no into integer strings.
                mi.SeatID = System.Convert.ToInt32(mbr.no);
                mi.MemberIndex = index;
                mi.SchoolID = mbr.schoolId;
                mi.SchoolName = string.Empty;
                // GroupID_none counts students with no groupId; it later decides whether the
                // catch-all group is added.
                if (string.IsNullOrEmpty(mbr.groupId))
                    GroupID_none ++;
                else    
                    Mbrcnt ++;
                mi.GroupID = mbr.groupId;
                mi.MemberPhoto = mbr.picture;
                ci.MembersList.Add(mi);
                index++;
                // Linear scan over the groups found so far. IDs in g are unique, so at most one
                // matches. The first non-empty name wins: members (g1, "") then (g1, "Red") leave
                // g1 named "Red".
                if (!string.IsNullOrEmpty(mbr.groupId)) {
                    bool exist = false;
                    Ies5Group foundGroup = null;
                    foreach (Ies5Group gg in g) {
                        if (gg.groupId == mbr.groupId) {
                            exist = true;
                            foundGroup = gg;
                        }
                    }
                    if (exist) {
                        if ((foundGroup.groupName == null) || (foundGroup.groupName.Length == 0)) {
                            foundGroup.groupName = mbr.groupName;
                        }
                    }
                    else {
                        Ies5Group g1 = new Ies5Group();
                        g1.groupId = mbr.groupId;
                        g1.groupName = mbr.groupName;
                        g.Add(g1);
                    }
                }
            }
            #endregion

            #region Group
            // GroupsList is replaced with a fresh list on every call, and the state starts as
            // eNonegroup until groups are actually built.
            ci.GroupsList = new HiTeach5_Activity.DisposableList<HiTeach5_Activity.GroupInfo>();
            ci.GroupState = HiTeach5_Activity.EGroupState.eNonegroup;
            int groupID = 1;
            // Grouping needs two or more distinct group IDs. With one group or none, GroupsList
            // stays empty, GroupState stays eNonegroup, and members keep their received GroupID
            // with GroupIndex unset.
            if (g.Count > 1) {
                // string.CompareTo orders IDs as text, not numbers: "1", "2", "10" sort as "1",
                // "10", "2" and receive GroupIndex 1, 2, 3.
                g.Sort(delegate(Ies5Group x, Ies5Group y) {
                    return x.groupId.CompareTo(y.groupId);
                } );
                foreach (Ies5Group gg in g) {
                    HiTeach5_Activity.GroupInfo gi = new HiTeach5_Activity.GroupInfo();
                    gi.GroupIndex = groupID;
                    gi.GroupID = gg.groupId;
                    gi.GroupName = gg.groupName;
                    ci.GroupsList.Add(gi);
                    groupID++;

                    // Each group rescans the whole member list and tags matching members with its
                    // GroupIndex, so the cost is groups × members.
                    foreach (HiTeach5_Activity.MemberInfo mi in ci.MembersList) {
                        if (mi.GroupID == gg.groupId) {	// 同一組
                            mi.GroupIndex = gi.GroupIndex;
                            gi.MemberList.Add(mi);
                        }
                    }
                }
                
                // The catch-all group takes the next index after the last real group (three groups
                // give it 4). Ungrouped members get their GroupID rewritten to "_zzZZZ!" so they
                // match this group's GroupID. Its name comes from the localized UI string table.
                if(GroupID_none > 0) // 如果有未分組的加至 group列表
                {
                    HiTeach5_Activity.GroupInfo gi = new HiTeach5_Activity.GroupInfo();
                    gi.GroupIndex = groupID;
                    gi.GroupID = "_zzZZZ!";
                    gi.GroupName = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005307");
                    foreach (HiTeach5_Activity.MemberInfo mi in ci.MembersList) {
                        if (string.IsNullOrEmpty(mi.GroupID)) {	// 同一組
                            mi.GroupID = gi.GroupID;
                            mi.GroupIndex = gi.GroupIndex;
                            gi.MemberList.Add(mi);
                        }
                    }
                    ci.GroupsList.Add(gi);
                }
                ci.GroupState = HiTeach5_Activity.EGroupState.eAtGroup;
            }
            #endregion

            return ci;
        }

        /// <summary>
        /// Fills the MembersList and GroupsList of the ClassItem it is given and returns that same
        /// object. The steps match IES5Students2ClassItem, except that each member also takes
        /// MemberID and Ies_Type from the student's id and type. MembersList is added to without
        /// being created here, so it must already exist on the ClassItem.
        /// </summary>
        private static HiTeach5_Activity.ClassItem buildNewClass(IES5StudentInfoResult StudentInfoResult, HiTeach5_Activity.ClassItem newClass) {
            
            int index = 1;
            List<Ies5Group> g = new List<Ies5Group>();

            #region MemberList
            int Mbrcnt=0;
            int GroupID_none =0;
            foreach (studentInfo mbr in StudentInfoResult.students) {
                HiTeach5_Activity.MemberInfo mi = new HiTeach5_Activity.MemberInfo();
                mi.MemberID = mbr.id;
                mi.Ies_Type = mbr.type;
                mi.MemberName.DisplayName = mbr.name;
                mi.StudentID = mbr.id;
                // Same conversion rule as above: a null no becomes 0, and non-numeric text throws
                // and ends the build.
                mi.SeatID = System.Convert.ToInt32(mbr.no);
                mi.MemberIndex = index;
                mi.SchoolID = mbr.schoolId;
                mi.SchoolName = string.Empty;
                if (string.IsNullOrEmpty(mbr.groupId))
                    GroupID_none ++;
                else
                    Mbrcnt ++;
                mi.GroupID = mbr.groupId;
                mi.MemberPhoto = mbr.picture;
                newClass.MembersList.Add(mi);
                index++;
                if (!string.IsNullOrEmpty(mbr.groupId)) {
                    bool exist = false;
                    Ies5Group foundGroup = null;
                    foreach (Ies5Group gg in g) {
                        if (gg.groupId == mbr.groupId) {
                            exist = true;
                            foundGroup = gg;
                        }
                    }
                    if (exist) {
                        if ((foundGroup.groupName == null) || (foundGroup.groupName.Length == 0)) {
                            foundGroup.groupName = mbr.groupName;
                        }
                    }
                    else {
                        Ies5Group g1 = new Ies5Group();
                        g1.groupId = mbr.groupId;
                        g1.groupName = mbr.groupName;
                        g.Add(g1);
                    }
                }
            }
            #endregion

            #region Group
            newClass.GroupsList = new HiTeach5_Activity.DisposableList<HiTeach5_Activity.GroupInfo>();
            newClass.GroupState = HiTeach5_Activity.EGroupState.eNonegroup;
            int groupID = 1;
            // Same grouping rule: at least two distinct IDs, text order of groupId for GroupIndex,
            // then the "_zzZZZ!" catch-all group last when any student had no groupId.
            if (g.Count > 1) {
                g.Sort(delegate(Ies5Group x, Ies5Group y) {
                    return x.groupId.CompareTo(y.groupId);
                } );
                foreach (Ies5Group gg in g) {
                    HiTeach5_Activity.GroupInfo gi = new HiTeach5_Activity.GroupInfo();
                    gi.GroupIndex = groupID;
                    gi.GroupID = gg.groupId;
                    gi.GroupName = gg.groupName;
                    newClass.GroupsList.Add(gi);
                    groupID++;

                    foreach (HiTeach5_Activity.MemberInfo mi in newClass.MembersList) {
                        if (mi.GroupID == gg.groupId) {	// 同一組
                            mi.GroupIndex = gi.GroupIndex;
                            gi.MemberList.Add(mi);
                        }
                    }
                }
                
                if(GroupID_none > 0) // 如果有未分組的加至 group列表
                {
                    HiTeach5_Activity.GroupInfo gi = new HiTeach5_Activity.GroupInfo();
                    gi.GroupIndex = groupID;
                    gi.GroupID = "_zzZZZ!";
                    gi.GroupName = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005307");
                    foreach (HiTeach5_Activity.MemberInfo mi in newClass.MembersList) {
                        if (string.IsNullOrEmpty(mi.GroupID)) {	// 同一組
                            mi.GroupID = gi.GroupID;
                            mi.GroupIndex = gi.GroupIndex;
                            gi.MemberList.Add(mi);
                        }
                    }
                    newClass.GroupsList.Add(gi);
                }
                newClass.GroupState = HiTeach5_Activity.EGroupState.eAtGroup;
            }
            #endregion

            return newClass;
        }

        /// <summary>
        /// Works in place on the students list in three stages. It validates irs and no and logs
        /// duplicates. It then replaces no with irs if every irs is present and distinct. Finally
        /// it gives fresh numbers to missing, invalid or repeated no values and sorts by the
        /// numeric no.
        /// </summary>
        public static void reSeatID(IES5StudentInfoResult studentInfoResult, string scope, string class_code, string stuListId)
        {
            bool iesCheck1 = true;
            bool iesCheck2 = true;
            // A null result, a null list or an empty list skips validation. The method returns at
            // the second null check for the first two cases, while an empty list passes through
            // the remaining stages with nothing to do.
            if(studentInfoResult == null)
            {
                iesCheck1 = false;
                iesCheck2 = false;
            }
            else if(studentInfoResult.students == null)
            {
                iesCheck1 = false;
                iesCheck2 = false;
            }
            else if(studentInfoResult.students.Count < 1)
            {
                iesCheck1 = false;
                iesCheck2 = false;
            }
            else
            {
                bool reIRS = false;
                bool reNO = false;
                List<string> irsList = new List<string>();
                List<string> noList = new List<string>();
                string reIrsNo = string.Empty;
                string reNOno = string.Empty;
                // iesCheck1 stays true only if every student has a non-empty irs and no irs value
                // repeats.
                foreach (var stu in studentInfoResult.students)
                {
                    if (string.IsNullOrEmpty(stu.irs)) iesCheck1 = false;
                    if (string.IsNullOrEmpty(stu.no)) iesCheck2 = false;

                    // 檢查是否有重複的IRS號碼
                    if (irsList.Contains(stu.irs))
                    {
                        reIRS = true;
                        reIrsNo = stu.irs;
                    }
                    else
                    {
                        irsList.Add(stu.irs);
                    }

                    // 檢查是否有重複的NO號碼
                    if (noList.Contains(stu.no))
                    {
                        reNO = true;
                        reNOno = stu.no;
                    }
                    else
                    {
                        noList.Add(stu.no);
                    }
                }

                string tmID = string.Empty;
                // The IES5 login ID is added to the log only when the IES5 login succeeded;
                // otherwise the log shows it empty.
                if (ConnectStatus.isIes5LoginSuccess())
                    tmID = ies5Infos.login_id;

                if (reIRS)
                {
                    iesCheck1 = false;
                    HT_ARM.HiTeachEnvironment.writeLog("IES5 名單 IRS 重複, IRSNO: " + reIrsNo +", tmID :" + tmID + " ,Scope :" + scope + " ,class_code :" + class_code + " ,stuListId :" + stuListId + System.Environment.NewLine, "HT_Mate_Roster.txt");
                }

                if (reNO)
                {
                    iesCheck2 = false;
                    HT_ARM.HiTeachEnvironment.writeLog("IES5 名單 No 重複, NO: " + reNOno + ", tmID :" + tmID + " ,Scope :" + scope + " ,class_code :" + class_code + " ,stuListId :" + stuListId + System.Environment.NewLine, "HT_Mate_Roster.txt");
                }
            }

            // Seat numbers are taken from irs for every student only when all irs values passed.
            // For example, irs "12" and "7" become no "12" and "7", and those values then go
            // through the normalization below.
            if (iesCheck1)
            {
                foreach(var stu in studentInfoResult.students)
                {
                    stu.no = stu.irs;
                }
            }

            if (studentInfoResult == null || studentInfoResult.students == null)
                return;

            List<string> noSet = new List<string>();
            List<studentInfo> noNull = new List<studentInfo>();
            List<studentInfo> noRepeat = new List<studentInfo>();
            int noMax = 0;
            // Splits students into valid first occurrences (noSet), repeats (noRepeat) and missing
            // or unparsable numbers (noNull), while tracking the highest valid number.
            foreach (var stu in studentInfoResult.students)
            {
                if (string.IsNullOrEmpty(stu.no))
                {
                    noNull.Add(stu);
                }
                else
                {
                    int no = 0;
                    try
                    {
                        no = Convert.ToInt32(stu.no);
                        if (noMax < no) noMax = no;
                        // Repeats are judged by text, so "01" and "1" both parse to 1 yet are not
                        // treated as duplicates.
                        if (noSet.Contains(stu.no))
                        {
                            noRepeat.Add(stu);
                        }
                        else
                        {
                            noSet.Add(stu.no);
                        }
                    }
                    catch
                    {
                        // A no that is not an integer or does not fit in int is renumbered like a
                        // missing one.
                        noNull.Add(stu);
                    }
                }
            }

            // New numbers start just above the highest valid one. If no valid number is positive,
            // noMax stays 0 and numbering starts at 1.
            noMax = noMax + 1;
            // Repeats are numbered before missing values. For example, no values "1", "3", "3", ""
            // and "x" give noMax 4, so the second "3" becomes "4", "" becomes "5" and "x" becomes
            // "6".
            if (noRepeat.Count>0)
            {
                foreach (var stu in noRepeat)
                {
                    stu.no = noMax.ToString();
                    noMax = noMax + 1;
                }
            }

            if(noNull.Count>0)
            {
                foreach (var stu in noNull)
                {
                    stu.no = noMax.ToString();
                    noMax = noMax + 1;
                }
            }

            // Sorts students by numeric no in ascending order. List.Sort does not keep the order
            // of equal numbers, and any exception from int.Parse during the sort is swallowed.
            try
            {
                studentInfoResult.students.Sort(delegate (studentInfo x, studentInfo y)
                {
                    return int.Parse(x.no).CompareTo(int.Parse(y.no));
                });
            }
            catch
            {

            }
        }

        /// <summary>
        /// 換成 IES5班級資訊
        /// </summary>
        public static HiTeach5_Activity.ClassItem HTStudents2ClassItem(List<HT_ARM.localStudentInfo> localStudentInfoList, string className, string classID, Ies5ExtraInfo ies5ExtraInfo, string grant_type)
        {
            // Builds a roster from local student records. The location type is eFreeLocation,
            // course and subject fields are empty, and the scope is always Class. groupId is an
            // integer where 0 means no group, and no member photo is copied.
            HiTeach5_Activity.ClassItem ci = new HiTeach5_Activity.ClassItem();

            ci.ClassName = className;
            ci.CID = classID;
            ci.CourseName = string.Empty;
            ci.SubjectID = string.Empty;
            ci.CourseID = string.Empty;
            ci.GroupLocationType = HiTeach5_Activity.EGroupLocationType.eFreeLocation;
            ci.Scope = HiTeach5_Activity.EScope.Class;

            int index = 1;
            List<Ies5Group> g = new List<Ies5Group>();

            #region MemberList
            int Mbrcnt = 0;
            int GroupID_none = 0;

            foreach (HT_ARM.localStudentInfo mbr in localStudentInfoList)
            {
                HiTeach5_Activity.MemberInfo mi = new HiTeach5_Activity.MemberInfo();
                mi.MemberName.DisplayName = mbr.name;
                mi.StudentID = mbr.StudentID;
                mi.SeatID = mbr.seatId;
                mi.MemberIndex = index;
                mi.SchoolID = mbr.schoolId;
                mi.SchoolName = string.Empty;
                mi.MemberID = mbr.MemberID;

                // Only a groupId of exactly 0 counts as ungrouped. Because of the > 0 check below,
                // a negative groupId is neither collected as a group nor counted here.
                if (mbr.groupId == 0)
                    GroupID_none++;
                else
                    Mbrcnt++;
                mi.GroupID = mbr.groupId.ToString();
                ci.MembersList.Add(mi);
                index++;
                if (mbr.groupId > 0)
                {
                    bool exist = false;
                    Ies5Group foundGroup = null;
                    foreach (Ies5Group gg in g)
                    {
                        if (gg.groupId == mbr.groupId.ToString())
                        {
                            exist = true;
                            foundGroup = gg;
                        }
                    }
                    if (exist)
                    {
                        if ((foundGroup.groupName == null) || (foundGroup.groupName.Length == 0))
                        {
                            foundGroup.groupName = mbr.groupName;
                        }
                    }
                    else
                    {
                        Ies5Group g1 = new Ies5Group();
                        g1.gId = mbr.groupId;
                        g1.groupId = mbr.groupId.ToString();
                        g1.groupName = mbr.groupName;
                        g.Add(g1);
                    }
                }
            }
            #endregion

            #region Group
            ci.GroupsList = new HiTeach5_Activity.DisposableList<HiTeach5_Activity.GroupInfo>();
            ci.GroupState = HiTeach5_Activity.EGroupState.eNonegroup;
            int groupID = 1;
            if (g.Count > 1)
            {
                // Sorts by the numeric gId, so group 2 comes before group 10, unlike the text
                // order in the IES5 builders.
                g.Sort(delegate (Ies5Group x, Ies5Group y)
                {
                    return x.gId.CompareTo(y.gId);
                });
                foreach (Ies5Group gg in g)
                {
                    HiTeach5_Activity.GroupInfo gi = new HiTeach5_Activity.GroupInfo();
                    gi.GroupIndex = groupID;
                    gi.GroupID = gg.groupId;
                    gi.GroupName = gg.groupName;
                    ci.GroupsList.Add(gi);
                    groupID++;

                    foreach (HiTeach5_Activity.MemberInfo mi in ci.MembersList)
                    {
                        if (mi.GroupID == gg.groupId)
                        {   // 同一組
                            mi.GroupIndex = gi.GroupIndex;
                            gi.MemberList.Add(mi);
                        }
                    }
                }

                if (GroupID_none > 0) // 如果有未分組的加至 group列表
                {
                    HiTeach5_Activity.GroupInfo gi = new HiTeach5_Activity.GroupInfo();
                    gi.GroupIndex = groupID;
                    gi.GroupID = "_zzZZZ!";
                    gi.GroupName = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005307");
                    foreach (HiTeach5_Activity.MemberInfo mi in ci.MembersList)
                    {
                        // "0" is included because GroupID was set from groupId.ToString(), so
                        // members without a group hold "0" rather than an empty string.
                        if (string.IsNullOrEmpty(mi.GroupID) || mi.GroupID == "0")
                        {   // 同一組
                            mi.GroupID = gi.GroupID;
                            mi.GroupIndex = gi.GroupIndex;
                            gi.MemberList.Add(mi);
                        }
                    }
                    ci.GroupsList.Add(gi);
                }
                ci.GroupState = HiTeach5_Activity.EGroupState.eAtGroup;
            }
            #endregion

            return ci;
        }

        /// <summary>
        /// 依組數和人數動態產生假資訊
        /// </summary>
        /// <param name="iGrps">組數</param>
        /// <param name="iMbrs">人數</param>
        public static HiTeach5_Activity.ClassItem newDynamicClassItem(string className, int iGrps, int iMbrs)
        {
            // Creates a placeholder class whose members all share one localized display name and
            // carry IDs 1..iMbrs. When iGrps is above 1, the members are dealt round-robin into
            // iGrps numbered groups.
            HiTeach5_Activity.ClassItem ci = new HiTeach5_Activity.ClassItem();

            ci.ClassName = className;
            ci.GroupLocationType = HiTeach5_Activity.EGroupLocationType.eDynamicLocation;
            // The CID is the current local time as month, day, hour and minute, so two calls
            // within the same minute produce the same CID.
            ci.CID = System.DateTime.Now.ToString("MMddHHmm");

            #region MemberList
            List<Ies5Group> g = new List<Ies5Group>();
            // A non-positive iMbrs adds no members. Every member starts with GroupID "0" until the
            // grouping step assigns it.
            for (int i = 1; i <= iMbrs; i++)
            {
                HiTeach5_Activity.MemberInfo mi = new HiTeach5_Activity.MemberInfo();
                mi.MemberName.DisplayName = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005305");
                mi.StudentID = i.ToString();
                mi.SeatID = i;
                mi.MemberIndex = i;
                mi.SchoolID = i.ToString();
                mi.SchoolName = string.Empty;
                mi.MemberID = i.ToString();

                mi.GroupID = "0";
                ci.MembersList.Add(mi);
            }
            #endregion

            #region Group
            ci.GroupsList = new HiTeach5_Activity.DisposableList<HiTeach5_Activity.GroupInfo>();
            ci.GroupState = HiTeach5_Activity.EGroupState.eNonegroup;
            // With iGrps of 1 or less, no groups are created and all members keep GroupID "0"
            // under eNonegroup.
            if (iGrps > 1)
            {
                for (int i = 1; i <= iGrps; i++)
                {
                    HiTeach5_Activity.GroupInfo gi = new HiTeach5_Activity.GroupInfo();
                    gi.GroupIndex = i;
                    gi.GroupID = i.ToString();
                    gi.GroupName = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005306") + i.ToString();
                    ci.GroupsList.Add(gi);
                }

                // Per-group sizes are base = iMbrs / iGrps, plus one for the first iMbrs % iGrps
                // groups. For 7 members in 3 groups this gives limits 3, 2, 2.
                int GrpGetMbrNum = iMbrs / iGrps;
                int GrpGetMbrOdd = iMbrs % iGrps;

                List<int> GrpListLimit = new List<int>();
                foreach (HiTeach5_Activity.GroupInfo gi in ci.GroupsList)
                {
                    if (GrpGetMbrOdd > 0)
                    {
                        GrpListLimit.Add(GrpGetMbrNum + 1);
                        GrpGetMbrOdd--;
                    }
                    else GrpListLimit.Add(GrpGetMbrNum);
                }

                int GroupIndex = 1; // 目前幾組

                // Member i goes to group ((i - 1) % iGrps) + 1. For 7 members in 3 groups: group 1
                // gets 1, 4, 7; group 2 gets 2, 5; group 3 gets 3, 6. This matches the limits
                // computed above.
                foreach (HiTeach5_Activity.MemberInfo mi in ci.MembersList)
                {
                    HiTeach5_Activity.GroupInfo gi = ci.GroupsList[GroupIndex - 1];
                    mi.GroupID = GroupIndex.ToString();
                    mi.GroupIndex = GroupIndex;
                    gi.MemberList.Add(mi);
                    GroupIndex++;
                    if (GroupIndex > iGrps)
                    {
                        GroupIndex = 1;
                    }
                }

                ci.GroupState = HiTeach5_Activity.EGroupState.eAtGroup;
            }
            #endregion

            return ci;
        }
    }
}
