/*
 * Backs the control panel window with non-XAML actions: reverting user templates, hooking up cloud
 * change tracking, creating and dropping local MySQL databases, reporting remote-operation
 * progress, finishing extra installs, writing web-start metadata, and showing tray notifications.
 * Most work runs off the UI thread and reaches the shared `data` view model, `log` and
 * `eventAggregator` through synchronous `Dispatcher.Invoke` calls. Database methods send the SQL
 * first and only then update the selected host's mapping list and publish events. A failure inside
 * one of those dispatched lambdas is rethrown to the caller, so some callers can see errors raised
 * on the UI thread.
 */
#region Using

using Infrastructure.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using MahApps.Metro;
using Prism.Events;
using CefSharp;
using Infrastructure.Aggregators;
using ZENVOFEN.Commands;
using ZENVOFEN.Model;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using ZENVOFEN.Utility;
using MAMPCore;
using AppProcessData = MAMPCore.Model.AppProcessData;
using MahApps.Metro.Controls;
using Telerik.Windows.Controls;
using MAMPCore.Utility.MySQLModel;
using System.Windows.Controls;
using System.Reflection;
using System.Text.RegularExpressions;
using MAMPPRO;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;

#endregion . Using

namespace ZENVOFEN.Views
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        #region ADMIN
        /// <summary>
        /// Moves the current user templates into a timestamped desktop folder and then empties the
        /// templates folder, so the defaults can take their place. The user must confirm with OK
        /// first. A failure is reported once the background work ends.
        /// </summary>
        private void MenuItem_RevertTemplate_Click(object sender, RoutedEventArgs e)
        {
            // The time part uses dots instead of colons because Windows file names cannot contain
            // colons. The same name is used for the folder and for the success log entry.
            string newfolder = "MAMP PRO Saved Templates " + string.Format("{0:yyyy-MM-dd HH.mm.ss}", DateTime.Now);
            string destfolder = Settings.GetCurrentUserDesktopFolder() + newfolder;

            // Cancel or closing the box returns here, before any folder is created or any file is
            // touched.
            if (System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Do you really want to reset to default templates? The current ones will be moved to the desktop.", "Revert templates", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK) return;

            // File copying and deletion run on a pool thread so the window stays responsive. The
            // captured `destfolder` and `newfolder` values are reused by the continuation.
            Task.Factory.StartNew(() =>
            {
                string path = Settings.GetCurrentUserTemplatesFolder();

                FileManager.CheckAndCreateDirectory(destfolder, false, null);
                // Copying comes before deletion. If the copy throws, the lambda stops, the delete
                // below never runs, and the existing templates stay where they are.
                FileManager.CopyAllFilesFromSourceToDestination(path, destfolder, true);
                log.Add2Log("I", "Backuped all files from template folder to desktop.");
                FileManager.DeleteAllFilesAndFoldersInDirectory(path);
                log.Add2Log("I", "Deleted existing files from template folder.");
            }).ContinueWith((cont) =>
            {
                // The continuation runs on the captured UI synchronization context, so the message
                // box can use MainWindow as its owner. `cont.Exception` is the AggregateException
                // wrapping whatever the lambda threw.
                if (cont.Exception != null)
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Could not backup all files properly. Please check logs and try again.", "Revert templates", MessageBoxButton.OK, MessageBoxImage.Warning);
                    log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(cont.Exception));
                }
                else
                {
                    log.Add2Log("I", "Backup was success. Templates saved to desktop folder: " + newfolder);

                }
            }, TaskScheduler.FromCurrentSynchronizationContext()); 
        }
        #endregion . AMDIN

        #region Actions

        /// <summary>
        /// Runs a single cloud change check when cloud is active. It wires in the same new-file,
        /// change-message and rename callbacks as the live tracker, but without the
        /// cloud-activation callback.
        /// </summary>
        private void FirstStartCheckCloudChanges()
        {
            if (data.ActivateCloud)
            {
                Task task = new CloudOperations(log, data, null, null, null, null, null, ShowNewCloudFileMessage, null, MessageCloudChanges, eventAggregator)
                {
                    hanlderUpdateVirtualHostProperty = UpdateVirtualHostForChangeName
                }.CheckChangesOnce();
                
                // The continuation is empty, so this method returns as soon as the check has
                // started and never waits for its result.
                task.ContinueWith((cont) =>
                {
                });  
            }
        }
      

        /// <summary>
        /// Keeps the live cloud tracker in step with the ActivateCloud option. When cloud is on, a
        /// tracker is built and started once; when cloud is off, the stored reference is cleared.
        /// </summary>
        private void HandleChangesInCloudOptions()
        {
            if (data.ActivateCloud)
            {

                // A tracker is only created after global initialization has finished, and only
                // when none exists yet. Repeated calls while cloud stays active therefore do not
                // start a second folder watch.
                if (Infrastructure.Services.Model.finishedInitialization)
                {
                    if (cloudLiveTracking == null)
                    {
                        cloudLiveTracking = new CloudOperations(log, data, null, null, null, null, null,
                            ShowNewCloudFileMessage, null, MessageCloudChanges, eventAggregator,
                            ChangeActivateCloudOnUI);

                        // The rename callback is set before CheckChangesOnFolder, so host renames
                        // detected by the first scan already reach the UI.
                        cloudLiveTracking.hanlderUpdateVirtualHostProperty = UpdateVirtualHostForChangeName;

                        cloudLiveTracking.CheckChangesOnFolder();
                        return;
                    }
                }
            }
            else
            {
                // Clearing the field lets a later re-activation pass the null check above and
                // build a fresh tracker.
                if (cloudLiveTracking != null)
                {
                    cloudLiveTracking = null;
                }
            }
        }

        /// <summary>
        /// Called by cloud operations, possibly from a worker thread. The bound host property is
        /// written on the UI thread, and Invoke blocks the caller until that is done.
        /// </summary>
        private void UpdateVirtualHostForChangeName(VirtualHosts host, string newName)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                host.CloudNameForChangedHost = newName;
            }));
        }

        /// <summary>
        /// The cloud setting is checked again because the callback can arrive after cloud was
        /// switched off. The Yes/No answer is not read.
        /// </summary>
        private void ShowNewCloudFileMessage()
        {
            if (!data.ActivateCloud) return;

            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Virtual host on the Cloud has got updated.", "Cloud file", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

        }
        #endregion

        /// <summary>
        /// Sends the host whose id is 1 to ChangeFileOnCloud. SingleOrDefault passes null when no
        /// host has that id and throws if more than one does.
        /// </summary>
        private void MoveFileCloud_Click(object sender, RoutedEventArgs e)
        {
            ChangeFileOnCloud( data.HostsCollection.SingleOrDefault(x => x.id == 1));
        }
        #region DATABASE

        /// <summary>
        /// Creates a MySQL database as root on the loopback address and the configured port, then
        /// records it against the selected virtual host. Returns false on a duplicate name or when
        /// no connection can be made, and rethrows other errors after logging them.
        /// </summary>
        private bool InsertNewDatabaseIntoLocalMySQL(string databaseName)
        {
            // Names are lower-cased before both the duplicate check and the CREATE. For example,
            // "Blog" and "blog" count as the same database.
            databaseName = databaseName.ToLower();
            log.AddToLog("I", "Creating database as parameter provided: " + databaseName);
            string pass = MAMPCore.Utility.Conversions.basicconverttodec(data.mysqlpassword);
            MAMPCore.MySQLDBConnection con = new MAMPCore.MySQLDBConnection("127.0.0.1", "mysql", "root", pass, data.mysqlport);
            try
            {
                // The duplicate check needs a live connection. If this first test fails, the check
                // is skipped and the second test below fails, returning false.
                if (con.TestConnection())
                {
                    List<MAMPCore.Utility.MySQLModel.MySQLDatabase> databasesName = con.SelectToDataTableShowDatabasesAsList().Where(x => x.Database == databaseName).ToList();
                    if (databasesName.Count > 0)
                    {
                        log.AddToLog("E", "Database already exists.");
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Cannot create a MySQL database. A database with the name already exists.", "Database name", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return false;
                    }
                }
                log.AddToLog("I", "Creating database:" + databaseName);
                if (con.TestConnection())
                {
                    // Backticks inside the name are doubled so it stays a single quoted
                    // identifier. For example, a`b becomes `a``b`.
                    con.ExecuteSQLOnPHPInline("CREATE DATABASE IF NOT EXISTS `" + databaseName.Replace("`", "``") + "`");
                }
                else
                {
                    con.CloseConnection();
                    log.AddToLog("E", "Could not connect to MySQL. Database was not created.");
                    return false;
                }
                con.CloseConnection();
            }
            catch (Exception ex)
            {
                con.CloseConnection();
                log.AddToLog("E", "There was an error in executing database name query. Please check log for more information.");
                log.AddToLog("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                // The connection is closed before the exception leaves, and the mapping below is
                // not added.
                throw ex;
            }
            // The mapping is added only after CREATE was sent.
            ExecutedDatabaseMapping(databaseName);
            return true;
        }

        /// <summary>
        /// Adds the new database to the selected host on the UI thread. Two records share one new
        /// GUID: the one added to VirtualHostDatabases has a null host GUID, and a second one
        /// carries the host GUID for the mapper event. SelectedVirtualHost must be set.
        /// </summary>
        bool ExecutedDatabaseMapping(string databaseName)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    log.AddToLog("I", "Adding database mapping information.");
                    // This record is both shown in the host's collection and published as a
                    // database add.
                    Databases databaseDB = new Databases();
                    databaseDB.name = databaseName;
                    databaseDB.virtualhostguid = null;
                    databaseDB.virtualhostid = data.SelectedVirtualHost.id;
                    databaseDB.GUID = System.Guid.NewGuid().ToString();
                    databaseDB.extras = false;
                    data.SelectedVirtualHost.VirtualHostDatabases.Add(databaseDB);
                    eventAggregator.GetEvent<DatabaseAddAggregator>().Publish(databaseDB);

                    // This is a separate object with the same name, id and GUID but with the host
                    // GUID filled in. It goes only to DatabaseAddMapperAggregator listeners.
                    Databases databaseDBMapper = new Databases();
                    databaseDBMapper.name = databaseName;
                    databaseDBMapper.virtualhostguid = data.SelectedVirtualHost.GUID;
                    databaseDBMapper.virtualhostid = data.SelectedVirtualHost.id;
                    databaseDBMapper.GUID = databaseDB.GUID;
                    databaseDBMapper.extras = false;
                    eventAggregator.GetEvent<DatabaseAddMapperAggregator>().Publish(databaseDBMapper);
                    log.AddToLog("I", "Database mapping created.");
                }
                catch (Exception ex)
                {
                    log.AddToLog("E", "There was an error in creating database. Please check log for more information.");
                    log.AddToLog("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                    // The original error is logged and replaced by a generic message.
                    // Dispatcher.Invoke rethrows it to the caller, so `return true` is only
                    // reached when both publishes succeed.
                    throw new Exception("There was an error in creating database. Please check log for more information.");
                }

            }));
            return true;
        }


        /// <summary>
        /// Drops the named database as root on the loopback address, then removes its mapping from
        /// the selected host. Returns false when no connection can be made; other errors are
        /// logged, the connection is closed, and the error is rethrown.
        /// </summary>
        private bool RemoveDatabaseFromLocalMySQL(Databases database)
        {
            log.AddToLog("I", "Removing database as parameter provided: " + database.name);
            string pass = MAMPCore.Utility.Conversions.basicconverttodec(data.mysqlpassword);
            MAMPCore.MySQLDBConnection con = new MAMPCore.MySQLDBConnection("127.0.0.1", "mysql", "root", pass, data.mysqlport);
            try
            {
                if (con.TestConnection())
                {
                    // Backticks in the stored name are doubled, the same escaping used for CREATE.
                    con.ExecuteSQLOnPHPInline("DROP DATABASE `" + database.name.Replace("`", "``") + "`");
                }
                else
                {
                    con.CloseConnection();
                    log.AddToLog("E", "Could not connect to MySQL. Database was not removed.");
                    return false;
                }
                con.CloseConnection();
            }
            catch (Exception ex)
            {
                con.CloseConnection();
                log.AddToLog("E", "There was an error in executing database name query. Please check log for more information.");
                log.AddToLog("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                throw ex;
            }
            // Runs only after the DROP was sent.
            ExecutedRemovingDatabaseMappings(database);
            return true;
        }

        /// <summary>
        /// Removes every entry in the selected host's database list whose GUID matches the dropped
        /// database, and publishes a remove event for each one. Matching by GUID also catches
        /// duplicate entries.
        /// </summary>
        bool ExecutedRemovingDatabaseMappings(Databases database)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                log.AddToLog("I", "Removing database mapping information.");
                // The matches are copied into a list first, so removing from the observable
                // collection does not change a sequence that is being enumerated.
                List<Databases> ad = data.SelectedVirtualHost.VirtualHostDatabases.Where(x => x.GUID == database.GUID).ToList();
                foreach (Databases databaseToRemove in ad)
                {
                    data.SelectedVirtualHost.VirtualHostDatabases.Remove(databaseToRemove);
                    eventAggregator.GetEvent<DatabaseRemoveAggregator>().Publish(databaseToRemove);
                }
                log.AddToLog("I", "Database mapping removed.");
            }));
            return true;
        }
        #endregion

        private void TestFlyout_Click(object sender, RoutedEventArgs e)
        {  
            RemoteFlyout.IsOpen = !RemoteFlyout.IsOpen;
        }

        /// <summary>
        /// Lets remote operations push detail text into the flyout from any thread. Always returns
        /// true.
        /// </summary>
        private bool HandleFlyOutMessageDetail(string message)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                data.RemoteMessagesDetails = message;
            }));
            return true;
        }

        

        /// <summary>
        /// Called when a remote operation ends. The flyout is hidden first, then a warning is shown
        /// on the UI thread for a failed operation that was not cancelled. A successful operation
        /// produces no dialog.
        /// </summary>
        private void HandleRemotePostOperations(bool successRemote, RemoteResult resultIn)
        {
            HandleFlyoutVisibility(false);
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (!successRemote)
                {
                    log.Add2Log("E", "Error during remote operation.");
                    string messageHeader = "Publish";
                    // The dialog title comes from typeRemote: 1 shows Import, 2 shows Check
                    // Validity, and any other value keeps Publish.
                    if (resultIn.typeRemote == 1) messageHeader = "Import";
                    else if (resultIn.typeRemote == 2) messageHeader = "Check Validity";
                    // Cancelled operations are logged as errors but produce no dialog. When
                    // present, the operation's own MessageDetail replaces the generic text.
                    if (!resultIn.IsCanceled)
                    {
                        if (resultIn.MessageDetail != null)
                        {
                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, resultIn.MessageDetail, messageHeader, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "There was an error in Remote Operations. Please check logs and try again.", messageHeader, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }

                    }
                }

            }));
        }

        /// <summary>
        /// Sets the range, position, mode and visibility of the remote progress bar in one UI
        /// dispatch, so bindings never see a half-updated set of values.
        /// </summary>
        private void RemoteInitOperationProgress(int min, int max, int current, bool indeterminate, bool show)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                data.RemoteProgressMin = min;
                data.RemoteProgressMax = max;
                data.RemoteProgressCount = current;
                data.RemoteIsProgressDeterminate = indeterminate;
                data.RemoteProgressVisible = show;
            }));
        }

        /// <summary>
        /// Advances the progress bar. A null or empty message leaves the previous detail text in
        /// place instead of clearing it.
        /// </summary>
        private void RemoteOperationProgressChange(int current, string message, bool show)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                data.RemoteProgressCount = current;
                data.RemoteProgressVisible = show;
                if (!string.IsNullOrEmpty(message)) data.RemoteMessagesDetails = message;
            }));
        }
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            DBHelper.DoesThisUserExistInMysql("testuser");
            DBHelper.DoesThisUserExistInMysql("sampleuser");
        }
        /// <summary>
        /// Finishes an extra install from its JSON result on the UI thread. It removes the
        /// antivirus exclusions when that manager is in use, saves the installed-package data on
        /// success, and deletes the installer folder under the document root. The return value is
        /// always false. An error code throws through Dispatcher.Invoke to the caller.
        /// </summary>
        private bool AfterInstallHandler(string result, AppHelper.HandleSavingInstallerData savingDataHandler)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                AVManageExclusionsWD wdManager = new AVManageExclusionsWD();
                int returnCode = 0;
                // Exclusions are removed for the document root of the host being created when one
                // exists, otherwise for the selected host, and then for a PHP folder under the
                // base path.
                if (data.isUsingWindowDefenderManager)
                {
                    // The value -10 is only a placeholder and is overwritten by the removal call
                    // just below, whichever branch runs.
                    returnCode = -10;
                    if (data.NewVirtualHost != null)
                    {
                        returnCode = wdManager.RemoveExclusionGetExitCode(data.NewVirtualHost.documentroot);
                    }
                    else
                    {


                        returnCode = wdManager.RemoveExclusionGetExitCode(data.SelectedVirtualHost.documentroot);
                    }

                    log.AddToLog("I", "Removing exclusion: document root");
                    SimpleLogger.Add2LogDirectly("Removing exclusion result: " + returnCode.ToString());
                    log.AddToLog("I", "Removing exclusion result: " + returnCode.ToString());

                    returnCode = wdManager.RemoveExclusionGetExitCode(Settings.GetBaseMampPath() + "bin\\php\\php5.5.38");

                    log.AddToLog("I", "Removing exclusion: bin\\php\\php5.5.38");
                    SimpleLogger.Add2LogDirectly("Removing exclusion result: " + returnCode.ToString());
                    log.AddToLog("I", "Removing exclusion result: " + returnCode.ToString());

                }

                log.AddToLog("I", "result after installing extra:###" + result + "###");

                if (!string.IsNullOrEmpty(result))
                {

                    // The result is parsed into an InstallerResult. A JSON "null" yields null and
                    // takes the error branch below, while malformed text throws out of this
                    // handler.
                    ZENVOFEN.Model.InstallerResult installerResult = Newtonsoft.Json.JsonConvert.DeserializeObject<ZENVOFEN.Model.InstallerResult>(result);
                    if (installerResult != null)
                    {
                        log.AddToLog("I", "Result code is : " + installerResult.code.ToString());
                        // A code of 0 means success. Any other code logs the description, deletes
                        // the installer folder, and throws.
                        if (installerResult.code == 0)
                        {
                            log.AddToLog("I", "Saving package installed data.");
                            if (savingDataHandler != null)
                            {
                                // When the caller supplies a save routine, it receives the
                                // selected host id and the parsed result, and the installer folder
                                // is deleted afterwards.
                                savingDataHandler(data.SelectedVirtualHost.id, installerResult);
                                log.AddToLog("I", "Finished saving extras data and deleting destination directory.");
                                MAMPCore.Utility.FileManager.DeleteDirectory(data.SelectedVirtualHost.documentroot + "\\" + MAMPCore.Constants.mampinstaller_app + "\\");

                            }
                            else
                            {
                                // Without a save routine, packages are saved directly. Single
                                // throws if the selected host is not in HostsCollection. Packages
                                // with id 0 are treated as unsaved and are attached to the stored
                                // host before SaveChanges.
                                VirtualHosts vhost = data.HostsCollection.Single(b => b.id == data.SelectedVirtualHost.id);
                                using (var model = new MAMPCore.Model.Model())
                                {
                                    VirtualHosts host = model.VirtualHosts.SingleOrDefault(a => a.id == data.SelectedVirtualHost.id);
                                    if (host != null)
                                    {
                                        // A missing stored host skips the save, but the id
                                        // copy-back loop below still runs.
                                        foreach (var package in vhost.installedPackages.Where(unsaved => unsaved.id == 0))
                                        {
                                            host.installedPackages.Add(package);
                                        }
                                        model.SaveChanges();
                                    }
                                    model.VirtualHosts.SingleOrDefault(a => a.id == data.SelectedVirtualHost.id);
                                    // Any package still at id 0 gets the stored id of the package
                                    // matching it on site path, site name, package name and
                                    // database name. SingleOrDefault throws if two stored packages
                                    // match.
                                    foreach (var package in vhost.installedPackages.Where(unsaved => unsaved.id == 0))
                                    {
                                        if (package.id == 0)
                                        {
                                            var hostq = model.VirtualHosts.SingleOrDefault(a => a.id == data.SelectedVirtualHost.id);
                                            if (hostq != null)
                                            {
                                                var packageq = hostq.installedPackages.SingleOrDefault(pack => pack.sitepath == package.sitepath && pack.sitename == package.sitename && pack.packagename == package.packagename && pack.dbname == package.dbname);
                                                if (packageq != null)
                                                {
                                                    package.id = packageq.id;
                                                }
                                            }
                                        }
                                    }
                                }
                                log.AddToLog("I", "Finished saving extras data and deleting destination directory.");
                                MAMPCore.Utility.FileManager.DeleteDirectory(data.SelectedVirtualHost.documentroot + "\\" + MAMPCore.Constants.mampinstaller_app + "\\");

                            }
                        }
                        else
                        {
                            log.AddToLog("E", "There was an error for saving installer data:" + installerResult.description);
                            if (MAMPCore.Utility.FileManager.DeleteDirectory(data.SelectedVirtualHost.documentroot + "\\" + MAMPCore.Constants.mampinstaller_app + "\\"))
                            {
                                log.AddToLog("I", "Deleted instalation folder for mampinstaller: " + data.SelectedVirtualHost.documentroot + "\\" + MAMPCore.Constants.mampinstaller_app + "\\");
                            }
                            // This path throws before EnableMonitoring runs, so the MySQL data
                            // watcher is not re-enabled here.
                            throw new Exception("Error during installation of extra. Please check logs for additional information.");
                        }
                    }
                    else
                    {
                        log.AddToLog("E", "After deserilize result code is null. Aborting save.");
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ExtrasIntall_errorinstalling, ZENVOFEN.Properties.Resources.ExtrasIntall_Installererror, MessageBoxButton.OK, MessageBoxImage.Error);
                        // On the null-result and empty-result paths the watcher is re-enabled
                        // before returning, just as on the success path at the end.
                        mysqlDataWatcher.EnableMonitoring();
                        return;
                    }
                }
                else
                {
                    log.AddToLog("E", "Result is null or empty, error in installing extra.");
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ExtrasIntall_errorinstalling, ZENVOFEN.Properties.Resources.ExtrasIntall_Installererror, MessageBoxButton.OK, MessageBoxImage.Error);
                    mysqlDataWatcher.EnableMonitoring();
                    return;
                }

                mysqlDataWatcher.EnableMonitoring();

            }));

            return false;
        }

        private void WindowsXamlHost_ChildChanged(object sender, EventArgs e)
        {

        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Ensures a per-host folder exists in the user snapshot folder, for example a folder named
        /// after host.servername, and opens a single-file picker there. Returns the chosen path, or
        /// null when the dialog is not confirmed.
        /// </summary>
        string GetFileNameForUnshapshot(VirtualHosts host)
        {
            string snapshotFolder = MAMPCore.Settings.Settings.GetCurrentUserSnapshotFolder() + host.servername + "\\";
            if (!FileManager.DoesDirectoryExists(snapshotFolder))
            {
                FileManager.CheckAndCreateDirectory(snapshotFolder, false, null);
            }

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = ZENVOFEN.Properties.Resources.ControlPanel_SnapshotFileFilterMask;
            dlg.FilterIndex = 1;
            dlg.InitialDirectory = snapshotFolder;
            dlg.Multiselect = false;
            // ShowDialog returns a nullable bool, so the comparison with true treats both false
            // and null as a cancel.
            bool? result = dlg.ShowDialog();
            if (result == true) return dlg.FileName;
            return null;
        }

        #region . WEBSTART

        /// <summary>
        /// On a pool thread, fetches the latest version metadata and, when it exists, writes two
        /// files. The first is the web-start config, with the running assembly's version inserted
        /// into an embedded template. The second is a home JSON file holding the latest version. If
        /// the metadata is null, nothing is written.
        /// </summary>
        private void UpdateWebStart()
        {
            Task.Factory.StartNew(() =>
            {
                ZENVOFEN.Model.LatestMampVersion latest = GetLatestVersionMetaData();
                if (latest != null)
                {
                    
                        string curVersion = MAMPCore.Utility.FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());

                        string getTemplate = MAMPCore.Utility.ResourceManager.GetResourceText("MAMPCore.Resources.Templates.mamp.conf.template.json");

                        // The version token in the embedded JSON template is replaced with the
                        // file version read from the executing assembly.
                        getTemplate = getTemplate.Replace(MAMPCore.Constants.MAMP_VERSION_MAMP, curVersion);

                        MAMPCore.Utility.FileManager.SaveTextToFile(MAMPCore.Settings.Settings.GetAllUsersMampWebAppFolder() + MAMPCore.Constants.MAMPWebStartAppMetaDataFile, getTemplate);

                        double vCurrent = MAMPCore.Utility.FileManager.GetDoubleFromFileVersion(curVersion);

                        double vLatest = MAMPCore.Utility.FileManager.GetDoubleFromFileVersion(latest.latestVersion);

                            // The version written to the feed folder comes from the fetched
                            // metadata, not from the running assembly.
                            MAMPCore.Utility.FileManager.SaveTextToFile(MAMPCore.Settings.Settings.GetAllUsersMampWebAppFeedFolder() + MAMPCore.Constants.MAMPWebStartAppHomeJson, "\"{\"currentVersion\":\"" + latest.latestVersion + "\"}\"");
                    
                }
            });

        }

        #endregion


        #region . NotifyIcon

        /// <summary>
        /// Removes the tray icon when the element unloads, so no icon stays behind after the view
        /// is gone.
        /// </summary>
        private void OnExampleUnloaded(object sender, RoutedEventArgs e)
        {
            this.NotifyIcon.RemoveIcon();
        }

        /// <summary>
        /// Adds the tray icon on demand when it is hidden, then shows a fixed new-version balloon.
        /// </summary>
        private void OnShowNotifyIconButtonClick(object sender, RoutedEventArgs e)
        {
            if (!this.NotifyIcon.ShowTrayIcon)
            {
                this.NotifyIcon.AddIcon();
            }

            this.NotifyIcon.ShowBalloonTip("MAMP PRO", "New version detected 🆕" + Environment.NewLine + "MAMP PRO has detected new version of MAMP PRO 5.1.0 🆕", this.NotifyIcon.TrayIcon, true, false, 10);
        }

        /// <summary>
        /// typeNotify: 1 : found latest version
        /// typeNotify: -- other -- found ( not so )  latest version
        /// </summary>
        private void ShowNotifyIconNewVersion(string version, int typeNotify)
        {
            // The icon is added lazily, because a balloon needs a visible tray icon to attach to.
            if (!this.NotifyIcon.ShowTrayIcon)
            {
                this.NotifyIcon.AddIcon();
            }

            // A typeNotify of 1 means the installed version is current. Any other value reports
            // `version` as new, worded as a beta when the beta caption setting is non-empty.
            if (typeNotify == 1)
            {
                // Latest version
                this.NotifyIcon.ShowBalloonTip("MAMP PRO", "Latest version of MAMP PRO is already installed. 🆗", this.NotifyIcon.TrayIcon, true, false, 10);
            }
            else
            {
                if (!string.IsNullOrEmpty(MAMPCore.Settings.Settings.GetPROBetaVersionWithCaption()))
                {
                    // Latest version BETA
                    this.NotifyIcon.ShowBalloonTip("MAMP PRO BETA", "New BETA version detected 🆕" + Environment.NewLine + "MAMP PRO has detected new BETA version of MAMP PRO " + version + " 🆕", this.NotifyIcon.TrayIcon, true, false, 10);
                }
                else
                {
                    // New version from
                    this.NotifyIcon.ShowBalloonTip("MAMP PRO", "New version detected 🆕" + Environment.NewLine + "MAMP PRO has detected new version of MAMP PRO " + version + " 🆕", this.NotifyIcon.TrayIcon, true, false, 10);
                }
                
            }
        

        }

        /// <summary>
        /// Clicking any balloon opens the downloads page for the current language code, whichever
        /// notification produced it.
        /// </summary>
        private void NotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            OpenDocumentOnSystemExt("http://www.vendor.example/" + Settings.GetCurrentLanguageCodeGetDefault() + "/downloads/index.html");
        }

        /// <summary>
        /// Shapes the callout arrow of the tray popup so it points at the icon. Nothing is changed
        /// when the popup holds no RadCallout. The overflow area gets computed geometry, while a
        /// taskbar popup is shifted along its edge and given fixed arrow points.
        /// </summary>
        private void OnNotifyIconPopupOpening(object sender, NotifyIconPopupOpeningEventArgs e)
        {
            RadCallout callOut = e.PopupWindow.ChildrenOfType<RadCallout>().FirstOrDefault();
            if (callOut == null)
            {
                return;
            }

            // In the overflow area the icon can lie on any side of the popup. The arrow tip is set
            // just outside the side facing the anchor, and the base is a 100-unit segment through
            // the popup centre, perpendicular to the line from the anchor.
            if (e.IsInTaskbarOverflowPopup)
            {
                int size = 100;

                double midX = e.Location.X + e.Size.Width / 2;
                double midY = e.Location.Y + e.Size.Height / 2;
                double x1 = e.AnchorPoint.X;
                double y1 = e.AnchorPoint.Y;

                // This is the unit vector from the anchor to the popup centre. For example, with
                // Location (200,100), Size 200×100 and anchor (150,130), the centre is (300,150),
                // the vector is (150,20), the length is about 151.3, and the unit vector is about
                // (0.991,0.132).
                double dirX = midX - x1;
                double dirY = midY - y1;
                double distance = Math.Sqrt(dirX * dirX + dirY * dirY);

                dirX /= distance;
                dirY /= distance;

                // The base ends lie 50 units (100/2 in integer arithmetic) either side of the
                // centre, along the perpendicular (dirY, -dirX). In the example above they land
                // near (306.6,100.5) and (293.4,199.5).
                double x2 = midX + (size / 2) * dirY;
                double y2 = midY - (size / 2) * dirX;
                double x3 = midX - (size / 2) * dirY;
                double y3 = midY + (size / 2) * dirX;

                // The sides are tested in the order left, top, right, else bottom. The coordinate
                // of 0.1 outside the 0–1 box puts the tip past that edge. In the example, the
                // anchor is left of the popup, giving (-0.1, 30/100 = 0.3).
                if (e.AnchorPoint.X < e.Location.X)
                {
                    callOut.ArrowAnchorPoint = new Point(-0.1, Math.Abs(e.Location.Y - e.AnchorPoint.Y) / e.Size.Height);
                }
                else if (e.AnchorPoint.Y < e.Location.Y)
                {
                    callOut.ArrowAnchorPoint = new Point(Math.Abs(e.Location.X - e.AnchorPoint.X) / e.Size.Width, -0.1);
                }
                else if (e.AnchorPoint.X > e.Location.X + e.Size.Width)
                {
                    callOut.ArrowAnchorPoint = new Point(1.1, Math.Abs(e.Location.Y - e.AnchorPoint.Y) / e.Size.Height);
                }
                else
                {
                    callOut.ArrowAnchorPoint = new Point(Math.Abs(e.Location.X - e.AnchorPoint.X) / e.Size.Width, 1.1);
                }

                // Base points are stored as fractions of the popup size. In the example they
                // become about (0.533,0.005) and (0.467,0.996).
                callOut.ArrowBasePoint1 = new Point(Math.Abs(x2 - e.Location.X) / e.Size.Width, Math.Abs(y2 - e.Location.Y) / e.Size.Height);
                callOut.ArrowBasePoint2 = new Point(Math.Abs(x3 - e.Location.X) / e.Size.Width, Math.Abs(y3 - e.Location.Y) / e.Size.Height);
                return;
            }

            // For a normal taskbar, the popup is shifted 30% of its inner size (size minus the
            // callout margins) along the taskbar edge. The arrow tip sits 80% along, just outside
            // the edge that faces the taskbar.
            switch (e.TaskbarEdge)
            {
                case ScreenEdge.Left:
                    {
                        // For example, a height of 200 with top and bottom margins of 10 moves the
                        // popup up by 0.3 × 180 = 54 units.
                        e.Location = new Point(e.Location.X, e.Location.Y - .3 * (e.Size.Height - callOut.Margin.Top - callOut.Margin.Bottom));
                        callOut.ArrowAnchorPoint = new Point(-0.1, 0.8);
                        callOut.ArrowBasePoint1 = new Point(0.5, 1);
                        callOut.ArrowBasePoint2 = new Point(0.5, 0.6);
                        break;
                    }

                case ScreenEdge.Top:
                    {
                        e.Location = new Point(e.Location.X - .3 * (e.Size.Width - callOut.Margin.Left - callOut.Margin.Right), e.Location.Y);
                        callOut.ArrowAnchorPoint = new Point(0.8, -0.1);
                        callOut.ArrowBasePoint1 = new Point(1, 0.5);
                        callOut.ArrowBasePoint2 = new Point(0.6, 0.5);
                        break;
                    }

                case ScreenEdge.Right:
                    {
                        e.Location = new Point(e.Location.X, e.Location.Y - .3 * (e.Size.Height - callOut.Margin.Top - callOut.Margin.Bottom));
                        callOut.ArrowAnchorPoint = new Point(1.1, 0.8);
                        callOut.ArrowBasePoint1 = new Point(0.5, 1);
                        callOut.ArrowBasePoint2 = new Point(0.5, 0.6);
                        break;
                    }
				
                case ScreenEdge.Bottom:
                    {
                        e.Location = new Point(e.Location.X - .3 * (e.Size.Width - callOut.Margin.Left - callOut.Margin.Right), e.Location.Y);
                        callOut.ArrowAnchorPoint = new Point(0.8, 1.1);
                        callOut.ArrowBasePoint1 = new Point(1, 0.5);
                        callOut.ArrowBasePoint2 = new Point(0.6, 0.5);
                        break;
                    }
            }
        }

        private void OnShowNotifyIconButtonLoaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion



        /// <summary>
        /// typeNotify: 1 : found latest version
        /// typeNotify: -- other -- found ( not so )  latest version
        /// </summary>
        /// <param name="version"></param>
        /// <param name="typeNotify"></param>
        private void DoShowNotifyIcon(string version, int typeNotify)
        {
            // Forwards to ShowNotifyIconNewVersion with the same meaning for typeNotify.
            ShowNotifyIconNewVersion(version, typeNotify);
        }
        #region General
        private void General_Button_Click_1(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem(@"C:\temp\");
        }
        /// <summary>
        /// Picks a database name of the form packagename_N by asking CheckDatabase about each
        /// candidate in turn. The loop stops at the first name for which CheckDatabase returns
        /// true, and returns that name.
        /// </summary>
        private string GenerateWpDbMetaData(string servername, string packagename)
        {
            Regex rgx = new Regex("[^a-zA-Z0-9]");
            rgx.Replace(servername, string.Empty);
            string dbName = packagename + "_1";


            // The counter starts at 2 because packagename_1 is checked first. When every check
            // returns false, the last name assigned is packagename_29, since the loop ends once i
            // reaches 30.
            int i = 2;
            int maxSlots = 30;
            while (i < maxSlots)
            {
                bool exists = CheckDatabase(dbName, false);

                if (exists)
                {
                    // Setting i past maxSlots ends the loop without changing dbName. For example,
                    // with "wp", a true result for wp_1 returns wp_1 at once.
                    i = maxSlots + 1;
                    continue;
                }

                dbName = packagename + "_" + i.ToString();

                i = i + 1;
            }
            return dbName;
        }
        #endregion
    }

}
