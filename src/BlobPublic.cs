/*
 * Fetches the current language's resource folder from public blob storage into the local work
 * folder. Both methods follow the same order: initialise the environment, resolve a SAS URI and
 * signature for the current language, and create an AzureClient tied to the caller's cancellation
 * source. They then download and return the client's downloadCnt, which is reset beforehand.
 * syncHiTeachResAsync mirrors the whole folder and reports a percentage, while dlRzipAsync fetches
 * one zip and passes on the raw progress value.
 */
using HT_Remote;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace HT_Mate
{
    public class BlobPublic
    {
        public static async Task<int> syncHiTeachResAsync(System.Threading.CancellationTokenSource HTcancellationTokenSource, IProgress<int> progress = null)
        {
            int openCnt = 0;

            HiTeach5Prepare.InitEnv();

            string sasUri = "";
            string sasSign = "";

            ResSamples.chkUriSas(HT_ARM.HiTeachEnvironment.Lang, ref sasUri, ref sasSign);

            AzureClient SampleClient = new AzureClient();
            if (HTcancellationTokenSource != null) SampleClient.setCancelTokenSource(HTcancellationTokenSource);

            // The blob prefix is the fixed root plus the short language code, and the same string
            // is reused as the source folder passed to the sync call.
            string SampleFolder = "HiTeach/" + HT_ARM.HiTeachEnvironment.getShortLang();

            BlobFolder blbFdr = await SampleClient.getBlobPubFdrAsync(sasUri, sasSign, SampleFolder);

            // The listing call may have run for a while, so cancellation is checked again before
            // any file is downloaded.
            if (SampleClient.IsCancelRequested())
            {  //在取得 Samples blb 可用性 後，用戶已要求取消
                return openCnt; //就不進行後續作為
            }

            // Files are counted before downloading so each progress report can be turned into a
            // percentage. With 40 files, the 10th report gives 10 * 100 / 40 = 25.
            int totFiles = SampleClient.countBlbFdrFiles(blbFdr, 0);
            int finFiles = 0;
            IProgress<long> Sampleprogress = null;

            if (progress != null)
            {
                Sampleprogress = new Progress<long>(downloadProgress =>
                {
                    // The 100L keeps the multiplication in long arithmetic before the division.
                    long ratio = (++finFiles) * 100L / totFiles;
                    int ratioi = Convert.ToInt32(ratio);
                    progress.Report(ratioi);
                });
            }

            string LocalBaseFolder = HT_ARM.HiTeachEnvironment.ResourceFolder;

            // The counter is cleared because its value after the sync becomes this method's return
            // value.
            SampleClient.downloadCnt = 0;

            await SampleClient.syncBlbFdr2LocalMD5Async(blbFdr, SampleFolder, HT_ARM.HiTeachEnvironment.WorkFolder, Sampleprogress);

            openCnt = SampleClient.downloadCnt;

            return openCnt;
        }

        /// <summary>
        /// Downloads a single zip from the language folder to the same place under WorkFolder that
        /// syncHiTeachResAsync mirrors it to, and returns 1 when it was downloaded, else 0.
        /// </summary>
        public static async Task<int> dlRzipAsync(System.Threading.CancellationTokenSource HTcancellationTokenSource, IProgress<int> progress = null)
        {
            int cnt = 0;

            HiTeach5Prepare.InitEnv();

            string sasUri = "";
            string sasSign = "";

            ResSamples.chkUriSas(HT_ARM.HiTeachEnvironment.Lang, ref sasUri, ref sasSign);

            AzureClient SampleClient = new AzureClient();
            if (HTcancellationTokenSource != null) SampleClient.setCancelTokenSource(HTcancellationTokenSource);

            string blbfullname = "HiTeach/" + HT_ARM.HiTeachEnvironment.getShortLang() + "/RESTfulTest/RESTfulTest.zip";

            // Cancellation is checked here before any network call is made.
            if (SampleClient.IsCancelRequested())
            {
                return cnt; //就不進行後續作為
            }

            IProgress<long> Sampleprogress = null;
            // Passes on the bytes downloaded so far.
            Sampleprogress = new Progress<long>(downloadProgress =>
            {
                int ratioi = Convert.ToInt32(downloadProgress);
                if (progress != null) progress.Report(ratioi);
            });

            SampleClient.downloadCnt = 0;

            // The local path joins WorkFolder with the full blob name, so the zip lands at the
            // same relative path as the blob.
            bool res = await SampleClient.DownloadBlobAsync(sasUri, sasSign, blbfullname, System.IO.Path.Combine(HT_ARM.HiTeachEnvironment.WorkFolder, blbfullname), Sampleprogress);

            // When the download reports failure the method returns 0 whatever the counter holds.
            if (res) cnt = SampleClient.downloadCnt;

            return cnt;
        }
    }
}
