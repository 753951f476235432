/*
 * Runs nginx in front of one PHP FastCGI process per PHP version, driven by a map whose outer key
 * is a port and whose inner keys are the PHP versions served there. StartProcesses launches every
 * php-cgi on its port, then nginx on the shared nginx.conf, then invokes the stored follow-up
 * request. StopProcesses stops nginx with that same config, kills each php-cgi found by name along
 * with its children, then invokes the follow-up. A stop failure is rethrown wrapped by
 * OperationException.
 */
using System;
using System.Collections.Generic;
using MAMPCore.Interfaces;
using MAMPCore.Model;
using MAMPCore.Utility;
using static MAMPCore.Utility.ServiceHelper;

namespace MAMPCore.Servers
{
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// Nginx for the hosts, with one PHP FastCGI process per PHP version: the port map
    /// (PHPSettings.GetNginxPortConfigurations) gives each version the port its php-cgi listens on.
    /// </summary>
    public class NginxWebServerPRO : BaseWebServer, IWebServer
    {
        /// <summary>
        /// Outer key is the port php-cgi binds to on PhpHost; inner keys are PHP version strings
        /// such as "8.2".
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, ICollection<VirtualHosts>>> portConfigurations;

        /// <summary>
        /// Set by SetNextProgramEntity and run by StartNextOperation after a successful start or
        /// stop; null means nothing follows.
        /// </summary>
        private HandleRequest nextRequest;

        public NginxWebServerPRO(string host, Dictionary<int, Dictionary<string, ICollection<VirtualHosts>>> portConfigurations)
        {
            PhpHost = host;
            this.portConfigurations = portConfigurations;
        }

        /// <summary>
        /// The port nginx listens on, from conf\nginx\nginx.conf.
        /// </summary>
        public int GetPort()
        {
            // Read from the config files on each call, so edits to nginx.conf show without
            // rebuilding this object.
            return new ParserMAMPConfFiles(Settings.GetBaseMampPath() + Constants.apacheconfpath, Settings.GetBaseMampPath() + Constants.mysqlconfpath).getNginxListenPort();
        }

        public string GetName() => Constants.nginx_app;

        public bool IsRunning()
        {
            return ProccessHelper.IsProcessActiveByName(Constants.PROC_NGINX) && ProccessHelper.IsProcessActiveByName(Constants.PROC_PHP_CGI);
        }

        public void StartProcesses()
        {
            // Starts with no follow-up request.
            StartProcesses(null);
        }

        /// <summary>
        /// Starts php-cgi for each PHP version on its port, then nginx; request runs when done.
        /// A program that cannot be started throws to the caller.
        /// </summary>
        public void StartProcesses(HandleRequest request)
        {
            // Stored before the running check, so when both programs already run, nothing launches
            // and this request is kept but not invoked.
            SetNextProgramEntity(request);
            if (!IsRunning())
            {
                foreach (var port in portConfigurations)
                {
                    foreach (string version in port.Value.Keys)
                    {
                        // The shared properties are overwritten on each pass; after the loop they
                        // hold the last version and port.
                        PhpVersion = version;
                        PhpCGIPort = port.Key;
                        PhpConf = FileManager.ChangeBackSlashToSlash(Settings.GetBaseMampPath() + Constants.mainconfPath + "php" + PhpVersion);
                        // Example: port 9000 with version "8.2" runs bin\php\php8.2\php-cgi.exe -b
                        // host:9000 with the config folder conf php8.2.
                        ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(), @"bin\php\php" + PhpVersion + @"\php-cgi.exe", $@" -b {PhpHost}:{PhpCGIPort} -c ""{PhpConf}""");
                    }
                }
                // nginx starts only after every php-cgi worker has been launched.
                ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(), @"bin\nginx\nginx.exe", $@" -c ""{NginxConf()}""", Settings.GetBaseMampPath() + @"bin\nginx\");
                OperationSuccess();
            }
        }

        public void StopProcesses()
        {
            try
            {
                ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(), @"bin\nginx\nginx.exe", $@" -s stop -c ""{NginxConf()}""", Settings.GetBaseMampPath() + @"bin\nginx\");

                foreach (int proc in ProccessHelper.GetProccessIDsByName(Constants.PROC_PHP_CGI))
                {
                    ProccessHelper.KillProcessAndChildren(proc);
                }
                OperationSuccess();
            }
            catch (Exception e)
            {
                OperationException(e);
            }
        }

        private static string NginxConf()
        {
            return FileManager.ChangeBackSlashToSlash(Settings.GetBaseMampPath() + Constants.mainconfPath + @"nginx/nginx.conf");
        }

        public void OperationSuccess()
        {
            StartNextOperation();
        }

        public void OperationFailed()
        {
        }

        /// <summary>
        /// A start or stop that failed goes on to the caller.
        /// </summary>
        public void OperationException(Exception exc)
        {
            throw new Exception("Could not start or stop nginx.", exc);
        }

        public void SetNextProgramEntity(HandleRequest request)
        {
            nextRequest = request;
        }

        public void StartNextOperation()
        {
            nextRequest?.Invoke();
        }
    }
}
