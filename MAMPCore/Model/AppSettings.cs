namespace MAMPCore.Model
{
    /// <summary>
    /// The main app's settings as the services read them from the settings data file
    /// (Constants.servicesbindataAppSettings).
    /// </summary>
    public class AppSettings
    {
        public int apacheport { get; set; }
        public string phpversion { get; set; }
        /// <summary>Stored in Conversions.basicconverttoenc form.</summary>
        public string mysqlpassword { get; set; }
        /// <summary>The dynamic-DNS service's log file and update interval (the nginx service logs them).</summary>
        public string dnsservicelogfile { get; set; }
        public int DnsUpdateInterval { get; set; }
    }
}
