using System;
using System.Collections.Generic;
using System.Linq;
using MAMPCore.Model;
using MAMPCore.Utility;

namespace ZENVOFEN.Utility
{
    /// <summary>
    /// Before the servers start: checks that each port they will listen on is free, the ports of
    /// Apache (with SSL and the hosts' own ports), MySQL, and of the SMTP relay, memcached, nginx
    /// and Redis when they are switched on. The first port in use is reported to the failed
    /// handler with its program's name; when all are free the OK handler runs.
    /// </summary>
    public class CheckAllPorts
    {
        private readonly NetworkHelper.HandleRequest okHandler;
        private readonly NetworkHelper.HandleError failedHandler;
        private readonly List<Tuple<string, int>> ports = new List<Tuple<string, int>>();

        public CheckAllPorts(VirtualHostController hostController, NetworkHelper.HandleRequest okHandler, NetworkHelper.HandleError failedHandler,
            int apacheport, int mysqlport, int sslport, int smtpport, bool isSMTPEnabled, bool memcachedEnabled, int memcachePort,
            bool nginxEnabled, int nginxPort, int nginxSSLport, bool redisEnabled, int redisPort)
        {
            this.okHandler = okHandler;
            this.failedHandler = failedHandler;
            ports.Add(Tuple.Create("Apache", apacheport));
            ports.Add(Tuple.Create("Apache SSL", sslport));
            foreach (VirtualHosts host in hostController?.virtualHosts ?? new List<VirtualHosts>())
            {
                if (int.TryParse(host.ipport, out int hostport) && !host.nginxserver)
                {
                    ports.Add(Tuple.Create("Apache", hostport));
                }
            }
            ports.Add(Tuple.Create("MySQL", mysqlport));
            if (isSMTPEnabled)
            {
                ports.Add(Tuple.Create("SMTP", smtpport));
            }
            if (memcachedEnabled)
            {
                ports.Add(Tuple.Create("Memcached", memcachePort));
            }
            if (nginxEnabled)
            {
                ports.Add(Tuple.Create("Nginx", nginxPort));
                ports.Add(Tuple.Create("Nginx SSL", nginxSSLport));
            }
            if (redisEnabled)
            {
                ports.Add(Tuple.Create("Redis", redisPort));
            }
        }

        public void StartCheckingPorts()
        {
            foreach (var port in ports.Where(p => p.Item2 > 0).GroupBy(p => p.Item2).Select(g => g.First()))
            {
                if (!NetworkHelper.IsPortAvailable(port.Item2))
                {
                    failedHandler?.Invoke(port.Item1, port.Item2);
                    return;
                }
            }
            okHandler?.Invoke();
        }
    }
}
