/*
 * Runs the periodic dynamic-DNS update cycle used by both console mode and the Windows service.
 * The constructor loads the stored application settings, opens the log file they name, and builds
 * the virtual host and DNS model controllers. onStart checks that some host uses a DNS provider.
 * If one does, it starts a timer whose handler calls the model's dowork, plus one immediate run on
 * a worker task. onStop halts the timer and notifies the model. The timer is a static field, so
 * every instance shares it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Timers;

namespace MAMPDNSService
{
    internal class ServicesEngine
    {
        /// <summary>
        /// Controller for virtual hosts.
        /// </summary>
        MAMPCore.Model.VirtualHostController hostcontroller { get; set; }

        /// <summary>
        /// Log of application.
        /// </summary>
        Logger.LoggerToFile log;

        // System Settings
        MAMPCore.Model.AppSettings appDataSettings { get; set; }

        /// <summary>
        /// Model controller - data.
        /// </summary>
        MAMPCore.Model.DNSModelController domains;

        /// <summary>
        /// Timer for starting service.
        /// </summary>
        private static System.Timers.Timer aTimer;

        /// <summary>
        /// Must complete before onStart, which reads the settings and both controllers set here.
        /// </summary>
        public ServicesEngine()
        {
            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("Starting dns service");

            string location = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // DataDirectory points at the current user's MAMP folder; the executable's folder held
            // in location is only written to the log.
            AppDomain.CurrentDomain.SetData("DataDirectory", MAMPCore.Settings.Settings.GetCurrentUserMAMPFolder());

            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("DataDirectory path: " + location);
            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("Executing location: " + System.Reflection.Assembly.GetExecutingAssembly().Location);

            // The settings file is passed through basicconverttodecfile before JSON parsing; the
            // DNS model reads the same file again on its own.
            string decryptedJson = MAMPCore.Utility.Conversions.basicconverttodecfile(MAMPCore.Utility.FileManager.LoadTextFromFile(MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.servicesbindataAppSettings));
            appDataSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<MAMPCore.Model.AppSettings>(decryptedJson);


            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("Init logfile");
            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("appDataSettings.dnsservicelogfile: " + appDataSettings.dnsservicelogfile);
            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("appDataSettings.DnsUpdateInterval: " + appDataSettings.DnsUpdateInterval.ToString());

            // An absolute log path is used as given; a relative file name is placed under the logs
            // folder of the base MAMP path, with excess backslashes cleared.
            if (MAMPCore.Utility.FileManager.IsPathAbsolute(appDataSettings.dnsservicelogfile))
            {
                log = new Logger.LoggerToFile(appDataSettings.dnsservicelogfile);
            }
            else
            {
                log = new Logger.LoggerToFile(MAMPCore.Utility.FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetBaseMampPath() + "\\logs\\" + appDataSettings.dnsservicelogfile));
            }


            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("dnsservicelogfile: " + log.GetPathToLogFile());
            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("finished Init logfile");


            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("Init VirtualHostController()");
            hostcontroller = new MAMPCore.Model.VirtualHostController(true);
            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("Finished Init VirtualHostController()");
            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("Init DNSModelController()");

            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("hostcontroller count: " + hostcontroller.virtualHosts.Count.ToString());

            // The model gets the same log and host controller, so its entries land in the same
            // file.
            domains = new MAMPCore.Model.DNSModelController(MAMPCore.Settings.Settings.GetBaseMampPath(),
                                                                log, hostcontroller);
            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("Finished Init DNSModelController()");
        }

        /// <summary>
        /// Returns false without creating a timer when no virtual host is mapped to a DNS provider;
        /// WindowsService then stops itself.
        /// </summary>
        public bool onStart()
        {
            log.Add2Log("I", "Checking dns count used by virtual hosts.");
            var hosts = (new MAMPCore.Model.DNSProviderController()).GetListOfHostsAndDNSProviders(hostcontroller);
            log.Add2Log("I", "List of hosts: " + hosts.Count().ToString());

            foreach (var host in hosts)
            {
                log.Add2Log("I", "host:" + host.iddnsprovider.ToString());
                log.Add2Log("I", "virtualhostname:" + host.virtualhostname.ToString());
            }

            if (hosts.Count() < 1)
            {
                log.Add2Log("I", "Stopping DNS services as there are no hosts to be updated.");
                return false;
            }

            log.Add2Log("I", "Starting DNS services.");
            log.Add2Log("I", "Service is running under user: [" + WindowsIdentity.GetCurrent().Name + "]");

            // The 1 ms interval given here is replaced below before the timer is enabled.
            aTimer = new System.Timers.Timer(1);
            aTimer.Elapsed += new ElapsedEventHandler(OnDomainsTimedEvent);

            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("appDataSettings.DnsUpdateInterval: " + appDataSettings.DnsUpdateInterval.ToString());

            if (appDataSettings == null)
            {
                MAMPCore.Utility.SimpleLogger.Add2LogDirectly("appDataSettings is null");
            }

            // Minutes to milliseconds: a DnsUpdateInterval of 15 gives 15 * 60 * 1000 = 900000 ms;
            // zero or a negative value falls back to 1800000 ms, that is 30 minutes.
            var interval = appDataSettings.DnsUpdateInterval * 60 * 1000;
            if (interval <= 0)
            {
                interval = 1800000; //set 30 minutes if interval is wrong
            }

            aTimer.Interval = interval;

            aTimer.Enabled = true;
            log.Add2Log("I", "Current DNS Updater interval is: " + aTimer.Interval.ToString() + " ms.");
            log.Add2Log("I", "Starting update on service start.");

            // The first update runs now on a worker task instead of after one full interval; when
            // that run re-enables the timer, the countdown restarts.
            Task.Factory.StartNew(() =>
            {
                MAMPCore.Utility.SimpleLogger.Add2LogDirectly("calling start ondomainsevent");
                OnDomainsTimedEvent(null, null);
            });

            return true;
        }

        private void OnDomainsTimedEvent(object sender, ElapsedEventArgs e)
        {
            // Disabling the timer for the length of dowork stops another tick from starting while
            // an update is still running. Setting Enabled back to true starts a fresh interval, so
            // ticks are spaced from the end of the previous update.
            aTimer.Enabled = false;
            log.Add2Log("I", "Timer disabled.");
            log.Add2Log("I", "Entered timer interval to perform update.");
            domains.dowork();
            log.Add2Log("I", "Finished working on dns update.");
            aTimer.Enabled = true;
            log.Add2Log("I", "Timer enabled.");
        }

        public void onStop()
        {
            log.Add2Log("I", "Stopping DNS Updater service.");
            // The timer is created only by onStart after hosts were found, so it can still be null
            // here.
            if (aTimer != null)
            {
                aTimer.Stop();
            }
            if (domains != null)
            {
                domains.onStop();
            }
        }
    }
}
