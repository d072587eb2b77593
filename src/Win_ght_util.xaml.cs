/*
 * Drives a WPF window whose side menu of Border entries picks one of several resource categories.
 * g_whichone holds the selected category. SetBackgroundColor rebuilds the whole menu from it: it
 * hides every indicator, restores every resting background, then marks the selected entry with
 * color0 and shows its content panel. The hover handlers paint the entry under the mouse with
 * color1, track it in lastHovered, and then repaint the selected entry, so the selection mark
 * always wins over the hover mark. The two material panels report file clicks back through
 * callbacks that either show the item's fields or open its URL in a browser process.
 */
using ght_utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Diagnostics;

namespace HT_Mate
{
    public partial class Win_ght_util : Window
    {
        /// <summary>
        /// Menu categories. Only nine of these values have a case in the switches below;
        /// ies_dashboard and taiwanclasses have none, so neither gets a highlight in this window.
        /// </summary>
        enum whichone
        {
            flipped,
            outline,
            my_material,
            share_material,
            my_testpaper,
            share_testpaper,
            my_cms,
            share_cms,
            my_disk,
            ies_dashboard,
            taiwanclasses,
        };
        /// <summary>
        /// One link agent instance, passed to both material panels in the constructor.
        /// </summary>
        global_linkagent linkAgent;
        /// <summary>
        /// Starts at outline, so the SetBackgroundColor call at the end of the constructor
        /// highlights the outline entry first.
        /// </summary>
        private whichone g_whichone = whichone.outline;

        gies_my_material g_ies_my_material;
        gies_share_material g_ies_share_material;

        /// <summary>
        /// color0 marks the selected entry, and color1 marks the hovered entry.
        /// </summary>
        SolidColorBrush color0 = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a3795a"));
        SolidColorBrush color1 = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0a7"));
        public bool ies_needfressh = true;

        /// <summary>
        /// Each category has a pair of flags, needfresh_* starting true and result_* starting
        /// false.
        /// </summary>
        bool needfresh_flipped = true;
        bool result_flipped = false;
        bool needfresh_outline = true;
        bool result_outline = false;

        bool needfresh_my_material = true;
        bool result_my_material = false;

        bool needfresh_share_material = true;
        bool result_share_material = false;

        bool needfresh_my_testpaper = true;
        bool result_my_testpaper = false;

        bool needfresh_share_testpaper = true;
        bool result_share_testpaper = false;

        bool needfresh_my_cms = true;
        bool result_my_cms = false;

        bool needfresh_share_cms = true;
        bool result_share_cms = false;

        bool needfresh_my_disk = true;
        bool result_my_disk = false;

