namespace MAMPCore.Utility
{
    using System;
    using System.Collections.Generic;
    using System.ServiceProcess;
    using System.Threading;
    using MAMPCore.Interfaces;
    using MAMPCore.Model;

    /// <summary>
    /// The suite's Windows services: installs the missing ones, starts those the settings
    /// activate (Apache's and MySQL's at system start when the settings ask for it), stops them,
    /// and starts or stops one on its own.
    /// </summary>
    public class ServicesStartManagerFour
    {
        public static ServiceHelper.HandleErrorRequest exceptionHandler;

        public ServiceHelper.HandleRequest finishedrequest;

        private readonly AppSettings settings;
        private readonly bool startDNS;
        private readonly ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool changeFoldersHandler;
        private readonly bool changeFolderFileRights;
        private readonly bool startSMTP;
        private readonly bool startApache;
        private readonly bool startNginx;
        private readonly bool startMySQL;
        private readonly bool startMemcached;
        private readonly bool startRedis;

        /// <summary>
        /// Each service: name, program under the base folder, arguments that install it.
        /// </summary>
        internal static readonly string[][] services =
        {
            new[] { Constants.apacheservicename, Constants.ApacheExePath, " -k install -n \"" + Constants.apacheservicename + "\" -f \"{0}" + Constants.apacheconfpath + "\"" },
            new[] { Constants.mysqlservicename, @"bin\mysql\bin\mysqld.exe", " --install " + Constants.mysqlservicename + " --defaults-file=\"{0}" + Constants.mysqlconfpath + "\"" },
            new[] { Constants.servicenamemamppro, Constants.MAMPPROServiceExecutable + ".exe", " -install" },
            new[] { Constants.serviceNameMampDNS, Constants.MAMPDNSServiceExecutable + ".exe", " -install" },
            new[] { Constants.servicenamenginx, Constants.MAMPNGINXExecutable + ".exe", " -install" },
            new[] { Constants.servicenameemailrelay, @"bin\emailrelay\emailrelay-service.exe", " --install" },
        };

        public ServicesStartManagerFour()
        {
        }

        public ServicesStartManagerFour(AppSettings settings, ServiceHelper.HandleRequest finishedrequest, bool startDNS,
            ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool changeFoldersHandler, bool changeFolderFileRights, IList<Server> activeServers,
            bool startSMTP, bool startApache, bool startNginx, bool startMySQL, bool startDynDNS)
            : this(settings, finishedrequest, startDNS, changeFoldersHandler, changeFolderFileRights, activeServers, startSMTP, startApache, startNginx, startMySQL,
                  startDynDNS, true, true, 0, null, null, null)
        {
        }

        /// <param name="startDNS">the DNS service is needed (a host has a provider)</param>
        /// <param name="changeFoldersHandler">runs after the stop, to change the folders' rights when changeFolderFileRights</param>
        public ServicesStartManagerFour(AppSettings settings, ServiceHelper.HandleRequest finishedrequest, bool startDNS,
            ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool changeFoldersHandler, bool changeFolderFileRights, IList<Server> activeServers,
            bool startSMTP, bool startApache, bool startNginx, bool startMySQL, bool startDynDNS, bool startMemcached, bool startRedis,
            int serviceProcessType, IWebServer apacheServer, string dbFolder, IWebServer nginxServer)
        {
            this.settings = settings;
            this.finishedrequest = finishedrequest;
            this.startDNS = startDNS && startDynDNS;
            this.changeFoldersHandler = changeFoldersHandler;
            this.changeFolderFileRights = changeFolderFileRights;
            this.startSMTP = startSMTP;
            this.startApache = startApache;
            this.startNginx = startNginx;
            this.startMySQL = startMySQL;
            this.startMemcached = startMemcached;
            this.startRedis = startRedis;
        }

        /// <summary>
        /// Installs each of the suite's services that is not installed, on the calling thread.
        /// </summary>
        public void CheckAndInstallServicesBlockUI(string basePath)
        {
            basePath = FileManager.FixPathIfNotFinishedWithSlash(basePath);
            foreach (string[] service in services)
            {
                if (!IsServiceInstalled(service[0]) && FileManager.FileExists(basePath + service[1]))
                {
                    SimpleLogger.Add2LogDirectly("Installing service " + service[0] + ": " +
                        ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(basePath, service[1], string.Format(service[2], basePath)));
                }
            }
        }

