using Azure.Storage.Blobs;
using HT_ARM;
using HT_Remote;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ght_utils
{
    /// <summary>
    /// The panels' link to the signed-in teacher's storage, read from HiTeachLink.ies5Infos on
    /// each call. A tab lists the blobs of one folder: share_* tabs in the school container
    /// (school_uri + school_sas), all others in the teacher container (teacher_uri +
    /// teacher_sas); the folder is the tab name without its prefix, e.g. my_material and
    /// share_material give "material", flipped gives "flipped".
    /// </summary>
    public class global_linkagent
    {
        /// <summary>Prepares the environment and connects the host link as IES5 does, so a panel opened on its own sees the login.</summary>
        public global_linkagent()
        {
            HT_Mate.HiTeach5Prepare.InitEnv();
            HT_Mate.HiTeach5Prepare.InitMLDB();
            HT_Mate.HiTeach5Prepare.connectHT5();
        }

        public bool isLogin()
        {
            return HiTeachLink.ConnectStatus.isIes5LoginSuccess();
        }

        /// <summary>
        /// Blobs of the tab's folder whose extension is a gfiletype (xlsx counts as xls) and, when
        /// supportFileExts is given, one of them ("pptx", ".pptx" or "*.pptx"). url is the blob
        /// URL with the container SAS, so the host can download it.
        /// </summary>
        public async Task<List<ies_download_data>> getItemsAsync(iesviewer.whichone tab, string[] supportFileExts)
        {
            string name = tab.ToString();
            bool isShare = name.StartsWith("share_");
            string uri = isShare ? HiTeachLink.ies5Infos.school_uri : HiTeachLink.ies5Infos.teacher_uri;
            string sas = (isShare ? HiTeachLink.ies5Infos.school_sas : HiTeachLink.ies5Infos.teacher_sas).TrimStart('?');

            BlobFolder folder = await new AzureClient().getBlobsSubFolderAsync(uri, sas, name.Substring(name.IndexOf('_') + 1), null);
            BlobContainerClient container = new BlobContainerClient(new Uri(uri + "?" + sas));
            List<ies_download_data> items = new List<ies_download_data>();
            foreach (BlobItemInfo b in folder?.blobs ?? new List<BlobItemInfo>())
            {
                string ext = Path.GetExtension(b.FullPathName).TrimStart('.').ToLower();
                if (!Enum.TryParse(ext == "xlsx" ? "xls" : ext, out gfiletype filetype)) continue;
                if (supportFileExts != null && !supportFileExts.Any(e => e.TrimStart('*', '.').ToLower() == ext)) continue;
                // BlobItemInfo carries no size, so each blob's length is read from its properties.
                BlobClient blob = container.GetBlobClient(b.FullPathName);
                items.Add(new ies_download_data
                {
                    name = Path.GetFileName(b.FullPathName),
                    file_ext = ext,
                    filetype = filetype,
                    filelen = (await blob.GetPropertiesAsync()).Value.ContentLength,
                    url = blob.Uri.AbsoluteUri
                });
            }
            return items;
        }
    }
}
