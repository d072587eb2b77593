using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace HT_Mate
{
    /// <summary>
    /// The signed-in teacher's picture and name. An empty name means not signed in: only the
    /// person icon is shown.
    /// </summary>
    public partial class ucIES5LoginBtn : UserControl
    {
        public ucIES5LoginBtn()
        {
            InitializeComponent();
        }

        public void setIES5LoginName(string loginName)
        {
            tbName.Text = loginName;
            tbName.Visibility = string.IsNullOrEmpty(loginName) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The picture covers the person icon once it has loaded; a picture that fails to download
        /// leaves the icon.
        /// </summary>
        public void setIES5LoginInfo(string loginName, string loginPictureUrl)
        {
            setIES5LoginName(loginName);
            ibPicture.ImageSource = null;
            if (!string.IsNullOrEmpty(loginName) && Uri.TryCreate(loginPictureUrl, UriKind.Absolute, out Uri uri))
                ibPicture.ImageSource = new BitmapImage(uri);
        }
    }
}
