/*
 * Holds one material entry as global_linkagent builds it. The filetype comes from the blob's
 * extension, with xlsx stored as xls.
 */
namespace ght_utils
{
    public enum gfiletype { ppt, pptx, hte, htex, xls }

    /// <summary>A teaching material picked from the service.</summary>
    public class ies_download_data
    {
        public string name { get; set; }
        public string file_ext { get; set; }
        public long filelen { get; set; }
        public gfiletype filetype { get; set; }
        public string url { get; set; }
    }
}
