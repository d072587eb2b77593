using System;
using System.Windows.Controls;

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

    public class iesviewer : UserControl
    {
        public enum whichone { flipped, outline, my_material, share_material, my_testpaper, share_testpaper, my_cms, share_cms, my_disk }

        public iesviewer(Action<string, object> acting1, whichone[] tabs, string[] supportFileExts, bool b1, bool b2) { throw new NotImplementedException("Step 9"); }
    }

    public class global_linkagent
    {
    }

    public class gies_share_material : UserControl
    {
        public gies_share_material(global_linkagent agent, Action<string, ies_download_data> acting1, Action<string, ies_download_data> acting2, bool b1, string[] supportFileExts) { throw new NotImplementedException("Step 12"); }
        public void init_show() { throw new NotImplementedException("Step 12"); }
    }

    public class gies_my_material : UserControl
    {
        public gies_my_material(global_linkagent agent, Action<string, ies_download_data> acting1, Action<string, ies_download_data> acting2, bool b1, string[] supportFileExts) { throw new NotImplementedException("Step 12"); }
        public void init_show() { throw new NotImplementedException("Step 12"); }
    }
}
