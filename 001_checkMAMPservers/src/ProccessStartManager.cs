/*
 * Drives the start and stop order of a web server, given as an IWebServer, and of MySQL. Starting
 * runs on a BackgroundWorker: StartApache hands StartMySQL to the web server through
 * SetNextProgramEntity and starts the web server, or calls StartMySQL directly when it already
 * runs. StartMySQL launches mysqld.exe unless the pid-file check finds it running, and
 * finishedrequest is raised when MySQL has started, was already running or failed to start.
 * Stopping runs on a new thread: StopApache hands StopMySQL to the web server and stops it,
 * StopMySQL runs mysqladmin.exe, and MySQLStoppped polls for MySQL to go away before raising
 * finishedrequest. The static methods list or kill processes of the whole application by name.
 */
using System;
using System.Linq;
using checkMAMPservers;
using System.Runtime.Remoting.Messaging;
using System.Threading;

using System.ComponentModel;
using MAMPPROServers4PROWindowsService.checkmampservers;

namespace checkMAMPservers
{
    public class ProccessStartManager
    {
        /// <summary>
        /// Holds the step that comes after the current one; StartApache, StopApache and StopMySQL
        /// each overwrite it, so it reflects only the latest step.
        /// </summary>
        private ServiceHelper.HandleRequest request;
        public ServiceHelper.HandleRequest finishedrequest;
        public ServiceHelper.HandleErrorRequest simpleExceptionHandler { get; set; }
        /// <summary>
        /// Shared by all instances and used only when an instance has no simpleExceptionHandler.
        /// </summary>
        public static ServiceHelper.HandleErrorRequest exceptionHandler;
        
        private BackgroundWorker workerServicesStart;
        /// <summary>
        /// Set only by the second constructor; with the first it stays 0 and 0 is formatted into
        /// the stop command.
        /// </summary>
        int mysqlport;
        private string mySQLDataDir;
        private IWebServer webServer;

        /// <summary>
        /// Errors from the start path go to the given handler; mysqlport stays 0.
        /// </summary>
        public ProccessStartManager(ServiceHelper.HandleRequest finishedrequest, ServiceHelper.HandleErrorRequest exceptionHandler , string mySQLDataDir = null)
        {
            this.finishedrequest = finishedrequest;
            this.simpleExceptionHandler = exceptionHandler;
            this.mySQLDataDir = mySQLDataDir;
            
            workerServicesStart = new BackgroundWorker();
            workerServicesStart.DoWork += new DoWorkEventHandler(workerServicesStart_DoWork);
            workerServicesStart.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerServicesStart_RunWorkerCompleted);
        }

        /// <summary>
        /// Sets no instance error handler, so start errors reach only the static exceptionHandler,
        /// if one is set.
        /// </summary>
        public ProccessStartManager(ServiceHelper.HandleRequest finishedrequest, int mysqlport, string mySQLDataDir = null)
        {
            this.finishedrequest = finishedrequest;
            this.mySQLDataDir = mySQLDataDir;
            workerServicesStart = new BackgroundWorker();
            workerServicesStart.DoWork += new DoWorkEventHandler(workerServicesStart_DoWork);
            workerServicesStart.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerServicesStart_RunWorkerCompleted);

