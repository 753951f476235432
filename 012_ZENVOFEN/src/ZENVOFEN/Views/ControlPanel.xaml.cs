/*
 * Starts the control panel window and handles the events it subscribes to. When the content first
 * renders, the window binds the shared model `data`, gives it callbacks into this window,
 * initializes the repository and main state, starts server monitoring, and then subscribes its
 * handler methods to the Prism event aggregator. Each handler then edits `data` (the selection,
 * the hosts tree, the add-host database fields), opens a dialog owned by this window, or passes a
 * path or URL to the system. Removing hosts goes from SavingChangesAfterRemovingALLVirtualHost,
 * which clears files, mappings, cloud copies and snapshots, to
 * SavingChangesAfterRemovingVirtualHost, which deletes the database rows and then updates the tree
 * on the UI thread. Several actions first check TemplateChecker.DoISkip and show ShowSkipWindow
 * instead of running.
 */
using CefSharp;
using CefSharp.Wpf;
using Infrastructure.Aggregators;
using Infrastructure.Services;
using MAMPCore.Helpers;
using MAMPCore.Settings;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Infrastructure.Utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MAMPCore.Utility;
using System.Runtime.InteropServices;
using System.Reflection;
using AutoMapper;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using StackPanel = System.Windows.Controls.StackPanel;
using TextBox = System.Windows.Controls.TextBox;
using Application = System.Windows.Application;
using System.Threading;
using Dropbox.Api.Files;
using MAMPCore.Model;
using ZENVOFEN.Windows;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Setup runs in this order: worker, binding and model callbacks, repository, main init,
        /// server monitor, and the event subscriptions last. Until those subscriptions are made,
        /// these handlers receive no published events.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            // The base call raises the ContentRendered event for any other listeners.
            base.OnContentRendered(e);

            InitilizeBackgroundWorker();

            // XAML bindings on this window resolve against the model from here on.
            DataContext = data;

            // Gives the model a delegate wrapping GetXIOPathForVirtualHost, so the model can ask
            // this window for that path.
            data.XioPathHandler = new UIDelegateText(GetXIOPathForVirtualHost);

            // The model's HandleContextChanged callback is routed to
            // CheckDataContextChangesAndUpadteSaveUI in this window.
            data.HandleContextChanged = new NetworkHelper.HandleRequest(CheckDataContextChangesAndUpadteSaveUI);

            // Model
            InitilizeAllIndicatorsList();

            //Loading indicator
            if (showLoadingIndicator != null)
            {
                // The loading indicator is an optional delegate and is only invoked when one was
                // supplied.
                showLoadingIndicator();
            }
            // MainWindow_Closing now runs when the window is about to close.
            Closing += this.MainWindow_Closing;

            // Log
            log.Add2Log("I", "ModelRepository Init.");
            if (data == null)
                log.Add2Log("E", "Injected modeldata is a null!");

            //Model Repsoitory
            ModelRepository.InitilizeData((data as Infrastructure.Services.Model), null);
            log.Add2Log("I", "ModelRepository EndInit.");

            log.Add2Log("I", "Cef Init.");
            log.Add2Log("I", "Cef EndInit.");

            // Main
            log.Add2Log("I", "Main Init.");
            // DoMainInit runs after the repository has been given the model, and before the server
            // monitor is created and the event subscriptions are made.
            DoMainInit();

            // Monitor servers
            monitorServers = new MonitorServerActivity(data, 2, UpdateServerStatuses);
            #region EventAgregators
            // Subscriptions are made only when an aggregator was injected; without one, none of
            // the handlers below are reached through events.
            if (eventAggregator != null)
            {
                // Prism's Subscribe overload that takes only an action delivers on the publishing
                // thread, so a handler below that changes bound data or opens a window runs on
                // whatever thread published the event.
                eventAggregator.GetEvent<OpenHostInEditorAgreggator>().Subscribe(ItemSelectedInDataGrid);

                eventAggregator.GetEvent<OpenHostInWebBrowserAgreggator>().Subscribe(ItemOpenBrowserInDataGrid);

                eventAggregator.GetEvent<ChooseDocumentRootAgreggator>().Subscribe(ChooseDocumentRootForHostInDataGrid);

                eventAggregator.GetEvent<ShowTextInViewerAgreggator>().Subscribe(ShowTextInTextViewer);

                eventAggregator.GetEvent<SelectVirtualHostAggregator>().Subscribe(SelectVirtualHostInHostsPage);

                eventAggregator.GetEvent<OverviewOpenHostInEditorAggregator>().Subscribe(OverviewOpenHostInEditor);

                eventAggregator.GetEvent<AddNewHostAggregator>().Subscribe(ShowAddNewHostWindow);

                eventAggregator.GetEvent<OpenLogAggregator>().Subscribe(OpenLogWindowBasedOnType);

                eventAggregator.GetEvent<SelectViewAggregator>().Subscribe(SelectPageBasedOnType);

                eventAggregator.GetEvent<OpenHostInBrowserAggregator>().Subscribe(OpenSelectedHostInBrowser);

                eventAggregator.GetEvent<AddExtraAggregator>().Subscribe(AddExtraToVirtualHost);

                eventAggregator.GetEvent<OpenUrlInBrowserAggregator>().Subscribe(OpenUrlInBrowser);

                eventAggregator.GetEvent<OpenEmailUrlOnSystemAggreagtor>().Subscribe(OpenEmailUrlOnSytem);

                eventAggregator.GetEvent<ShowDocumentRootShellAggregator>().Subscribe(ShowDocumnetRootInShell);

                eventAggregator.GetEvent<RemoveInstalledPackageAggregator>().Subscribe(RemoveInstalledPackage);

                eventAggregator.GetEvent<OpenExtraAdminInBrowserAggregator>().Subscribe(OpenExtraAdminInBrowser);

                eventAggregator.GetEvent<OpenExtraInBrowserAggregator>().Subscribe(OpenExtraInBrowser);

                eventAggregator.GetEvent<RemoveVirtualhostAgreggator>().Subscribe(RemoveSite);

                eventAggregator.GetEvent<ToggleApacheServerAggregator>().Subscribe(ToggleApacheServerState);

                eventAggregator.GetEvent<ToggleNginxServerAggregator>().Subscribe(ToggleNginxServerState);

                eventAggregator.GetEvent<ToggleMySQLServerAggregator>().Subscribe(ToggleMySQLServerState);

                eventAggregator.GetEvent<ToggleDynDNSServerAggregator>().Subscribe(ToggleDynDNSServerState);

                eventAggregator.GetEvent<ToggleMemcachedServerAggregator>().Subscribe(ToggleMemcachedServerState);

                eventAggregator.GetEvent<ToggleSMTPServerAggregator>().Subscribe(ToggleSMTPServerState);

                eventAggregator.GetEvent<ToggleRedisServerAggregator>().Subscribe(ToggleRedisServerState);

                eventAggregator.GetEvent<AddAliasAggregator>().Subscribe(AddAliasHandler);

                eventAggregator.GetEvent<RemoveAliasAggregator>().Subscribe(RemoveAliasHandler);

                eventAggregator.GetEvent<ChooseEditorRootAggregator>().Subscribe(ChooseEditorRootForHostInDataGrid);

                eventAggregator.GetEvent<ShowEditorRootAggregator>().Subscribe(ShowEditorRootForHostInDataGrid);

                eventAggregator.GetEvent<OpenPhpInfoAggregator>().Subscribe(OpenPHPInfoPageForVirtualHost);

                eventAggregator.GetEvent<AddAssetAggregator>().Subscribe(AddAsset);

                eventAggregator.GetEvent<RemoveAssetAgreggator>().Subscribe(RemoveAsset);

                eventAggregator.GetEvent<OpenWithDefaultTextAppAggregator>().Subscribe(OpenWithDefaultTextApp);

                eventAggregator.GetEvent<OpenWithDefaultImageAppAggregator>().Subscribe(OpenWithDefaultImageApp);

                eventAggregator.GetEvent<OpenWithDefaultPDFAppAggregator>().Subscribe(OpenWithDefaultPDFApp);

                eventAggregator.GetEvent<OpenWithDefaultMovieAppAggregator>().Subscribe(OpenWithDefaultMovieApp);

                eventAggregator.GetEvent<SelectHostInUIEventAggregator>().Subscribe(SelectEventFromClickingHost);

                eventAggregator.GetEvent<RecentHostsCollectionChangedAggregator>().Subscribe(RefreshRecentHosts);

                eventAggregator.GetEvent<RecentVirtualHostSelectionChangedAggregator>().Subscribe(SelectVirtualHostBasedOnRecentHost);

                eventAggregator.GetEvent<OpenMampViewerStoresPagesAggregator>().Subscribe(OpenMampViewerStoresPage);

                eventAggregator.GetEvent<CheckNewHostServerActiveAggregator>().Subscribe(CheckNewHostHasServerActiveGroup);

                eventAggregator.GetEvent<GeneralWorkingStateAggregator>().Subscribe(GeneralWorkingStateChange);

                eventAggregator.GetEvent<DatabaseAddAggregator>().Subscribe(DatabaseAdd);

                eventAggregator.GetEvent<DatabaseRemoveAggregator>().Subscribe(DatabaseRemove);

                eventAggregator.GetEvent<DatabaseAddMapperAggregator>().Subscribe(DatabaseAddToMap);

                eventAggregator.GetEvent<ProcessModeInformationAggreagtor>().Subscribe(ChangeServersRunningMode);

                eventAggregator.GetEvent<CloudSaveAgreggator>().Subscribe(SaveHostOnCloud);

                eventAggregator.GetEvent<CloudLoadAgreggator>().Subscribe(LoadHostFromCloud);

                eventAggregator.GetEvent<CloudDeleteAgreggator>().Subscribe(DeleteHostFromCloud);

                eventAggregator.GetEvent<CloudLoadDesktopAgreggator>().Subscribe(LoadToDesktopFromCloud);

                eventAggregator.GetEvent<CloudSaveDesktopAgreggator>().Subscribe(SaveToDesktopLocally);

                eventAggregator.GetEvent<CloudEncryptionSetAggregator>().Subscribe(SetCloudEncryption);

                eventAggregator.GetEvent<AddNewDatabaseAggregator>().Subscribe(AddDatabaseToHost);

                eventAggregator.GetEvent<CloudActiveChangedAggregator>().Subscribe(ChangedCloudActive);

                eventAggregator.GetEvent<CloudCancelOperationAggregator>().Subscribe(CancelCloudOperation);

                eventAggregator.GetEvent<CloudWorkingVirtualHostAggregator>().Subscribe(ChangedCloudWorkingStatus);

                eventAggregator.GetEvent<ShowCloudChangeNameAggregator>().Subscribe(ShowCloudChangeWindow);

                eventAggregator.GetEvent<ChangeFileNameOnCloudAggregator>().Subscribe(ChangeFileOnCloud);

                eventAggregator.GetEvent<CloudNameChangeUpdatePropsAggregator>().Subscribe(ChangeNamePropertiesUpdate);

                eventAggregator.GetEvent<AddCloudMetadataForHostAggregator>().Subscribe(CheckCloudMetaDataForHost);

                eventAggregator.GetEvent<CloudNewHostMetadataUpdateAggregator>().Subscribe(CheckCloudMetaDataUpdateForNewHost);

                eventAggregator.GetEvent<EnableAllWarningsAggregator>().Subscribe(EnableAllWarnings);

                eventAggregator.GetEvent<CloudEncryptionCloudChangedAggregator>().Subscribe(ChangedEncryptionCloudActive);

                eventAggregator.GetEvent<SetLastTableSelectedStateAggregator>().Subscribe(SetLastTableStateChange);

                // This event is handled by OpenUrlInBrowser, the same handler as
                // OpenUrlInBrowserAggregator above.
                eventAggregator.GetEvent<OpenUrlDefaultBrowserAggregator>().Subscribe(OpenUrlInBrowser);

                eventAggregator.GetEvent<PublishRemoteHostAggregator>().Subscribe(PublishToRemoteHost);

                eventAggregator.GetEvent<ImportRemoteHostAggregator>().Subscribe(ImportRemoteHost);

                eventAggregator.GetEvent<ValidateRemoteCredentialsAggregator>().Subscribe(ValidateRemoteCredentials);

                eventAggregator.GetEvent<DetectRemoteHostAggregator>().Subscribe(DetectRemoteHostPublicFolder);

                eventAggregator.GetEvent<RemoteCopyServerAggregator>().Subscribe(RemoteCopyServerHandler);

                eventAggregator.GetEvent<CancelRemoteOperationAggregator>().Subscribe(CancelRemoteOperation);

                eventAggregator.GetEvent<RemoveDatabaseAggregator>().Subscribe(RemoveDatabaseOnSelectedHost);

                eventAggregator.GetEvent<SnapshotCreateAggregator>().Subscribe(CreateSnapshotOnSelectedHost);

                eventAggregator.GetEvent<SnapshotRestoreAggregator>().Subscribe(RestoreSnapshotOnSelectedHost);

                eventAggregator.GetEvent<GroupCreateAggregator>().Subscribe(CreateGroupOgHosts);

                eventAggregator.GetEvent<GroupUnGroupAggregator>().Subscribe(GroupUnGroup);

                eventAggregator.GetEvent<TrashMoveToAggregator>().Subscribe(MoveToTrash);

                eventAggregator.GetEvent<TrashEmptyAggregator>().Subscribe(EmptyTrash);

                eventAggregator.GetEvent<CheckListDbAggregator>().Subscribe(CheckListDb);

                eventAggregator.GetEvent<ChangeNewDatabaseAggregator>().Subscribe(ChangeEventCurrentUserListDb);

                eventAggregator.GetEvent<ChangePHPVersionByUserAggregator>().Subscribe(ChangePHPVersionByUserHandler);

                eventAggregator.GetEvent<SelectHostInHostsControlAggregator>().Subscribe(ChangeSelectedHostInHostsManagment);

                eventAggregator.GetEvent<WindowsExplorerOpenFolderAggregator>().Subscribe(OpenWindowsExplorerFromFolderPath);

                eventAggregator.GetEvent<SetPHPVersionOnSelectedHostAggregator>().Subscribe(SetPHPVersionOnSelectedHost);

                eventAggregator.GetEvent<OpenLicenseAgreementAggregator>().Subscribe(OpenLicenseAgreement);
                
            }
            #endregion
        }

        /// <summary>
        /// The license file lives under the base install path in its REDIST folder and is opened
        /// through OpenDocumentOnSystemExt.
        /// </summary>
        private void OpenLicenseAgreement()
        {
            var path = Settings.GetBaseMampPath() + @"REDIST\license_mamp_mamppro_en.rtf";
            this.OpenDocumentOnSystemExt(path);
        }

        void SetPHPVersionOnSelectedHost(PHPVersionBundle obj)
        {
            // Without a selected host, the chosen PHP version is dropped. The list's first entry,
            // "Default host", leaves the host without a version of its own.
            if (data.SelectedVirtualHost != null)
            {
                // The match is by reference against the list's first item. Picking that exact
                // entry stores null; any other bundle stores its phpversion string.
                data.SelectedVirtualHost.phpversion = obj == data.PHPVersionListHosts.FirstOrDefault() ? null : obj.phpversion;
                data.DataContextChangedState = true;
            }
        }

        private void OpenWindowsExplorerFromFolderPath(string path)
        {
            // The path goes straight to OpenDocumentOnSystem, so the system chooses what opens it.
            this.OpenDocumentOnSystem(path);
        }

                #region HOST MANAGMENT

        void ChangeSelectedHostInHostsManagment(VirtualHosts host)
        {
            // A selection made in host management goes through the delayed move path instead of
            // being assigned at once.
            ChangeHostHandler(host, MAMPCore.Constants.strcommandMoveHost);
        }


        void ChangeHostHandler(VirtualHosts host, string actionName)
        {
            // Only the move-host command is acted on; any other action name does nothing.
            if (actionName == MAMPCore.Constants.strcommandMoveHost)
            {
                // The 400 ms sleep runs on a pool thread, so the UI thread is not blocked. The
                // continuation then applies the selection.
                Task.Factory.StartNew(() =>
                {
                    // Delay-- Wheeeeew!
                    Thread.Sleep(400);
                }).ContinueWith(cont =>
                {
                    // Invoke at ContextIdle priority queues the assignment behind dispatcher work
                    // of higher priority, such as input and rendering. The assignment runs on the
                    // UI thread, where the bound selection can be changed.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        data.SelectedVirtualHost = host;
                    }));
                });
            }
        }

        /// <summary>
        /// Each PHP version warns only once while lstPhpWarnings holds it. The first time a version
        /// with opcode 1 is chosen, it is recorded and the dialog shows. On a later choice, its
        /// opcode is reset to 0 and nothing is shown.
        /// </summary>
        void ChangePHPVersionByUserHandler()
        {
            _ = Task.Factory.StartNew(() =>
            {
                var phpWarningHandler = new PHPUIWarningInfo();
                // The version checked is the global selection, unless FCGI mode is on and the
                // selected host has its own version. For example, with global "7.4" and host "8.1"
                // in FCGI mode, "8.1" is checked.
                var versionUI = data.PhpVersionSelectedText;
                if (data.IsFCGIModeEnabled && !string.IsNullOrEmpty(data.SelectedVirtualHost.phpversion))
                {
                    versionUI = data.SelectedVirtualHost.phpversion;
                }
                // A null result means there is no information for that version, and the
                // continuation then shows nothing.
                var infoPHPHandler = phpWarningHandler.GetInformationForSelectedVersion(versionUI);

                // info if present
                if(infoPHPHandler != null && infoPHPHandler.opcode == 1)
                {
                    // Need to check warnings
                    if (data.lstPhpWarnings.Contains(infoPHPHandler.phpversion))
                    {
                        // DON'T DO NOTHING JUST UPDATE
                        infoPHPHandler.opcode = 0;
                    }
                    else
                    {
                        // Recording the version here is what suppresses its warning the next time
                        // it is chosen.
                        data.lstPhpWarnings.Add(infoPHPHandler.phpversion);
                    }
                }
                // The result carries opcode 1 only for a first-time warning; every other case
                // reaches the continuation without a dialog.
                return infoPHPHandler;
            }).ContinueWith(cont =>
            {
                // This only has a warning
                if (cont.Result != null && cont.Result.opcode == 1)
                {
                    // The continuation runs on the synchronization context captured when this
                    // method was called, so when it is called from the UI thread, the modal dialog
                    // is created there.
                    var mbw = new MessageBoxPHPIconOk(cont.Result.title, cont.Result.message, cont.Result.url);                   
                    mbw.ShowDialog();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());                       
        }

                #endregion


        /// <summary>
        /// With grant on, the add-host form takes the user currently chosen in the database users
        /// list, with an empty password. With grant off, both fields are cleared. The password is
        /// cleared in both cases.
        /// </summary>
        void ChangeEventCurrentUserListDb()
        {
            if(data.boolDBUsersGrant)
            {
                // copy current selected of the DBUSer dropdown and add to Host panel
                data.AddHostDatabaseUser = data.lstDBUsersText;
                data.AddHostDatabasePassword = null;
            }
            else
            {
                data.AddHostDatabaseUser = null;
                data.AddHostDatabasePassword = null;
            }
        }

        /// <summary>
        /// Resets the database user picker to no selection (index -1, text null) and clears the
        /// add-host user and password fields.
        /// </summary>
        void CheckListDb()
        {
            data.lstDBUsersIndex = -1;
            data.lstDBUsersText = null;
            data.AddHostDatabasePassword = null;
            data.AddHostDatabaseUser = null;
        }
        #region TRASH

        /// <summary>
        /// Trial check first, then every host under the trash folder goes to the removal dialog.
        /// When there is no result, nothing happens.
        /// </summary>
        void EmptyTrash()
        {
            if(TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            // Hosts are found by the trash folder's GUID, MAMPCore.Constants.GUIDTrashHosts.
            var trashhosts = VirtualHostsHelper.GetHostsFromFolder(data.HostsCollection, MAMPCore.Constants.GUIDTrashHosts);

            if(trashhosts != null)
            {
                OpenDialogToRemoveVirtualHost(trashhosts.ToList());
            }
        }

        /// <summary>
        /// Only plain hosts can be trashed. A null argument, any group, or a missing trash group
        /// makes the method return without changes.
        /// </summary>
        void MoveToTrash(VirtualHosts obj)
        {  
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            if (obj == null)
                return;

            if (obj.GroupType != (int)GroupType.Host)
                return;

            // Find the trash 
            var trashhost = data.HostsCollection.SingleOrDefault(x => x.GUID == MAMPCore.Constants.GUIDTrashHosts);

            // From here the host leaves its current place in the tree, takes the trash GUID as its
            // parent and joins the trash group's children. The trash group is then selected
            // through the delayed move path. These steps edit the in-memory tree.
            if (trashhost == null)
                return;

            // don't worry host tree is so small that for each in that case is just fine
            VirtualHostsHelper.RemoveHostHostsTree(data.HostsCollection, obj);

            // Update host
            obj.ParentGUID = MAMPCore.Constants.GUIDTrashHosts;

            // Add Host on trash
            trashhost.Children.Add(obj);

            // This will change trash group and will update the UI with moved host
            if(trashhost != null)
                ChangeHostHandler(trashhost, MAMPCore.Constants.strcommandMoveHost);
        }

        

        #endregion

        #region GROUP

        /// <summary>
        /// The group's children move to the top level of HostsCollection with ParentGUID cleared,
        /// and the group itself is removed. Children are copied to a list first, so removing the
        /// group does not affect the loop. Only a user group is ungrouped: a null entry, a plain
        /// host and the Inactive and Trash groups are ignored.
        /// </summary>
        void GroupUnGroup(VirtualHosts obj)
        {
            if (obj == null || obj.GroupType != (int)GroupType.Group)
                return;

            // Only direct children are moved up; each keeps its own children.
            var uigrouptype = obj.GroupType;

            // Release host
            var hosts = obj.Children.ToList();
           
            // Remove the group
            data.HostsCollection.Remove(obj);

            foreach (var item in hosts)
            {
                item.ParentGUID = null;
                data.HostsCollection.Add(item);
            }

            // With every option false, only the per-host removal runs for the group itself. Its
            // database row, aliases and extras go if it has an id, and it is dropped from the tree
            // and from the recent hosts.
            SavingChangesAfterRemovingALLVirtualHost(new List<VirtualHosts>() {obj }, false, false, false, false, false);
        }

        #endregion

        #region HOSTS AND EXTRAS IN THE HOSTS LIST

        /// <summary>
        /// Opens the host in the editor: the host becomes the selected one, whose files the editor
        /// page shows.
        /// </summary>
        private void ItemSelectedInDataGrid(VirtualHosts host)
        {
            if (host == null)
                return;

            data.SelectedVirtualHost = host;
            NavigationManager.NavigateToPage(PageSelect.Editor);
        }

        /// <summary>
        /// Opens the host's address, on the web server that serves it, in the default browser.
        /// </summary>
        private void ItemOpenBrowserInDataGrid(VirtualHosts host)
        {
            if (host == null)
                return;

            // The link combines the global Apache, SSL and Nginx ports with the host's server
            // name, SSL flag, IP and Nginx flag. The host's fields decide which port is used.
            OpenDocumentOnSystem(NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, host.servername, host.sslenabled, host.hostip, host.nginxserver, data.NginxPort, data.NginxSSLport));
        }

        private void ChooseDocumentRootForHostInDataGrid(VirtualHosts host)
        {
            if (host == null)
                return;

            ShowFolderSelectionDialog(host, false);
        }

        /// <summary>
        /// Opens the extras installer for the host. Unsaved changes are saved first (without a
        /// restart); the installer then opens when the configuration is written (StartConfigurator).
        /// </summary>
        private void AddExtraToVirtualHost(VirtualHosts host)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            if (host == null)
                return;

            // A host with id 0 has no database row yet, so it is saved first, like any pending
            // change. The installer callback and host are stored in fields for the save to pick
            // up, and this call returns without opening the installer.
            if (data.SavingIsEnabled || host.id == 0)
            {
                handlerSaveBeforeExtraAdding = OpenExtrasInstallerForHost;
                hostBeforeExtraAdding = host;
                ApplyChangesAndRestartServers(null, null, false);
                return;
            }

            OpenExtrasInstallerForHost(host);
        }

        private void OpenExtrasInstallerForHost(VirtualHosts host)
        {
            // Clearing the stored pair keeps a later save from opening the installer again.
            handlerSaveBeforeExtraAdding = null;
            hostBeforeExtraAdding = null;

            // The installer reads its action, target host and selection from the model, so these
            // are set before it is created.
            data.actionInstaller = EnumExtrasAction.install;
            data.hostToBeInstalled = host;
            data.SelectedVirtualHost = host;
            ShowExtrasInstaller();
        }

        /// <summary>
        /// Opens the extras installer to remove an installed extra from the host that holds it.
        /// </summary>
        private void RemoveInstalledPackage(PackageInstalled package)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            if (package == null)
                return;

            // The package's host is looked up by id across the whole tree. When no host matches,
            // the selected host is used instead.
            var host = VirtualHostsHelper.GetFlatVirtualHostList(data.HostsCollection, true).FirstOrDefault(x => x.id == package.virtualhostid) ?? data.SelectedVirtualHost;

            data.actionInstaller = EnumExtrasAction.remove;
            data.singleSelectionPackage = package;
            data.hostToBeInstalled = host;
            ShowExtrasInstaller();
        }

        private void ShowExtrasInstaller()
        {
            // The installer gets the model, the aggregator and this window's WordPress-metadata
            // and database-check callbacks. It opens as a fixed-size 624×350 modal dialog, and
            // ShowDialog blocks until it closes.
            ExtrasInstaller installer = new ExtrasInstaller(data, eventAggregator, useTestExtras, mysqlDataWatcher,
                this.GenerateWpDbMetaData,
                this.CheckDatabase)
            {
                Owner = this,
                ResizeMode = ResizeMode.NoResize,
                Width = 624,
                Height = 350
            };
            installer.ShowDialog();
        }

        private void OpenExtraAdminInBrowser(PackageInstalled package)
        {
            // A null package or an empty admin URL is ignored.
            if (package != null && !string.IsNullOrEmpty(package.adminUrlString))
            {
                OpenDocumentOnSystem(package.adminUrlString);
            }
        }

        private void OpenExtraInBrowser(PackageInstalled package)
        {
            if (package != null && !string.IsNullOrEmpty(package.openInBrowserUrlString))
            {
                OpenDocumentOnSystem(package.openInBrowserUrlString);
            }
        }

        /// <summary>
        /// Opens the window that adds a host; it saves through ApplyChangesAndRestartServers.
        /// </summary>
        private void ShowAddNewHostWindow()
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            // The add-host window gets this window's callbacks for certificate creation, saving
            // and restarting, post-install work and database checks, so those steps run in this
            // class's code.
            var window = new AddVirtualHost(data, log, eventAggregator, mysqlDataWatcher, CreateSSLCertificateForHost,
                ApplyChangesAndRestartServers, AfterInstallHandler, GenerateWpDbMetaData, CheckDatabase)
            {
                Owner = this
            };
            window.ShowDialog();
        }

        private void CreateSSLCertificateForHost(VirtualHosts host)
        {
            // Modal certificate window for the given host, owned by this window.
            var window = new SSLCreateCertificateWindow(host) { Owner = this };
            window.ShowDialog();
        }

        /// <summary>
        /// Shown instead of an action that the trial does not allow (TemplateChecker.DoISkip).
        /// </summary>
        private void ShowSkipWindow()
        {
            // Modal window owned by this window. The blocked action is not retried after it
            // closes.
            var window = new BuyMampPro { Owner = this };
            window.ShowDialog();
        }

        /// <summary>
        /// The extras installer's callback after it removed the extras of several hosts (or when a
        /// group is dissolved): with the user's choices, each host's document root, database
        /// mappings, cloud copy and snapshots go, then the host itself (its row and tree entry).
        /// </summary>
        private void SavingChangesAfterRemovingALLVirtualHost(List<VirtualHosts> hosts, bool removeMappedDatabases, bool deleteDatabase, bool deleteAllFiles, bool removeCloud, bool removeSnapshots)
        {
            // The loop runs over a copy of the list, so changes to the caller's list during
            // removal do not break the enumeration.
            foreach (var host in hosts.ToList())
            {
                // Files are deleted only for plain hosts, not groups. A failure is logged with its
                // inner exceptions, and the rest of the removal still runs.
                if (deleteAllFiles && host.GroupType == (int)GroupType.Host)
                {
                    try
                    {
                        FileManager.RemoveDirectory(host.documentroot);
                    }
                    catch (Exception err)
                    {
                        log.Add2Log("E", "Could not remove document root " + host.documentroot);
                        log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(err));
                    }
                }

                if (removeMappedDatabases)
                {
                    // The matching mappings are copied to a list first, because removing items
                    // from a collection while enumerating it would throw.
                    foreach (var mapper in data.DatabasesMapperCollection.Where(x => x.guid_virtualhost == host.GUID).ToList())
                    {
                        data.DatabasesMapperCollection.Remove(mapper);
                    }
                }

                if (removeCloud && !string.IsNullOrEmpty(host.cloudFileId))
                {
                    // Publishing hands the cloud deletion to DeleteHostFromCloud, the subscriber
                    // of this event. It is attempted only when the host has a cloud file id.
                    eventAggregator.GetEvent<CloudDeleteAgreggator>().Publish(host);
                }

                if (removeSnapshots)
                {
                    // The folder is the user snapshot folder plus the server name and a backslash,
                    // for example "<snapshot folder>site.test\" for a host named site.test.
                    FileManager.DeleteDirectory(Settings.GetCurrentUserSnapshotFolder() + host.servername + @"\");
                }

                // The host record itself is removed last, after its files and related data.
                SavingChangesAfterRemovingVirtualHost(host);
            }
        }

        /// <summary>
        /// Removes a host from the settings database (its aliases and extras first) and from the
        /// hosts tree. A host with id 0 was never saved and only leaves the tree.
        /// </summary>
        private void SavingChangesAfterRemovingVirtualHost(object sender)
        {
            // The argument is typed object; anything that is not a VirtualHosts is ignored.
            VirtualHosts host = sender as VirtualHosts;
            if (host != null)
            {
                // A host with id 0 has no rows to delete, so only the tree and recent-list steps
                // run.
                if (host.id != 0)
                {
                    // A fresh context is used for this removal and disposed at the end of the
                    // block.
                    using (var model = new MAMPCore.Model.Model())
                    {
                        // Aliases and extras are removed before the host row, each looked up by
                        // id. An id not found in the database is skipped.
                        foreach (var alias in host.VirtualHostServerAliases)
                        {
                            var alias2Remove = model.VirtualHostServerAlias.SingleOrDefault(a => a.id == alias.id);
                            if (alias2Remove != null)
                                model.VirtualHostServerAlias.Remove(alias2Remove);
                        }

                        foreach (var pack in host.installedPackages)
                        {
                            var packRemove = model.PackageInstalled.SingleOrDefault(a => a.id == pack.id);
                            if (packRemove != null)
                                model.PackageInstalled.Remove(packRemove);
                        }

                        var host2Remove = model.VirtualHosts.SingleOrDefault(b => b.id == host.id);
                        if (host2Remove != null)
                            model.VirtualHosts.Remove(host2Remove);
                        SaveContext(model, data);
                    }
                }

                // The hosts tree is bound to the UI, so it changes on the UI thread.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    // The host leaves the tree and the recent list first. The publish then lets
                    // RefreshRecentHosts, the subscriber of this event, rebuild its view.
                    VirtualHostsHelper.RemoveHostHostsTree(data.HostsCollection, host);
                    RecentHostsManager.RemoveFromRecent(data.RecentHostsCollection, host);
                    eventAggregator.GetEvent<RecentHostsCollectionChangedAggregator>().Publish();
                }));
            }
        }

        #endregion
    }
}
