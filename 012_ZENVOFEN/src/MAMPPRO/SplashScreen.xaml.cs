using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using MAMPPRO.Helper;
namespace ZENVOFEN
{
    /// <summary>
    /// Interaktionslogik für SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : WindowBase
    {
        /// <summary>
        /// The constructor only loads the XAML content, so the version, beta and 64-bit labels are filled in
        /// elsewhere.
        /// </summary>
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
