namespace MAMPCore
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using MAMPCore.Model;
    using MAMPCore.Settings.Manager;
    using MAMPCore.Utility;

    /// <summary>
    /// Writes the stack's configuration from the active configuration's settings and hosts:
    /// Apache's httpd.conf with the virtual hosts, php.ini for each PHP version, MySQL's my.ini and
    /// nginx.conf, each from its template (ConfManager) to where the programs and services read it.
    /// </summary>
    public class ConfiguratorFour
    {
        /// <summary>
        /// The folder of conf\ below the install base: none, conf\ sits in the base folder itself.
        /// </summary>
        public static string pathToPublicDir = string.Empty;

        private const int firstNginxPHPPort = 9100;

        private readonly string publicFolder;
        private readonly bool readSettings;
        private readonly uint configurationId;
        private readonly bool hidePHPErrors;
        private readonly bool customMySQLFolders;
        private readonly string mysqlBinFolder;
        private readonly string mysqlDataFolder;

        /// <summary>The settings written from; read from the settings database when not set.</summary>
        public AppSettings AppSettings { get; set; }

        /// <summary>The hosts written from; read from the settings database (its hosts, not the hosts tree's groups) when not set.</summary>
        public List<VirtualHosts> Hosts { get; set; }

        public ConfiguratorFour(string publicFolder, bool readSettings)
            : this(publicFolder, readSettings, 0, false, false, null, null)
        {
        }

        /// <param name="publicFolder">the all-users folder, whose db\ holds MySQL's data</param>
        /// <param name="readSettings">read the settings and hosts from the settings database; else defaults and no hosts</param>
        /// <param name="configurationId">the configuration to read; 0 for the active one</param>
        /// <param name="hidePHPErrors">PHP shows no errors (its output is read by the caller)</param>
        /// <param name="customMySQLFolders">my.ini names the given MySQL bin and data folders</param>
        public ConfiguratorFour(string publicFolder, bool readSettings, uint configurationId, bool hidePHPErrors, bool customMySQLFolders,
            string mysqlBinFolder, string mysqlDataFolder)
        {
            this.publicFolder = FileManager.FixPathIfNotFinishedWithSlash(publicFolder);
            this.readSettings = readSettings;
            this.configurationId = configurationId;
            this.hidePHPErrors = hidePHPErrors;
            this.customMySQLFolders = customMySQLFolders;
            this.mysqlBinFolder = mysqlBinFolder;
            this.mysqlDataFolder = mysqlDataFolder;
        }

        public static string GetRegistryPathForMamp()
        {
            return Settings.Settings.GetRegistryPathForMamp();
        }

        /// <summary>
        /// Writes every configuration file: httpd.conf, php.ini of each installed PHP version,
        /// my.ini and nginx.conf.
        /// </summary>
        public void LoadAppPredefineds()
        {
            LoadSettings();
            WriteApacheConfiguration();
            foreach (string version in PHPSettings.InitPhpSettings())
            {
                UpdatePHPConfigFileForSinglePHPVersion(Constants.APP_PHP, version, default(KeyValuePair<double, string>), version);
            }
            UpdateMySQLConfigFileForSingleMySQLVersion(Constants.APP_MYSQL, Constants.APP_MYSQL);
            WriteNginxConfiguration();
        }

        /// <summary>
        /// Writes httpd.conf: ports, PHP module and PHPIniDir of the default PHP version, logs and
        /// a VirtualHost for each host that Apache serves (and one on the SSL port for SSL hosts).
        /// </summary>
        public void WriteApacheConfiguration()
        {
            LoadSettings();
            string baseSlash = FileManager.ChangeBackSlashToSlash(Settings.Settings.GetBaseMampPath());
            string phpVersion = DefaultPHPVersion();
            string major = phpVersion.Split('.')[0];
            string module = major.CompareTo("8") >= 0 ? "php" : "php" + major;
            string text = ConfManager.GetConfigurationTextForApp(Constants.APP_APACHE, null)
                .Replace("MAMPPRO_apacheport_MAMPPRO", ApachePort().ToString())
                .Replace("MAMPPRO_serverroot_MAMPPRO", baseSlash + "bin/apache")
                .Replace("MAMPPRO_phpmodulename_MAMPPRO", module + "_module")
                .Replace("MAMPPRO_phpmodule_MAMPPRO", baseSlash + "bin/php/php" + phpVersion + "/" + module + "apache2_4.dll")
                .Replace("MAMPPRO_phpinidir_MAMPPRO", baseSlash + "conf/php" + phpVersion)
                .Replace("MAMPPRO_logsdir_MAMPPRO", baseSlash + "logs")
                .Replace("MAMPPRO_virtualhosts_MAMPPRO", GetVirtualHostsSection());
            Save(ConfManager.GetConfSavePathForApp(Constants.APP_APACHE, null, null), text);
        }

        /// <summary>
        /// Writes php.ini of one PHP version (php{version}{suffix}.ini in the all-users conf
        /// folder when a suffix is given) with the settings' error options.
        /// </summary>
        public void UpdatePHPConfigFileForSinglePHPVersion(string app, string version, KeyValuePair<double, string> phpVersion, string phpVersionName, string suffix = null)
        {
            LoadSettings();
            string baseSlash = FileManager.ChangeBackSlashToSlash(Settings.Settings.GetBaseMampPath());
            string errorLog = string.IsNullOrEmpty(AppSettings.logfilesPHP) ? baseSlash + "logs/php_error.log" : FileManager.ChangeBackSlashToSlash(AppSettings.logfilesPHP);
            string text = ConfManager.GetConfigurationTextForApp(app, version)
                .Replace("MAMPPRO_errorreporting_MAMPPRO", PHPErrorReporting())
                .Replace("MAMPPRO_displayerrors_MAMPPRO", OnOff(AppSettings.PHPDisplayTo && !hidePHPErrors))
                .Replace("MAMPPRO_startuperrors_MAMPPRO", OnOff(AppSettings.PhpErrorLog_startuperrors && !hidePHPErrors))
                .Replace("MAMPPRO_logerrors_MAMPPRO", OnOff(AppSettings.PHPLogTo))
                .Replace("MAMPPRO_errorlog_MAMPPRO", errorLog)
                .Replace("MAMPPRO_extensiondir_MAMPPRO", baseSlash + "bin/php/php" + version + "/ext")
                .Replace("MAMPPRO_smtpport_MAMPPRO", (AppSettings.smtpRelayPort > 0 ? AppSettings.smtpRelayPort : 25).ToString());
            Save(ConfManager.GetConfSavePathForApp(app, version, suffix), text);
        }

        /// <summary>
        /// Writes my.ini of a MySQL version (conf\{targetApp}\my.ini) from the template of
        /// templateApp: the settings' port, the version's folder and its data folder under the
        /// all-users db\ folder, or the folders given to the constructor.
        /// </summary>
        public void UpdateMySQLConfigFileForSingleMySQLVersion(string templateApp, string targetApp)
        {
            LoadSettings();
            string baseDir = customMySQLFolders
                ? Regex.Replace(mysqlBinFolder, @"bin/?$", string.Empty)
                : FileManager.ChangeBackSlashToSlash(Settings.Settings.GetBaseMampPath() + @"bin\" + targetApp + @"\");
            string dataDir = customMySQLFolders
                ? FileManager.ChangeBackSlashToSlash(FileManager.FixPathIfNotFinishedWithSlash(mysqlDataFolder))
                : FileManager.ChangeBackSlashToSlash(publicFolder + @"db\" + targetApp + @"\");
            string errorLog = string.IsNullOrEmpty(AppSettings.mysqlerrorloglocation)
                ? Settings.Settings.GetBaseMampPath() + @"logs\mysql_error.log" : AppSettings.mysqlerrorloglocation;
            string text = ConfManager.GetConfigurationTextForApp(templateApp, null)
                .Replace("MAMPPRO_mysqlport_MAMPPRO", (AppSettings.mysqlport > 0 ? AppSettings.mysqlport : 3306).ToString())
                .Replace("MAMPPRO_mysqlbasedir_MAMPPRO", baseDir)
                .Replace("MAMPPRO_mysqldatadir_MAMPPRO", dataDir)
                .Replace("MAMPPRO_mysqlerrorlog_MAMPPRO", FileManager.ChangeBackSlashToSlash(errorLog));
            Save(ConfManager.GetConfSavePathForApp(targetApp, null, null), text);
        }

        /// <summary>
        /// Writes conf\nginx\nginx.conf, which the nginx service starts nginx with: a server for
        /// each nginx host, passing PHP to the port of its PHP version (PHPSettings.GetNginxPortConfigurations).
        /// </summary>
        public void WriteNginxConfiguration()
        {
            LoadSettings();
            var controller = new VirtualHostController(false) { virtualHosts = Hosts };
            var configurator = new NginxConfigurator(AppSettings, controller, Settings.Settings.GetBaseMampPath(), false, false,
                PHPSettings.InitPhpSettings(), AppSettings.phpversion, VirtualHostController.GetLocalHostDocumentRoot(Hosts),
                PHPSettings.GetNginxPortConfigurations(firstNginxPHPPort, controller, AppSettings));
            string text = configurator.GenerateHostsSection(ConfManager.GetConfigurationTextForApp(Constants.APP_NGINX, null));
            Save(ConfManager.GetConfSavePathForApp(Constants.APP_NGINX, null, null), text);
        }

        private string GetVirtualHostsSection()
        {
            var sb = new StringBuilder();
            List<VirtualHosts> apacheHosts = Hosts.Where(h => !h.nginxserver).ToList();
            if (AppSettings.sslport > 0 && apacheHosts.Any(h => h.sslenabled))
            {
                sb.AppendLine("Listen " + AppSettings.sslport);
            }
            foreach (VirtualHosts host in apacheHosts)
            {
                AppendVirtualHost(sb, host, ApachePort(), false);
                if (host.sslenabled && AppSettings.sslport > 0)
                {
                    AppendVirtualHost(sb, host, AppSettings.sslport, true);
                }
            }
            return sb.ToString();
        }

        private static void AppendVirtualHost(StringBuilder sb, VirtualHosts host, int port, bool ssl)
        {
            string root = FileManager.ChangeBackSlashToSlash(host.documentroot ?? string.Empty);
            sb.AppendLine("<VirtualHost " + (string.IsNullOrEmpty(host.hostip) ? "*" : host.hostip) + ":" + port + ">");
            sb.AppendLine("    ServerName " + host.servername);
            if (host.VirtualHostServerAliases != null && host.VirtualHostServerAliases.Count > 0)
            {
                sb.AppendLine("    ServerAlias " + string.Join(" ", host.VirtualHostServerAliases.Select(a => a.serveralias)));
            }
            sb.AppendLine("    DocumentRoot \"" + root + "\"");
            if (ssl)
            {
                sb.AppendLine("    SSLEngine on");
                sb.AppendLine("    SSLCertificateFile \"" + FileManager.ChangeBackSlashToSlash(host.certificatefilename ?? string.Empty) + "\"");
                sb.AppendLine("    SSLCertificateKeyFile \"" + FileManager.ChangeBackSlashToSlash(host.certificatekeyfilename ?? string.Empty) + "\"");
            }
            sb.AppendLine("    <Directory \"" + root + "\">");
            sb.AppendLine("        Options Indexes FollowSymLinks");
            sb.AppendLine("        AllowOverride All");
            sb.AppendLine("        Require all granted");
            sb.AppendLine("    </Directory>");
            sb.AppendLine("</VirtualHost>");
        }

        /// <summary>
        /// E_ALL when all errors and warnings are chosen, else the chosen kinds joined.
        /// </summary>
        private string PHPErrorReporting()
        {
            if (AppSettings.PHPAllErrorsAndWarnings)
            {
                return Constants.PhpError_E_ALL;
            }
            var kinds = new List<string> { Constants.PhpError_E_ERROR };
            if (AppSettings.PHPDispalyWarnings)
            {
                kinds.Add(Constants.PhpError_E_WARNING);
            }
            if (AppSettings.PHPDispalyNoticies)
            {
                kinds.Add(Constants.PhpError_E_NOTICE);
            }
            if (AppSettings.PHPDispalyOther && !string.IsNullOrWhiteSpace(AppSettings.PHPEnterOther))
            {
                kinds.Add(AppSettings.PHPEnterOther.Trim());
            }
            return string.Join(" | ", kinds);
        }

        private static string OnOff(bool on)
        {
            return on ? "On" : "Off";
        }

        private int ApachePort()
        {
            return AppSettings.apacheport > 0 ? AppSettings.apacheport : 80;
        }

        /// <summary>
        /// The settings' PHP version, else the newest installed one.
        /// </summary>
        private string DefaultPHPVersion()
        {
            if (!string.IsNullOrEmpty(AppSettings.phpversion))
            {
                return AppSettings.phpversion;
            }
            return PHPSettings.InitPhpSettings().LastOrDefault() ?? string.Empty;
        }

        private void LoadSettings()
        {
            if (AppSettings != null && Hosts != null)
            {
                return;
            }
            if (!readSettings)
            {
                AppSettings = AppSettings ?? new AppSettings();
                Hosts = Hosts ?? new List<VirtualHosts>();
                return;
            }
            int id = configurationId > 0 ? (int)configurationId : Settings.Settings.GetActiveConfigurationId();
            using (var context = new Model.Model())
            {
                AppSettings = AppSettings ?? context.AppSettingsData.SingleOrDefault(a => a.id == id) ?? new AppSettings();
                if (Hosts == null)
                {
                    Hosts = context.VirtualHosts.Where(h => h.GroupType == (int)GroupType.Host).ToList();
                    ILookup<int, VirtualHostServerAlias> aliases = context.VirtualHostServerAlias.ToLookup(a => a.hostid);
                    foreach (VirtualHosts host in Hosts)
                    {
                        host.VirtualHostServerAliases = aliases[host.id].ToList();
                    }
                }
            }
        }

        private static void Save(string file, string text)
        {
            FileManager.CheckAndCreateDirectory(FileManager.GetDirectoryPathFromFileNamePath(file));
            FileManager.SaveTextToFile(file, FileManager.CleanConfigFileTextFromExccess(text));
        }
    }
}
