using System;
using System.Security.Principal;
using System.Threading;
using MAMPCore.Interfaces;
using MAMPCore.Utility;


namespace MAMPCore.Servers
{
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// Start and stop Apache 
    /// </summary>
    public class ApacheWebServer : BaseWebServer, IWebServer
    {
        /// <summary>
        /// This is for chaining request execution
        /// </summary>
        public ServiceHelper.HandleRequest finishedrequest;

        private int port;


#region "code"

        public ServiceHelper.HandleErrorRequest simpleExceptionHandler
        { get; set; }

        public ApacheWebServer(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// Get web app process name
        /// </summary>
        /// <returns>Returns web application process name.</returns>
        public  string GetName()
        {
             return Constants.apache_app;
        }

        /// <summary>
        /// Determine if Apache is running
        /// </summary>
        /// <returns>Returns true if web server is running.</returns>
        public  bool IsRunning()
        {
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE,false,true,null))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Start Apache.
        /// </summary>
        public  void StartProcesses()
        {
            //do apache webserver stuff
            if (!IsRunning())
            {
                try
                {
                    // The returned id is the parent httpd process; the child is waited for below.
                    int ProcID = ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(), "\\bin\\apache\\bin\\httpd.exe",
                             " -f \"" + Settings.GetBaseMampPath() + Constants.mainconfPath + "apache\\httpd.conf\"", null);

                    // Start counts as done only once a child process of this parent is seen in
                    // memory; otherwise the exception is reported through the handler.
                    this.WaitForApacheChild(Constants.PROC_APACHE, ProcID);

                    OperationSuccess();
                }
                catch (Exception exc)
                {
                    OperationException(exc);
                }
            }
         
        }

        /// <summary>
        /// Stop processes
        /// </summary>
        public  void StopProcesses()
        {
             //stop apache
            //if it is running
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE,false,true,null))
            {
                  //take running parent apache processes
                  //that are in memory and not in memory
                  //kill them including all their child processes
                  //THE PROBLEM HERE IS THAT APACHE CAN BE RUN AS SEVERAL INSTANCES
                  // WE SEARCH RESULT FROM NEWES PROCESS... THERE MIGHT BE IN MEMORY 
                  // AND NOT IN MEMORY
                  ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE,false,null));
                  // Apache can run as several instances, so the newest process is killed in each
                  // of the two states the second argument selects.
                  ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE,true,null));

            }
            // Success is reported even when Apache was not running and nothing was killed.
            OperationSuccess();
        }

         public  void OperationSuccess()
        {
            StartNextOperation();
        }

        public  void OperationFailed()
        {
            OperationException(new Exception("Could not start Apache process."));
        }

        public  void OperationException(Exception exc)
        {
            // Without a handler set, exceptions are dropped silently.
            if (simpleExceptionHandler != null)
            {
                simpleExceptionHandler(exc);
            }
        }
        
        /// <summary>
        /// Helper method to determine apache child process
        ///  in memory exists
        /// </summary>
        private void WaitForApacheChild(string p, int ProcID)
        {
            // Polls once a second for up to ten seconds, about the longest start-up time allowed
            // for the child.
            for (int i = 0; i < 10; i++)
            { 
                if (ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE,ProcID))
                {
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }

            // Checked once more after the loop so a child that appeared during the last sleep
            // still counts as started.
            if (!ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE,ProcID))
            {
                throw new Exception("Could not wait for starting of Apache child. Apache parent process id is: " + ProcID.ToString());
            }
        }

        public  void SetNextProgramEntity(ServiceHelper.HandleRequest request)
        {
        }

        /// <summary>
        /// Empty, so OperationSuccess has no effect and nothing is chained after an operation.
        /// </summary>
        public void StartNextOperation()
        {
        }

        public int GetPort()
        {
            return this.port;
        }
#endregion
    }


    public abstract class BaseWebServer
    {
        protected string PhpVersion { get; set; }
        protected string PhpConf { get; set; }
        protected string PhpHost { get; set; }
        protected int PhpCGIPort { get; set; }
    }

}
