using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using MAMPCore.Model;

namespace MAMPCore.Utility
{
    public class NetworkHelper
    {
        #region "Callback-Delegate"
        public delegate void HandleError(string app, int port);
        public delegate void HandleChangeWithNumberId(int id);
        public delegate void HandleRequest();
        public delegate void HandleRequestInBoolOutVoid(bool type);
        public delegate void HandleRequestInIntOutVoid(int type);
        public delegate bool HandleParamString(string param);
        public delegate bool HandleOpenWebPage(string page);
        public delegate string HandleCompareString();
        public delegate void HandleRequestRemoteOperationResult(bool success, RemoteResult result);
        public delegate void HandleProgressInitOperation(int min, int max, int current, bool isIndeterminate, bool show);
        public delegate void HandleProgressChange(int current, string message, bool show);
        public delegate void HandleRequestInHostString(VirtualHosts host, string text);
        public delegate void HandleRequestApplyChangesAndRestartServers(object sender, EventArgs e, bool startServers, HandleRequest finished);
        public delegate void HandleRequestAutoInstallPostDispatcher(bool showProgress, string message, bool progressChanged, int percentage);
        public delegate string HandleGenerateDatabaseName(string servername, string packagename);
        public delegate bool HandleCheckDatabase(string databaseName, bool showMessages = true);
        public delegate void HandleSaveBeforeAddingExtra(VirtualHosts host);
        public delegate void HandleCloudLayerChangeState(bool state);
        public delegate void HandleCloudLayerSetMessage(string message, VirtualHosts host);
        public delegate void HandleCloudProgress(int number, VirtualHosts host);
        public delegate void HandleRequestSSLGenerate(VirtualHosts host);
        #endregion

        /// <summary>
        /// Get all the ip addresses
        /// </summary>
        /// <returns></returns>
        public static List<string> GetInterNetworkIPAddress()
        {
            var result = new List<string>();

            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    result.Add(ip.ToString());
                }
            }
            return result;
        }

        /// <summary>
        ///  Determines if the port on the localhost is available
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool IsPortAvailable(int port)
        {
            try
            {
                IPAddress localAddr = IPAddress.Loopback;
                var l = new TcpListener(localAddr, port);
                l.Start();
                l.Stop();
                return true;
            }
            catch (SocketException)
            {
            }
            catch (Exception)
            {
            }
            return false;
        }



        /// <summary>
        /// Get the host name from a given text
        /// </summary>
        /// <param name="text"></param>
        /// <param name="hostname"></param>
        /// <returns></returns>
        public static bool GetVirtualHostNameFromText( string text, out string hostname)
        {
            hostname = null;
            if (text != null && text.Length > 0 && !string.IsNullOrEmpty(text) && !string.IsNullOrWhiteSpace(text)
                && Uri.CheckHostName(text) != UriHostNameType.Unknown)
            {
                hostname = text;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Build entire link
        /// </summary>
        /// <param name="defapacheport"></param>
        /// <param name="defsslport"></param>
        /// <param name="servername"></param>
        /// <param name="isSsl"></param>
        /// <returns></returns>
        public static string CreateLinkToOpenSite(int defapacheport, int defsslport, string servername, bool isSsl, string hostport)
        {
            var url = "http://";
            if (isSsl)
            {
                url = "https://";
            }

            url = url + servername;

            if (!string.IsNullOrEmpty(hostport) && !string.IsNullOrWhiteSpace(hostport))
            {
                url = url + ":" + hostport;
                return url;
            }
            else
            {
                if (isSsl)
                {
                    if (defsslport != 443)
                    {
                        url = url + ":" + defsslport.ToString();
                        return url;
                    }
                }
                else
                {
                    if (defapacheport != 80)
                    {
                        url = url + ":" + defapacheport.ToString();
                        return url;
                    }
                }
            }
            return url;
        }




        /// <summary>
        /// Sends a ping to the bridatia download server
        /// PING sends an ICMP echo request packets out to test the connectivity. 
        /// ICMP stands for Internet Control Message Protocol.
        /// </summary>
        /// <returns>true when the server answers the ping in time</returns>
        public static bool CheckIfInternetConnectionIsOn()
        {
            var pingSender = new Ping();
            var options = new PingOptions();
            // Use the default Ttl value of 128
            options.DontFragment = true;
            // Create a buffer of 32 bytes of data to be transmitted.
            var data = string.Empty;
            for (var i = 0; i < 32; i++)
            {
                data += "a";
            }
            var buffer = Encoding.ASCII.GetBytes(data);
            // Timeout is in milliseconds.
            var timeout = 120;
            try
            {
                return pingSender.Send(Constants.mampdownloadsite, timeout, buffer, options).Status == IPStatus.Success;
            }
            catch (PingException)
            {
                return false;
            }
        }


        public static string RandomizeMAMPRepositoryServerName()
        {
            var c = new Random();
            var k = c.Next(1, 11);
            return "packages" + k.ToString();
        }


        public static bool CheckIfLocalPortIsOpen(int port)
        {
            try
            {
                var tcpClientA = new TcpClient();
                tcpClientA.Connect("127.0.0.1", port);
                tcpClientA.Close();
                return true;

            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Opens a page, file or program with the system's default handler; false when that fails.
        /// </summary>
        public static bool OpenDocumentOnSystem(string page)
        {
            try
            {
                System.Diagnostics.Process.Start(page);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// True for a dotted IPv4 address of four numbers ("192.168.0.1"), not for a host name.
        /// </summary>
        public static bool ValidateIPv4(string ipString)
        {
            if (string.IsNullOrWhiteSpace(ipString) || ipString.Split('.').Length != 4)
            {
                return false;
            }
            return IPAddress.TryParse(ipString, out var address) && address.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// The host's link as CreateLinkToOpenSite builds it, with the Nginx ports for a host that
        /// Nginx serves.
        /// </summary>
        public static string CreateLinkToOpenSite(int defapacheport, int defsslport, string servername, bool isSsl, string hostport, bool isNginx, int nginxport, int nginxsslport)
        {
            if (isNginx)
            {
                return CreateLinkToOpenSite(nginxport, nginxsslport, servername, isSsl, hostport);
            }
            return CreateLinkToOpenSite(defapacheport, defsslport, servername, isSsl, hostport);
        }

        /// <summary>
        /// The host's address with its port always written and a closing slash, e.g.
        /// "http://site:80/", on the Nginx ports for a host that Nginx serves; the stored links of
        /// installed extras begin with it.
        /// </summary>
        public static string GetWebUrlForSingleVirtualHost(VirtualHosts host, int apacheport, int nginxport, int sslport, int nginxsslport)
        {
            int port = host.nginxserver ? (host.sslenabled ? nginxsslport : nginxport) : (host.sslenabled ? sslport : apacheport);
            return (host.sslenabled ? "https://" : "http://") + host.servername + ":" + port.ToString() + "/";
        }

        /// <summary>
        /// The host's address as the site itself stores it (no closing slash, no port when it is
        /// the standard one), on the Nginx ports only when FastCGI mode lets Nginx serve the host.
        /// </summary>
        public static string GetWebUrlForSingleVirtualHostClearPortStandard(VirtualHosts host, bool isFCGIModeEnabled, int apacheport, int nginxport, int sslport, int nginxsslport)
        {
            return CreateLinkToOpenSite(apacheport, sslport, host.servername, host.sslenabled, null, isFCGIModeEnabled && host.nginxserver, nginxport, nginxsslport);
        }

    }
}
