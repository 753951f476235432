/*
 * Provides the shared base for the app's main windows. It starts and stops the Apache, MySQL and
 * related Windows services, rewrites configuration, stores virtual host rows, creates self-signed
 * SSL files with openssl, persists settings and checks for a newer release. Starting servers is a
 * chain of tasks: StartApps checks the MySQL data version and backs it up when needed,
 * ClearLogsOnStartup may delete logs, then StartAppsContinue reads the settings and hands the
 * ports to CheckAllPorts, which reports through the port handlers. ApplyChanges goes the other
 * way, stopping processes and services with ConfigureConfAndRestart handed along as the callback,
 * which leads to StartConfigurator and back into StartApps. Much of the state is static and so
 * shared by every window deriving from this class. Most work runs on pool or dedicated threads, so
 * several UI steps go through the Dispatcher or through the indicator delegates that subclasses
 * assign.
 */
using MAMPCore.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MAMPCore.DataSource;
using System.Data;
using System.IO;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Diagnostics;
using AutoMapper;
using MAMPPRO.Model;
using MAMPCore.Model;
using System.Windows.Controls;
using System.ServiceProcess;
using System.Management;
using Newtonsoft.Json;
using System.Xml;
using System.Security.AccessControl;
using Logger;
using MAMPCore;
using System.Reflection;
using MAMPCore.Interfaces;
using System.ServiceModel;
using MAMPCore.Helpers;

namespace MAMPPRO
{
    /// <summary>
    /// Window Base class.
    /// Main logical class for parent windows.
    /// </summary>
    public class WindowBase : Window
    {
        //Background startup threads
        protected Thread threadApacheStart;
        protected Thread threadMYSQLStart;
        protected Thread threadConfigStart;
        protected Thread threadOpenStartPage;
        /// <summary>
        /// Holds the mysqladmin process started by CloseMYSQLProcess; it is assigned from that
        /// method's worker thread and nothing here waits on it.
        /// </summary>
        protected Process procApache;
        protected Process procMysql;
        /// <summary>
        /// Static, so one Configurator is shared by every window; the constructor creates it only
        /// when it is still null.
        /// </summary>
        protected static MAMPCore.Configurator mampcore;
        /// <summary>
        /// These three fields carry the password, server name and output folder from
        /// SSLCreateSignRequest to SSLCreateKey and SSLCreateCertificate, so only one certificate
        /// chain can be in progress at a time.
        /// </summary>
        protected string sslpassword;
        protected string sslservername;
        protected string ssloutdir;
        /// <summary>
        /// Set by ShowMainWindow to the ControlPanel that replaces this window.
        /// </summary>
        protected ControlPanel panelToMainWindow;
        private static string valueMAMPPathPredefined;
        /// <summary>
        /// Static settings snapshot filled by StartAppsContinue from the last AppSettings row read;
        /// it stays null until that method has run and found a row.
        /// </summary>
        protected static MAMPCore.Model.AppSettings appDataSettings;
        protected ICollection<MAMPCore.Model.AppPredefinedDefault> appDataPredefinedDefault;
        protected List<string> phpErrorsList;
        protected List<string> usersList;
        /// <summary>
        /// Called by the last openssl step when the certificate is written, or by any step that
        /// fails; both are stored so the chained callbacks can reach them.
        /// </summary>
        protected ServiceHelper.HandleRequest resultSSLokHandler;
        protected ServiceHelper.HandleRequest resultSSLExceptionHandler;
        /// <summary>
        /// Per-window file logger created in the constructor; nearly every method writes to it, so
        /// it must exist before any of them run.
        /// </summary>
        protected LoggerToFile ct;
        protected MAMPCore.Model.AppSettings appData;
        /// <summary>
        /// Runs the latest-version check; callers start it with a VersionArgumentComplex argument,
        /// which workerLatestVersion_DoWork casts directly.
        /// </summary>
        protected BackgroundWorker workerLatestVersion { set;  get; }

        /// <summary>
        /// Handler for changing Start/Stop button.
        /// </summary>
        protected ServiceHelper.HandleRequestWithIntArgument changeStartStopButtonState { get; set; }

        /// <summary>
        /// Subclasses assign these show and hide delegates; every call site here checks for null
        /// first, so a window without an indicator still works.
        /// </summary>
        public delegate void ShowLoadingIndicator();
        /// <summary>
        /// Delegate for showing loading indicator.
        /// </summary>
        protected ShowLoadingIndicator showLoadingIndicator;

        /// <summary>
        /// Called on failure paths and when configuration finishes without starting the apps; it
        /// may be invoked from background threads.
        /// </summary>
        public delegate void HideLoadingIndicator();
        /// <summary>
        /// Delegate for hiding loading indicator.
        /// </summary>
        protected HideLoadingIndicator hideLoadingIndicator;

        /// <summary>
        /// Path to SSL cerificate.
        /// </summary>
        protected static string pathToSSLCertificate { get; set; }

        /// <summary>
        /// A static property separate from pathToSSLCertificate; nothing in this class reads or
        /// writes it.
        /// </summary>
        protected static string pathtosslcert { get; set; }
        
        /// <summary>
        /// Path to SSL key.
        /// </summary>
        protected static string pathToSSLKey { get; set; }

        /// <summary>
        /// Message for serial box.
        /// </summary>
        protected static string MessageForSerialBox { get; set; }

        /// <summary>
        /// Passed to every ServicesStartManager this class creates, so a subclass should assign it
        /// before stopping or starting services.
        /// </summary>
        protected ServiceHelper.HandleRequest finishedrequest;

        /// <summary>
        /// Name of the account for servicing.
        /// </summary>
        protected string ServicesAccountName { get; set; }

        /// <summary>
        /// Handler for port check when OK.
        /// </summary>
        protected NetworkHelper.HandleRequest portCheckOKHandler { get; set; }

        /// <summary>
        /// Handler for port check when Failed.
        /// </summary>
        protected NetworkHelper.HandleError portCheckFailedHandler { get; set; }

        /// <summary>
        /// Handler for checking if is first start of mysql.
        /// </summary>
        protected static bool isMySQLFirstStart { get; set; }

        /// <summary>
        /// Flag if app is started or not.
        /// </summary>
        protected static bool isAppStart { get; set; }

        /// <summary>
        /// Path to MAMP.
        /// </summary>
        protected static string MAMPPathPredefined
        {
            // The getter reloads MAMPCore.Constants.MAMPDefaultpath on every read, so it returns
            // that constant even after a different value was set.
            get
            {
                
                valueMAMPPathPredefined = MAMPCore.Constants.MAMPDefaultpath;
                return valueMAMPPathPredefined;
            }
            // Writes only the backing field, which the next get replaces with the default
            // constant.
            set
            {
                valueMAMPPathPredefined = value;
            }
        }

        /// <summary>
        /// Selected host id.
        /// </summary>
        protected static int selectedHostID { get; set; }

        /// <summary>
        /// Selected server name.
        /// </summary>
        protected static string selectedServerName { get; set; }

        /// <summary>
        /// Selected virtual host data.
        /// </summary>
        protected static MAMPCore.Model.VirtualHosts selectedVirtualHostData { get; set; }

        public int amper = 10;

        /// <summary>
        /// Each window gets its own logger, but the Configurator is shared, and the version worker
        /// is only wired here; nothing starts it in this constructor.
        /// </summary>
        public WindowBase()
        {
            // The log file sits in the logs folder under the base path; ClearExcessBackSlashes
            // collapses the doubled separator when the base path already ends with a backslash.
            ct = new LoggerToFile(FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetBaseMampPath() + "\\logs\\" + MAMPCore.Constants.mampProLogFile));
            ct.Add2Log("I", "WindowBase starting.");
            SimpleLogger.Add2LogDirectly("WindowBase starting.");

            // Only the first window constructed builds the Configurator; later windows reuse the
            // static instance.
            if(mampcore == null)
            {
                ct.Add2Log("I", "Init mampcore.");
                string basemppath = GetBaseMampPath();
                mampcore = new MAMPCore.Configurator(basemppath, true);
                ct.Add2Log("I", "Finished Init mampcore.");
            }

