using Infrastructure.Aggregators;
using MAMPCore.Model;
using Prism.Events;
using System.Windows;
using System.Windows.Controls;
using ZENVOFEN.ViewModels;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// The controls of ControlPanel.xaml that raise the window's job events: the hosts grid and its
    /// menu, the selected host's PHP version, aliases, databases, extras and assets, the server
    /// switches and the recent hosts.
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        private void Publish<TEvent, TPayload>(TPayload payload) where TEvent : PubSubEvent<TPayload>, new()
        {
            eventAggregator.GetEvent<TEvent>().Publish(payload);
        }

        /// <summary>
        /// The host actions act on the selected host; with none selected nothing is raised.
        /// </summary>
        private void PublishSelectedHost<TEvent>() where TEvent : PubSubEvent<VirtualHosts>, new()
        {
            if (data.SelectedVirtualHost != null)
            {
                Publish<TEvent, VirtualHosts>(data.SelectedVirtualHost);
            }
        }

        #region Hosts grid

        private void dgHosts_SelectionChanged(object sender, SelectionChangedEventArgs e) => Publish<SelectHostInUIEventAggregator, VirtualHosts>(dgHosts.SelectedItem as VirtualHosts);

        private void HostAdd_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<AddNewHostAggregator>().Publish();

        private void HostRemove_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<RemoveVirtualhostAgreggator>();

        private void HostOpenInEditor_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<OpenHostInEditorAgreggator>();

        private void HostOpenInWebBrowser_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<OpenHostInWebBrowserAgreggator>();

        private void HostChooseDocumentRoot_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<ChooseDocumentRootAgreggator>();

        private void HostShowDocumentRoot_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<ShowDocumentRootShellAggregator>();

        private void HostOpenFolder_Click(object sender, RoutedEventArgs e) => Publish<WindowsExplorerOpenFolderAggregator, string>(data.SelectedVirtualHost?.documentroot);

        private void HostChooseEditorRoot_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<ChooseEditorRootAggregator>();

        private void HostShowEditorRoot_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<ShowEditorRootAggregator>();

        private void GroupCreate_Click(object sender, RoutedEventArgs e) => Publish<GroupCreateAggregator, VirtualHosts>(data.SelectedVirtualHost);

        private void GroupUnGroup_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<GroupUnGroupAggregator>();

        private void TrashMoveTo_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<TrashMoveToAggregator>();

        private void TrashEmpty_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<TrashEmptyAggregator>().Publish();

        private void SnapshotCreate_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<SnapshotCreateAggregator>();

        private void SnapshotRestore_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<SnapshotRestoreAggregator>();

        #endregion

        #region Selected host

        private void HostOpenInBrowser_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<OpenHostInBrowserAggregator>();

        private void HostPhpInfo_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<OpenPhpInfoAggregator>();

        /// <summary>
        /// The version the user chose in the list goes to the selected host, then its warning (if
        /// any) is shown. The list shows the host's version; only closing its drop-down raises this.
        /// </summary>
        private void HostPHPVersion_DropDownClosed(object sender, System.EventArgs e)
        {
            if (data.SelectedVirtualHost != null && cbHostPHPVersion.SelectedItem is PHPVersionBundle version)
            {
                Publish<SetPHPVersionOnSelectedHostAggregator, PHPVersionBundle>(version);
                eventAggregator.GetEvent<ChangePHPVersionByUserAggregator>().Publish();
            }
        }

        // The host's aliases and databases are plain lists, so their list boxes are refreshed after a change.
        private void AliasAdd_Click(object sender, RoutedEventArgs e)
        {
            PublishSelectedHost<AddAliasAggregator>();
            lstAliases.Items.Refresh();
        }

        private void AliasRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lstAliases.SelectedItem is VirtualHostServerAlias alias)
            {
                Publish<RemoveAliasAggregator, VirtualHostServerAlias>(alias);
                lstAliases.Items.Refresh();
            }
        }

        private void DatabaseAdd_Click(object sender, RoutedEventArgs e)
        {
            Publish<AddNewDatabaseAggregator, VirtualHosts>(data.SelectedVirtualHost);
            lstDatabases.Items.Refresh();
        }

        private void DatabaseRemove_Click(object sender, RoutedEventArgs e)
        {
            Publish<RemoveDatabaseAggregator, Databases>(lstDatabases.SelectedItem as Databases);
            lstDatabases.Items.Refresh();
        }

        private void DBUsersGrant_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<CheckListDbAggregator>().Publish();

        private void DBUser_TextChanged(object sender, TextChangedEventArgs e) => eventAggregator.GetEvent<ChangeNewDatabaseAggregator>().Publish();

        private void ExtraAdd_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<AddExtraAggregator>();

        private void ExtraRemove_Click(object sender, RoutedEventArgs e) => Publish<RemoveInstalledPackageAggregator, PackageInstalled>(lstExtras.SelectedItem as PackageInstalled);

        private void ExtraOpenInBrowser_Click(object sender, RoutedEventArgs e) => Publish<OpenExtraInBrowserAggregator, PackageInstalled>(lstExtras.SelectedItem as PackageInstalled);

        private void ExtraOpenAdmin_Click(object sender, RoutedEventArgs e) => Publish<OpenExtraAdminInBrowserAggregator, PackageInstalled>(lstExtras.SelectedItem as PackageInstalled);

        /// <summary>
        /// The open-with handlers take a file of the editor's tree; the selected asset is handed as one.
        /// </summary>
        private object SelectedAssetFile()
        {
            return lstAssets.SelectedItem is Assets asset ? new SingleItemViewModel(new FileDir(asset.Name, asset.Path, asset.IsFolder)) : null;
        }

        private void AssetOpenText_Click(object sender, RoutedEventArgs e) => Publish<OpenWithDefaultTextAppAggregator, object>(SelectedAssetFile());

        private void AssetOpenImage_Click(object sender, RoutedEventArgs e) => Publish<OpenWithDefaultImageAppAggregator, object>(SelectedAssetFile());

        private void AssetOpenPDF_Click(object sender, RoutedEventArgs e) => Publish<OpenWithDefaultPDFAppAggregator, object>(SelectedAssetFile());

        private void AssetOpenMovie_Click(object sender, RoutedEventArgs e) => Publish<OpenWithDefaultMovieAppAggregator, object>(SelectedAssetFile());

        #endregion

        #region Servers and recent hosts

        private void SwitchApache_Click(object sender, RoutedEventArgs e) => Publish<ToggleApacheServerAggregator, bool?>(swApache.IsChecked);

        private void SwitchNginx_Click(object sender, RoutedEventArgs e) => Publish<ToggleNginxServerAggregator, bool?>(swNginx.IsChecked);

        private void SwitchMySQL_Click(object sender, RoutedEventArgs e) => Publish<ToggleMySQLServerAggregator, bool?>(swMySQL.IsChecked);

        private void SwitchDynDNS_Click(object sender, RoutedEventArgs e) => Publish<ToggleDynDNSServerAggregator, bool?>(swDynDNS.IsChecked);

        private void SwitchMemcached_Click(object sender, RoutedEventArgs e) => Publish<ToggleMemcachedServerAggregator, bool?>(swMemcached.IsChecked);

        private void SwitchSMTP_Click(object sender, RoutedEventArgs e) => Publish<ToggleSMTPServerAggregator, bool?>(swSMTP.IsChecked);

        private void SwitchRedis_Click(object sender, RoutedEventArgs e) => Publish<ToggleRedisServerAggregator, bool?>(swRedis.IsChecked);

        private void lstRecentHosts_SelectionChanged(object sender, SelectionChangedEventArgs e) => Publish<RecentVirtualHostSelectionChangedAggregator, RecentVirtualHost>(lstRecentHosts.SelectedItem as RecentVirtualHost);

        #endregion
    }
}