        public Win_ght_util()
        {
            InitializeComponent();
            linkAgent = new global_linkagent();

            // The panel gets the shared link agent and its own callback. The other arguments are
            // passed as null and false.
            g_ies_share_material = new gies_share_material(
                linkAgent,
                share_material_file_link_acting1,
                null,
                false,
                null);
            g_ies_my_material = new gies_my_material(
                linkAgent,
                my_material_file_link_acting1,
                null,
                false,
                null);
           
            // Both panels sit in stack_r1 at once. SetBackgroundColor collapses whichever is not
            // selected, so at most one is visible.
            stack_r1.Children.Add(g_ies_share_material);
            stack_r1.Children.Add(g_ies_my_material);

            // Seeds the last-hovered entry with a real Border, because the hover handlers read
            // lastHovered.Name before any hover has happened and a null here would throw.
            lastHovered = this.res_flipped_bd;
 
            oc_res_outline = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#7000"));

            // The resting backgrounds are read from the XAML before SetBackgroundColor runs,
            // because that method writes these fields back onto the Borders. Reading them after
            // any color0 painting would store the selection color as a resting color. The outline
            // entry is the exception: its resting brush comes from the literal set just above, not
            // from XAML.
            oc_res_flipped = this.res_flipped_bd.Background;
            oc_res_share_material = this.res_share_material_bd.Background;
            oc_res_my_material = this.res_my_material_bd.Background;
            oc_res_my_testpaper = this.res_my_testpaper_bd.Background;
            oc_res_share_testpaper = this.res_share_testpaper_bd.Background;
            oc_res_my_cms = this.res_my_cms_bd.Background;
            oc_res_share_cms = this.res_share_cms_bd.Background;
            oc_res_my_disk = this.res_my_disk_bd.Background;

            // These must be the last steps, after both panels exist and every oc_res_* field is
            // set, because SetBackgroundColor touches all of them. With g_whichone at outline,
            // this leaves only outline's bars and point visible and collapses both panels.
            SetBackgroundColor();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Callback the share-material panel invokes for an item. When type is "f", a message box
        /// shows the item's name, extension, URL, length and file type. Any other type tries to
        /// open item.url in a browser.
        /// </summary>
        void share_material_file_link_acting1(string type,ies_download_data item)
        {
            if (type == "f")
            {
                MessageBox.Show(
                    "name: \"" + item.name + "\"\n" +
                    "file_ext: \"" + item.file_ext + "\"\n" +
                    "url: \"" + item.url + "\"\n" +
                    "filelen: " + item.filelen.ToString() + "\n" +
                    "filetype: " + item.filetype.ToString() + "\n");
            }
            else
            {
                try
                {
                    // The Uri constructor rejects a relative or malformed string. For example, a
                    // url of "docs/a.pdf" throws UriFormatException, and the catch below shows the
                    // exception message followed by the quoted url.
                    Uri myUri = new Uri(item.url);
                    // Launches iexplore.exe with the absolute URI as its argument. A failure to
                    // start the process is also caught below and reported in the same message box.
                    Process.Start("iexplore.exe", myUri.AbsoluteUri);

                }
                catch(Exception e)
                {
                    MessageBox.Show(e.Message + "\n\"" + item.url + "\"");
                }
            }
        }

        /// <summary>
        /// Callback for the my-material panel. It behaves exactly like
        /// share_material_file_link_acting1: type "f" shows the item's fields, and any other type
        /// opens item.url, reporting exceptions in a message box.
        /// </summary>
        void my_material_file_link_acting1(string type, ies_download_data item)
        {
            if (type == "f")
            {
                MessageBox.Show(
                    "name: \"" + item.name + "\"\n" +
                    "file_ext: \"" + item.file_ext + "\"\n" +
                    "url: \"" + item.url + "\"\n" +
                    "filelen: " + item.filelen.ToString() + "\n" +
                    "filetype: " + item.filetype.ToString() + "\n");
            }
            else
            {
                try
                {
                    Uri myUri = new Uri(item.url);
                    Process.Start("iexplore.exe", myUri.AbsoluteUri);

                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message + "\n\"" + item.url + "\"");
                }
            }
        }

        /// <summary>
        /// lastHovered is the entry most recently entered or left by the mouse. The oc_res_* fields
        /// hold each entry's resting background.
        /// </summary>
        Border lastHovered = null;
        /// <summary>
        /// The outline entry's resting brush is created in the constructor; every other one is
        /// copied from its Border's XAML background.
        /// </summary>
        System.Windows.Media.Brush oc_res_flipped;
        System.Windows.Media.Brush oc_res_outline;
        System.Windows.Media.Brush oc_res_my_material;
        System.Windows.Media.Brush oc_res_share_material;
        System.Windows.Media.Brush oc_res_my_testpaper;
        System.Windows.Media.Brush oc_res_share_testpaper;
        System.Windows.Media.Brush oc_res_my_cms;
        System.Windows.Media.Brush oc_res_share_cms;
        System.Windows.Media.Brush oc_res_my_disk;

        /// <summary>
        /// Hover-in handler for the menu entries. It first returns the previously hovered entry to
        /// its resting color, then paints the new entry with color1, and finally repaints the
        /// selected entry with color0. For example, with share_material selected, moving from
        /// res_my_cms_bd onto res_share_material_bd restores my_cms and paints share_material
        /// color1. The last switch then turns share_material back to color0, so the selected entry
        /// never shows the hover color.
        /// </summary>
        private void Entry_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Border entry = sender as Border;

