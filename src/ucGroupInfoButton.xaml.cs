/*
 * Shows one group as a clickable, drop-target tile whose owner supplies the GroupInfo and a single
 * callback in the constructor. Loaded copies the group name into the text block and, for the
 * add/delete variant, fixes the size and turns dropping off. A mouse-up, or a drop on any group
 * except "0", hands a GroupClickEventArgs wrapping the same GroupInfo to that callback, and isDrop
 * tells the handler which of the two fired. Selection colour, the bound image and the member count
 * are driven from outside through isSelect, setIsBinded and showMbrs. Drag enter, leave and drop
 * switch the border between two fixed colours.
 */
using HiTeach5_Activity;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HT_Mate
{
    /// <summary>
    /// ucGroupInfoButton.xaml 的互動邏輯
    /// </summary>
    public partial class ucGroupInfoButton : UserControl
    {
        /// <summary>
        /// Shared by the mouse-up and drop paths; when null, both paths still update isDrop but
        /// notify no one.
        /// </summary>
        private RoutedEventHandler Click;
        private GroupInfo groupInfo;
        /// <summary>
        /// The setter repaints through setSelect on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool isSelect
        {
            get { return _isSelect; }
            set { _isSelect = value; setSelect(value); }
        }

        private bool _isSelect = false;
        private bool _isDrop = false;
        /// <summary>
        /// True only from a drop on a group other than "0" until the next mouse-up clears it.
        /// </summary>
        public bool isDrop
        {
            get { return _isDrop; }
        }
        /// <summary>
        /// Selected means black text on a fixed highlight colour; unselected restores the
        /// BackGroundMain and ForeGroundMain brushes from the control's resources.
        /// </summary>
        private void setSelect(bool b)
        {
            if (b)
            {
                tbGroupName.Foreground = Brushes.Black;
                bdrIes5Btn.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00AEFF");
            }
            else
            {
                bdrIes5Btn.Background = (Brush)Resources["BackGroundMain"];
                tbGroupName.Foreground = (Brush)Resources["ForeGroundMain"];
            }
        }

        public void setIsBinded(bool b)
        {
            // Dispatcher.BeginInvoke queues the work at ApplicationIdle priority, so the image
            // changes only after pending UI work is done, and any thread may call this.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (Action)(() =>
            {
                if (b)
                {
                    ImageBrush ib = new ImageBrush();
                    ib.ImageSource = this.Resources["MbrDefaultDrawingImage"] as ImageSource;
                    gBindingImg.Background = ib;
                }
                else gBindingImg.Background = null;
            }));
        }

        /// <summary>
        /// Showing the count narrows the name from 150 to 112 to make room for the members badge.
        /// </summary>
        public void showMbrs(bool b)
        {
            if (b)
            {
                tbGroupName.Width = 112;
                bdrMbrs.Visibility = Visibility.Visible;
                // Group "0" shows its stored MemberCount, and any other group counts its
                // MemberList, e.g. a list of 3 entries shows "3".
                if (groupInfo.GroupID == "0") tbMbrCount.Text =  groupInfo.MemberCount.ToString();
                else tbMbrCount.Text = groupInfo.MemberList.Count.ToString();
            }
            else
            {
                tbGroupName.Width = 150;
                bdrMbrs.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Read only in UserControl_Loaded.
        /// </summary>
        bool isAddDel = false;
        /// <summary>
        /// Stores its arguments only; the name reaches the screen in UserControl_Loaded.
        /// </summary>
        public ucGroupInfoButton(GroupInfo groupInfo, RoutedEventHandler Click, bool isAddDel = false)
        {
            InitializeComponent();
            this.groupInfo = groupInfo;
            this.Click = Click;
            this.isAddDel = isAddDel;

        }
        public GroupInfo getGroupInfo()
        {
            return groupInfo;
        }
        public void resetGroupName(string newName)
        {
            // Writes into the shared GroupInfo instance, so anyone holding the same object sees
            // the new name.
            groupInfo.GroupName = newName;
            tbGroupName.Text = groupInfo.GroupName;
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbGroupName.Text = groupInfo.GroupName;
            if (isAddDel)
            {
                // The add/delete variant is fixed at 64 wide, pinned top-left, and refuses drops,
                // so Grid_Drop never runs for it.
                this.Width = 64;
                this.HorizontalAlignment = HorizontalAlignment.Left;
                this.VerticalAlignment = VerticalAlignment.Top;
                this.AllowDrop = false;
            }

            // SystemParameters reports device-independent units, so a 1024-wide primary screen
            // scales g1 to 92% and a 1280-wide one does not.
            if(SystemParameters.PrimaryScreenWidth <= 1100 ) g1.RenderTransform = new ScaleTransform(0.92, 0.92);
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            GroupClickEventArgs args = new GroupClickEventArgs(groupInfo);
            // Cleared before the callback so a plain click is never reported as a drop.
            _isDrop = false;
            if (Click != null) Click.Invoke(sender, args);
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// _isDrop is set before Click runs, so the handler reads isDrop as true for a drop and can
        /// tell it apart from a plain click through Border_MouseUp, which clears it.
        /// </summary>
        private void Grid_Drop(object sender, DragEventArgs e)
        {
            GroupClickEventArgs args = new GroupClickEventArgs(groupInfo);
            // Group "0" ignores drops: no callback is made and the flag is cleared.
            if (groupInfo.GroupID == "0")
                _isDrop = false;
            else
            {
                _isDrop = true;
                if (Click != null) Click.Invoke(sender, args);
            }
            // Puts back the same border colour that Grid_DragLeave uses, ending the highlight set
            // by Grid_DragEnter.
            bdrIes5Btn.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#3A3E47");
        }

        private void Icon_MouseEnter(object sender, MouseEventArgs e)
        {
           
        }

        private void Icon_MouseLeave(object sender, MouseEventArgs e)
        {
           
        }

        private void Grid_DragEnter(object sender, DragEventArgs e)
        {
            // Highlights the border while something is dragged over the tile.
            bdrIes5Btn.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#00AEFF");
        }

        private void Grid_DragLeave(object sender, DragEventArgs e)
        {
            bdrIes5Btn.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#3A3E47");
        }
    }
}
