/*
 * WPF window code-behind that derives from WindowBase and only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Infrastructure.Windows;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : WindowBase
    {
        public TestWindow()
        {
            // Without this call, the XAML-declared elements and their named fields stay unset.
            InitializeComponent();
        }
    }
}
