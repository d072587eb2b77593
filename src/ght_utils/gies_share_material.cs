/*
 * Sets a gies_list to the share_material tab, so global_linkagent lists its items from the school
 * container's material folder.
 */
using System;

namespace ght_utils
{
    /// <summary>The school's shared materials (tab share_material) for Win_ght_util.</summary>
    public class gies_share_material : gies_list
    {
        public gies_share_material(global_linkagent agent, Action<string, ies_download_data> acting1, Action<string, ies_download_data> acting2, bool b1, string[] supportFileExts)
            : base(agent, iesviewer.whichone.share_material, acting1, supportFileExts) { }
    }
}
