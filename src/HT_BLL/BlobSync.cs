using System;
using System.Collections.Generic;
using System.Data;
using HiTeach5_Activity;
using HT_ARM;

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
        public string ies_setStr { get; set; }
        public string cs2ApiInfoStr { get; set; }
    }

    /// <summary>Local roster sync and the request rows of deferred uploads.</summary>
    public static class BlobSync
    {
        public static bool isSyncBlobRoserSuccess { get; private set; }

        public static bool syncBlobRoser(string teacherUri) { throw new NotImplementedException("Step 3"); }
        public static void getClassDatas(DisposableList<ClassItem> classList, ref string className, ref int classGroupPlayer, ref string hostDisplayName) { throw new NotImplementedException("Step 3"); }
        public static void insertReqCore(string reqId, string reqJson, tActivityInfo aiT, string examinationList, string pqaList, string classList, string materialList, string recordingInfo, string socratesHistory, string className, int classGroupPlayer, string hostDisplayName, int glType, string blobUri, string tmid = null) { throw new NotImplementedException("Step 3"); }
        public static void insertSokReqCore(string reqId, string reqJson, tActivityInfo aiT, string examinationList, string pqaList, string classList, string materialList, string recordingInfo, string socratesHistory, string className, int classGroupPlayer, string hostDisplayName, int glType, string blobUri, string tmid = null) { throw new NotImplementedException("Step 3"); }
        public static DataTable getSokReqAll() { throw new NotImplementedException("Step 3"); }
        public static DataTable getSokReqByReqID(Guid reqId) { throw new NotImplementedException("Step 3"); }
        public static void updateSokReqRem2(Guid reqId, string json) { throw new NotImplementedException("Step 3"); }
        public static string getSokReqRem2ByAutoID(long autoId) { throw new NotImplementedException("Step 3"); }
    }

    public static class Groups
    {
        public static List<localGroupInfo> getHTGroups(string teacherUri) { throw new NotImplementedException("Step 3"); }
        public static List<localGroupInfo> getHTGroups() { throw new NotImplementedException("Step 3"); }
        public static List<localStudentInfo> getHTGroupStudents(int groupId) { throw new NotImplementedException("Step 3"); }
        public static byte[] getGroupMemberPic(int groupId, int memberId) { throw new NotImplementedException("Step 3"); }
    }

    public static class DemoDB
    {
        public static bool prepareDemoDB(string lang) { throw new NotImplementedException("Step 3"); }
    }

    public static class systemData
    {
        public static bool isTableExist(string table) { throw new NotImplementedException("Step 3"); }
    }
}
