using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using HT_ARM;

namespace HT_Remote
{
    public class BlobItemInfo
    {
        public string Name { get; set; }
        public string FullPathName { get; set; }
        public DateTime LastModified { get; set; }
        public string MD5ContHashB64 { get; set; }
    }

    public class BlobFolder
    {
        public string Name { get; set; }
        public string fullPath { get; set; }
        public List<BlobFolder> blobFolders { get; set; }
        public List<BlobItemInfo> blobs { get; set; }
    }

    /// <summary>Blob storage client on a container URI + SAS.</summary>
    public class AzureClient
    {
        // Fields, so the parallel folder downloads can count with Interlocked.
        public int downloadCnt;
        public int downloadFailCnt;
        public string LastBlobDownloadAsyncError { get; private set; }
        public string LastBlobUploadAsyncError { get; private set; }

        private CancellationTokenSource cts = new CancellationTokenSource();
        // Container of the last getBlobPubFdrAsync; syncBlbFdr2LocalMD5Async downloads from it.
        private string pubUri, pubSas;

        /// <summary>The SAS may come with or without its leading '?'.</summary>
        internal static BlobContainerClient container(string uri, string sas)
        {
            return new BlobContainerClient(new Uri(uri + "?" + sas.TrimStart('?')));
        }

        /// <summary>The storage error code (e.g. "BlobNotFound"), else the exception message.</summary>
        internal static string errorOf(Exception ex)
        {
            return (ex as RequestFailedException)?.ErrorCode ?? ex.Message;
        }

        public void setCancelTokenSource(CancellationTokenSource cts) { this.cts = cts; }
        public bool IsCancelRequested() { return cts.IsCancellationRequested; }
        public void cancel() { cts.Cancel(); }

