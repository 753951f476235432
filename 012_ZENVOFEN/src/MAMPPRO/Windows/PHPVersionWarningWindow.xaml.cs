using System.Windows;
using MAMPPRO;
using ZENVOFEN;
using MAMPPRO.ViewModel;

namespace MAMPPRO.Windows
{
    /// <summary>
    /// Интерактивная логика для PHPVersionWarningWindow.xaml
    /// </summary>
    public partial class PHPVersionWarningWindow : WindowBase
    {
        /// <summary>
        /// Holds no state or handlers; the window shows only what its XAML defines.
        /// </summary>
        public PHPVersionWarningWindow()
        {
            InitializeComponent();
        }
    }
}
