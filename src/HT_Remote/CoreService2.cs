using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace HT_Remote
{
    /// <summary>Client of the cloud teaching service.</summary>
    public static class CoreService2
    {
        /// <summary>The last HTTP answer received.</summary>
        public static HttpResponseMessage LastResponse { get; private set; }

        public static Task<IES5LessonRecordResult> IES5CreateLessonRecord(HttpContent content, string id_token, string access_token, CoreService2Info info, CancellationToken ct) { throw new NotImplementedException("Step 4"); }
        public static Task<IES5CreateLessonResult> IES5CreateLesson(HttpContent content, string id_token, string access_token, CoreService2Info info, CancellationToken ct) { throw new NotImplementedException("Step 4"); }
        public static Task<IES5LessonRecordResult> IES5UpdateLessonRecord(HttpContent content, string id_token, string access_token, CoreService2Info info, CancellationToken ct) { throw new NotImplementedException("Step 4"); }
        public static IES5TeacherInfoResult IES5TeacherInfo(string id_token, string access_token, CoreService2Info info, CancellationToken ct) { throw new NotImplementedException("Step 4"); }
        public static IES5TeacherSchoolInfoResult IES5SchoolInfo(string school_code, string id_token, string access_token, CoreService2Info info, CancellationToken ct) { throw new NotImplementedException("Step 4"); }
        public static IES5StudentInfoResult IES5StudentsList(string grant_type, string school_code, string stuListId, string class_code, string id_token, string access_token, CoreService2Info info, CancellationToken ct) { throw new NotImplementedException("Step 4"); }
        public static Task<loginCodeResult> loginCode(string id_token, CoreService2Info info, CancellationToken ct) { throw new NotImplementedException("Step 4"); }
        public static Task<sendnotifiResult> sendnotifi(string id_token, string login_id, string title, string body, CoreService2Info info, CancellationToken ct) { throw new NotImplementedException("Step 4"); }
        public static Task<CoreService2Result> pushnotify(string id_token, string login_id, string title, string body, CoreService2Info info, CancellationToken ct) { throw new NotImplementedException("Step 4"); }
        public static DateTime? getSasExpire(string sas) { throw new NotImplementedException("Step 4"); }
    }

    /// <summary>Client of the observation (Sokrates) service.</summary>
    public static class SokredeoAPI
    {
        public static string SokAPIUrlMgr { get; set; }

        public static Task<SokObsResult> callObservationApi(string id_token, string sn_school_id, CoreService2Info info, CancellationToken ct) { throw new NotImplementedException("Step 4"); }
        public static Task<SokApiResult> callSokVideoApi(string id_token, string abbr, string blobUri, string zipFilePath, string pass, CoreService2Info info, CancellationToken ct) { throw new NotImplementedException("Step 4"); }
    }
}
