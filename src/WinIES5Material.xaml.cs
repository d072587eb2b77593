/*
 * Lets the user pick one material item, either from an embedded iesviewer or from a local file
 * chosen in an open-file dialog, and leaves the choice in the public seletedMaterail field when
 * the window closes. On load the window adds the viewer and a login button, then queues
 * ConnectHiTeach5 at application-idle priority under a wait cursor. That method reads login data
 * from HiTeachLink, then queues a second idle pass that fills the login button and adds the
 * local-file button. The exit, confirm and close handlers dispose i5 before closing, while the two
 * selection paths close without disposing it.
 */
using ght_utils;
using HT_ARM;
using static HT_ARM.HiTeachMultiLang;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using static HT_Mate.ucIES5ClassButton;
using System.Diagnostics;
using System.Windows.Controls;
using HiTeach5_Activity;
using System.Xaml;
using Activityini_Panel;

namespace HT_Mate
{
    public partial class WinIES5Material : Window, SystemLink
    {
        private string id_token;
        private string access_token;
        private string school_code;
        private string periodCurr;
        private string login_name;
        private string login_picture;

        ucIES5ClassButton iesBtnLocalMaterial = null;

        iesviewer materialViewer;
        /// <summary>
        /// Starts as a fresh object and is replaced by each selection path.
        /// </summary>
        public ies_download_data seletedMaterail = new ies_download_data();

        private IES5 i5;

        string[] supportFileExtArray = null;
        /// <summary>
        /// Only used in Window_Loaded to pick the title string: selfpaced gets its own string ID
        /// and every other mode shares one.
        /// </summary>
        MaterialShowMode materialMode = MaterialShowMode.normal;

        public WinIES5Material(IES5 i5, string[] supportFileExtArray = null, iesviewer.whichone[] tablst0 = null, MaterialShowMode materialMode = MaterialShowMode.normal)
        {

            this.InitializeComponent(); this.i5 = i5;
            // The viewer reports picks through share_material_file_link_acting1; it is built from
            // the constructor parameters, not from the fields assigned below.
            materialViewer = new iesviewer(this.share_material_file_link_acting1, tablst0, supportFileExtArray, false, false);

            this.supportFileExtArray = supportFileExtArray;
            this.materialMode = materialMode;

        }


        /// <summary>
        /// The type argument is ignored. The item is stored even when its url is empty, but the
        /// window only closes for a non-empty url, so the user can keep choosing.
        /// </summary>
        private void share_material_file_link_acting1(string type, object item)
        {
            this.seletedMaterail = item as ies_download_data;
            if (!string.IsNullOrEmpty(this.seletedMaterail.url))
            {
                this.Close();
            }
        }
        /// <summary>
        /// Created in Window_Loaded; ConnectHiTeach5's queued work and IES5LoginInfoChanged
        /// dereference it, so both rely on Loaded having run first.
        /// </summary>
        ucIES5LoginBtn loginBtn = null;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            //set Lang
            if (materialMode == MaterialShowMode.selfpaced)
                mlARM.setQueryableMLString<TextBlock>(this.tbMain, "UISTRINGITEM005020");
            else
                mlARM.setQueryableMLString<TextBlock>(this.tbMain, "UISTRINGITEM005006");

            gridViewer.Children.Add(materialViewer);

            loginBtn = new ucIES5LoginBtn();
            loginBtn.Margin = new Thickness(20, 00, 0, 0);
            gridTitle.Children.Add(loginBtn);

            // Shows an empty name until the deferred connect pass supplies real login info.
            loginBtn.setIES5LoginName("");

