using System.Windows;
using System.Windows.Input;

namespace HT_Mate
{
    /// <summary>
    /// Modal notice with one confirm button. second is a heading over the message (a caption);
    /// empty leaves it out.
    /// </summary>
    public partial class WinShowMessage : Window
    {
        public WinShowMessage(string message, string second)
        {
            InitializeComponent();
            tbMsg.Text = message;
            tbSecond.Text = second;
            if (string.IsNullOrEmpty(second)) tbSecond.Visibility = Visibility.Collapsed;
            tbOK.Text = HT_ARM.HiTeachMultiLang.mlRoster.GetUIString("UISTRINGITEM00072");
        }

        private void OK_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
