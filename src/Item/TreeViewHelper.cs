using System.Collections.Generic;
using System.Windows.Controls;
using HT_Remote;
using Newtonsoft.Json;

namespace HT_Mate.Item
{
    public static class TreeViewHelper
    {
        /// <summary>
        /// Fills tv from a serialized HT_Remote.BlobFolder: an expanded node per folder, then a leaf
        /// per blob showing its name and last change, with its MD5 as tooltip and its URL under
        /// blobUri (no SAS) as Tag.
        /// </summary>
        public static void LoadJsonToTreeView(TreeView tv, string json, string blobUri)
        {
            tv.Items.Clear();
            tv.Items.Add(folderItem(JsonConvert.DeserializeObject<BlobFolder>(json), blobUri.TrimEnd('/') + "/"));
        }

        private static TreeViewItem folderItem(BlobFolder folder, string baseUri)
        {
            TreeViewItem item = new TreeViewItem() { Header = string.IsNullOrEmpty(folder.Name) ? folder.fullPath : folder.Name, IsExpanded = true };
            foreach (BlobFolder sub in folder.blobFolders ?? new List<BlobFolder>())
                item.Items.Add(folderItem(sub, baseUri));
            foreach (BlobItemInfo blob in folder.blobs ?? new List<BlobItemInfo>())
                item.Items.Add(new TreeViewItem() { Header = blob.Name + "  (" + blob.LastModified.ToString("yyyy/MM/dd HH:mm") + ")", ToolTip = blob.MD5ContHashB64, Tag = baseUri + blob.FullPathName });
            return item;
        }
    }
}
