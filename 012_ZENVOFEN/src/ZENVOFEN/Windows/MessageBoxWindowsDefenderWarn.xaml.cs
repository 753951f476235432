/*
 * Shows a Windows Defender warning dialog with three buttons, and each button records its choice
 * in SelectedOption before closing the window, so the caller reads SelectedOption once the window
 * has closed. The constructor stores the virtual host and event aggregator it is given.
 */
using Telerik.Windows.Controls;
using MAMPCore.Model;
using Prism.Events;
using System.Windows;
using Infrastructure.Services;
using MAMPCore.Utility;

namespace ZENVOFEN.Windows
{
    public partial class MessageBoxWindowsDefenderWarn : WindowBase
    {

        private VirtualHosts host
        {
            get;
            set;
        }

        private IEventAggregator eventAggregator { get; set; }

        /// <summary>
        /// Keeps the enum's default value until a button handler sets it, so closing the window any
        /// other way leaves that default for the caller.
        /// </summary>
        public enumWindowsDefenderOptions SelectedOption { get; set; }

        public MessageBoxWindowsDefenderWarn(VirtualHosts host, IEventAggregator eventAggregator)
        {
            InitializeComponent();
            this.host = host;          
            this.eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Each handler sets the choice before calling Close, so the value is already in place when
        /// the caller resumes.
        /// </summary>
        private void file_Click(object sender, RoutedEventArgs e)
        {
            SelectedOption = enumWindowsDefenderOptions.add_to_file;
            this.Close();
        }


        private void host_Click(object sender, RoutedEventArgs e)
        {
            SelectedOption = enumWindowsDefenderOptions.add_to_host;
            this.Close();
        }

        private void nobtn_Click(object sender, RoutedEventArgs e)
        {
            SelectedOption = enumWindowsDefenderOptions.close;
            this.Close();
        }
    }
}