            this.mysqlport = mysqlport;
        }

        /// <summary>
        /// Runs on a thread-pool thread. An exception from StartApache is stored as the result
        /// instead of thrown, so RunWorkerCompleted finds it in e.Result and not in e.Error. Work
        /// that the web server runs later through its callback is not covered by this catch.
        /// </summary>
        private void workerServicesStart_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                //start services from here
                StartApache();

                e.Result = "OK";
            }
            catch (Exception ee)
            {
                string msg = ee.Message.ToString();
                e.Result = ee;
            }
        }

        private void workerServicesStart_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Success leaves the string "OK", so only failures reach a handler.
            if (e.Result is Exception)
            {
                // The handler given to the constructor is called first; the static handler is used
                // when none was given.
                if (simpleExceptionHandler != null)
                {
                    simpleExceptionHandler((Exception)e.Result);
                }
                else if (exceptionHandler != null)
                {
                    exceptionHandler((Exception)e.Result);
                }
            }
        }

        /// <summary>
        /// BackgroundWorker.RunWorkerAsync throws InvalidOperationException if the worker is still
        /// busy, so a second start must wait until the first finishes.
        /// </summary>
        public void StartProcesses(IWebServer webServer)
        {
            this.webServer = webServer;
            workerServicesStart.RunWorkerAsync();
        }

        /// <summary>
        /// The request callback runs on the new thread as soon as StopApache returns; the given
        /// server also replaces webServer for later calls.
        /// </summary>
        public void StopProcesses(ServiceHelper.HandleRequest request, IWebServer server)
        {
            this.webServer = server;

            var thread = new Thread(() =>
            {
                this.StopApache();
                if (request != null)
                {
                    request();
                }
            });
            thread.Start();
        }

        /// <summary>
        /// SetNextProgramEntity comes before StartProcesses so the web server already holds
        /// StartMySQL when it finishes starting; if it already runs, MySQL is started here on the
        /// worker thread.
        /// </summary>
        void StartApache()
        {
            request = StartMySQL;
            webServer.SetNextProgramEntity(request);

            if (!webServer.IsRunning())
            {
                webServer.StartProcesses();
            }
            else
                StartMySQL();
        }

        void apachenotstarted(Exception e)
        {
            if (simpleExceptionHandler != null) {
                simpleExceptionHandler(e);
            }   
        }

        void apachestarted(int ProcID)
        {
            WaitForApacheChild(Constants.PROC_APACHE, ProcID);
        }

        /// <summary>
        /// Polls up to ten times, one second apart, then checks once more and throws if the child
        /// still is not found. For example, a child that appears after about 3 s ends the loop on
        /// the fourth pass. MySQL is started only after this check passes.
        /// </summary>
        private void WaitForApacheChild(string p, int ProcID)
        {
            for (int i = 0; i < 10; i++)
            {

                if (ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE, ProcID))
                {
                    break;
                }
                Thread.Sleep(1000);
            }

            if (!ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE, ProcID))
            {
                throw new Exception("Could not wait for starting of Apache child. Apache parent process id is: " + ProcID);
            }
            ProccessHelper.GetChildProcessFromActiveMemory(Constants.PROC_APACHE, ProcID);

            StartMySQL();
        }

        void apachestartedresult(string strRes) {

            StartMySQL();
        }

        /// <summary>
        /// Skips the launch and raises finishedrequest at once when the pid-file check finds MySQL
        /// running; otherwise mysqlstarted or mysqlnotstarted is called back by the shell helper.
        /// </summary>
        void StartMySQL()
        {
            if (!ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, mySQLDataDir))
            {
                // The my.ini path is wrapped in quotes so that spaces in the base path stay one
                // argument.
                string mysqlcmdline = " --defaults-file=" + "\"" + Settings.GetBaseBridatiaPath() + Constants.mainconfPath + "mysql\\my.ini" + "\"";

                ProcessStartHelper.DoShellExecuteCommandProcessIDErrorResultHandler(Settings.GetBaseBridatiaPath(), "\\bin\\mysql\\bin\\mysqld.exe", mysqlcmdline,
                                    mysqlstarted, mysqlnotstarted);
            }
            else
            {
                if (finishedrequest != null)
                {
                    finishedrequest();   
                }
            }
        }

        /// <summary>
        /// A MySQL start failure is logged and reported to the error handler, and finishedrequest is then raised.
        /// </summary>
        void mysqlnotstarted(Exception e)
        {
            // e may be null; the log line then ends with an empty message, and the null is still
            // passed on to the handler.
            SimpleLogger.Add2LogDirectly("MySQL did not start: " + (e != null ? e.Message : ""));
            if (simpleExceptionHandler != null)
            {
                simpleExceptionHandler(e);
            }
            else if (exceptionHandler != null)
            {
                exceptionHandler(e);
            }
            if (finishedrequest != null)
            {
                finishedrequest();
            }
        }

        /// <summary>
        /// The start counts as finished as soon as the shell helper reports a process id.
        /// </summary>
        void mysqlstarted(int ProcID)
        {
            if (finishedrequest != null)
            {
                finishedrequest();
            }
        }

        /// <summary>
        /// Registers StopMySQL as the step after the web server stops, so stopping runs in the
        /// reverse order of starting.
        /// </summary>
        void StopApache()
        {
            request = StopMySQL;
            webServer.SetNextProgramEntity(request);
            webServer.StopProcesses();
        }

        /// <summary>
        /// The next step is set to MySQLStoppped before the shell runs, so both the success
        /// callback and the not-running path reach it. If mysqladmin fails, mysqlnotstopped only
        /// logs and finishedrequest is not raised.
        /// </summary>
        void StopMySQL()
        {
            SimpleLogger.Add2LogDirectly("Stoppping mysql process with mysqladmin.");
            request = MySQLStoppped;

            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, mySQLDataDir))
            {
                // The StopMysqlCommand app setting is a format string whose {0} receives
                // mysqlport, and a leading space is put in front of it.
                string stopMysqlCommand = " " + String.Format(Settings.ReadAppSetting("StopMysqlCommand"), this.mysqlport);
                ProcessStartHelper.DoShellExecuteCommandWithErrorHandler(
                                        Settings.GetBaseBridatiaPath(), "\\bin\\mysql\\bin\\mysqladmin.exe", stopMysqlCommand, request, mysqlnotstopped);
            }
            else
            {
                request();
            }
        }

        void mysqlnotstopped()
        {
            SimpleLogger.Add2LogDirectly("MySQL did not stop.");
            SimpleLogger.Add2LogDirectly("Please check your configuration and try again..");
            SimpleLogger.Add2LogDirectly("Please also check if you use proper root passowrd if you have changed default.");
        }

        /// <summary>
        /// Polls up to ten times, a second apart, for the pid-file MySQL process to disappear. If
        /// it is still running, only a log line is added, and finishedrequest is raised either way.
        /// </summary>
        void MySQLStoppped()
        {
            SimpleLogger.Add2LogDirectly("MySQL stopped. Checking if mysql is still active by name.");
            for (int i = 0; i < 10; i++)
            {
                if (!ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, mySQLDataDir))
                {
                    break;
                }
                Thread.Sleep(1000);
            }

            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, mySQLDataDir))
            {
                SimpleLogger.Add2LogDirectly("MySQL did not stopped in requested time. Please try again later..");
            }

            if (finishedrequest != null)
            {
                finishedrequest();
            }
        }

        /// <summary>
        /// Kills, with their whole process trees, every process named appName, appNamePRO,
        /// appSysTray or appServprocManagment, and logs each PID after its kill. The caller is
        /// blocked until all are done.
        /// </summary>
        public static void StopAllBRIDATIAExesBlockUI()
        {
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.appName))
            {
                ProccessHelper.KillProcessAndChildren(pid);
                SimpleLogger.Add2LogDirectly("killing bridatia: " + pid);
            }
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.appNamePRO))
            {
                ProccessHelper.KillProcessAndChildren(pid);
                SimpleLogger.Add2LogDirectly("killing bridatiaPRO: " + pid);
            }
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.appSysTray))
            {
                ProccessHelper.KillProcessAndChildren(pid);
                SimpleLogger.Add2LogDirectly("killing systray: " + pid);
            }
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.appServprocManagment))
            {
                ProccessHelper.KillProcessAndChildren(pid);
                SimpleLogger.Add2LogDirectly("killing appServprocManagment: " + pid);
            }
        }

        /// <summary>
        /// Logs every running process found under the ten names and returns true if any exists. All
        /// lists are walked even after the first hit, so each running one is logged.
        /// </summary>
        public static bool CheckAnyMAMPandPROappIsRunnig()
        {
            bool res = false;
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.appName))
            {
                res = true;
                SimpleLogger.Add2LogDirectly("BRIDATIA is active: " + pid);
            }
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.appNamePRO))
            {
                res = true;
                SimpleLogger.Add2LogDirectly("BRIDATIA PRO is active: " + pid);
            }
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.appNamePRO4))
            {
                res = true;
                SimpleLogger.Add2LogDirectly("BRIDATIA PRO4 is active: " + pid);
            }
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.appSysTray))
            {
                res = true;
                SimpleLogger.Add2LogDirectly("MAMPPRO systray app is active: " + pid);
            }
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.appServprocManagment))
            {
                res = true;
                SimpleLogger.Add2LogDirectly("appServprocManagment is active: " + pid);
            }

            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.MAMPDNSServiceExecutable))
            {
                res = true;
                SimpleLogger.Add2LogDirectly("MAMPDNSServiceExecutable is active: " + pid);
            }

            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.MAMPPROServiceExecutable))
            {
                res = true;
                SimpleLogger.Add2LogDirectly("MAMPPROServiceExecutable is active: " + pid);
            }

            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.BRIDATIAMemcachedExecutable))
            {
                res = true;
                SimpleLogger.Add2LogDirectly("BRIDATIAMemcachedExecutable is active: " + pid);
            }

            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.MemcachedExecutable))
            {
                res = true;
                SimpleLogger.Add2LogDirectly("MemcachedExecutable is active: " + pid);
            }

            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.MAMPNGINXExecutable))
            {
                res = true;
                SimpleLogger.Add2LogDirectly("MAMPNGINXExecutable is active: " + pid);
            }
            return res;
        }

        /// <summary>
        /// Order: application processes and tray, then the web server tree from its pid file, then
        /// a blocking mysqladmin shutdown on mysqlport, and finally any process still named
        /// PROC_APACHE or PROC_MYSQL is killed with its children.
        /// </summary>
        public static void StopAllBRIDATIAFreeProcessesBlockUI(int mysqlport)
        {
            StopAllBRIDATIAExesBlockUI();

            //stop systray
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.appSysTray))
            {
                ProccessHelper.KillProcessAndChildren(pid);
            }

            //kill apache
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE))
            {
                // If the pid file gives -1, the WMI query finds no children and GetProcessById(-1)
                // throws, which is caught, so nothing is killed.
                ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE));
            }

            //kill mysql
            string stopMysqlCommand = String.Format("--user=root --password=root --port={0} shutdown",  mysqlport.ToString());
            ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(Settings.GetBaseBridatiaPath(), "\\bin\\mysql\\bin\\mysqladmin.exe", stopMysqlCommand);


            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.PROC_APACHE))
            {
                ProccessHelper.KillProcessAndChildren(pid);
            }

            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.PROC_MYSQL))
            {
                ProccessHelper.KillProcessAndChildren(pid);
            }
        }

        /// <summary>
        /// Kills only the process trees recorded in the pid files, with no graceful shutdown. For
        /// PROC_MYSQL the default pid folder is used, since no data directory is passed.
        /// </summary>
        public static void StopAllBRIDATIAFreeProcessesBlockUISimple()
        {
            //kill apache
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE))
            {
                ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE));
            }

            // Kill mysql
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL))
            {
                ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_MYSQL));
            }
        }
        
    }

    /// <summary>
    /// Carries one message string set by the constructor.
    /// </summary>
    public class ProcessEventArgs: EventArgs
    {
        
        string _message;
        public string message
        {
            get { return _message; }
            set { _message = value;}
        }

        public ProcessEventArgs(string msg)
	    {
            message = msg;
	    }
    }
}
