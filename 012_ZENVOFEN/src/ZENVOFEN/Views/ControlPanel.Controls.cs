using Infrastructure.Aggregators;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Utility;
using Prism.Events;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ZENVOFEN.ViewModels;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// The controls of ControlPanel.xaml that raise the window's job events: the hosts grid and its
    /// menu, the selected host's PHP version, aliases, databases, extras and assets, the server
    /// switches, the recent hosts, cloud, remote publish and the links.
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        private void Publish<TEvent, TPayload>(TPayload payload) where TEvent : PubSubEvent<TPayload>, new()
        {
            eventAggregator.GetEvent<TEvent>().Publish(payload);
        }

        /// <summary>
        /// The host actions act on the grid's selection when it is a host: their subscribers
        /// dereference it, and a group has no site of its own.
        /// </summary>
        private void PublishSelectedHost<TEvent>() where TEvent : PubSubEvent<VirtualHosts>, new()
        {
            if (data.SelectedVirtualHost?.GroupType == (int)GroupType.Host)
            {
                Publish<TEvent, VirtualHosts>(data.SelectedVirtualHost);
            }
        }

        #region Hosts grid

        /// <summary>
        /// A host without a PHP version of its own shows the version list's first entry, "Default host".
        /// </summary>
        private void dgHosts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Publish<SelectHostInUIEventAggregator, VirtualHosts>(dgHosts.SelectedItem as VirtualHosts);
            if (data.SelectedVirtualHost != null && string.IsNullOrEmpty(data.SelectedVirtualHost.phpversion) && cbHostPHPVersion.Items.Count > 0)
            {
                cbHostPHPVersion.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// "Copy remote settings from" lists the hosts of the tree, without its groups.
        /// </summary>
        private void HostsMenu_Opened(object sender, RoutedEventArgs e) => miRemoteCopyServer.ItemsSource = VirtualHostsHelper.GetFlatVirtualHostList(data.HostsCollection, true);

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

        private void GroupUnGroup_Click(object sender, RoutedEventArgs e) => Publish<GroupUnGroupAggregator, VirtualHosts>(data.SelectedVirtualHost);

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

        /// <summary>
        /// An alias is named in place; the one being edited is the selected one that "Remove alias" takes.
        /// </summary>
        private void AliasItem_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => ((ListBoxItem)sender).IsSelected = true;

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
            PublishSelectedHost<AddNewDatabaseAggregator>();
            lstDatabases.Items.Refresh();
        }

        private void DatabaseRemove_Click(object sender, RoutedEventArgs e)
        {
            Publish<RemoveDatabaseAggregator, Databases>(lstDatabases.SelectedItem as Databases);
            lstDatabases.Items.Refresh();
        }

        /// <summary>
        /// An edit of the selected host's fields (an alias's name, the remote account) marks the
        /// model edited, so Save and Revert enable.
        /// </summary>
        private void SelectedHost_SourceUpdated(object sender, DataTransferEventArgs e) => data.DataContextChangedState = true;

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

        /// <summary>
        /// The switches show the servers' states as the status check found them, so a click on a
        /// running server stops it and one on a stopped server starts it.
        /// </summary>
        private void ShowServerSwitches()
        {
            var switches = new[] { swApache, swNginx, swMySQL, swDynDNS, swSMTP, swMemcached, swRedis };
            for (int i = 0; i < switches.Length; i++)
            {
                switches[i].IsChecked = data.ActiveServers[i].serverstate == (int)State.Running;
            }
        }

        private void lstRecentHosts_SelectionChanged(object sender, SelectionChangedEventArgs e) => Publish<RecentVirtualHostSelectionChangedAggregator, RecentVirtualHost>(lstRecentHosts.SelectedItem as RecentVirtualHost);

        #endregion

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
        /// The switch's binding has written the setting when Click comes; its subscriber reads it
        /// from the model.
        /// </summary>
        private void CloudActive_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<CloudActiveChangedAggregator>().Publish();

        private void CloudEncryptionKey_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<CloudEncryptionSetAggregator>().Publish();

        #endregion

        #region Remote

        private void RemotePublish_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<PublishRemoteHostAggregator>();

        private void RemoteImport_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<ImportRemoteHostAggregator>();

        private void RemoteValidate_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<ValidateRemoteCredentialsAggregator>();

        private void RemoteDetect_Click(object sender, RoutedEventArgs e) => PublishSelectedHost<DetectRemoteHostAggregator>();

        private void RemoteCancel_Click(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<CancelRemoteOperationAggregator>().Publish();

        /// <summary>
        /// The clicked host of the submenu is the one whose remote account the selected host, a
        /// host and not a group, takes.
        /// </summary>
        private void RemoteCopyServer_Click(object sender, RoutedEventArgs e)
        {
            if (data.SelectedVirtualHost?.GroupType == (int)GroupType.Host)
            {
                Publish<RemoteCopyServerAggregator, VirtualHosts>((e.OriginalSource as MenuItem)?.DataContext as VirtualHosts);
                ShowRemoteAccount();
            }
        }

        /// <summary>
        /// The host's fields raise no change notice, so after code writes them the account's
        /// fields are bound again to show them.
        /// </summary>
        private void ShowRemoteAccount()
        {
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
                data.DataContextChangedState = true;
            }
            if (host != null && sender == pbRemoteMySqlPassword && (host.remoteMySqlPassword ?? string.Empty) != encoded)
            {
                host.remoteMySqlPassword = encoded;
                data.DataContextChangedState = true;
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
