using System.Collections.Generic;
using System.Linq;
using Infrastructure.Services;
using MAMPCore.Helpers;
using MAMPCore.Model;

namespace MAMPPRO.Utility
{
    /// <summary>
    /// Decides whether a save moved the web servers' ports, and which hosts then hold WordPress
    /// extras whose databases keep the old addresses (PostSaveModifications rewrites those).
    /// </summary>
    public class MigrateLocalDatabase
    {
        /// <summary>
        /// True when a port that the hosts' addresses are built from differs between the saved
        /// settings and the ones before the save.
        /// </summary>
        public bool ArePortsChanged(IModel data, Infrastructure.Services.Model clone)
        {
            return data.apacheport != clone.apacheport || data.NginxPort != clone.NginxPort
                || data.sslport != clone.sslport || data.NginxSSLport != clone.NginxSSLport;
        }

        /// <summary>
        /// Each host with WordPress extras that have a database, with those extras.
        /// </summary>
        public Dictionary<VirtualHosts, List<PackageInstalled>> AreWordPressExtrasInstalled(IModel data)
        {
            var hosts = new Dictionary<VirtualHosts, List<PackageInstalled>>();
            foreach (var host in VirtualHostsHelper.GetFlatVirtualHostList(data.HostsCollection, true))
            {
                var extras = host.installedPackages.Where(x => x.packagename != null && x.packagename.ToLower().Contains("wordpress")
                    && !string.IsNullOrEmpty(x.dbname)).ToList();
                if (extras.Count > 0)
                {
                    hosts[host] = extras;
                }
            }
            return hosts;
        }
    }
}
