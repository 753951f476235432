namespace MAMPCore.Model
{
    /// <summary>
    /// A dynamic-DNS provider as the providers data file (Constants.servicesbindataDNSProviders)
    /// lists it: 1 DynDNS, 2 easyDNS, 3 No-IP, 4 DNS-O-Matic.
    /// </summary>
    public class DNSProviders
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
