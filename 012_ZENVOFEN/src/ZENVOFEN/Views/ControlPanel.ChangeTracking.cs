/*
 * Window logic for the control panel: stopping and querying Windows services, setting up the
 * background workers, reading ports and the MySQL data folder from the configuration files,
 * building a wildcard-DNS URL for the selected host, and detecting unsaved edits. Edits are
 * detected by comparing the live model `data` with the snapshot `clone`.
 * CheckDataContextChangesAndUpadteSaveUI drives the Save state from that comparison, and
 * DeepCompareMampProObjects gives a member-level text report of it. ParseMAMPConfiguration fills
 * the shared fields `webserver`, `MAMPMySQLPort` and `MAMPMySQLDataDir`. InitilizeBackgroundWorker
 * has to run before any worker field is used, because the workers are created only there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MAMPCore;
using MAMPCore.Interfaces;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using CefSharp;
using Telerik.Windows.Controls;
using System.Collections;
using System.Windows.Controls.Primitives;
using Infrastructure.Services;
using Prism.Events;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using KellermanSoftware.CompareNetObjects;
using System.Collections.Concurrent;
using static MAMPCore.Utility.CloudStorageHelper;
namespace ZENVOFEN.Views
{
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Stops the service only when its status text matches the running-status constant, and
        /// returns true as soon as the stop is requested. ServiceController.Stop does not wait for
        /// the service to reach Stopped. There is no try block here, so querying Status for a
        /// service that is not installed throws to the caller.
        /// </summary>
        protected bool ServiceStop(string serviceName)
        {
            // Setting ServiceName after the default constructor binds the controller to that
            // service, and reading Status then asks the service control manager for its current
            // state.
            ServiceController sc = new ServiceController();            
            sc.ServiceName = serviceName;            
            // The ServiceControllerStatus enum is compared as text, so pending or paused states do
            // not match, and the method returns false without any action.
            if (sc.Status.ToString() == MAMPCore.Constants.serviceStatusRunning)
            {                
                sc.Stop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only for the running state. The stopped state, pending or paused states,
        /// and any exception (for example a service name that does not exist) all end as false.
        /// </summary>
        protected bool IsServiceActive(string serviceName)
        {
            try
            {
                ServiceController sc = new ServiceController();
                sc.ServiceName = serviceName;
                string status = sc.Status.ToString();
                if(status == MAMPCore.Constants.serviceStatusRunning)
                {
                    return true;
                }else if(status == MAMPCore.Constants.serviceStatusStopped)
                {
                    return false;
                }                
            }catch(Exception)
            {
                // other state                
            }
            // Reached for states other than running or stopped, and after a caught exception.
            return false;
        }

        private void CheckServerNameChangeForCloud()
        {
            // ToList takes a snapshot of the hosts whose LocalServerNameChanged flag is set, so
            // the loop walks a fixed copy rather than the live HostsCollection.
            List<VirtualHosts> changedNamesForCloudList = data.HostsCollection.Where(x => x.LocalServerNameChanged).ToList();

            if (changedNamesForCloudList.Count > 0)
            {
                foreach(var host in changedNamesForCloudList)
                {
                    
                }
            }
            return;
        }

        /// <summary>
        /// In every path, configureHandler is called with startservers when it is not null. When
        /// changeServiceAccess is true, the call is marshalled to the window's dispatcher.
        /// Otherwise it runs directly on the calling thread.
        /// </summary>
        private void ChangeAccessRightsForFilesAndFoldersForServiceUser(bool changeServiceAccess, ServiceHelper.HandleRequestWithBool configureHandler, bool startservers)
        {
            // first change rights on dirs for specific user - if checked
            if (changeServiceAccess)
            {
                // Collects document roots, skipping any root that starts with a root already kept.
                // The result depends on order: for C:\sites then C:\sites\a, only C:\sites is
                // kept, but for C:\sites\a then C:\sites both are kept, because only the new entry
                // is tested against earlier ones.
                ICollection<String> removeDuplicateDir = new List<String>();
                foreach (VirtualHosts hostEntry in this.data.HostsCollection)
                {
                    if (string.IsNullOrEmpty(removeDuplicateDir.Where(x => hostEntry.documentroot.StartsWith(x)).FirstOrDefault()))
                        removeDuplicateDir.Add(hostEntry.documentroot);
                }
                // ServiceRunId must be a valid index into ServiceAccounts, or ElementAt throws
                // ArgumentOutOfRangeException before the handler is reached.
                string user = data.ServiceAccounts.ElementAt(data.ServiceRunId);

                // Dispatcher.Invoke blocks the caller until the delegate has finished on the UI
                // thread. This lets the handler touch UI objects when this method is called from a
                // background worker.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    // start servers too                    
                    if (configureHandler != null)
                        configureHandler(startservers);
                    return;
                }));
                return;
            }
            else
            {                
                                
                // In this branch the handler runs on whatever thread called the method, so a
                // caller on a worker thread gets no UI marshalling.
                if (configureHandler != null)
                    configureHandler(startservers);
                
            }
        }

        /// <summary>
        /// Creates five BackgroundWorker instances and wires each one's DoWork and
        /// RunWorkerCompleted handlers. Calling this again replaces the instances, and handlers on
        /// the old ones stay attached only to those old objects. A worker's RunWorkerCompleted is
        /// raised on the synchronization context that was current when RunWorkerAsync was called,
        /// so completion handlers reach the UI thread only if the work was started from it.
        /// </summary>
        private void InitilizeBackgroundWorker()
        {
            workerInitilizeUIData = new BackgroundWorker();
            workerInitilizeUIData.DoWork += new DoWorkEventHandler(workerInitilizeUIData_DoWork);
            workerInitilizeUIData.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerInitilizeUIData_RunWorkerCompleted);

            workerReconfigureConfFiles = new BackgroundWorker();
            workerReconfigureConfFiles.DoWork += new DoWorkEventHandler(workerReconfigureConfFiles_DoWork);
            workerReconfigureConfFiles.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerReconfigureConfFiles_RunWorkerCompleted);
            // The Init and EndInit log entries bracket the latest-version worker setup, so a
            // missing EndInit entry in the log points to a failure in between.
            ControlPanel.log.Add2Log("I", "workerLatestVersion Init.");
            workerLatestVersion = new System.ComponentModel.BackgroundWorker();
            workerLatestVersion.DoWork += new System.ComponentModel.DoWorkEventHandler(workerLatestVersion_DoWork);
            workerLatestVersion.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(workerLatestVersion_RunWorkerCompleted);
            ControlPanel.log.Add2Log("I", "workerLatestVersion EndInit.");
            
            workerCheckTemplates = new BackgroundWorker();
            workerCheckTemplates.DoWork += new DoWorkEventHandler(this.workerCheckTemplates_DoWork);
            workerCheckTemplates.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.workerCheckTemplates_RunWorkerCompleted);

            workerCheckInstallServices = new BackgroundWorker();
            workerCheckInstallServices.DoWork += new DoWorkEventHandler(workerCheckInstallServices_DoWork);
            workerCheckInstallServices.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerCheckInstallServices_RunWorkerCompleted);
        }

        /// <summary>
        /// Builds a parser from the base install path plus the Apache and MySQL configuration
        /// paths. It then reads the web server name, chooses the web server object from the name
        /// and the Apache port, and stores the MySQL port and data folder. Every failure is only
        /// logged, so each shared field keeps whatever value this method gave it, even when parsing
        /// failed.
        /// </summary>
        private void ParseMAMPConfiguration()
        {
            ControlPanel.log.Add2Log("I", "Creating parse object in ParseMAMPConfiguration.");
            var parser = new ParserMAMPConfFiles(Settings.GetBaseMampPath() + MAMPCore.Constants.apacheconfpath
                    , Settings.GetBaseMampPath() + MAMPCore.Constants.mysqlconfpath);
            if (parser == null)
            {
                ControlPanel.log.Add2Log("E", "Parse object is null? Check configuration files.");
                return;
            }
            ControlPanel.log.Add2Log("I", "Parse object initialized ok.");

            // An empty name is only logged, and it is still passed on to ChooseWebServer below.
            string webservername = FileManager.GetValueFromMAMPAppConfFile("WebServer");
            if (string.IsNullOrEmpty(webservername))
            {
                ControlPanel.log.Add2Log("E", "Server name parser is null? Check configuration files.");
            }
            else
            {
                ControlPanel.log.Add2Log("I", "WebServer name from configuration:" + webservername);
            }
            // Receives the Apache port; the MySQL port is parsed straight into its field instead.
            int val = 0;
            // configure apache
            
            if (int.TryParse(parser.getApachePortFromConf(), out val))
            {
                ControlPanel.log.Add2Log("I", "Apache port from MAMP configuration is:" + val.ToString());
               
                // ChooseWebServer may return null, and that case is logged as an error rather than
                // thrown.
                webserver = ParserMAMPConfFiles.ChooseWebServer(webservername, parser, val);
                if (webserver == null)
                {
                    ControlPanel.log.Add2Log("E", "Error in initilizing WebServer from  MAMP configuration files!");
                }
                else
                {
                    ControlPanel.log.Add2Log("I", "Initilized WebServer from  MAMP configuration files.");
                }
            }
            else
            {
                ControlPanel.log.Add2Log("E", "Could not initilize WebServer from  MAMP configuration files.");
            }

            // On failure int.TryParse still writes 0 into MAMPMySQLPort, so an unreadable port
            // becomes 0 rather than keeping a previous value.
            if (int.TryParse(parser.GetMySQLPortFromConf(), out MAMPMySQLPort))
            {
                ControlPanel.log.Add2Log("I", "Mysql port from MAMP configuration files: " + MAMPMySQLPort.ToString());                
            }
            else
            {
                ControlPanel.log.Add2Log("E", "Could not initilize MySQL from  MAMP configuration files.");
            }

            // The data folder is stored without any check, so a null or empty result reaches
            // MAMPMySQLDataDir and is written to the log as it is.
            MAMPMySQLDataDir = parser.GetMySQLDataDirFromConf();
            ControlPanel.log.Add2Log("I", "Mysql DB folder from MAMP configuration files: " + MAMPMySQLDataDir);
        }

        public string GetXIOPathForVirtualHost()
        {
            string path = string.Empty;
            // selectedVirtualHostData must already be set, or reading servername throws.
            if (!string.IsNullOrEmpty(selectedVirtualHostData.servername))
            {
                path = selectedVirtualHostData.servername.Trim();
                // The wildcard "*" skips the regex and goes straight to the interface address
                // fallback.
                if (path != "*")
                {
                    // The regex removes every run of characters that are not digits or dots, so
                    // only the numeric parts of the name and their separating dots remain.
                    path = Regex.Replace(path, "[^0-9.]+", string.Empty); // erase everithing that is no number or dot                
                    if (!string.IsNullOrEmpty(path))
                    {
                        path = string.Format("http://{0}.{1}.{2}", selectedVirtualHostData.servername, path, "xip.io");
                        return path;
                    }
                }
            }
            // If we do not have any reals virtual hosts set than use first IP we have - localhost wont work (127.0.0.1).
            // We need any external interfaces and so we check for all external IP v4 addresses and use first one.
            path = string.Empty;
            // Takes only the first address the enumeration yields. If it yields none, path stays
            // empty and the middle segment of the URL is blank.
            foreach (var ipaddr in NetworkHelper.GetInterNetworkIPAddress())
            {
                path = ipaddr;
                break;
            }
            path = string.Format("http://{0}.{1}.{2}", selectedVirtualHostData.servername, path, "xip.io");
            return path;
        }

        /// <summary>
        /// A background task decides whether `data` differs from `clone`, then a continuation on
        /// the caller's synchronization context sets SavingIsEnabled. It must be called from the UI
        /// thread, because TaskScheduler.FromCurrentSynchronizationContext throws when there is no
        /// current context. The task first uses the model's own Equals, then Contains checks on the
        /// collections, which rely on each element's Equals.
        /// </summary>
        private void CheckDataContextChangesAndUpadteSaveUI()
        {
            // This captured local is shared by the task and the continuation. The continuation
            // starts only after the task has finished, so it sees the final value.
            bool saveddata = true;
            Task.Factory.StartNew(() => {
                // Whole-model equality comes first, but the collection checks below still run, and
                // each one logs which part differs.
                if (!this.data.Equals(this.clone))
                {
                    log.Add2Log("I", "Save enabled - changes in main model.");
                    saveddata = false;
                }
                // Apache modules are checked in one direction only: a module in clone but missing
                // from data enables Save. A module that exists only in data is not caught by this
                // loop.
                foreach (var apachemodule in clone.ApacheModulesList)
                {
                    if (!data.ApacheModulesList.Contains(apachemodule))
                    {
                        log.Add2Log("I", "Save enabled - changes in Apache modules list.");
                        saveddata = false;
                    }
                }
                // Hosts, assets and databases are checked in both directions, so additions as well
                // as removals enable Save.
                foreach (var host in clone.HostsCollection)
                {
                    if (!data.HostsCollection.Contains(host))
                    {
                        log.Add2Log("I", "Save enabled - changes in clone Hosts collection.");
                        saveddata = false;
                    }
                }
                foreach (var host in data.HostsCollection)
                {
                    if (!clone.HostsCollection.Contains(host))
                    {
                        log.Add2Log("I", "Save enabled - changes in data Hosts collection.");
                        saveddata = false;
                    }
                }
                foreach (var host in clone.AssetsCollection)
                {
                    if (!data.AssetsCollection.Contains(host))
                    {
                        log.Add2Log("I", "Save enabled - changes in clone assets collection.");
                        saveddata = false;
                    }
                }
                foreach (var host in data.AssetsCollection)
                {
                    if (!clone.AssetsCollection.Contains(host))
                    {
                        log.Add2Log("I", "Save enabled - changes in data assets collection.");
                        saveddata = false;
                    }
                }
                foreach (var db in data.DatabasesCollection)
                {
                    if (!clone.DatabasesCollection.Contains(db))
                    {
                        log.Add2Log("I", "Save enabled - changes in clone databases collection.");
                        saveddata = false;
                    }
                }
                foreach (var db in clone.DatabasesCollection)
                {
                    if (!data.DatabasesCollection.Contains(db))
                    {
                        log.Add2Log("I", "Save enabled - changes in data databases collection.");
                        saveddata = false;
                    }
                }
                foreach (var tableCandidate in data.TablesCollection)
                {
                    // Tables are matched on databaseGUID, hostGUID, name and IsChecked instead of
                    // Equals. For example, a table whose IsChecked changed from false to true has
                    // no matching entry in clone, so Save is enabled.
                    if (clone.TablesCollection.Where(x => x.databaseGUID == tableCandidate.databaseGUID &&
                        x.hostGUID == tableCandidate.hostGUID &&
                        x.name == tableCandidate.name &&
                        x.IsChecked == tableCandidate.IsChecked).ToList().Count() < 1)
                    {
                        log.Add2Log("I", "Save enabled - changes in clone tables collection.");
                        saveddata = false;
                    }
                }
                foreach (var tableCandidate in clone.TablesCollection)
                {
                    if (data.TablesCollection.Where(x => x.databaseGUID == tableCandidate.databaseGUID &&
                        x.hostGUID == tableCandidate.hostGUID &&
                        x.name == tableCandidate.name &&
                        x.IsChecked == tableCandidate.IsChecked).ToList().Count() < 1)
                    {
                        log.Add2Log("I", "Save enabled - changes in data tables collection.");
                        saveddata = false;
                    }
                }                
                return saveddata;
            }).ContinueWith(continuation =>
            {
                // When the task faulted, SavingIsEnabled is left as it was and only the messages
                // are logged. Reading Result on a faulted task would throw, which this check
                // avoids.
                if (continuation.Exception == null)
                {                    
                    // Holds the same value as saveddata, which the branch below reads instead.
                    var resbool = continuation.Result;
                    if (!saveddata)
                    {
                        this.data.SavingIsEnabled = true;
                    }
                    else
                    {
                        this.data.SavingIsEnabled = false;
                    }
                }
                else
                {
                    log.Add2Log("E", "Exception in data context save changes.");                    
                    if(continuation.Exception.Message != null)
                    {
                        // Task.Exception is an AggregateException whose own message is generic.
                        // The inner exception below carries the first actual error.
                        log.Add2Log("E", continuation.Exception.Message.ToString());
                    }
                    if(continuation.Exception.InnerException != null)
                    {
                        if(continuation.Exception.InnerException.Message != null)
                        {
                            log.Add2Log("E", continuation.Exception.InnerException.Message.ToString());
                        }
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Runs a deep, member-by-member comparison of `data` against `clone` with
        /// CompareNetObjects. It returns the library's difference report, or the literal "Ok" when
        /// they match, so callers must test for that exact string. By default the library stops
        /// after the first difference, so the report normally names a single member.
        /// </summary>
        private string DeepCompareMampProObjects()
        {
            CompareLogic compareLogic = new CompareLogic();
            // DatabasesCollection, ApacheModulesList, AssetsCollection and TablesCollection are
            // excluded here. CheckDataContextChangesAndUpadteSaveUI compares them with its own
            // Contains and field-match logic instead.
            compareLogic.Config.MembersToIgnore.Add("DatabasesCollection");
            compareLogic.Config.MembersToIgnore.Add("DatabasesMapperCollection");
            compareLogic.Config.MembersToIgnore.Add("IsThisCompareData");
            compareLogic.Config.MembersToIgnore.Add("XioPathHandler");
            compareLogic.Config.MembersToIgnore.Add("VisibilityInfoMessageForMampExtras");
            compareLogic.Config.MembersToIgnore.Add("installerData");
            compareLogic.Config.MembersToIgnore.Add("phpVersionsList");
            compareLogic.Config.MembersToIgnore.Add("dnsModel");
            compareLogic.Config.MembersToIgnore.Add("DNSProvidersList");
            compareLogic.Config.MembersToIgnore.Add("OverViewHostsCollection");
            compareLogic.Config.MembersToIgnore.Add("DummyHostsCollection");
            compareLogic.Config.MembersToIgnore.Add("RecentHostsCollection");
            compareLogic.Config.MembersToIgnore.Add("BrowsersAll");
            compareLogic.Config.MembersToIgnore.Add("BrowsersAllList");
            compareLogic.Config.MembersToIgnore.Add("SelectedBrowserForHost");
            compareLogic.Config.MembersToIgnore.Add("BrowserSelectedIndex");
            compareLogic.Config.MembersToIgnore.Add("InstalledPackagesList");
            compareLogic.Config.MembersToIgnore.Add("ApacheModulesList");
            compareLogic.Config.MembersToIgnore.Add("PhpCacheVersions");
            compareLogic.Config.MembersToIgnore.Add("PhpVersions");
            
            // Entries without a class prefix match a member of that name on any type in the object
            // graph, so a name such as "Name" is ignored wherever it appears.
            compareLogic.Config.MembersToIgnore.Add("PHPRepository");
            compareLogic.Config.MembersToIgnore.Add("PHPRepositoryLoaded");
            compareLogic.Config.MembersToIgnore.Add("AltIsPressed");
            compareLogic.Config.MembersToIgnore.Add("SmtpSSLTypes");
            compareLogic.Config.MembersToIgnore.Add("PHPVersionList");
            compareLogic.Config.MembersToIgnore.Add("PHPVersionListHosts");
            compareLogic.Config.MembersToIgnore.Add("hostToBeInstalled");
            compareLogic.Config.MembersToIgnore.Add("actionInstaller");
            compareLogic.Config.MembersToIgnore.Add("singleSelectionPackage");
            compareLogic.Config.MembersToIgnore.Add("requestCallbackToRemoveHost");

            // The save-state flags themselves are ignored, so setting SavingIsEnabled or
            // DataContextChangedState never shows up as an edit.
            compareLogic.Config.MembersToIgnore.Add("DataContextChangedState");
            compareLogic.Config.MembersToIgnore.Add("SavingIsEnabled");
            compareLogic.Config.MembersToIgnore.Add("Name");
            compareLogic.Config.MembersToIgnore.Add("HandleContextChanged");

            
            // Field values for the extras installer and the run-time service and server state are
            // ignored, so these entries never appear in the report.
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_SITE_NAME");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_ADMIN_EMAIL");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_DB_HOST");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_DB_USERNAME");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_DB_PASSWORD");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_DB_CHARSET");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_SITE_START_PAGE");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_SITE_PATH");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_SITE_ADMIN_PAGE");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_DB_NAME");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_ACCOUNT_USERNAME");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_ACCOUNT_PASSWORD");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_SITE_ADDRESS");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_DB_PREFIX");
            compareLogic.Config.MembersToIgnore.Add("MAMP_EXTRA_DB_PORT");
            compareLogic.Config.MembersToIgnore.Add("ServiceRunId");
            compareLogic.Config.MembersToIgnore.Add("IsSysPathEnabled");
            compareLogic.Config.MembersToIgnore.Add("ServiceProcessType");
            compareLogic.Config.MembersToIgnore.Add("IsWebServerOnline");
            compareLogic.Config.MembersToIgnore.Add("IsMySQLServerOnline");
            compareLogic.Config.MembersToIgnore.Add("ServiceAccounts");
            compareLogic.Config.MembersToIgnore.Add("MAMPPROSettingsSection");
            compareLogic.Config.MembersToIgnore.Add("ActiveServers");
            compareLogic.Config.MembersToIgnore.Add("PublicIPAddresses");
            compareLogic.Config.MembersToIgnore.Add("MAMPPROLangauges");
            compareLogic.Config.MembersToIgnore.Add("GeneralWorkingState");
            compareLogic.Config.MembersToIgnore.Add("MySQLDBVersion");
            compareLogic.Config.MembersToIgnore.Add("MySQLDBVersionString");
            compareLogic.Config.MembersToIgnore.Add("TransferMessages");
            compareLogic.Config.MembersToIgnore.Add("MySQLOldDBVersion");
            compareLogic.Config.MembersToIgnore.Add("PathToMySQLDatabase");
            compareLogic.Config.MembersToIgnore.Add("MySQLVersionsSource");
            compareLogic.Config.MembersToIgnore.Add("MySQLVersionsDestination");
            compareLogic.Config.MembersToIgnore.Add("MySQLMainDBVersionSource");
            // View state such as selected tabs, browser size, editor items and pending new hosts
            // is ignored, so navigating the window does not produce differences.
            compareLogic.Config.MembersToIgnore.Add("SelectedTabIndex");
            compareLogic.Config.MembersToIgnore.Add("EditorPanelSelectedIndex");
            compareLogic.Config.MembersToIgnore.Add("TopMenuItems");
            compareLogic.Config.MembersToIgnore.Add("phpVersionsFromRepository");
            compareLogic.Config.MembersToIgnore.Add("SelectedVirtualHost");
            compareLogic.Config.MembersToIgnore.Add("MemcacheMemoryTypesList");
            compareLogic.Config.MembersToIgnore.Add("MemcacheLogTypesList");
            compareLogic.Config.MembersToIgnore.Add("dgHostsDataGrid");
            compareLogic.Config.MembersToIgnore.Add("EditorItems");
            compareLogic.Config.MembersToIgnore.Add("BrowserWidth");
            compareLogic.Config.MembersToIgnore.Add("BrowserHeight");
            compareLogic.Config.MembersToIgnore.Add("BrowserScreenShotImagesStartedRendering");
            compareLogic.Config.MembersToIgnore.Add("HostProperty");
            compareLogic.Config.MembersToIgnore.Add("HostWebBroserProperty");
            compareLogic.Config.MembersToIgnore.Add("ChooseHostDocumentRootProperty");
            compareLogic.Config.MembersToIgnore.Add("TelnetResponseText");
            compareLogic.Config.MembersToIgnore.Add("NewVirtualHost");
            
            
            compareLogic.Config.MembersToIgnore.Add("DefTextAppIcon");
            compareLogic.Config.MembersToIgnore.Add("DefImageAppIcon");
            compareLogic.Config.MembersToIgnore.Add("DefPDFAppIcon");
            compareLogic.Config.MembersToIgnore.Add("DefMovieAppIcon");
            compareLogic.Config.MembersToIgnore.Add("IsBonjourInstalled");
            compareLogic.Config.MembersToIgnore.Add("LstHandlers");
            compareLogic.Config.MembersToIgnore.Add("AccentColors");
            compareLogic.Config.MembersToIgnore.Add("AppThemes");
            compareLogic.Config.MembersToIgnore.Add("NotifyErrors");
            compareLogic.Config.MembersToIgnore.Add("DuplicateErrors");
            compareLogic.Config.MembersToIgnore.Add("ShowBuy");
            compareLogic.Config.MembersToIgnore.Add("ExtraDoesHaveEmail");
            compareLogic.Config.MembersToIgnore.Add("AssetsCollection");
            compareLogic.Config.MembersToIgnore.Add("AssetMetaData");
            compareLogic.Config.MembersToIgnore.Add("OpenWithMenuItemsText");
            compareLogic.Config.MembersToIgnore.Add("OpenWithMenuItemsImage");
            compareLogic.Config.MembersToIgnore.Add("OpenWithMenuItemsPDF");
            compareLogic.Config.MembersToIgnore.Add("OpenWithMenuItemsMovie");
            compareLogic.Config.MembersToIgnore.Add("SelectedRecentHost");
            compareLogic.Config.MembersToIgnore.Add("CurrentFolderOfVirtualHost");
            compareLogic.Config.MembersToIgnore.Add("LastCheckBoxState");
             
            // Cloud progress indicators change during transfers and are left out of the
            // comparison.
            compareLogic.Config.MembersToIgnore.Add("IsCloudWorking");
            compareLogic.Config.MembersToIgnore.Add("CloudCancelOperation");
            compareLogic.Config.MembersToIgnore.Add("IsCloudProgress");
            compareLogic.Config.MembersToIgnore.Add("CloudWorkingMessage");
            compareLogic.Config.MembersToIgnore.Add("CloudProgress");
            compareLogic.Config.MembersToIgnore.Add("CloudProgressMax");
            compareLogic.Config.MembersToIgnore.Add("SelectedTabHostsPage");
            compareLogic.Config.MembersToIgnore.Add("AddNewHostCommand");
            
            // Names with the "VirtualHosts." prefix are ignored only on that type, so a member
            // with the same name on another class is still compared.
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.extrasinstalled");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.listInventory");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.newItemIndex");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.IsDuplicated");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.OverviewUrl");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.OverviewImageFromWebPage");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.NotifyErrors");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.IsDuplicate");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.ServersNotRestarted");
            
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.IsCloudWorking");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.IsCloudProgress");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.CloudWorkingMessage");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.CloudProgress");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.CloudProgressMax");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.CloudHostNotified");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.CloudNameChange");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.CloudNameForChangedHost");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.LocalServerNameChanged");
            
            compareLogic.Config.MembersToIgnore.Add("eventAggregator");
            compareLogic.Config.MembersToIgnore.Add("TablesCollection");

            // The VirtualHosts events are ignored so that handler lists, which can differ between
            // the live model and the snapshot, do not show up as differences.
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.ErrorsChanged");
            compareLogic.Config.MembersToIgnore.Add("VirtualHosts.PropertyChanged");
            
            compareLogic.Config.MembersToIgnore.Add("FTPTypesAll");

            compareLogic.Config.MembersToIgnore.Add("logRedisVariables");
            compareLogic.Config.MembersToIgnore.Add("DropTargetHost");
            // `data` is passed first and `clone` second, which sets the order of each pair of
            // values in DifferencesString.
            ComparisonResult result = compareLogic.Compare(data, clone);
            if (!result.AreEqual)
            {
                return result.DifferencesString;
            }
            return "Ok";
        }
    }
}
