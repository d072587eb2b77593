/*
 * Sends requests to two cloud services and turns their JSON answers into the result types of
 * CoreService2Models. Every call goes through postAsync: it builds a POST, adds the tokens, sends
 * it on one shared HttpClient, records the answer in LastResponse, reads the body and deserializes
 * it. When T derives from CoreService2Result, it also stamps the HTTP status on the result. The
 * lesson methods copy that status into their int status field. The teacher, school and student
 * queries block on .Result, while the others return the task. SokredeoAPI picks its base address,
 * then uses the same postAsync path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace HT_Remote
{
    /// <summary>
    /// Client of the cloud teaching service at CoreService2Info.url. Every call is a POST of JSON
    /// with the id token as Bearer and the access token in X-Access-Token; the answer is JSON.
    /// Awaits do not capture the caller's context, so callers may wait with .Result on a UI thread.
    /// </summary>
    public static class CoreService2
    {
        /// <summary>
        /// Every call in both classes uses this one instance, SokredeoAPI included. Nothing is set
        /// on its default headers, so each request carries its own Authorization and X-Access-Token
        /// headers and calls with different tokens cannot mix.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>The last HTTP answer received.</summary>
        public static HttpResponseMessage LastResponse { get; private set; }

        /// <summary>
        /// A non-success HTTP status does not throw; its body is deserialized like any other answer
        /// and StatusCode tells the two apart. Network failures, cancellation through ct and a body
        /// that is not JSON surface as exceptions.
        /// </summary>
        internal static async Task<T> postAsync<T>(string url, HttpContent content, string id_token, string access_token, CancellationToken ct) where T : new()
        {
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", id_token);
            // A null access_token leaves the header out. The login code, notification and
            // observation calls always pass null.
            if (access_token != null) req.Headers.Add("X-Access-Token", access_token);
            HttpResponseMessage resp = await client.SendAsync(req, ct).ConfigureAwait(false);
            // This is set before the body is read, so it holds this answer even when reading or
            // parsing fails. It is one static value, so with concurrent calls it holds whichever
            // answer arrived last.
            LastResponse = resp;
            string body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The new() constraint lets an empty or whitespace body still give an object. For
            // example, a 204 with no body gives a T whose fields are null and whose StatusCode is
            // 204.
            T result = string.IsNullOrWhiteSpace(body) ? new T() : JsonConvert.DeserializeObject<T>(body);
            // All result types in CoreService2Models derive from CoreService2Result, so each of
            // them gets its status. A T outside that hierarchy is returned without one.
            if (result is CoreService2Result r) r.StatusCode = resp.StatusCode;
            return result;
        }

        private static HttpContent json(object o)
        {
            // The property names of the anonymous object become the JSON keys. For example, new {
            // school_code } is sent as {"school_code":"..."}.
            return new StringContent(JsonConvert.SerializeObject(o), System.Text.Encoding.UTF8, "application/json");
        }

        public static async Task<IES5LessonRecordResult> IES5CreateLessonRecord(HttpContent content, string id_token, string access_token, CoreService2Info info, CancellationToken ct)
        {
            // status is overwritten with the HTTP code even if the body had its own status field.
            // A 201 answer, for example, leaves status at 201.
            IES5LessonRecordResult r = await postAsync<IES5LessonRecordResult>(info.url + "/lesson-record/create", content, id_token, access_token, ct).ConfigureAwait(false);
            r.status = (int)r.StatusCode;
            return r;
        }

        public static async Task<IES5CreateLessonResult> IES5CreateLesson(HttpContent content, string id_token, string access_token, CoreService2Info info, CancellationToken ct)
        {
            IES5CreateLessonResult r = await postAsync<IES5CreateLessonResult>(info.url + "/lesson/create", content, id_token, access_token, ct).ConfigureAwait(false);
            r.status = (int)r.StatusCode;
            return r;
        }

        public static async Task<IES5LessonRecordResult> IES5UpdateLessonRecord(HttpContent content, string id_token, string access_token, CoreService2Info info, CancellationToken ct)
        {
            IES5LessonRecordResult r = await postAsync<IES5LessonRecordResult>(info.url + "/lesson-record/update", content, id_token, access_token, ct).ConfigureAwait(false);
            r.status = (int)r.StatusCode;
            return r;
        }

        public static IES5TeacherInfoResult IES5TeacherInfo(string id_token, string access_token, CoreService2Info info, CancellationToken ct)
        {
            // .Result blocks this thread until the answer arrives, and any failure is thrown
            // wrapped in an AggregateException. The body sent is the empty JSON object {}.
            return postAsync<IES5TeacherInfoResult>(info.url + "/teacher/info", json(new { }), id_token, access_token, ct).Result;
        }

        public static IES5TeacherSchoolInfoResult IES5SchoolInfo(string school_code, string id_token, string access_token, CoreService2Info info, CancellationToken ct)
        {
            return postAsync<IES5TeacherSchoolInfoResult>(info.url + "/school/info", json(new { school_code }), id_token, access_token, ct).Result;
        }

        /// <summary>Students of a class; grant_type "school" (school_code given) or "private".</summary>
        public static IES5StudentInfoResult IES5StudentsList(string grant_type, string school_code, string stuListId, string class_code, string id_token, string access_token, CoreService2Info info, CancellationToken ct)
        {
            // Newtonsoft writes null properties by default, so an unused school_code or stuListId
            // is sent as null rather than left out.
            return postAsync<IES5StudentInfoResult>(info.url + "/students", json(new { grant_type, school_code, stuListId, class_code }), id_token, access_token, ct).Result;
        }

        /// <summary>A one-time code that signs the teacher in to a web page (appended as ticket).</summary>
        public static Task<loginCodeResult> loginCode(string id_token, CoreService2Info info, CancellationToken ct)
        {
            return postAsync<loginCodeResult>(info.url + "/login/code", json(new { }), id_token, null, ct);
        }

        public static Task<sendnotifiResult> sendnotifi(string id_token, string login_id, string title, string body, CoreService2Info info, CancellationToken ct)
        {
            // This sends the same three fields as pushnotify to a different endpoint. Only this
            // answer carries indexNum.
            return postAsync<sendnotifiResult>(info.url + "/notification/send", json(new { login_id, title, body }), id_token, null, ct);
        }

        public static Task<CoreService2Result> pushnotify(string id_token, string login_id, string title, string body, CoreService2Info info, CancellationToken ct)
        {
            return postAsync<CoreService2Result>(info.url + "/notification/push", json(new { login_id, title, body }), id_token, null, ct);
        }

        /// <summary>The expiry (se=) of a SAS string in local time, or null when it has none.</summary>
        public static DateTime? getSasExpire(string sas)
        {
            // A null sas is treated as empty, and a leading '?' is stripped. ParseQueryString
            // percent-decodes the value, so an encoded se is parsed in its plain form. A missing
            // se gives null, TryParse then fails and the method returns null.
            string se = HttpUtility.ParseQueryString((sas ?? "").TrimStart('?'))["se"];
            // AssumeUniversal treats a time without an offset as UTC. The value is then converted
            // to the machine's local time.
            if (DateTimeOffset.TryParse(se, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTimeOffset dt))
                return dt.LocalDateTime;
            return null;
        }
    }

    /// <summary>Client of the observation service at SokAPIUrlMgr (or CoreService2Info.sokmgr).</summary>
    public static class SokredeoAPI
    {
        public static string SokAPIUrlMgr { get; set; }

        private static string baseUrl(CoreService2Info info)
        {
            // A null or empty SokAPIUrlMgr falls back to the sokmgr address that came with the
            // service info.
            return string.IsNullOrEmpty(SokAPIUrlMgr) ? info.sokmgr : SokAPIUrlMgr;
        }

        /// <summary>Categories, subjects, sharing level and free storage of the school's observation service.</summary>
        public static Task<SokObsResult> callObservationApi(string id_token, string sn_school_id, CoreService2Info info, CancellationToken ct)
        {
            // The school id is sent under the key "school".
            HttpContent content = new StringContent(JsonConvert.SerializeObject(new { school = sn_school_id }), System.Text.Encoding.UTF8, "application/json");
            return CoreService2.postAsync<SokObsResult>(baseUrl(info) + "/observation/info", content, id_token, null, ct);
        }

        /// <summary>Sends the record's zip and its blob address; pass "1" when the record passed the video check.</summary>
        public static async Task<SokApiResult> callSokVideoApi(string id_token, string abbr, string blobUri, string zipFilePath, string pass, CoreService2Info info, CancellationToken ct)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent(abbr ?? ""), "abbr");
            form.Add(new StringContent(blobUri ?? ""), "blobUri");
            // pass is sent as given. Unlike abbr and blobUri, it is not replaced by "" when null.
            form.Add(new StringContent(pass), "pass");
            // The whole zip is read into memory before sending, so a missing file throws here
            // before any request goes out. The file name is sent with the part.
            form.Add(new ByteArrayContent(File.ReadAllBytes(zipFilePath)), "file", Path.GetFileName(zipFilePath));
            return await CoreService2.postAsync<SokApiResult>(baseUrl(info) + "/observation/video", form, id_token, null, ct).ConfigureAwait(false);
        }
    }
}
