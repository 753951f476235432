namespace MAMPCore.Model
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// One virtual host, as the hosts data file (Constants.servicesbindataHostsCollection) carries it.
    /// </summary>
    public class VirtualHosts
    {
        public int id { get; set; }
        public string servername { get; set; }
        public string documentroot { get; set; }
        public string phpversion { get; set; }
        /// <summary>Whether the host is published through Bonjour.</summary>
        public bool bonjour { get; set; }

        /// <summary>The dynamic-DNS provider that keeps the host's record (DNSProviders.id); 0 for none.</summary>
        public int dnsprovider { get; set; }

        // The group tree and the remote account's MySQL server (as the model's issue adds them).
        public int GroupType { get; set; }
        public string GUID { get; set; }
        public string ParentGUID { get; set; }
        public string remoteMySQLDBhost { get; set; }
        public string remoteMySQLDBname { get; set; }
        public string remoteMySqlPassword { get; set; }
        public string remoteMySqlUsername { get; set; }
        public ObservableCollection<VirtualHosts> Children { get; set; } = new ObservableCollection<VirtualHosts>();
    }
}
