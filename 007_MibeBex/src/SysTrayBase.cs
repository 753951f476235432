/*
 * Shared base for the tray icon. Its constructor fixes the working directory and reads log file
 * paths and the Apache port from the settings database. Its protected helpers open log files, web
 * pages and the launcher. They start or stop servers by running a helper executable with an empty
 * argument or with "stop". Failures are logged through SimpleLogger, and failures to open a page
 * or to start services are also reported in a message box.
 */
using MAMPCore;
using MAMPCore.Interfaces;
using MAMPCore.Model;
using Settings = MAMPCore.Settings.Settings;
using MAMPCore.Utility;
using MibeBex.Properties;

using System;
using System.Diagnostics;
using System.Linq;

namespace MibeBex
{
    public abstract class SysTrayBase
    {
        protected NetworkHelper.HandleRequest portCheckOKHandler;
        protected NetworkHelper.HandleError portCheckFailedHandler;
        protected ServiceHelper.HandleRequest finishedrequest;
        /// <summary>
        /// Stays 80 only when the settings table has no rows; otherwise it is overwritten in the
        /// constructor.
        /// </summary>
        protected int apacheport = 80;
        protected string mysqlerrorloglocation;
        protected string dnsservicelogfile;
        protected string logfilesdir;
        protected string logfilesPHP;
        protected string SMTPlogfile;
        protected string nginxlogfile;
        protected string memcachelogfile;
        protected string redisLogFile;


        /// <summary>
        /// Runs before any derived constructor body, so later relative paths resolve against the
        /// base install folder.
        /// </summary>
        public SysTrayBase()
        {
            Environment.CurrentDirectory = Settings.GetBaseMampPath();
            // This is a static handler shared by all ServicesStartManager uses, so the most
            // recently constructed instance's handler wins.
            ServicesStartManager.exceptionHandler = new ServiceHelper.HandleErrorRequest(FailedStartingService);
            SimpleLogger.Add2LogDirectly("Initializing data from user settings database.");
            using (Model context = new Model())
            {
                // All configuration rows are read, and each iteration overwrites the fields, so
                // the values come from the last row returned. With no rows, the fields keep their
                // defaults: port 80 and null paths.
                var paths = (from data in context.AppSettingsData select data).ToList();
                foreach (AppSettings item in paths)
                {
                    mysqlerrorloglocation = item.mysqlerrorloglocation;
                    dnsservicelogfile = item.dnsservicelogfile;
                    logfilesdir = item.logfilesdir;
                    logfilesPHP = item.logfilesPHP;
                    apacheport = item.apacheport;
                    SMTPlogfile = item.smtplogfile;
                    nginxlogfile = item.NginxLogFile;
                    memcachelogfile = item.logmemcache;
                    redisLogFile = item.RedisLogFile;
                }
            }
            SimpleLogger.Add2LogDirectly("Finished initializing data from user settings database.");
        }
        /// <summary>
        /// A relative log name is rooted at the base path before opening. It returns false when the
        /// shell open throws; exceptions from the path step occur before the try and are not caught
        /// here.
        /// </summary>
        protected bool Open_Log(string logfilename)
        {
            string httpdinipath = FileManager.CheckAndCreateRootedPath(logfilename, Settings.GetBaseMampPath());

            try
            {

                FileManager.ShellOpenTextFile(httpdinipath);
                return true;

            }
            catch (Exception)
            {
                return false;
            }      
            
            
        }
        
        protected void OpenDocumentOnSystem(string page, string param)
        {
            try
            {
                string filename = page;
                string arguments = param;
                var p = new ProcessStartInfo(filename, arguments);
                Process.Start(p);
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("Error could not open page.");
                SimpleLogger.Add2LogDirectly("Error:" + FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                System.Windows.Forms.MessageBox.Show(Resources.WindowBase_Couldnotopen + page, Resources.WindowBase_CouldnotopenTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }
        /// <summary>
        /// It starts only when Apache, MySQL and Nginx are all inactive. If any one of them is
        /// running, for example Nginx alone, the branch stops everything instead.
        /// </summary>
        protected void StartOrStopServers()
        {
            if (!ServiceHelper.IsServiceActive(Constants.apacheservicename) && !ServiceHelper.IsServiceActive(Constants.mysqlservicename) && !ServiceHelper.IsServiceActive(Constants.servicenamenginx))
            {
               StartApps();
            }
            else
            {
                TerminateActiveServers(null);
            }
        }   

        private void StartApps()
        {            
            // Starting and stopping both go through the same helper executable, with an empty
            // argument meaning start.
            OpenDocumentOnSystem(Settings.GetBaseMampPath() + @"servprocManagment.exe", "");
        }

        private void StartingProcessOK(string result)
        {
        }

        private void StartingProcessError(Exception e)
        {
            
        }

        /// <summary>
        /// This does nothing outside the pro edition. The DNS service is included in the started
        /// set only when the settings require it.
        /// </summary>
        protected void PortChecksOK()
        {
            if (Settings.IsProVersion())
            {
                bool startDNSService = Settings.IsDNSServiceNeeded();
                new ServicesStartManager(finishedrequest, startDNSService).StartServices();
            }
        }

        protected void PortChecksFailed(string app, int port)
        {
        }

        protected void FinishedStart()
        {

        }
        /// <summary>
        /// The request callback is not used; stopping is delegated to the helper executable with
        /// the "stop" argument.
        /// </summary>
        protected void TerminateActiveServers(ServiceHelper.HandleRequest request)
        {
            OpenDocumentOnSystem(Settings.GetBaseMampPath() + @"servprocManagment.exe", "stop");
        }

        protected void StopServiceFailed(Exception exc)
        {
            SimpleLogger.Add2LogDirectly("Error: Could not stop services. Please check your configuration and if you have proper rights to stop services.");
            SimpleLogger.Add2LogDirectly("Error:" + FileManager.GetAllMessagesFromExceptionAndInnerException(exc));
        }

        private void FailedStartingService(Exception e)
        {

            System.Windows.Forms.MessageBox.Show(Resources.ControlPanel_Couldnotstartservices, Resources.ControlPanel_TabPHPErrors, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            SimpleLogger.Add2LogDirectly("Error:" + FileManager.GetAllMessagesFromExceptionAndInnerException(e));
        }
        protected void OpenMAMPApp()
        {
            try
            {
                // The path is built by plain concatenation, so the base path is expected to end
                // with a separator.
                string launcherFile = Settings.GetBaseMampPath()+@"LauncherMAMPPRO.exe";
                // A missing launcher is only logged here. The start below is still tried, and any
                // exception it raises is logged by the catch and not shown to the user.
                if (!FileManager.FileExists(launcherFile))
                {
                    SimpleLogger.Add2LogDirectly("Could not locate Launcher executable.");
                }
                SimpleLogger.Add2LogDirectly("Launcher executable trying start: " + launcherFile);
                Process.Start(launcherFile);
            }
            catch (Exception e1)
            {
                SimpleLogger.Add2LogDirectly("Error:" + FileManager.GetAllMessagesFromExceptionAndInnerException(e1));
            }  
        }
        protected void OpenMAMPStartPage()
        {
            var intport = Convert.ToInt32(System.Text.RegularExpressions.Regex.Replace(apacheport.ToString(), "[^0-9]", string.Empty));
            var port = ":" + intport.ToString();
            OpenDocumentOnSystem("http://localhost" + port + "/MAMP/", "");
        }
    }

}
