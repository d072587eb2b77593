using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace ght_utils
{
    /// <summary>
    /// The materials of one tab (see global_linkagent) with name, type and size. A double-clicked
    /// item goes to acting1 as type "f".
    /// </summary>
    public partial class gies_list : UserControl
    {
        global_linkagent agent;
        iesviewer.whichone tab;
        Action<string, ies_download_data> acting1;
        string[] supportFileExts;

        public gies_list(global_linkagent agent, iesviewer.whichone tab, Action<string, ies_download_data> acting1, string[] supportFileExts)
        {
            InitializeComponent();
            this.agent = agent;
            this.tab = tab;
            this.acting1 = acting1;
            this.supportFileExts = supportFileExts;
        }

        /// <summary>(Re)lists the tab; a failed listing shows its message in place of the list.</summary>
        public async void init_show()
        {
            listMaterials.ItemsSource = null;
            if (!agent.isLogin())
            {
                text_info.Text = "Not logged in";
                return;
            }
            text_info.Text = "...";
            try
            {
                List<ies_download_data> items = await agent.getItemsAsync(tab, supportFileExts);
                listMaterials.ItemsSource = items;
                text_info.Text = "";
            }
            catch (Exception ex)
            {
                text_info.Text = ex.Message;
            }
        }

        private void listMaterials_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (acting1 != null && listMaterials.SelectedItem != null)
                acting1("f", (ies_download_data)listMaterials.SelectedItem);
        }
    }
}
