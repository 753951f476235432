/*
 * Loads the control panel's state at startup and wraps a few window-level actions around it.
 * InitilizeDataOnStart runs InitData, which creates hostController before counting its hosts
 * flagged bonjour, and then builds the PHP error list and the browser list. InitUISettings fills
 * the address controls and the predefined defaults. Through InitDataContextFromSource it then
 * copies hosts, PHP versions, DNS providers and the stored application settings from short-lived
 * Model.Model contexts into the shared data object and the bool fields. Rows are read or copied
 * inside each using block, so nothing reads from a context after it is disposed. The remaining
 * methods check whether MySQL runs, open the start page, show or hide the progress indicator from
 * any thread, and end the process on exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ServiceProcess;
using System.Management;
using System.Diagnostics;
using AutoMapper;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Windows.Interop;

using MAMPCore.Utility;
using MAMPCore.Settings;
using MAMPCore.Model;
using MAMPCore.Helpers;
using Logger;
using MAMPPRO.Model;
using MAMPCore.ModelDeserialize;
using System.ServiceModel;
using MAMPCore;

namespace MAMPPRO
{
    public partial class ControlPanel : WindowBase
    {
        #region Local Methods

        /// <summary>
        /// Used to check if MySQL MAMPPRO is running / On WinXP
        /// </summary>
        /// <returns></returns>
        private bool IsMySQLMAMPPRORunnig()
        {
            // A running MySQL service is enough on its own; the process list is only consulted
            // when the service is not active.
            if (ServiceHelper.IsServiceActive(Constants.mysqlservicename))
            {
                return true;
            }

            // Fallback when the service is not active: looks for a process named
            // Constants.PROC_MYSQL, passing the all-users database folder from Settings along with
            // the two flags exactly as given.
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, Settings.GetAllUsersDBFolder()))
            {
                return true;
            }

            return false;
        }

        protected void OpenMAMPStartPage()
        {
            string port = ":" + data.apacheport.ToString();

            string startpagecurrent = data.StartPageForMAMP;

            if (!startpagecurrent.StartsWith("/"))
            {
                startpagecurrent = "/" + startpagecurrent;
            }

            string url = "http://localhost" + port + startpagecurrent;

            // Settings.StartPageUpdateUrl may rewrite the address, and its return value, not the
            // string built above, is what gets recorded and opened.
            url = MAMPCore.Settings.Settings.StartPageUpdateUrl(url);

            ct.Add2Log("I", "Opening start page:" + url);

            OpenDocumentOnSystem(url);
        }

        /// <summary>
        /// Exit path: aborts each worker thread that was created, then kills the current process,
        /// so the method never returns to its caller. A null thread field means that work never
        /// started, and it is skipped.
        /// </summary>
        private void FinishedStartStopServersForExit()
        {
            if (threadApache != null)
            {
                threadApache.Abort();
            }

            if (threadMYSQL != null)
            {
                threadMYSQL.Abort();
            }

            if (threadApacheStart != null)
            {
                threadApacheStart.Abort();
            }

            if (threadMYSQLStart != null)
            {
                threadMYSQLStart.Abort();
            }

            if (threadMAMPService != null)
            {
                threadMAMPService.Abort();
            }

            // Kill ends the process at once, so anything that has to happen on exit must be done
            // before this call.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the delegate synchronously on the window's thread, so this can be
        /// called from the start/stop worker threads. It returns only after the spinner is visible.
        /// </summary>
        private void ShowLoadingIndicatorUI()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                imgProgessStartStop.Visibility = Visibility.Visible;

                // Any exception from setting the taskbar progress state is swallowed, so the
                // spinner image change above still takes effect.
                try
                {
                    TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                }
                catch (Exception ex)
                {
                }
            }));
        }

        /// <summary>
        /// Counterpart of ShowLoadingIndicatorUI; Hidden keeps the spinner's layout space, so the
        /// surrounding controls do not shift when it disappears.
        /// </summary>
        private void HideLoadingIndicatorUI()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                imgProgessStartStop.Visibility = Visibility.Hidden;

                try
                {
                    TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                }
                catch (Exception ex)
                {
                }
            }));
        }

        /// <summary>
        /// Startup sequence: InitData must come first because it creates hostController. The PHP
        /// settings object and the error list are then rebuilt, and the browsers are appended to
        /// data.BrowsersAll.
        /// </summary>
        private void InitilizeDataOnStart()
        {
            InitData();

            ct.Add2Log("I", "Init PHP settings.");

            phpsettings = new PHPSettings();

            // A new list replaces any earlier one on each call, so repeated calls do not
            // accumulate entries. The fourteen constants are added in a fixed order, with E_ALL
            // first.
            phpErrorsList = new List<string>();

            phpErrorsList.Add(Constants.PhpError_E_ALL);
            phpErrorsList.Add(Constants.PhpError_E_ERROR);
            phpErrorsList.Add(Constants.PhpError_E_RECOVERABLE_ERROR);
            phpErrorsList.Add(Constants.PhpError_E_WARNING);
            phpErrorsList.Add(Constants.PhpError_E_PARSE);
            phpErrorsList.Add(Constants.PhpError_E_NOTICE);
            phpErrorsList.Add(Constants.PhpError_E_STRICT);
            phpErrorsList.Add(Constants.PhpError_E_CORE_ERROR);
            phpErrorsList.Add(Constants.PhpError_E_CORE_WARNING);
            phpErrorsList.Add(Constants.PhpError_E_COMPILE_ERROR);
            phpErrorsList.Add(Constants.PhpError_E_COMPILE_WARNING);
            phpErrorsList.Add(Constants.PhpError_E_USER_ERROR);
            phpErrorsList.Add(Constants.PhpError_E_USER_WARNING);
            phpErrorsList.Add(Constants.PhpError_E_USER_NOTICE);

            ct.Add2Log("I", "Adding browsers.");

            // A failure while building the browser list is only recorded and startup continues.
            // Any browsers added to data.BrowsersAll before the exception remain in it.
            try
            {
                webbrowsers = new BrowserPreview();

                foreach (Browser brow in webbrowsers.browsers)
                {
                    data.BrowsersAll.Add(brow);
                }
            }
            catch (Exception exbrow)
            {
                ct.Add2Log("E", "There was an error in generating browser list");

                ct.Add2Log("E", "Exception:" + FileManager.GetAllMessagesFromExceptionAndInnerException(exbrow));
            }

            ct.Add2Log("I", "Finished InitilizeDataOnStart.");
        }

        /// <summary>
        /// Creates the host controller and sets MAMP_EXTRA_SITE_NAME to an empty string. It sets up
        /// the bonjour field only when at least one virtual host has bonjour set.
        /// </summary>
        private void InitData()
        {
            ct.Add2Log("I", "Init smtp host data.");

            ct.Add2Log("I", "init host collection data.");

            InitHostCollectionData();

            data.MAMP_EXTRA_SITE_NAME = "";

            try
            {
                ct.Add2Log("I", "Checking if needed to test Bonjour-ZeroConf hosts.");
                // Count with a predicate walks all of hostController.virtualHosts. With zero
                // flagged hosts, bonjour is left as it was and no test runs. Any exception in this
                // block, including one from reading the host list, becomes an error message box,
                // and initialization goes on.
                int bonjourServices = this.hostController.virtualHosts.Count(hostall => hostall.bonjour == true);
                if (bonjourServices > 0)
                {
                    bonjour = new BonjourServices();
                    bonjour.TestInitialization();
                }
            }
            catch (Exception exmisc1)
            {
                MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_initilizeBonjour, MAMPPRO.Properties.Resources.ControlPanel_InitilizingBonjourTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rebuilds data.dnsModel as a placeholder entry with id 0 and name "-" at index 0. One
        /// entry per DNS provider row follows in query order, each carrying only id and name.
        /// </summary>
        private void PopulateDNSProvidersData()
        {
            data.dnsModel.Clear();
            //First item to be empty
            data.dnsModel.Add(new DNSProviders { id = 0, name = "-" });
            using (Model.Model db = new Model.Model())
            {

                var resultsDNSProviders = (from a in db.DNSProvidersData
                                           select a);

                //get data from db without context...
                foreach (var rez in resultsDNSProviders)
                {
                    data.dnsModel.Add(new DNSProviders { id = rez.id, name = rez.name });
                }
            }
        }

        private void InitHostCollectionData()
        {
            // A new controller replaces any previous one. InitData relies on this having run
            // before it reads virtualHosts.
            hostController = new VirtualHostController();
        }

        /// <summary>
        /// Runs in this order: local IP address controls, then the predefined defaults, then the
        /// host and settings data through InitDataContextFromSource.
        /// </summary>
        private void InitUISettings()
        {
            InitLocalIPAddressesControls();

            using (Model.Model db = new Model.Model())
            {
                //additional data
                var resultsapppredefined = (from a in db.AppPredefinedDefaultData
                                            select a);
                // The identity map lets AutoMapper copy each row into a new object. Map enumerates
                // the query here, inside the using block, so appDataPredefinedDefault is filled
                // before the context is disposed.
                Mapper.CreateMap<AppPredefinedDefault, AppPredefinedDefault>();
                appDataPredefinedDefault = Mapper.Map<IQueryable<AppPredefinedDefault>, ICollection<AppPredefinedDefault>>(resultsapppredefined);
            }

            //populate hosts
            InitDataContextFromSource();
        }

        /// <summary>
        /// Clears and refills the host collections, then reloads PHP cache versions, PHP versions
        /// and DNS providers. Last, it copies the stored application settings into data and the
        /// bool fields. Three separate contexts are opened one after another.
        /// </summary>
        private void InitDataContextFromSource()
        {
            data.HostsCollection.Clear();
            data.DummyHostsCollection.Clear();

            using (Model.Model db = new Model.Model())
            {
                //1) Hosts
                var results77 = (from a in db.VirtualHostsData
                                 select a);

                VirtualHosts host = null;

                //get data from db without context...
                foreach (var hoster in results77)
                {
                    //next line is needed - to work without context and remove error - The property '[...]' is part of the object's key information and cannot be modified. - EF
                    host = new VirtualHosts();
                    // Every column is copied field by field. A VirtualHosts property that is not
                    // listed here keeps its default value in HostsCollection.
                    host.id = hoster.id;
                    host.hostname = hoster.hostname;
                    host.hostip = hoster.hostip;
                    host.servername = hoster.servername;
                    host.documentroot = hoster.documentroot;
                    host.localnameresolution = hoster.localnameresolution;
                    host.sslenabled = hoster.sslenabled;
                    host.phpVersionId = hoster.phpVersionId;
                    host.ipport = hoster.ipport;
                    host.dnsprovider = hoster.dnsprovider;
                    host.bonjour = hoster.bonjour;
                    host.directory = hoster.directory;
                    host.certificatefilename = hoster.certificatefilename;
                    host.certificatekeyfilename = hoster.certificatekeyfilename;
                    host.DirectoryIndex = hoster.DirectoryIndex;
                    host.ServerAdmin = hoster.ServerAdmin;
                    host.countrycodetext = hoster.countrycodetext;
                    host.statetext = hoster.statetext;
                    host.cityssltext = hoster.cityssltext;
                    host.organisationtext = hoster.organisationtext;
                    host.emailssltext = hoster.emailssltext;
                    host.pathtosslcert = hoster.pathtosslcert;
                    host.xipio = hoster.xipio;
                    host.XipIoPath = hoster.XipIoPath;

                    host.Indexes = hoster.Indexes;
                    host.Includes = hoster.Includes;
                    host.FollowSymLinks = hoster.FollowSymLinks;
                    host.SymLinksIfOwnerMatch = hoster.SymLinksIfOwnerMatch;
                    host.ExecCGI = hoster.ExecCGI;
                    host.MultiViews = hoster.MultiViews;
                    host.hostdirectorysettingstext = hoster.hostdirectorysettingstext;


                    host.hostgeneralsettingstext = hoster.hostgeneralsettingstext;
                    host.DirectoryAllow = hoster.DirectoryAllow;
                    host.DirectoryAllowText = hoster.DirectoryAllowText;
                    host.DirectoryAllowOverride = hoster.DirectoryAllowOverride;
                    host.DirectoryAllowOverrideText = hoster.DirectoryAllowOverrideText;
                    host.DirectoryOrder = hoster.DirectoryOrder;
                    host.DirectoryOrderText = hoster.DirectoryOrderText;

                    // Packages and server aliases are read with one query each per host, filtered
                    // by that host's id.
                    var packagesList = db.installedPackages.Where(al => al.virtualhostid == hoster.id);
                    foreach (PackageInstalled install in packagesList)
                    {
                        host.installedPackages.Add(install);
                    }

                    #region Part of additional settings - host contect source
                    host.phpversion = hoster.phpversion;
                    #endregion

                    var serveralias = db.VirtualHostServerAliases.Where(al => al.hostid == hoster.id);
                    foreach (VirtualHostServerAlias alias in serveralias)
                    {
                        host.VirtualHostServerAliases.Add(alias);
                    }

                    data.HostsCollection.Add(host);
                }
            }

            // Always adds exactly 100 placeholder hosts after the real ones, with an empty
            // servername and localnameresolution false, however many real hosts were loaded.
            for (int l = 0; l < 100; l++)
            {
                VirtualHosts hostdummy = new VirtualHosts();
                hostdummy.servername = string.Empty;
                hostdummy.localnameresolution = false;
                data.DummyHostsCollection.Add(hostdummy);
            }

            // These four lists are cleared before refilling. PhpVersions and phpVersionsList
            // receive the same PHPVersionData rows in the same order.
            data.PhpCacheVersions.Clear();
            data.PhpVersions.Clear();
            data.phpVersionsList.Clear();
            data.DNSProvidersList.Clear();

            using (Model.Model dbb = new Model.Model())
            {
                //2) PHPCache Versions
                var resultsPhpCache = (from a in dbb.PHPCacheVersionsData
                                       select a);

                //get data from db without context...
                foreach (var qw in resultsPhpCache)
                {
                    data.PhpCacheVersions.Add(qw);
                }

                //3) Versions
                var resultsPhpVersion = (from b in dbb.PHPVersionData
                                         select b);

                //get data from db without context...
                foreach (var phpVers in resultsPhpVersion)
                {
                    data.PhpVersions.Add(phpVers);
                    data.phpVersionsList.Add(phpVers);
                }

                //4) DNS Providers
                var resultsDNSProviders = (from c in dbb.DNSProvidersData
                                           select c);

                //get data from db without context...
                foreach (var dnsprov in resultsDNSProviders)
                {
                    data.DNSProvidersList.Add(dnsprov);
                }

                // Only the name of each SMTPAuthType goes into data.SmtpSSLTypes: the SSL label
                // first, then the plain text label.
                SMTPAuthType eAuth = new SMTPAuthType();
                eAuth.id = 1; eAuth.name = MAMPPRO.Properties.Resources.ControlPanel_TabHostsSSL;
                data.SmtpSSLTypes.Add(eAuth.name);

                eAuth = new SMTPAuthType();
                eAuth.id = 2; eAuth.name = MAMPPRO.Properties.Resources.ControlPanel_SSLAuthenticationTypePlainText;
                data.SmtpSSLTypes.Add(eAuth.name);
            }

            using (Model.Model dbbb = new Model.Model())
            {
                //5) AppSettings
                var resultsApp = (from a in dbbb.AppSettingsData
                                  select a);

                //get data from db without context...
                foreach (var ah in resultsApp)
                {
                    // Each settings row is copied into appDataSettings, and its values go into
                    // data. With several rows the last one wins. With none, data and
                    // appDataSettings keep their earlier values, and the bool fields below are set
                    // from that unchanged data.
                    Mapper.CreateMap<AppSettings, AppSettings>();
                    appDataSettings = Mapper.Map<AppSettings, AppSettings>(ah);

                    data.apacheport = ah.apacheport;
                    data.mysqlport = ah.mysqlport;
                    data.mysqlpassword = ah.mysqlpassword;
                    data.sslport = ah.sslport;
                    data.smtpRelayPort = ah.smtpRelayPort;

                    data.DocumentRoot = ah.DocumentRoot;
                    data.SystemStartApacheMySQL = ah.SystemStartApacheMySQL;
                    data.StartWhenMAMPStart = ah.StartWhenMAMPStart;
                    data.StopWhenMAMPStop = ah.StopWhenMAMPStop;
                    data.OpenStartPageOnMAMPStart = ah.OpenStartPageOnMAMPStart;
                    data.ClearLogsOnStartup = ah.ClearLogsOnStartup;
                    data.TrayStartOnSystemStart = ah.TrayStartOnSystemStart;
                    data.logfilesdir = ah.logfilesdir;
                    data.StartPageForMAMP = ah.StartPageForMAMP;

                    data.DynDNSUserName = ah.DynDNSUserName;
                    data.DynDnsPassword = ah.DynDnsPassword;

                    data.EasyDynDnsUsername = ah.EasyDynDnsUsername;
                    data.EasyDynDnsPassword = ah.EasyDynDnsPassword;

                    data.NoIpUsername = ah.NoIpUsername;
                    data.NoIpPassword = ah.NoIpPassword;

                    data.DnsOMaticUsername = ah.DnsOMaticUsername;
                    data.DnsOMaticPassword = ah.DnsOMaticPassword;

                    data.servername = ah.servername;
                    data.serveradmin = ah.serveradmin;
                    //for PHP
                    data.IsFCGIModeEnabled = ah.IsFCGIModeEnabled;

                    data.localmysqlonly = ah.localmysqlonly;

                    // The stored ids PHPCacheID and PHPVersionID become the selected cache and
                    // version. The matching text fields further down come from phpcache and
                    // phpversion.
                    data.PhpCacheSelected = ah.PHPCacheID;
                    data.PhpVersionSelected = ah.PHPVersionID;
                    data.PhpErrorLog_startuperrors = ah.PhpErrorLog_startuperrors;

                    data.PHPAllErrorsAndWarnings = ah.PHPAllErrorsAndWarnings;
                    data.PHPDispalyErrors = ah.PHPDispalyErrors;
                    data.PHPDispalyWarnings = ah.PHPDispalyWarnings;
                    data.PHPDispalyNoticies = ah.PHPDispalyNoticies;
                    data.PHPDispalyOther = ah.PHPDispalyOther;
                    data.PHPEnterOther = ah.PHPEnterOther;
                    data.PHPDisplayTo = ah.PHPDisplayTo;
                    data.PHPLogTo = ah.PHPLogTo;
                    data.logfilesPHP = ah.logfilesPHP;

                    data.mysqlerrorloglocation = ah.mysqlerrorloglocation;
                    data.dnsservicelogfile = ah.dnsservicelogfile;

                    data.DnsStartType = ah.DnsStartType;
                    data.DnsUpdateInterval = ah.DnsUpdateInterval;

                    data.smtpdomain = ah.smtpdomain;
                    data.smtpport = ah.smtpport;
                    // The SMTP columns have different names on each side: smtpauthentication feeds
                    // authenticationsmtp, smtpusername feeds usernamesmtp, smtppassword feeds
                    // passwordsmtp, and smtpssl feeds sslsmtp.
                    data.authenticationsmtp = ah.smtpauthentication;
                    data.usernamesmtp = ah.smtpusername;
                    data.passwordsmtp = ah.smtppassword;
                    data.sslsmtp = ah.smtpssl;
                    data.smtplogfile = ah.smtplogfile;

                    data.AskToUpdate = ah.AskToUpdate;

                    data.IsXDebugEnabled = ah.IsXDebugEnabled;

                    data.InvalidDocumentRoot = ah.InvalidDocumentRoot;
                    data.InvalidIPAddress = ah.InvalidIPAddress;

                    data.IgnoreMAMPServers = ah.IgnoreMAMPServers;

                    #region Part of additional settings - host contect source
                    data.PhpVersionSelectedText = ah.phpversion;
                    data.PhpCacheSelectedText = ah.phpcache;
                    #endregion

                    data.WarningTemplateEdit = ah.WarningTemplateEdit;

                    data.ServiceRunId = ah.ServiceRunId;
                    data.IsSysPathEnabled = ah.IsSysPathEnabled;
                    data.ServiceProcessType = ah.ServiceProcessType;

                    data.IsSMTPEnabled = ah.IsSMTPEnabled;

                    data.ActivateApache = ah.ActivateApache;
                    data.ActivateNginx = ah.ActivateNginx;
                    data.ActivateMySQL = ah.ActivateMySQL;
                    data.ActivateDynDNS = ah.ActivateDynDNS;

                    // Each row's Apache modules are appended to data.ApacheModulesList in the
                    // order the row lists them.
                    foreach (ApacheModule apacheMod in ah.ApacheModuleList)
                    {
                        data.ApacheModulesList.Add(apacheMod);
                    }
                }
            }

            // The bool fields are read from data after the loop, so they reflect the last settings
            // row read.
            boolSystemStartApacheMySQL = data.SystemStartApacheMySQL;
            boolStartWhenMAMPStart = data.StartWhenMAMPStart;
            boolStopWhenMAMPStop = data.StopWhenMAMPStop;
            boolOpenStartPageOnMAMPStart = data.OpenStartPageOnMAMPStart;
            boolLocalmysqlonly = data.localmysqlonly;

            //Needed for tips for sites...
            data.dgHostsDataGrid = dgHosts;
        }
        #endregion
    }
}
