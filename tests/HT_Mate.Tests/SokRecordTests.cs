/*
 * Exercises the classroom-recording flow in two parts. The first signs in, reads observation
 * options, uploads a record zip and gets a login code, with the stub's recorded state used to
 * confirm what was sent. The second builds real clips with ffmpeg, merges only those listed in
 * .Recording.json, and takes a cover snapshot. It needs ffmpeg and ffprobe on the path.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using gene;
using HT_Remote;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Recorders_Tool;
using Xunit;

namespace HT_Mate.Tests
{
    public class SokRecordTests
    {
        public SokRecordTests() { TestEnv.Ensure(); }

        [Fact]
        public void observation_info_then_record_zip_gives_a_report_link_and_a_login_code_for_it()
        {
            ies_set ies = TestEnv.SignIn();
            var cs2 = JsonConvert.DeserializeObject<CoreService2Info>(ies.host_now);

            SokObsResult obs = SokredeoAPI.callObservationApi(ies.id_token, ies.school_now, cs2, CancellationToken.None).Result;
            Assert.Equal(HttpStatusCode.OK, obs.StatusCode);
            Assert.Equal(new[] { "Primary", "Junior high", "Senior high" }, obs.study_level.Select(x => x.name));
            Assert.Equal(new[] { "Math", "English" }, obs.subjects.Select(x => x.alias));
            Assert.Equal(1, obs.public_level);
            Assert.Equal(2048, obs.available_storage);

            // A zip with one empty entry is enough; the stub reports the entry names it found.
            string zip = Path.Combine(TestEnv.WorkFolder, "A1.zip");
            using (ZipArchive za = ZipFile.Open(zip, ZipArchiveMode.Create))
                za.CreateEntry("Sokrates/SokratesInfo.json");
            // pass "1" and the blob URI are forwarded unchanged in the request, as the stub state
            // below shows.
            SokApiResult r = SokredeoAPI.callSokVideoApi(ies.id_token, "", ies.teacher_uri + "/records/A1", zip, "1", cs2, CancellationToken.None).Result;

            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            Assert.Equal("success", r.result);
            JObject sent = (JObject)TestEnv.StubState()["videos"].Last;
            Assert.Equal("1", (string)sent["pass"]);
            Assert.Equal(ies.teacher_uri + "/records/A1", (string)sent["blobUri"]);
            Assert.Equal(new[] { "Sokrates/SokratesInfo.json" }, sent["entries"].Select(e => (string)e));
            // The returned report link ends with the id the stub assigned, followed by "?lang=en".
            Assert.EndsWith((string)sent["id"] + "?lang=en", r.sokradeoLink);

            loginCodeResult code = CoreService2.loginCode(ies.id_token, cs2, CancellationToken.None).Result;
            Assert.Equal(HttpStatusCode.OK, code.StatusCode);
            // The code handed back matches the last one the stub issued.
            Assert.Equal(code.code, (string)TestEnv.StubState()["loginCodes"].Last["code"]);
        }

        [Fact]
        public void MergeVideo_joins_only_the_listed_fragments_and_marks_them_finished_and_GetSnapshot_writes_the_cover()
        {
            // The recording is laid out under ActivityRecords/<id>/Record in the test work folder.
            string rec = Path.Combine(TestEnv.WorkFolder, "ActivityRecords", "V1", "Record");
            Directory.CreateDirectory(rec);
            // stray.mp4 sits in the same folder but is not listed in the fragment list, so the
            // merge has to skip it.
            foreach (var clip in new[] { ("f1.mp4", 1), ("f2.mp4", 2), ("stray.mp4", 1) })
                run("ffmpeg", "-nostdin", "-y", "-loglevel", "error", "-f", "lavfi", "-i", "testsrc=duration=" + clip.Item2 + ":size=64x48:rate=10", "-c:v", "mpeg4", Path.Combine(rec, clip.Item1));
            // The fragment list names f1 (1 s) and f2 (2 s), 3 s in all.
            File.WriteAllText(Path.Combine(rec, ".Recording.json"), JsonConvert.SerializeObject(new RecordingJson
            {
                encoderName = "FFMPEG", duration = 3,
                fragments = new List<fragmentInfo> { new fragmentInfo { filename = "f1.mp4", duration = 1 }, new fragmentInfo { filename = "f2.mp4", duration = 2 } }
            }));

            Tools.MergeVideo(rec).Wait();

            string mp4 = Path.Combine(rec, "CourseRecord.mp4");
            double seconds = double.Parse(run("ffprobe", "-v", "error", "-show_entries", "format=duration", "-of", "csv=p=0", mp4), CultureInfo.InvariantCulture);
            // A 3 s result shows the 1 s stray clip was left out; with it the file would run about
            // 4 s.
            Assert.InRange(seconds, 2.8, 3.2);
            // finish.symbol is written beside the merged file once the merge completes.
            Assert.True(File.Exists(Path.Combine(rec, "finish.symbol")));
            Assert.True(Tools.GetSnapshot(mp4, 3));
            // FF D8 is the JPEG start-of-image marker, so the cover is a JPEG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(rec, "CoverImage.jpg")).Take(2));
        }

        /// <summary>
        /// Runs a tool with each argument passed separately, reads all of stdout before waiting so
        /// a full pipe cannot block the child, requires exit code 0 and returns the trimmed output.
        /// </summary>
        private static string run(string exe, params string[] args)
        {
            var psi = new ProcessStartInfo(exe) { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string a in args) psi.ArgumentList.Add(a);
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output.Trim();
            }
        }
    }
}
