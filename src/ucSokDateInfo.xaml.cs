using System.Windows.Controls;

namespace HT_Mate
{
    /// <summary>
    /// The date header over one day's records in the observation history list.
    /// </summary>
    public partial class ucSokDateInfo : UserControl
    {
        public ucSokDateInfo(string dateText)
        {
            InitializeComponent();
            tbDate.Text = dateText;
        }
    }
}
