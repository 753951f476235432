using Infrastructure.Aggregators;
using MAMPCore.Model;
using MAMPCore.Utility;
using Prism.Events;
using System.Windows;
using System.Windows.Controls;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// The controls of ControlPanel.xaml that raise the window's events: each handler publishes
    /// one event with the payload its subscriber takes.
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        private void Publish<TEvent, TPayload>(TPayload payload) where TEvent : PubSubEvent<TPayload>, new()
        {
            eventAggregator.GetEvent<TEvent>().Publish(payload);
        }

        /// <summary>
        /// The cloud and remote items of the hosts grid act on its selection when it is a host:
        /// their subscribers dereference it, and a group has no site of its own.
        /// </summary>
        private void PublishSelectedHost<TEvent>() where TEvent : PubSubEvent<VirtualHosts>, new()
        {
            if (data.SelectedVirtualHost?.GroupType == (int)GroupType.Host)
            {
                Publish<TEvent, VirtualHosts>(data.SelectedVirtualHost);
            }
        }

        #region Cloud

        private void CloudSave_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<CloudSaveAgreggator>();

        private void CloudLoad_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<CloudLoadAgreggator>();

        private void CloudSaveDesktop_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<CloudSaveDesktopAgreggator>();

        private void CloudLoadDesktop_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<CloudLoadDesktopAgreggator>();

        private void CloudDelete_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<CloudDeleteAgreggator>();

        /// <summary>
        /// The rename window resolves a name change found on the cloud; without one it would give
        /// the host the empty name of no file.
        /// </summary>
        private void CloudChangeName_Click(object sender, RoutedEventArgs e)
        {
            if (data.SelectedVirtualHost?.CloudNameChange == true)
            {
                PublishSelectedHost<ShowCloudChangeNameAggregator>();
            }
        }

        private void CloudCancel_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<CloudCancelOperationAggregator>().Publish();

        /// <summary>
        /// The switches' bindings have written the setting when Click comes; their subscribers
        /// read it from the model.
        /// </summary>
        private void CloudActive_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<CloudActiveChangedAggregator>().Publish();

        private void CloudEncryption_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<CloudEncryptionCloudChangedAggregator>().Publish();

        private void CloudEncryptionKey_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<CloudEncryptionSetAggregator>().Publish();

        #endregion

        #region Remote

        private void RemotePublish_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<PublishRemoteHostAggregator>();

        private void RemoteImport_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<ImportRemoteHostAggregator>();

        private void RemoteValidate_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<ValidateRemoteCredentialsAggregator>();

        private void RemoteDetect_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<DetectRemoteHostAggregator>();

        private void RemoteCancel_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<CancelRemoteOperationAggregator>().Publish();

        /// <summary>
        /// The clicked host of the submenu is the one whose remote account the selected host takes;
        /// the account's fields are bound again to show it.
        /// </summary>
        private void RemoteCopyServer_Click(object sender, RoutedEventArgs e)
        {
            Publish<RemoteCopyServerAggregator, VirtualHosts>((e.OriginalSource as MenuItem)?.DataContext as VirtualHosts);
            remoteAccount.DataContext = null;
            remoteAccount.SetBinding(DataContextProperty, nameof(data.SelectedVirtualHost));
        }

        /// <summary>
        /// The passwords are kept encoded on the host (the remote operations decode them); the
        /// boxes show the selected host's.
        /// </summary>
        private void RemoteAccount_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var host = e.NewValue as VirtualHosts;
            pbRemotePassword.Password = string.IsNullOrEmpty(host?.remotePassword) ? string.Empty : host.remotePassword.basicconverttodec();
            pbRemoteMySqlPassword.Password = string.IsNullOrEmpty(host?.remoteMySqlPassword) ? string.Empty : host.remoteMySqlPassword.basicconverttodec();
        }

        private void RemotePassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var host = remoteAccount.DataContext as VirtualHosts;
            var encoded = ((PasswordBox)sender).Password.basicconverttoenc();
            if (host != null && sender == pbRemotePassword && (host.remotePassword ?? string.Empty) != encoded)
            {
                host.remotePassword = encoded;
            }
            if (host != null && sender == pbRemoteMySqlPassword && (host.remoteMySqlPassword ?? string.Empty) != encoded)
            {
                host.remoteMySqlPassword = encoded;
            }
        }

        #endregion

        #region Links

        private void RemotePublicUrlOpen_Click(object sender, RoutedEventArgs e) => Publish<OpenUrlDefaultBrowserAggregator, string>(data.SelectedVirtualHost?.publicUrl);

        /// <summary>
        /// The mail names the selected host, which it needs.
        /// </summary>
        private void RemotePublicUrlEmail_Click(object sender, RoutedEventArgs e)
        {
            if (data.SelectedVirtualHost != null)
            {
                Publish<OpenEmailUrlOnSystemAggreagtor, string>(data.SelectedVirtualHost.publicUrl);
            }
        }

        private void Downloads_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<OpenMampViewerStoresPagesAggregator>().Publish();

        #endregion
    }
}
