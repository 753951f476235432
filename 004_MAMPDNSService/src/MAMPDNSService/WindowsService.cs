using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;

namespace MAMPDNSService
{
    /// <summary>
    /// The service is a thin wrapper. Start, stop and shutdown are delegated to ServicesEngine.
    /// </summary>
    internal class WindowsService : ServiceBase
    {
        private ServicesEngine engine;

        /// <summary>
        /// Public Constructor for WindowsService.
        /// - Put all of your Initialization code here.
        /// </summary>
        public WindowsService()
        {
            this.ServiceName = MAMPCore.Constants.serviceNameMampDNS;
            // Service events are written to the log named by Constants.eventLog_Application.
            this.EventLog.Log = MAMPCore.Constants.eventLog_Application;

            // These Flags set whether or not to handle that specific
            //  type of event. Set to true if you need it, false otherwise.
            this.CanHandlePowerEvent = true;
            this.CanHandleSessionChangeEvent = true;
            // Pause and continue are accepted, but OnPause and OnContinue only call the base, so
            // the engine's timer keeps running while paused.
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.CanStop = true;


            // The engine is built here, before the service reports as started. A settings or log
            // error throws out of the constructor and out of Main's ServiceBase.Run call.
            engine = new ServicesEngine();

        }

        /// <summary>
        /// The Main Thread: This is where your Service is Run.
        /// </summary>
        private static void Main()
        {
            ServiceBase.Run(new WindowsService());
        }

        /// <summary>
        /// Dispose of objects that need it here.
        /// </summary>
        /// <param name="disposing">Whether or not disposing is going on.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// OnStart: Put startup code here
        ///  - Start threads, get inital data, etc.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            base.OnStart(args);

            if (!engine.onStart())
            {
                // Stop is called from inside OnStart when onStart finds no hosts. The service then
                // ends right after starting, and OnStop runs engine.onStop.
                this.Stop(); //stopping the service in case that we have no hosts using dns services.
            }
        }

        /// <summary>
        /// OnStop: Put your stop code here
        /// - Stop threads, set final data, etc.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();

            engine.onStop();
        }
        #region MAMPTEST


        #region OnPause: Put your pause code here
        // - Pause working threads, etc.
        /// <summary>
        /// Called when the System is Pausing the Service.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
        }
        #endregion

        #region OnContinue: Put your continue code here
        // - Un-pause working threads, etc.
        /// <summary>
        /// Called when the System is resuming the Service after a pause.
        /// </summary>
        protected override void OnContinue()
        {
            base.OnContinue();
        }
        #endregion

        #region OnShutdown(): Called when the System is shutting down
        // - Put code here when you need special handling
        //   of code that deals with a system shutdown, such
        //   as saving special data before shutdown.
        //Note: We should not take more then 5 seconds in this exit.
        /// <summary>
        /// Called when the System is shutting down the Service.
        /// </summary>
        protected override void OnShutdown()
        {
            base.OnShutdown();

            // Shutdown takes the same path as OnStop. The timer is stopped, but an update already
            // in progress is not awaited.
            engine.onStop();
        }
        #endregion

        #region OnCustomCommand(int): Called when a Custom Command is Issued
        // - This can be used to trigger custom actions in your service.
        /// <summary>
        /// Called when a Custom Command is sent to the service.
        /// </summary>
        /// <param name="command">Byte value 128 through 256.</param>
        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);
        }
        #endregion

        #region OnPowerEvent(PowerBroadcastStatus): Called when a Power Event Occurs
        /// <summary>
        /// Called when a Power Event is sent or requested.
        /// </summary>
        /// <param name="powerStatus">System's powerStatus issued.</param>
        /// <returns></returns>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return base.OnPowerEvent(powerStatus);
        }
        #endregion

        #region OnSessionChange(SessionChangeDescription): Called when a Session Change Event Occurs
        /// <summary>
        /// Called when a session change event is sent.
        /// </summary>
        /// <param name="changeDescription">The System's session change descripton.</param>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            base.OnSessionChange(changeDescription);
        }
        #endregion

        /// <summary>
        /// This conditional code will run the service in Debug mode.
        /// In order to Run it in Debug mode, you need to have the
        ///  conditional DEBUG_SERVICE defined.
        /// In order to install the serivce, you need to remove this
        ///  DEBUG_SERVICE conditional.
        /// </summary>
        [Conditional("DEBUG_SERVICE")]
        private static void DebugMode()
        {
            Debugger.Break();
        }
        #endregion






    }
}
