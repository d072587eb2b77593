/*
 * Serves as a modal message box or as a non-modal download progress window. ShowMessage hides the
 * progress parts, shows the buttons matching a MessageBoxButton value and blocks in ShowDialog;
 * the result comes from the Tag of whichever button closed the window. ShowDownload shows the
 * window without blocking, and doDownload or UpdateProgress then scale the inner bar against the
 * outer one. The cancel handler calls the caller's userCancel delegate before closing.
 */
using ght_utils;
using HT_DBTools;
using HT_Remote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;

namespace HT_Mate
{
    public partial class WinIESDialog : Window
    {


        /// <summary>
        /// Called by the cancel handler when not null.
        /// </summary>
        public userCancel userCancelEvent;
        /// <summary>
        /// Stays None if the window closes any way other than a result button, e.g. cancel or
        /// download completion, so ShowMessage then returns None.
        /// </summary>
        MessageBoxResult result = MessageBoxResult.None;
        public WinIESDialog(userCancel userCancelEvent, string jobName)
        {
            InitializeComponent();
            this.userCancelEvent = userCancelEvent;
            txt_name.Text = jobName;


            txt_len.Visibility = Visibility.Hidden;
            // Each Tag holds the result the shared click handler returns, so the four buttons need
            // only one handler.
            this.btnOK.Tag = MessageBoxResult.OK;
            this.btnYes.Tag = MessageBoxResult.Yes;
            this.btnNO.Tag = MessageBoxResult.No;
            this.btnCancel.Tag = MessageBoxResult.Cancel;

            this.btnOK.Click += ResultButton_Click;
            this.btnYes.Click += new RoutedEventHandler(ResultButton_Click);
            this.btnNO.Click += new RoutedEventHandler(ResultButton_Click);
            this.btnCancel.Click += new RoutedEventHandler(ResultButton_Click);
        }
        private void ResultButton_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the sender is one of the four tagged Buttons; the cast fails otherwise.
            result = (MessageBoxResult)((Button)sender).Tag;
            this.Close();
        }
        public void ShowDownload(string title)
        {
            this.title1.Text = title;

            // Non-modal: returns at once, leaving progress updates to doDownload or
            // UpdateProgress.
            this.Show();
        }
        public MessageBoxResult ShowMessage(string title, string message, MessageBoxButton button, int styleCode = 0)
        {
            switch (styleCode)
            {
                case 1:
                    break;
                case 2:

                    break;
            }
            switch (button)
            {
                case MessageBoxButton.OK:
                    this.btnOK.Visibility = Visibility.Visible;
                    this.btnCancel.Visibility = Visibility.Collapsed;
                    this.btnYes.Visibility = Visibility.Collapsed;
                    this.btnNO.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.OKCancel:
                    this.btnOK.Visibility = Visibility.Visible;
                    this.btnCancel.Visibility = Visibility.Visible;
                    this.btnYes.Visibility = Visibility.Collapsed;
                    this.btnNO.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    this.btnOK.Visibility = Visibility.Collapsed;
                    this.btnCancel.Visibility = Visibility.Collapsed;
                    this.btnYes.Visibility = Visibility.Visible;
                    this.btnNO.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNoCancel:
                    this.btnOK.Visibility = Visibility.Collapsed;
                    this.btnCancel.Visibility = Visibility.Visible;
                    this.btnYes.Visibility = Visibility.Visible;
                    this.btnNO.Visibility = Visibility.Visible;
                    break;

            }
            // The message replaces the job name the constructor put in txt_name.
            this.txt_name.Text = message;
            this.title1.Text = title;
            this.txt_rate0.Visibility = Visibility.Collapsed;
            this.txt_rate1.Visibility = Visibility.Collapsed;
            this.progbar0.Visibility = Visibility.Collapsed;
            this.progbar1.Visibility = Visibility.Collapsed;
            // Blocks until a button or the cancel handler closes the window; result is read
            // afterwards.
            this.ShowDialog();
            return result;
        }


        private void btn_Cancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
        private void btn_Cancel_Cancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Closes even with no delegate set; result is not changed.
            if (userCancelEvent != null)
                userCancelEvent();
            Close();
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window from any area that raises this event.
            this.DragMove();
        }
        public void setBtnMode()
        {

        }
        /// <summary>
        /// Returns to the caller at the first await and closes the window itself once the download
        /// finishes.
        /// </summary>
        public async void doDownload(string blob_uri, string blob_sas, string blob, string localFolder)
        {


            // Create a progress handler.
            var progress = new Progress<int>(uploadProgress =>
             {
                 this.Dispatcher.Invoke(new Action(() =>
                 {
                     // Scales the inner bar to a percentage of the outer one, e.g. outer width 200
                     // and 45% give 90.
                     progbar1.Width = (uploadProgress * progbar0.Width) / 100;
                     txt_rate0.Text = uploadProgress.ToString() + "%";
                     txt_rate1.Text = uploadProgress.ToString() + "%";
                 }));
             });



            AzureClient azureClient = new AzureClient();
            await azureClient.DownloadBlbFdrSemAsync(
                blob_uri,
                blob_sas,
                blob,
                localFolder,
                progress);

            this.Close();
        }
        /// <summary>
        /// Dispatcher.Invoke is synchronous, so a worker thread calling this waits until the UI has
        /// updated.
        /// </summary>
        public void UpdateProgress(int uploadProgress)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                progbar1.Width = (uploadProgress * progbar0.Width) / 100;
                txt_rate0.Text = uploadProgress.ToString() + "%";
                txt_rate1.Text = uploadProgress.ToString() + "%";
            }));
        }
        public delegate void userCancel();
    }
}
