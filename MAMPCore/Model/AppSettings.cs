namespace MAMPCore.Model
{
    /// <summary>
    /// One configuration's settings, a row of the per-user settings database (Model.AppSettingsData).
    /// </summary>
    public class AppSettings
    {
        public int id { get; set; }
        public int apacheport { get; set; }
        public string logfilesdir { get; set; }
        public string logfilesPHP { get; set; }
        public string mysqlerrorloglocation { get; set; }
        public string dnsservicelogfile { get; set; }
        public string smtplogfile { get; set; }
        public string NginxLogFile { get; set; }
        public string logmemcache { get; set; }
        public string RedisLogFile { get; set; }
        public bool ActivateDynDNS { get; set; }
    }
}
