namespace MAMPCore.Model
{
    using System.Collections.Generic;

    public class DNSProviderController
    {
        /// <summary>
        /// The hosts that use a dynamic-DNS provider (dnsprovider other than 0), each with its provider.
        /// </summary>
        public List<VirtualHostsDNSProvidersMap> GetListOfHostsAndDNSProviders(VirtualHostController hostcontroller)
        {
            var map = new List<VirtualHostsDNSProvidersMap>();
            foreach (var host in hostcontroller.virtualHosts)
            {
                if (host.dnsprovider != 0)
                {
                    map.Add(new VirtualHostsDNSProvidersMap { iddnsprovider = host.dnsprovider, virtualhostname = host.servername });
                }
            }
            return map;
        }
    }
}
