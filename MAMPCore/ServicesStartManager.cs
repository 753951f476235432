using System.Threading;

namespace MAMPCore.Utility
{
    public class ServicesStartManager
    {
        public static ServiceHelper.HandleErrorRequest exceptionHandler;

        public ServiceHelper.HandleRequest finishedrequest;

        private string bridatiaPath;
        private ServiceHelper.HandleRequest request;
        private bool StartDynDNS;

        public ServicesStartManager()
        {
        }

        public ServicesStartManager(ServiceHelper.HandleRequest finishedrequest, bool StartDynDNS)
        {
            this.finishedrequest = finishedrequest;
            this.StartDynDNS = StartDynDNS;
        }

        public void StopServices(ServiceHelper.HandleRequestWithBool request)
        {
            var t = new Thread(() =>
            {
                this.StopApache();
                if (request != null)
                {
                    request(true);
                }
            });
            t.Start();
        }

        private void StopApache()
        {
            request = StopMySQL;
            if (ServiceHelper.IsServiceActive(Constants.apacheservicename))
            {
                ServiceHelper.ServiceStop(Constants.apacheservicename, request);
                return;
            }

            request();
        }

        private void StopMySQL()
        {
            request = StopMAMPPROService;
            if (ServiceHelper.IsServiceActive(Constants.mysqlservicename))
            {
                ServiceHelper.ServiceStop(Constants.mysqlservicename, request);
                return;
            }

            request();
        }


        private void StopMAMPPROService()
        {
            request = StopMAMPDNSService;
            if (ServiceHelper.IsServiceActive(Constants.servicenamemamppro))
            {
                ServiceHelper.ServiceStop(Constants.servicenamemamppro, request);
                return;
            }

            request();
        }

        private void StopMAMPDNSService()
        {
            request = StopSMTPServer;
            if (ServiceHelper.IsServiceActive(Constants.serviceNameMampDNS))
            {
                ServiceHelper.ServiceStop(Constants.serviceNameMampDNS, request);
                return;
            }

            request();
        }

        private void StopSMTPServer()
        {
            if (ServiceHelper.IsServiceActive(Constants.servicenameemailrelay))
            {
                ServiceHelper.ServiceStop(Constants.servicenameemailrelay, null);
            }

            if (finishedrequest != null)
            {
                finishedrequest();
            }
        }

        /// <summary>
        /// Stop simply the dns server
        /// </summary>
        /// <param name="request"></param>
        public static void StopMAMPDNSServiceSimple(ServiceHelper.HandleRequest request)
        {
            if (ServiceHelper.IsServiceActive(Constants.serviceNameMampDNS))
            {
                var t = new Thread(() =>
                {
                    ServiceHelper.ServiceStop(Constants.serviceNameMampDNS, request);
                });
                t.Start();
                return;
            }
            request();
        }

        /// <summary>
        /// Blocking service stop
        /// </summary>
        public static void StopAllServicesBlockUI()
        {
            if (ServiceHelper.IsServiceActive(Constants.apacheservicename))
            {
                ServiceHelper.ServiceStop(Constants.apacheservicename, null);
            }
            if (ServiceHelper.IsServiceActive(Constants.mysqlservicename))
            {
                ServiceHelper.ServiceStop(Constants.mysqlservicename, null);
            }
            if (ServiceHelper.IsServiceActive(Constants.servicenamemamppro))
            {
                ServiceHelper.ServiceStop(Constants.servicenamemamppro, null);
            }
            if (ServiceHelper.IsServiceActive(Constants.serviceNameMampDNS))
            {
                ServiceHelper.ServiceStop(Constants.serviceNameMampDNS, null);
            }
            if (ServiceHelper.IsServiceActive(Constants.servicenameemailrelay))
            {
                ServiceHelper.ServiceStop(Constants.servicenameemailrelay, null);
            }
        }

        /// <summary>
        /// Starts the web and database services, and the DNS service when asked, on a thread of
        /// its own; then calls finishedrequest. A failure goes to exceptionHandler.
        /// </summary>
        public void StartServices()
        {
            var t = new Thread(() =>
            {
                try
                {
                    ServiceHelper.ServiceRun(Constants.apacheservicename, null);
                    ServiceHelper.ServiceRun(Constants.mysqlservicename, null);
                    if (StartDynDNS)
                    {
                        ServiceHelper.ServiceRun(Constants.serviceNameMampDNS, null);
                    }
                    if (finishedrequest != null)
                    {
                        finishedrequest();
                    }
                }
                catch (System.Exception e)
                {
                    if (exceptionHandler != null)
                    {
                        exceptionHandler(e);
                    }
                }
            });
            t.Start();
        }
    }
}