        /// <summary>
        /// Installs the missing services on another thread, then calls finishedrequest; a failure
        /// goes to exceptionHandler.
        /// </summary>
        public void CheckAndInstallServices(string basePath)
        {
            RunThenFinish(() => CheckAndInstallServicesBlockUI(basePath));
        }

        /// <summary>
        /// On another thread: sets Apache's and MySQL's start type (automatic when the settings
        /// start them with the system), starts the activated services, then calls finishedrequest.
        /// A service that fails to start ends the chain and goes to exceptionHandler.
        /// </summary>
        public void StartServices()
        {
            RunThenFinish(() =>
            {
                bool atSystemStart = settings != null && settings.SystemStartApacheMySQL;
                foreach (var service in new[] { new KeyValuePair<string, bool>(Constants.apacheservicename, startApache), new KeyValuePair<string, bool>(Constants.mysqlservicename, startMySQL) })
                {
                    SetStartType(service.Key, atSystemStart && service.Value);
                }
                var toStart = new List<KeyValuePair<string, bool>>
                {
                    new KeyValuePair<string, bool>(Constants.apacheservicename, startApache),
                    new KeyValuePair<string, bool>(Constants.servicenamenginx, startNginx),
                    new KeyValuePair<string, bool>(Constants.mysqlservicename, startMySQL),
                    new KeyValuePair<string, bool>(Constants.servicenamemamppro, true),
                    new KeyValuePair<string, bool>(Constants.serviceNameMampDNS, startDNS),
                    new KeyValuePair<string, bool>(Constants.servicenameemailrelay, startSMTP),
                    new KeyValuePair<string, bool>(Constants.serviceNameMemcached, startMemcached),
                    new KeyValuePair<string, bool>(Constants.serviceNameRedis, startRedis),
                };
                foreach (var service in toStart)
                {
                    if (service.Value && IsServiceInstalled(service.Key))
                    {
                        ServiceHelper.ServiceRun(service.Key, null);
                    }
                }
            });
        }

        /// <summary>
        /// Stops every running service of the suite on another thread, then hands request to the
        /// folders' handler with "start servers" true (or calls it with true when there is none)
        /// and calls finishedrequest.
        /// </summary>
        public void StopServices(ServiceHelper.HandleRequestWithBool request)
        {
            new Thread(() =>
            {
                foreach (string name in new[] { Constants.apacheservicename, Constants.servicenamenginx, Constants.mysqlservicename, Constants.servicenamemamppro,
                    Constants.serviceNameMampDNS, Constants.servicenameemailrelay, Constants.serviceNameMemcached, Constants.serviceNameRedis })
                {
                    if (ServiceHelper.IsServiceActive(name))
                    {
                        ServiceHelper.ServiceStop(name, null);
                    }
                }
                if (changeFoldersHandler != null)
                {
                    changeFoldersHandler(changeFolderFileRights, request, true);
                }
                else
                {
                    request?.Invoke(true);
                }
                finishedrequest?.Invoke();
            }).Start();
        }

        /// <summary>
        /// Starts one service on another thread; a failure goes to exceptionHandler. The server's
        /// state follows from the servers' monitor.
        /// </summary>
        public static void StartServiceSingleMode(string servicename, Server server)
        {
            new ServicesStartManagerFour().RunThenFinish(() => ServiceHelper.ServiceRun(servicename, null));
        }

        public static void StopServiceSingleMode(string servicename, Server server)
        {
            new ServicesStartManagerFour().RunThenFinish(() => ServiceHelper.ServiceStop(servicename, null));
        }

        private void RunThenFinish(Action action)
        {
            new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    exceptionHandler?.Invoke(e);
                    return;
                }
                finishedrequest?.Invoke();
            }).Start();
        }

        /// <summary>
        /// Whether the service control manager knows the service (under Mono, whose status call
        /// throws, never).
        /// </summary>
        internal static bool IsServiceInstalled(string name)
        {
            try
            {
                using (var controller = new ServiceController(name))
                {
                    return controller.Status != 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void SetStartType(string name, bool automatic)
        {
            if (IsServiceInstalled(name))
            {
                ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(Environment.SystemDirectory + @"\", "sc.exe",
                    " config \"" + name + "\" start= " + (automatic ? "auto" : "demand"));
            }
        }
    }
}
