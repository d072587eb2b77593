/*
 * A user control whose code-behind loads its XAML and exposes one double dependency property, dTo,
 * which defaults to 360.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace HT_Mate
{
    /// <summary>
    /// ucTMSpinner.xaml 的交互逻辑
    /// </summary>
    public partial class ucTMSpinner : UserControl
    {
        public ucTMSpinner()
        {
            InitializeComponent();           
        }

        /// <summary>
        /// Registered as "dTo" so XAML and bindings can set it; an unset instance reads 360.0.
        /// </summary>
        public static readonly DependencyProperty dToProperty =
          DependencyProperty.Register("dTo", typeof(double), typeof(ucTMSpinner), new PropertyMetadata(360.0));
        
        public double dTo
        {
            get { return (double)GetValue(dToProperty); }
            set
            {
                // Bindings and XAML call SetValue directly and skip this setter, so logic added
                // here won't always run.
                SetValue(dToProperty, value); 
           
            }
        }

    }
}
