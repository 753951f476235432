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
        /// <summary>
        /// NginxConfigurator listens on port 80 when this is 0 or less.
        /// </summary>
        public int NginxPort { get; set; }
        /// <summary>
        /// NginxConfigurator writes the SSL servers only when this is above 0. At 0 or less, hosts
        /// with sslenabled get a plain server only.
        /// </summary>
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
        /// <summary>
        /// Kept as text, unlike smtpRelayPort and the other ports.
        /// </summary>
        public string smtpport { get; set; }
        public int smtpRelayPort { get; set; }
        public string smtpusername { get; set; }
        public int sslport { get; set; }
        public bool StartWhenMAMPStart { get; set; }
        public bool SystemStartApacheMySQL { get; set; }

        // The main window's other settings, as its saved copy reads them and SaveAppData writes
        // them: start and stop, hosts defaults, warnings, editor, default programs, cloud, Redis.
        public int memcacheMemoryType { get; set; }
        public int memcacheLogType { get; set; }
        public bool NginxRelayProxy { get; set; }
        public string DocumentRoot { get; set; }
        public bool StopWhenMAMPStop { get; set; }
        public bool OpenStartPageOnMAMPStart { get; set; }
        public bool TrayStartOnSystemStart { get; set; }
        public string StartPageForMAMP { get; set; }
        public string servername { get; set; }
        public string serveradmin { get; set; }
        public bool localmysqlonly { get; set; }
        public int PHPCacheID { get; set; }
        public int PHPVersionID { get; set; }
        public int DnsStartType { get; set; }
        public bool smtpssl { get; set; }
        public bool AskToUpdate { get; set; }
        public bool IsXDebugEnabled { get; set; }
        public bool InvalidDocumentRoot { get; set; }
        public bool InvalidIPAddress { get; set; }
        public bool IgnoreMAMPServers { get; set; }
        public bool WarningTemplateEdit { get; set; }
        public int ServiceRunId { get; set; }
        public int ServiceProcessType { get; set; }
        public bool ActivateApache { get; set; }
        public bool ActivateMySQL { get; set; }
        public bool ActivateCloud { get; set; }
        public int MySQLDBVersion { get; set; }
        public bool EditorSaveAuto { get; set; }
        public bool EditorShowInv { get; set; }
        public bool EditorLineNum { get; set; }
        public bool EditorMatchBrac { get; set; }
        public bool EditorCodeFold { get; set; }
        public bool EditorPageGuide { get; set; }
        public int EditorPageGuideColumn { get; set; }
        public int EditorTabWidth { get; set; }
        public int EditorIndentWidth { get; set; }
        public bool EditorIdentSpaces { get; set; }
        public bool EditorTabStops { get; set; }
        public bool EditorIndentNewLinesSame { get; set; }
        public bool EditorWrapLine { get; set; }
        public bool EditorHighlightCurrentLine { get; set; }
        public bool EditorEnableRectangularSelection { get; set; }
        public bool EditorEnableTextDragDrop { get; set; }
        public int EditorOpenIndex { get; set; }
        public string EditorOpenIndexFileNames { get; set; }
        public bool CreateIndexFileRoot { get; set; }
        public bool PythonPathEnabled { get; set; }
        public bool PerlPathEnabled { get; set; }
        public bool RubyPathEnabled { get; set; }
        public string DefTextApp { get; set; }
        public string DefTextAppPath { get; set; }
        public string DefImageApp { get; set; }
        public string DefImageAppPath { get; set; }
        public string DefPDFApp { get; set; }
        public string DefPDFAppPath { get; set; }
        public string DefMovieApp { get; set; }
        public string DefMovieAppPath { get; set; }
        public string DefTextAppDerivedName { get; set; }
        public string DefImageAppDerivedName { get; set; }
        public string DefPDFAppDerivedName { get; set; }
        public string DefMovieAppDerivedName { get; set; }
        public bool ImagickEnabled { get; set; }
        public bool TidyEnabled { get; set; }
        public bool OAuthEnabled { get; set; }
        public bool DisableWarningGroupStart { get; set; }
        public string DropBoxToken { get; set; }
        public bool IsCloudEncrypted { get; set; }
        public string CloudEncryptionKey { get; set; }
        public bool IsCloudKeyOnDesktop { get; set; }
        public bool IsCloudPreventSleep { get; set; }
        public bool DisableCloudNewWarning { get; set; }
        public bool IsRedisEnabled { get; set; }
        public int RedisLogType { get; set; }

        /// <summary>
        /// The Apache modules of this configuration; their rows are the ApacheModule24 set, so
        /// the list itself is not a column.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public System.Collections.Generic.List<ApacheModule> ApacheModuleList { get; set; }
    }
}
