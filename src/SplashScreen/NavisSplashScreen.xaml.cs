using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace WELNEVEL.NAVIS.SplashScreen
{
    /// <summary>
    /// Shows the start-up image, the product name when ShowProductName, and the last message and
    /// progress that SplashScreenMessageListener received. Not topmost, so that the licence dialog
    /// stays usable above it.
    /// </summary>
    public partial class NavisSplashScreen : Window
    {
        public NavisSplashScreen()
        {
            InitializeComponent();
            DataContext = SplashScreenMessageListener.Instance;
        }

        public string ProductName
        {
            get { return productNameText.Text; }
            set { productNameText.Text = value; }
        }

        public bool ShowProductName
        {
            get { return productNameText.Visibility == Visibility.Visible; }
            set { productNameText.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Uri of the image, e.g. a pack uri of one of the program's resources.
        /// </summary>
        public string ImageSource
        {
            get { return image.Source == null ? null : image.Source.ToString(); }
            set { image.Source = new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute)); }
        }
    }
}
