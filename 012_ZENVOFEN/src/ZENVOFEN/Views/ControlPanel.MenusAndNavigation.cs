/*
 * Handles the control panel's menu commands, its list and radio-button navigation, and the work
 * that follows a server start or stop. Menu handlers open modal dialogs such as the MySQL tools,
 * the hosts file, serial entry, About and the summary. They also open fixed web pages or start the
 * latest-version worker, and the MySQL tools first require the MySQL service to be active. Grid
 * selections and radio-button names are matched against constants and routed to NavigationManager
 * pages; SelectPageBasedOnType also keeps the matching radio button checked.
 * FinishedStartStopServers first reads the MySQL version from files in the all-users DB folder, on
 * the UI thread. It then warns, offers a database upgrade or refreshes the database lists, hides
 * the loading indicator, may open the start page once, and logs loaded modules before publishing
 * StartOrStopServersAgregator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Infrastructure;
using Infrastructure.Aggregators;
using Infrastructure.Model;
using Infrastructure.Services;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using ZENVOFEN.Model;
using ZENVOFEN.Services;
using ZENVOFEN.Utility;
using ZENVOFEN.Windows;
using Prism.Events;
using Prism.Regions;
using Logger;
using MahApps.Metro.Controls;
using Proc = System.Diagnostics.Process;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Asks for the Extras view through the event aggregator instead of navigating directly;
        /// when the aggregator is null the click does nothing.
        /// </summary>
        private void MenuItem_Click_Extras(object sender, RoutedEventArgs e)
        {
            if (eventAggregator != null)
                eventAggregator.GetEvent<SelectViewAggregator>().Publish(SelectViewType.Extras);
        }
        /// <summary>
        /// Runs the MySQL check command in a modal window. The stored password is passed through
        /// Conversions.basicconverttodec before it reaches the window, and nothing opens unless the
        /// MySQL service is active.
        /// </summary>
        private void MenuItem_Click_MySQLVerify(object sender, RoutedEventArgs e)
        {
            if (!CheckIfMySQLServiceisActive())
            {
                return;
            }
            var pass = Conversions.basicconverttodec(appDataSettings.mysqlpassword);
            var verify = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.Check, pass);
            // Setting Owner keeps the modal window tied to the control panel; ShowDialog blocks
            // this handler until the window closes.
            verify.Owner = this;
            verify.ShowDialog();
        }
        /// <summary>
        /// Same flow as the verify handler, with the Repair command.
        /// </summary>
        private void MenuItem_Click_MySQLRepair(object sender, RoutedEventArgs e)
        {
            if (!CheckIfMySQLServiceisActive())
            {
                return;
            }
            var pass = Conversions.basicconverttodec(appDataSettings.mysqlpassword);
            var verify = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.Repair, pass);
            verify.Owner = this;
            verify.ShowDialog();
        }
        /// <summary>
        /// Same flow as the verify handler, with the Upgrade command.
        /// </summary>
        private void MenuItem_Click_MySQLUpgrade(object sender, RoutedEventArgs e)
        {
            if (!CheckIfMySQLServiceisActive())
            {
                return;
            }
            var pass = Conversions.basicconverttodec(appDataSettings.mysqlpassword);
            var verify = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.Upgrade, pass);
            verify.Owner = this;
            verify.ShowDialog();
        }
        /// <summary>
        /// Guard shared by the three MySQL tool handlers: returns true only when the MySQL service
        /// reports active, otherwise shows a warning owned by the main window and returns false so
        /// the caller stops.
        /// </summary>
        bool CheckIfMySQLServiceisActive()
        {
            var active = ServiceHelper.IsServiceActive(Constants.mysqlservicename);
            if (!active)
            {
                var mainWindow = Application.Current.MainWindow;
                MessageBox.Show(mainWindow, ZENVOFEN.Properties.Resources.ControlPanel_MessageMAMPServersNotStarted, ZENVOFEN.Properties.Resources.ControlPanel_MessageMAMPServersNotStartedCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Shows the system hosts file read-only in a text viewer, or a warning when the file at
        /// the path from HostsFileManager does not exist.
        /// </summary>
        private void MenuItem_Click_Tools(object sender, RoutedEventArgs e)
        {
            string pathToHostsFile = (new HostsFileManager()).GetPathToHostsFile();
            if (FileManager.FileExists(pathToHostsFile))
            {
                string text = FileManager.LoadTextFromFile(pathToHostsFile);
                TextViewer viewer = new TextViewer("Hosts", text, true);
                viewer.ShowDialog();
            }
            else
            {
                var main = Application.Current.MainWindow;
                MessageBox.Show(main, ZENVOFEN.Properties.Resources.ToolsHostsFile_HostsFileCouldNotLocate, ZENVOFEN.Properties.Resources.ToolsHostsFile_HostsFileCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
       
        /// <summary>
        /// This and the following link handlers each pass one fixed web address to
        /// OpenDocumentOnSystem; their numbered names do not say which menu entry they serve, so
        /// the markup's Click attributes are what connect them to menu items.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("https://documentation.vendor.example");
        }

        private void MenuItem_Click_Question1(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("https://documentation.vendor.example/en/pro-windows/");
        }
       
        private void MenuItem_Click_8(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("http://www.vendor.example");
        }
       
        private void MenuItem_Click_10(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("http://www.vendor-video.example");
        }
       
        private void MenuItem_Click_12(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("http://support.vendor.example/home");
        }
       
        private void MenuItem_Click_13(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("http://bugs.vendor.example/my_view_page.php");
        }
       
        private void MenuItem_Click_11(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("http://social.vendor.example/en");
        }

        private void MenuItem_Click_14(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("https://www.vendor.example/en/retrieve-serial-numbers/");
        }

        /// <summary>
        /// Opens the serial-entry dialog and, only when it reports a valid serial, stores the text
        /// in the row with id 1 of phpcachesdataelva.
        /// </summary>
        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            EnterSerial dialog = new EnterSerial();
            dialog.ShowDialog();

            if (dialog.serialok)
            {
                using (var ctx = new MAMPCore.Model.Model())
                {
                    var elva = ctx.phpcachesdataelva.SingleOrDefault(w => w.id == 1);
                    elva.text = dialog.serialtext;
                    // The save has to come before the rows are re-read, so that IsBought judges
                    // the list that includes the new serial.
                    SaveContext(ctx, null);
                    List<phpcachesdataelva> intarray = ctx.phpcachesdataelva.ToList();
                    // ShowBuy is the negation of AppUtility.IsBought over all rows: a bought state
                    // hides the buy option.
                    data.ShowBuy = !AppUtility.IsBought(intarray);
                }
            }
        }
        /// <summary>
        /// Starts the latest-version check on workerLatestVersion from inside a dispatcher call.
        /// </summary>
        private void MenuItem_Click_9(object sender, RoutedEventArgs e)
        {
            // Get latest MAMP version
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // BackgroundWorker.RunWorkerAsync throws when the worker is already running, so a
                // second click while a check is in progress only logs and returns.
                if (!workerLatestVersion.IsBusy)
                {
                    log.Add2Log("I", "Starting latest MAMP version check.");
                    VersionArgumentComplex versionarguments = new VersionArgumentComplex();
                    versionarguments.argument = 1;
                    // The worker gets the shared data object along with argument 1 so it can write
                    // its result back to the panel's data.
                    versionarguments.dataContext = data;
                    workerLatestVersion.RunWorkerAsync(versionarguments);
                }
                else
                {
                    log.Add2Log("I", "Get latest version thread already busy.");
                }
            }));
        }
        /// <summary>
        /// Opens a modal summary viewer built from the current data and app settings.
        /// </summary>
        void MenuItem_Summary(object sender, RoutedEventArgs e)
        {
            var summary = new TextViewer(true, ZENVOFEN.Properties.Resources.ControlPanel_Summary, data, appDataSettings);
            summary.ShowDialog();
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // About receives DeepCompareMampProObjects as a constructor argument and is owned by
            // this window.
            var about = new About(DeepCompareMampProObjects);
            about.Owner = this;
            about.ShowDialog();
        }

        private void btnBugBase_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Button handler that opens the start page.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            OpenMAMPStartPage();
        }
        /// <summary>
        /// Button handler that toggles the servers through StartOrStopServers.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            StartOrStopServers();
        }

        /// <summary>
        /// Maps the selected row of the servers grid to its settings page by comparing servername
        /// with the server-name constants; a name matching none of them selects no page.
        /// </summary>
        private void dgServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative SelectedIndex means the selection was cleared, which also raises this
            // event, so there is nothing to navigate to.
            if (((DataGrid)sender).SelectedIndex < 0) return;
            // Exactly one added item is expected; any other count, including zero, throws.
            if (e.AddedItems.Count == 1)
            {
                foreach (Server item in e.AddedItems)
                {
                    if (item.servername == Constants.serverNameApache)
                    {
                       
                        NavigationManager.NavigateToPage(PageSelect.Apache);
                    }
                    else if (item.servername == Constants.serverNameNginx)
                    {
                        
                        NavigationManager.NavigateToPage(PageSelect.Nginx);
                    }
                    else if (item.servername == Constants.serverNameMySQL)
                    {
                        
                        NavigationManager.NavigateToPage(PageSelect.MySQL);
                    }
                    else if (item.servername == Constants.serverNameDynDNS)
                    {
                        
                        NavigationManager.NavigateToPage(PageSelect.DynDNS);
                    }
                    else if (item.servername == Constants.serverNameSMTP)
                    {
                        
                        NavigationManager.NavigateToPage(PageSelect.SMTP);
                    }
                }
            }
            else
            {
                throw new Exception("Number of pages in count is bigger then 1!");
            }
        }
        /// <summary>
        /// Same pattern as the servers grid for the main settings sections: hosts, ports and editor
        /// settings, matched on SettingsName.
        /// </summary>
        private void dgMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared selection; nothing to open.
            if (((DataGrid)sender).SelectedIndex < 0) return;
            if (e.AddedItems.Count == 1)
            {

                foreach (SettingsSectionMAMPPRO item in e.AddedItems)
                {
                    if (item.SettingsName == Constants.sectionHosts)
                    {
                      
                        NavigationManager.NavigateToPage(PageSelect.Hosts);
                    }
                    else if (item.SettingsName == Constants.sectionPorts)
                    {
                        NavigationManager.NavigateToPage(PageSelect.Ports);
                    }
                    else if (item.SettingsName == Constants.sectionEditor)
                    {
                        NavigationManager.NavigateToPage(PageSelect.EditorSettings);
                    }
                }
            }
            else
            {
                throw new Exception("Number of pages in count of main section is bigger then 1!");
            }
        }
        /// <summary>
        /// Same pattern for the languages grid, matching LanguageName against the PHP, Python, Perl
        /// and Ruby constants.
        /// </summary>
        private void dgLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared selection; nothing to open.
            if (((DataGrid)sender).SelectedIndex < 0) return;
            if (e.AddedItems.Count == 1)
            {

                foreach (Languages item in e.AddedItems)
                {
                    if (item.LanguageName == Constants.languagePHP)
                    {
                      
                        NavigationManager.NavigateToPage(PageSelect.PHPLang);
                    }
                    else if (item.LanguageName == Constants.languagePython)
                    {
                        
                        NavigationManager.NavigateToPage(PageSelect.PythonLang);
                    }
                    else if (item.LanguageName == Constants.languagePerl)
                    {
                        
                        NavigationManager.NavigateToPage(PageSelect.PerlLang);
                    }
                    else if (item.LanguageName == Constants.languageRuby)
                    {
                        
                        NavigationManager.NavigateToPage(PageSelect.RubyLang);
                    }
                }
            }
            else
            {
                throw new Exception("Number of pages in count of language section is bigger then 1!");
            }
        }

        /// <summary>
        /// Reads SelectedVirtualHost through a cast of data to Infrastructure.Services.Model and
        /// hands it to OpenEditorWithVirtualHost.
        /// </summary>
        private void btnEditorOpen_Click(object sender, RoutedEventArgs e)
        {
            var singleHost = ((Infrastructure.Services.Model)data).SelectedVirtualHost;
            OpenEditorWithVirtualHost(singleHost);
        }

        /// <summary>
        /// Opens an editor window for a host on the port its server listens on. Shared by the
        /// editor button and OverviewOpenHostInEditor.
        /// </summary>
        void OpenEditorWithVirtualHost(VirtualHosts singleHost)
        {
            // Refuses a null host and also a host whose GUID is no longer in HostsCollection, such
            // as one removed after it was selected.
            if (singleHost == null || !VirtualHostsHelper.CheckHostPresentInCollection(data.HostsCollection, singleHost.GUID))
            {
                var mainWindow = Application.Current.MainWindow;
                MessageBox.Show(mainWindow, "Please select virtual host", "Selection");
                return;
            }
           
            // The port is chosen from the host's flags, with nginx taking priority. For example,
            // sslenabled true and nginxserver false gives data.sslport; nginxserver true and
            // sslenabled false gives data.NginxPort.
            int port = singleHost.sslenabled == true ? data.sslport : data.apacheport;
            if (singleHost.nginxserver == true)
            {
                port = singleHost.sslenabled == true ? data.NginxSSLport : data.NginxPort;
            }
            // Without a window manager no editor opens and the user gets no message.
            if (windowmanager != null)
            {
                windowmanager.CreateWindow(typeof(ViewEditor), singleHost, port, eventAggregator);
            }
        }
      
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Uses the clicked radio button's Name as the page key, so renaming a button in the markup
        /// breaks its navigation unless SelectPageToOpen changes to match.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton clicked = sender as RadioButton;
            SelectPageToOpen(clicked.Name);
        }

        /// <summary>
        /// Turns a radio-button name into a SelectViewType and defers to SelectPageBasedOnType; a
        /// name that matches none of the branches does nothing.
        /// </summary>
        void SelectPageToOpen(string page)
        {
            // The region manager must be set before any page is selected, otherwise this throws.
            if (regionManager == null)
            {
                throw new Exception("Region manager is null in Control Panel.");
            }
            if (page == "rbApache")
            {
                SelectPageBasedOnType(SelectViewType.Apache);
            }
            else if (page == "rbNginx")
            {
                SelectPageBasedOnType(SelectViewType.Nginx);
            }
            else if (page == "rbMySQL")
            {
                SelectPageBasedOnType(SelectViewType.MySQL);
            }
            else if (page == "rbDNS")
            {
                SelectPageBasedOnType(SelectViewType.DynDNS);
            }
            else if (page == "rbSMTP")
            {
                SelectPageBasedOnType(SelectViewType.SMTP);
            }
            else if (page == "rbHosts")
            {
                // SelectViewType.Hosts has no case of its own in SelectPageBasedOnType and reaches
                // the hosts page through its default branch.
                SelectPageBasedOnType(SelectViewType.Hosts);
            }
            else if (page == "rbPorts")
            {
                SelectPageBasedOnType(SelectViewType.Ports);
            }
            else if (page == "rbEditor")
            {
                SelectPageBasedOnType(SelectViewType.EditorSettings);
            }
            else if (page == "rbPHP")
            {
                SelectPageBasedOnType(SelectViewType.PHP);
            }
            else if (page == "rbPerl")
            {
                SelectPageBasedOnType(SelectViewType.Perl);
            }
            else if (page == "rbPython")
            {
                SelectPageBasedOnType(SelectViewType.Python);
            }
            else if (page == "rbRuby")
            {
                SelectPageBasedOnType(SelectViewType.Ruby);
            }
            else if (page == "rbMemcached")
            {
                SelectPageBasedOnType(SelectViewType.Memcached);
            }
            else if (page == "rbCloud")
            {
                SelectPageBasedOnType(SelectViewType.Cloud);
            }
            else if (page == "rbRedis")
            {
                SelectPageBasedOnType(SelectViewType.Redis);
            }
        }
        /// <summary>
        /// Reads the version file, logs its path and content, and classifies the text through
        /// MySQLUpgradeInfo.
        /// </summary>
        MySQLVersion CheckMySQLVersion(string path)
        {
            log.Add2Log("I", "Cheking version with: " + path);
            var contentOfFile = FileManager.LoadTextFromFile(path);
            log.Add2Log("I", "Current MySQL version is: " + contentOfFile);
            // The classifier is called again for each comparison on the same content. A text that
            // matches none of FiveFour, FiveFive or FiveSix falls through to FiveSeven.
            if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(contentOfFile) == MySQLVersion.FiveFour)
            {
                return MySQLVersion.FiveFour;
            }
            if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(contentOfFile) == MySQLVersion.FiveFive)
            {
                return MySQLVersion.FiveFive;
            }
            if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(contentOfFile) == MySQLVersion.FiveSix)
            {
                return MySQLVersion.FiveSix;
            }
            return MySQLVersion.FiveSeven;
        }
        /// <summary>
        /// Finds the MySQL version from mysql_upgrade_info first, then from dbversion.txt,
        /// returning FiveSeven only when neither file exists.
        /// </summary>
        MySQLVersion TryToGetMySQLVersionFromFiles()
        {
            var file = "mysql_upgrade_info";
            // The path is built by plain string concatenation, so the folder from
            // GetAllUsersDBFolder must end with a path separator for the file to be found.
            var path = Settings.GetAllUsersDBFolder() + file;
            
            // CheckMySQLVersion yields only four values and all four are handled here. As long as
            // the file does not change between reads, an existing first file decides the result
            // and dbversion.txt is not consulted. Each check reads and logs the file again.
            if (FileManager.FileExists(path))
            {
                // A text that names no version (FiveSeven) is returned as 5.5 (FiveFour) here.
                if (CheckMySQLVersion(path) == MySQLVersion.FiveFour)
                {
                    return MySQLVersion.FiveFour;
                }
                if (CheckMySQLVersion(path) == MySQLVersion.FiveSeven)
                {
                    return MySQLVersion.FiveFour;
                }
                if (CheckMySQLVersion(path) == MySQLVersion.FiveFive)
                {
                    return MySQLVersion.FiveFive;
                }
                if (CheckMySQLVersion(path) == MySQLVersion.FiveSix)
                {
                    return MySQLVersion.FiveSix;
                }
            }
            // Second source, with the same mapping as the first.
            file = "dbversion.txt";
            path = Settings.GetAllUsersDBFolder() + file;
            if (FileManager.FileExists(path))
            {
                if (CheckMySQLVersion(path) == MySQLVersion.FiveFour)
                {
                    return MySQLVersion.FiveFour;
                }
                if (CheckMySQLVersion(path) == MySQLVersion.FiveSeven)
                {
                    return MySQLVersion.FiveFour;
                }
                if (CheckMySQLVersion(path) == MySQLVersion.FiveFive)
                {
                    return MySQLVersion.FiveFive;
                }
                if (CheckMySQLVersion(path) == MySQLVersion.FiveSix)
                {
                    return MySQLVersion.FiveSix;
                }
            }
            
            
            
        
            // Reached only when neither version file exists. FinishedStartStopServers treats
            // FiveSeven like FiveFive and offers the database upgrade.
            return MySQLVersion.FiveSeven;
        }
       
        /// <summary>
        /// Returns the raw content of the first version file found, in the same order as
        /// TryToGetMySQLVersionFromFiles, or an empty string when neither exists.
        /// </summary>
        string GetPROMySQLVersionAsText()
        {
            var file = "mysql_upgrade_info";
            var path = Settings.GetAllUsersDBFolder() + file;
            
            if (FileManager.FileExists(path))
            {
                return  FileManager.LoadTextFromFile(path);
            }
            file = "dbversion.txt";
            path = Settings.GetAllUsersDBFolder() + file;
            if (FileManager.FileExists(path))
            {
                return FileManager.LoadTextFromFile(path);
            }
            
            
            return string.Empty;
        }
        /// <summary>
        /// True when the MySQL service is active, or else when a MySQL process is found through
        /// ProccessHelper with the all-users DB folder as its last argument; false otherwise.
        /// </summary>
        bool IsMySQLMAMPPRORunnig()
        {
            var result = false;
            if (ServiceHelper.IsServiceActive(Constants.mysqlservicename))
            {
                return true;
            }
            var foundProcess = ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, Settings.GetAllUsersDBFolder());
            if (foundProcess)
            {
                return true;
            }
            return result;
        }
        /// <summary>
        /// Called at the end of a start or stop; its ordering matters because later steps rely on
        /// the servers' new state.
        /// </summary>
        void FinishedStartStopServers()
        {
            // Final thing to do - and we know if finished by disabling progress indicator.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The failure handling for save-and-restart runs before the MySQL checks.
                // Dispatcher.Invoke is synchronous, so the whole block finishes before the
                // indicator is hidden.
                IfSaveAndRestartFailed();
               if (IsMySQLMAMPPRORunnig())
               {
                // FiveFour, which also covers a version file that names no version, shows a
                // warning only. FiveFive, or FiveSeven from missing files, asks whether to
                // upgrade. FiveSix refreshes the database lists.
                var mysqlVersion = TryToGetMySQLVersionFromFiles();
                   if (mysqlVersion == MySQLVersion.FiveFour)
                   {
                       var mainWindow = Application.Current.MainWindow;
                       MessageBox.Show(mainWindow, "MAMP PRO has detected version MySQL 5.5. Please install MAMP PRO 3.3.1 and upgrade to MySQL 5.6 before continuing. Thank you.", "MySQL version", MessageBoxButton.OK, MessageBoxImage.Warning);
                   }
                   else if (mysqlVersion == MySQLVersion.FiveFive || mysqlVersion == MySQLVersion.FiveSeven)
                   {
                       var mainWindow = Application.Current.MainWindow;
                       var doUpgrade = MessageBox.Show(mainWindow, "MySQL need to upgrade databases to version 5.7. It is highly recommended that you do upgrade process now. Would you continue with upgrade process now?", "MySQL upgrade", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                       if (doUpgrade == MessageBoxResult.Yes)
                       {
                           // The upgrade window is modal and gets the data, the log and the
                           // all-users DB folder.
                           var upgrade = new MySQLTransferDatabasesSimple(1, 2, 0, data, log, Settings.GetAllUsersDBFolder());
                           upgrade.ShowDialog();
                       }

                   }
                   else
                   {
                       // Reached only for FiveSix.
                       DoPostStartMySQLUpdates();
                   }
               }
            }));

            // The loading indicator is hidden only after the version checks and any upgrade dialog
            // have closed.
            HideLoadingIndicatorUI();
            log.Add2Log("I", "Finished starting or stopping services - OK.");
            
            // AppFirstStart is cleared before the delayed task is scheduled, so the start page
            // opens at most once per run even if servers restart.
            if (boolOpenStartPageOnMAMPStart && AppFirstStart)
            {
                AppFirstStart = false;
                // The one-second wait runs on a pool thread; the continuation runs on the caller's
                // synchronization context. TaskScheduler.FromCurrentSynchronizationContext throws
                // when the calling thread has none, so this method needs to be called where a
                // context exists.
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1000);
                }).ContinueWith((continuaton) =>
                {
                    // The start page opens only if both the MySQL and Apache processes are found
                    // after the wait.
                    if (IsProcessActiveByName(Constants.PROC_MYSQL) && IsProcessActiveByName(Constants.PROC_APACHE))
                    {
                        Thread.Sleep(500);
                        OpenMAMPStartPage();
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            // Load all modules and log to file for debug
            Task.Factory.StartNew(() =>
            {
                // Module listing runs in the background because attaching to the server processes
                // takes time.
                var attachedToModules = (new ProcessModules()).AttachToProcessAndGetModules();
                log.Add2Log("I", "Modules used by apache and mysql servers.");
                log.Add2Log("I", attachedToModules);
            }).ContinueWith((continuation) =>
            {
                // A failure in the listing is only logged; the event below is published whether or
                // not the listing succeeded.
                if (continuation.Exception != null)
                {
                    log.Add2Log("E", "there was an error in generating modules list.");
                }
                
                // Publish later as it takes some time
                if (eventAggregator != null)
                {
                    // The continuation runs on the default scheduler, so subscribers are notified
                    // from a pool thread unless their subscription marshals to the UI.
                    eventAggregator.GetEvent<StartOrStopServersAgregator>().Publish();
                }
            });
        }
        /// <summary>
        /// Stores the watcher in watcherMySQLCallback and refreshes the MySQL database lists on the
        /// UI thread. Calling it without an argument sets the field to null, replacing any earlier
        /// watcher.
        /// </summary>
        private void DoPostStartMySQLUpdates(MySQLDatabaseQueueWatcher watcher = null)
        {
            watcherMySQLCallback = watcher;
            // Invoke runs the refresh at once, including when the caller is already on the
            // dispatcher thread, as it is from FinishedStartStopServers.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                UpdateMySQLDatabasesLists(false);
            }));
        }

        /// <summary>
        /// Shows the page of the view type and checks its radio button. Memcached, Redis and the
        /// cloud have no page of their own: their settings are the modules' views in the content
        /// region. Extras are installed per host, so they show the hosts page.
        /// </summary>
        private void SelectPageBasedOnType(SelectViewType type)
        {
            switch (type)
            {
                case SelectViewType.Apache: rbApache.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.Apache); break;
                case SelectViewType.Nginx: rbNginx.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.Nginx); break;
                case SelectViewType.MySQL: rbMySQL.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.MySQL); break;
                case SelectViewType.DynDNS: rbDNS.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.DynDNS); break;
                case SelectViewType.SMTP: rbSMTP.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.SMTP); break;
                case SelectViewType.Ports: rbPorts.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.Ports); break;
                case SelectViewType.EditorSettings: rbEditor.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.EditorSettings); break;
                case SelectViewType.PHP: rbPHP.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.PHPLang); break;
                case SelectViewType.Perl: rbPerl.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.PerlLang); break;
                case SelectViewType.Python: rbPython.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.PythonLang); break;
                case SelectViewType.Ruby: rbRuby.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.RubyLang); break;
                case SelectViewType.Memcached: rbMemcached.IsChecked = true; break;
                case SelectViewType.Cloud: rbCloud.IsChecked = true; break;
                case SelectViewType.Redis: rbRedis.IsChecked = true; break;
                default: rbHosts.IsChecked = true; NavigationManager.NavigateToPage(PageSelect.Hosts); break;
            }
        }

        /// <summary>
        /// Makes the host the selected one and shows it on the hosts page.
        /// </summary>
        private void SelectVirtualHostInHostsPage(VirtualHosts host)
        {
            // A null host leaves the current selection and page unchanged.
            if (host == null) return;
            // The selection is set before navigating so the hosts page shows this host when it
            // appears.
            data.SelectedVirtualHost = host;
            SelectPageBasedOnType(SelectViewType.Hosts);
        }

        /// <summary>
        /// Passes the host straight on, so it gets the same null and missing-host checks as the
        /// editor button.
        /// </summary>
        private void OverviewOpenHostInEditor(VirtualHosts host)
        {
            OpenEditorWithVirtualHost(host);
        }

        /// <summary>
        /// Opens the host's site: its own port when it names one, else the port of its web server
        /// (nginx or Apache) for http or https.
        /// </summary>
        private void OpenSelectedHostInBrowser(VirtualHosts host)
        {
            ItemOpenBrowserInDataGrid(host);
        }

        /// <summary>
        /// Opens the log file of the type in a viewer, as the log menu does.
        /// </summary>
        private void OpenLogWindowBasedOnType(LogOpenType type)
        {
            // Each log type pairs an application name with the log path held in data; a
            // LogOpenType not listed here opens nothing.
            switch (type)
            {
                case LogOpenType.Apache: OpenLogFileInTextViewer(Constants.APP_APACHE, data.logfilesdir); break;
                case LogOpenType.Nginx: OpenLogFileInTextViewer(Constants.APP_NGINX, data.NginxLogFile); break;
                case LogOpenType.MySQL: OpenLogFileInTextViewer(Constants.APP_MYSQL, data.mysqlerrorloglocation); break;
                case LogOpenType.PHP: OpenLogFileInTextViewer(Constants.APP_PHP, data.logfilesPHP); break;
                case LogOpenType.DynDNS: OpenLogFileInTextViewer(Constants.APP_DNSSERVICE, data.dnsservicelogfile); break;
                case LogOpenType.SMTP: OpenLogFileInTextViewer(Constants.APP_SMTP, data.smtplogfile); break;
                case LogOpenType.Memcached: OpenLogFileInTextViewer("memcached", data.logmemcache); break;
                case LogOpenType.Redis: OpenLogFileInTextViewer("redis", data.RedisLogFile); break;
                case LogOpenType.DropBoxLocation: OpenLogFileInTextViewer("cloud", data.CloudLogFile); break;
            }
        }

        /// <summary>
        /// Shows a text a view sends (such as a server's answer) in a viewer.
        /// </summary>
        private void ShowTextInTextViewer(string text)
        {
            // Uses this window's Title as the viewer's first argument. Show is non-modal, so the
            // view that sent the text is not blocked.
            new TextViewer(Title, text, true).Show();
        }
    }
}
