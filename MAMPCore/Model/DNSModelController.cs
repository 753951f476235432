/*
 * Keeps the dynamic DNS records of local virtual hosts in step with the machine's public IP
 * address. The constructor loads the settings, the provider list and the host-to-provider map
 * once. dowork fetches the current public address and compares it with the last one saved to disk.
 * When they differ, or nothing is saved yet, it sends the address to each mapped host's provider.
 * The address is saved only after at least one provider accepts it, so a round where every update
 * fails is retried on the next call.
 */
using MAMPCore.Model.DNSProvidersB;
using MAMPCore.Settings;
using MAMPCore.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace MAMPCore.Model
{
    /// <summary>
    /// Class for holding DNS data.
    /// </summary>
    public class DNSModelController
    {
        /// <summary>
        /// Path to mampp folder.
        /// </summary>
        private string mamppath;

        /// <summary>
        /// List of virtual hosts used used.
        /// </summary>
        private List<VirtualHostsDNSProvidersMap> lstVirtualHostsDNSMap;

        /// <summary>
        /// Virtual hosts controller.
        /// </summary>
        private VirtualHostController hostcontroller;

        /// <summary>
        /// Application settings.
        /// </summary>
        AppSettings appDataSettings;

        /// <summary>
        /// Logger to file.
        /// </summary>
        private Logger.LoggerToFile log;

        /// <summary>
        /// Set by ChangeUpdatedToTrue when any provider accepts the update; DoUpdate clears it at
        /// the start of each round and reads it after the loop to decide whether to save the
        /// address.
        /// </summary>
        private bool updatedIPAtLeastOnce;

        /// <summary>
        /// Data for DNS providers.
        /// </summary>
        public List<DNSProviders> DNSModelData { get; set; }

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="mamppath"></param>
        public DNSModelController(string mamppath, Logger.LoggerToFile log, VirtualHostController hostcontroller)
        {
            // Everything is loaded here once, so hosts or credentials changed on disk later are
            // not seen until a new controller is built.
            SimpleLogger.Add2LogDirectly("constructor for DNSModelController()");
            this.mamppath = mamppath;
            this.hostcontroller = hostcontroller;
            this.log = log;
            DNSModelData = new List<DNSProviders>();
            SimpleLogger.Add2LogDirectly("finished constructor for DNSModelController()");
            log.Add2Log("I", "Starting DNS Updater.");

            // Credentials for every provider come from these settings; as with the provider list
            // below, the file is decoded with basicconverttodecfile before JSON parsing.
            string decryptedJson = Conversions.basicconverttodecfile(FileManager.LoadTextFromFile(Settings.Settings.GetBaseMampPath() + Constants.servicesbindataAppSettings));
            appDataSettings = JsonConvert.DeserializeObject<AppSettings>(decryptedJson);
            SimpleLogger.Add2LogDirectly("constructor appsettings");

            string decryptedJson1 = Conversions.basicconverttodecfile(FileManager.LoadTextFromFile(Settings.Settings.GetBaseMampPath() + Constants.servicesbindataDNSProviders));
            DNSModelData = JsonConvert.DeserializeObject<List<DNSProviders>>(decryptedJson1);
            SimpleLogger.Add2LogDirectly("constructor dnsmodeldata");

            DNSProviderController dnsproviderchecker = new DNSProviderController();
            // The host-to-provider map built here is reused by every DoUpdate call.
            lstVirtualHostsDNSMap = dnsproviderchecker.GetListOfHostsAndDNSProviders(hostcontroller);

            // An empty map only logs a note; DoUpdate then loops over nothing, leaves the success
            // flag false and saves no address.
            if (lstVirtualHostsDNSMap.Count == 0)
            {
                log.Add2Log("I", "No hosts with dynamic dns services used. No update will be done.");
            }
        }

        /// <summary>
        /// Called by ServicesEngine.onStop after the timer is stopped; the body is empty.
        /// </summary>
        public void onStop()
        {

        }

        #region GetIP
        private static string ParseCheckResult(string result)
        {
            string ip = result.Substring(result.IndexOf(":") + 2);
            return ip.Remove(ip.IndexOf("<"));
        }

        /// <summary>
        /// Returns the parsed address, or null when the request fails with a WebException; other
        /// exceptions, such as one from ParseCheckResult, are not caught and reach the caller.
        /// </summary>
        public string CheckCurrentPublicIP()
        {
            WebClient client = new WebClient();
            string currAddress = null;
            try
            {
                log.Add2Log("I", "Checking IP address.");
                SimpleLogger.Add2LogDirectly("Checking IP address");
                // The response body must hold the address after a colon and before an HTML tag,
                // the shape ParseCheckResult cuts out.
                string result = client.DownloadString("http://checkip.dyndns.com");
                SimpleLogger.Add2LogDirectly("resultchecking ip: " + result);
                currAddress = ParseCheckResult(result);
                log.Add2Log("I", "Current public IP address: " + currAddress);
                return currAddress;
            }
            catch (WebException)
            {
                log.Add2Log("E", "Could not get current public IP address. Please check internet connection and try again.");
                return null;
            }
        }
        #endregion

        #region UpdateDNSProvider
        /// <summary>
        /// Compares IPs and only if needed updates DNS providers used.
        /// </summary>
        /// <param name="forceUpdate">Force update with current IP.</param>
        /// <returns></returns>
        public bool CompareIPsAndUpdateDNSProviders(bool forceUpdate)
        {
            // Returns true whenever DoUpdate was run, whether or not any provider accepted the
            // address, and false when no update was attempted.
            var latestPublicIP = GetLatestPublicIPFromDB();
            var latestPublicIPChecked = CheckCurrentPublicIP();
            // Three cases. Saved and current address both known: compare them. No saved file but a
            // current address: update as on first start. No current address because the check
            // failed: log and skip, even if an address is saved.
            if (latestPublicIP != null && !string.IsNullOrEmpty(latestPublicIPChecked))
            {
                if ((latestPublicIP.publicip != latestPublicIPChecked) | forceUpdate)
                {
                    DoUpdate(latestPublicIPChecked);
                    return true;
                }
                else
                {
                    log.Add2Log("I", "No need to update, IP Address did not changed.");
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(latestPublicIPChecked))
                {
                    log.Add2Log("I", "First app start, performing IP Address update.");
                    DoUpdate(latestPublicIPChecked);
                    return true;
                }
                else
                {
                    log.Add2Log("I", "IP Address update will not be performed.");
                    
                }
            }

            return false;
        }

        /// <summary>
        /// Performs update for each registered DNS provider.
        /// </summary>
        /// <param name="publicip">IP that should be updated.</param>
        /// <returns></returns>
        private bool DoUpdate(string publicip)
        {
            // Cleared first so that only successes from this round decide whether the address is
            // saved.
            updatedIPAtLeastOnce = false;
            log.Add2Log("I", "DoUpdate - List of hosts: " + lstVirtualHostsDNSMap.Count().ToString());

            SimpleLogger.Add2LogDirectly("DoUpdate - List of hosts: " + lstVirtualHostsDNSMap.Count().ToString());
            // Each host is handled on its own: a provider's exception is caught inside its branch,
            // so one failure does not stop the remaining hosts.
            foreach (var item in lstVirtualHostsDNSMap)
            {
                log.Add2Log("I", "Initializing iddnsprovider: " + item.iddnsprovider.ToString());
                log.Add2Log("I", "Initializing virtualhostname for: " + item.virtualhostname);

                // Provider ids 1 to 4 select DynDNS, EasyDNS, NoIP and DnsOMatic; any other id
                // matches no branch, and that host is skipped after the two log lines above.
                if (item.iddnsprovider == 1)
                {
                    log.Add2Log("I", "Initializing DynDNS for: " + item.virtualhostname);
                    // The stored password is passed through basicconverttodec before use, while
                    // the user name is used as stored; the other branches treat their credentials
                    // the same way.
                    DynDNS dyndns =
                                    new DynDNS(appDataSettings.DynDNSUserName,
                                                Conversions.basicconverttodec(appDataSettings.DynDnsPassword),
                                                publicip,
                                                item.virtualhostname);
                    log.Add2Log("I", "Performing update for DynDNS: " + item.virtualhostname);
                    try
                    {
                        // A true result marks the round as successful; false or an exception only
                        // logs an error for this host.
                        if (((DNSProviderBase)dyndns).UpdateIP())
                        {
                            ChangeUpdatedToTrue();
                            log.Add2Log("I", string.Format("Update performed succesfully for DynDNS host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        }
                        else
                        {
                            log.Add2Log("E", string.Format("Update was not successful for DynDNS host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        }
                    }
                    catch (Exception eex)
                    {
                        log.Add2Log("E", string.Format("Update was not successful for DynDNS host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        if (eex.Message != null)
                        {
                            log.Add2Log("E", eex.Message.ToString());
                        }
                    }

                }
                else if (item.iddnsprovider == 2)
                {
                    log.Add2Log("I", "Initializing EasyDNS for: " + item.virtualhostname);
                    EasyDNS easydns =
                                    new EasyDNS(appDataSettings.EasyDynDnsUsername,
                                                Conversions.basicconverttodec(appDataSettings.EasyDynDnsPassword),
                                                publicip,
                                                item.virtualhostname);
                    log.Add2Log("I", "Performing update for EasyDNS: " + item.virtualhostname);
                    try
                    {
                        if (((DNSProviderBase)easydns).UpdateIP())
                        {
                            ChangeUpdatedToTrue();
                            log.Add2Log("I", string.Format("Update performed succesfully for EasyDNS host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        }
                        else
                        {
                            log.Add2Log("E", string.Format("Update was not successful for EasyDNS host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        }
                    }
                    catch (Exception eex)
                    {
                        log.Add2Log("E", string.Format("Update was not successful for EasyDNS host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        if (eex.Message != null)
                        {
                            log.Add2Log("E", eex.Message.ToString());
                        }
                    }

                }
                else if (item.iddnsprovider == 3)
                {
                    log.Add2Log("I", "Initializing NoIP for: " + item.virtualhostname);
                    NoIP noip =
                                    new NoIP(appDataSettings.NoIpUsername,
                                                Conversions.basicconverttodec(appDataSettings.NoIpPassword),
                                                publicip,
                                                item.virtualhostname);
                    log.Add2Log("I", "Performing update for NoIP: " + item.virtualhostname);
                    try
                    {
                        if (((DNSProviderBase)noip).UpdateIP())
                        {
                            ChangeUpdatedToTrue();
                            log.Add2Log("I", string.Format("Update performed succesfully for NoIP host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        }
                        else
                        {
                            log.Add2Log("E", string.Format("Update was not successful for NoIP host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        }
                    }
                    catch (Exception eex)
                    {
                        log.Add2Log("E", string.Format("Update was not successful for NoIP host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        if (eex.Message != null)
                        {
                            log.Add2Log("E", eex.Message.ToString());
                        }
                    }

                }
                else if (item.iddnsprovider == 4)
                {
                    log.Add2Log("I", "Initializing DnsOMatic for: " + item.virtualhostname);
                    DnsOMatic dnsomatic =
                                    new DnsOMatic(appDataSettings.DnsOMaticUsername,
                                                  Conversions.basicconverttodec(appDataSettings.DnsOMaticPassword),
                                                  publicip,
                                                  item.virtualhostname);
                    log.Add2Log("I", "Performing update for DnsOMatic: " + item.virtualhostname);
                    try
                    {
                        if (((DNSProviderBase)dnsomatic).UpdateIP())
                        {
                            ChangeUpdatedToTrue();
                            log.Add2Log("I", string.Format("Update performed succesfully for DnsOMatic host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        }
                        else
                        {
                            log.Add2Log("E", string.Format("Update was not successful for DnsOMatic host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        }
                    }
                    catch (Exception eex)
                    {
                        log.Add2Log("E", string.Format("Update was not successful for DnsOMatic host: {0} with IP Address: {1} ", item.virtualhostname, publicip));
                        if (eex.Message != null)
                        {
                            log.Add2Log("E", eex.Message.ToString());
                        }
                    }

                }

            

            }

            // Once any host was updated, the new address is saved even if other hosts failed, and
            // those hosts are not retried until the address changes again or an update is forced.
            // If none succeeded, the old saved address stays, so the next dowork sees a difference
            // and retries every host.
            if (updatedIPAtLeastOnce)
            {
                log.Add2Log("I", "Saving current public IP Address.");
                UpdateLatestPublicIPToDB(publicip);
            }
            else
            {
                log.Add2Log("I", "Pulbic IP was not updated after do updated method.");
            }
            // CompareIPsAndUpdateDNSProviders does not use this value and reports its own result.
            return false;
        }

        private void ChangeUpdatedToTrue()
        {
            updatedIPAtLeastOnce = true;
        }
        #endregion

        #region publicipStorage
        /// <summary>
        /// Reads the last saved address from the public-IP file under the base MAMP path; returns
        /// null when the file does not exist, which CompareIPsAndUpdateDNSProviders treats as a
        /// first start.
        /// </summary>
        private PublicIPModel GetLatestPublicIPFromDB()
        {

            string path = Settings.Settings.GetBaseMampPath() +
                    Constants.servicesbindataPublicIp;
            SimpleLogger.Add2LogDirectly("path to public ip file: " + path);
            if (FileManager.FileExists(path))
            {
                SimpleLogger.Add2LogDirectly("public ip data file exists.");
                // The file is decoded with basicconverttodecfile, the counterpart of the
                // basicconverttoencfile call in UpdateLatestPublicIPToDB, before JSON parsing.
                var responce = JsonConvert.DeserializeObject<publicipaddr>(
                    Conversions.basicconverttodecfile(FileManager.LoadTextFromFile(path))
                    );
                // Only the address and its save time are copied into the returned model.
                return new PublicIPModel
                {
                    publicip = responce.publicip,
                    datetime = responce.datetime
                };
            }

            SimpleLogger.Add2LogDirectly("public ip file does not exist.");
            return null;

        }

        /// <summary>
        /// Overwrites the public-IP file with the address and the current local time, serialized as
        /// indented JSON and encoded with basicconverttoencfile; a null or empty address writes
        /// nothing and returns false.
        /// </summary>
        private bool UpdateLatestPublicIPToDB(string ip)
        {
            if (string.IsNullOrEmpty(ip))
            {
                SimpleLogger.Add2LogDirectly("Empty public ip.");
                return false;
            }
            SimpleLogger.Add2LogDirectly("public ip is: " + ip);
            var responce = new publicipaddr();
            responce.publicip = ip;
            responce.datetime = DateTime.Now;

            SimpleLogger.Add2LogDirectly("before saving public ip");
            string jsonToEncrypt = JsonConvert.SerializeObject(responce, Newtonsoft.Json.Formatting.Indented);
            string encryptedJson = Conversions.basicconverttoencfile(jsonToEncrypt);
            FileManager.SaveTextToFile(Settings.Settings.GetBaseMampPath() +
                   Constants.servicesbindataPublicIp, encryptedJson);
            SimpleLogger.Add2LogDirectly("after saving public ip");
            return true;
        }
        #endregion

        /// <summary>
        /// Entry point called by the ServicesEngine timer handler. It never forces an update, so
        /// providers are contacted only when the address changed, none was saved, or the previous
        /// round saved nothing.
        /// </summary>
        public void dowork()
        {
            log.Add2Log("I", "Compare saved and public IPs and update DNS providers if needed.");
            CompareIPsAndUpdateDNSProviders(false);
            log.Add2Log("I", "Finished compare and update DNS providers.");
        }

    }
}
