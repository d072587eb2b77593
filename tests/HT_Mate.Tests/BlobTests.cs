/*
 * Runs the blob sync code against the storage emulator. It covers queued file, folder and download
 * transfers that report through a finish callback, awaited folder uploads and diversity pushes,
 * mirroring of shared resources from a container named in HTConfig.ini, and picking expired blobs
 * under temp/records. Before each test the constructor creates a container with a random name and
 * a one-hour SAS with every permission, and registers it with BlobSyncHelper together with this
 * class's record folder, so uploads are expected under records/<class>/ in that container. Tests
 * that need HTConfig.ini write it and delete it in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;
using HT_ARM;
using HT_Remote;
using Xunit;

namespace HT_Mate.Tests
{
    /// <summary>Runs against Azurite (AZURITE_BLOB, started by .ci/run); each test gets its own container and SAS.</summary>
    public class BlobTests
    {
        private const string DevKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        private readonly BlobContainerClient cc;
        private readonly string uri, sas;
        /// <summary>
        /// C plus 8 hex digits; it is lowercased for the container name, since blob container names
        /// must be lowercase.
        /// </summary>
        private readonly string cls = "C" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public BlobTests()
        {
            TestEnv.Ensure();
            string account = Environment.GetEnvironmentVariable("AZURITE_BLOB") ?? "http://127.0.0.1:10000/devstoreaccount1";
            cc = new BlobContainerClient(new Uri(account + "/" + cls.ToLower()), new StorageSharedKeyCredential("devstoreaccount1", DevKey));
            cc.Create();
            uri = cc.Uri.ToString();
            // Only the query part, the SAS token, is kept here; the container address is held
            // apart in uri.
            sas = cc.GenerateSasUri(BlobContainerSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1)).Query;
            BlobSyncHelper.setBlobSyncBaseInfo(cls, uri, sas, recFdr(""));
        }

        private string recFdr(string sub)
        {
            // Local path under ARFolder/<class>; files below it are expected in the blob under
            // records/<class>/ with the same relative path.
            return Path.Combine(HiTeachEnvironment.ARFolder, cls, sub);
        }

        private string writeFile(string path, string text)
        {
            // Creates the parent folders first, so a nested path such as Host/sub/a.txt can be
            // written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private void putBlob(string name, string text)
        {
            cc.GetBlobClient(name).Upload(BinaryData.FromString(text));
        }

        [Fact]
        public void queued_transfers_finish_with_status_5_and_a_missing_blob_fails()
        {
            var done = new ConcurrentDictionary<Guid, SyncInfo>();
            // The callback stores each finished transfer under its guid, so done.Count counts
            // finished requests and done[g] holds the final SyncStatus.
            BlobSyncHelper.setBlobSyncFinishEvent(si => done[si.guid] = si);
            Guid gFile = Guid.NewGuid(), gFdr = Guid.NewGuid(), gDl = Guid.NewGuid(), gMissing = Guid.NewGuid();
            BlobSyncHelper.syncFile2blob(gFile, writeFile(recFdr("IES/base.json"), "{}"));
            writeFile(recFdr("Host/sub/a.txt"), "a");
            BlobSyncHelper.syncFolder2blob(gFdr, recFdr("Host"));
            // Transfers run in the background, so this waits up to 30 seconds for both uploads
            // before queuing the downloads, so the base.json download finds its blob.
            Assert.True(SpinWait.SpinUntil(() => done.Count == 2, 30000));

            string dl = Path.Combine(TestEnv.WorkFolder, cls, "base.json");
            BlobSyncHelper.syncBlob2Local(gDl, dl, cls + "/IES/base.json");
            // The target already holds cached; the failed download of a missing blob must leave it
            // unchanged.
            BlobSyncHelper.syncBlob2Local(gMissing, writeFile(dl + ".x", "cached"), cls + "/IES/none.json");
            Assert.True(SpinWait.SpinUntil(() => done.Count == 4, 30000));

            // 5 is the status of a finished transfer and 4 that of a failed one, which also
            // carries the storage error code in exception.
            Assert.All(new[] { gFile, gFdr, gDl }, g => Assert.Equal(5, done[g].SyncStatus));
            Assert.True(cc.GetBlobClient("records/" + cls + "/IES/base.json").Exists().Value);
            Assert.True(cc.GetBlobClient("records/" + cls + "/Host/sub/a.txt").Exists().Value);
            Assert.Equal("{}", File.ReadAllText(dl));
            Assert.Equal(4, done[gMissing].SyncStatus);
            Assert.Equal("BlobNotFound", done[gMissing].exception);
            Assert.Equal("cached", File.ReadAllText(dl + ".x"));
        }

        [Fact]
        public async Task folder_upload_and_diversity_push_land_under_records_with_progress_to_100()
        {
            List<string> files = new List<string> { writeFile(recFdr("Push/a.txt"), "aaa"), writeFile(recFdr("Push/b.txt"), "b") };
            writeFile(recFdr("Push/sub/c.txt"), "c");
            // The awaited folder upload takes subfolders too, as the check on sub/c.txt shows.
            Assert.True(await BlobSyncHelper.syncFolder2blobAsync(recFdr("Push")));
            Assert.True(cc.GetBlobClient("records/" + cls + "/Push/sub/c.txt").Exists().Value);

            var percents = new ConcurrentBag<int>();
            // Progress<T> raises its callback asynchronously, so percents may lack 100 when the
            // await returns; hence the wait below.
            List<string> pushed = await BlobSyncHelper.createAzDataTools().diversityPushAsync(files, new Progress<int>(p => percents.Add(p)));
            // Only the two listed files are pushed, so sub/c.txt stays out of the result.
            Assert.Equal(new[] { "records/" + cls + "/Push/a.txt", "records/" + cls + "/Push/b.txt" }, pushed);
            Assert.True(SpinWait.SpinUntil(() => percents.Contains(100), 5000));
            // This overload returns paths relative to the class folder instead of blob names.
            Assert.Equal(new[] { "/Push/a.txt", "/Push/b.txt" }, await BlobSyncHelper.diversityPushAsync(files));
        }

        [Fact]
        public async Task shared_resources_are_mirrored_and_a_second_run_downloads_only_what_changed()
        {
            // Shared resources sit under HiTeach/<short language> in the container named by the
            // URI and SAS in [RESSAMPLES].
            string fdr = "HiTeach/" + HiTeachEnvironment.getShortLang();
            putBlob(fdr + "/a.txt", "a");
            putBlob(fdr + "/RESTfulTest/b.txt", "b");
            string ini = Path.Combine(HiTeachEnvironment.WorkFolder, "HTConfig.ini");
            File.WriteAllText(ini, "[RESSAMPLES]\nURI=" + uri + "\nSAS=" + sas + "\n");
            try
            {
                // The first run downloads both blobs, the one in a subfolder included, and returns
                // their count.
                Assert.Equal(2, await BlobPublic.syncHiTeachResAsync(new CancellationTokenSource()));
                string local = Path.Combine(HiTeachEnvironment.WorkFolder, fdr, "RESTfulTest", "b.txt");
                Assert.Equal("b", File.ReadAllText(local));
                // Nothing changed, so the second run downloads nothing.
                Assert.Equal(0, await BlobPublic.syncHiTeachResAsync(null));
                // The local copy now differs from its blob, so the next run fetches just that file
                // and overwrites the change.
                File.WriteAllText(local, "changed");
                Assert.Equal(1, await BlobPublic.syncHiTeachResAsync(null));
                Assert.Equal("b", File.ReadAllText(local));
            }
            finally
            {
                File.Delete(ini);
            }
        }

        [Fact]
        public async Task R_zip_downloads_under_the_work_folder_where_the_mirror_keeps_it()
        {
            string blb = "HiTeach/" + HiTeachEnvironment.getShortLang() + "/RESTfulTest/RESTfulTest.zip";
            putBlob(blb, "zip");
            string ini = Path.Combine(HiTeachEnvironment.WorkFolder, "HTConfig.ini");
            File.WriteAllText(ini, "[RESSAMPLES]\nURI=" + uri + "\nSAS=" + sas + "\n");
            try
            {
                // The zip is expected at the same relative path under the work folder as the
                // mirrored resources.
                Assert.Equal(1, await BlobPublic.dlRzipAsync(null));
                Assert.Equal("zip", File.ReadAllText(Path.Combine(HiTeachEnvironment.WorkFolder, blb)));
            }
            finally
            {
                File.Delete(ini);
            }
        }

        [Fact]
        public async Task temp_blob_cleanup_picks_only_blobs_3_days_old_across_subfolders()
        {
            // Both blobs are new on the server; the old one is aged only in the in-memory listing
            // below.
            putBlob("temp/records/" + cls + "/new.txt", "n");
            putBlob("temp/records/" + cls + "/sub/old.txt", "o");
            AzureClient ac = new AzureClient();
            // The listing of temp/records holds a single folder, this class's, because the
            // container belongs to this test alone.
            BlobFolder classFdr = Assert.Single((await ac.getBlobsSubFolderAsync(uri, sas, "temp/records", null)).blobFolders);
            // blobFolders[0] is the sub folder; moving its blob's LastModified back three days
            // makes it the only old one.
            classFdr.blobFolders[0].blobs[0].LastModified = DateTime.Now.AddDays(-3);

            List<BlobItemInfo> expired = new List<BlobItemInfo>();
            // getBlbFdrList walks into subfolders and collects blobs 3 days old, so new.txt at the
            // class level is expected to stay out.
            HiTeach5Prepare.getBlbFdrList(classFdr, expired, 3);
            Assert.Equal("temp/records/" + cls + "/sub/old.txt", Assert.Single(expired).FullPathName);
            Assert.True(await ac.DeleteBlobFile(uri, sas, expired[0].FullPathName));
            Assert.False(cc.GetBlobClient(expired[0].FullPathName).Exists().Value);
        }
    }
}
