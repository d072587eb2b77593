/*
 * Code-behind for a WPF user control whose constructor builds the layout declared in its XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace HT_Mate
{
    /// <summary>
    /// ucContainer.xaml 的交互逻辑
    /// </summary>
    public partial class ucContainer : UserControl
    {
        public ucContainer()
        {
            // Must run before any element named in the XAML is used.
            InitializeComponent();
        }

        public void setMbrs(string mbrs)
        {

        }
    }
}
