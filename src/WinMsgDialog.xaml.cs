using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HT_Mate
{
    /// <summary>
    /// Modal message with one or two buttons. texts holds the button texts: texts[0] is the
    /// confirm button (right), texts[1] the second button (left: no/cancel, or retry for twobtn),
    /// which YesOnly leaves out. Closing the window any other way leaves every result false.
    /// </summary>
    public partial class WinMsgDialog : Window
    {
        public enum MsgType { error, MT_YesNo, Q, INFO, information }
        public enum BtnType { YesOnly, BT_Custom, YESNO, twobtn }

        private BtnType btnType;

        /// <summary>The confirm button closed the dialog.</summary>
        public bool isYesClick { get; private set; }
        /// <summary>The first option check box was ticked when confirm was pressed; a plain field,
        /// so a worker task may read it after the dialog closed.</summary>
        public bool isOp1Check { get; private set; }
        /// <summary>The second button of a twobtn dialog (retry) closed it.</summary>
        public bool isRetry { get; private set; }

        public WinMsgDialog(MsgType msgType, BtnType btnType, string message, List<string> texts)
        {
            InitializeComponent();
            this.btnType = btnType;
            tbMsg.Text = message;
            tbYes.Text = texts[0];
            if (btnType == BtnType.YesOnly)
                bdrNo.Visibility = Visibility.Collapsed;
            else
                tbNo.Text = texts[1];

            // Segoe MDL2 glyphs: Error for error, Info for INFO/information, Help for the questions.
            if (msgType == MsgType.error)
            {
                tbIcon.Text = "\uE783";
                tbIcon.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FD5763");
            }
            else
                tbIcon.Text = (msgType == MsgType.INFO || msgType == MsgType.information) ? "\uE946" : "\uE897";
        }

        /// <summary>
        /// Fixes the height; otherwise the window follows its content.
        /// </summary>
        public void setWindowHeight(int height)
        {
            this.SizeToContent = SizeToContent.Manual;
            this.Height = height;
        }

        /// <summary>
        /// One check box per option under the message, all unticked; the first one's state is
        /// isOp1Check.
        /// </summary>
        public void setOptContList(List<string> options)
        {
            foreach (string opt in options)
                stkPnlOpt.Children.Add(new CheckBox() { Content = opt, FontSize = 14, Margin = new Thickness(0, 6, 0, 0), Foreground = (Brush)Resources["ForeGroundMain"] });
        }

        private void Yes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isOp1Check = stkPnlOpt.Children.Count > 0 && ((CheckBox)stkPnlOpt.Children[0]).IsChecked == true;
            isYesClick = true;
            this.Close();
        }

        private void No_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isRetry = btnType == BtnType.twobtn;
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
