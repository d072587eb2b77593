/*
 * Builds a material browser: one side-menu Border and one gies_list per tab, all sharing a single
 * global_linkagent. Each Border is paired with its list by index in stack1 and lists. Clicking a
 * Border, or loading the control, calls show, which highlights that Border and relists its tab.
 * Double-clicked items go out through acting1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ght_utils
{
    /// <summary>
    /// Material browser of WinIES5Material: one side-menu entry and one list per tab (default: my
    /// and shared materials). A double-clicked item goes to acting1 as ("f", ies_download_data).
    /// </summary>
    public partial class iesviewer : UserControl
    {
        public enum whichone { flipped, outline, my_material, share_material, my_testpaper, share_testpaper, my_cms, share_cms, my_disk }

        SolidColorBrush color0 = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a3795a"));
        List<gies_list> lists = new List<gies_list>();

        public iesviewer(Action<string, object> acting1, whichone[] tabs, string[] supportFileExts, bool b1, bool b2)
        {
            InitializeComponent();
            global_linkagent agent = new global_linkagent();
            // A null or empty tabs array falls back to my_material, then share_material, so at
            // least one list always exists.
            foreach (whichone tab in tabs != null && tabs.Length > 0 ? tabs : new[] { whichone.my_material, whichone.share_material })
            {
                gies_list list = new gies_list(agent, tab, acting1, supportFileExts);
                Border bd = new Border { Height = 48, Background = Brushes.Transparent };
                bd.Child = new TextBlock { Text = tab.ToString().Replace('_', ' '), Margin = new Thickness(30, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Foreground = Brushes.White };
                bd.MouseLeftButtonDown += (s, e) => show(list);
                stack1.Children.Add(bd);
                stack_r1.Children.Add(list);
                lists.Add(list);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This is safe without a count check because the fallback above guarantees lists has
            // an entry; the first tab is highlighted and listed on load.
            show(lists[0]);
        }

        /// <summary>Shows and (re)lists one tab's list; the others are collapsed.</summary>
        void show(gies_list list)
        {
            // This relies on stack1.Children[i] being the Border added alongside lists[i]. Adding
            // other children to stack1 would break both the cast and the pairing.
            for (int i = 0; i < lists.Count; i++)
            {
                lists[i].Visibility = lists[i] == list ? Visibility.Visible : Visibility.Collapsed;
                ((Border)stack1.Children[i]).Background = lists[i] == list ? color0 : Brushes.Transparent;
            }
            // The list is fetched again on every selection, so going back to a tab reloads its
            // blobs from storage.
            list.init_show();
        }
    }
}
