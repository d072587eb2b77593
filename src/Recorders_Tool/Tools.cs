using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using HT_ARM;
using Newtonsoft.Json;

// OpenStreamPlayer is a stand-in: the recorder device and its stream player are not rebuilt.
// MergeVideo and GetSnapshot run ffmpeg, which must be on the PATH.
namespace Recorders_Tool
{
    public static class Tools
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>Downloads the encoder's finished video (a plain HTTP GET) to destFile and marks it finished (finish.symbol beside it).</summary>
        public static void Download_iActiveVideo(string url, string destFile)
        {
            string tmp = Path.GetTempFileName();
            using (Stream s = client.GetStreamAsync(url).Result)
            using (FileStream fs = File.Create(tmp))
                s.CopyTo(fs);
            File.Move(tmp, destFile, true);
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(destFile)), "finish.symbol"), "");
        }

        /// <summary>
        /// Joins the fragments listed in recordFolder\.Recording.json, in their order, into
        /// recordFolder\CourseRecord.mp4 (ffmpeg concat demuxer, streams copied as they are), then
        /// marks it finished with recordFolder\finish.symbol.
        /// </summary>
        public static Task MergeVideo(string recordFolder)
        {
            return Task.Run(() =>
            {
                var rec = JsonConvert.DeserializeObject<HT_Mate.RecordingJson>(File.ReadAllText(Path.Combine(recordFolder, ".Recording.json")));
                string list = Path.GetTempFileName();
                File.WriteAllLines(list, rec.fragments.Select(f => "file '" + Path.GetFullPath(Path.Combine(recordFolder, f.filename)).Replace("'", "'\\''") + "'"));
                string mp4 = Path.Combine(recordFolder, "CourseRecord.mp4");
                int rc = ffmpeg("-f", "concat", "-safe", "0", "-i", list, "-c", "copy", mp4);
                File.Delete(list);
                if (rc != 0)
                {
                    File.Delete(mp4);
                    throw new InvalidOperationException("ffmpeg could not merge the fragments of " + recordFolder + " (exit code " + rc + ")");
                }
                File.WriteAllText(Path.Combine(recordFolder, "finish.symbol"), "");
            });
        }

        /// <summary>
        /// Writes CoverImage.jpg beside the video: one frame from the middle of the recording. The
        /// caller passes the whole duration, where no frame is left to take.
        /// </summary>
        public static bool GetSnapshot(string videoFile, int durationSeconds)
        {
            string jpg = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(videoFile)), "CoverImage.jpg");
            return ffmpeg("-ss", (durationSeconds / 2.0).ToString(System.Globalization.CultureInfo.InvariantCulture), "-i", videoFile, "-frames:v", "1", jpg) == 0 && File.Exists(jpg);
        }

        /// <summary>Stand-in: the recorder's stream player is not rebuilt; this only writes a line to OBS.log.</summary>
        public static void OpenStreamPlayer()
        {
            HiTeachEnvironment.writeLog("OpenStreamPlayer: stand-in, the recorder's stream player is not part of this build.", "OBS.log");
        }

        private static int ffmpeg(params string[] args)
        {
            var psi = new ProcessStartInfo("ffmpeg") { UseShellExecute = false, CreateNoWindow = true };
            foreach (string a in new[] { "-nostdin", "-y", "-loglevel", "error" }.Concat(args))
                psi.ArgumentList.Add(a);
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
