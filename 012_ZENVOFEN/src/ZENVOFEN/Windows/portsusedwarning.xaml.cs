/*
 * Shows a warning text supplied by the caller and offers to open FindFreePorts for the same model,
 * while the three other click handlers only close the warning.
 */
using System.Windows;
using System.Windows.Controls;
using Infrastructure.Services;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for PortsUsedWarning.xaml
    /// </summary>
    public partial class PortsUsedWarning : WindowBase
    {
        /// <summary>
        /// Kept only to hand on to FindFreePorts when the user accepts.
        /// </summary>
        private IModel data;
        private string message;
        public PortsUsedWarning(IModel modeldata, string message)
        {
            InitializeComponent();
            data = modeldata;
            this.message = message;
            txtMessage.Text = this.message;
        }

        private void yesbtn_Click_1(object sender, RoutedEventArgs e)
        {
            // The new window is shown non-modally before this one closes, so it is not tied to the
            // warning's lifetime.
            FindFreePorts findfreeports = new FindFreePorts(data);
            findfreeports.Show();
            Close();
        }

        private void nobtn_Click_2(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void nobtn_Click_3(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void nobtn_Click_4(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
