/*
 * Asks how to settle a mismatch between a virtual host's name and the name of its data file on
 * Dropbox. The user can publish an event so subscribers rename the file, rename the host in memory
 * to the file's name, or close without change. The host with id 1 cannot be renamed: its button is
 * disabled and the click handler checks the id again.
 */
using MAMPCore.Model;
using MAMPCore.Utility;
using Prism.Events;
using Infrastructure.Aggregators;
using System.Windows;

namespace ZENVOFEN.Windows {
    /// <summary>
    /// Interaction logic for MessageBoxCloudChangeNameWindow.xaml
    /// </summary>
    public partial class MessageBoxCloudChangeNameWindow: WindowBase {
        VirtualHosts host {
            get; set;
        }
        private IEventAggregator eventAggregator {
            get; set;
        }

        public MessageBoxCloudChangeNameWindow(VirtualHosts host, IEventAggregator eventAggregator) {
            InitializeComponent();
            this.host = host;
            this.eventAggregator = eventAggregator;
            // The file name is shown without its extension, the same form `host_Click` assigns as
            // the new server name.
            string message = string.Format("The name of host '{0}' does not match the name of its data file ('{1}') on Dropbox. Which name do you want to change?", host.servername, FileManager.GetFileNameWithoutExtension(host.CloudNameForChangedHost));
            if (host.id == 1) {
                btnHost.IsEnabled = false;
            } else {
                btnHost.IsEnabled = true;
            }
            txtMessage.Text = message;
        }

        private void nobtn_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void file_Click(object sender, RoutedEventArgs e) {
            // This window does not rename the file itself; it hands the host to whatever
            // subscribes to the event.
            eventAggregator.GetEvent<ChangeFileNameOnCloudAggregator>().Publish(host);
            this.Close();
        }

        private void host_Click(object sender, RoutedEventArgs e) {
            if (host.id != 1) {
                // `CloudNameChange` is cleared only when the host is renamed; the other two
                // buttons leave it as it was.
                host.servername = FileManager.GetFileNameWithoutExtension(host.CloudNameForChangedHost);
                host.CloudNameChange = false;
            }
            this.Close();
        }

    }
}
