using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs;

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
        public int downloadCnt { get; set; }
        public int downloadFailCnt { get; set; }
        public string LastBlobDownloadAsyncError { get; private set; }
        public string LastBlobUploadAsyncError { get; private set; }
        public string LastLocalFdr2BlobSyncError { get; private set; }

        public void setCancelTokenSource(CancellationTokenSource cts) { throw new NotImplementedException("Step 5"); }
        public bool IsCancelRequested() { throw new NotImplementedException("Step 5"); }
        public void cancel() { throw new NotImplementedException("Step 5"); }
        public Task<bool> UploadBlobAsync(string uri, string sas, string blobFolder, string blobName, string localPath, IProgress<long> progress = null, bool overwrite = true, string contentType = null) { throw new NotImplementedException("Step 5"); }
        public Task<bool> DownloadBlobAsync(string uri, string sas, string blobPath, string localPath, IProgress<long> progress = null) { throw new NotImplementedException("Step 5"); }
        public string RadBlobAsync(string uri, string sas, string blobFullPath) { throw new NotImplementedException("Step 5"); }
        public Task<bool> DeleteBlobFile(string uri, string sas, string blobFullPath) { throw new NotImplementedException("Step 5"); }
        public Task DownloadFolderSemAsync(string uri, string sas, string blobFolder, string localFolder) { throw new NotImplementedException("Step 5"); }
        public Task<BlobFolder> DownloadFolderSemMd5Async(string uri, string sas, string blobFolder, string localFolder, CancellationTokenSource cts) { throw new NotImplementedException("Step 5"); }
        public Task<List<string>> DownloadBlbFdrSemAsync(string uri, string sas, string blobFolder, string localFolder, IProgress<int> progress) { throw new NotImplementedException("Step 5"); }
        public Task<List<string>> DownloadPaperSemAsync(string uri, string sas, string blobFolder, string localFolder) { throw new NotImplementedException("Step 5"); }
        public Task<BlobFolder> getBlobsSubFolderAsync(string uri, string sas, string folder, string delimiter) { throw new NotImplementedException("Step 5"); }
        public BlobFolder getBlobsSubFolder(string uri, string sas, string folder, string delimiter) { throw new NotImplementedException("Step 5"); }
        public Task<BlobFolder> getBlobsHierarchyAsync(BlobContainerClient client, string delimiter, string prefix) { throw new NotImplementedException("Step 5"); }
        public Task<BlobFolder> getBlobPubFdrAsync(string uri, string sas, string folder) { throw new NotImplementedException("Step 5"); }
        public int countBlbFdrFiles(BlobFolder folder, int count) { throw new NotImplementedException("Step 5"); }
        public Task syncBlbFdr2LocalMD5Async(BlobFolder folder, string blobFolder, string localBaseFolder, IProgress<long> progress) { throw new NotImplementedException("Step 5"); }
    }

    public class AzureDataMovement
    {
        public List<string> FilesTransferredList { get; private set; } = new List<string>();

        public void cancelUploadFiles() { throw new NotImplementedException("Step 5"); }
        public Task<bool> UploadFilesAsync(string uri, string sas, string blobFolder, List<string> localFiles, IProgress<long> progress, bool overwrite) { throw new NotImplementedException("Step 5"); }
        public Task<bool> UploadDirectoryAsync(string uri, string sas, string blobFolder, string localFolder, IProgress<long> progress = null, bool overwrite = false) { throw new NotImplementedException("Step 5"); }
    }

    public static class ResSamples
    {
        public static void chkUriSas(string lang, ref string uri, ref string sas) { throw new NotImplementedException("Step 5"); }
    }

    /// <summary>Mapping between a lesson's local record folder and its blob path.</summary>
    public static class IES5
    {
        public static string localPath2Blob(string localPath, string classID, bool flag = false) { throw new NotImplementedException("Step 5"); }
        public static string blobPath2Local(string blobPath, string examFolder) { throw new NotImplementedException("Step 5"); }
        public static string getBlobButtomFolder(string blobFolder) { throw new NotImplementedException("Step 5"); }
    }
}
