using System.Windows;
using System.Windows.Controls;

namespace ModulesSMTP.Views
{
    /// <summary>
    /// Interaction logic for ViewSMTP.xaml
    /// </summary>
    public partial class ViewSMTP : UserControl
    {
        /// <summary>
        /// The matching view model is attached by the Prism view model locator set in the XAML.
        /// </summary>
        public ViewSMTP()
        {
            InitializeComponent();
        }
    }
}
