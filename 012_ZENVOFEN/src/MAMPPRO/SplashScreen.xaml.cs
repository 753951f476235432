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
        /// The constructor only loads the XAML content; nothing fills its version, beta and 64-bit
        /// labels.
        /// </summary>
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