            ct.Add2Log("I", "workerLatestVersion Init.");
            // DoWork runs on a pool thread and RunWorkerCompleted reports the result; both
            // handlers are defined near the end of this class.
            workerLatestVersion = new BackgroundWorker();
            workerLatestVersion.DoWork += new DoWorkEventHandler(workerLatestVersion_DoWork);
            workerLatestVersion.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerLatestVersion_RunWorkerCompleted);
            ct.Add2Log("I", "workerLatestVersion EndInit.");
        }

        #region Methods

        #region DatabaseMethods

        /// <summary>
        /// Method for updating data source name from app.config.
        /// </summary>
        /// <param name="con"></param>
        public void updateConfigFile(string con)
        {
            // Loads the running application's own config file as XML, changes one attribute and
            // writes the file back in place.
            var dom = new XmlDocument();
            dom.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

            foreach (XmlElement xElement in dom.DocumentElement)
            {
                if (xElement.Name == "connectionStrings")
                {
                    // Depends on attribute position: the third attribute of the first child under
                    // connectionStrings is replaced, so reordering attributes in the config file
                    // would change which value is overwritten.
                    xElement.FirstChild.Attributes[2].Value = con;
                }
            }

            dom.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);           
        }

        #endregion

        /// <summary>
        /// Method for checking is process name valid.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        protected bool IsProcessActiveByName(string name)
        {
            // Returns true when at least one process with the given name (without extension)
            // exists; any exception from the process query is swallowed and reported as false.
            try
            {
                Process[] processes;
                processes = Process.GetProcessesByName(name);
                if (processes != null && processes.Length >= 1)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Return Base Mamp Path.
        /// </summary>
        /// <returns></returns>
        protected string GetBaseMampPath()
        {
            return MAMPCore.Settings.Settings.GetBaseMampPath();
        }

        protected List<string> repositoryUrls { get; set; }

        /// <summary>
        /// Virtual host controler.
        /// </summary>
        public VirtualHostController hostController { get; set; }

        /// <summary>
        /// Method for trying to get MySQL version from files.
        /// We are storing version on version update information.
        /// </summary>
        /// <returns></returns>
        protected MAMPCore.Model.MySQLVersion TryToGetMySQLVersionFromFiles()
        {
            // The first file checked is mysql_upgrade_info in the all-users database folder;
            // dbversion.txt in the same folder is consulted only when the first file is missing.
            var mysqlUpgrade = MAMPCore.Settings.Settings.GetAllUsersDBFolder() + "mysql_upgrade_info";
            if (FileManager.FileExists(mysqlUpgrade))
            {
                // Every comparison calls CheckMySQLVersion again, so the file is read and logged
                // once per test until one matches; an Unknown result is reported as MySQL55 so
                // that an unreadable version still triggers the upgrade path.
                if (CheckMySQLVersion(mysqlUpgrade) == MAMPCore.Model.MySQLVersion.MySQL55)
                {
                    return MAMPCore.Model.MySQLVersion.MySQL55;
                }

                if (CheckMySQLVersion(mysqlUpgrade) == MAMPCore.Model.MySQLVersion.Unknown)
                {
                    return MAMPCore.Model.MySQLVersion.MySQL55;
                }

                if (CheckMySQLVersion(mysqlUpgrade) == MAMPCore.Model.MySQLVersion.MySQL56)
                {
                    return MAMPCore.Model.MySQLVersion.MySQL56;
                }

                if (CheckMySQLVersion(mysqlUpgrade) == MAMPCore.Model.MySQLVersion.MySQL57)
                {
                    return MAMPCore.Model.MySQLVersion.MySQL57;
                }
            }

            // Same mapping as above for the fallback file; if neither file exists the method
            // returns Unknown, which CheckIfMySQLIsVersion55 also treats as needing an upgrade.
            mysqlUpgrade = MAMPCore.Settings.Settings.GetAllUsersDBFolder() + "dbversion.txt";
            if (FileManager.FileExists(mysqlUpgrade))
            {
                if (CheckMySQLVersion(mysqlUpgrade) == MAMPCore.Model.MySQLVersion.MySQL55)
                {
                    return MAMPCore.Model.MySQLVersion.MySQL55;
                }

                if (CheckMySQLVersion(mysqlUpgrade) == MAMPCore.Model.MySQLVersion.Unknown)
                {
                    return MAMPCore.Model.MySQLVersion.MySQL55;
                }

                if (CheckMySQLVersion(mysqlUpgrade) == MAMPCore.Model.MySQLVersion.MySQL56)
                {
                    return MAMPCore.Model.MySQLVersion.MySQL56;
                }

                if (CheckMySQLVersion(mysqlUpgrade) == MAMPCore.Model.MySQLVersion.MySQL57)
                {
                    return MAMPCore.Model.MySQLVersion.MySQL57;
                }
            }
            return MAMPCore.Model.MySQLVersion.Unknown;
        }

        /// <summary>
        /// Method for checking MySQL version and return MySQL version.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected MAMPCore.Model.MySQLVersion CheckMySQLVersion(string path)
        {
            // Reads the whole file as text and lets MySQLUpgradeInfo parse it; any version other
            // than 5.5, 5.6 or 5.7 collapses to Unknown.
            ct.Add2Log("I", "Cheking version with: " + path);

            var mysqlupgraddata = FileManager.LoadTextFromFile(path);
            ct.Add2Log("I", "Current MySQL version is: " + mysqlupgraddata);

            var versionfromupgradetext = MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(mysqlupgraddata);

            //If it is MySQL55 - return that version.
            if (versionfromupgradetext == MAMPCore.Model.MySQLVersion.MySQL55)
            {
                return MAMPCore.Model.MySQLVersion.MySQL55;
            }

            if (versionfromupgradetext == MAMPCore.Model.MySQLVersion.MySQL57)
            {
                return MAMPCore.Model.MySQLVersion.MySQL57;
            }

            //If it is MySQL56 - return that version and upgrade is not necessery.
            if (versionfromupgradetext == MAMPCore.Model.MySQLVersion.MySQL56)
            {
                return MAMPCore.Model.MySQLVersion.MySQL56;
            }

            return MAMPCore.Model.MySQLVersion.Unknown;
        }

        /// <summary>
        /// Check if MySQL is version 5.5 (or unknown) and needs upgrading to 5.6.
        /// </summary>
        /// <returns></returns>
        protected bool CheckIfMySQLIsVersion55()
        {
            //If version is 5.5 - do the upgrade from 5.5 to 5.6.
            if (TryToGetMySQLVersionFromFiles() == MAMPCore.Model.MySQLVersion.MySQL55 || TryToGetMySQLVersionFromFiles() == MAMPCore.Model.MySQLVersion.Unknown)
            {
                // Reached for MySQL55 or Unknown, including the case where neither version file
                // exists; TryToGetMySQLVersionFromFiles may run twice here because each side of
                // the condition calls it.
                ct.Add2Log("I", "Database version 5.5 needs upgrading to 5.6.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Backup MySQL databases.
        /// </summary>
        /// <returns></returns>
        private bool BackupMySQLDatabases()
        {
            // Copies the whole all-users database folder into a newly named backup folder; any
            // failure shows an error box, logs the exception chain and returns false so StartApps
            // stops.
            try
            {
                ct.Add2Log("I", "Backing up existing database.");
                string path = FileManager.GenerateFolderNameForBackupDb();
                FileManager.CopyAllFilesFromSourceToDestination(MAMPCore.Settings.Settings.GetAllUsersDBFolder(), path, true);
                ct.Add2Log("I", "Backup procedure finished.");
                ct.Add2Log("I", "Backup folder is located in: " + path);

                return true;
            }
            catch (Exception exc2)
            {
                MessageBox.Show("There was an error in database backup. Please check log files.", "Upgrade stopped", MessageBoxButton.OK, MessageBoxImage.Error);
                ct.Add2Log("E", "There was an error in database backup. Please check log files.");
                ct.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(exc2));
            }
            return false;
        }

        /// <summary>
        /// Method for starting Apps.
        /// This operation is long running.
        /// </summary>
        protected void StartApps()
        {
            // Runs on a pool thread; throwing inside this task is how cancellation and backup
            // failure reach the continuation below.
            var task = Task.Factory.StartNew(() => {
                if(CheckIfMySQLIsVersion55())
                {
                    // Cancel aborts startup: the indicator is hidden and an exception is thrown so
                    // the continuation shows the cancel text and skips the server start.
                    if(MessageBox.Show("MAMP PRO needs to upgrade existing databases to MySQL 5.6 version. This operation is irreversible. Please backup your existing databases before upgrade. Are you sure you want to start servers and upgrade MySQL databases now?", "Upgrade to MySQL 5.6", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                    {
                        ct.Add2Log("I", "User has cancelled starting servers and upgrading databases now.");
                        if(hideLoadingIndicator != null)
                        {
                            hideLoadingIndicator();
                        }
                        throw new Exception("User has cancelled starting servers and upgrading databases now.");
                    }
                    if(showLoadingIndicator != null)
                    {
                        showLoadingIndicator();
                    }
                    ct.Add2Log("I", "Backing up databases.");
                    // The backup runs only after the user confirmed the upgrade, and its failure
                    // aborts the start in the same way as a cancel.
                    if(!BackupMySQLDatabases())
                    {
                        throw new Exception("Error in database backup.");
                    }
                    ct.Add2Log("I", "User continues with upgrading databases.");
                }
             }
            );

            // The continuation runs whether the task succeeded or failed; the Exception check
            // chooses between reporting the error and continuing the start.
            task.ContinueWith((continuation) =>
            {
                if(continuation.Exception != null)
                {
                    ct.Add2Log("E", "Error in database backup please check logs for more information..");
                    if(continuation.Exception.InnerExceptions != null)
                    {
                        // Each inner exception gets its own message box, so a cancel or backup
                        // failure shows exactly one box with that exception's text.
                        foreach(Exception exc in continuation.Exception.InnerExceptions)
                        {
                          MessageBox.Show(exc.Message.ToString(), "MySQL Upgrade error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    if(hideLoadingIndicator != null)
                    { 
                        hideLoadingIndicator(); 
                    }
                    return;

                }
                try
                {
                    // State 0 is passed here while stopping passes 1; the subclass handler decides
                    // what each value shows.
                    if(changeStartStopButtonState != null)
                    {
                        ct.Add2Log("I", "Change Start Stop Button State.");
                        changeStartStopButtonState(0);
                    }

                    if(showLoadingIndicator != null)
                    {
                        showLoadingIndicator();
                    }

                    // Log clearing runs as its own task and calls StartAppsContinue only if it
                    // finishes without an exception.
                    ClearLogsOnStartup(new ServiceHelper.HandleRequest(StartAppsContinue));
                }
                catch(Exception exc)
                {
                    ct.Add2Log("E", "Error in start servers.");
                    // The combined exception text is built but not written to the log; only the
                    // fixed message above is logged.
                    FileManager.GetAllMessagesFromExceptionAndInnerException(exc);
                }
            });           
        }

        /// <summary>
        /// Start apps.
        /// </summary>
        private void StartAppsContinue()
        {
            try
            {
                ct.Add2Log("I", "Start Apps, first checking ports.");
                using(MAMPPRO.Model.Model dbcontext = new MAMPPRO.Model.Model())
                {
                    // Every AppSettings row is mapped in turn, so when several rows exist the last
                    // one read is what appDataSettings keeps.
                    var xx =   dbcontext.AppSettingsData.Select(a => a);
                    foreach(var data in xx)
                    {
                        // Uses AutoMapper's static API to make a copy detached from the context,
                        // which is disposed at the end of the using block.
                        Mapper.CreateMap<MAMPCore.Model.AppSettings, MAMPCore.Model.AppSettings>();
                        appDataSettings = Mapper.Map<MAMPCore.Model.AppSettings, MAMPCore.Model.AppSettings>(data);
                    }
                }
                //Check ports before running the process
                if(appDataSettings != null)
                {
                    ct.Add2Log("I", "apacheport:" + appDataSettings.apacheport);
                    ct.Add2Log("I", "mysqlport:" + appDataSettings.mysqlport); 
                    ct.Add2Log("I", "sslport:" + appDataSettings.sslport);
                    ct.Add2Log("I", "smtpRelayPort:" + appDataSettings.smtpRelayPort);                    
                }
                else
                {
                    ct.Add2Log("E", "App settings are not valid??");
                }

                // When no settings row exists appDataSettings stays null and this line throws,
                // which the catch below logs, so no port check runs.
                int apacheport = appDataSettings.apacheport;
                int mysqlport = appDataSettings.mysqlport;
                int sslport = appDataSettings.sslport;
                int smtpRelayPort = appDataSettings.smtpRelayPort;
                bool IsSMTPEnabled = appDataSettings.IsSMTPEnabled;
                ct.Add2Log("I", "Starting checking ports from base.");

                if(portCheckOKHandler == null)
                {
                    ct.Add2Log("E", "Port Checking Handler is null?.");
                }

                // CheckAllPorts receives the host controller, both port handlers and the five
                // settings values; success or failure is reported only through portCheckOKHandler
                // and portCheckFailedHandler.
                CheckAllPorts check = new CheckAllPorts(this.hostController, portCheckOKHandler, portCheckFailedHandler,
                    apacheport, mysqlport, sslport, smtpRelayPort, IsSMTPEnabled);
                check.StartCheckingPorts();                

              
            }
            catch(Exception exc)
            {
                // Any failure here is logged and the loading indicator is hidden.
                string exstr = exc.Message.ToString();
                ct.Add2Log("E", "Error in start apps: " + exstr);
                ct.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(exc));
                if(hideLoadingIndicator != null)
                {
                    hideLoadingIndicator();
                }
            }
        }
        

        /// <summary>
        /// Terminate active servers.
        /// </summary>
        /// <param name="request"></param>
        protected void TerminateActiveServers(ServiceHelper.HandleRequestWithBool request, int mysqlport,
            string mysqlDBdir, IWebServer webServer,  ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool requestChangeFoldersFilesAccessRights, 
            bool changeFolderFileRights,string MampPROMySQLPassword = "root", int MampPROMySQLProcessPort = 8889, bool IsSMTPEnabled=true)
        {
            // The manager gets stoppedMAMPProcesses as its callback plus everything that callback
            // needs, so service stopping continues after the processes end.
            ProccessStartManager manager = new ProccessStartManager(this.stoppedMAMPProcesses, request, 
                mysqlport,requestChangeFoldersFilesAccessRights, changeFolderFileRights,mysqlDBdir, 
                MAMPCore.Settings.Settings.GetAllUsersDBFolder(), MampPROMySQLPassword, MampPROMySQLProcessPort, IsSMTPEnabled);
            // A null web server is logged with the current stack trace but still passed to
            // StopProcesses.
            if(webServer == null)
            {
                ct.Add2Log("E", "Error - Web Server is null in WindowBase on TerminateActiveServers.");
                StackTrace st = new StackTrace();
                ct.Add2Log("E", "Error StackTrace:" + st.ToString());

            }
            manager.StopProcesses(null, webServer);
        }

        /// <summary>
        /// Stopped MAMP processes.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="changeFoldersHandler"></param>
        /// <param name="changeFolderFileRights"></param>
        private void stoppedMAMPProcesses(ServiceHelper.HandleRequestWithBool request, ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool changeFoldersHandler, 
            bool changeFolderFileRights, bool IsSMTPEnabled)
        {
            // ServiceOriented returns true unconditionally, so the service stop below runs every
            // time this callback fires.
            if(this.ServiceOriented())
            {
                if(changeStartStopButtonState != null) 
                {
                    changeStartStopButtonState(1);
                }

                if(showLoadingIndicator != null)
                {
                    showLoadingIndicator();
                }   
                
              // Whether the DNS service is included in the stop is decided by the current settings
              // at this moment.
              bool isForDNSService = MAMPCore.Settings.Settings.IsDNSServiceNeeded();

                // The request given here is the ConfigureConfAndRestart callback when ApplyChanges
                // started the sequence with restart enabled.
                ServicesStartManager manager = new ServicesStartManager(finishedrequest, isForDNSService, changeFoldersHandler, changeFolderFileRights, IsSMTPEnabled);
                manager.StopServices(request);
            }
        }

      

        /// <summary>
        /// Check if service should be started or stopped (that is in case of CGI php)
        /// and services are not needed.
        /// </summary>
        /// <returns></returns>
        protected bool ServiceOriented()
        {
            // Constant true; callers still branch on it.
            return true;
        }

        /// <summary>
        /// Start configurator.
        /// </summary>
        protected void StartConfigurator(bool startapps)
        {
            // Configuration loading runs on a pool thread while the indicator is shown; the
            // computed base path is only logged.
            if(showLoadingIndicator != null)
            {
                showLoadingIndicator();
            }
            string basepath = GetBaseMampPath();
            if(!basepath.EndsWith("\\")) { basepath = basepath + "\\"; }
            ct.Add2Log("I", "path is: " + basepath);
            
            // A fresh Configurator on the all-users MAMP folder loads the predefined app data;
            // this instance is separate from the static mampcore.
            Task.Factory.StartNew(() => {
               MAMPCore.Configurator configurator1 = new MAMPCore.Configurator(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(), true);
                configurator1.LoadAppPredefineds();
                }
            ).ContinueWith(delegate(Task task)
            {
                // A failure is logged but does not stop the next step: the UI callback below still
                // runs and may start the apps.
                if(task.Exception != null)
                {                
                    ct.Add2Log("E", "There was an error in configuration create.");
                    ct.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(task.Exception));   
                }
                // Invoke marshals to the UI thread and blocks this pool thread until the callback
                // finishes.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        if(startapps)
                        {
                            StartApps();
                        }
                        else
                        {
                            if(hideLoadingIndicator != null)
                            {
                                hideLoadingIndicator();
                            }
                        }
                    }));
            });
        }

        /// <summary>
        /// Open document on default system.
        /// </summary>
        /// <param name="page"></param>
        protected bool OpenDocumentOnSystem(string page)
        {      
            try
            {
                // Process.Start with a single string hands the page or path to the shell, so a URL
                // opens in the default browser; any failure shows a warning naming the page and
                // returns false.
                Process proc = System.Diagnostics.Process.Start(page);            
                return true;
            }
            catch(Exception exc)
            {
                MessageBox.Show(MAMPPRO.Properties.Resources.WindowBase_Couldnotopen + " " + page, MAMPPRO.Properties.Resources.WindowBase_CouldnotopenTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return false;
        }

        //Take changes
        protected bool ApplyChanges(bool removeservers, int mysqlport,string MAMPMySQLDataDir, 
            IWebServer webserver, ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool requestChangeFoldersFilesAccessRights, 
            ServiceHelper.HandleRequest CheckPHPVersionsPresenceFCGIMode,bool restart = true, bool changeFolderFileRights = false, string MampProMysqlpassword = "root",
            int MampProMysqlport = 8889, bool IsSMTPEnabled=true)
        {
            try
            {   
                // The FCGI PHP check runs first, synchronously, before anything is stopped.
                if(CheckPHPVersionsPresenceFCGIMode != null)
                {
                    CheckPHPVersionsPresenceFCGIMode();
                }
                // ConfigureConfAndRestart is the callback for both branches, so configuration and
                // start follow once the stop or rights change completes.
                ServiceHelper.HandleRequestWithBool requestToHandler = new ServiceHelper.HandleRequestWithBool(this.ConfigureConfAndRestart);
                if(restart)
                {
                    //remove active servers and also other stuff
                    ct.Add2Log("I", "Stopping services");
                    // With restart, processes and then services are stopped before reconfiguring,
                    // with the folder rights handler and flag passed along.
                    TerminateActiveServers(requestToHandler, mysqlport,MAMPMySQLDataDir, webserver, requestChangeFoldersFilesAccessRights, 
                        changeFolderFileRights, MampProMysqlpassword, MampProMysqlport, IsSMTPEnabled);
                    
                }
                else
                {
                    // Without restart the rights handler is called directly with false for both
                    // flags; a null handler raises an exception here, which the catch turns into
                    // false.
                    requestChangeFoldersFilesAccessRights(false, new ServiceHelper.HandleRequestWithBool(this.ConfigureConfAndRestart), false);                    
                }
             // True means the sequence was started, not that servers are running; completion is
             // reported through the callbacks.
             return true;
            }
            catch(Exception exc)
            {

            }
            return false;
        }

        protected void StartAllServicesAfterStopped()
        {
            // Starts services with no folder rights handler, folder rights changes off and SMTP
            // enabled.
            bool isForDNSService = MAMPCore.Settings.Settings.IsDNSServiceNeeded();

            ServicesStartManager manager = new ServicesStartManager(finishedrequest, isForDNSService, null, false, true);
            manager.StartServices();
        }

        //Configure conf and restart servers
        protected void ConfigureConfAndRestart(bool startapps=true)
        {
            // Defaults to starting the apps after configuration; passing false only reloads the
            // configuration and hides the indicator.
            ct.Add2Log("I", "Start  ConfigureConfAndRestarting Servers");
           
            if(showLoadingIndicator != null)
            {
                showLoadingIndicator();
            }

            //Start Configurator
            StartConfigurator(startapps);          
        }

        /// <summary>
        /// Close mysql process.
        /// </summary>
        protected void CloseMYSQLProcess()
        {
            // The mysqladmin call runs on a new thread so the UI is not blocked while checking and
            // shutting down MySQL.
            string pathMamp = GetBaseMampPath();

            if(!pathMamp.EndsWith("\\")) { pathMamp = pathMamp + "\\"; }
           
      
            Thread th = new Thread(() => {
                // Shutdown is attempted only when a process named by PROC_MYSQL is running, so
                // calling this with MySQL stopped does nothing.
                if(IsProcessActiveByName(MAMPCore.Constants.PROC_MYSQL))
                {
                    ProcessStartInfo info = new ProcessStartInfo();

                    info.FileName = pathMamp + "\\bin\\mysql\\bin\\mysqladmin.exe";
                    // Connects as root with no password argument, so this works only when the root
                    // account accepts that.
                    string arg = " -u root shutdown";                   

                    info.Arguments = arg;
                    info.CreateNoWindow = true;
                    info.UseShellExecute = false;
                    info.Verb = "runas";
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    procMysql = Process.Start(info);
                }
            });
            th.Start();
        }       
       
        //Install MySQL service
        protected void InstallMYSQLService(HandleRequest request)
        {
            string pathMamp = GetBaseMampPath();
            if(!pathMamp.EndsWith("\\")) { pathMamp = pathMamp + "\\"; }

            // Registers mysqld as a Windows service under the configured service name, pointing it
            // at the my.ini in the public conf folder; the request runs after the installer exits.
            DoShellExecuteCommandWithHandler(@"\bin\mysql\bin\mysqld.exe", " --install " + MAMPCore.Constants.mysqlservicename +
                        " --defaults-file=\"" + pathMamp + MAMPCore.Configurator.pathToPublicDir + "\\conf\\mysql\\my.ini\"", request);
        }

        /// <summary>
        /// Install MySQL Service.
        /// </summary>
        protected void InstallMYSQLService()
        {
            string pathMamp = GetBaseMampPath();
            if(!pathMamp.EndsWith("\\")) { pathMamp = pathMamp + "\\"; }

            DoShellExecuteCommand(@"\bin\mysql\bin\mysqld.exe", " --install " + MAMPCore.Constants.mysqlservicename +
                        " --defaults-file=\"" + pathMamp + MAMPCore.Configurator.pathToPublicDir + "\\conf\\mysql\\my.ini\""); 
        }

        /// <summary>
        /// Install MAMPPRO service.
        /// </summary>
        /// <param name="request"></param>
        protected void InstallMAMPPROService(HandleRequest request)
        {   
            // The service executable path is relative to the base MAMP path, like the other
            // commands run through this helper.
            DoShellExecuteCommandWithHandler(@"MAMPPROService.exe", " -install", request);
        }


        /// <summary>
        /// Install Emailrelay Service.
        /// </summary>
        /// <param name="request"></param>
        protected void InstallEmailrelayService(HandleRequest request)
        {
            // Installs the e-mail relay service from the bin folder and then calls the request.
            DoShellExecuteCommandWithHandler(@"\bin\emailrelay\emailrelay-service.exe", "  --install", request);
        }

        /// <summary>
        /// Uninstall MySQL Service.
        /// </summary>
        /// <param name="request"></param>
        protected void DeInstallMYSQLService(HandleRequest request)
        {
            // Removes the MySQL service by name; the overload below does the same without a
            // completion callback.
            DoShellExecuteCommandWithHandler(@"\bin\mysql\bin\mysqld.exe", " --remove " + MAMPCore.Constants.mysqlservicename, request);
        }

        /// <summary>
        /// Uninstall MySQL Service.
        /// </summary>
        protected void DeInstallMYSQLService()
        {
            DoShellExecuteCommand(@"\bin\mysql\bin\mysqld.exe", " --remove " + MAMPCore.Constants.mysqlservicename);
        }

        /// <summary>
        /// Install Apache Service
        /// </summary>
        protected void InstallApacheService()
        {
            string pathMamp = GetBaseMampPath();
            if(!pathMamp.EndsWith("\\")) { pathMamp = pathMamp + "\\"; }
            // httpd's -k install with -n names the service and -f fixes which httpd.conf it loads
            // from the public conf folder.
            DoShellExecuteCommand(@"\bin\apache\bin\httpd.exe", " -k install -n \"" + MAMPCore.Constants.apacheservicename +
                    "\" -f \"" + pathMamp + MAMPCore.Configurator.pathToPublicDir + "\\conf\\apache\\httpd.conf\"");
        }

        /// <summary>
        /// Install Apache Service.
        /// </summary>
        /// <param name="request"></param>
        protected void InstallApacheService(HandleRequest request)
        {
            string pathMamp = GetBaseMampPath();
            if(!pathMamp.EndsWith("\\")) { pathMamp = pathMamp + "\\"; }
            DoShellExecuteCommandWithHandler(@"\bin\apache\bin\httpd.exe", " -k install -n \"" + MAMPCore.Constants.apacheservicename +
                "\" -f \"" + pathMamp + MAMPCore.Configurator.pathToPublicDir + "\\conf\\apache\\httpd.conf\"", request);
        }

        /// <summary>
        /// Uninstall Apache Service.
        /// </summary>
        protected void DeinstallApacheService()
        {
            DoShellExecuteCommand(@"\bin\apache\bin\httpd.exe", "-k uninstall -n \"" + MAMPCore.Constants.apacheservicename + "\"");
        }

        /// <summary>
        /// Uninstall Apache Service.
        /// </summary>
        /// <param name="request"></param>
        protected void DeinstallApacheService(HandleRequest request)
        {
            DoShellExecuteCommandWithHandler(@"\bin\apache\bin\httpd.exe", "-k uninstall -n \"" + MAMPCore.Constants.apacheservicename + "\"", request);
        }

        /// <summary>
        /// Shell Execute other applications.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="arguments"></param>
        private void DoShellExecuteCommand(string filename, string arguments)
        {
            // Fire-and-forget: each call starts its own thread, waits for the process there and
            // swallows any error, so the caller learns nothing about the outcome.
            string pathMamp = GetBaseMampPath();
            if(!pathMamp.EndsWith("\\")) { pathMamp = pathMamp + "\\"; }

            Thread th = new Thread(() => {
                try
                {
                    Process proc = Process.Start(new ProcessStartInfo() {
                        FileName = pathMamp + filename,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Hidden
                    });
                    // Waiting here keeps the thread alive until the command ends but does not
                    // block the caller of DoShellExecuteCommand.
                    proc.WaitForExit();
                }
                catch(Exception exc)
                {

                }
            });
            th.Start();
        }

        /// <summary>
        /// Shell Execute other applications with handler showing finished result background.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="arguments"></param>
        private void DoShellExecuteCommandWithHandler(string filename, string arguments, HandleRequest request)
        {
            string pathMamp = GetBaseMampPath();
            if(!pathMamp.EndsWith("\\")) { pathMamp = pathMamp + "\\"; }

            // Like DoShellExecuteCommand but logs the command and arguments and then calls the
            // request.
            Thread th = new Thread(() => {
                try
                {
                    ct.Add2Log("I", "ShellExecute: " + pathMamp + filename);
                    ct.Add2Log("I", "ShellExecute args: " + arguments);
                    Process proc = Process.Start(new ProcessStartInfo() {
                        FileName = pathMamp + filename,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Hidden
                    });
                    proc.WaitForExit();
                    ct.Add2Log("I", "ShellExecute finished");


                    //Wait so that the script is fully installed/started/stopped.
                    Thread.Sleep(2000);
                    if(request != null)
                    {
                        // The request runs on this worker thread, not the UI thread, so handlers
                        // that touch controls must dispatch themselves; if starting the process
                        // throws, the request is not called.
                        request();
                    }
                }
                catch(Exception exc)
                {
                    ct.Add2Log("E", "Error starting process " + filename);
                    ct.Add2Log("E", exc.Message.ToString());
                }                
            });
            th.Start();
        }

        /// <summary>
        /// Delegate for showing finished.
        /// </summary>
        public delegate void HandleRequest();
     
        #region Service_Methods

        //Service methods
        protected bool IsServiceActive(string serviceName)
        {
            try
            {
                // Any status other than the running and stopped constants, such as a pending
                // state, also gives false, as does a service that does not exist.
                ServiceController sv = new ServiceController() { ServiceName = serviceName };
                var serviceStatus = sv.Status.ToString();
                if(serviceStatus == MAMPCore.Constants.serviceStatusRunning)
                {
                    return true;
                }
                else if(serviceStatus == MAMPCore.Constants.serviceStatusStopped)
                {
                    return false;
                }
               
            }
            catch(Exception exc)
            {
                
            }            
            return false;
        }      

        /// <summary>
        /// Starts the service only when it is stopped and returns true right after Start without
        /// waiting; a running, pending or missing service returns false.
        /// </summary>
        protected bool ServiceRun(string serviceName)
        {      
            try
            {   ServiceController sv = new ServiceController();
                sv.ServiceName = serviceName;
                var serviceStatus = sv.Status.ToString();
                 if(serviceStatus == MAMPCore.Constants.serviceStatusStopped)
                 {
                     sv.Start();                   
                    return true;
                }
               
            }
            catch(Exception exc)
            {
                 
            }

            return false;
            
        }

        /// <summary>
        /// Blocks the calling thread until the service reports Running, with no timeout, then runs
        /// the request on that same thread.
        /// </summary>
        protected bool ServiceRun(string serviceName, HandleRequest request)
        {
            try
            {
                ServiceController sv = new ServiceController();
                sv.ServiceName = serviceName;
                var serviceStatus = sv.Status.ToString();
                if(serviceStatus == MAMPCore.Constants.serviceStatusStopped)
                {
                    sv.Start();
                    sv.WaitForStatus(ServiceControllerStatus.Running);
                    //After Service Run operation.
                    request();
                    return true;
                }

            }
            catch(Exception exc)
            {

            }

            return false;

        }

        protected bool ServiceStop(string serviceName)
        {
            // Unlike the methods above there is no try block, so a missing service raises
            // InvalidOperationException to the caller.
            ServiceController sv = new ServiceController();
            sv.ServiceName = serviceName;
            var serviceStatus = sv.Status.ToString();
            if(serviceStatus == MAMPCore.Constants.serviceStatusRunning)
            {
                sv.Stop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Install services.
        /// </summary>
        /// <param name="servicename"></param>
        protected void InstallServices(string servicename)
        {
            // The status query decides whether installation is needed: Running or Stopped means
            // the service is already registered.
            ServiceController sc = new ServiceController();
            try
            {
                sc.ServiceName = servicename;
                var servicestatus = sc.Status.ToString();
                if(servicestatus == "Running" || servicestatus == "Stopped")
                {
                    return;
                }
            }
            catch(InvalidOperationException exc)
            {
                //Does not exists.
            }

            // Only the Apache and MySQL service names are handled; any other name returns without
            // installing anything, and a pending status also falls through to the install.
            if(servicename == MAMPCore.Constants.apacheservicename)
            {
                InstallApacheService(null);
            }

            if(servicename == MAMPCore.Constants.mysqlservicename)
            {
                InstallMYSQLService(null);
            }
        }
        #endregion

        #region Virtual_Hosts_Methods
        /// <summary>
        /// Check if Virtual Hosts exist.
        /// </summary>
        /// <param name="nameVirtualHost"></param>
        /// <returns></returns>
        protected bool DoesVirtualHostExist(string nameVirtualHost)
        {
             
            using (MAMPPRO.Model.Model dbcontext = new MAMPPRO.Model.Model())
            {
                // Matches the exact server name in the virtual host table.
                var result = dbcontext.VirtualHostsData.Where(a => a.servername == nameVirtualHost);

                if (result.Count() > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Add new Virtual host.
        /// </summary>
        /// <param name="hostname"></param>
        /// <param name="documentroot"></param>
        /// <param name="ipport"></param>
        /// <param name="dnsprovider"></param>
        /// <returns></returns>
        protected bool AddNewVirtualHost(string hostname, string documentroot, int ipport, int dnsprovider)
        {
            // A missing document root is created and filled with the default virtual host files
            // from the base path; any failure is rethrown before the database is touched.
            if(!Directory.Exists(documentroot))
            {
                //If directory does not exists create it and copy all files to it.
                try
                {
                    Directory.CreateDirectory(documentroot);
                    var mamppath = GetBaseMampPath() + MAMPCore.Constants.vhostfilesfolder;
                    FileManager.CopyAllFilesFromSourceToDestination(mamppath, documentroot);
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }

            SQLiteController datacontrol = new SQLiteController(MAMPCore.Settings.Settings.GetCurrentUserSqliteDBSettingsFile());
            // Text values are wrapped in double quotes with embedded quotes doubled by
            // EscapeSqlText; the two numbers are formatted directly.
            string sql2 = "INSERT INTO VirtualHosts(servername, documentroot, ipport, dnsprovider) VALUES(\"" + EscapeSqlText(hostname) + "\", \"" 
                + EscapeSqlText(documentroot) + "\", " + ipport.ToString() + ", " + dnsprovider.ToString() + ")";
            DataModelObject data2 = datacontrol.ExecuteQueryWithAutoId(sql2);

            if(data2.exceptionData == null)
            {
                int hostid = 0;
                // ExecuteQueryWithAutoId returns the generated id in the first cell of the first
                // row, which becomes the foreign key for the directory row.
                hostid = int.Parse(data2.dataTable.Rows[0][0].ToString());
            
                // The directory insert result is not checked, so true is returned even if that
                // second insert fails.
                AddNewVirtualDirectoryForHost(hostid, documentroot);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add new virtual directory for host.
        /// </summary>
        /// <param name="hostid"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        protected bool AddNewVirtualDirectoryForHost(int hostid, string location)
        {         

            SQLiteController datacontrol = new SQLiteController(MAMPCore.Settings.Settings.GetCurrentUserSqliteDBSettingsFile());
            // Links the document root to the host id as its virtual directory; false is returned
            // when the insert reports an exception.
            string sql2 = "INSERT INTO VirtualDirectory(hostid, location) VALUES(" + hostid.ToString() + ", \""
                + EscapeSqlText(location) + "\")";
            DataModelObject data2 = datacontrol.ExecuteQueryWithAutoId(sql2);

            if(data2.exceptionData == null)
            {
                return true;
            }
          
            return false;
        }

        /// <summary>
        /// Escapes a value placed inside a double quoted SQL text.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlText(string value)
        {
            // Null becomes an empty string; a name such as a"b becomes a""b, which SQLite reads
            // back as a"b inside double quotes.
            return (value ?? string.Empty).Replace("\"", "\"\"");
        }

        #endregion

        #region SSL Methods

        /// <summary>
        /// Start CSR signing request.
        /// </summary>
        /// <param name="password">Password for searver.</param>
        /// <param name="servername">Server name.</param>
        /// <param name="outdir">Out directory path.</param>
        /// <param name="countryCode">Country Code</param>
        /// <param name="state">State name.</param>
        /// <param name="location">Location</param>
        /// <param name="orgnization">Organization</param>
        /// <param name="organizationunit">Organization unit.</param>
        /// <param name="emailAddress">Email address.</param>
        protected void SSLCreateSignRequest(string password, string servername, string outdir, string countryCode,string state,string location, string orgnization,
            string organizationunit, string emailAddress, ServiceHelper.HandleRequest resultok, ServiceHelper.HandleRequest exceptionquest, string hostservername)
        {
            // outdir is joined to the server name without a separator, so it must already end with
            // a backslash; the CSR name is servername.csr.
            string full = outdir + servername + ".csr";
            sslpassword = password;
            sslservername = servername;
            ssloutdir = outdir;
            resultSSLokHandler = resultok;
            resultSSLExceptionHandler = exceptionquest;

            // The subject string is built from the escaped fields, with CN taken from
            // hostservername rather than servername; the OpenSSL config file comes from the Apache
            // conf folder.
            string argumentsTail = " -config \"" + MAMPCore.Settings.Settings.GetBaseMampPath() + @"bin\apache\conf\openssl.cnf"" -subj "
                + "\"/C=" + EscapeArgumentText(countryCode) + "/ST=" + EscapeArgumentText(state) + "/L=" + EscapeArgumentText(location) + "/O=" + EscapeArgumentText(orgnization)
                + "/OU=" + EscapeArgumentText(organizationunit) + "/CN=" + EscapeArgumentText(hostservername) + "/emailAddress=" + EscapeArgumentText(emailAddress) + "\" -new -out \"" + full + "\"";
            // The real password goes only into the arguments passed to openssl, while the log line
            // below masks it.
            string arguments1 = " req -passout " + QuotePassArgument(password) + argumentsTail;
            ct.Add2Log("I", "Creating csr with arguments: req -passout pass:********" + argumentsTail);
            // On success openssl's ok handler is SSLCreateKey, which continues the chain; any
            // failure goes straight to the stored exception handler.
            ProcessStartHelper.DoShellExecuteCommandWithErrorHandlerOkHandler(MAMPCore.Settings.Settings.GetBaseMampPath(), @"\bin\apache\bin\openssl.exe",
                arguments1, new ServiceHelper.HandleRequest(this.SSLCreateKey), resultSSLExceptionHandler);
        }

        /// <summary>
        /// Create ssl key.
        /// </summary>
        protected void SSLCreateKey()
        {
            // openssl req -new without -keyout writes the encrypted private key to privkey.pem in
            // its working directory; this step decrypts that file with the same password into
            // servername.key.
            string full = ssloutdir + sslservername + ".key";

            string argumentsTail = " -in privkey.pem -out \"" + full + "\"";
            string arguments1 = " rsa -passin " + QuotePassArgument(sslpassword) + argumentsTail;
            ct.Add2Log("I", "Creating key file with arguments: rsa -passin pass:********" + argumentsTail);
            ProcessStartHelper.DoShellExecuteCommandWithErrorHandlerOkHandler(MAMPCore.Settings.Settings.GetBaseMampPath(), @"\bin\apache\bin\openssl.exe",
                arguments1, new ServiceHelper.HandleRequest(this.SSLCreateCertificate), resultSSLExceptionHandler);
        }

        /// <summary>
        /// Creates certificate.
        /// </summary>
        protected void SSLCreateCertificate()
        {
            // Final step: the CSR is self-signed with the decrypted key into servername.cert, and
            // the ok handler given to SSLCreateSignRequest runs on success.
            string full = ssloutdir + sslservername + ".csr";
            string full2 = ssloutdir + sslservername + ".key";
            string full3 = ssloutdir + sslservername + ".cert";

            // The certificate is valid for 3660 days from creation.
            string argumentsTail = " -in \"" + full + "\" -out \"" + full3
                + "\" -req -signkey \"" + full2 + "\" -days 3660 ";
            string arguments1 = " x509 -passin " + QuotePassArgument(sslpassword) + argumentsTail;
            ct.Add2Log("I", "Creating certification with arguments: x509 -passin pass:********" + argumentsTail);
            ProcessStartHelper.DoShellExecuteCommandWithErrorHandlerOkHandler(MAMPCore.Settings.Settings.GetBaseMampPath(), @"\bin\apache\bin\openssl.exe",
                arguments1, resultSSLokHandler, resultSSLExceptionHandler);
        }

        /// <summary>
        /// Escapes double quotes in a value placed inside a quoted command line argument.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeArgumentText(string value)
        {
            // Turns each double quote into backslash-quote, so a value such as x"y becomes x\"y
            // and cannot close the surrounding quoted argument; null becomes an empty string.
            return (value ?? string.Empty).Replace("\"", "\\\"");
        }

        /// <summary>
        /// Builds the quoted pass argument for openssl.
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        private static string QuotePassArgument(string password)
        {
            // Produces "pass:" plus the escaped password inside double quotes, the form openssl
            // takes for -passin and -passout.
            return "\"pass:" + EscapeArgumentText(password) + "\"";
        }


        #endregion

        #region Services Methods

        /// <summary>
        /// Change existing user for other user.
        /// </summary>
        /// <param name="servicename"></param>
        /// <param name="user"></param>
        /// <param name="password"></param>
        protected object ChangeServiceUser(string servicename, string user, string password)
        {
            // Returns the WMI method's result object, or null when the service cannot be found or
            // the call throws.
            object returnValue = null;
            // The service name is placed inside single quotes in the WMI object path.
            string path = string.Format("Win32_Service.Name='{0}'", servicename);
            try
            {
                using(ManagementObject managementObject = new ManagementObject(new ManagementPath(path)))
                {
                    // Win32_Service.Change takes eleven arguments; only the seventh and eighth,
                    // the start account name and password, are set, and null leaves each other
                    // setting unchanged.
                    returnValue = managementObject.InvokeMethod("Change", new Object[] {
                                                                    null, null, null, null, null, null, user, password, null, null, null});
                }
            }
            catch(Exception exc)
            {

            }

            return returnValue;
        }

        /// <summary>
        /// Method for changing the account of Apache, MySQL and the other services to LocalSystem
        /// to make sure servers always start.
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="serviceUserId"></param>
        protected void UpdateUserOnApacheAndMySQL(string accountName, int serviceUserId)
        {
            // Runs on a pool thread; the outcome is only logged by the continuation below.
            var task = Task.Factory.StartNew(() =>
            {
                // The parameter is overwritten, so every service is set to LocalSystem whatever
                // account the caller passed; the empty password fits that account.
                accountName = "LocalSystem";

                //Check if OS is VISTA or later so that accounts can be used.
                OSDetails os = SytemInformation.GetOSDetails();

                // On systems older than Vista nothing is changed, yet the continuation still logs
                // that rights were updated.
                if(os.VistaOrNewer)
                {
                    ct.Add2Log("I", "Checking and if needed updating network service accounts for Apache, MySQL, EMailRelay and MAMPPRO service");

                    ct.Add2Log("I", "Account is:" + accountName);
                    // Five services are switched one after another; ChangeServiceUser swallows its
                    // own errors, so a missing service does not stop the rest.
                    ChangeServiceUser(MAMPCore.Constants.apacheservicename, accountName, string.Empty);
                    ChangeServiceUser(MAMPCore.Constants.mysqlservicename, accountName, string.Empty);
                    ChangeServiceUser(MAMPCore.Constants.servicenamemamppro, accountName, string.Empty);
                    ChangeServiceUser(MAMPCore.Constants.serviceNameMampDNS, accountName, string.Empty);
                    ChangeServiceUser(MAMPCore.Constants.servicenameemailrelay, accountName, string.Empty);
                }

            }
            );

            task.ContinueWith((continuation) =>
            {
                if(continuation.Exception != null)
                {
                    ct.Add2Log("E", "There was an error in changing user rights.");
                }
                else
                {
                    ct.Add2Log("I", "Rights updated ok.");
                }
            });
        }

        #endregion

        #region Hosts_Controller_Methods

        /// <summary>
        /// Get Data for Server Name.
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        protected MAMPCore.Model.VirtualHosts GetDataForHostServerName(string serverName)
        {
            // Linear scan of the host controller's list that returns the first host with an exact
            // name match, or null; hostController must be assigned beforehand.
            foreach(var ob in hostController.virtualHosts)
            {
                if(ob.servername == serverName)
                {
                    return ob;
                }
            }
            return null;
        }

        #endregion

        #region Control_Panel_Display

        /// <summary>
        /// Show main window.
        /// </summary>
        protected void ShowMainWindow()
        {
            // Runs synchronously on the UI thread: the new ControlPanel is shown before this
            // window closes.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() =>
                {
                    panelToMainWindow = new ControlPanel();
                    panelToMainWindow.Show();
                    this.Close();
                }));
        }
#endregion

        #region Exception Methods

        protected void SaveExceptionMessagesAndTrace(Exception exc)
        {
            try
            {
                // Writes the message and stack trace of the exception and of its direct inner
                // exception only; deeper inner exceptions are not logged here.
                if(exc != null)
                {
                    if(exc.Message != null)
                    {
                        ct.Add2Log("E", "Exception Message:");
                        ct.Add2Log("E", exc.Message.ToString());
                        if(exc.StackTrace != null)
                        {
                            ct.Add2Log("E", "Stack Trace:");
                            ct.Add2Log("E", exc.StackTrace.ToString());
                        }
                    }
                    if(exc.InnerException != null)
                    {
                        if(exc.InnerException.Message != null)
                        {
                            ct.Add2Log("E", "InnerException Message:");
                            ct.Add2Log("E", exc.InnerException.Message.ToString());
                        }

                        if(exc.InnerException.StackTrace != null)
                        {
                            ct.Add2Log("E", "Stack Trace:");
                            ct.Add2Log("E", exc.InnerException.StackTrace.ToString());
                        }
                    }
                }
            }
            catch(Exception excInside)
            {
                ct.Add2Log("E", "There was an error in evaluating exception or inner exception.");
            }

        }


        #endregion

        #region Services_Remove_Extra

        protected void DeinstallFinished()
        {

        }
        #endregion        

        protected void SaveContext(MAMPPRO.Model.Model dbcontext, MAMPPRO.Model.Model dataContext)
        {
            // Saves the database context first; the JSON files are written only when a data
            // context is also supplied.
            if(dbcontext != null)
            {
                dbcontext.SaveChanges();
                if(dataContext != null)
                {                 
                    // AutoMapper copies matching members from the data context, then three values
                    // are set by hand because their names or types differ between the two classes.
                    MAMPCore.Model.AppSettings settings = new MAMPCore.Model.AppSettings();
                    Mapper.CreateMap<MAMPPRO.Model.Model, MAMPCore.Model.AppSettings>();
                    settings = Mapper.Map<MAMPPRO.Model.Model, MAMPCore.Model.AppSettings>(dataContext);
                                          
                    settings.dnsservicelogfile = dataContext.dnsservicelogfile;
                    settings.DnsUpdateInterval = dataContext.DnsUpdateInterval;
                    settings.phpversion = dataContext.PhpVersionSelectedText;
                    // json saving
                    string convertToFileFormat = JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);                              
                    // Each JSON text passes through Conversions.basicconverttoencfile before it is
                    // written, and the three files are always written in the order settings,
                    // hosts, DNS providers.
                    string convertedFileFormat = Conversions.basicconverttoencfile(convertToFileFormat);
                    string baseMampPath = MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.servicesbindataAppSettings;
                    FileManager.SaveTextToFile(baseMampPath, convertedFileFormat);                   

                    // saving hosts

                    convertToFileFormat = JsonConvert.SerializeObject(dataContext.HostsCollection, Newtonsoft.Json.Formatting.Indented);
                    // The hosts collection goes to its own file under the base path, named by the
                    // services bin data constant.
                    convertedFileFormat = Conversions.basicconverttoencfile(convertToFileFormat);
                    baseMampPath = MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.servicesbindataHostsCollection;
                    
                    FileManager.SaveTextToFile(baseMampPath, convertedFileFormat);

                    // saving DNS Providers

                    convertToFileFormat = JsonConvert.SerializeObject(dataContext.DNSProvidersData, Newtonsoft.Json.Formatting.Indented);
                    // DNS providers are written last; an exception in an earlier write stops the
                    // later ones.
                    convertedFileFormat = Conversions.basicconverttoencfile(convertToFileFormat);
                    baseMampPath = MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.servicesbindataDNSProviders;
                    FileManager.SaveTextToFile(baseMampPath, convertedFileFormat);
                }
            }            
        }
        #endregion

        //Post Data on UI thread.
        /// <summary>
        /// Post data on UI thread.
        /// </summary>       
        protected void PostDataOnUIThread(System.Windows.Controls.ContentControl control, string text)
        {
            // Invoke waits for the UI thread to set the content, so calling this from the UI
            // thread runs the update directly.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,new Action(()
                    =>
                {
                    control.Content = text;
                }));
        }

        //Check latest version handlers
        protected void workerLatestVersion_DoWork(object sender, DoWorkEventArgs e)
        {

            FileDownloader download = new FileDownloader();
            string link = MAMPCore.Constants.mamp_latest;
            // The cast sits outside the try, so a missing or wrong argument fails the worker
            // instead of being swallowed.
            VersionArgumentComplex dataContextForm = (VersionArgumentComplex)e.Argument;
            try
            {
                // Downloads the release information as JSON and deserializes it; any download or
                // parse failure leaves e.Result null, so the completed handler does nothing.
                string result = download.DownloadAsStringNonThread(link);
                LatestMampVersion jsondeserinfo = JsonConvert.DeserializeObject<LatestMampVersion>(result);
                VersionResultComplex resultv = new VersionResultComplex();
                resultv.argument = dataContextForm.argument;
                resultv.dataContext = dataContextForm.dataContext;
                resultv.version = jsondeserinfo;
                // The original argument and data context travel with the result so the completed
                // handler can decide whether and how to answer.
                e.Result = resultv;
            }
            catch(Exception exc)
            {
                
            }
        }

        protected void workerLatestVersion_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The type test also filters out a null result, which is what a failed download
            // produces.
            if(e.Result is VersionResultComplex)
            {
                VersionResultComplex version = (VersionResultComplex)e.Result;
                if(version == null) { 
                    ct.Add2Log("I", "Version is Nullable from internet!"); 
                    return; 
                }
                if(version.dataContext == null) { 
                    ct.Add2Log("I", "Version.dataContext is Nullable from internet!");
                    return; 
                }

                if(version.version == null || version.version.latestVersion == null) {
                    ct.Add2Log("I", "Version.latestVersion is Nullable from internet!");
                    return;
                }
                // The result is read only after the null checks above.
                string ver = version.version.latestVersion.Trim();

                ct.Add2Log("I", "Setup version from internet:" + ver);

                // Both sides are converted to doubles by FileManager, and a dialog offers the
                // update only when the online value is strictly greater than the running
                // assembly's.
                double dataverinway = FileManager.GetDoubleFromFileVersion(ver);
                ct.Add2Log("I", "Converted version from internet:" +
                    dataverinway.ToString());

                var vera = FileManager.GetMAMPFileVersionAsDouble(Assembly.GetExecutingAssembly());

                if (dataverinway > FileManager.GetMAMPFileVersionAsDouble(Assembly.GetExecutingAssembly()))
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        ct.Add2Log("I", "Version from Internet is newer then version locally.");
                        MAMPPRO.Windows.MessageBoxWithCheckBox message = new MAMPPRO.Windows.MessageBoxWithCheckBox(version.dataContext,
                            string.Format(MAMPPRO.Properties.Resources.WindowBase_detectednewversion, version.version.latestVersion), 
                            MAMPPRO.Properties.Resources.WindowBase_Checknewversion,
                            MAMPPRO.Properties.Resources.WindowBase_ChecknewversionTitle, 
                            true,
                               version.dataContext.AskToUpdate);
                        message.ShowDialog();
                        // The downloads page address is built from the current language code and
                        // opened with OpenDocumentOnSystem, which warns the user if the shell
                        // cannot open it.
                        if (message.DialogResult == true)
                        {
							string lol2 = $"http://www.product-site.example/{MAMPCore.Settings.Settings.GetCurrentLanguageCodeGetDefault()}/downloads/index.html";
							OpenDocumentOnSystem(lol2);
                        }
                    }));
                }
                else if(version.argument == 1)
                {
                    // When no newer version exists, a message appears only when the argument is 1;
                    // any other argument value ends the check silently.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        MAMPPRO.Windows.MessageBoxWithCheckBox message = new MAMPPRO.Windows.MessageBoxWithCheckBox(version.dataContext,
                            MAMPPRO.Properties.Resources.WindowBase_latestversion, 
                            MAMPPRO.Properties.Resources.WindowBase_Checknewversion, 
                            MAMPPRO.Properties.Resources.WindowBase_ChecknewversionTitle,
                               false, 
                               version.dataContext.AskToUpdate);
                        message.ShowDialog();
                        // The checkbox state from the up-to-date dialog is stored back into
                        // AskToUpdate on the data context.
                        version.dataContext.AskToUpdate = message.OptionChecked;
                    }));
                }
            }
        }

        /// <summary>
        /// Clear logs on startup.
        /// </summary>
        /// <param name="request"></param>
        protected void ClearLogsOnStartup(ServiceHelper.HandleRequest request)
        {
            // Runs on a pool thread and reads the last AppSettings row, just like
            // StartAppsContinue, using a detached AutoMapper copy.
            var task = Task.Factory.StartNew(() =>
            {
                MAMPCore.Model.AppSettings data = null;
                using (MAMPPRO.Model.Model context = new MAMPPRO.Model.Model())
                {
                   var datares =  context.AppSettingsData.Select(a => a);
                    foreach (MAMPCore.Model.AppSettings dataent in datares)
                    {
                    Mapper.CreateMap<MAMPCore.Model.AppSettings, MAMPCore.Model.AppSettings>();
                    data = Mapper.Map<MAMPCore.Model.AppSettings, MAMPCore.Model.AppSettings>(dataent);
                }
            }
                
                    if(data != null)
                    {
                        // Logs are cleared only when the setting is on and neither the Apache nor
                        // the MySQL service is active, so running servers keep their log files.
                        if(data.ClearLogsOnStartup)
                        {
                            ct.Add2Log("I", "Clearing logs directory.");
                            if(!ServiceHelper.IsServiceActive(MAMPCore.Constants.apacheservicename) 
                                && !ServiceHelper.IsServiceActive(MAMPCore.Constants.mysqlservicename))
                            {                                 
                                // Every file directly in the logs folder under the base path is
                                // deleted, without recursing into subfolders.
                                DirectoryInfo directoryInf = new DirectoryInfo(MAMPCore.Settings.Settings.GetBaseMampPath() + "logs\\");
                                foreach (var infofile in directoryInf.GetFiles())
                                {
                                    string file = MAMPCore.Settings.Settings.GetBaseMampPath() + @"\logs\" + infofile.Name;
                                    FileManager.DeleteFile(file);
                                }

                                // Four configured log locations are then resolved against the base
                                // path and deleted; each deletion result is overwritten and not
                                // checked.
                                string fullFileName = FileManager.CreateLogFilePathFromFilePath(MAMPCore.Settings.Settings.GetBaseMampPath(), data.logfilesdir, false);
                                bool output = FileManager.DeleteFile(fullFileName);
                                fullFileName = FileManager.CreateLogFilePathFromFilePath(MAMPCore.Settings.Settings.GetBaseMampPath(), data.mysqlerrorloglocation, false);
                                output = FileManager.DeleteFile(fullFileName);
                                fullFileName = FileManager.CreateLogFilePathFromFilePath(MAMPCore.Settings.Settings.GetBaseMampPath(), data.dnsservicelogfile, false);
                                output = FileManager.DeleteFile(fullFileName);
                                fullFileName = FileManager.CreateLogFilePathFromFilePath(MAMPCore.Settings.Settings.GetBaseMampPath(), data.logfilesPHP, false);
                                output = FileManager.DeleteFile(fullFileName);   
                            }                        
                        }
                    }                    
                }
            
            );

            // The callback runs only when the task completed without an exception; after a failure
            // only an error is logged and the request is not called.
            task.ContinueWith((continuation) =>
            {
                if(continuation.Exception != null)
                {
                    ct.Add2Log("E", "There was an error in executing clear logs.");                  
                }
                else
                {
                    ct.Add2Log("I", "Logs cleared, handling delegate after Logs clear method.");
                    if(request != null)
                    {
                        request();
                    }
                }
            });
        }

        /// <summary>
        /// Check for all MAMPPRO folders.
        /// </summary>
        /// <returns></returns>
        protected bool CheckForAllMAMPPROFolders()
        {
            // Checks the document root of each stored virtual host and returns false at the first
            // one the service account cannot both read and write.
            using (MAMPPRO.Model.Model dbcontext = new MAMPPRO.Model.Model())
            {
                var resul = dbcontext.VirtualHostsData.Select(a => a);
                foreach (MAMPCore.Model.VirtualHosts ob in resul)
                {
                    if (!this.CheckIfWriteableFolder(ob.documentroot, this.ServicesAccountName))
                    {
                        return false;
                    }
                }                
            }    
            return true;

        }

        protected bool CheckIfWriteableFolder(string dir, string account)
        {
            try
            {
                // Gets the combined rights the account holds on the folder; Write or WriteData
                // counts as write access and Read or ReadData as read access.
                FileSystemRights rights = ServiceHelper.GetAllRulesForDirAndUser(dir, account);

                if(!rights.HasFlag(FileSystemRights.Write) && !rights.HasFlag(FileSystemRights.WriteData))
                {
                    // Missing rights are raised as a plain Exception so the general catch below
                    // shows the formatted message naming folder and account.
                    throw new Exception(String.Format(MAMPPRO.Properties.Resources.MAMPPRO_ErrorWritableAccessFolder, dir, account));
                }

                if(!rights.HasFlag(FileSystemRights.Read) && !rights.HasFlag(FileSystemRights.ReadData))
                {
                    throw new Exception(String.Format(MAMPPRO.Properties.Resources.MAMPPRO_ErrorWritableAccessFolder, dir, account));
                }
                return true;
            }
            catch(ArgumentException ae)
            {
                // An ArgumentException is reported as a path directive error and does not show the
                // folder name.
                MessageBox.Show(MAMPPRO.Properties.Resources.MAMPPRO_ErrorInPathDirective, MAMPPRO.Properties.Resources.MAMPPRO_ErrorConfigurationCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch(IOException ioe)
            {
                // IO errors show their own message when there is one, otherwise a generic
                // not-accessible text with folder and account.
                if(String.IsNullOrEmpty(ioe.Message))
                {
                    MessageBox.Show(String.Format(MAMPPRO.Properties.Resources.MAMPPRO_ErrorFolderNotAccessable, dir, account), MAMPPRO.Properties.Resources.MAMPPRO_ErrorConfigurationCaption,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    MessageBox.Show(ioe.Message.ToString(), MAMPPRO.Properties.Resources.MAMPPRO_ErrorConfigurationCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch(Exception exc)
            {
                if(String.IsNullOrEmpty(exc.Message))
                {
                    MessageBox.Show(String.Format(MAMPPRO.Properties.Resources.MAMPPRO_ErrorFolderNotAccessable, dir, account), MAMPPRO.Properties.Resources.MAMPPRO_ErrorConfigurationCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    MessageBox.Show(exc.Message.ToString(), MAMPPRO.Properties.Resources.MAMPPRO_ErrorConfigurationCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            // Every failure case ends here after its message box, so the caller only sees false.
            return false;
        }

        /// <summary>
        /// Static startup options shared by all windows deriving from this class, with their
        /// defaults set here.
        /// </summary>
        protected static bool boolSystemStartApacheMySQL = true;
        protected static bool boolStartWhenMAMPStart = false;
        protected static bool boolStopWhenMAMPStop = false;
        protected static bool boolOpenStartPageOnMAMPStart = false;
        protected static bool boolLocalmysqlonly = false;
        protected static int intPHPVersionSelected = 0;
        /// <summary>
        /// Starts true and stays shared across windows because it is static.
        /// </summary>
        protected static bool AppFirstStart = true;


        /// <summary>
        /// Public and static, so any code in the process can read or change it.
        /// </summary>
        public static bool isDebugActive = false;
    }
}
