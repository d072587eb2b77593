/*
 * A WPF user control that shows one group's name, ID, score and optional member count, and passes
 * clicks and drops to a handler given in its constructor. The constructor stores the GroupInfo and
 * the handler, and the Loaded handler then fills in the name and score, so every display method
 * needs groupInfo set first. Public methods switch the selection colours, the binding image and
 * whether the ID, score and member count are visible, all reading the same GroupInfo. Group ID "0"
 * is handled separately throughout: its ID and score text are never set here, and its member count
 * comes from MemberCount rather than MemberList.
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
    /// 按钮，显示小组信息，点击后显示小组成员信息 C1
    /// </summary>
    public partial class ucCAGrpInfoButton : UserControl
    {
        /// <summary>
        /// Handler from the owner, called on mouse-up and on drops with args carrying this
        /// control's group; it may be null, so calls use the null-conditional operator.
        /// </summary>
        RoutedEventHandler Click;
        /// <summary>
        /// The caller's object is kept, not copied, so resetGroupName writes the new name back into
        /// it.
        /// </summary>
        private GroupInfo groupInfo;      

        private bool _isSelect = false;   
        /// <summary>
        /// Setting the property stores the flag and restyles at once through setSelect; writing
        /// _isSelect directly would skip the restyle.
        /// </summary>
        public bool isSelect
        {
            get { return _isSelect; }
            set
            {
                _isSelect = value;
                setSelect(value);
            }
        }

        private bool _isDrop = false;
        /// <summary>
        /// Read-only outside; a drop on a non-"0" group sets it true, and a mouse-up or a drop on
        /// group "0" sets it false.
        /// </summary>
        public bool isDrop
        {
            get { return _isDrop; }
        }

        /// <summary>
        /// Selected gives a blue background and black name, with the ID turned black only for
        /// non-"0" groups; unselected takes the background and name colours from resources and
        /// turns the ID blue for every group.
        /// </summary>
        private void setSelect(bool b)
        {
            if (b)
            {
                tbGroupName.Foreground = Brushes.Black;

                SolidColorBrush selectedBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#00AEFF");
                bdrIes5Btn.Background = selectedBrush;

                if (groupInfo.GroupID != "0")
                {
                    tbGroupID.Foreground = Brushes.Black;
                }
            }
            else
            {

                bdrIes5Btn.Background = (Brush)Resources["BackGroundMain"];
                tbGroupName.Foreground = (Brush)Resources["ForeGroundMain"];

                SolidColorBrush groupIdBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#21ACFC");
                tbGroupID.Foreground = groupIdBrush;
            }
        }

        public void setIsBinded(bool b)
        {
            // Queued at ApplicationIdle priority, so the image changes after pending work, not
            // when this returns.
            this.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                if (b)
                {
                    //小组绑定皮卡图片添加                   
                    ImageBrush imgBrush = new ImageBrush();
                    // The "as" cast gives a null source rather than throwing if the resource is
                    // not an ImageSource.
                    imgBrush.ImageSource = Resources["MbrDefaultDrawingImage"] as ImageSource;
                    gBindingImg.Background = imgBrush;

                }
                else
                {
                    gBindingImg.Background = null;
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

        }


        /// <summary>
        /// 设置自由竞猜中小组成员数的显示
        /// </summary>
        /// <param name="b"></param>
        public void showMbrs(bool b)
        {

            // Both branches set the name width to 122, so only the count's visibility changes; a
            // group with four entries in MemberList shows "4".
            if (b)
            {
                tbGroupName.Width = 122;
                bdrMbrs.Visibility = Visibility.Visible;
                if (groupInfo.GroupID == "0")
                    tbMbrCount.Text = groupInfo.MemberCount.ToString();
                else
                    tbMbrCount.Text = groupInfo.MemberList.Count.ToString();
            }
            else
            {
                tbGroupName.Width = 122;
                bdrMbrs.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// 设置是否在竞猜中中显示小组ID和分数
        /// </summary>
        /// <param name="bGrpID"></param>
        /// <param name="bGrpScore"></param>
        public void showGrpInfo(bool bGrpID, bool bGrpScore = false)
        {
            // A true bGrpID does nothing for group "0", which keeps the ID, score and separator
            // visibility it already had.
            if (bGrpID)
            {
                tbGroupName.Width = 122;
                if (groupInfo.GroupID != "0")
                {
                    // The score text and ID are shown again after an earlier call collapsed them.
                    if (bGrpScore)
                    {
                        tbScore.Text = groupInfo.Score.ToString();
                        tbScore.Visibility = Visibility.Visible;
                    }
                    else
                        tbScore.Visibility = Visibility.Collapsed;
                    // Trimmed so spaces stored around the ID are not shown.
                    tbGroupID.Text = groupInfo.GroupID.Trim();
                    tbGroupID.Visibility = Visibility.Visible;
                    SeparatorGroupID.Visibility = Visibility.Visible;
                }
            }
            else
            {
                tbGroupName.Width = 122;
                tbScore.Visibility = Visibility.Collapsed;
                tbGroupID.Visibility = Visibility.Collapsed;
                SeparatorGroupID.Visibility = Visibility.Collapsed;
            }
        }
        bool isAddDel = false;
        /// <summary>
        /// When isAddDel is true, Loaded narrows the control to 64 wide, pins it top-left and turns
        /// off dropping.
        /// </summary>
        public ucCAGrpInfoButton(GroupInfo groupInfo, RoutedEventHandler Click, bool isAddDel = false)
        {
            InitializeComponent();
            this.groupInfo = groupInfo;
            this.Click = Click;
            this.isAddDel = isAddDel;
        }
        /// <summary>
        /// Stays -9999 until showDynamicScore runs with ucCAIntegral.isAddGroupScore set.
        /// </summary>
        double avgScore = -9999;
        public GroupInfo getGroupInfo()
        {
            return groupInfo;
        }
        public void resetGroupName(string newName)
        {
            groupInfo.GroupName = newName;
            tbGroupName.Text = groupInfo.GroupName;
        }

        /// <summary>
        /// Does nothing for group "0"; for other groups the static flag picks the member average
        /// with group score added, or the raw group score.
        /// </summary>
        public void showDynamicScore()
        {
            if (groupInfo.GroupID != "0")
            {
                if (ucCAIntegral.isAddGroupScore)
                {
                    double total = 0;

                    foreach (var v in groupInfo.MemberList)
                    {
                        // Each member's entry adds the group score too, so the result is member
                        // average plus group score: members scoring 3 and 5 with group score 2
                        // give (5+7)/2 = 6. A group with no members shows its group score.
                        total = total + v.Score + groupInfo.Score;
                    }

                    avgScore = groupInfo.MemberList.Count > 0 ? total / groupInfo.MemberList.Count : groupInfo.Score;
                    // Rounded to one decimal with halves away from zero, so 6.25 shows as 6.3.
                    tbScore.Text = Math.Round(avgScore, 1, MidpointRounding.AwayFromZero).ToString();
                }
                else
                    tbScore.Text = groupInfo.Score.ToString();
            }
        }



        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Name and score are filled here rather than in the constructor, so they appear only
            // once the control loads.
            tbGroupName.Text = groupInfo.GroupName;
            showDynamicScore();
        

            if (isAddDel)
            {
                this.Width = 64;
                this.HorizontalAlignment = HorizontalAlignment.Left;
                this.VerticalAlignment = VerticalAlignment.Top;
                this.AllowDrop = false;
            }

            // On a primary screen 1100 pixels wide or less, g1 is scaled to 92% both ways.
            if (SystemParameters.PrimaryScreenWidth <= 1100) g1.RenderTransform = new ScaleTransform(0.92, 0.92);
        }

        //这个类是自定义类; not raised: clicks raise HT_Mate.GroupClickEventArgs, which the panels cast to
        public class GroupClickEventArgs : RoutedEventArgs
        {
            public GroupInfo groupInfo { get; }
            public GroupClickEventArgs(GroupInfo groupInfo)
            {
                this.groupInfo = groupInfo;
            }
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Uses the namespace-level args type, and clears isDrop before the handler runs so the
            // handler sees false for a plain click.
            HT_Mate.GroupClickEventArgs r = new HT_Mate.GroupClickEventArgs(this.groupInfo);
            _isDrop = false;
            Click?.Invoke(sender, r);
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hand cursor while the pointer is over the grid; leaving restores the arrow.
            this.Cursor = Cursors.Hand;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }


        private void Grid_Drop(object sender, DragEventArgs e)
        {
            // The args are built before the check but passed on only for non-"0" groups, so a drop
            // on group "0" calls no handler.
            HT_Mate.GroupClickEventArgs r = new HT_Mate.GroupClickEventArgs(this.groupInfo);
            if (groupInfo.GroupID != "0")
            {
                // isDrop stays true after a drop until a plain click or a drop onto GroupID "0"
                // resets it.
                _isDrop = true;
                Click?.Invoke(sender, r);
            }
            else
                _isDrop = false;

            // Sets the same colour DragLeave uses, undoing the DragEnter highlight once the drop
            // is handled.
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
            // Highlights the border in the selection blue while something is dragged over the
            // control.
            bdrIes5Btn.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#00AEFF");

        }

        private void Grid_DragLeave(object sender, DragEventArgs e)
        {
            bdrIes5Btn.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#3A3E47");
        }
    }
}
