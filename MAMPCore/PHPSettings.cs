namespace MAMPCore.Utility
{
    using System.Collections.Generic;
    using System.Linq;
    using MAMPCore.Model;

    /// <summary>
    /// The PHP versions of the install.
    /// </summary>
    public class PHPSettings
    {
        /// <summary>
        /// The PHP versions installed as bin\php\php{version} folders under the base folder, lowest
        /// first, without the "php" prefix.
        /// </summary>
        public static List<string> InitPhpSettings()
        {
            return FileManager.GetPHPVersionsFromDirectoryNoPhpPrefix().OrderBy(v => v.Key).Select(v => v.Value).ToList();
        }

        /// <summary>
        /// The newest installed PHP version, when it is 5.4 or newer (key as in
        /// FileManager.GetPHPVersionsFromDirectoryNoPhpPrefix); none throws.
        /// </summary>
        public static KeyValuePair<double, string> GetLatest54PHPVersion()
        {
            return FileManager.GetPHPVersionsFromDirectoryNoPhpPrefix().Where(v => v.Key >= 5.004).OrderBy(v => v.Key).Last();
        }

        /// <summary>
        /// The hosts grouped by the PHP version they run, the settings' default version first; a
        /// host without a version runs the default one.
        /// </summary>
        public static Dictionary<string, ICollection<VirtualHosts>> GetAllHostsPerPhpVersion(VirtualHostController hostController, AppSettings appSettings)
        {
            var groups = new Dictionary<string, ICollection<VirtualHosts>>();
            groups.Add(appSettings.phpversion, new List<VirtualHosts>());
            foreach (VirtualHosts host in hostController.virtualHosts)
            {
                string version = string.IsNullOrWhiteSpace(host.phpversion) ? appSettings.phpversion : host.phpversion;
                if (!groups.ContainsKey(version))
                {
                    groups.Add(version, new List<VirtualHosts>());
                }
                groups[version].Add(host);
            }
            return groups;
        }

        /// <summary>
        /// One PHP FastCGI port per PHP version, counting up from firstPort, each with its version
        /// and the hosts that run it (nginx passes their PHP requests to that port).
        /// </summary>
        public static Dictionary<int, Dictionary<string, ICollection<VirtualHosts>>> GetNginxPortConfigurations(int firstPort, VirtualHostController hostController, AppSettings appSettings)
        {
            var ports = new Dictionary<int, Dictionary<string, ICollection<VirtualHosts>>>();
            int port = firstPort;
            foreach (var group in GetAllHostsPerPhpVersion(hostController, appSettings))
            {
                ports.Add(port++, new Dictionary<string, ICollection<VirtualHosts>> { { group.Key, group.Value } });
            }
            return ports;
        }
    }
}