            this.Cursor = Cursors.Wait;
            // ApplicationIdle lets the window render before the blocking connect work runs; the
            // wait cursor is restored in the second queued pass.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ConnectHiTeach5();
            }), DispatcherPriority.ApplicationIdle, null);
        }
        /// <summary>
        /// Runs on the UI thread, so its sleeps freeze the window: 100 ms if not connected, plus
        /// 300 ms if the status code is below 15, e.g. disconnected with status 10 waits 400 ms. It
        /// waits once and never retries.
        /// </summary>
        private void ConnectHiTeach5()
        {
            if (!HiTeachLink.ConnectStatus.isConnect())
                System.Threading.Thread.Sleep(100);

            if (HiTeachLink.ConnectStatus.getCurrConnectSts() < 15)
                System.Threading.Thread.Sleep(300);

            // On failure only name and picture are cleared; the token, school and period fields
            // keep earlier values, which are null on a first failed call.
            if (HiTeachLink.ConnectStatus.isIes5LoginSuccess())
            {
                this.id_token = HiTeachLink.ies5Infos.id_token;
                this.access_token = HiTeachLink.ies5Infos.access_token;
                this.school_code = HiTeachLink.ies5Infos.school_now;
                this.periodCurr = HiTeachLink.ies5Infos.school_period_now;
                this.login_name = HiTeachLink.ies5Infos.login_name;
                this.login_picture = HiTeachLink.ies5Infos.login_picture;
            }
            else
            {
                this.login_name = "";
                this.login_picture = "";
            }
            // Queued again at idle priority so the login button update and the local-file button
            // come after the connect work.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                this.loginBtn.setIES5LoginInfo(this.login_name, this.login_picture);
                // The local-file button sits in the title bar, left of the exit icon.
                iesBtnLocalMaterial = new ucIES5ClassButton("b4", "UISTRINGITEM001315", BtnLocalMaterial_Click, Ies5ButonType.Confirm, true);
                iesBtnLocalMaterial.Margin = new Thickness(00, 0, 76, 0);
                iesBtnLocalMaterial.HorizontalAlignment = HorizontalAlignment.Right;
                gridTitle.Children.Add(iesBtnLocalMaterial);
                this.Cursor = Cursors.Arrow;


            }), DispatcherPriority.ApplicationIdle, null);

        }
        /// <summary>
        /// Returns without setting e.Cancel, so closing always proceeds.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            return;


        }

        private void BtnLocalMaterial_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            OpenFileDialog dlg = new OpenFileDialog();
            // The trailing * in each pattern also admits the longer extensions .hte, .pptx and
            // .xlsx handled below.
            dlg.Filter = "HiTeach Support Files (*.hte,*.ppt,*.xls)|*.hte*;*.ppt*;*.xls*|All files (*.*)|*.*"; // Filter files by extension


            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();



            // Process open file dialog box results
            if (result == true)
            {
                FileInfo fileInfo = new FileInfo(dlg.FileName);
                seletedMaterail = new ies_download_data();
                seletedMaterail.filelen = fileInfo.Length;
                seletedMaterail.name = fileInfo.Name;
                // Lowercased with the dot removed, e.g. "Deck.PPTX" gives "pptx".
                seletedMaterail.file_ext = System.IO.Path.GetExtension(dlg.FileName).ToLower().Replace(".", "");
                // Comparisons are case-insensitive through ToLower; .xlsx maps to the same xls
                // type as .xls, and any other extension leaves filetype at the new object's
                // default.
                if (fileInfo.Extension.ToLower() == ".ppt") seletedMaterail.filetype = gfiletype.ppt;
                if (fileInfo.Extension.ToLower() == ".pptx") seletedMaterail.filetype = gfiletype.pptx;
                if (fileInfo.Extension.ToLower() == ".hte") seletedMaterail.filetype = gfiletype.hte;
                if (fileInfo.Extension.ToLower() == ".htex") seletedMaterail.filetype = gfiletype.htex;
                if (fileInfo.Extension.ToLower() == ".xls") seletedMaterail.filetype = gfiletype.xls;
                if (fileInfo.Extension.ToLower() == ".xlsx") seletedMaterail.filetype = gfiletype.xls;
                // The full local path becomes the url, which marks the selection as made before
                // closing.
                seletedMaterail.url = dlg.FileName;

                this.Close();


            }
        }




        private void TextBlockExit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.i5.Dispose();
            this.Close();
        }





        /// <summary>
        /// Marked async but awaits nothing, so it runs synchronously like the other close handlers.
        /// </summary>
        private async void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            this.i5.Dispose();
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {

            this.i5.Dispose();
            this.Close();

        }
        private void Icon_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void Icon_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        public void IES5LoginInfoChanged()
        {
            // Queues the UI update at idle priority, so the login fields and button change after
            // this method returns.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
            {

                if (HiTeachLink.ConnectStatus.isIes5LoginSuccess())
                {
                    this.login_name = HiTeachLink.ies5Infos.login_name;
                    this.login_picture = HiTeachLink.ies5Infos.login_picture;
                }
                else
                {
                    this.login_name = "";
                    this.login_picture = "";
                }

                this.loginBtn.setIES5LoginInfo(this.login_name, this.login_picture);
            }
            ));
            // Incremented at once on the calling thread, before the queued update runs.
            receiveCnt++;
        }
        int receiveCnt = 0;
    }
}
