using System.Windows.Controls;
using System.Windows.Media;

namespace HT_Mate
{
    /// <summary>
    /// A check box mark: ticked blue when checked (licence granted, stage done), an empty grey
    /// box otherwise.
    /// </summary>
    public partial class ucAuthorizationCheck : UserControl
    {
        public ucAuthorizationCheck(bool isChecked)
        {
            InitializeComponent();
            setISChecked(isChecked);
        }

        public void setISChecked(bool isChecked)
        {
            tbCheck.Text = isChecked ? "\uE73A" : "\uE739";
            tbCheck.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom(isChecked ? "#00AEFF" : "#A0A4AA");
        }
    }
}
