using System.Windows;
using System.Windows.Controls;

namespace HT_Mate
{
    /// <summary>
    /// A red error mark; with isError false it is collapsed.
    /// </summary>
    public partial class ucError : UserControl
    {
        public ucError(bool isError)
        {
            InitializeComponent();
            this.Visibility = isError ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
