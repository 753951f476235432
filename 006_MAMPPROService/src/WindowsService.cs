/*
 * Hosts ServicesEngine as a Windows service. The constructor names the service, points its event
 * log at the configured log, enables the pause, shutdown, stop, power and session capabilities,
 * and creates the engine once. OnStart starts the engine, and both OnStop and OnShutdown stop it.
 * Pause, continue, custom commands, power and session events only defer to the base class.
 */
using System.Diagnostics;
using System.ServiceProcess;

namespace MAMPPROService
{
    class WindowsService: ServiceBase
    {

        /// <summary>
        /// Created once in the constructor, so OnStart and OnStop act on the same engine instance.
        /// </summary>
        ServicesEngine engine { get; set; }
        public WindowsService()
        {
            // Name the Windows Service           

            this.ServiceName = MAMPCore.Constants.servicenamemamppro;
            this.EventLog.Log = MAMPCore.Constants.eventLog_Application;

            this.CanHandlePowerEvent = true;
            this.CanHandleSessionChangeEvent = true;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.CanStop = true;

            this.engine = new MAMPPROService.ServicesEngine();
        }
              

        /// <summary>
        /// A second entry point beside the installer's Main; it always runs as a service and takes
        /// no arguments.
        /// </summary>
        private static void Main()
        {
            ServiceBase.Run(new WindowsService());
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        // Start the Windows service.
        protected override void OnStart(string[] args)
        {
            
            base.OnStart(args);
            this.engine.onStart();
           
        }
        protected override void OnStop()
        {  
            // The base handler runs before the engine is stopped.
            base.OnStop();
            this.engine.onStop();
            
         }
         
       

        protected override void OnPause()
        {
            base.OnPause();
            
        }

        protected override void OnContinue()
        {
            base.OnContinue();
           
        }
        protected override void OnShutdown()
        {
            
            base.OnShutdown();            
            // Shutdown stops the engine the same way as a normal stop.
            this.engine.onStop();

        }
        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);            
        }
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return base.OnPowerEvent(powerStatus);
        }
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            base.OnSessionChange(changeDescription);            
        }

        /// <summary>
        /// Calls to this method are compiled only when the DEBUG_SERVICE symbol is defined, and
        /// then they break into the debugger.
        /// </summary>
        [Conditional("DEBUG_SERVICE")]
        private static void DebugMode()
        {
            Debugger.Break();
        }
        
    }
}
