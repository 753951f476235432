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
        /// <summary>
        /// Unlike the two pid paths above, this is a folder, so a file name has to be appended.
        /// </summary>
        public const string mysqlprocesspidpath = @"db\mysql\";
        public const string mainconfPath = @"conf\";
        public const string mysqlconfpath = @"conf\mysql\my.ini";
        public const string mainlogsPath = @"logs\";

        // Per-user settings database, under Settings.GetCurrentUserMAMPFolder().
        public const string pathtoCurrentUserSqlLiteDb = @"db\settings.sqlite";

        // Logging switches: a file of this name in the base folder, or this command-line argument.
        public const string fileUseDirectLog = "usedirectlog.txt";
        /// <summary>
        /// Compared as given, including the leading slash.
        /// </summary>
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
        /// <summary>
        /// Same spelling as ServiceControllerStatus.Running and .Stopped, so they match that enum's
        /// ToString().
        /// </summary>
        public const string serviceStatusRunning = "Running";
        public const string serviceStatusStopped = "Stopped";
        /// <summary>
        /// No unit is given here; check how callers use it before changing it.
        /// </summary>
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
        /// <summary>
        /// Same text as serviceStatusRunning, but a separate constant; changing one leaves the
        /// other as is.
        /// </summary>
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

        // The main app (012).
        public const string mampProLogFile = "mamppro.log";
        public const string registryMAMPPathKey = "MAMPPath";
        public const string registryLanguage = "Language";
        public const string registryNotMaximized = "NotMaximized";
        public const string registryWindowHeight = "WindowHeight";
        public const string registryWindowLeft = "WindowLeft";
        public const string registryWindowTop = "WindowTop";
        public const string registryWindowWidth = "WindowWidth";
        /// <summary>
        /// Both switches include the leading slash, like commandLineDebug.
        /// </summary>
        public const string commandLineBlockTray = "/blocktray";
        public const string commandLineLauncherStd = "/launcherstart";
        public const string fileBlockTrayApp = "blocktray.txt";
        public const string fileServicesStart = "servicesstart.txt";
        public const string fileServicesUseFileCache = "usefilecache.txt";
        public const string filePreserveRemoteTempFolders = "preserveremotetemp.txt";
        /// <summary>
        /// Kept in the same folder as the services' data files.
        /// </summary>
        public const string servicestokendropbox = @"bin\servicesdata\dropboxtoken.bin";
        public const string sslrequest = "sslrequest.cnf";
        /// <summary>
        /// The leading backslash means this must be appended to a folder path by plain
        /// concatenation. Path.Combine would return it on its own as a rooted path.
        /// </summary>
        public const string hostsfilelocation = @"\drivers\etc\hosts";
        /// <summary>
        /// The only absolute path here; all the others are relative to the base folder.
        /// </summary>
        public const string MAMPDefaultpath = @"C:\MAMP\";
        public const string ApacheExePath = @"bin\apache\bin\httpd.exe";
        /// <summary>
        /// Fixed ids for the trash and inactive groups of hosts, so they are the same on every
        /// machine. The two differ only in the last digit.
        /// </summary>
        public const string GUIDTrashHosts = "00000000-0000-0000-0000-000000000001";
        public const string GUIDInactiveHosts = "00000000-0000-0000-0000-000000000002";
        public const string strcommandMoveHost = "MoveHost";
        public const string ScrapPadDataFileName = "scrappad.txt";
        public const string SerialDataForMain = "main";

        // Names of the stack's programs: log viewer captions, bin\ folders.
        public const string APP_APACHE = "apache";
        public const string APP_NGINX = "nginx";
        public const string APP_MYSQL = "mysql";
        /// <summary>
        /// Folder names for each MySQL version, kept apart from the plain mysql one.
        /// </summary>
        public const string APP_MYSQL56 = "mysql56";
        public const string APP_MYSQL57 = "mysql57";
        public const string APP_PHP = "php";
        public const string APP_SMTP = "smtp";
        public const string APP_DNSSERVICE = "dnsservice";
        public const string serverNameApache = "Apache";
        public const string serverNameNginx = "Nginx";
        public const string serverNameMySQL = "MySQL";
        public const string serverNameMemcached = "Memcached";
        public const string serverNameSMTP = "SMTP";
        public const string serverNameDynDNS = "DynDNS";
        public const string sectionHosts = "Hosts";
        public const string sectionPorts = "Ports";
        public const string sectionEditor = "Editor";
        public const string languagePHP = "PHP";
        public const string languagePerl = "Perl";
        public const string languagePython = "Python";
        public const string languageRuby = "Ruby";
        public const string PHPSourceBasePath = @"bin\editor\languages\php.txt";
        public const string PerlSourceBasePath = @"bin\editor\languages\perl.txt";
        public const string PythonSourceBasePath = @"bin\editor\languages\python.txt";
        public const string RubySourceBasePath = @"bin\editor\languages\ruby.txt";
        public const string HTMLSourceBasePath = @"bin\editor\languages\html.txt";
        public const string JavascriptSourceBasePath = @"bin\editor\languages\javascript.txt";
        /// <summary>
        /// Spelled exactly as PHP's predefined error constants.
        /// </summary>
        public const string PhpError_E_ALL = "E_ALL";
        public const string PhpError_E_ERROR = "E_ERROR";
        public const string PhpError_E_WARNING = "E_WARNING";
        public const string PhpError_E_PARSE = "E_PARSE";
        public const string PhpError_E_NOTICE = "E_NOTICE";
        public const string PhpError_E_CORE_ERROR = "E_CORE_ERROR";
        public const string PhpError_E_CORE_WARNING = "E_CORE_WARNING";
        public const string PhpError_E_COMPILE_ERROR = "E_COMPILE_ERROR";
        public const string PhpError_E_COMPILE_WARNING = "E_COMPILE_WARNING";
        public const string PhpError_E_USER_ERROR = "E_USER_ERROR";
        public const string PhpError_E_USER_WARNING = "E_USER_WARNING";
        public const string PhpError_E_USER_NOTICE = "E_USER_NOTICE";
        public const string PhpError_E_STRICT = "E_STRICT";
        public const string PhpError_E_RECOVERABLE_ERROR = "E_RECOVERABLE_ERROR";

        // MySQL: version marker files of a data folder, and the tool commands ({0} password, {1} port).
        public const string MySQLDBVersionFileName = @"\mysqlversion.txt";
        public const string MySQLDBVersionFileNameSimple = "mysqlversion.txt";
        public const string MySQLVersion56 = "5.6";
        public const string MySQLVersion57 = "5.7";
        /// <summary>
        /// Used with String.Format. The password must follow -p with no space, because the mysql
        /// tools read "-p" alone as a request to prompt. For example, "secret" and 3306 give "-u
        /// root -psecret --port=3306 --all-databases --check".
        /// </summary>
        public const string mysqlCmdCheckMysqlCommand = "-u root -p{0} --port={1} --all-databases --check";
        public const string mysqlCmdRepairMysqlCommand = "-u root -p{0} --port={1} --all-databases --auto-repair";
        public const string mysqlCmdUpgradeMysqlCommand = "-u root -p{0} --port={1} --force";

        // Extras (packages installed into a host): the installer app in the host's folder and the repository.
        public const string mampinstaller_app = "mampinstaller";
        public const string mamp_installer = "installer.php";
        public const string mamp_uninstaller = "uninstaller.php";
        public const string mamp_uninstallerconf = "uninstaller.conf.php";
        public const string mampinstallerconf = "installer.conf.php";
        public const string mamppackagefilename = "package.zip";
        public const string mamppackagemanifestfile = "manifest.json";
        public const string cachefolder = "cache";
        public const string mampinstaller_file_cache_path = @"bin\mampinstaller\cache\";
        public const string mamppackinstaller_file_path = @"bin\mampinstaller\mampinstaller.zip";
        /// <summary>
        /// Written with a forward slash, unlike the local Windows paths around it.
        /// </summary>
        public const string mamppackinstaller_path_toinstallerfile = "installer/mampinstaller.zip";
        public const string mamprepository_server = "https://{0}." + mampdownloadsite + "/";
        /// <summary>
        /// {0} is filled in by the caller; the result is relative to a repository server URL.
        /// </summary>
        public const string mamprepository_url = "repository/{0}/repository.json";
        public const string mamprepositoryTestExtras_url = "repository/{0}/repository-test.json";
        public const string mamprepository_resources_icons = "{0}resources/icons/{1}";
        public const string mamprepository_resources_packages = "{0}resources/packages/{1}";
        public const string versionFallbackTo = "5.0";
        /// <summary>
        /// The 64 and -test variants differ only in the file name; {0} is filled in the same way in
        /// all four.
        /// </summary>
        public const string phpRepositoryList = "https://" + mampdownloadsite + "/php/{0}/phpversions.json";
        public const string phpRepositoryList64 = "https://" + mampdownloadsite + "/php/{0}/phpversions64.json";
        public const string phpRepositoryListTest = "https://" + mampdownloadsite + "/php/{0}/phpversions-test.json";
        public const string phpRepositoryList64Test = "https://" + mampdownloadsite + "/php/{0}/phpversions64-test.json";
        public const string mamp_latest = "https://" + mampdownloadsite + "/latest/latest.json";
        public const string mamp_latest_beta = "https://" + mampdownloadsite + "/latest/latest-beta.json";
        public const string urlMampDownloads = "https://" + mampdownloadsite + "/downloads/";
        public const string browserWhatsNew = "https://" + mampdownloadsite + "/whatsnew/";
        public const string MAMPWebStartAppMetaDataFile = "metadata.json";
        public const string MAMPWebStartAppHomeJson = "home.json";
        /// <summary>
        /// A %%NAME%% marker, in the same style as the remote script placeholders below.
        /// </summary>
        public const string MAMP_VERSION_MAMP = "%%MAMP_VERSION%%";

        // Remote publish: the script set, its placeholders and the files of a host's remote folder.
        public const string urlRemoteScriptsEncrypted = "https://" + mampdownloadsite + "/remote/{0}/scripts-win.encryptedzip";
        public const string RemoteParametersException = "Remote parameters are missing.";
        /// <summary>
        /// Markers inside the script set, matched as literal text including the percent signs.
        /// </summary>
        public const string remoteKEY_DB_NAME = "%%DB_NAME%%";
        public const string remoteKEY_DB_USERNAME = "%%DB_USERNAME%%";
        public const string remoteKEY_DB_PASSWORD = "%%DB_PASSWORD%%";
        public const string remoteKEY_DB_SERVERNAME = "%%DB_SERVERNAME%%";
        public const string remoteKEY_REMOTE_SCRIPT_DIR_URL = "%%REMOTE_SCRIPT_DIR_URL%%";
        public const string remoteKEY_REQUIREMENT_TYPE = "%%REQUIREMENT_TYPE%%";
        public const string remoteKEY_REQUIREMENT_HAS_DATABASE = "%%REQUIREMENT_HAS_DATABASE%%";
        public const string remoteKEY_REQUIREMENT_DISK_NEDDED_UPLOAD = "%%REQUIREMENT_DISK_NEEDED_UPLOAD%%";
        public const string remoteKEY_REQUIREMENT_LOCAL_SERVER_TYPE = "%%REQUIREMENT_LOCAL_SERVER_TYPE%%";
        public const string remoteKEY_REQUIREMENT_MIN_PHP_VERSION = "%%REQUIREMENT_MIN_PHP_VERSION%%";

        // Cloud sync: the files of a host in its cloud folder; backups of resources.
        public const string CloudSettingsFile = "settings.json";
        public const string CloudVersionFile = "version.json";
        public const string CloudDatabasesFile = "databases.sql";
        /// <summary>
        /// Same file name as resourcesArchiveFileName, but a separate constant; keep the two in
        /// step by hand.
        /// </summary>
        public const string CloudDatabasesZipFile = "databases.zip";
        /// <summary>
        /// Folder names ending in a backslash, meant to be appended to a parent folder.
        /// </summary>
        public const string resourcescontents = @"contents\";
        public const string resourcesmysqlpath = @"mysql\";
        public const string resourcesvhpath = @"hosts\";
        public const string resourcesArchiveFileName = "databases.zip";
        public const string resourcesVHSettingsFile = "hosts.json";
    }
}