            // The match is on the Border's XAML Name. A Border whose name is not listed here keeps
            // whatever background it has.
            switch(lastHovered.Name)
            {
                case "res_flipped_bd":
                    lastHovered.Background = oc_res_flipped;
                    break;
                case "res_outline_bd":
                    lastHovered.Background = oc_res_outline;
                    break;
                case "res_my_material_bd":
                    lastHovered.Background = oc_res_my_material;
                    break;
                case "res_share_material_bd":
                    lastHovered.Background = oc_res_share_material;
                    break;
                case "res_my_testpaper_bd":
                    lastHovered.Background = oc_res_my_testpaper;
                    break;
                case "res_share_testpaper_bd":
                    lastHovered.Background = oc_res_share_testpaper;
                    break;
                case "res_my_cms_bd":
                    lastHovered.Background = oc_res_my_cms;
                    break;
                case "res_share_cms_bd":
                    lastHovered.Background = oc_res_share_cms;
                    break;
                case "res_my_disk_bd":
                    lastHovered.Background = oc_res_my_disk;
                    break;
            }

            // entry comes from an "as" cast. These handlers are wired only to the side-menu Borders
            // in XAML, so it is a Border there.
            entry.Background = color1;
            // Recorded so the next enter or leave knows which entry to restore.
            lastHovered = entry;

            // Runs after the hover paint on purpose. If the hovered entry is the selected one,
            // this overwrites color1 with color0.
            switch (g_whichone)
            {
                case whichone.flipped:
                    res_flipped_bd.Background = color0;
                    break;
                case whichone.outline:
                    res_outline_bd.Background = color0;
                    break;
                case whichone.my_material:
                    res_my_material_bd.Background = color0;
                    break;
                case whichone.share_material:
                    res_share_material_bd.Background = color0;
                    break;
                case whichone.my_testpaper:
                    res_my_testpaper_bd.Background = color0;
                    break;
                case whichone.share_testpaper:
                    res_share_testpaper_bd.Background = color0;
                    break;
                case whichone.my_cms:
                    res_my_cms_bd.Background = color0;
                    break;
                case whichone.share_cms:
                    res_share_cms_bd.Background = color0;
                    break;
                case whichone.my_disk:
                    res_my_disk_bd.Background = color0;
                    break;
            }

        }

        /// <summary>
        /// On leave, lastHovered is normally the entry being left, so the first switch returns it to
        /// its resting color. The selected entry is then repainted with color0 again.
        /// </summary>
        private void Entry_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // After a leave, lastHovered already holds the restored entry. A following enter
            // restores it a second time with the same brush, which changes nothing.
            Border entry = sender as Border;

            switch (lastHovered.Name)
            {
                case "res_flipped_bd":
                    lastHovered.Background = oc_res_flipped;
                    break;
                case "res_outline_bd":
                    lastHovered.Background = oc_res_outline;
                    break;
                case "res_my_material_bd":
                    lastHovered.Background = oc_res_my_material;
                    break;
                case "res_share_material_bd":
                    lastHovered.Background = oc_res_share_material;
                    break;
                case "res_my_testpaper_bd":
                    lastHovered.Background = oc_res_my_testpaper;
                    break;
                case "res_share_testpaper_bd":
                    lastHovered.Background = oc_res_share_testpaper;
                    break;
                case "res_my_cms_bd":
                    lastHovered.Background = oc_res_my_cms;
                    break;
                case "res_share_cms_bd":
                    lastHovered.Background = oc_res_share_cms;
                    break;
                case "res_my_disk_bd":
                    lastHovered.Background = oc_res_my_disk;
                    break;
            }

            // Keeps lastHovered non-null and pointing at the entry just left, so the next enter
            // restores the right entry.
            lastHovered = entry;

