namespace MAMPCore.Model
{
    /// <summary>
    /// The main app's settings as the services read them from the settings data file
    /// (Constants.servicesbindataAppSettings), and one configuration's row of the per-user settings
    /// database (Model.AppSettingsData).
    /// </summary>
    public class AppSettings
    {
        public int apacheport { get; set; }
        public string phpversion { get; set; }
        /// <summary>Stored in Conversions.basicconverttoenc form.</summary>
        public string mysqlpassword { get; set; }
        public int id { get; set; }
        public string logfilesdir { get; set; }
        public string logfilesPHP { get; set; }
        public string mysqlerrorloglocation { get; set; }
        public string dnsservicelogfile { get; set; }
        public string smtplogfile { get; set; }
        public string NginxLogFile { get; set; }
        public string logmemcache { get; set; }
        public string RedisLogFile { get; set; }
        public bool ActivateDynDNS { get; set; }
        public int DnsUpdateInterval { get; set; }
    }
}
