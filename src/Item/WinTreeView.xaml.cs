using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HT_ARM;

namespace HT_Mate.Item
{
    /// <summary>
    /// Shows a blob tree built by TreeViewHelper. Double-clicking a blob opens its URL, with the
    /// container's SAS, in the browser.
    /// </summary>
    public partial class WinTreeView : Window
    {
        private string sasUrl;

        public WinTreeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// sasUrl is the container URL with the SAS as its query; the title shows the URL without it.
        /// </summary>
        public void setTreeView(TreeView tv, string sasUrl)
        {
            this.sasUrl = sasUrl;
            tbTitle.Text = sasUrl.Split('?')[0];
            tv.MouseDoubleClick += Tree_MouseDoubleClick;
            gridTree.Children.Add(tv);
        }

        public void setTopMost(bool topMost)
        {
            this.Topmost = topMost;
        }

        /// <summary>
        /// Folders carry no Tag, so only a blob opens.
        /// </summary>
        private void Tree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (((TreeView)sender).SelectedItem is TreeViewItem item && item.Tag is string blobUrl)
                BrowserUtility.BrowUrl(new Uri(blobUrl).AbsoluteUri + new Uri(sasUrl).Query);
        }

        private void TextBlockExit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