            // Needed because the first switch may have just restored the selected entry to its
            // resting color when the mouse left it.
            switch (g_whichone)
            {
                case whichone.flipped:
                    res_flipped_bd.Background = color0;
                    break;
                case whichone.outline:
                    res_outline_bd.Background = color0;
                    break;
                case whichone.my_material:
                    res_my_material_bd.Background = color0;
                    break;
                case whichone.share_material:
                    res_share_material_bd.Background = color0;
                    break;
                case whichone.my_testpaper:
                    res_my_testpaper_bd.Background = color0;
                    break;
                case whichone.share_testpaper:
                    res_share_testpaper_bd.Background = color0;
                    break;
                case whichone.my_cms:
                    res_my_cms_bd.Background = color0;
                    break;
                case whichone.share_cms:
                    res_share_cms_bd.Background = color0;
                    break;
                case whichone.my_disk:
                    res_my_disk_bd.Background = color0;
                    break;
            }
        }

        /// <summary>
        /// Click handler for the share-material entry. g_whichone must be set before
        /// SetBackgroundColor, which reads it to decide what to show. init_show runs after the
        /// panel has been made visible.
        /// </summary>
        void show_share_material(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            g_whichone = whichone.share_material;
            SetBackgroundColor();

            g_ies_share_material.init_show();
        }

        /// <summary>
        /// Click handler for the my-material entry. It follows the same order as
        /// show_share_material: select, rebuild the menu, then initialise the now-visible panel.
        /// </summary>
        void show_my_material(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            g_whichone = whichone.my_material;
            SetBackgroundColor();

            g_ies_my_material.init_show();
	    }

        /// <summary>
        /// Rebuilds the menu from g_whichone in two phases. The first phase resets every entry: it
        /// hides the bars and points, restores the resting backgrounds, and collapses text_nologin
        /// and both panels. The second phase applies only the selected entry's marks. Because
        /// everything is reset first, the previous selection needs no separate clearing.
        /// </summary>
        void SetBackgroundColor()
        {
            // Hidden, not Collapsed, so the bars and points keep their layout space and the menu
            // does not shift when the selection changes.
            bar_flipped_a.Visibility = Visibility.Hidden;
            bar_flipped_b.Visibility = Visibility.Hidden;
            point_flipped.Visibility = Visibility.Hidden;

            bar_outline_a.Visibility = Visibility.Hidden;
            bar_outline_b.Visibility = Visibility.Hidden;
            point_outline.Visibility = Visibility.Hidden;

            bar_my_material_a.Visibility = Visibility.Hidden;
            bar_my_material_b.Visibility = Visibility.Hidden;
            point_my_material.Visibility = Visibility.Hidden;

            bar_share_material_a.Visibility = Visibility.Hidden;
            bar_share_material_b.Visibility = Visibility.Hidden;
            point_share_material.Visibility = Visibility.Hidden;

            bar_my_testpaper_a.Visibility = Visibility.Hidden;
            bar_my_testpaper_b.Visibility = Visibility.Hidden;
            point_my_testpaper.Visibility = Visibility.Hidden;

            bar_share_testpaper_a.Visibility = Visibility.Hidden;
            bar_share_testpaper_b.Visibility = Visibility.Hidden;
            point_share_testpaper.Visibility = Visibility.Hidden;

            bar_my_cms_a.Visibility = Visibility.Hidden;
            bar_my_cms_b.Visibility = Visibility.Hidden;
            point_my_cms.Visibility = Visibility.Hidden;

            bar_share_cms_a.Visibility = Visibility.Hidden;
            bar_share_cms_b.Visibility = Visibility.Hidden;
            point_share_cms.Visibility = Visibility.Hidden;

            bar_my_disk_a.Visibility = Visibility.Hidden;
            bar_my_disk_b.Visibility = Visibility.Hidden;
            point_my_disk.Visibility = Visibility.Hidden;

            // This wipes out any hover color1 too. Until the next enter event, no entry shows the
            // hover mark.
            res_flipped_bd.Background = oc_res_flipped;
            res_outline_bd.Background = oc_res_outline;
            res_my_material_bd.Background = oc_res_my_material;
            res_share_material_bd.Background = oc_res_share_material;
            res_my_testpaper_bd.Background = oc_res_my_testpaper;
            res_share_testpaper_bd.Background = oc_res_share_testpaper;
            res_my_cms_bd.Background = oc_res_my_cms;
            res_share_cms_bd.Background = oc_res_share_cms;
            res_my_disk_bd.Background = oc_res_my_disk;

            // Collapsed on every call. No case below makes it visible again.
            text_nologin.Visibility = Visibility.Collapsed;

            // Only the two material cases make a panel visible again. Every other category leaves
            // both panels collapsed.
            g_ies_share_material.Visibility = Visibility.Collapsed;
            g_ies_my_material.Visibility = Visibility.Collapsed;

            // Each case shows the selected entry's two bars and point and paints it color0. The
            // material cases also reveal their panel. A value with no case, such as ies_dashboard,
            // leaves the whole menu in its reset state.
            switch (g_whichone)
            {
                case whichone.flipped:
                    bar_flipped_a.Visibility =
                        Visibility.Visible;
                    point_flipped.Visibility =
                        Visibility.Visible;
                    bar_flipped_b.Visibility =
                        Visibility.Visible;
                    res_flipped_bd.Background = color0;
                    break;
                case whichone.outline:
                    bar_outline_a.Visibility =
                        Visibility.Visible;
                    point_outline.Visibility =
                        Visibility.Visible;
                    bar_outline_b.Visibility =
                        Visibility.Visible;
                    res_outline_bd.Background = color0;
                    break;
                case whichone.share_material:
                    bar_share_material_a.Visibility =
                        Visibility.Visible;
                    point_share_material.Visibility =
                        Visibility.Visible;
                    bar_share_material_b.Visibility =
                        Visibility.Visible;
                    res_share_material_bd.Background = color0;
 
                    g_ies_share_material.Visibility = Visibility.Visible;
                    break;
                case whichone.my_material:
                    bar_my_material_a.Visibility =
                        Visibility.Visible;
                    point_my_material.Visibility =
                        Visibility.Visible;
                    bar_my_material_b.Visibility =
                        Visibility.Visible;
                    res_my_material_bd.Background = color0;

                    g_ies_my_material.Visibility = Visibility.Visible;
                    break;
                case whichone.my_testpaper:
                    bar_my_testpaper_a.Visibility =
                        Visibility.Visible;
                    point_my_testpaper.Visibility =
                        Visibility.Visible;
                    bar_my_testpaper_b.Visibility =
                        Visibility.Visible;
                    res_my_testpaper_bd.Background = color0;
                    break;
                case whichone.share_testpaper:
                    bar_share_testpaper_a.Visibility =
                        Visibility.Visible;
                    point_share_testpaper.Visibility =
                        Visibility.Visible;
                    bar_share_testpaper_b.Visibility =
                        Visibility.Visible;
                    res_share_testpaper_bd.Background = color0;
                    break;
                case whichone.my_cms:
                    bar_my_cms_a.Visibility =
                        Visibility.Visible;
                    point_my_cms.Visibility =
                        Visibility.Visible;
                    bar_my_cms_b.Visibility =
                        Visibility.Visible;
                    res_my_cms_bd.Background = color0;
                    break;
                case whichone.share_cms:
                    bar_share_cms_a.Visibility =
                        Visibility.Visible;
                    point_share_cms.Visibility =
                        Visibility.Visible;
                    bar_share_cms_b.Visibility =
                        Visibility.Visible;
                    res_share_cms_bd.Background = color0;
                    break;
                case whichone.my_disk:
                    bar_my_disk_a.Visibility =
                        Visibility.Visible;
                    point_my_disk.Visibility =
                        Visibility.Visible;
                    bar_my_disk_b.Visibility =
                        Visibility.Visible;
                    res_my_disk_bd.Background = color0;
                    break;
            }
        }
    }
}
