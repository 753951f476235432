/*
 * Keeps the control panel's in-memory server and database state in step with what is actually
 * running, and routes window commands and buttons to pages, log viewers, browser windows and
 * dialogs. UpdateMySQLDatabasesLists runs a chain of tasks. It lists the databases on the local
 * MySQL server off the UI thread and compares them with data.DatabasesCollection. It then
 * reconciles that collection and a model context on the UI thread, reloads every database's table
 * names, and saves and restarts servers when something changed. UpdateServerStatuses probes each
 * server through the *RunningStatus helpers on a background task, then writes changed states into
 * data.ActiveServers on the dispatcher. The log commands send a configured path to
 * OpenLogFileInTextViewer, every CanExecute handler here enables its command, and most Executed
 * handlers just call NavigationManager.NavigateToPage.
 */
namespace ZENVOFEN.Views
{
    using MAMPCore;
    using MAMPCore.Interfaces;
    using MAMPCore.Model;
    using MAMPCore.Settings;
    using MAMPCore.Utility;
    using ZENVOFEN.Properties;
    using MAMPPRO.Utility;
    using ZENVOFEN.Utility;
    using ZENVOFEN.Windows;
    using Infrastructure.Services;
    using Microsoft.Win32;
    using Prism.Commands;
    using Prism.Events;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    ///   Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Rebuilds the database list from the live server. With forceupdate true it also rebuilds
        /// when no difference was found. Both TaskScheduler.FromCurrentSynchronizationContext calls
        /// are evaluated while this method runs, so it must be called on the UI thread. Off that
        /// thread they would not target the dispatcher, or would throw when no context is set.
        /// </summary>
        private void UpdateMySQLDatabasesLists(bool forceupdate = false)
        {
            // toupdate and allDbs are captured locals shared by all five chained steps; they are
            // the only way results pass from one step to the next.
            bool toupdate = false;
            System.Collections.Generic.List<string> allDbs = null;

            // With no data nothing starts, so the IsWorking reset at the end of the chain is not
            // reached either.
            if (this.data != null)
            {
                Task.Factory.StartNew<System.Collections.Generic.List<string>>(
              () =>
              {
                  ControlPanel.log.AddToLog("I", "Checking databases list.");

                  // The stored password is passed through basicconverttodec before it is used as
                  // the connection password.
                  var mysqlpw = MAMPCore.Utility.Conversions.basicconverttodec(this.data.mysqlpassword);

                  var mysqlDb = new MAMPCore.MySQLDBConnection("127.0.0.1", "mysql", "root", mysqlpw, this.data.mysqlport);
                  allDbs = mysqlDb.GetAllDatabasesOnServer();

                  return allDbs;
              }

          ).ContinueWith(
            (cont) =>
            {
                // No scheduler is given here, so this comparison runs on a pool thread and only
                // reads. If the listing task faulted, Result is never read and toupdate stays
                // false; allDbs then stays null unless the call itself returned.
                if (cont.Exception == null)
                {
                    allDbs = cont.Result;
                    // First pass finds server databases missing from memory, e.g. server {a,b,c}
                    // and memory {a,b} gives c, so toupdate becomes true.
                    if (allDbs.Count > 0)
                    {
                        foreach (var name in allDbs)
                        {
                            //search for a db not in memory
                            if (data.DatabasesCollection.Where(x => x.name == name).ToList().Count == 0)
                            {
                                toupdate = true;
                            }
                        }
                    }

                    // Second pass runs only when the first found nothing and finds memory entries
                    // gone from the server, e.g. memory {a,b,c} and server {a,b}. Together the
                    // passes flag any set difference, while order and duplicate names are ignored.
                    if (!toupdate)
                    {
                        foreach (var item in data.DatabasesCollection)
                        {
                            //search for a memory db not on server
                            if (allDbs.Where(x => x == item.name).ToList().Count == 0)
                            {
                                toupdate = true;
                            }
                        }
                    }
                }
            }
          ).ContinueWith((cont) =>
            {
                // Runs on the UI context captured above, so data.DatabasesCollection can be
                // changed directly. This Model context is disposed at the end of the block, and no
                // save call on it appears here.
                using (var Databases = new MAMPCore.Model.Model())
                {
                    // && binds tighter than ||, so this reads as (toupdate || forceupdate) with a
                    // non-null allDbs; a failed listing never clears the lists.
                    if (toupdate && allDbs != null || forceupdate && allDbs != null)
                    {
                        foreach (var name in allDbs)
                        {
                            //fill collection virtualhost mysqldb
                            var dbEntry = new Databases();
                            dbEntry.name = name;
                            // Every name gets a fresh GUID, but it is kept only where the entry is
                            // added. Existing entries keep their GUID, and a new entry is the same
                            // object in both collections.
                            dbEntry.GUID = Guid.NewGuid().ToString();
                            dbEntry.extras = false;
                            if (data.DatabasesCollection.Where(x => x.name == name).ToList().Count == 0)
                            {
                                data.DatabasesCollection.Add(dbEntry);
                            }

                            if (Databases.Databases.Where(x => x.name == name).ToList().Count == 0)
                            {
                                Databases.Databases.Add(dbEntry);
                            }
                        }

                        //remove virtualhost db not on server
                        var removeCandidates = new System.Collections.Generic.List<Databases>();
                        // Candidates are collected first and removed afterwards, because removing
                        // from a collection while a foreach enumerates it throws.
                        foreach (var item in data.DatabasesCollection)
                        {
                            if (allDbs.Where(x => x == item.name).ToList().Count == 0)
                            {
                                removeCandidates.Add(item);
                            }
                        }
                        foreach (var item in removeCandidates)
                        {
                            data.DatabasesCollection.Remove(item);
                        }

                        //remove database db not on server
                        removeCandidates = new System.Collections.Generic.List<Databases>();
                        // Same two-phase removal for the model context's Databases set, against
                        // the same server list.
                        foreach (var item in Databases.Databases)
                        {
                            if (allDbs.Where(x => x == item.name).ToList().Count == 0)
                            {
                                removeCandidates.Add(item);
                            }
                        }
                        foreach (var item in removeCandidates)
                        {
                            Databases.Databases.Remove(item);
                        }
                    }
                }
            }
          , TaskScheduler.FromCurrentSynchronizationContext()
          ).ContinueWith((cont) =>
            {
                // No scheduler is given, so this step runs on a pool thread. It reloads tables for
                // every database whenever the listing succeeded, even when nothing changed, and
                // marshals each collection change with Dispatcher.Invoke.
                if (allDbs != null)
                {
                    foreach (var single in data.DatabasesCollection)
                    {
                        // Invoke is synchronous, so the clear finishes before the fill below for
                        // the same database; the MySQL query itself stays off the UI thread.
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                        {
                            single.Tables.Clear();
                        }));
                        var aDbConnection = new MAMPCore.MySQLDBConnection("localhost", single.name, "root", (MAMPCore.Utility.Conversions.basicconverttodec(this.data.mysqlpassword)), this.data.mysqlport);

                        var dt = aDbConnection.SelectToDataTableShowTables();
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                        {
                            foreach (System.Data.DataRow row in dt.Rows)
                            {
                                // The first column of each result row is taken as the table name;
                                // the other columns are ignored.
                                string tablename = row[0].ToString();
                                // Each table is tagged with its database's GUID, the one kept in
                                // data.DatabasesCollection after reconciliation.
                                single.Tables.Add(new VirtualHostTables(tablename, single.GUID));
                            }
                        }));

                        aDbConnection.CloseConnection();
                    }
                }
            }
         ).ContinueWith((cont) =>
             {
                 // Same condition as the reconcile step, so a save and restart happen only after
                 // the lists could have changed.
                 if (toupdate && allDbs != null || forceupdate && allDbs != null)
                 {
                     using (var Databases = new MAMPCore.Model.Model())
                     {
                         // When SavingIsEnabled is true nothing is saved or restarted here.
                         if (this.data.SavingIsEnabled == false) // saving ist NOT enabled means at least one end Dialog was NOT opened which needs to be extra saved here
                         {
                             SaveContext(Databases, this.data);
                             ApplyChangesAndRestartServers();
                         }
                     }
                 }

                 // This final step runs on the UI context, and it clears the watcher's busy flag
                 // whether or not anything was saved.
                 if (watcherMySQLCallback != null)
                 {
                     watcherMySQLCallback.IsWorking = false;
                 }

             }
          , TaskScheduler.FromCurrentSynchronizationContext()
          );
            }
        }

        /// <summary>
        /// Builds the start page address from the Apache port, or the Nginx port when Apache is
        /// down and Nginx is active. Example: apacheport 8080 and StartPageForMAMP "index.php" give
        /// host localhost, port part ":8080" and path "/index.php". The result is then passed
        /// through StartPageUpdateUrl before it is opened.
        /// </summary>
        protected void OpenMAMPStartPage()
        {
            String portstring = ":" + this.data.apacheport.ToString();
            // ApacheRunningStatus queries services and processes synchronously on the calling
            // thread.
            if (!ApacheRunningStatus() && this.data.ActivateNginx) { portstring = ":" + this.data.NginxPort.ToString(); }
            String startpage = this.data.StartPageForMAMP;
            if (!startpage.StartsWith("/"))
            {
                startpage = "/" + startpage;
            }
            var url = "http://localhost" + portstring + startpage;
            url = MAMPCore.Settings.Settings.StartPageUpdateUrl(url);

            log.Add2Log("I", "Opening start page:" + url);
            OpenDocumentOnSystem(url);
        }

        private void ShowLoadingIndicatorUI()
        {
            // The local flag and the aggregator message are set together so model bindings and
            // subscribers see the same state; pair each show with a hide.
            this.data.GeneralWorkingState = true;
            Publish<Infrastructure.Aggregators.GeneralWorkingStateAggregator, bool>(true);
        }

        private void HideLoadingIndicatorUI()
        {
            this.data.GeneralWorkingState = false;
            Publish<Infrastructure.Aggregators.GeneralWorkingStateAggregator, bool>(false);
        }

        // Menu to show Database migration
        private void MySQLTransferDatabaseCommand()
        {
            // Opens the transfer dialog modally with fixed numeric arguments and a fixed MySQL
            // data folder path, not one read from data.
            var migrateWindow = new ZENVOFEN.Windows.MySQLTransferDatabases(0, 2, 0, this.data, log, "C:\\MAMP\\db\\mysql\\");
            migrateWindow.ShowDialog();
        }

        /// <summary>
        /// Compares the current settings with the clone; the post-save dialog appears only when
        /// ArePortsChanged reports a port difference.
        /// </summary>
        private void Command2_Click(object sender, RoutedEventArgs e)
        {
            var migrate = new MAMPPRO.Utility.MigrateLocalDatabase();
            if (migrate.ArePortsChanged(this.data, this.clone))
            {
                PostSaveModifications postsavewnd = new PostSaveModifications(this.data, this.clone, migrate);
                postsavewnd.ShowDialog();
            }
        }

        /// <summary>
        /// Indices 0 to 6 map to Apache, Nginx, MySQL, DNS, SMTP, Memcached and Redis.
        /// data.ActiveServers must hold at least seven entries in that order, or the writes below
        /// throw. If the probe task throws, the continuation still runs, and unset slots read
        /// false, which becomes state 0.
        /// </summary>
        private void UpdateServerStatuses()
        {
            bool[] ActiveServersLocal = new bool[this.data.ActiveServers.Count];

            Task.Factory.StartNew(() =>
            {
                ActiveServersLocal[0] = ApacheRunningStatus();
                ActiveServersLocal[1] = NginxRunningStatus();
                ActiveServersLocal[2] = MySQLRunningStatus();
                ActiveServersLocal[3] = DNSRunningStatus();
                ActiveServersLocal[4] = SMTPRunningStatus();
                ActiveServersLocal[5] = MemcachedRunningStatus();
                ActiveServersLocal[6] = RedisRunningStatus();
            }).ContinueWith((continuation) =>
            {
                // The continuation runs on a pool thread, so ActiveServers is written through the
                // dispatcher.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                {
                    // A state is assigned only when it differs, so servers whose state is
                    // unchanged are not touched.
                    if (data.ActiveServers[0].serverstate != ServerRunningToServerState(ActiveServersLocal[0]))
                    {
                        data.ActiveServers[0].serverstate = ServerRunningToServerState(ActiveServersLocal[0]);
                    }

                    if (data.ActiveServers[1].serverstate != ServerRunningToServerState(ActiveServersLocal[1]))
                    {
                        data.ActiveServers[1].serverstate = ServerRunningToServerState(ActiveServersLocal[1]);
                    }

                    if (data.ActiveServers[2].serverstate != ServerRunningToServerState(ActiveServersLocal[2]))
                    {
                        data.ActiveServers[2].serverstate = ServerRunningToServerState(ActiveServersLocal[2]);
                    }

                    if (data.ActiveServers[3].serverstate != ServerRunningToServerState(ActiveServersLocal[3]))
                    {
                        data.ActiveServers[3].serverstate = ServerRunningToServerState(ActiveServersLocal[3]);
                    }

                    if (data.ActiveServers[4].serverstate != ServerRunningToServerState(ActiveServersLocal[4]))
                    {
                        data.ActiveServers[4].serverstate = ServerRunningToServerState(ActiveServersLocal[4]);
                    }

                    if (data.ActiveServers[5].serverstate != ServerRunningToServerState(ActiveServersLocal[5]))
                    {
                        data.ActiveServers[5].serverstate = ServerRunningToServerState(ActiveServersLocal[5]);
                    }

                    if (data.ActiveServers[6].serverstate != ServerRunningToServerState(ActiveServersLocal[6]))
                    {
                        data.ActiveServers[6].serverstate = ServerRunningToServerState(ActiveServersLocal[6]);
                    }

                    // The switches are refreshed once, after all seven states are written.
                    ShowServerSwitches();
                }));
            });
        }

        /// <summary>
        /// Maps a probe result to a server state: true gives 2, false gives 0; no other value comes
        /// out of this method.
        /// </summary>
        public int ServerRunningToServerState(bool running)
        {
            if (running)
            {
                return 2;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Apache counts as running if any check succeeds: the Windows service is active, the
        /// Apache process wrapper runs, or the generic webserver is the Apache app and runs while
        /// the service is inactive.
        /// </summary>
        private bool ApacheRunningStatus()
        {
            bool apacheserviceisrunning = false;

            if (ServiceHelper.IsServiceActive(MAMPCore.Constants.apacheservicename))
            {
                apacheserviceisrunning = true;
            }

            if (this.webprocserverApache != null && this.webprocserverApache.IsRunning())
            {
                apacheserviceisrunning = true;
            }
            if ((this.webserver != null && this.webserver.GetName() == MAMPCore.Constants.apache_app) && (ServiceHelper.IsServiceActive(MAMPCore.Constants.apacheservicename) == false && this.webserver.IsRunning()))
            {
                apacheserviceisrunning = true;
            }

            return apacheserviceisrunning;
        }

        /// <summary>
        /// MySQL counts as running if its service is active or a PROC_MYSQL process is found for
        /// either MAMPMySQLDataDir or the all-users database folder, so both data locations are
        /// covered.
        /// </summary>
        private bool MySQLRunningStatus()
        {
            bool mysqlserviceisrunning = false;

            if (ServiceHelper.IsServiceActive(MAMPCore.Constants.mysqlservicename))
            {
                mysqlserviceisrunning = true;
            }

            if (ProccessHelper.IsProcessActiveByName(MAMPCore.Constants.PROC_MYSQL, false, true, this.MAMPMySQLDataDir))
            {
                mysqlserviceisrunning = true;
            }

            if (MAMPCore.Utility.ProccessHelper.IsProcessActiveByName(MAMPCore.Constants.PROC_MYSQL, false, true, MAMPCore.Settings.Settings.GetAllUsersDBFolder()))
            {
                mysqlserviceisrunning = true;
            }

            return mysqlserviceisrunning;
        }

        /// <summary>
        /// Same three checks as Apache, using the Nginx service name, Nginx process wrapper and
        /// nginx_app.
        /// </summary>
        private bool NginxRunningStatus()
        {
            bool nginxserviceisrunning = false;

            if (ServiceHelper.IsServiceActive(MAMPCore.Constants.servicenamenginx))
            {
                nginxserviceisrunning = true;
            }

            if (this.webprocserverNginx != null && this.webprocserverNginx.IsRunning())
            {
                nginxserviceisrunning = true;
            }

            if ((this.webserver != null && this.webserver.GetName() == MAMPCore.Constants.nginx_app) && (ServiceHelper.IsServiceActive(MAMPCore.Constants.servicenamenginx) == false && this.webserver.IsRunning()))
            {
                nginxserviceisrunning = true;
            }

            return nginxserviceisrunning;
        }

        /// <summary>
        /// DNS, Memcached, Redis and SMTP are judged only by whether their Windows service is
        /// active; no process check is made.
        /// </summary>
        private bool DNSRunningStatus()
        {
            bool dnsserviceisrunning = false;

            if (ServiceHelper.IsServiceActive(MAMPCore.Constants.serviceNameMampDNS))
            {
                dnsserviceisrunning = true;
            }

            return dnsserviceisrunning;
        }

        private bool MemcachedRunningStatus()
        {
            bool memcachedserviceisrunning = false;

            if (ServiceHelper.IsServiceActive(MAMPCore.Constants.serviceNameMemcached))
            {
                memcachedserviceisrunning = true;
            }

            return memcachedserviceisrunning;
        }

        private bool RedisRunningStatus()
        {
            bool redisrunningisrunning = false;

            if (ServiceHelper.IsServiceActive(MAMPCore.Constants.serviceNameRedis))
            {
                redisrunningisrunning = true;
            }

            return redisrunningisrunning;
        }

        private bool SMTPRunningStatus()
        {
            bool smtpserviceisrunning = false;

            if (ServiceHelper.IsServiceActive(MAMPCore.Constants.servicenameemailrelay))
            {
                smtpserviceisrunning = true;
            }

            return smtpserviceisrunning;
        }

        private void Command3_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Opens a new non-modal browser window on the what's-new page each click; earlier
            // windows are not reused.
            var chromeBrowserWindow = new ChromiumBrowserWindow(MAMPCore.Constants.browserWhatsNew);
            chromeBrowserWindow.Show();
        }

        private void Button_Click_EditCustom(object sender, RoutedEventArgs e)
        {
            // Opens a fixed file path in a new editor tab, then selects the last entry of
            // EditorItems.
            NavigationManager.pageEditor.AddTabItem("C:\\MAMP\\htdocs\\postimg.php");
            this.data.EditorPanelSelectedIndex = this.data.EditorItems.Count - 1;
        }

        private void OpenApacheLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The Apache command passes data.logfilesdir as the file to open.
            this.OpenLogFileInTextViewer(Constants.APP_APACHE, this.data.logfilesdir);
        }

        /// <summary>
        /// Repeats OpenLogFileInTextViewer's steps with the Apache name and data.logfilesdir.
        /// </summary>
        private void ApacheLogOpen_Click(object sender, RoutedEventArgs e)
        {
            string path = this.data.logfilesdir;
            path = FileManager.ChangeSlashToBackSlash(path);

            // A relative path is appended to the base path as is, with no separator added. For
            // example, a base ending in a backslash plus "logs\a.log" becomes one full path.
            if (!Path.IsPathRooted(path))
            {
                System.Text.StringBuilder fPath = new System.Text.StringBuilder();
                fPath.Append(MAMPCore.Settings.Settings.GetBaseMampPath());
                fPath.Append(path);
                path = fPath.ToString();
            }

            log.Add2Log("<I>", "UI Opening log file:" + path);

            try
            {
                // The viewer is created before the existence check but shown only when the file
                // exists. Any exception from these steps is caught and discarded, so nothing
                // appears.
                var textViewer = new ZENVOFEN.Windows.TextViewer(ZENVOFEN.Properties.Resources.ControlPanel_logfileTitle, path, false);
                if (FileManager.FileExists(path) == false)
                {
                    log.Add2Log("<E>", "UI Opening log file:" + path + " - file does not exist");
                    MessageBox.Show(Application.Current.MainWindow, String.Format(ZENVOFEN.Properties.Resources.ControlPanel_Logfilenotavail, MAMPCore.Constants.APP_APACHE), ZENVOFEN.Properties.Resources.ControlPanel_logfileTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    textViewer.Show();
                }
            }
            catch (Exception)
            {
            }
        }

        // Log data show in window
        private void OpenLogFileInTextViewer(string app, string path)
        {
            // Resolves a log path and shows it in a TextViewer. The app name is used only in the
            // warning text when the file is missing.
            string fpath = path;
            fpath = FileManager.ChangeSlashToBackSlash(fpath);

            // Forward slashes were turned into backslashes first, so IsPathRooted judges a
            // Windows-style path; relative paths are rooted under GetBaseMampPath.
            if (!Path.IsPathRooted(fpath))
            {
                System.Text.StringBuilder fPath = new System.Text.StringBuilder();
                fPath.Append(MAMPCore.Settings.Settings.GetBaseMampPath());
                fPath.Append(fpath);
                fpath = fPath.ToString();
            }

            log.Add2Log("<I>", "UI Opening log file:" + fpath);

            try
            {
                // Construction happens before the existence check; the viewer is shown only when
                // FileExists is true, and any exception leaves the UI unchanged.
                var textViewer = new ZENVOFEN.Windows.TextViewer(ZENVOFEN.Properties.Resources.ControlPanel_logfileTitle, fpath, false);
                if (FileManager.FileExists(fpath) == false)
                {
                    log.Add2Log("<E>", "UI Opening log file:" + fpath + " - file does not exist");
                    // The localized warning is formatted with the app name and owned by the main
                    // window.
                    MessageBox.Show(Application.Current.MainWindow, String.Format(ZENVOFEN.Properties.Resources.ControlPanel_Logfilenotavail, app), ZENVOFEN.Properties.Resources.ControlPanel_logfileTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    textViewer.Show();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// These log commands are enabled unconditionally; a missing file is reported only when the
        /// command runs.
        /// </summary>
        private void OpenApacheLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenNginxLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenMySQLLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenDynDNSLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenEmailLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenNginxLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Each log command passes its own configured path from data to the shared viewer
            // method.
            this.OpenLogFileInTextViewer(Constants.APP_NGINX, this.data.NginxLogFile);
        }

        private void OpenMySQLLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.OpenLogFileInTextViewer(Constants.APP_MYSQL, this.data.mysqlerrorloglocation);
        }

        private void OpenDynDNSLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.OpenLogFileInTextViewer(Constants.APP_DNSSERVICE, this.data.dnsservicelogfile);
        }

        private void OpenEmailLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.OpenLogFileInTextViewer(Constants.APP_SMTP, this.data.smtplogfile);
        }

        private void OpenPHPErrorLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.OpenLogFileInTextViewer(Constants.APP_PHP, this.data.logfilesPHP);
        }

        private void OpenPHPErrorLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void BuyMAMPPRO_Click(object sender, RoutedEventArgs e)
        {
            string lang = MAMPCore.Settings.Settings.GetCurrentLanguageCodeGetDefault();
            // Inserts the current language code, or its default, as a path segment of the store
            // address before opening it.
            OpenDocumentOnSystem("https://www.vendor.example/" + lang + "/mamp-pro/store/");
        }

        private void OpenEditorPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenEditorPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Page commands only switch the navigation target; they do not check any server state.
            NavigationManager.NavigateToPage(PageSelect.Editor);
        }

        private void OpenWebStart_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenWebStart_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses the same start page logic as the toolbar, including the Nginx port fallback.
            OpenMAMPStartPage();
        }

        private void OpenStartAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenStartAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // StartOrStopServers toggles the servers.
            StartOrStopServers();
        }

        private void OpenHostsPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenHostsPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.Hosts);
        }

        private void OpenPortsPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenPortsPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.Ports);
        }

        private void OpenEditorSettingsPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenEditorSettingsPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.EditorSettings);
        }

        private void OpenApachePage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenApachePage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.Apache);
        }

        private void OpenNginxPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenNginxPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.Nginx);
        }

        private void OpenMySQLPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenMySQLPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.MySQL);
        }

        private void OpenDynDNSPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenDynDNSPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.DynDNS);
        }

        private void OpenSMTPPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenSMTPPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.SMTP);
        }

        private void OpenPHPPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenPHPPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.PHPLang);
        }

        private void OpenPythonPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenPythonPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.PythonLang);
        }

        private void OpenPerlPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenPerlPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.PerlLang);
        }

        private void OpenRubyPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenRubyPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.RubyLang);
        }

        private void MAMPButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes a bare host name with no scheme to OpenDocumentOnSystem.
            OpenDocumentOnSystem("www.vendor.example");
        }

        private void OpenWhatsNew_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenWhatsNew_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Same behaviour as Button_Click_2: a new browser window on the what's-new page each
            // time.
            var chromeBrowserWindow = new ChromiumBrowserWindow(MAMPCore.Constants.browserWhatsNew);
            chromeBrowserWindow.Show();
        }

        private void OpenTemplate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenTemplate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void UnloadEditorsAndRestartMAMPPRO()
        {
            // Closes workspace windows and sets deleteLayouts; this method does not shut down or
            // restart the application itself.
            WorkSpaceWindowsClose(null);
            deleteLayouts = true;
        }

        private void RestartMAMPPROApplication()
        {
            // The flag is set before Shutdown is called, so it is already true when shutdown
            // handling runs.
            this.RestartMAMPPRO = true;
            Application.Current.Shutdown();
        }

        private void btnOpenOverview_Click(object sender, RoutedEventArgs e)
        {
            // One HostsOverview instance is created lazily and reused, so its state persists
            // across openings.
            if (overviewWnd == null)
            {
                overviewWnd = new HostsOverview(data, log, eventAggregator);
            }

            // A hidden window is shown again and a visible one is brought to the front, so a
            // second window is never opened.
            if (overviewWnd.IsVisible == false)
            {
                overviewWnd.Show();
            }
            else
            {
                overviewWnd.Activate();
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only a data context that implements IModel is handled; any other key handling is
            // left alone.
            if (DataContext is Infrastructure.Services.IModel == false)
                return;

            Infrastructure.Services.IModel modelData = (Infrastructure.Services.IModel)DataContext;

            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt is
            // detected there.
            if (e.Key == System.Windows.Input.Key.System)
            {
                if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                {
                    modelData.AltIsPressed = true;
                }
            }
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any key release clears AltIsPressed, not only Alt, so the flag drops on the first
            // key up after Alt.
            if (this.DataContext != null)
            {
                Infrastructure.Services.IModel modelData = this.DataContext as Infrastructure.Services.IModel;
                if (modelData != null)
                {
                    modelData.AltIsPressed = false;
                }
            }
        }
    }
}
