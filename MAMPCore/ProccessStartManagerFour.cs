namespace MAMPCore.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using MAMPCore.Interfaces;
    using MAMPCore.Model;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// Process mode of the main app: Apache, nginx and MySQL run as programs of the app instead of
    /// services. Stops them - the web servers each on a task of its own, MySQL of the given data
    /// folder and of the all-users data folder through mysqladmin - and then hands over to the
    /// callback that goes on with the services. The core's ProccessStartManager chains MySQL's stop
    /// behind the web server's through SetNextProgramEntity, which the web servers leave empty, so
    /// the steps are run here one after the other with the core's process helpers.
    /// </summary>
    public class ProccessStartManagerFour
    {
        public delegate void HandleStoppedProcesses(ServiceHelper.HandleRequestWithBool request,
            ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool changeFoldersHandler, bool changeFolderFileRights, bool IsSMTPEnabled);

        private readonly HandleStoppedProcesses stoppedProcesses;
        private readonly ServiceHelper.HandleRequestWithBool request;
        private readonly int mysqlport;
        private readonly ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool changeFoldersHandler;
        private readonly bool changeFolderFileRights;
        private readonly IList<Server> activeServers;
        private readonly string mysqlDataDir;
        private readonly string allUsersDBFolder;
        private readonly string mysqlPassword;
        private readonly int mysqlProcessPort;
        private readonly bool isSMTPEnabled;
        private readonly IWebServer apacheServer;
        private readonly IWebServer nginxServer;

        /// <param name="mysqlport">port of the MySQL of mysqlDataDir (stopped as root/root)</param>
        /// <param name="mysqlProcessPort">port of the app's own MySQL of allUsersDBFolder, stopped with mysqlPassword</param>
        public ProccessStartManagerFour(HandleStoppedProcesses stoppedProcesses, ServiceHelper.HandleRequestWithBool request, int mysqlport,
            ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool changeFoldersHandler, bool changeFolderFileRights, IList<Server> activeServers,
            string mysqlDataDir, string allUsersDBFolder, string mysqlPassword, int mysqlProcessPort, bool IsSMTPEnabled,
            IWebServer apacheServer, IWebServer nginxServer)
        {
            this.stoppedProcesses = stoppedProcesses;
            this.request = request;
            this.mysqlport = mysqlport;
            this.changeFoldersHandler = changeFoldersHandler;
            this.changeFolderFileRights = changeFolderFileRights;
            this.activeServers = activeServers;
            this.mysqlDataDir = mysqlDataDir;
            this.allUsersDBFolder = allUsersDBFolder;
            this.mysqlPassword = mysqlPassword;
            this.mysqlProcessPort = mysqlProcessPort;
            this.isSMTPEnabled = IsSMTPEnabled;
            this.apacheServer = apacheServer;
            this.nginxServer = nginxServer;
        }

        /// <summary>
        /// On another thread: stops the given web server and the process-mode ones at the same
        /// time, then both MySQL instances; then the stopped callback runs, then finished.
        /// </summary>
        public void StopProcessesParallel(ServiceHelper.HandleRequest finished, IWebServer webServer)
        {
            new Thread(() =>
            {
                var tasks = new[] { webServer, apacheServer, nginxServer }.Where(s => s != null).Distinct()
                    .Select(s => Task.Factory.StartNew(() => { s.SetNextProgramEntity(null); s.StopProcesses(); })).ToList();
                tasks.Add(Task.Factory.StartNew(() =>
                {
                    StopMySQL(mysqlport, "root", mysqlDataDir);
                    StopMySQL(mysqlProcessPort, mysqlPassword, allUsersDBFolder);
                }));
                try
                {
                    Task.WaitAll(tasks.ToArray());
                }
                catch (AggregateException e)
                {
                    SimpleLogger.Add2LogDirectly("Stopping processes failed: " + FileManager.GetAllMessagesFromExceptionAndInnerException(e));
                }
                stoppedProcesses?.Invoke(request, changeFoldersHandler, changeFolderFileRights, isSMTPEnabled);
                finished?.Invoke();
            }).Start();
        }

        /// <summary>
        /// On another thread: stops the app's own MySQL (the one the MySQL switch of the window
        /// started), marks it in the status list, then the stopped callback runs.
        /// </summary>
        public void StopMySQLManualMode()
        {
            new Thread(() =>
            {
                bool running = StopMySQL(mysqlProcessPort, mysqlPassword, allUsersDBFolder);
                if (activeServers != null && activeServers.Count > 2)
                {
                    activeServers[2].serverstate = running ? Server.ServerState.started : Server.ServerState.stopped;
                }
                stoppedProcesses?.Invoke(request, changeFoldersHandler, changeFolderFileRights, isSMTPEnabled);
            }).Start();
        }

        /// <summary>
        /// Shuts the MySQL of the data folder down through mysqladmin and waits up to ten seconds;
        /// true when it still runs.
        /// </summary>
        private static bool StopMySQL(int port, string password, string dataDir)
        {
            if (!ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, dataDir))
            {
                return false;
            }
            SimpleLogger.Add2LogDirectly("Stopping mysql process with mysqladmin on port " + port);
            ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(Settings.GetBaseMampPath(), @"\bin\mysql\bin\mysqladmin.exe",
                "--user=root --password=" + password + " --port=" + port + " shutdown");
            for (int i = 0; i < 10 && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, dataDir); i++)
            {
                Thread.Sleep(1000);
            }
            bool running = ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, dataDir);
            if (running)
            {
                SimpleLogger.Add2LogDirectly("MySQL did not stop in the requested time.");
            }
            return running;
        }
    }
}
