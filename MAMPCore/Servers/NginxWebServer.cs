/*
 * Controls an nginx server together with the php-cgi FastCGI process it forwards PHP requests to.
 * Starting launches php-cgi on the PHP host and port with the given ini file, then nginx with the
 * shared nginx.conf; both executables are found relative to the base install path. Stopping sends
 * nginx its stop signal and kills every process named by PROC_PHP_CGI, together with its child
 * processes. The server counts as running only while both process names are active. Any exception
 * during start or stop is rethrown wrapped, and success calls StartNextOperation.
 */
using System;
using MAMPCore.Interfaces;
using MAMPCore.Utility;
using static MAMPCore.Utility.ServiceHelper;

namespace MAMPCore.Servers
{
    using Settings = MAMPCore.Settings.Settings;

    public class NginxWebServer : BaseWebServer, IWebServer
    {
        private int port;

        public NginxWebServer(string host, int nginxport, int port, string phpversion, string confpath)
        {
            PhpHost = host;
            this.port = nginxport;
            PhpCGIPort = port;
            PhpVersion = phpversion;
            PhpConf = confpath;
        }

        public int GetPort()
        {
            return port;
        }

        public string GetName() => Constants.nginx_app;

        public bool IsRunning()
        {
            // If only one of the two processes is alive, this returns false, so StartProcesses
            // launches both again.
            return ProccessHelper.IsProcessActiveByName(Constants.PROC_NGINX) && ProccessHelper.IsProcessActiveByName(Constants.PROC_PHP_CGI);
        }

        public void StartProcesses()
        {
            if (!IsRunning())
            {
                try
                {
                    string phpcgipath = @"bin\php\" + PhpVersion + @"\php-cgi.exe";
                    string phpargs = $@" -b {PhpHost}:{PhpCGIPort}" + @" -c """ + PhpConf + @"""";
                    ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(), phpcgipath, phpargs);
                    // The config path uses forward slashes for nginx, and the nginx folder is
                    // passed as the working directory.
                    ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(), @"bin\nginx\nginx.exe", $@" -c ""{FileManager.ChangeBackSlashToSlash(Settings.GetBaseMampPath()+Constants.mainconfPath+@"nginx/nginx.conf")}""", Settings.GetBaseMampPath() + @"bin\nginx\");
                    OperationSuccess();
                }
                catch (Exception e)
                {
                    OperationException(e);
                }
            }
        }


        void errorquesthandler(Exception e)
        {

        }

        void resultquesthandler(string result)
        {
        }


        void resultWithProcId(int ProcID)
        {
        }



        public void StopProcesses()
        {
            try
            {
                // Stop must name the same config file that start used, so nginx signals the
                // instance it launched.
                ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(), @"bin\nginx\nginx.exe", $@" -s stop -c ""{FileManager.ChangeBackSlashToSlash(Settings.GetBaseMampPath()+Constants.mainconfPath+@"nginx/nginx.conf")}""", Settings.GetBaseMampPath() + @"bin\nginx\");

                // php-cgi has no stop command of its own, so each matching process is killed along
                // with its children.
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
            // Keeps the original exception as the inner exception.
            throw new Exception("Could not start or stop nginx.", exc);
        }

        public void SetNextProgramEntity(HandleRequest request)
        {
        }

        public void StartNextOperation()
        {
        }
    }
}
