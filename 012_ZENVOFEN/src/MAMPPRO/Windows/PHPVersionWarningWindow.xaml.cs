/*
 * A window with no logic of its own beyond loading its XAML layout through InitializeComponent.
 */
using System.Windows;
using ZENVOFEN;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Интерактивная логика для PHPVersionWarningWindow.xaml
    /// </summary>
    public partial class PHPVersionWarningWindow : WindowBase
    {
        public PHPVersionWarningWindow()
        {
            InitializeComponent();
        }
    }
}
