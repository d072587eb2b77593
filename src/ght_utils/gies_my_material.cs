/*
 * Sets a gies_list to the my_material tab, so its items come from the material folder of the
 * teacher's container.
 */
using System;

namespace ght_utils
{
    /// <summary>The signed-in teacher's materials (tab my_material) for Win_ght_util.</summary>
    public class gies_my_material : gies_list
    {
        public gies_my_material(global_linkagent agent, Action<string, ies_download_data> acting1, Action<string, ies_download_data> acting2, bool b1, string[] supportFileExts)
            : base(agent, iesviewer.whichone.my_material, acting1, supportFileExts) { }
    }
}
