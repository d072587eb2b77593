/*
 * Runs a small dialog window in one of three modes: alarm (message only), input (text box with a
 * cancel button) or select. The caller builds it with a mode, fills the text through
 * setAlarmString and setInputString, and can set InputCallback to check the entry. Clicking
 * confirm and pressing Enter in the text box both go through okClick. okClick closes the window
 * only when no callback is set or the callback returns true. After the window closes, the caller
 * reads isConfirm to learn whether confirm was accepted.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;

namespace HT_Mate {
    /// <summary>
    /// WinGroupDialog.xaml 的互動邏輯
    /// </summary>
    public partial class WinGroupDialog : Window {
        public enum WinGrpDlgType { alarm, input, select }

        private WinGrpDlgType wgdType;
        /// <summary>
        /// When null, confirming always closes the dialog; when set, it gets the current text and
        /// decides whether the dialog may close.
        /// </summary>
        public checkInput InputCallback;

        /// <summary>
        /// Stays false when the window closes through cancel or any other way; it is set true only
        /// right before a successful confirm close.
        /// </summary>
        public bool isConfirm = false;

        public WinGroupDialog(WinGrpDlgType wgdType) {
            InitializeComponent();
            this.wgdType = wgdType;
        }

        public delegate bool checkInput(String input);


        /// <summary>
        /// Collapsing all three grids first and then showing only the grid for the mode leaves one
        /// content area visible; the cancel button appears only in input mode.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {

            gridInput.Visibility = Visibility.Collapsed;
            gridAlarm.Visibility = Visibility.Collapsed;
            gridSelect.Visibility = Visibility.Collapsed;

            switch (wgdType) {
                case WinGrpDlgType.alarm:
                    GridCancel.Visibility = Visibility.Collapsed;
                    gridAlarm.Visibility = Visibility.Visible;
                    break;
                case WinGrpDlgType.input:
                    GridCancel.Visibility = Visibility.Visible;
                    gridInput.Visibility = Visibility.Visible;
                    break;
                case WinGrpDlgType.select:
                    GridCancel.Visibility = Visibility.Collapsed;
                    gridSelect.Visibility = Visibility.Visible;
                    break;
            }

            tbCancel.Text = HT_ARM.HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00073");
            tbConfirm.Text = HT_ARM.HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00072");

            // Deferred to ApplicationIdle so it runs after the dispatcher finishes higher-priority
            // work such as layout. It runs in every mode, even when the input grid is collapsed.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => {
                tbInput.Focus();
                tbInput.Select(tbInput.Text.Length, 0); // 此处将光标的位置设置到文本末尾
            }));
        }

        private void Icon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            this.Cursor = Cursors.Hand;
        }

        private void Icon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            this.Cursor = Cursors.Arrow;
        }

        private void GridConfirm_MouseUp(object sender, MouseButtonEventArgs e) {        
            okClick();
        }

        private void GridCancel_MouseUp(object sender, MouseButtonEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Fills every description block so one call works for the alarm, input and select types.
        /// </summary>
        public void setAlarmString(String strAlarm) {
            tbDescAlarm.Text = strAlarm;
            tbDescInput.Text = strAlarm;
            tbDescSelect.Text = strAlarm;
        }
        public void setInputString(String strInput) {
            tbInput.Text = strInput;
        }

        /// <summary>
        /// Greys out the confirm button when the box is empty and highlights it otherwise. This
        /// only changes the look: okClick still runs on an empty entry, and text set through
        /// setInputString does not recolour the button until a key is released.
        /// </summary>
        private void tbInput_KeyUp(object sender, KeyEventArgs e) {
            if(tbInput.Text == "") {
                bdrConfirm.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3A3E47"));
                tbConfirm.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F2F2F2"));
            } else {
                bdrConfirm.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ACFF"));
                tbConfirm.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#20242A"));
            }
               
        }

        /// <summary>
        /// PreviewKeyUp tunnels and fires before KeyUp, so Enter confirms the same way a click
        /// does.
        /// </summary>
        private void tbInput_PreviewKeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                okClick();
            }
        }

        /// <summary>
        /// If the callback returns false, the dialog stays open and isConfirm keeps its value, so
        /// the user can correct the entry.
        /// </summary>
        private void okClick() {
            Boolean b = false;
            if (InputCallback == null) {
                isConfirm = true;
                this.Close();
            } else {
                b = InputCallback(tbInput.Text);
                if (b) {
                    isConfirm = true;
                    this.Close();
                }
            }
        }
    }
}
