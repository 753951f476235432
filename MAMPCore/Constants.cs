namespace MAMPCore
{
    /// <summary>
    /// Names and paths shared by the suite's programs. Paths are relative to the install base
    /// (Settings.GetBaseMampPath()) unless a caller roots them elsewhere; folders end in a backslash.
    /// </summary>
    public static class Constants
    {
        // Process names, as Process.GetProcessesByName sees them (no extension).
        public const string PROC_APACHE = "httpd";
        public const string PROC_NGINX = "nginx";
        public const string PROC_MYSQL = "mysqld";
        public const string PROC_PHP_CGI = "php-cgi";

        // The suite's own programs.
        public const string appName = "MAMP";
        public const string appNamePRO = "MAMPPRO";
        public const string appSysTray = "MibeBex";
        public const string appServprocManagment = "servprocManagment";

        // Pid files and configuration.
        public const string apacheprocesspidpath = @"bin\apache\logs\httpd.pid";
        public const string NginxProcessPidPath = @"bin\nginx\logs\nginx.pid";
        public const string mysqlprocesspidpath = @"db\mysql\";
        public const string mainconfPath = @"conf\";
        public const string mysqlconfpath = @"conf\mysql\my.ini";
        public const string mainlogsPath = @"logs\";

        // Per-user settings database, under Settings.GetCurrentUserMAMPFolder().
        public const string pathtoCurrentUserSqlLiteDb = @"db\settings.sqlite";

        // Logging switches: a file of this name in the base folder, or this command-line argument.
        public const string fileUseDirectLog = "usedirectlog.txt";
        public const string commandLineDebug = "/debug";

        // Registry.
        public const string registrySoftwareBranch = "SOFTWARE";
        public const string companyName = "Calmero";
        public const string registryCurrentUser = "HKEY_CURRENT_USER";
        public const string registryIsPro = "IsPro";

        // Windows services.
        public const string apacheservicename = "MAMPApache";
        public const string mysqlservicename = "MAMPMySQL";
        public const string servicenamemamppro = "MAMPPROService";
        public const string serviceNameMampDNS = "MAMPDNSService";
        public const string servicenameemailrelay = "MAMPEmailRelay";
        public const string serviceStatusRunning = "Running";
        public const string serviceStatusStopped = "Stopped";
        public const int serviceruntimeout = 30;

        // Host pinged to tell whether the internet is reachable.
        public const string mampdownloadsite = "localhost";

        // Checking and clearing the stack (001, 015): config paths, web-server names, the other
        // Windows services and the suite's other programs by process name.
        public const string apacheconfpath = @"conf\apache\httpd.conf";
        public const string phpoptionalfolder = @"bin\php\";
        public const string apache_app = "apache";
        public const string nginx_app = "nginx";
        public const string servicenamenginx = "MAMPPRO-NGINX";
        public const string serviceNameMemcached = "MAMPMemcached";
        public const string serviceNameRedis = "MAMPRedis";
        public const string appNamePRO4 = "MAMPPRO4";
        public const string MAMPDNSServiceExecutable = "MAMPDNSService";
        public const string MAMPPROServiceExecutable = "MAMPPROService";
        public const string MAMPMemcachedExecutable = "MAMPMemcached";
        public const string MemcachedExecutable = "memcached";
        public const string MAMPNGINXExecutable = "MAMPNGINX";
        // Help page on the cloud settings, opened from the cloud view.
        public const string MAMPROCloudLearnMore = "https://documentation.vendor.example/en/pro-windows/cloud/";
        // 006's service: name and description, the event log it watches and the sources it
        // mirrors (compared lowercased), and its named pipes.
        public const string mampproservicefullname = "MAMP PRO Service";
        public const string mampproservicedescription = "Publishes MAMP PRO virtual hosts through Bonjour and checks the access rights of their folders.";
        public const string eventLog_Application = "Application";
        public const string mysql_app = "mysql";
        public const string eventLog_apacheservice = "apache service";
        public const string NamedPipeMAMPRO = "MAMPPROState";
        public const string NamedPipeMAMPRODNS = "MAMPPROCommand";
        public const string NamedPipeMAMPRO_DNSService = "DNSService";
        public const string NamedPipeMAMPRO_SMTPService = "SMTPService";
        public const string NamedPipeMAMPRO_StateRunning = "Running";

        // Data files the main app writes for the services, encoded with Conversions.basicconverttoencfile.
        public const string servicesbindataAppSettings = @"bin\servicesdata\appsettings.bin";
        public const string servicesbindataHostsCollection = @"bin\servicesdata\hosts.bin";
        public const string servicesbindataDNSProviders = @"bin\servicesdata\dnsproviders.bin";
        public const string servicesbindataPublicIp = @"bin\servicesdata\publicip.bin";

        // Per-user registry value (under Settings.GetRegistryPathForMamp()) naming the active
        // configuration, a Settings.Configurations value.
        public const string registryActiveConfiguration = "ActiveConfiguration";
        // 005's nginx service: its log file under the base folder's logs\.
        public const string nginxServiceLogFile = "nginxservice.log";
        // The dynamic-DNS service (004): display name and description.
        public const string mampServiceDNSfullname = "MAMP PRO DNS Service";
        public const string mampServiceDNSDescription = "Keeps the dynamic DNS records of MAMP PRO virtual hosts at the machine's public IP address.";
    }
}