        /// <summary>Uploads to blobFolder/blobName, always overwriting.</summary>
        public async Task<bool> UploadBlobAsync(string uri, string sas, string blobFolder, string blobName, string localPath, IProgress<long> progress = null, bool overwrite = true, string contentType = null)
        {
            try
            {
                await container(uri, sas).GetBlobClient(blobFolder + "/" + blobName).UploadAsync(localPath, true, cts.Token);
                return true;
            }
            catch (Exception ex)
            {
                LastBlobUploadAsyncError = errorOf(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates the local folder; counts downloadCnt or downloadFailCnt. The local file is opened
        /// only once the blob answers, so a missing blob leaves an earlier copy as it was.
        /// </summary>
        public async Task<bool> DownloadBlobAsync(string uri, string sas, string blobPath, string localPath, IProgress<long> progress = null)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                using BlobDownloadStreamingResult res = await container(uri, sas).GetBlobClient(blobPath).DownloadStreamingAsync(new BlobDownloadOptions { ProgressHandler = progress }, cts.Token);
                using (FileStream fs = File.Create(localPath))
                    await res.Content.CopyToAsync(fs, cts.Token);
                Interlocked.Increment(ref downloadCnt);
                return true;
            }
            catch (Exception ex)
            {
                LastBlobDownloadAsyncError = errorOf(ex);
                Interlocked.Increment(ref downloadFailCnt);
                return false;
            }
        }

        public string RadBlobAsync(string uri, string sas, string blobFullPath)
        {
            return container(uri, sas).GetBlobClient(blobFullPath).DownloadContent().Value.Content.ToString();
        }

        public async Task<bool> DeleteBlobFile(string uri, string sas, string blobFullPath)
        {
            return (await container(uri, sas).GetBlobClient(blobFullPath).DeleteIfExistsAsync()).Value;
        }

        public Task DownloadFolderSemAsync(string uri, string sas, string blobFolder, string localFolder)
        {
            return downloadFdrAsync(uri, sas, blobFolder, localFolder, null);
        }

        public Task<BlobFolder> DownloadFolderSemMd5Async(string uri, string sas, string blobFolder, string localFolder, CancellationTokenSource cts)
        {
            this.cts = cts;
            return downloadFdrAsync(uri, sas, blobFolder, localFolder, null);
        }

        /// <summary>The local files, or null when the folder could not be listed.</summary>
        public async Task<List<string>> DownloadBlbFdrSemAsync(string uri, string sas, string blobFolder, string localFolder, IProgress<int> progress)
        {
            try
            {
                BlobFolder bf = await downloadFdrAsync(uri, sas, blobFolder, localFolder, progress);
                return bf.blobs.Select(b => Path.Combine(localFolder, b.Name)).ToList();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Null when the folder has no blobs.</summary>
        public async Task<List<string>> DownloadPaperSemAsync(string uri, string sas, string blobFolder, string localFolder)
        {
            List<string> files = await DownloadBlbFdrSemAsync(uri, sas, blobFolder, localFolder, null);
            return files?.Count > 0 ? files : null;
        }

        /// <summary>
        /// Downloads every blob under blobFolder into localFolder (relative paths kept), 4 at a time;
        /// progress gets the percent of files done. Returns the flat listing: each blob's Name is
        /// its path under blobFolder.
        /// </summary>
        private async Task<BlobFolder> downloadFdrAsync(string uri, string sas, string blobFolder, string localFolder, IProgress<int> progress)
        {
            BlobFolder bf = newFolder(blobFolder);
            await foreach (BlobItem bi in container(uri, sas).GetBlobsAsync(BlobTraits.None, BlobStates.None, blobFolder + "/", cts.Token))
                bf.blobs.Add(blobInfo(bi, bi.Name.Substring(blobFolder.Length + 1)));
            int fin = 0;
            await Parallel.ForEachAsync(bf.blobs, new ParallelOptions { MaxDegreeOfParallelism = 4 }, async (b, ct) =>
            {
                await DownloadBlobAsync(uri, sas, b.FullPathName, Path.Combine(localFolder, b.Name));
                progress?.Report(Interlocked.Increment(ref fin) * 100 / bf.blobs.Count);
            });
            return bf;
        }

        public Task<BlobFolder> getBlobsSubFolderAsync(string uri, string sas, string folder, string delimiter)
        {
            return getBlobsHierarchyAsync(container(uri, sas), delimiter, folder);
        }

        public BlobFolder getBlobsSubFolder(string uri, string sas, string folder, string delimiter)
        {
            return getBlobsSubFolderAsync(uri, sas, folder, delimiter).Result;
        }

        /// <summary>
        /// Tree of the folder prefix; every caller passes a null delimiter, so "/" is used. Callers
        /// wait on it with .Result, so it does not resume on their context.
        /// </summary>
        public async Task<BlobFolder> getBlobsHierarchyAsync(BlobContainerClient client, string delimiter, string prefix)
        {
            BlobFolder bf = newFolder(prefix);
            await foreach (BlobHierarchyItem hi in client.GetBlobsByHierarchyAsync(BlobTraits.None, BlobStates.None, "/", prefix + "/", cts.Token).ConfigureAwait(false))
            {
                if (hi.IsPrefix)
                    bf.blobFolders.Add(await getBlobsHierarchyAsync(client, delimiter, hi.Prefix.TrimEnd('/')).ConfigureAwait(false));
                else
                    bf.blobs.Add(blobInfo(hi.Blob, Path.GetFileName(hi.Blob.Name)));
            }
            return bf;
        }

        public Task<BlobFolder> getBlobPubFdrAsync(string uri, string sas, string folder)
        {
            pubUri = uri;
            pubSas = sas;
            return getBlobsSubFolderAsync(uri, sas, folder, null);
        }

        public int countBlbFdrFiles(BlobFolder folder, int count)
        {
            return folder.blobFolders.Aggregate(count + folder.blobs.Count, (c, f) => countBlbFdrFiles(f, c));
        }

        /// <summary>
        /// Mirrors the listed folder (from getBlobPubFdrAsync) to localBaseFolder/&lt;blob path&gt;,
        /// downloading only files that are missing or whose MD5 differs; one progress report per file.
        /// </summary>
        public async Task syncBlbFdr2LocalMD5Async(BlobFolder folder, string blobFolder, string localBaseFolder, IProgress<long> progress)
        {
            foreach (BlobItemInfo b in folder.blobs)
            {
                string localFn = Path.Combine(localBaseFolder, b.FullPathName);
                if (!File.Exists(localFn) || MD5Helper.getFileMD5B64Str(localFn) != b.MD5ContHashB64)
                    await DownloadBlobAsync(pubUri, pubSas, b.FullPathName, localFn);
                progress?.Report(downloadCnt);
            }
            foreach (BlobFolder sub in folder.blobFolders)
                await syncBlbFdr2LocalMD5Async(sub, sub.fullPath, localBaseFolder, progress);
        }

        private static BlobFolder newFolder(string path)
        {
            return new BlobFolder { Name = Path.GetFileName(path), fullPath = path, blobFolders = new List<BlobFolder>(), blobs = new List<BlobItemInfo>() };
        }

        /// <summary>LastModified in local time; a blob stored without Content-MD5 gets "".</summary>
        private static BlobItemInfo blobInfo(BlobItem bi, string name)
        {
            return new BlobItemInfo
            {
                Name = name,
                FullPathName = bi.Name,
                LastModified = bi.Properties.LastModified.Value.LocalDateTime,
                MD5ContHashB64 = Convert.ToBase64String(bi.Properties.ContentHash ?? Array.Empty<byte>())
            };
        }
    }

    public class AzureDataMovement
    {
        public List<string> FilesTransferredList { get; private set; } = new List<string>();
        public string LastLocalFdr2BlobSyncError { get; private set; }

        private CancellationTokenSource cts = new CancellationTokenSource();

        public void cancelUploadFiles() { cts.Cancel(); }

        /// <summary>Each file goes to blobFolder/&lt;file name&gt;.</summary>
        public Task<bool> UploadFilesAsync(string uri, string sas, string blobFolder, List<string> localFiles, IProgress<long> progress, bool overwrite)
        {
            return uploadAsync(uri, sas, localFiles.Select(f => (f, blobFolder + "/" + Path.GetFileName(f))), progress);
        }

        /// <summary>Every file under localFolder goes to blobFolder/&lt;its relative path&gt;.</summary>
        public Task<bool> UploadDirectoryAsync(string uri, string sas, string blobFolder, string localFolder, IProgress<long> progress = null, bool overwrite = false)
        {
            return uploadAsync(uri, sas, Directory.GetFiles(localFolder, "*", SearchOption.AllDirectories)
                .Select(f => (f, blobFolder + "/" + Path.GetRelativePath(localFolder, f).Replace('\\', '/'))), progress);
        }

        /// <summary>
        /// One file after another, always overwriting; progress gets the bytes done after each
        /// file. FilesTransferredList and the cancel source start anew on each call.
        /// </summary>
        private async Task<bool> uploadAsync(string uri, string sas, IEnumerable<(string local, string blob)> files, IProgress<long> progress)
        {
            cts = new CancellationTokenSource();
            FilesTransferredList = new List<string>();
            long done = 0;
            try
            {
                BlobContainerClient client = AzureClient.container(uri, sas);
                foreach (var f in files)
                {
                    await client.GetBlobClient(f.blob).UploadAsync(f.local, true, cts.Token);
                    FilesTransferredList.Add(f.blob);
                    progress?.Report(done += new FileInfo(f.local).Length);
                }
                return true;
            }
            catch (Exception ex)
            {
                LastLocalFdr2BlobSyncError = AzureClient.errorOf(ex);
                return false;
            }
        }
    }

    public static class ResSamples
    {
        /// <summary>The shared-resource container comes from config RESSAMPLES/URI and RESSAMPLES/SAS.</summary>
        public static void chkUriSas(string lang, ref string uri, ref string sas)
        {
            uri = HiTeachEnvironment.readHTConfig("RESSAMPLES", "URI");
            sas = HiTeachEnvironment.readHTConfig("RESSAMPLES", "SAS");
        }
    }

    /// <summary>
    /// Mapping between a lesson's local record folder and its blob path: ARFolder/&lt;ClassID&gt;/X
    /// is &lt;examFolder&gt;/&lt;ClassID&gt;/X.
    /// </summary>
    public static class IES5
    {
        /// <summary>"&lt;ClassID&gt;/X" for ARFolder/&lt;ClassID&gt;/X, file or folder.</summary>
        public static string localPath2Blob(string localPath, string classID, bool flag = false)
        {
            return Path.GetRelativePath(HiTeachEnvironment.ARFolder, localPath).Replace('\\', '/');
        }

        public static string blobPath2Local(string blobPath, string examFolder)
        {
            return Path.Combine(HiTeachEnvironment.ARFolder, blobPath.Substring(examFolder.Length + 1));
        }

        public static string getBlobButtomFolder(string blobFolder)
        {
            return Path.GetFileName(blobFolder);
        }
    }
}
