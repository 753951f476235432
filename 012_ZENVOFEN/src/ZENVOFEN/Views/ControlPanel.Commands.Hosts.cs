/*
 * Handles the control panel's host commands: cloud login and sync for virtual hosts, adding
 * databases, server aliases, assets, opening files with configured apps, removing hosts and
 * choosing document roots. The methods read and write the shared data view model, whose properties
 * drive the UI, and many begin with TemplateChecker.DoISkip and show a skip window instead of
 * acting. Cloud work goes through CloudOperations, built with this window's callbacks, and
 * continuations that change data are scheduled on the UI synchronization context. Host removal
 * hands the work to an ExtrasInstaller dialog after storing the action, the target and a callback
 * in data, and edits that need saving set data.DataContextChangedState.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Infrastructure;
using Infrastructure.Services;
using Infrastructure.Utility;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using ZENVOFEN.Utility;
using ZENVOFEN.ViewModels;
using ZENVOFEN.Windows;
using Microsoft.Win32;
using Prism.Events;
using Dropbox.Api;
using System.Collections.Generic;

namespace ZENVOFEN.Views
{
    /// <summary>
    ///     Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        #region Methods

        /// <summary>
        /// Reacts to the cloud switch in data.ActivateCloud. When it is on, the method logs in
        /// through CloudOperations for the selected host. When it is off, it removes the stored
        /// token file and clears the token held by CloudOperations.
        /// </summary>
        private void ChangedCloudActive()
        {
            if (this.data.ActivateCloud)
            {                
                // The delegates send CloudOperations' state changes, messages, progress start and
                // progress updates, requests, metadata saves and change reports back to this
                // window; the last one lets it change the cloud switch shown on the UI.
                CloudOperations cloudOperations = new CloudOperations(log, data, this.data.SelectedVirtualHost,
                    new NetworkHelper.HandleCloudLayerChangeState(CloudLayerChangeState),
                    new NetworkHelper.HandleCloudLayerSetMessage(CloudLayerSetMessage),
                    new NetworkHelper.HandleCloudProgress(PostProgressInit),
                    new NetworkHelper.HandleCloudProgress(PostProgressChange),
                    new NetworkHelper.HandleRequest(PostMessageHandler),
                    new CloudOperations.HandleSaveMetaData(SaveMetaData),
                    new CloudOperations.HandleShowChanges(MessageCloudChanges), this.eventAggregator,
                    new NetworkHelper.HandleCloudLayerChangeState(ChangeActivateCloudOnUI)
                    );

                // LogToDropBox runs asynchronously. The continuation uses the scheduler of the
                // synchronization context current at this call, so it runs on the UI thread where
                // data can be changed; this method therefore has to be called from the UI thread.
                cloudOperations.LogToDropBox()
                   .ContinueWith(
                       cont =>
                       {
                           // A faulted login is only logged, with every message from the exception
                           // chain, and the cloud switch stays on.
                           if (cont.Exception != null)
                           {
                               log.Add2Log("E", "Could not get access token.");
                               log.Add2Log("E",
                                   FileManager.GetAllMessagesFromExceptionAndInnerException(cont.Exception));
                           }
                           else
                           {
                               // A null result means no token was obtained, so the switch is
                               // turned back off.
                               if (cont.Result == null)
                               {
                                   data.ActivateCloud = false;
                                   return;
                               }
                               else
                               {
                                   log.Add2Log("I", "Login Cloud ok.");
                               }
                           }

                       }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                log.Add2Log("I", "Clearing cloud login.");
                // The token file sits directly under the base path, named by
                // Constants.servicestokendropbox; both the saved file and the token in memory are
                // removed.
                FileManager.DeleteFile(Settings.GetBaseMampPath() + Constants.servicestokendropbox);
                CloudOperations.ClearAccessToken();
            }
        }

        /// <summary>
        ///     Initializes a database export handler
        /// </summary>
        /// <param name="obj">Database</param>
        private void AddDatabaseToHost(VirtualHosts obj)
        {
            // When this check holds, the skip window is shown and the command does nothing else.
            // The cloud commands below start with the same check.
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            // The dialog adds the database to the selected host, so without a selected host the
            // user is warned and no dialog opens.
            if (this.data.SelectedVirtualHost == null)
            {
                MessageBox.Show(Application.Current.MainWindow, "Please select virtual host before adding new database.", "Add database",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // InsertNewDatabaseIntoLocalMySQL is passed as a callback for the dialog to call.
            // ShowDialog blocks until the dialog closes.
            AddNewDatabaseToVirtualHost exporter = new AddNewDatabaseToVirtualHost(this.data, this.eventAggregator, mysqlDataWatcher, InsertNewDatabaseIntoLocalMySQL);
            exporter.ShowDialog();
        }

        private void SetCloudEncryption()
        {
            // The encryption dialog is modal and owned by this window, so it stays above the
            // window and blocks it until closed.
            Window preferencesDialog = new CloudSetEncryption(this.data, log, this.eventAggregator);
            preferencesDialog.Owner = this;
            preferencesDialog.ShowDialog();
        }

        /// <summary>
        ///     Uploads host information and files on the local computer to the cloud
        ///     Local only files will NOT be fetched from the cloud
        /// </summary>
        /// <param name="obj">Virtual host instance</param>
        private void SaveToDesktopLocally(VirtualHosts obj)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }
            // SaveToDesktopLocally and SaveHostOnCloud both call UploadToCloud and differ only in
            // the flag: true here, false there.
            this.UploadToCloud(obj, true);
        }

        /// <summary>
        ///     Downloads host information and files from the cloud
        ///     Local only files will be kept and recursively fetched
        /// </summary>
        /// <param name="obj">Virtual host instance</param>
        private void LoadToDesktopFromCloud(VirtualHosts obj)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }
            // LoadToDesktopFromCloud passes true and LoadHostFromCloud passes false to
            // DownloadFromCloud; the flag selects between the two behaviours their summaries
            // describe.
            this.DownloadFromCloud(obj, true);
        }

        /// <summary>
        ///     Deletes virutal host information and files from the cloud
        /// </summary>
        /// <param name="obj">Virtual host instance</param>
        private void DeleteHostFromCloud(VirtualHosts obj)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }

            // During a remove-all-hosts action, which the list overload of
            // OpenDialogToRemoveVirtualHost sets, hosts are deleted from the cloud without asking,
            // so the user is not prompted once per host.
            if (data.actionInstaller == EnumExtrasAction.CTRLPREMOVEALLVIRTUALHOSTS)
            {
                this.DeleteHostFileFromCloud(obj);
                return;
            }

            // A single host needs an explicit Yes. No, or closing the box, leaves the cloud data
            // untouched.
            if (MessageBox.Show(Application.Current.MainWindow,
                    "Delete this hosts data from your Dropbox?\nThe data will be lost to all computers using it. Files can only be recovered via the Dropbox versioning functions.",
                    "Delete Cloud host?", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                this.DeleteHostFileFromCloud(obj);
            }
        }

        /// <summary>
        ///     Downloads host information and files to the cloud
        ///     Local only files will be removed host information and files will be overwritten
        /// </summary>
        /// <param name="obj">Virtual host instance</param>
        private void LoadHostFromCloud(VirtualHosts obj)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }
            this.DownloadFromCloud(obj, false);
        }

        /// <summary>
        ///     Uploads host information and files from the cloud
        /// </summary>
        /// <param name="obj">Virtual host instance</param>
        private void SaveHostOnCloud(VirtualHosts obj)
        {
            if (TemplateChecker.DoISkip())
            {
                ShowSkipWindow();
                return;
            }
            this.UploadToCloud(obj, false);
        }

        /// <summary>
        ///     Swithes servers to run with admin rights or win32 process mode
        /// </summary>
        /// <param name="mode">Move type instance</param>
        private void ChangeServersRunningMode(ServersStartTypeChange mode)
        {
            // Only a switch from service to process mode is checked; every other pair of from and
            // to values falls through with no action.
            if (mode.from == EnumServerType.service && mode.to == EnumServerType.process)
            {
                // we are running in process mode
                if (data.SystemStartApacheMySQL)
                {
                    // Process mode and starting at system startup are treated as incompatible. OK
                    // sets the mode back to service. Cancel keeps process mode while
                    // SystemStartApacheMySQL stays set.
                    if (MessageBox.Show(Application.Current.MainWindow,
                            "Process mode disables starting services at system startup. Would you like to change back to starting services in services mode?",
                            "Startup", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                    {
                        this.data.ServiceProcessType = EnumServerType.service;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the working-state flag to the server monitor unchanged.
        /// </summary>
        private void GeneralWorkingStateChange(bool obj)
        {
            // monitor running services
            this.monitorServers.PushAction(obj);
        }

        /// <summary>
        ///     Shows a warningbox if a server is not marked for GroupStart and the added host runs on that server.
        /// </summary>
        /// <param name="obj">Virtual host instance</param>
        private void CheckNewHostHasServerActiveGroup(VirtualHosts obj)
        {
            // Once the user has ticked the do-not-show option, no warning appears again while
            // DisableWarningGroupStart stays true.
            if (data.DisableWarningGroupStart)
            {
                return;
            }

            // The new host decides which server is checked: nginx hosts check ActivateNginx, and
            // every other host checks ActivateApache.
            if (obj.nginxserver)
            {
                // Only the top-level HostsCollection is counted. The warning appears when at least
                // one host there uses nginx and nginx is not set for group start.
                if (data.HostsCollection.Where(x => x.nginxserver).ToList().Count > 0 && !data.ActivateNginx)
                {
                    var dialog = new MessageBoxWithCheckBox(data, "Nginx is not marked for Group Start",
                        "It will therefore not automatically restart, and the '" + data.SelectedVirtualHost.servername +
                        "' will not be reachable. Alternatively, you can manually restart Nginx. \n\nMark Nginx for GroupStart?",
                        "GroupStart", "Do not show this message again", true, false, true, false);
                    dialog.ShowDialog();
                    // DialogResult is true only when the user confirms; then nginx is marked for
                    // group start.
                    if (dialog.DialogResult == true)
                    {
                        data.ActivateNginx = true;
                    }

                    // The checkbox state is stored whatever the answer, so choosing No with the
                    // box ticked still silences later warnings.
                    data.DisableWarningGroupStart = dialog.OptionChecked;
                }
            }
            else
            {
                // Same check for Apache, counting the hosts that are not nginx hosts.
                if (data.HostsCollection.Where(x => !x.nginxserver).ToList().Count > 0 && !data.ActivateApache)
                {
                    var dialog = new MessageBoxWithCheckBox(data, "Apache is not marked for Group Start",
                        "It will therefore not automatically restart, and the '" + data.SelectedVirtualHost.servername +
                        "' will not be reachable. Alternatively, you can manually restart Apache. \n\nMark Apache for GroupStart?",
                        "GroupStart", "Do not show this message again", true, false, true, false);
                    dialog.ShowDialog();
                    if (dialog.DialogResult == true)
                    {
                        data.ActivateApache = true;
                    }

                    data.DisableWarningGroupStart = dialog.OptionChecked;
                }
            }
        }

        /// <summary>
        ///     Opens the downloads page in a browser
        /// </summary>
        private void OpenMampViewerStoresPage()
        {
            OpenDocumentOnSystem("https://www.downloads.example/en/downloads/");
        }

        /// <summary>
        ///     Select virtual host via recent hosts instance
        /// </summary>
        /// <param name="obj">Recent virtual host</param>
        private void SelectVirtualHostBasedOnRecentHost(RecentVirtualHost obj)
        {
            // A null entry, or a GUID that matches no top-level host, leaves the current selection
            // as it is.
            if (obj != null)
            {
                VirtualHosts host = this.data.HostsCollection.SingleOrDefault(x => x.GUID == obj.Guid);
                if (host != null)
                {
                    this.data.SelectedVirtualHost = host;
                }
            }
        }

        /// <summary>
        ///     Refreshes recent hosts
        /// </summary>
        private void RefreshRecentHosts()
        {
            // Nothing happens while viewRecentHosts is null.
            if (viewRecentHosts != null)
            {
                viewRecentHosts.Refresh();
            }
        }

        /// <summary>
        ///     Adds host to recent hosts
        /// </summary>
        /// <param name="host">Virtual host</param>
        private void SelectEventFromClickingHost(VirtualHosts host)
        {
            if (host != null)
            {
                // Group rows in the host list share the VirtualHosts type. Only entries whose
                // GroupType equals GroupType.Host are recorded as recent or checked against the
                // cloud.
                if (host.GroupType != (int)GroupType.Host)
                {
                    // ignore this one - is a group
                    return;
                }

                // add to recent
                RecentHostsManager.AddToRecent(this.data.RecentHostsCollection, host);

                // The view is refreshed so the recent list shows the new entry without waiting for
                // another change.
                if (viewRecentHosts != null)
                {
                    viewRecentHosts.Refresh();
                }

                // The cloud check for the clicked host starts here and returns at once, because
                // its work runs on a task.
                CheckCloudStatusForVirtualHost(host);
            }
        }

        /// <summary>
        ///     Checks if there is changes for a virtual host.
        /// </summary>
        /// <param name="host">VirtualHost model</param>
        private void CheckCloudStatusForVirtualHost(VirtualHosts host)
        {
            if (host != null)
            {
                // With the cloud switch off, no check is made.
                if (data.ActivateCloud)
                {
                    // check for changes
                    Task.Factory.StartNew(() =>
                    {
                        // The whole check runs on a thread-pool task, so building CloudOperations
                        // and starting CheckForSpecificHostChanges do not hold up the click.
                        // Unlike ChangedCloudActive, no UI switch callback is passed here.
                        CloudOperations cloudOperations = new CloudOperations(log, data, host,
                            new NetworkHelper.HandleCloudLayerChangeState(CloudLayerChangeState),
                            new NetworkHelper.HandleCloudLayerSetMessage(CloudLayerSetMessage),
                            new NetworkHelper.HandleCloudProgress(PostProgressInit),
                            new NetworkHelper.HandleCloudProgress(PostProgressChange),
                            new NetworkHelper.HandleRequest(PostMessageHandler),
                            new CloudOperations.HandleSaveMetaData(SaveMetaData),
                            new CloudOperations.HandleShowChanges(MessageCloudChanges), this.eventAggregator
                            );

                        cloudOperations.CheckForSpecificHostChanges(host)
                            .ContinueWith(
                                cont =>
                                {
                                    // Reading Exception marks a fault as observed, and no logging
                                    // or other handling follows. This continuation has no UI
                                    // scheduler, so it runs on a pool thread.
                                    if (cont.Exception != null)
                                    {
                                    }
                                });
                    });
                }
            }
        }

        /// <summary>
        ///     Opens file with pdf helper
        /// </summary>
        /// <param name="obj">File model</param>
        private void OpenWithDefaultPDFApp(object obj)
        {
            // The command parameter arrives as object; anything that is not a SingleItemViewModel
            // is ignored.
            SingleItemViewModel singleItem = obj as SingleItemViewModel;
            if (singleItem != null)
            {
                if (data.DefPDFApp != null)
                {
                    // The configured command line has its %1 placeholder replaced with the file
                    // path, e.g. viewer.exe %1 with C:\docs\a.pdf becomes viewer.exe
                    // C:\docs\a.pdf. The whole string goes to ProccessHelper.CreateProcess.
                    string pdfpath = data.DefPDFAppPath.Replace("%1", singleItem.Filedir.Path);
                    log.Add2Log("I", "Open as pdf path: " + pdfpath);
                    ProccessHelper.CreateProcess(pdfpath);
                }
            }
        }


        /// <summary>
        ///     Opens file with movie helper
        /// </summary>
        /// <param name="obj">File model</param>
        private void OpenWithDefaultMovieApp(object obj)
        {
            SingleItemViewModel singleItem = obj as SingleItemViewModel;
            if (singleItem != null)
            {
                if (data.DefMovieApp != null)
                {
                    // Same substitution as for PDFs, using the movie app command; the local
                    // variable keeps the name pdfpath.
                    string pdfpath = data.DefMovieAppPath.Replace("%1", singleItem.Filedir.Path);
                    log.Add2Log("I", "Open as movie path: " + pdfpath);
                    ProccessHelper.CreateProcess(pdfpath);
                }
            }
        }

        /// <summary>
        ///     Opens file with image helper
        /// </summary>
        /// <param name="obj">File model</param>
        private void OpenWithDefaultImageApp(object obj)
        {
            SingleItemViewModel singleItem = obj as SingleItemViewModel;
            if (singleItem != null)
            {
                if (data.DefImageApp != null)
                {
                    // Unlike the PDF, movie and text handlers, this handler also checks that the
                    // command is not null, and it accepts commands without %1.
                    if (data.DefImageAppPath != null)
                    {
                        // With %1 present, the path replaces the placeholder. Without it, the path
                        // is appended in double quotes after a space, e.g. viewer.exe with
                        // C:\img\a b.png gives viewer.exe "C:\img\a b.png", so a path with spaces
                        // stays one argument.
                        if (data.DefImageAppPath.Contains("%1"))
                        {
                            // app needs the file specified in it - do replacement
                            string pdfpath = data.DefImageAppPath.Replace("%1", singleItem.Filedir.Path);
                            log.Add2Log("I", "Open as image path: " + pdfpath);
                            ProccessHelper.CreateProcess(pdfpath);
                        }
                        else
                        {
                            // add image to end of the run command
                            string pdfpath = data.DefImageAppPath + " \"" + singleItem.Filedir.Path + "\"";
                            log.Add2Log("I", "Open as image path: " + pdfpath);
                            ProccessHelper.CreateProcess(pdfpath);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Opens file with texteditor helper
        /// </summary>
        /// <param name="obj">File model</param>
        private void OpenWithDefaultTextApp(object obj)
        {
            SingleItemViewModel singleItem = obj as SingleItemViewModel;
            if (singleItem != null)
            {
                if (data.DefTextApp != null)
                {
                    // Same %1 substitution, using the text editor command.
                    string pdfpath = data.DefTextAppPath.Replace("%1", singleItem.Filedir.Path);
                    log.Add2Log("I", "Open as text path: " + pdfpath);
                    ProccessHelper.CreateProcess(pdfpath);
                }
            }
        }

        /// <summary>
        ///     Removes an asset
        /// </summary>
        /// <param name="obj">Assets model instance</param>
        private void RemoveAsset(Assets obj)
        {
            // The Contains check guards the removal, so an item that is not in the collection is
            // ignored.
            if (data.AssetsCollection.Contains(obj))
            {
                data.AssetsCollection.Remove(obj);
            }
        }

        /// <summary>
        ///     Adds an asset
        /// </summary>
        /// <param name="typex">
        ///     int 0 = folder
        ///     int 1 = file
        /// </param>
        private void AddAsset(object typex)
        {
            // typeAdd starts at 0, so null, a non-numeric parameter or any value other than 1 ends
            // up adding a folder.
            int typeAdd = 0;

            if (typex is int)
            {
                // An int parameter is used as is. Any other parameter is parsed from its string
                // form, so the string "1" also selects a file.
                typeAdd = Convert.ToInt32(typex);
            }
            else
            {
                if (typex != null)
                {
                    int.TryParse(typex.ToString(), out typeAdd);
                }
            }

            if (typeAdd == 1)
            {
                // file add
                string[] selectedFiles = OpenMultiSelectFileDialog("All files (*.*)|*.*",
                    Settings.GetBaseMampPath());
                // A cancelled file dialog returns null, and nothing is added.
                if (selectedFiles != null)
                {
                    foreach (string file in selectedFiles)
                    {
                        // copy files to current version assets folder
                        string filename = FileManager.GetFileNameFromPath(file);
                        // Each file is copied into the current asset folder, and the new asset
                        // points at that copy rather than at the original.
                        string filecopypath = Settings.GetCurrentAssetFolder() + filename;
                        FileManager.CopyFile(file, filecopypath, true);

                        // Create file entry
                        Assets newasset = new Assets
                        {
                            Name = filename,
                            Path = filecopypath,
                            IsFolder = false,
                            Guid = Guid.NewGuid().ToString(),
                        };

                        // add to assets collection
                        data.AssetsCollection.Add(newasset);
                    }
                }
            }
            else
            {
                // Folders are not copied; the entry keeps the chosen path. A cancelled dialog
                // gives null, and an entry is added only when a non-empty folder name comes back.
                string dir = ShowFolderSelectionAssetDialog();
                string dirname = FileManager.GetDirectoryNameFromPath(dir);

                if (!string.IsNullOrEmpty(dirname))
                {
                    // Create folder entry
                    Assets newasset = new Assets
                    {
                        Name = dirname,
                        Path = dir,
                        IsFolder = true,
                        Guid = Guid.NewGuid().ToString(),
                    };

                    // add to assets collection
                    data.AssetsCollection.Add(newasset);
                }
            }
        }

        /// <summary>
        ///     Shows a folder selection dialog
        /// </summary>
        /// <returns>string, rooted path from assets path of MAMP</returns>
        private string ShowFolderSelectionAssetDialog(string pathin = null)
        {
            // Without pathin, the dialog opens at the base path.
            if (pathin == null)
            {
                pathin = Settings.GetBaseMampPath();
            }

            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 =
                new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog1.SelectedPath = pathin; // root setting for file dialog
            if (folderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // On OK, the chosen folder is passed through FileManager.CreateFullPath with the
                // base path and that result is returned. Cancel, or a null result, gives null.
                string rootedpath = FileManager.CreateFullPath(folderBrowserDialog1.SelectedPath, string.Empty,
                    Settings.GetBaseMampPath(), false);
                if (rootedpath != null)
                {
                    return rootedpath;
                }
            }

            return null;
        }

        /// <summary>
        ///     Opens a site with key tmp_phpinfo + guid.php to display php info for a virtual host
        /// </summary>
        /// <param name="host">Virtual host</param>
        private void OpenPHPInfoPageForVirtualHost(VirtualHosts host)
        {
            // The work is queued on the thread pool because the callback sleeps for thirty
            // seconds; the host is passed as the state object.
            ThreadPool.QueueUserWorkItem(this.ThreadPoolPhpInfoCallback, host);
        }

        private void ThreadPoolPhpInfoCallback(object state)
        {
            // State that is null or not a VirtualHosts ends the callback without doing anything.
            if (state == null)
            {
                return;
            }

            if (!(state is VirtualHosts))
            {
                return;
            }

            VirtualHosts host = (VirtualHosts) state;

            // creating a temporary php file, and removing it afterwards
            string rootedpath =
                FileManager.CheckAndCreateRootedPath(host.documentroot, Settings.GetBaseMampPath());
            // A new GUID in the name keeps each request's file distinct: tmp_phpinfo_, then a
            // GUID, then .php. The file is placed in the host's document root after that root is
            // made rooted against the base path.
            string phpfile = "tmp_phpinfo_" + Guid.NewGuid() + ".php";
            string counterfile = rootedpath + "\\" + phpfile;
            string phpcontent = "<?php phpinfo(); ?>";
            // If the file cannot be written, no page is opened and nothing is deleted.
            if (FileManager.SaveTextToFile(counterfile, phpcontent, null))
            {
                // Create url to specific virtual host
                string openurl = NetworkHelper.CreateLinkToOpenSite(data.apacheport,
                    data.sslport, host.servername, host.sslenabled, host.hostip, host.nginxserver,
                    data.NginxPort, data.NginxSSLport);

                // The file name is appended to the host URL, which is built from the ports, server
                // name, SSL flag, IP and nginx setting, so the browser requests the script from
                // that host.
                OpenDocumentOnSystem(openurl + "/" + phpfile);

                // The file stays for 30 seconds so the browser has time to fetch it, and is
                // deleted after that. The sleep blocks only this pool thread.
                Thread.Sleep(30000);
                // don't have the tmp file in our browser
                FileManager.DeleteFile(counterfile);
            }
        }

        /// <summary>
        ///     Shows the folder set as editorroot for a host
        /// </summary>
        /// <param name="host">Virtual host instance</param>
        private void ShowEditorRootForHostInDataGrid(VirtualHosts host)
        {
            // Nothing opens when no editor root is set.
            if (host.EditorDocumentRoot != null)
            {
                FileManager.OpenFileInExplorerWinShell(host.EditorDocumentRoot);
            }
        }

        /// <summary>
        ///     Shows the folder dialog and returns the file
        /// </summary>
        /// <param name="obj">Virtual host instance</param>
        private void ChooseEditorRootForHostInDataGrid(VirtualHosts obj)
        {
            // open browse for folder
            ShowFolderSelectionDialog(obj, true);
        }

        /// <summary>
        ///     Removes a virtual host server alias from a virtual host
        /// </summary>
        /// <param name="alias">Virtual host alias instance</param>
        private void RemoveAliasHandler(VirtualHostServerAlias alias)
        {
            // The alias is removed from the selected host, which is looked up by id in the list
            // returned by VirtualHostsHelper.GetFlatVirtualHostList.
            var operatedHost =
                VirtualHostsHelper.GetFlatVirtualHostList(this.data.HostsCollection, true)
                    .SingleOrDefault(a => a.id == this.data.SelectedVirtualHost.id);

            // When no host matches the selected id, nothing is removed and the changed flag is
            // left alone.
            if (operatedHost != null)
            {
                operatedHost.VirtualHostServerAliases.Remove(alias);
                data.DataContextChangedState = true;
            }
        }

        /// <summary>
        ///     Adds server alias to selected virtual host
        /// </summary>
        /// <param name="host">Virtual host</param>
        private void AddAliasHandler(VirtualHosts host)
        {
            // The search starts from 0, so the first number tried is 1.
            int start = GetNewAliasName(0);
            // New aliases start with the DNS provider off and local name resolution on; the name
            // uses the number found above.
            VirtualHostServerAlias alias = new VirtualHostServerAlias
            {
                hostid = host.id,
                dnsprovider = EnumAliasDNSProvider.off,
                localnameresolution = true,
                serveralias = "alias-" + start
            };

            host.VirtualHostServerAliases.Add(alias);
            data.DataContextChangedState = true;
        }

        /// <summary>
        ///     Gets new alias name
        /// </summary>
        /// <param name="start">int start value</param>
        /// <returns>int with alias name</returns>
        private int GetNewAliasName(int start)
        {
            start++;
            string aliasNameFormat = "alias-{0}";
            string newaliasname = string.Format(aliasNameFormat, start.ToString());
            // A host matches when any of its aliases has exactly this name. Only the top-level
            // HostsCollection is searched.
            VirtualHosts client = this.data.HostsCollection.SingleOrDefault(m =>
                m.VirtualHostServerAliases.SingleOrDefault(l => l.serveralias == newaliasname) != null);

            if (client != null)
            {
                // A taken name recurses with the next number. E.g. with alias-1 and alias-2 in
                // use, 1 is taken, 2 is taken and 3 is free, so 3 is returned up the chain.
                start = GetNewAliasName(start);
            }

            return start;
        }

        /// <summary>
        ///     Removes a site from the host selector;
        /// </summary>
        /// <param name="SingleHost">Removed instance</param>
        private void RemoveSite(VirtualHosts SingleHost)
        {
            if (SingleHost != null)
            {
                // Id 1 is treated as localhost and is never removed; the call only makes sure
                // something is selected.
                if (SingleHost.id == 1)
                {
                    // Localhost cannot be removed
                    SelectLocalhostInHostsList();
                    return;
                }
                else if (SingleHost.id == 0)
                {
                    // Id 0 is removed straight from the collection and the recent list with no
                    // dialog, and subscribers are told through the recent hosts event.
                    data.HostsCollection.Remove(SingleHost);
                    RecentHostsManager.RemoveFromRecent(data.RecentHostsCollection, SingleHost);
                    eventAggregator.GetEvent<Infrastructure.Aggregators.RecentHostsCollectionChangedAggregator>().Publish();
                    SetLastNewVirtualHosts();
                    return;
                }
                else
                {
                    // Any other id goes through the removal dialog, and a new selection is made
                    // only if that dialog was not cancelled.
                    if (OpenDialogToRemoveVirtualHost(SingleHost))
                    {
                        SetLastNewVirtualHosts();
                    }
                }
            }
        }

        private void SetLastNewVirtualHosts()
        {
            VirtualHosts lasthost = null;

            // first get from recent host
            try
            {
                // The first choice is the top recent host. GetFirstFromRecentHosts throws when the
                // recent list is empty, which is caught and logged here.
                lasthost = this.GetFirstFromRecentHosts();
            }
            catch (Exception exception)
            {
                log.Add2Log("E", "There is no recent hosts.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(exception));
            }

            if (lasthost != null)
            {
                data.SelectedVirtualHost = lasthost;
            }
            else
            {
                // The fallback is the host with the highest id. If the collection is empty, the
                // localhost selection runs, and it finds nothing to select either.
                VirtualHosts localhost =
                    data.HostsCollection
                        .OrderByDescending(i => i.id).FirstOrDefault();
                if (localhost != null)
                {
                    data.SelectedVirtualHost = localhost;
                }
                else
                {
                    SelectLocalhostInHostsList();
                }
            }
        }

        private VirtualHosts GetFirstFromRecentHosts()
        {
            // Get host from Recent Hosts
            List<RecentVirtualHost> firstinlist = data.RecentHostsCollection.OrderByDescending(s => s.Sort).ToList().Take(10).ToList();
            // The entry with the highest Sort value comes first, and Take(10) does not change
            // which one that is. First throws on an empty collection.
            RecentVirtualHost firstintlist = firstinlist.First();

            if (firstintlist != null)
            {
                // A recent entry whose GUID matches no top-level host gives null.
                VirtualHosts first = data.HostsCollection.SingleOrDefault(x => x.GUID == firstintlist.Guid);
                if (first != null)
                {
                    return first;
                }
            }

            return null;
        }

        /// <summary>
        /// The callback, the remove-all action and the host list are put into data, which the
        /// dialog receives, before it opens. DeleteHostFromCloud also reads this action to skip its
        /// confirmation.
        /// </summary>
        private bool OpenDialogToRemoveVirtualHost(List<VirtualHosts> allhosts)
        {
            // setup dialog to do removing of virtual host
            data.requestCallbackRemoveAllHosts = this.SavingChangesAfterRemovingALLVirtualHost;
            data.actionInstaller = EnumExtrasAction.CTRLPREMOVEALLVIRTUALHOSTS;
            data.HostsToBeDeleted = allhosts;

            ExtrasInstaller installer = new ExtrasInstaller(data, eventAggregator, useTestExtras, mysqlDataWatcher,
                this.GenerateWpDbMetaData,
                this.CheckDatabase)
            {
                Owner = this,
                ResizeMode = ResizeMode.NoResize,
                Width = 624,
                Height = 350
            };
            // ShowDialog blocks until the installer closes; true is returned unless the installer
            // reports IsCancelled.
            installer.ShowDialog();

            if (installer.IsCancelled)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Single-host form: the same setup, with the single-host action, the host in
        /// hostToBeInstalled and the single-host save callback.
        /// </summary>
        private bool OpenDialogToRemoveVirtualHost(VirtualHosts SingleHost)
        {
            // setup dialog to do removing of virtual host
            data.requestCallbackToRemoveHost = this.SavingChangesAfterRemovingVirtualHost;
            data.actionInstaller = EnumExtrasAction.CTRLPREMOVEVIRTUALHOST;
            data.hostToBeInstalled = SingleHost;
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

            if (installer.IsCancelled)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Selects localhost from the selector
        /// </summary>
        private void SelectLocalhostInHostsList()
        {
            // Acts only when nothing is selected, and checks again inside the continuation because
            // a selection may be made in the meantime.
            if (this.data.SelectedVirtualHost == null)
            {
                // Defer the selection until the controls have finished updating

                Task.Factory.StartNew(() => { Thread.Sleep(1); })
                    .ContinueWith(continuation =>
                        {
                            // This continuation runs on the synchronization context captured when
                            // the method was called, so the method must be called from the UI
                            // thread. Localhost is looked up as the host with id 1.
                            if (this.data.SelectedVirtualHost == null)
                            {
                                VirtualHosts host =
                                    this.data.HostsCollection.SingleOrDefault(x => x.id == 1);
                                if (host != null)
                                {
                                    this.data.SelectedVirtualHost = host;
                                }
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext())
                    .ContinueWith(continuation => { Thread.Sleep(1); })
                    .ContinueWith(continuation => { }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        ///     Lets the user pick one or more files
        /// </summary>
        /// <returns>the chosen files, null when the dialog was cancelled</returns>
        private string[] OpenMultiSelectFileDialog(string filter, string initialDirectory)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = filter,
                InitialDirectory = initialDirectory,
                Multiselect = true
            };

            // ShowDialog returns a nullable bool; only true returns the file names, while false or
            // null returns null.
            if (dialog.ShowDialog(this) == true)
            {
                return dialog.FileNames;
            }

            return null;
        }

        /// <summary>
        ///     Lets the user choose a host's document root, or with editorRoot its editor root. The
        ///     dialog opens at pathin, else at the current folder, else at localhost's document root.
        ///     A folder inside the Windows installation is refused and the dialog opens again.
        /// </summary>
        private void ShowFolderSelectionDialog(VirtualHosts host, bool editorRoot, string pathin = null)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // An explicit pathin wins. Otherwise the current root of the chosen kind is used, and
            // an empty one falls back to localhost's document root.
            if (string.IsNullOrEmpty(pathin))
            {
                string current = editorRoot ? host.EditorDocumentRoot : host.documentroot;
                dialog.SelectedPath = string.IsNullOrEmpty(current)
                    ? VirtualHostController.GetLocalHostDocumentRoot(data.HostsCollection)
                    : current;
            }
            else
            {
                dialog.SelectedPath = pathin;
            }

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen folder is passed through FileManager.CreateFullPath with the base
                // path before it is checked and stored.
                string selectedFolder = FileManager.CreateFullPath(dialog.SelectedPath, string.Empty, Settings.GetBaseMampPath(), false);
                // A refusal reopens the dialog at the refused folder by calling this method again,
                // and this call then returns. The loop ends only when the user picks an allowed
                // folder or cancels.
                if (FileManager.CheckIfPathIsInWindowsInstallFolder(selectedFolder))
                {
                    MessageBox.Show(Application.Current.MainWindow, "Please do not use Windows installation folder for virtual host document root.", "Document root", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    ShowFolderSelectionDialog(host, editorRoot, dialog.SelectedPath);
                    return;
                }
                else if (FileManager.CheckIfPathIsInsideSystemOrSpecialFolder(selectedFolder) && data.ServiceRunId == 0)
                {
                    // A folder inside a system or special folder sets ServiceRunId to 1, but only
                    // while it is still 0; an existing nonzero value is kept.
                    data.ServiceRunId = 1;
                }

                // The stored folder has no trailing separator: "C:\sites\" becomes "C:\sites".
                selectedFolder = selectedFolder.TrimEnd('\\').TrimEnd('/');
                // Choosing an editor root also sets EditorDocumentRootSelected; the document root
                // has no such flag.
                if (editorRoot)
                {
                    host.EditorDocumentRoot = selectedFolder;
                    host.EditorDocumentRootSelected = true;
                }
                else
                {
                    host.documentroot = selectedFolder;
                }
                // Only the OK path reaches this line, so cancelling leaves the host and the
                // changed flag untouched.
                data.DataContextChangedState = true;
            }
        }

        #endregion
    }
}
