/*
 * Uploads a list of local files into one blob folder through its own AzureDataMovement instance
 * and turns byte progress into a percentage. The constructor fixes the blob URI, SAS, class ID and
 * temp-folder choice. diversityPushAsync sums the file sizes, derives the target folder and awaits
 * the upload. cancelDiversityPush stops that same mover, and getTotUlFileSize reads the total of
 * the latest push.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using HT_Remote;

namespace HT_Mate
{
    public class AzDataTools
    {
        private string blob_uri_teacher;
        private string blob_sas_teacher;
        private string classID;
        private string RootFolder;
        private bool useTempBlob = false;
        private AzureDataMovement azureDataMove = new AzureDataMovement();

        /// <summary>
        /// Bytes of the current push; the percent reported is taken against it.
        /// </summary>
        private long totUlFileSize = 0;

        public AzDataTools(string blob_uri, string blob_sas, 
            string classID, string RootFolder, bool useTempBlob = false)
        {
            this.blob_uri_teacher = blob_uri;
            this.blob_sas_teacher = blob_sas;
            this.classID = classID;
            this.RootFolder = RootFolder;
            this.useTempBlob = useTempBlob;
        }

        public long getTotUlFileSize()
        {
            return totUlFileSize;
        }

        public void cancelDiversityPush()
        {
            if (azureDataMove != null)
                azureDataMove.cancelUploadFiles();
        }

        public async Task<List<string>> diversityPushAsync(List<string> localFileFullPathList, IProgress<int> progress = null)
        {
            string blobFdr = string.Empty;
            // Reset on every push, so getTotUlFileSize reports only the latest call; an empty list
            // leaves it 0.
            totUlFileSize = 0;
            //單筆模式先獲取target folder
            foreach(var fiPath in localFileFullPathList)
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(fiPath);
                totUlFileSize += fi.Length;
                // The folder is derived once, from the first path, because blobFdr is still empty
                // only on the first pass and fi is then that same first file; e.g.
                // "records/C1/Host/a.png" with name a.png gives "records/C1/Host".
                if (string.IsNullOrEmpty(blobFdr))
                {
                    var tstr = @"records/" + HT_Remote.IES5.localPath2Blob(localFileFullPathList[0], classID, true);
                    blobFdr = tstr.Replace("/" + fi.Name, "");

                    string tmpBlobFdr = "temp/";
                    // With the temp flag the result becomes "temp/records/...".
                    if (useTempBlob)
                    {
                        blobFdr = tmpBlobFdr + blobFdr;
                    }
                }
            }
            // Example: 50 of 200 total bytes gives 25; a zero total reports 0 instead of dividing
            // by zero.
            var progressThis = new Progress<long>(uploadProgress => {
                double tmp = 0;
                if(totUlFileSize > 0)
                    tmp = (100.0 * uploadProgress)/ totUlFileSize;
                
                int percent = Convert.ToInt32(tmp);
                if (progress != null)
                    progress.Report(percent);
            });
            bool isSuccess = await azureDataMove.UploadFilesAsync(
                blob_uri_teacher,
                blob_sas_teacher,
                blobFdr,
                localFileFullPathList,
                progressThis,
                false);
            // The transferred list is returned whether or not the upload succeeded.
            if (isSuccess)
            {
                return azureDataMove.FilesTransferredList;
            }
            return azureDataMove.FilesTransferredList;
        }
    }
}
