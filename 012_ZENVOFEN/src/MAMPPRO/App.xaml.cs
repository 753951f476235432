/*
 * Starts the WPF application and decides whether it may run. The constructor creates a file logger
 * under the base folder and checks the install. It then checks or creates the per-user SQLite
 * settings file, points the AppDomain's DataDirectory at the user folder and upgrades the database
 * version if needed. OnStartup runs after the constructor: it refuses a second instance, shows a
 * not-installed dialog when the constructor's check failed, and otherwise opens StartWindow. A
 * chain of methods creates missing folders and services through modal initialization dialogs
 * before showing ControlPanel, and other helpers make stored relative paths absolute and log
 * unhandled dispatcher exceptions.
 */
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using MAMPCore.Model;
using MAMPCore.Helpers;
using MAMPCore.Settings;
using MAMPCore.Utility;
using MAMPPRO.Model;
using MAMPPRO.Windows;
using System.ServiceProcess;
using System.ServiceModel.Configuration;
using System.Management;
using Logger;

namespace MAMPPRO
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created first in the constructor, so that every later step, CheckMAMPIsInstalled
        /// included, can write to it.
        /// </summary>
        protected Logger.LoggerToFile log;
        protected ControlPanel panelToMainWindow;
        /// <summary>
        /// Set in the constructor and read later in OnStartup; while it is false, OnStartup shows
        /// the not-installed dialog and exits instead of opening StartWindow.
        /// </summary>
        private bool MAMPIsInstalled;

        public App()
        {
            MAMPIsInstalled = false;
            // The logger has to exist before CheckMAMPIsInstalled runs, because that method writes
            // to it; ClearExcessBackSlashes is applied to the joined path.
            log = new LoggerToFile(FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + "\\logs\\" + MAMPCore.Constants.mampProLogFile));
        
            log.Add2Log("S", "MAMP PRO start.");
            MAMPIsInstalled = CheckMAMPIsInstalled();

            // On a failed install check the constructor returns early and skips the database
            // steps; the constructor does not exit the application, and OnStartup later handles
            // the exit.
            if (!MAMPIsInstalled)
            {
                log.Add2Log("E","Error - MAMP is not installed.");
                return;
            }

            try
            {
                log.Add2Log("I", "MAMP PRO working folder: " + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                log.Add2Log("I", "Base MAMP working folder: " + MAMPCore.Settings.Settings.GetBaseMampPath()); 
                log.Add2Log("I", "Start cheking user db file."); 
                // Must run before CheckUserDBVersion, which reads the settings file that this call
                // checks or creates.
                Settings.CurrentUserSqlLiteSettingsDBCheckAndCreate();
                log.Add2Log("I", "User db file ok.");  
            }
            catch (Exception ex)
            {
                // After the error box the exception is thrown again, so the constructor fails and
                // the application does not start without a usable user settings file.
                MessageBox.Show(ex.Message.ToString(), "Settings file", MessageBoxButton.OK, MessageBoxImage.Error);
                log.Add2Log("I", "Error in accessing or copying user db file.");  
                throw ex;
            }
            
            log.Add2Log("I", "Setting datadirectory app domain."); 
            // Connection strings that use |DataDirectory| resolve to this folder, so this must be
            // set before CheckUserDBVersion and before any Model context is opened.
            AppDomain.CurrentDomain.SetData("DataDirectory", Settings.GetCurrentUserMAMPFolder());
            CheckUserDBVersion();
        }

        /// <summary>
        /// Returns true only when both tests pass: there is some evidence of installation (the
        /// services start file exists in the base folder, or an uninstall entry's DisplayName
        /// contains "MAMP PRO"), and MAMP.exe exists in the base folder. For example, a matching
        /// registry entry with no MAMP.exe gives false, while a missing entry with the start file
        /// and MAMP.exe present gives true.
        /// </summary>
        private bool CheckMAMPIsInstalled()
        {
            log.Add2Log("I", "Checking if MAMP is in list of installed applications."); 
            const string keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            string nameList = string.Empty;
            bool inInstalledApps = false;
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName))
            {
                // Every subkey is scanned with no early exit; a later match only sets the flag to
                // true again.
                foreach (var subkeyName in key.GetSubKeyNames())
                {
                    using (var subkey = key.OpenSubKey(subkeyName))
                    {
                        // Entries with no DisplayName value are skipped.
                        if (subkey.GetValue("DisplayName") != null)
                        {
                            string name = subkey.GetValue("DisplayName").ToString();
                            nameList = nameList + name + "\\n";
                            if (name.Contains("MAMP") && name.Contains("MAMP PRO"))
                            {
                                log.Add2Log("I", "Found MAMP in list of installed applications."); 
                                inInstalledApps = true;
                            }
                        }
                    }
                }
                
                // Either kind of evidence is enough; the check fails here only when both are
                // missing.
                if (!(FileManager.FileExistsInMampFolder(MAMPCore.Constants.fileServicesStart))  && !inInstalledApps)
                {
                    log.Add2Log("E", "Not found MAMP in list of installed applications!"); 
                    return false;
                }
            }

            // The file name is appended with no separator, so this test relies on GetBaseMampPath
            // returning a path that ends in a backslash.
            if (!File.Exists(Settings.GetBaseMampPath() + "MAMP.exe"))
            {
                log.Add2Log("E", "Error - MAMP is missing in base folder!");
                return false;
            }
            
            log.Add2Log("I", "MAMP is installed on this machine.");
            return true;
        }
        
        /// <summary>
        /// Compares the version stored in the user settings file with Settings.GetDbVersion through
        /// DBVersionUpgrader. A failure while reading the version is fatal to startup, while a
        /// failed upgrade is only logged and startup goes on.
        /// </summary>
        private void CheckUserDBVersion()
        {
            log.Add2Log("I", "Checking user db version.");
            log.Add2Log("I", "Required user db version: " + Settings.GetDbVersion().ToString());
            DBVersionUpgrader dbVersionUpgrader = new DBVersionUpgrader(Settings.GetDbVersion());
            bool needsControl = false;
            //for check existing version at MAMPSettings is not right to use Model and ControlOrDoesNeedUpdate, reason is Model connection
            try
            {
                log.Add2Log("I", "Checking if user db file needs update."); 
                needsControl = dbVersionUpgrader.DoesNeedUpdate(Settings.GetCurrentUserSqliteDBSettingsFile());
                if (needsControl)
                {
                    log.Add2Log("I", "User db file needs update."); 
                }
                else
                {
                    log.Add2Log("I", "User db file does not need update."); 
                }
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Exception in checking user db.");
                log.Add2Log("E", "Message:" + ex.Message.ToString());
                log.Add2Log("E", "Message:" + ex.StackTrace.ToString());
                if (ex.InnerException != null)
                {
                    log.Add2Log("E", "Message:" + ex.InnerException.ToString());
                }
                // Thrown again after the message, so the exception leaves the constructor and
                // startup stops.
                MessageBox.Show(MAMPPRO.Properties.Resources.MAMPPRO_DBVersion_Missing, MAMPPRO.Properties.Resources.MAMPPRO_UserSettingsData_Caption, MessageBoxButton.OK, MessageBoxImage.Error);
                throw ex; //not gona try to create new structure
            }
             
            if (needsControl)
            {
                log.Add2Log("I", "User db updating.");
                log.Add2Log("I", "User db current version:" + dbVersionUpgrader.currentVersion.ToString());

                // DoUpdateDb reports failure through the ComplexResult it returns instead of
                // throwing, so neither branch below stops startup.
                MAMPCore.Model.ComplexResult rezultat = dbVersionUpgrader.DoUpdateDb();
                if (rezultat.success)
                {
                    log.Add2Log("I","Db upgraded ok." );
                }
                else
                {
                    // Separates a failure that carries an exception, whose message and inner
                    // message are logged, from a plain unsuccessful result.
                    if (rezultat.exception != null)
                    {
                       log.Add2Log("E","Error in Db upgrade.");
                       log.Add2Log("E", "Exception:" + rezultat.exception.Message.ToString());
                       if (rezultat.exception.InnerException != null)
                       {
                          log.Add2Log("E","InnerException:" + rezultat.exception.InnerException.Message.ToString() );
                       }
                    }
                    else
                    {
                       if (!rezultat.success)
                       {
                          log.Add2Log("E","Error. Db not upgraded."); 
                       }
                    }
                }
            }
            else
            {
                log.Add2Log("I","Db version ok."); 
            }
        }

        /// <summary>
        /// The instance check runs before the install flag is read, so a second copy exits with
        /// MultipleAppInstancesNotAllowed even when the install is missing.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // need to check if other apps is running - if it's running, then cancel this instance

            //get the current process
            string thisprocessname = Process.GetCurrentProcess().ProcessName;
            //now check to see if any other process has the same name, not including this process (as many times it would immediately return true)
            log.Add2Log("I", "ProcessName: "+ thisprocessname); 
            
            bool IsAlreadyRunning = false;
            // The count includes this process, so more than one match means another process with
            // the same name is running. Matching is by process name only.
            if (System.Diagnostics.Process.GetProcesses().Count(p => p.ProcessName == thisprocessname) > 1)
            {
                IsAlreadyRunning = true;
            }

            if (IsAlreadyRunning)
            {
                log.Add2Log("I", "Shutting down, multiple MAMP PRO instances are not allowed.");
                // No window has been created on this path, so shutting down here leaves nothing
                // open.
                this.Shutdown((int)ExitCodeApp.MultipleAppInstancesNotAllowed);
            }
            else
            {
                if (!MAMPIsInstalled)
                {
                    log.Add2Log("E", "Showing window that MAMP is not installed.");
                    // Shown modally; the application exits with MAMPNotInstalled after it closes,
                    // whatever the user chose.
                    MAMPPRO.Windows.MessageBoxIconOkCancel mbOkCancel = new MAMPPRO.Windows.MessageBoxIconOkCancel();
                    mbOkCancel.ShowDialog();
                    log.Add2Log("E", "Exiting app.");
                    this.Shutdown((int)ExitCodeApp.MAMPNotInstalled);
                }
                else
                {
                    MAMPPRO.Windows.StartWindow startWindow = new MAMPPRO.Windows.StartWindow();
                    startWindow.Show();
                }
            }

            return;
        }

        /// <summary>
        /// Checks folders first and then services, opening a modal MAMPPROInitilizeManager dialog
        /// for each missing part. Each dialog receives the next step as a delegate, so the chain
        /// runs: folders, then CheckAndInstallServices, then ShowMAMPControlPanelWindow.
        /// </summary>
        protected void InitilizeMAMPPROOnStart()
        {
            ProVersionFileStructureManager proHelper = new ProVersionFileStructureManager();

            bool areAllFoldersPresent = proHelper.AreAllMAMPPROFoldersPresent();

            if (!areAllFoldersPresent)
            {
                log.Add2Log("I", "initilize folder structure."); 
                MAMPPROInitilizeManager ffhw = new MAMPPROInitilizeManager();
                ffhw.ActionDesc = MAMPPRO.Properties.Resources.Splash_InitFileStructure;
                ffhw.actionType = MAMPPROInitilizeManager.InitilizeType.MAMPPROFolders;
                // CheckAndInstallServices is passed to the dialog as handleRequestAfterCreating;
                // this method does not call it itself after ShowDialog returns.
                ffhw.handleRequestAfterCreating = new ServiceHelper.HandleRequest(CheckAndInstallServices);
                ffhw.ShowDialog();
            }
            else
            {
                log.Add2Log("I", "All folders are present, continue checking installed services."); 
                // The folders already exist, so the chain skips straight to the service check.
                CheckAndInstallServices();
            }
        }

        private void CheckAndInstallServices()
        {
            log.Add2Log("I", "Check And Install Services.");
            ProVersionFileStructureManager proHelper = new ProVersionFileStructureManager();
            bool areAllServicesPresent = proHelper.AreAllMAMPPROServicesInstalled();

            if (!areAllServicesPresent)
            {
                log.Add2Log("I", "Initilize installing services."); 
                MAMPPROInitilizeManager ffhw = new MAMPPROInitilizeManager();
                ffhw.ActionDesc = MAMPPRO.Properties.Resources.Splash_InitServices;
                ffhw.actionType = MAMPPROInitilizeManager.InitilizeType.Services;
                // Same pattern as the folder step, with ShowMAMPControlPanelWindow as the next
                // step.
                ffhw.handleRequestAfterCreating = new ServiceHelper.HandleRequest(ShowMAMPControlPanelWindow);
                ffhw.ShowDialog();
            }
            else
            {
                log.Add2Log("I", "Folders are present and services are installed, show main panel.");
                ShowMAMPControlPanelWindow();
            }
        }

        private void ShowMAMPControlPanelWindow()
        {
            log.Add2Log("I", "Showing Main control panel.");
            ControlPanel mainWindow = new ControlPanel();
            mainWindow.Show();
        }

        /// <summary>
        /// Logs version and Apache bitness, turns stored relative paths into absolute ones, and
        /// then shows a modal notice with the date that GetDataForFiles returns.
        /// </summary>
        private void InitStartData()
        {
            log.Add2Log("I", "MAMP PRO starting."); 
            SimpleLogger.Add2LogDirectly("MAMP PRO starting.");
            
            string mampversion = FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());
            log.Add2Log("I", "MAMP version info is:" + mampversion); 

            string mampbuild = FileManager.GetMAMPBuildVersion(Assembly.GetExecutingAssembly());
            log.Add2Log("I", "MAMP build number is:" + mampbuild); 

            string apacheexepath = Settings.GetBaseMampPath() + MAMPCore.Constants.ApacheExePath;
            // The result is only logged; nothing here changes based on the bitness.
            bool apacheis64bit =  SytemInformation.CheckIfExeIs64bit(apacheexepath);
            if (apacheis64bit)
            {
                log.Add2Log("I", "Apache is 64 bit binary."); 
            }
            else
            {
                log.Add2Log("I", "Apache is 32 bit binary."); 
            }

            log.Add2Log("I", "Check and init relative paths."); 
            InitRelativePaths();
            log.Add2Log("I", "End check and init relative paths."); 
 
            DateTime dt = FileManager.GetDataForFiles();
            MessageBox.Show("This is MAMP PRO " + Settings.GetPROBetaVersionWithCaption() + ". This " + Settings.GetPROBetaVersionWithCaption() + " runs until: " + dt.ToShortDateString(), "MAMP PRO " + Settings.GetPROBetaVersionWithCaption(), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void InitRelativePaths()
        {
            using (Model.Model _MAMPDbContext = new Model.Model())
            {
                // Only the row with id 1 is adjusted. SingleOrDefault gives null when no row has
                // that id, and throws if more than one does.
                var appsetting = _MAMPDbContext.AppSettingsData.SingleOrDefault(r => r.id == 1);
                if (appsetting != null)
                {
                    // A relative value gets the base folder prepended; for example, a base of
                    // C:\Base\ and a value of logs\x.log becomes C:\Base\logs\x.log after
                    // ClearExcessBackSlashes. Absolute values are left unchanged.
                    if (!FileManager.IsPathAbsolute(appsetting.logfilesdir))
                    {
                        // is relative
                        appsetting.logfilesdir = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + appsetting.logfilesdir);
                    }
                    if (!FileManager.IsPathAbsolute(appsetting.mysqlerrorloglocation))
                    {
                        // is relative
                        appsetting.mysqlerrorloglocation = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + appsetting.mysqlerrorloglocation);
                    }
                    if (!FileManager.IsPathAbsolute(appsetting.logfilesPHP))
                    {
                        // is relative
                        appsetting.logfilesPHP = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + appsetting.logfilesPHP);
                    }
                    if (!FileManager.IsPathAbsolute(appsetting.dnsservicelogfile))
                    {
                        // is relative
                        appsetting.dnsservicelogfile = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + appsetting.dnsservicelogfile);
                    }
                    if (!FileManager.IsPathAbsolute(appsetting.smtplogfile))
                    {
                        // is relative
                        appsetting.smtplogfile = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + appsetting.smtplogfile);
                    }
                }

                // The virtual host row with id 1 gets the same treatment for its document root.
                var appvirtualhost = _MAMPDbContext.VirtualHostsData.SingleOrDefault(h => h.id == 1);
                if (appvirtualhost != null)
                {
                    if (!FileManager.IsPathAbsolute(appvirtualhost.documentroot))
                    {
                        // is relative
                        appvirtualhost.documentroot = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + appvirtualhost.documentroot);
                    }
                }

                // Saves every path changed above in one call; when neither row exists, there is
                // nothing to save.
                _MAMPDbContext.SaveChanges();
            }
        }

        private void DispatcherUnhandledExceptionEventHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
           string logfile = MAMPCore.Settings.Settings.GetBaseMampPath() + "logs\\\\MampProAppErr.log";
       
           // Collects the messages of the exception and its inner exceptions, which are written to
           // MampProAppErr.log.
           string messages = MAMPCore.Utility.FileManager.GetAllMessagesFromExceptionAndInnerException(e.Exception);
           SimpleLogger.Add2LogDirectly(logfile, messages, true);
            
                // Process unhandled exception
            MessageBox.Show(MAMPPRO.Properties.Resources.App_ExceptionMsg, MAMPPRO.Properties.Resources.App_ExceptionMsgCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            // Leaving Handled false keeps the exception unhandled, so WPF's default handling,
            // which ends the application, goes ahead after the log entry and the message.
            e.Handled = false;
        }

        /// <summary>
        /// Returns true when Process.Start does not throw. Any exception is swallowed and gives
        /// false.
        /// </summary>
        protected bool OpenDocumentOnSystem(String page)
        {
            try
            {
                Process.Start(page);
                return true;
            }
            catch (Exception)
            { 
            }

            return false;
        }
    }

}
