namespace MAMPCore.Model
{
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
        public string GUID { get; set; }
        public string cloudFileId { get; set; }
        public string cloudFileRev { get; set; }
    }
}
