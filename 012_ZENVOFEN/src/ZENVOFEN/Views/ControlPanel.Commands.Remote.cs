/*
 * Handles the control panel's commands for virtual hosts: creating group entries, packing and
 * restoring snapshots, deleting and mapping databases, running remote publish, import, verify and
 * detect jobs, and updating cloud metadata, renames and cancellation. Each of the four remote
 * handlers follows the same sequence: skip check, optional Shift-held temp-folder flag, flyout
 * caption, flyout opened, prechecks, then a background task that creates the shared
 * cancelTokenSrcRemoteOperation and a RemoteOperations object wired to callbacks in this class.
 * Callbacks that can arrive from worker threads, such as CloseGeneralWindow, UpdatePublicUrl and
 * CloudOperationSaveHostAfter, use Dispatcher.Invoke to change the shared data object on the UI
 * thread.
 */
using Infrastructure.Services;
using Logger;
using MahApps.Metro.Controls;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using ZENVOFEN.Utility;
using ZENVOFEN.Windows;
using Microsoft.Win32;
using Prism.Events;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Adds a group entry (GroupType 1) to HostsCollection with a generated name, a fresh GUID
        /// and a document root of the base path plus "htdocs". The obj argument is not read.
        /// </summary>
        private void CreateGroupOgHosts(VirtualHosts obj)
        {

            // NewFolderName is given the current HostsCollection, so the generated name depends on
            // the hosts already present.
            var tempname = MAMPCore.Helpers.VirtualHostsHelper.NewFolderName(data.HostsCollection);

            VirtualHosts vh = new VirtualHosts()
            {
                servername = tempname,
                GroupType = 1,
                GUID = Guid.NewGuid().ToString(),
                documentroot = Settings.GetBaseMampPath() + "htdocs",
                ExecCGI = true,
                Includes = true,
                Indexes = true
            };

            // The entry is only added to the in-memory collection; nothing is saved or restarted
            // here.
            data.HostsCollection.Add(vh);
        }

        /// <summary>
        /// Sets the running flag on obj, but the snapshot is packed from data.SelectedVirtualHost
        /// and uses that host's CancelTokenSource.
        /// </summary>
        private void CreateSnapshotOnSelectedHost(VirtualHosts obj)
        {
            // This flag is cleared again only through CloseGeneralWindow, which SnapshotOperations
            // receives as a callback.
            obj.IsSnapshotRunning = true;
            SnapshotOperations snap = new SnapshotOperations(log, data, data.SelectedVirtualHost, CloudLayerChangeState, CloudLayerSetMessage, PostProgressInit, PostProgressChange, SaveAndRestartAfterSnapshotRestore, eventAggregator, data.SelectedVirtualHost.CancelTokenSource, CloseGeneralWindow);
            // The MySQL port and password come from the shared data object, so the dump uses the
            // current local server settings.
            snap.PackFolder(data.SelectedVirtualHost, data.mysqlport, data.mysqlpassword, false);            
        }

        /// <summary>
        /// Builds the snapshot worker before asking for a file. The unpack runs only when
        /// GetFileNameForUnshapshot returns a non-null path.
        /// </summary>
        private void RestoreSnapshotOnSelectedHost(VirtualHosts obj)
        {            
            SnapshotOperations snap = new SnapshotOperations(log, data, obj, CloudLayerChangeState, CloudLayerSetMessage, PostProgressInit, PostProgressChange, SaveAndRestartAfterSnapshotRestore, eventAggregator, data.SelectedVirtualHost.CancelTokenSource, CloseGeneralWindow);
            var file = GetFileNameForUnshapshot(data.SelectedVirtualHost);
            if (file != null)
            {
                snap.UnpackSnapshot(data.SelectedVirtualHost, file, data.mysqlport, data.mysqlpassword);
            }
            else
            {
                // With no file, this calls the same completion callback SnapshotOperations uses,
                // with an empty message, so IsSnapshotRunning on obj ends false.
                CloseGeneralWindow(obj, string.Empty);
            }
        }

        /// <summary>
        /// Completion callback for snapshot work. The message argument is ignored.
        /// Dispatcher.Invoke runs the flag reset on the UI thread and blocks the caller until it
        /// finishes, so worker threads can call it safely.
        /// </summary>
        private void CloseGeneralWindow(VirtualHosts obj, string instr)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                obj.IsSnapshotRunning = false;
            }));
        }

        /// <summary>
        /// Guards run in this order: template skip, null database, unsaved changes, no selected
        /// host, confirmation. Only an OK answer to the final dialog reaches the log entry and
        /// RemoveDatabaseFromLocalMySQL.
        /// </summary>
        private void RemoveDatabaseOnSelectedHost(Databases obj)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            if (obj != null)
            {
                //Just to make sure there is no need of saving...
                if (data.SavingIsEnabled)
                {
                    MessageBox.Show(Application.Current.MainWindow, "Please save before deleting database.", "Save",MessageBoxButton.OK,MessageBoxImage.Warning);
                    return;
                }

                if(data.SelectedVirtualHost == null)
                {
                    MessageBox.Show(Application.Current.MainWindow, "Please select virtual host before deleting database.", "Delete database", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //Ask again for removing database
                if(MessageBox.Show(Application.Current.MainWindow, "Do you really want to delete the database '" + obj.name + "'?\nThis can not be undone.","Delete database", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    // Cancel or closing the dialog skips this block, so nothing is logged or
                    // removed.
                    log.Add2Log("I", "Removing database " + obj.name);
                    RemoveDatabaseFromLocalMySQL(obj);
                }
            }
        }

        /// <summary>
        /// cancelTokenSrcRemoteOperation is assigned only inside the background tasks started by
        /// the remote handlers. Before any remote job has started, it is null and this only logs an
        /// error.
        /// </summary>
        private void CancelRemoteOperation()
        {
            if(cancelTokenSrcRemoteOperation == null)
            {
                log.Add2Log("E", "Cancellation token is null?");
                return;
            }

            // The flyout message is posted before Cancel, so the user sees the request even if the
            // worker reacts immediately.
            HandleFlyOutMessageDetail("Cancellation requested...");

            // Cancel signals the source given to RemoteOperations. Stopping the work depends on
            // that object observing the token.
            cancelTokenSrcRemoteOperation.Cancel();
        }

        /// <summary>
        /// Copies every remote connection field (URL, protocol, SSH/FTP-style credentials, path,
        /// port and the remote MySQL settings) from obj onto the selected host. Both must be
        /// non-null or nothing changes.
        /// </summary>
        private void RemoteCopyServerHandler(VirtualHosts obj)
        {
            if(obj != null && data.SelectedVirtualHost != null)
            {
                data.SelectedVirtualHost.publicUrl = obj.publicUrl;
                data.SelectedVirtualHost.protocolType = obj.protocolType;

                data.SelectedVirtualHost.remoteMySQLDBhost = obj.remoteMySQLDBhost;
                data.SelectedVirtualHost.remoteMySQLDBname = obj.remoteMySQLDBname;
                data.SelectedVirtualHost.remoteMySqlPassword = obj.remoteMySqlPassword;
                data.SelectedVirtualHost.remoteMySqlUsername = obj.remoteMySqlUsername;
                data.SelectedVirtualHost.remotePassword = obj.remotePassword;
                data.SelectedVirtualHost.remotePath = obj.remotePath;
                data.SelectedVirtualHost.remotePort = obj.remotePort;
                data.SelectedVirtualHost.remoteServer = obj.remoteServer;
                data.SelectedVirtualHost.remoteUsername = obj.remoteUsername;
                // Marks the data as changed so the copied settings are treated as unsaved edits.
                data.DataContextChangedState = true;
            }
        }

        /// <summary>
        /// Uses Dispatcher.Invoke so worker tasks and UI handlers can both open or close the remote
        /// flyout.
        /// </summary>
        private void HandleFlyoutVisibility(bool visible)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                RemoteFlyout.IsOpen = visible;
            }));
        }
        
        private bool DoPreRemoteOperationChecks(VirtualHosts host, bool checkDatabases)
        {
            if(checkDatabases)
            {
                // Databases can belong to a host directly (virtualhostguid) or through mapper
                // entries (guid_virtualhost). Both sources are counted.
                var databasesuc = data.DatabasesCollection.Where(x => x.virtualhostguid == host.GUID).ToList();
                var databasesmapper = data.DatabasesMapperCollection.Where(x => x.guid_virtualhost == host.GUID).ToList();

                // The prompt appears only when both lists are empty. Answering Yes continues to
                // the remaining checks.
                if(databasesuc.Count <= 0 && databasesmapper.Count <= 0)
                {
                    if (MessageBox.Show(Application.Current.MainWindow, "MAMP PRO detected there are no databases mapped on this virtual host. There should be at least one database mapped for remote operation. Would you like to continue?", "Databases", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        return false;
                }
            }

            if (string.IsNullOrEmpty(host.publicUrl))
            {
                MessageBox.Show(Application.Current.MainWindow, "The Public URL you provided is not valid. Please provide valid Public URL that can be accessed.", "Public URL", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if(!host.publicUrl.StartsWith("http://") && !host.publicUrl.StartsWith("https://"))
            {
                MessageBox.Show(Application.Current.MainWindow, "The Public URL must start with http:// or https://. Please correct Public URL and try again.","Public URL", MessageBoxButton.OK,MessageBoxImage.Warning);
                return false;
            }

            // Accepts only the valid TCP port range 1–65535.
            if(host.remotePort < 1 || host.remotePort > 65535)
            {
                MessageBox.Show(Application.Current.MainWindow, "The remote port you provided is not valid. Please provide valid remote port that can be used.", "Remote port", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if(string.IsNullOrEmpty(host.remoteServer))
            {
                MessageBox.Show(Application.Current.MainWindow, "The remote server you provided is not valid. Please provide valid remote server that can be used.", "Credentials", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if(string.IsNullOrEmpty(host.remoteUsername) || string.IsNullOrEmpty(host.remotePassword))
            {
                MessageBox.Show(Application.Current.MainWindow, "The username or password you provided is not valid. Please provide valid username and password that can be used.", "Credentials", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // All four remote MySQL fields must be non-empty, even when checkDatabases is false.
            if (string.IsNullOrEmpty(host.remoteMySqlUsername) || string.IsNullOrEmpty(host.remoteMySqlPassword) || string.IsNullOrEmpty(host.remoteMySQLDBname) || string.IsNullOrEmpty(host.remoteMySQLDBhost))
            {
                MessageBox.Show(Application.Current.MainWindow, "There seems to be something wrong with the MySQL information you entered. Please make sure that the MySQL server name, the database name, the user name and the password are correct.", "MySQL remote", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            log.Add2Log("I", "Remote operation prechecks ok.");

            return true;
        }

        /// <summary>
        /// Opens the flyout before the prechecks so the caption is visible, and hides it again if
        /// they fail. Database mapping is not checked, temp folders are never preserved, and the
        /// worker runs script mode 3.
        /// </summary>
        private void DetectRemoteHostPublicFolder(VirtualHosts mainHost)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            if (mainHost != null)
            {
                data.RemoteMessagesCaption = "Detect remote public folder...";
                data.RemoteMessagesDetails = "Doing detection...";
                HandleFlyoutVisibility(true);

                if(!DoPreRemoteOperationChecks(mainHost, false))
                {
                    HandleFlyoutVisibility(false);
                    log.Add2Log("E", "Aborted remote operation due to operation check.");
                    return;
                }

                // The token source is created inside the task, so CancelRemoteOperation can reach
                // this job only after the task has started.
                Task.Factory.StartNew(() =>
                {
                    cancelTokenSrcRemoteOperation = new CancellationTokenSource();
                    RemoteOperations remop = new RemoteOperations(data, log, mainHost, ExecutedDatabaseMapping, HandleRemotePostOperations, HandleFlyOutMessageDetail, cancelTokenSrcRemoteOperation, OpenDocumentOnSystem, RemoteInitOperationProgress, RemoteOperationProgressChange, false, UpdatePublicUrl);
                    remop.DownloadCurrentVersionRemoteScripts(3);
                });
            }
        }

        /// <summary>
        /// Callback from RemoteOperations. It stores newpath in remotePath (not publicUrl), marks
        /// the data changed and refreshes the remote account view, all on the UI thread.
        /// </summary>
        private void UpdatePublicUrl(VirtualHosts obj, string newpath)
        {
            if(obj != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    obj.remotePath = newpath;
                    data.DataContextChangedState = true;
                    ShowRemoteAccount();
                }));                
            }
        }

        /// <summary>
        /// Same sequence as detection, but it honours the Shift modifier and runs script mode 2.
        /// Database mapping is not checked.
        /// </summary>
        private void ValidateRemoteCredentials(VirtualHosts mainHost)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            var preserveTempFolders = false;

            // The modifiers are read when the handler runs. The bitwise test also accepts Shift
            // combined with Ctrl or Alt.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                log.AddToLog("I", "Preserving temp folders for remote operation.");
                preserveTempFolders = true;
            }

            if (mainHost != null)
            {                
                data.RemoteMessagesCaption = "Verify credentials...";
                data.RemoteMessagesDetails = "Doing verify...";              
                HandleFlyoutVisibility(true);

                if (!DoPreRemoteOperationChecks(mainHost, false))
                {
                    HandleFlyoutVisibility(false);
                    log.Add2Log("E", "Aborted remote operation due to operation check.");
                    return;
                }
                
                Task.Factory.StartNew(() =>
                {
                    cancelTokenSrcRemoteOperation = new CancellationTokenSource();
                    RemoteOperations remop = new RemoteOperations(data, log, mainHost, ExecutedDatabaseMapping, HandleRemotePostOperations, HandleFlyOutMessageDetail, cancelTokenSrcRemoteOperation, OpenDocumentOnSystem, RemoteInitOperationProgress, RemoteOperationProgressChange, preserveTempFolders, UpdatePublicUrl);
                    remop.DownloadCurrentVersionRemoteScripts(2);
                }).ContinueWith(cont =>
                {
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Same sequence as verification, but the prechecks include the database-mapping prompt and
        /// the worker runs script mode 1.
        /// </summary>
        private void ImportRemoteHost(VirtualHosts mainHost)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            var preserveTempFolders = false;

            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                log.AddToLog("I", "Preserving temp folders for remote operation.");
                preserveTempFolders = true;
            }

            if (mainHost != null)
            {
                data.RemoteMessagesCaption = "Import from remote host...";
                data.RemoteMessagesDetails = "Doing import...";
                HandleFlyoutVisibility(true);

                if (!DoPreRemoteOperationChecks(mainHost, true))
                {
                    HandleFlyoutVisibility(false);
                    log.Add2Log("E", "Aborted remote operation due to operation check.");
                    return;
                }

                Task.Factory.StartNew(() =>
                {
                    cancelTokenSrcRemoteOperation = new CancellationTokenSource();
                    RemoteOperations remop = new RemoteOperations(data, log, mainHost, ExecutedDatabaseMapping, HandleRemotePostOperations, HandleFlyOutMessageDetail, cancelTokenSrcRemoteOperation, OpenDocumentOnSystem, RemoteInitOperationProgress, RemoteOperationProgressChange, preserveTempFolders, UpdatePublicUrl);
                    remop.DownloadCurrentVersionRemoteScripts(1);
                }).ContinueWith(cont =>
                {
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Same sequence as import, including the database-mapping prompt, with script mode 0.
        /// </summary>
        private void PublishToRemoteHost(VirtualHosts mainHost)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            var preserveTempFolders = false;

            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                log.AddToLog("I", "Preserving temp folders for remote operation.");
                preserveTempFolders = true;
            }

            if (mainHost != null)
            {
                data.RemoteMessagesCaption = "Publish to remote host...";
                data.RemoteMessagesDetails = "Doing publish...";
                HandleFlyoutVisibility(true);

                if (!DoPreRemoteOperationChecks(mainHost, true))
                {
                    HandleFlyoutVisibility(false);
                    log.Add2Log("E", "Aborted remote operation due to operation check.");
                    return;
                }
                
                Task.Factory.StartNew(() =>
                {
                    cancelTokenSrcRemoteOperation = new CancellationTokenSource();
                    RemoteOperations remop = new RemoteOperations(data, log, mainHost, ExecutedDatabaseMapping, HandleRemotePostOperations, HandleFlyOutMessageDetail, cancelTokenSrcRemoteOperation, OpenDocumentOnSystem, RemoteInitOperationProgress, RemoteOperationProgressChange, preserveTempFolders, UpdatePublicUrl);
                    remop.DownloadCurrentVersionRemoteScripts(0);
                }).ContinueWith(cont =>
                {
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Stores the last checked state of the table for later use through the shared data object.
        /// </summary>
        private void SetLastTableStateChange(bool obj)
        {
            data.SetTableIsCheckedLastState = obj;
        }

        /// <summary>
        /// Turning on cloud encryption with no stored key opens the key setup through
        /// SetCloudEncryption. An existing key leaves the setup untouched.
        /// </summary>
        private void ChangedEncryptionCloudActive()
        {
            if (data.IsCloudEncrypted && data.IsCloudEncrypted && string.IsNullOrEmpty(data.CloudEncryptionKey))
            {
                SetCloudEncryption();
            }
        }

        /// <summary>
        /// After a Yes answer, only DisableCloudNewWarning is reset. No other "Don't ask again"
        /// flag is touched here.
        /// </summary>
        private void EnableAllWarnings()
        {
            if (MessageBox.Show(Application.Current.MainWindow, "Are you sure you want to reset all \"Don't ask again\" warnings?", "Reset warnings", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                data.DisableCloudNewWarning = false;

                MessageBox.Show(Application.Current.MainWindow, "Warning message boxes were reset to visible state.", "Reset warnings", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Copies the cloud file id received for a new host onto that host object, on the UI
        /// thread.
        /// </summary>
        private void CheckCloudMetaDataUpdateForNewHost(CloudChangeData obj)
        {
            if(obj != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    obj.host.cloudFileId = obj.cloudFileId;
                }));             
            }
        }

        /// <summary>
        /// ActivateCloud is read inside the background task, so the value at run time decides
        /// whether the metadata check happens.
        /// </summary>
        private void CheckCloudMetaDataForHost(VirtualHosts host)
        {
            if (host != null)
            {
                Task.Factory.StartNew(() => {
                    if (data.ActivateCloud)
                    {
                        CloudOperations cloudoperations = new CloudOperations(log, data, host, CloudLayerChangeState, CloudLayerSetMessage, PostProgressInit, PostProgressChange, PostMessageHandler, SaveMetaData, MessageCloudChanges, eventAggregator, null, null);
                        cloudoperations.CloudCheckForSpecificHostMetaData(host, true);
                    }
                });   
            }
        }

        /// <summary>
        /// Records the pending cloud name and flags the change. ChangeFileOnCloud later reads
        /// CloudNameForChangedHost, and CloudOperationSaveHostAfter clears both on success.
        /// </summary>
        private void ChangeNamePropertiesUpdate(CloudChangeData obj)
        {
            if(obj != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    obj.host.CloudNameForChangedHost = obj.newName;
                    obj.host.CloudNameChange = true;
                }));
            }          
        }

        /// <summary>
        /// Sets IsCloudWorking before starting the rename. The completion handler resets it.
        /// </summary>
        private void ChangeFileOnCloud(VirtualHosts host)
        {
            CloudOperations cloudops = new CloudOperations(log, data, host, CloudLayerChangeState, CloudLayerSetMessage, PostProgressInit, PostProgressChange, PostMessageHandler, SaveMetaData, MessageCloudChanges, eventAggregator, null, null);
            
            data.IsCloudWorking = true;

            // The handler must be assigned before ChangeFileOnCloud runs, or the completion would
            // not reach CloudOperationSaveHostAfter.
            cloudops.handlerAfterCloudNameChange = CloudOperationSaveHostAfter;

            // Passes the current server name, the pending cloud name and the GUID that the
            // completion uses to find the host again.
            cloudops.ChangeFileOnCloud(host.servername, host.CloudNameForChangedHost, host.GUID);
        }

        /// <summary>
        /// Completion for a cloud rename, run on the UI thread. IsCloudWorking is reset to false
        /// whether the rename succeeded, failed or arrived without a GUID.
        /// </summary>
        private void CloudOperationSaveHostAfter(string GUID, bool operationok)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if(GUID != null)
                {
                    if(operationok)
                    {
                        // SingleOrDefault expects at most one host per GUID and throws if several
                        // match.
                        var foundhost = data.HostsCollection.SingleOrDefault(x => x.GUID == GUID);
                        foundhost.CloudNameChange = false;
                        foundhost.CloudNameForChangedHost = null;
                        foundhost.LocalServerNameChanged = false;                        
                    }
                    else
                    {
                        log.Add2Log("E", "Error in change of file name on Cloud with GUID " + GUID);                        
                    }
                }
                else
                {
                    log.Add2Log("E", "Error in change of file name on Cloud, GUID is null?");
                }

                data.IsCloudWorking = false;
            }));
        }

        /// <summary>
        /// ShowDialog blocks until the rename window closes. The window receives eventAggregator to
        /// publish its result.
        /// </summary>
        private void ShowCloudChangeWindow(VirtualHosts obj)
        {                        
            MessageBoxCloudChangeNameWindow mw = new MessageBoxCloudChangeNameWindow(obj, eventAggregator);
            mw.ShowDialog();
        }

        /// <summary>
        /// Aggregates per-host state. For example, with three hosts of which one has IsCloudWorking
        /// true, the global flag becomes true. It becomes false only when none are working.
        /// </summary>
        private void ChangedCloudWorkingStatus()
        {
           if(data.HostsCollection.Where(x => x.IsCloudWorking == true).ToList().Count > 0)
            {
                data.IsCloudWorking = true;
            }
           else
            {
                data.IsCloudWorking = false;
            }
        }

        /// <summary>
        /// Links a database to the selected host, which must be non-null. A database that already
        /// belongs directly to the selected host is left alone. Otherwise a mapper entry is added
        /// if missing, and the database is added to the host's list unless it is marked IsNewHost.
        /// </summary>
        private void DatabaseAddToMap(Databases obj)
        {
            if(data.DatabasesCollection.Where(y => y.virtualhostguid == data.SelectedVirtualHost.GUID && y.GUID == obj.GUID).ToList().Count > 0)
            {
                //No need to add database to map, is already there...
                return;
            }

            // An unowned database is mapped to the selected host. An owned one is mapped to its
            // own host's GUID. For example, database D owned by host B while A is selected gives
            // mapper (D, B), and D still joins A's list.
            if (obj.virtualhostguid == null)
            {
                // SingleOrDefault guards against duplicate mapper rows, and it throws if
                // duplicates already exist.
                if (data.DatabasesMapperCollection.SingleOrDefault(x => x.guid_database == obj.GUID && x.guid_virtualhost == data.SelectedVirtualHost.GUID) == null)
                {
                    DatabasesMapper dmp = new DatabasesMapper();

                    dmp.guid_database = obj.GUID;

                    dmp.guid_virtualhost = data.SelectedVirtualHost.GUID;

                    data.DatabasesMapperCollection.Add(dmp);
                }

                // The GUID check keeps the host's database list free of duplicates.
                if (!obj.IsNewHost && data.SelectedVirtualHost.VirtualHostDatabases.Where(z => z.GUID == obj.GUID).ToList().Count == 0)
                {
                    data.SelectedVirtualHost.VirtualHostDatabases.Add(obj);
                }
            }
            else
            {
                if (data.DatabasesMapperCollection.SingleOrDefault(x => x.guid_database == obj.GUID && x.guid_virtualhost == obj.virtualhostguid) == null)
                {
                    DatabasesMapper dmp = new DatabasesMapper();

                    dmp.guid_database = obj.GUID;

                    dmp.guid_virtualhost = obj.virtualhostguid;

                    data.DatabasesMapperCollection.Add(dmp);
                }

                if (!obj.IsNewHost && data.SelectedVirtualHost.VirtualHostDatabases.Where(z => z.GUID == obj.GUID).ToList().Count == 0)
                {
                    data.SelectedVirtualHost.VirtualHostDatabases.Add(obj);
                }
            }
        }

        /// <summary>
        /// Sets the global cancel flag, which is not reset here. It then cancels only the selected
        /// host's token source; other hosts' operations keep their own sources.
        /// </summary>
        private void CancelCloudOperation()
        {
            data.CloudCancelOperation = true;
           
            if(data.SelectedVirtualHost != null)
            {
                //Cancel any operation on selected host
                var cnTokenSrc = data.SelectedVirtualHost.CancelTokenSource;

                if (cnTokenSrc != null)
                {
                    cnTokenSrc.Cancel();
                }
            }
        }

        /// <summary>
        /// Marshals to the UI thread and assigns ActivateCloud only when the value differs, so an
        /// unchanged status does not set the property again.
        /// </summary>
        private void ChangeActivateCloudOnUI(Boolean status)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {               
                if (data.ActivateCloud != status)
                {
                    data.ActivateCloud = status;
                }
            }));            
        }
    }
}
