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

        // The dynamic-DNS service (004): dnsservicelogfile above (absolute, or relative to logs\), the
        // minutes between updates, and each provider's account; the passwords are stored in
        // Conversions.basicconverttoenc form.
        public int DnsUpdateInterval { get; set; }
        public string DynDNSUserName { get; set; }
        public string DynDnsPassword { get; set; }
        public string EasyDynDnsUsername { get; set; }
        public string EasyDynDnsPassword { get; set; }
        public string NoIpUsername { get; set; }
        public string NoIpPassword { get; set; }
        public string DnsOMaticUsername { get; set; }
        public string DnsOMaticPassword { get; set; }

        // The main app's other settings: ports, programs to run, PHP error options, SMTP relay.
        public bool ActivateMemcached { get; set; }
        public bool ActivateNginx { get; set; }
        public bool ActivateRedis { get; set; }
        public bool ClearLogsOnStartup { get; set; }
        public string CloudLogFile { get; set; }
        public bool IsFCGIModeEnabled { get; set; }
        public bool IsSMTPEnabled { get; set; }
        public bool IsSysPathEnabled { get; set; }
        public int memcachePort { get; set; }
        public int mysqlport { get; set; }
        public int NginxPort { get; set; }
        public int NginxSSLport { get; set; }
        public bool PHPAllErrorsAndWarnings { get; set; }
        public string phpcache { get; set; }
        public bool PHPDispalyErrors { get; set; }
        public bool PHPDispalyNoticies { get; set; }
        public bool PHPDispalyOther { get; set; }
        public bool PHPDispalyWarnings { get; set; }
        public bool PHPDisplayTo { get; set; }
        public string PHPEnterOther { get; set; }
        public bool PhpErrorLog_startuperrors { get; set; }
        public bool PHPLogTo { get; set; }
        public bool RedisCompressChecksumTurnOff { get; set; }
        public int RedisPort { get; set; }
        public bool smtpauthentication { get; set; }
        public string smtpdomain { get; set; }
        public string smtppassword { get; set; }
        public string smtpport { get; set; }
        public int smtpRelayPort { get; set; }
        public string smtpusername { get; set; }
        public int sslport { get; set; }
        public bool StartWhenMAMPStart { get; set; }
        public bool SystemStartApacheMySQL { get; set; }
    }
}
