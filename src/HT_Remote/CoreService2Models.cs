/*
 * Holds the shapes of the JSON that the teaching and observation services send and receive,
 * deserialized by Newtonsoft in CoreService2.postAsync. Each answer type derives from
 * CoreService2Result, so postAsync can stamp the HTTP status on it. Its error and message fields
 * catch an error body in the same object. The teacher and school answers nest schools, courses
 * with their classes, and exams with their papers. They also hand back a blob_uri and blob_sas
 * pair for the storage container. Keys in the JSON match these property names, and Newtonsoft
 * matches them without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace HT_Remote
{
    /// <summary>Where the teaching service is: the JSON that ies_set.host_now holds.</summary>
    public class CoreService2Info
    {
        /// <summary>Base address of the teaching service.</summary>
        public string url { get; set; }
        /// <summary>Base address of the observation (Sokrates) service.</summary>
        public string sokmgr { get; set; }
    }

    public class CoreService2Result
    {
        /// <summary>
        /// Set by postAsync after deserialization, so a StatusCode key in the body is overwritten
        /// by the real HTTP status.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
        /// <summary>
        /// error and message stay null unless the service puts keys with those names in the body.
        /// Callers check them together with StatusCode.
        /// </summary>
        public string error { get; set; }
        public string message { get; set; }
    }

    public class IES5LessonRecordResult : CoreService2Result
    {
        /// <summary>
        /// Holds the HTTP status as an int, copied from StatusCode by the lesson create and update
        /// calls.
        /// </summary>
        public int status { get; set; }
    }

    public class IES5CreateLessonResult : CoreService2Result
    {
        public int status { get; set; }
    }

    public class sendnotifiResult : CoreService2Result
    {
        public int indexNum { get; set; }
    }

    public class loginCodeResult : CoreService2Result
    {
        public string code { get; set; }
    }

    public class idInfo
    {
        public string id { get; set; }
    }

    public class schoolInfo
    {
        public string schoolId { get; set; }
        public string name { get; set; }
    }

    public class gradeInfo
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class periodItem
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class subjectInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string periodId { get; set; }
    }

    public class classInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string gradeid { get; set; }
        /// <summary>
        /// This id is what IES5StudentsList sends as stuListId to fetch the class's students.
        /// </summary>
        public string stuListId { get; set; }
        public int stuCnt { get; set; }
        public int grpCnt { get; set; }
    }

    /// <summary>
    /// Adds no members; courseDetailInfo lists its classes with this type.
    /// </summary>
    public class classDetail : classInfo
    {
    }

    public class courseInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string scope { get; set; }
        public List<classInfo> classes { get; set; }
    }

    public class courseDetailInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string scope { get; set; }
        public idInfo subject { get; set; }
        public List<classDetail> classes { get; set; }
    }

    public class examSubjectInfo
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class examPaperInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public string scope { get; set; }
        /// <summary>Blob folder of the paper.</summary>
        public string blob { get; set; }
    }

    public class examInfo
    {
        public string id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string scope { get; set; }
        public string source { get; set; }
        public string type { get; set; }
        public string owner { get; set; }
        public idInfo period { get; set; }
        /// <summary>
        /// createTime, startTime and endTime are numbers as sent. dtCreate, dtStart and dtEnd are
        /// separate properties that deserialization fills only from keys of their own names; it
        /// does not convert the numbers into them.
        /// </summary>
        public long createTime { get; set; }
        public long startTime { get; set; }
        public long endTime { get; set; }
        public DateTime dtCreate { get; set; }
        public DateTime dtStart { get; set; }
        public DateTime dtEnd { get; set; }
        public int year { get; set; }
        public int stuCount { get; set; }
        public List<examSubjectInfo> subjects { get; set; }
        public List<examPaperInfo> papers { get; set; }
        public List<string> classes { get; set; }
        public List<string> stuLists { get; set; }
        public List<string> finishClasses { get; set; }
    }

    public class studentInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string no { get; set; }
        public string irs { get; set; }
        public string schoolId { get; set; }
        public string groupId { get; set; }
        public string groupName { get; set; }
        public string picture { get; set; }
        public int type { get; set; }
    }

    public class IES5TeacherInfoResult : CoreService2Result
    {
        public List<schoolInfo> schools { get; set; }
        public List<courseInfo> courses { get; set; }
        public List<examInfo> exams { get; set; }
        /// <summary>
        /// Together these make the container for AzureClient, which accepts the SAS with or without
        /// a leading '?'. CoreService2.getSasExpire reads the SAS's expiry.
        /// </summary>
        public string blob_uri { get; set; }
        public string blob_sas { get; set; }
    }

    public class IES5TeacherSchoolInfoResult : CoreService2Result
    {
        public List<periodItem> periods { get; set; }
        public List<subjectInfo> subjects { get; set; }
        public List<gradeInfo> grades { get; set; }
        public List<courseDetailInfo> courses { get; set; }
        public List<examInfo> exams { get; set; }
        public string blob_uri { get; set; }
        public string blob_sas { get; set; }
    }

    public class IES5StudentInfoResult : CoreService2Result
    {
        public List<studentInfo> students { get; set; }
    }

    /// <summary>Passed through IES5.getRoster to the roster window.</summary>
    public class IES5CreateLlessonParamInfos
    {
    }

    public class grant_types_info
    {
        public string grant_type { get; set; }
        /// <summary>
        /// Typed as object, so Newtonsoft serializes whatever is stored here by its runtime type.
        /// </summary>
        public object data { get; set; }
    }

    public class sok_study_level_info
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class sok_subject_info
    {
        public int id { get; set; }
        public string alias { get; set; }
    }

    public class SokObsResult : CoreService2Result
    {
        public string tagstr { get; set; }
        public List<sok_study_level_info> study_level { get; set; }
        public List<sok_subject_info> subjects { get; set; }
        /// <summary>
        /// available_storage is in MB, so compare it with file sizes only after converting the
        /// bytes.
        /// </summary>
        public int public_level { get; set; }
        /// <summary>Free storage in MB.</summary>
        public long available_storage { get; set; }
    }

    public class SokApiResult : CoreService2Result
    {
        public string result { get; set; }
        public string sokradeoLink { get; set; }
    }
}
