/*
 * Drives the control panel's startup and service-start sequence: it fills the shared view model
 * `data` with lists for servers, languages, DNS providers, log levels and service accounts, loads
 * the active settings, checks the selected PHP version, and hands the chosen servers to
 * `ServicesStartManagerFour`. Background workers chain the startup steps: service installation
 * finishes in `InitGUIHandlers`, and the reconfiguration worker's completion starts the template
 * worker. `InitilizeAllIndicatorsList` creates the `finishedrequest` delegate that the port-check
 * outcomes pass on or invoke, so it must run before any start is requested. Work that touches WPF
 * objects is marshalled to the UI thread through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AutoMapper;
using MahApps.Metro.Controls.Dialogs;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Utility;
using ZENVOFEN.Model;
using ZENVOFEN.Windows;
using Settings = MAMPCore.Settings;

namespace ZENVOFEN.Views
{
   
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        #region start stop services
        /// <summary>
        /// Runs when every port check passed. It clears the "servers not restarted" flag on the
        /// real hosts, then builds a `ServicesStartManagerFour` for the mode stored in
        /// `data.ServiceProcessType` and starts the services. Failures come back through
        /// `ShowStartServicesExceptions`, and completion comes back through `finishedrequest`.
        /// </summary>
        protected void PortChecksOK()
        {
            SimpleLogger.Add2LogDirectly("Port checks OK.");
            log.Add2Log("I", "Port checks OK.");
            log.Add2Log("I", "data.ServiceProcessType: " + data.ServiceProcessType);
            // The host collection is bound to the UI, so the change runs on the dispatcher thread
            // and blocks until it is done.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // `Select` is lazy. The `ToList` call forces it to run, and without it no flag
                // would be reset. Only hosts with a positive id are touched.
                data.HostsCollection.Where(x => x.id > 0 && x.ServersNotRestarted == true).Select(c => { c.ServersNotRestarted = false; return c; }).ToList();
            }));

            // In StartApplication mode, each web server is resolved only when it is activated. A
            // deactivated server leaves the previous `webprocserver` value as it was.
            if (data.ServiceProcessType == (int)ServiceProcess.StartApplication)
            {

                ServicesStartManagerFour.exceptionHandler = new MAMPCore.Utility.ServiceHelper.HandleErrorRequest(this.ShowStartServicesExceptions);
                
                bool IsDNSServiceNeeded = Settings.Settings.IsDNSServiceNeeded();

                if(data.ActivateApache == true)
                {
                    webprocserverApache = ParserMAMPConfFiles.ChooseWebServerCustom(Constants.apache_app, data.apacheport, null);
                }
                if(data.ActivateNginx == true)
                {
                    // Nginx is resolved with the selected PHP version as well as its port, while
                    // Apache gets null for that argument.
                    webprocserverNginx = ParserMAMPConfFiles.ChooseWebServerCustom(Constants.nginx_app, data.NginxPort, data.PhpVersionSelectedText);
                }

                string dbfolder = Settings.Settings.GetAllUsersDBFolder();
                ServicesStartManagerFour servicesStartManagerFour = new ServicesStartManagerFour(appDataSettings, finishedrequest, IsDNSServiceNeeded, null, false, data.ActiveServers,
                data.IsSMTPEnabled, data.ActivateApache, data.ActivateNginx, data.ActivateMySQL, data.ActivateDynDNS, data.ActivateMemcached, data.ActivateRedis, (int)ServiceProcess.StartApplication, webprocserverApache, dbfolder, webprocserverNginx);

                servicesStartManagerFour.StartServices();
            }
            else
            {
                // In any other mode, both web server choices are cleared and memcached and redis
                // are passed as true whatever their settings say. No database folder is passed.
                webprocserverApache = null;
                webprocserverNginx = null;

                ServicesStartManagerFour.exceptionHandler = new MAMPCore.Utility.ServiceHelper.HandleErrorRequest(this.ShowStartServicesExceptions);
                bool IsDNSServiceNeeded = Settings.Settings.IsDNSServiceNeeded();
                
                ServicesStartManagerFour servicesStartManagerFour = new ServicesStartManagerFour(appDataSettings, finishedrequest, IsDNSServiceNeeded, null, false, data.ActiveServers,
                data.IsSMTPEnabled, data.ActivateApache, data.ActivateNginx, data.ActivateMySQL, data.ActivateDynDNS, true, true, (int)ServiceProcess.NotStartApplication, null, null, null);

                servicesStartManagerFour.StartServices();
            }
            
        }

        /// <summary>
        /// Marks cloud work as stopped after a failed save and restart.
        /// </summary>
        private void IfSaveAndRestartFailed()
        {
            data.IsCloudWorking = false;
        }

        /// <summary>
        /// Finds which process holds the failed port on a background task. It then shows a modal
        /// warning on the UI thread and, once that dialog closes, signals completion through
        /// `finishedrequest` so the caller's start/stop flow can finish.
        /// </summary>
        private void PortChecksFailed(string app, int port)
        {
            log.Add2Log("I", string.Format("Port check failed. app: {0} port: {1}", app, port));
            Task<string>.Factory.StartNew(() => {
                return ProcessPortsUtility.GetProcessNameByUsedPort(port);
            }).ContinueWith(continuation =>
            {

                var processNameUsingPort = continuation.Result;
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // An empty or null lookup result is shown as "UNKNOWN", so the message always
                    // has a process name to fill in.
                    if (string.IsNullOrEmpty(processNameUsingPort))
                    {
                        processNameUsingPort = "UNKNOWN";
                    }
                    string message = string.Empty;
                   
                    message = string.Format(ZENVOFEN.Properties.Resources.ControlPanel_MAMPPROcouldnotstartserviceVer2, app, port.ToString(), processNameUsingPort);
                    PortsUsedWarning portsUsedWarning = new ZENVOFEN.Windows.PortsUsedWarning(data, message);
                    portsUsedWarning.ShowDialog();
                    // `finishedrequest` stays null until `InitilizeAllIndicatorsList` has run, so
                    // it is guarded here.
                    if (finishedrequest != null)
                    {
                        finishedrequest();
                    }
                    
                }));

            });
        }

        #endregion start stop services

        /// <summary>
        /// Rebuilds the DNS provider list used for selection. A placeholder entry with id 0 and
        /// name "-" always comes first, followed by copies of the stored providers, so the list
        /// does not keep entities from the disposed context.
        /// </summary>
        private void PopulateDNSProvidersData()
        {
            data.dnsModel.Clear();
            data.dnsModel.Add(new MAMPCore.Model.DNSProviders { id = 0, name = "-" });
            using (MAMPCore.Model.Model ctx = new MAMPCore.Model.Model())
            {
                foreach (MAMPCore.Model.DNSProviders e in ctx.DNSProviders.Select(a => a))
                {
                    data.dnsModel.Add(new MAMPCore.Model.DNSProviders { id = e.id, name = e.name });
                }
            }
           
        }

        /// <summary>
        /// Returns the server name of the first virtual host in enumeration order. It throws when
        /// the host list is null or empty, so callers must have hosts loaded first.
        /// </summary>
        private string GetServerNameForFirstHost()
        {

            if (hostController.virtualHosts != null)
            {
                foreach (VirtualHosts host in hostController.virtualHosts)
                {
                    return host.servername;
                }
            }
            throw new Exception("Hosts are empty.");
        }

        /// <summary>
        /// Finds a host by exact, case-sensitive server name match and stops at the first hit. It
        /// returns null when nothing matches, but `hostController.virtualHosts` must not be null
        /// because the loop enumerates it directly.
        /// </summary>
        protected MAMPCore.Model.VirtualHosts GetDataForHostServerName(string serverName)
        {
            MAMPCore.Model.VirtualHosts foundHost = null;
            foreach (VirtualHosts host in hostController.virtualHosts)
            {
                if (host.servername == serverName)
                {
                    foundHost = host;
                    break;
                }
            }

            return foundHost;
        }

        /// <summary>
        /// Adds two account names resolved from well-known SIDs: the NetworkService account first,
        /// then LocalSystem. Translating through `NTAccount` gives localized names such as "NT
        /// AUTHORITY\\SYSTEM" instead of raw SIDs.
        /// </summary>
        private void PopulateAllServiceAccounts()
        {
            string localSystemUser = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null).Translate(typeof(NTAccount)).Value;
            data.ServiceAccounts.Add(localSystemUser);
            string networkUser = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).Value;
            data.ServiceAccounts.Add(networkUser);
        }

        private void InitUISettings()
        {
            OneTimeStartInitialization();
        }

        /// <summary>
        /// Loads the stored app settings into `appDataSettings` and refills the Redis log-level
        /// choices.
        /// </summary>
        private void OneTimeStartInitialization()
        {

            using (MAMPCore.Model.Model ctx = new MAMPCore.Model.Model())
            {
                // Each row is mapped into a new detached instance, so the value stays usable after
                // the context is disposed. When there are several rows the last one wins, and with
                // no rows `appDataSettings` keeps its previous value.
                foreach (MAMPCore.Model.AppSettings conf in ctx.AppSettingsData.Select(a => a))
                {
                    appDataSettings = new MapperConfiguration(cfg => {
                            cfg.CreateMap<MAMPCore.Model.AppSettings, MAMPCore.Model.AppSettings>();
                        }).CreateMapper().Map<MAMPCore.Model.AppSettings, MAMPCore.Model.AppSettings>(conf);
                }
            }
          
            data.logRedisVariables.Clear();
            // The ids 0 to 3 order the Redis log levels from least to most verbose.
            data.logRedisVariables.Add(new MAMPCore.Model.RedisLogInfo { id = 0, logtype = "Warning (only very important/critical message)" });
            data.logRedisVariables.Add(new MAMPCore.Model.RedisLogInfo { id = 1, logtype = "Notice (moderatly verbose)" });
            data.logRedisVariables.Add(new MAMPCore.Model.RedisLogInfo { id = 2, logtype = "Verbose (many rarely useful information)" });
            data.logRedisVariables.Add(new MAMPCore.Model.RedisLogInfo { id = 3, logtype = "Debug (a lot of information, useful for testing)" });
        }

        /// <summary>
        /// Makes sure the selected PHP version is usable and returns whether config files need
        /// regenerating. When it replaces the version, it writes the change to the active
        /// configuration row, clears the PHP cache choice and returns `startreconfigure`. It
        /// returns `noaction` when the version is kept or no active configuration row exists.
        /// </summary>
        private PostPHPSetActions CheckCurrentPHPVersion()
        {

            if (SytemInformation.GetOSDetails().VistaOrNewer)
            {
                // The `IsNullOrWhiteSpace` check alone would cover both cases. When the version is
                // unset, the default comes from `GetCheckedPhpMax`.
                if (string.IsNullOrEmpty(data.PhpVersionSelectedText) || string.IsNullOrWhiteSpace(data.PhpVersionSelectedText))
                {
                    log.Add2Log("I", "PHP version is not set. Setting default php version.");
                    string phpversion = GetCheckedPhpMax(data.PHPVersionList);

                    using (MAMPCore.Model.Model ctx = new MAMPCore.Model.Model())
                    {
                        int currentActiveConfig = Settings.Settings.GetActiveConfigurationId();
                        var conf = ctx.AppSettingsData.SingleOrDefault(a => a.id == currentActiveConfig);
                        if (conf != null)
                        {
                            conf.phpversion = phpversion;
                            conf.phpcache = null;
                            log.Add2Log("I", "Setting PHP version as deafult: " + conf.phpversion);
                            data.PhpVersionSelectedText = phpversion;
                            data.PhpCacheSelectedText = null;
                            SaveContext(ctx, data);
                            return PostPHPSetActions.startreconfigure;
                        }
                    }
                }
                else
                {
                    log.Add2Log("I", "Current set for PHP version : " + data.PhpVersionSelectedText);
                    foreach (PHPVersionBundle ph in data.PHPVersionList)
                    {
                        log.Add2Log("I", "PHP version : " + ph.phpversion);
                    }
                    int contains = data.PHPVersionList.Where(x => x.phpversion == data.PhpVersionSelectedText).ToList().Count;
                    log.Add2Log("I", "Count of selected PHP version : " + contains);
                    // `SingleOrDefault` throws if the list holds the same version string more than
                    // once, which the count logged above helps diagnose. A version missing from
                    // the installed list is replaced with the default.
                    var selphpver = data.PHPVersionList.SingleOrDefault(x => x.phpversion == data.PhpVersionSelectedText);
                    if (selphpver == null)
                    {
                        string phpversion = GetCheckedPhpMax(data.PHPVersionList);

                        using (MAMPCore.Model.Model ctx = new MAMPCore.Model.Model())
                        {
                            int currentActiveConfig = Settings.Settings.GetActiveConfigurationId();
                            var conf = ctx.AppSettingsData.SingleOrDefault(a => a.id == currentActiveConfig);
                            if (conf != null)
                            {
                                conf.phpversion = phpversion;
                                conf.phpcache = null;
                                log.Add2Log("I", "Setting PHP version as deafult: " + conf.phpversion);

                                data.PhpVersionSelectedText = phpversion;
                                data.PhpCacheSelectedText = null;
                                SaveContext(ctx, data);
                                return PostPHPSetActions.startreconfigure;
                            }
                        }

                    }
                }
            }
            else
            {
               
                log.Add2Log("I", "Setting php version for old OS (OS<Vista, XP or 2003, etc.)");

                // On pre-Vista systems, only 5.1 to 5.4 versions are kept. Any other selection,
                // including null, goes through the replacement below.
                if (data.PhpVersionSelectedText != null && (data.PhpVersionSelectedText.StartsWith("5.4") == true || data.PhpVersionSelectedText.StartsWith("5.3") == true || 
                    data.PhpVersionSelectedText.StartsWith("5.2") == true || data.PhpVersionSelectedText.StartsWith("5.1") == true))
                {
                    return PostPHPSetActions.noaction;
                }
                else
                {
                    string phpversion = string.Empty;
                    // There is no break, so the last matching 5.x entry in list order wins. For
                    // example, with [5.3.x, 5.4.x, 7.x] the result is 5.4.x. If nothing matches,
                    // the old selection is saved unchanged.
                    foreach (PHPVersionBundle ph in data.PHPVersionList)
                    {
                        if(ph.phpversion.StartsWith("5.4") == true || ph.phpversion.StartsWith("5.3") == true || 
                            ph.phpversion.StartsWith("5.2") == true || ph.phpversion.StartsWith("5.1") == true)
                        {
                            data.PhpVersionSelectedText = ph.phpversion;
                            data.PhpCacheSelectedText = null;
                        }
                    }
                    using (MAMPCore.Model.Model ctx = new MAMPCore.Model.Model())
                    {
                        int currentActiveConfig = Settings.Settings.GetActiveConfigurationId();
                        var conf = ctx.AppSettingsData.SingleOrDefault(a => a.id == currentActiveConfig);
                        if (conf != null)
                        {
                            conf.phpversion = data.PhpVersionSelectedText;
                            conf.phpcache = data.PhpCacheSelectedText;
                            SaveContext(ctx, data);
                            return PostPHPSetActions.startreconfigure;
                        }
                    }
                }
            }
            return PostPHPSetActions.noaction;
        }

        /// <summary>
        /// Walks the list from its end and returns the first version that the warning info does not
        /// flag with opcode 1. The "php" prefix is stripped before the lookup. For example, with
        /// [7.4, 8.0, 8.1] and only 8.1 flagged, it returns 8.0. It returns an empty string if the
        /// list is empty or every entry is flagged.
        /// </summary>
        private string GetCheckedPhpMax(IEnumerable<PHPVersionBundle> listPHPversions)
        {
            string detectedPhpVersion = string.Empty;
            PHPUIWarningInfo phpUiWarningInfo = new PHPUIWarningInfo();
            foreach (PHPVersionBundle phpversion in listPHPversions.Reverse())
            {
                PHPUIWarningInfoData phpUiWarningInfoData = phpUiWarningInfo.GetInformationForSelectedVersion(phpversion.phpversion.Replace("php", string.Empty));
                if (phpUiWarningInfoData != null && phpUiWarningInfoData.opcode == 1)
                {
                    //skip
                }
                else
                {

                    detectedPhpVersion = phpversion.phpversion;
                    break;
                }
            }
            return detectedPhpVersion;
        }

        /// <summary>
        /// Creates the host controller that `GetServerNameForFirstHost` and
        /// `GetDataForHostServerName` read from. It must run before either of them.
        /// </summary>
        private void InitHostCollectionData()
        {
            hostController = new MAMPCore.Model.VirtualHostController();
        }

        /// <summary>
        /// Error callback for service starts, which may run off the UI thread, so the dialog is
        /// shown through the Dispatcher.
        /// </summary>
        private void ShowStartServicesExceptions(System.Exception exc)
        {
            string messageinformation = exc.Message.ToString();
            // A message like "ServiceStartFailed:<Apache>" logs the first angle-bracket segment,
            // brackets included ("<Apache>"). If no closing ">" follows, the match fails and
            // neither a log entry nor a dialog is produced.
            if(messageinformation.StartsWith("ServiceStartFailed:<"))
            {
                string input = Regex.Replace(messageinformation, @"\<([^>]*)\>", string.Empty);

                Match m = Regex.Match(messageinformation, @"\<([^>]*)\>");
                if (m.Success)
                {
                    log.Add2Log("E", "MAMP PRO could not start service: " + m.Value);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ShowServersStartFailedDialog();
                    }));
                }
                    
            }
            else
            {
                log.Add2Log("E", "MAMP PRO could not start services.");

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ShowServersStartFailedDialog();
                }));
            }

        }
        /// <summary>
        /// `async void` so it can be called from a Dispatcher action. It shows a single-button
        /// MahApps message dialog over this window.
        /// </summary>
        private async void ShowServersStartFailedDialog()
        {
            await DialogManager.ShowMessageAsync(this,
                ZENVOFEN.Properties.Resources.ControlPanel_ErrorstartingservicesCaption,
                ZENVOFEN.Properties.Resources.ControlPanel_ServerStartFailed,
                MessageDialogStyle.Affirmative);
        }

        /// <summary>
        /// Rebuilds the sidebar lists from scratch: three settings sections, seven servers all in
        /// the Undefined state, and four languages. It also rebuilds the listen-address choices and
        /// creates the completion and loading-indicator delegates that later start requests depend
        /// on.
        /// </summary>
        private void InitilizeAllIndicatorsList()
        {
            data.MAMPPROSettingsSection.Clear();

            SettingsSectionMAMPPRO hosts = new SettingsSectionMAMPPRO();
            hosts.SettingsName = Constants.sectionHosts;
            hosts.SettingsIcon = "sb_hosts.png";
            data.MAMPPROSettingsSection.Add(hosts);

            SettingsSectionMAMPPRO ports = new SettingsSectionMAMPPRO();
            ports.SettingsName = Constants.sectionPorts;
            ports.SettingsIcon = "sb_ports.png";
            data.MAMPPROSettingsSection.Add(ports);

            SettingsSectionMAMPPRO editor = new SettingsSectionMAMPPRO();
            editor.SettingsName = Constants.sectionEditor;
            editor.SettingsIcon = "sb_editor.png";
            data.MAMPPROSettingsSection.Add(editor);

            data.ActiveServers.Clear();

            Server apache = new Server();
            apache.servername = Constants.serverNameApache;
            apache.servericon = "sb_apache.png";
            apache.serverstate = (int)ServerState.Undefined;
            data.ActiveServers.Add(apache);

            Server nginx = new Server();
            nginx.servername = Constants.serverNameNginx;
            nginx.servericon = "sb_nginx.png";
            nginx.serverstate = (int)ServerState.Undefined;
            data.ActiveServers.Add(nginx);

            Server mysql = new Server();
            mysql.servername = Constants.serverNameMySQL;
            mysql.servericon = "sb_mysql.png";
            mysql.serverstate = (int)ServerState.Undefined;
            data.ActiveServers.Add(mysql);

            Server dyndns = new Server();
            dyndns.servername = Constants.serverNameDynDNS;
            dyndns.servericon = "sb_dyndns.png";
            dyndns.serverstate = (int)ServerState.Undefined;
            data.ActiveServers.Add(dyndns);

            Server postfix = new Server();
            postfix.servername = Constants.serverNameSMTP;
            postfix.servericon = "sb_postfix.png";
            postfix.serverstate = (int)ServerState.Undefined;
            data.ActiveServers.Add(postfix);

            Server memcached = new Server();
            memcached.servername = Constants.serverNameMemcached;
            memcached.servericon = "sb_memcached.png";
            memcached.serverstate = (int)ServerState.Undefined;
            data.ActiveServers.Add(memcached);

            Server redis = new Server();
            redis.servername = Constants.serviceNameRedis;
            redis.servericon = "sb_redis.png";
            redis.serverstate = (int)ServerState.Undefined;
            data.ActiveServers.Add(redis);

            data.MAMPPROLangauges.Clear();

            Languages php = new Languages();
            php.LanguageName = Constants.languagePHP;
            php.LanguageIcon = "sb_php.png";
            data.MAMPPROLangauges.Add(php);

           

            Languages python = new Languages();
            python.LanguageName = Constants.languagePython;
            python.LanguageIcon = "sb_python.png";
            data.MAMPPROLangauges.Add(python);

            Languages perl = new Languages();
            perl.LanguageName = Constants.languagePerl;
            perl.LanguageIcon = "sb_perl.png";
            data.MAMPPROLangauges.Add(perl);

            Languages ruby = new Languages();
            ruby.LanguageName = Constants.languageRuby;
            ruby.LanguageIcon = "sb_ruby.png";
            data.MAMPPROLangauges.Add(ruby);

            data.PublicIPAddresses.Clear();
            List<string> ipaddreses = NetworkHelper.GetInterNetworkIPAddress();
            // "*" is always the first choice, and empty addresses from the network helper are
            // skipped.
            data.PublicIPAddresses.Add("*");
            foreach (string x in ipaddreses)
            {
                if (!string.IsNullOrEmpty(x))
                    data.PublicIPAddresses.Add(x);
            }

            

            // `PortChecksOK` hands `finishedrequest` to the start manager, and `PortChecksFailed`
            // invokes it after its warning, so servers cannot report completion before this line
            // runs.
            finishedrequest = new MAMPCore.Utility.ServiceHelper.HandleRequest(this.FinishedStartStopServers);
            showLoadingIndicator = new ShowLoadingIndicator(this.ShowLoadingIndicatorUI);
            hideLoadingIndicator = new HideLoadingIndicator(this.HideLoadingIndicatorUI);
        }

        /// <summary>
        /// Runs on the background worker thread and only writes diagnostics: binary architecture
        /// and one log line per line of system info.
        /// </summary>
        private void workerCheckInstallServices_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Settings.Settings.IsThis64BitBinariesDistro())
            {
                log.Add2Log("I", "MAMPPRO x64 release binaries.");
            }
            else
            {
                log.Add2Log("I", "MAMPPRO x86 release binaries.");
            }

            string[] sysinfo = MAMPCore.Helpers.SytemInformation.SysInfo().Split('\n');
            foreach (string inf in sysinfo)
            {
                log.Add2Log("I", inf);
            }


            log.Add2Log("I", "Always use local system account.");

            string localSystemUser = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).Value;

        }

        /// <summary>
        /// Runs after the diagnostics worker and starts the service check and install.
        /// </summary>
        private void workerCheckInstallServices_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CheckAndInstallServices();
        }

        /// <summary>
        /// Checks and installs services under the base path. On success, the manager calls
        /// `InitGUIHandlers`. On error, it calls `ShowInstallServicesExceptions`, which replaces
        /// the static exception handler shared by every `ServicesStartManagerFour`.
        /// </summary>
        private void CheckAndInstallServices()
        {
            ServicesStartManagerFour servicesStartManagerFour = new ServicesStartManagerFour();
            servicesStartManagerFour.finishedrequest = new MAMPCore.Utility.ServiceHelper.HandleRequest(this.InitGUIHandlers);
            log.Add2Log("I", "Starting checking and installing services.");
            ServicesStartManagerFour.exceptionHandler = new MAMPCore.Utility.ServiceHelper.HandleErrorRequest(this.ShowInstallServicesExceptions);
            servicesStartManagerFour.CheckAndInstallServices(Settings.Settings.GetBaseMampPath());
            
        }

        /// <summary>
        /// Called by the service manager once services are installed. It marks this as the first
        /// app and MySQL start, loads the PHP versions, and then starts the UI-data worker, all on
        /// the UI thread.
        /// </summary>
        private void InitGUIHandlers()
        {
            log.Add2Log("I", "Starting gui handlers and starting services.");
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                isMySQLFirstStart = true;
                isAppStart = true;
                webbrowsers = new BrowserPreview();
                SetAllPhpVersions();
                workerInitilizeUIData.RunWorkerAsync();
            }));
        }

        /// <summary>
        /// Uses `BeginInvoke`, so the caller does not wait for the error box. The loading indicator
        /// is hidden first so it doesn't stay over the message. Details of the exception are not
        /// shown.
        /// </summary>
        private void ShowInstallServicesExceptions(System.Exception e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                HideLoadingIndicatorUI();
                MessageBox.Show(Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ControlPanel_errorininstallingservices, ZENVOFEN.Properties.Resources.ControlPanel_Installingserviceserrorcaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }));

        }

        /// <summary>
        /// `e.Argument` must be a boxed `PostPHPSetActions`, otherwise the cast throws. Config
        /// files are regenerated only for `startreconfigure`. The template backup check and the
        /// folder checks run in every case.
        /// </summary>
        private void workerReconfigureConfFiles_DoWork(object sender, DoWorkEventArgs e)
        {
            if ((PostPHPSetActions)e.Argument == PostPHPSetActions.startreconfigure)
            {
                log.Add2Log("I", "Starting reconfiguration of conf files.");
                ConfiguratorFour con = new ConfiguratorFour(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(), true);
                log.Add2Log("I", "Reconfiguration - loading app predefineds and creating conf files.");
                con.LoadAppPredefineds();

            }

            TemplateChecker templatechecker = new TemplateChecker();
            templatechecker.Needsbackup();

            CheckLogsAndServerDocumentRoot();
            CheckVirtualHostsFolders();
            
        }

        /// <summary>
        /// Chains the next startup step: the template check worker starts only after
        /// reconfiguration has finished.
        /// </summary>
        private void workerReconfigureConfFiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            workerCheckTemplates.RunWorkerAsync();
        }

        /// <summary>
        /// True only when some argument, after trimming, equals "disableautostart" exactly. The
        /// check is case-sensitive and also looks at the executable path, which is the first
        /// element.
        /// </summary>
        private bool IsAutoStartDisabled()
        {
            if (GetCommandLineParameters().Where(x => x.TrimStart().TrimEnd() == "disableautostart").ToList().Count > 0)
            {
                return true;
            }
            return false;
        }

        private string[] GetCommandLineParameters()
        {
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            return commandLineArgs;
        }

        /// <summary>
        /// Writes each command-line argument to the log until one contains "logenable" in any case,
        /// so "-LogEnabled" matches too. Arguments after the first match are not logged.
        /// </summary>
        private bool IsLogEnabled()
        {
            // Display the command line arguments for the executable.
            foreach (string arg in GetCommandLineParameters())
            {
                log.Add2Log("S", arg);
                if (arg.ToLower().Contains("logenable"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Auto-starts services when the setting is on and not disabled on the command line, then
        /// optionally launches the tray app.
        /// </summary>
        private void StartingServers()
        {
            if (data.StartWhenMAMPStart == true && IsAutoStartDisabled() == false)
            {
                log.Add2Log("I", "Start servers when MAMP has started.");

                // Start is skipped when a web server runs outside the Apache service, or a MySQL
                // process is active with the MAMP data directory, because services started now
                // would collide with those servers.
                if ((IsRunningWebserver() == true && ServiceHelper.IsServiceActive(Constants.apacheservicename) == false) || ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, MAMPMySQLDataDir))
                {
                    log.Add2Log("I", "MAMP servers are running. Not starting MAMP PRO services.");
                    
                }
                else
                {
                    log.Add2Log("I", "Starting services.");
                    StartApps();
                }
            }
            
            // The tray executable is launched only if it is not already in memory and is not
            // blocked by the command-line switch or the block file in the MAMP folder.
            if (data.TrayStartOnSystemStart == true)
            {
                if (ProccessHelper.IsProcessActiveByNameInMemory(Constants.appSysTray) == false)
                {
                    if (Settings.Settings.DoesCommandLineContains(Constants.commandLineBlockTray) || FileManager.FileExistsInMampFolder(Constants.fileBlockTrayApp))
                    {
                        log.Add2Log("I", "Not using tray app.");
                    }
                    else
                    {
                        OpenDocumentOnSystemVersion5(Settings.Settings.GetBaseMAMPPROFolder(), "MibeBex.exe");
                    }

                }
            }
        }

        /// <summary>
        /// Returns the server name of each host group that shares server name, IP and SSL flag. For
        /// example, two "a.test" hosts on the same IP, both without SSL, give "a.test" once. The
        /// same name with SSL on and off is not a duplicate, and a name duplicated on two IPs
        /// appears twice.
        /// </summary>
        private ICollection<string> CheckDuplicateVirtualHosts()
        {
            var duplicates = from i in data.HostsCollection
                             group i by new
                             {
                                 i.servername,
                                 i.hostip,
                                 i.sslenabled
                             }
                             into g

                             where g.Count() > 1

                             select new

                             {

                                 servername = g.Key.servername,
                                 ip = g.Key.hostip,
                                 count = g.Count()
                             };

            ICollection<string> duplicatedName = new List<string>();

            foreach (var duplicate in duplicates.ToList())
            {
                duplicatedName.Add(duplicate.servername);
            }

            return duplicatedName;
        }
    }
}
