/*
 * Wraps ServicesStartManager so a caller can start or stop the services and get one callback when
 * the work is done. Each call builds a fresh manager and passes it FinishedStart or FinishedStop.
 * Both of these forward to the success delegate given to the constructor. The failure delegate is
 * stored but not called in this class, so callers here only hear about completion.
 */
using System;
using MAMPCore.Utility;

namespace servprocManagmentBRIDATIA.Utility
{
    /// <summary>
    /// Controls the ServiceStart- and Stop-Manager to stop the services
    /// </summary>
    public class ServiceController
    {
        /// <summary>
        /// Delegate called when either start or stop completes; if it is null, completion is not
        /// reported.
        /// </summary>
        private NetworkHelper.HandleRequest actionsOk;
        private NetworkHelper.HandleError actionsFailed;

        private int apacheport;
        private int mysqlport;
        private int sslport;
        private int smtpport;

#pragma warning disable CS0649 // Field 'ServiceController.portCheckOKHandler' is never assigned to, and will always have its default value null
        protected NetworkHelper.HandleRequest portCheckOKHandler;
#pragma warning restore CS0649
#pragma warning disable CS0649 // Field 'ServiceController.portCheckFailedHandler' is never assigned to, and will always have its default value null
        protected NetworkHelper.HandleError portCheckFailedHandler;
#pragma warning restore CS0649

        protected ServiceHelper.HandleRequest finishedrequest;

        private ServicesStartManager serviceManager;

        public ServiceController(NetworkHelper.HandleRequest actionsOk, NetworkHelper.HandleError actionsFailed)
        {
            this.actionsOk = actionsOk;
            this.actionsFailed = actionsFailed;
        }

        private void FailedStartingService(Exception e)
        {
        }

        private void FinishedStart()
        {
            if (actionsOk != null)
            {
                actionsOk();
            }
        }

        public void StartServices()
        {
            // exceptionHandler is static on ServicesStartManager, so this assignment applies to
            // every manager instance. It is set before this manager is created and started.
            ServicesStartManager.exceptionHandler = FailedStartingService;
            serviceManager = new ServicesStartManager(FinishedStart, true);

            serviceManager.StartServices();
        }

        public void StopServices()
        {
            var StartDynDNS = true;
            serviceManager = new ServicesStartManager(FinishedStop, StartDynDNS);

            serviceManager.StopServices(null);
        }

        /// <summary>
        /// Stopping reports through the same actionsOk as starting, so what success means depends
        /// on which callback the caller passed in.
        /// </summary>
        private void FinishedStop()
        {
            if (actionsOk != null)
            {
                actionsOk();
            }
        }
    }
}
