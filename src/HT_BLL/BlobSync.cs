/*
 * Moves the teacher's class files into the main local database, reads classes back for the UI,
 * seeds a demo class, and records deferred upload requests in the ARM database. Every statement
 * goes through csSQLiteV33.execute or query, which open a new connection per call, so nothing here
 * runs in a transaction, and a failure part way leaves the earlier statements applied.
 * syncBlobRoser expects the class files to be in BRFolder already. Groups then lists them as
 * GroupType 5 rows beside local classes, and the demo class uses GroupType 9. Insert methods write
 * request rows with ReqType 0 or 1, and only type 1 rows are read back here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using HiTeach5_Activity;
using HT_ARM;
using Newtonsoft.Json;

namespace HT_BLL
{
    /// <summary>Copy of the ActivityInfo fields that a deferred upload row keeps.</summary>
    public class tActivityInfo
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
        public string UpdateLessonParams { get; set; }
        /// <summary>
        /// Holds the login record as a JSON string, so it is saved together with the rest of the
        /// row's JSON.
        /// </summary>
        public string ies_setStr { get; set; }
        public string cs2ApiInfoStr { get; set; }
    }

    /// <summary>A class file of the teacher's roster folder (blob local/roster, downloaded to BRFolder).</summary>
    public class localRosterFile
    {
        public string name { get; set; }
        public List<localRosterStudent> students { get; set; }
    }

    public class localRosterStudent
    {
        public string id { get; set; }
        public string name { get; set; }
        public int no { get; set; }
        public string schoolId { get; set; }
        public int groupId { get; set; }
        public string groupName { get; set; }
        /// <summary>Photo bytes as base64, or null.</summary>
        public string photo { get; set; }
    }

    /// <summary>Local roster sync and the request rows of deferred uploads (table ReqCore of HT_ARM.Data).</summary>
    public static class BlobSync
    {
        /// <summary>
        /// Set to false at the start of each sync and to true only once every file has been
        /// inserted.
        /// </summary>
        public static bool isSyncBlobRoserSuccess { get; private set; }

        /// <summary>Replaces the teacher's synced classes (GroupType 5) with the *.json class files in BRFolder.</summary>
        public static bool syncBlobRoser(string teacherUri)
        {
            isSyncBlobRoserSuccess = false;
            try
            {
                csSQLiteV33 db = StaticArmData.defaSqlite33;
                // Students are deleted first because this subquery finds them through HTGroup rows
                // that the next statement removes.
                db.execute("DELETE FROM HTStudent WHERE GroupID IN (SELECT GroupID FROM HTGroup WHERE GroupType = 5 AND TeacherUri = @p0)", teacherUri);
                db.execute("DELETE FROM HTGroup WHERE GroupType = 5 AND TeacherUri = @p0", teacherUri);
                if (Directory.Exists(HiTeachEnvironment.BRFolder))
                {
                    // Files are taken in name order, so classes get ascending GroupIDs in that
                    // order.
                    foreach (string file in Directory.GetFiles(HiTeachEnvironment.BRFolder, "*.json").OrderBy(f => f))
                    {
                        // A file that fails to parse ends the loop in the catch below; classes
                        // inserted before it stay, the deleted ones are not restored, and the
                        // method returns false.
                        localRosterFile roster = JsonConvert.DeserializeObject<localRosterFile>(File.ReadAllText(file));
                        db.execute("INSERT INTO HTGroup (Class, GroupType, TeacherUri, SourceFile) VALUES (@p0, 5, @p1, @p2)", roster.name, teacherUri, Path.GetFileName(file));
                        // The new class's id is read back as the largest GroupID right after its
                        // insert.
                        long groupId = Convert.ToInt64(db.query("SELECT MAX(GroupID) FROM HTGroup").Rows[0][0]);
                        int place = 0;
                        // MemberID is the student's place in the roster file (callers read it as a number); StudentID keeps the roster's own id.
                        foreach (localRosterStudent s in roster.students ?? new List<localRosterStudent>())
                            db.execute("INSERT INTO HTStudent (GroupID, MemberID, Name, SeatID, SchoolID, SubGroupID, SubGroupName, Photo, StudentID) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                                groupId, ++place, s.name, s.no, s.schoolId, s.groupId, s.groupName, s.photo == null ? null : Convert.FromBase64String(s.photo), s.id);
                    }
                }
                isSyncBlobRoserSuccess = true;
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("syncBlobRoser : " + ex.Message, "HT_Mate_Roster.txt");
            }
            return isSyncBlobRoserSuccess;
        }

        /// <summary>Name, member count and host of the first class of the lesson.</summary>
        public static void getClassDatas(DisposableList<ClassItem> classList, ref string className, ref int classGroupPlayer, ref string hostDisplayName)
        {
            // With a null or empty list, className, classGroupPlayer and hostDisplayName keep the
            // values the caller passed in.
            if (classList == null || classList.Count == 0) return;
            ClassItem ci = classList[0];
            className = ci.ClassName;
            classGroupPlayer = ci.MembersList.Count;
            // Only the first host is used, and hostDisplayName is left unchanged when the class
            // has no host.
            if (ci.HostList != null && ci.HostList.Count > 0)
                hostDisplayName = ci.HostList[0].MemberName.DisplayName;
        }

        public static void insertReqCore(string reqId, string reqJson, tActivityInfo aiT, string examinationList, string pqaList, string classList, string materialList, string recordingInfo, string socratesHistory, string className, int classGroupPlayer, string hostDisplayName, int glType, string blobUri, string tmid = null)
        {
            // ReqType 0 marks a lesson request, which getSokReqAll does not return.
            insertReq(0, reqId, reqJson, aiT, examinationList, pqaList, classList, materialList, recordingInfo, socratesHistory, className, classGroupPlayer, hostDisplayName, glType, blobUri, tmid);
        }

        public static void insertSokReqCore(string reqId, string reqJson, tActivityInfo aiT, string examinationList, string pqaList, string classList, string materialList, string recordingInfo, string socratesHistory, string className, int classGroupPlayer, string hostDisplayName, int glType, string blobUri, string tmid = null)
        {
            // ReqType 1 is the type that getSokReqAll reads back.
            insertReq(1, reqId, reqJson, aiT, examinationList, pqaList, classList, materialList, recordingInfo, socratesHistory, className, classGroupPlayer, hostDisplayName, glType, blobUri, tmid);
        }

        private static void insertReq(int reqType, string reqId, string reqJson, tActivityInfo aiT, string examinationList, string pqaList, string classList, string materialList, string recordingInfo, string socratesHistory, string className, int classGroupPlayer, string hostDisplayName, int glType, string blobUri, string tmid)
        {
            // The 20 values bind to @p0 through @p19 in column order. The activity is stored both
            // whole, as JSON in ActivityInfoMain, and as separate name and time columns. Times use
            // "yyyy-MM-dd HH:mm:ss", so their text sorts in time order.
            StaticArmData.defaSqlite33A.execute("INSERT INTO ReqCore (ReqID, ReqType, ReqInfo, ActivityInfoMain, ExaminationList, PQA_List, ClassList, MaterialList, RecordingInfo, SocratesHistory, ActivityName, StartDateTime, EndDateTime, ClassName, ClassGroupPlayer, HostDisplayName, GL_Type, BlobUri, TMID, CreateTime) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19)",
                reqId, reqType, reqJson, JsonConvert.SerializeObject(aiT), examinationList, pqaList, classList, materialList, recordingInfo, socratesHistory,
                aiT.ActivityName, aiT.StartDateTime.ToString("yyyy-MM-dd HH:mm:ss"), aiT.EndDateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                className, classGroupPlayer, hostDisplayName, glType, blobUri, tmid, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>Every observation-class request row, oldest first.</summary>
        public static DataTable getSokReqAll()
        {
            // AutoID order follows insertion order, which gives oldest first.
            return StaticArmData.defaSqlite33A.query("SELECT * FROM ReqCore WHERE ReqType = 1 ORDER BY AutoID");
        }

        public static DataTable getSokReqByReqID(Guid reqId)
        {
            // The Guid is bound in its lower-case hyphenated text form, so only ReqIDs stored in
            // that form match.
            return StaticArmData.defaSqlite33A.query("SELECT * FROM ReqCore WHERE ReqID = @p0", reqId.ToString());
        }

        public static void updateSokReqRem2(Guid reqId, string json)
        {
            // @p0 is bound to the id and @p1 to the JSON; the order of the names inside the SQL
            // does not matter.
            StaticArmData.defaSqlite33A.execute("UPDATE ReqCore SET Rem2 = @p1 WHERE ReqID = @p0", reqId.ToString(), json);
        }

        public static string getSokReqRem2ByAutoID(long autoId)
        {
            DataTable dt = StaticArmData.defaSqlite33A.query("SELECT Rem2 FROM ReqCore WHERE AutoID = @p0", autoId);
            // Returns null both when no row has this AutoID and when its Rem2 is NULL.
            return dt.Rows.Count == 0 || dt.Rows[0][0] == DBNull.Value ? null : (string)dt.Rows[0][0];
        }
    }

    /// <summary>Local classes and their students in the main database.</summary>
    public static class Groups
    {
        /// <summary>
        /// The trailing space lets a WHERE clause be appended. MemberCount counts every student of
        /// the class, and GroupCount counts distinct subgroup ids above 0; for example, subgroup
        /// ids 1, 1, 2 and 0 give MemberCount 4 and GroupCount 2.
        /// </summary>
        private const string groupSelect = "SELECT g.GroupID, g.Class, g.GroupType, " +
            "(SELECT COUNT(*) FROM HTStudent s WHERE s.GroupID = g.GroupID) AS MemberCount, " +
            "(SELECT COUNT(DISTINCT s.SubGroupID) FROM HTStudent s WHERE s.GroupID = g.GroupID AND s.SubGroupID > 0) AS GroupCount FROM HTGroup g ";

        /// <summary>The classes made on this computer and those synced for this teacher.</summary>
        public static List<localGroupInfo> getHTGroups(string teacherUri)
        {
            // Classes of other teachers' syncs are left out, and classes of every other type are
            // returned.
            return toGroups(StaticArmData.defaSqlite33.query(groupSelect + "WHERE g.GroupType <> 5 OR g.TeacherUri = @p0 ORDER BY g.GroupID", teacherUri));
        }

        /// <summary>The classes made on this computer.</summary>
        public static List<localGroupInfo> getHTGroups()
        {
            return toGroups(StaticArmData.defaSqlite33.query(groupSelect + "WHERE g.GroupType <> 5 ORDER BY g.GroupID"));
        }

        private static List<localGroupInfo> toGroups(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(r => new localGroupInfo
            {
                GroupID = Convert.ToInt32(r["GroupID"]),
                Class = r["Class"].ToString(),
                GroupType = Convert.ToInt32(r["GroupType"]),
                MemberCount = Convert.ToInt32(r["MemberCount"]),
                GroupCount = Convert.ToInt32(r["GroupCount"])
            }).ToList();
        }

        public static List<localStudentInfo> getHTGroupStudents(int groupId)
        {
            // Students come in seat order; the SchoolID and SubGroupName columns become null when
            // they hold NULL.
            DataTable dt = StaticArmData.defaSqlite33.query("SELECT * FROM HTStudent WHERE GroupID = @p0 ORDER BY SeatID", groupId);
            return dt.Rows.Cast<DataRow>().Select(r => new localStudentInfo
            {
                MemberID = r["MemberID"].ToString(),
                StudentID = r["StudentID"].ToString(),
                name = r["Name"].ToString(),
                seatId = Convert.ToInt32(r["SeatID"]),
                schoolId = r["SchoolID"] as string,
                groupId = Convert.ToInt32(r["SubGroupID"]),
                groupName = r["SubGroupName"] as string
            }).ToList();
        }

        /// <summary>The photo of a student, or null when there is none.</summary>
        public static byte[] getGroupMemberPic(int groupId, int memberId)
        {
            // memberId is bound as its decimal text.
            DataTable dt = StaticArmData.defaSqlite33.query("SELECT Photo FROM HTStudent WHERE GroupID = @p0 AND MemberID = @p1", groupId, memberId.ToString());
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0] as byte[];
        }
    }

    public static class DemoDB
    {
        /// <summary>Adds the demo class (GroupType 9) with its students once; true when it was added.</summary>
        public static bool prepareDemoDB(string lang)
        {
            csSQLiteV33 db = StaticArmData.defaSqlite33;
            // The count check makes repeated calls add nothing after the first, and they return
            // false.
            if (Convert.ToInt32(db.query("SELECT COUNT(*) FROM HTGroup WHERE GroupType = 9").Rows[0][0]) > 0)
                return false;
            db.execute("INSERT INTO HTGroup (Class, GroupType) VALUES (@p0, 9)", "Demo");
            long groupId = Convert.ToInt64(db.query("SELECT MAX(GroupID) FROM HTGroup").Rows[0][0]);
            // The six students get MemberID, StudentID and SeatID 1 to 6 from the shared @p1. (i +
            // 1) / 2 puts them in pairs: 1 and 2 in subgroup 1, 3 and 4 in subgroup 2, 5 and 6 in
            // subgroup 3.
            for (int i = 1; i <= 6; i++)
                db.execute("INSERT INTO HTStudent (GroupID, MemberID, StudentID, Name, SeatID, SubGroupID, SubGroupName) VALUES (@p0, @p1, @p1, @p2, @p1, @p3, @p4)",
                    groupId, i, HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005305", lang) + " " + i, (i + 1) / 2, HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM005306", lang) + ((i + 1) / 2));
            return true;
        }
    }

    public static class systemData
    {
        public static bool isTableExist(string table)
        {
            // The name is bound as a parameter and compared with =, which in SQLite matches text
            // case-sensitively by default.
            return StaticArmData.defaSqlite33.query("SELECT name FROM sqlite_master WHERE type = 'table' AND name = @p0", table).Rows.Count > 0;
        }
    }
}
