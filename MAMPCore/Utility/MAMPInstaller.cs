namespace MAMPCore.Utility
{
    using System.Collections.Generic;
    using System.Text;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// The extras installer: a PHP program (installer.php, uninstaller.php) that the app unpacks into
    /// a host's document root and runs with php.exe. It reads what to do from a configuration file
    /// beside it (installer.conf.php, uninstaller.conf.php), which this class writes: one PHP
    /// variable per value, named like the installer's fields (MAMP_EXTRA_*).
    /// </summary>
    public class MAMPInstaller
    {
        /// <summary>The uninstaller's version as the repository offers it.</summary>
        public string new_un_version { get; set; }

        /// <summary>
        /// Writes the installer's configuration: every field of the dictionary, then the site's
        /// address, document root, server name, base folder and the MySQL server (host, root's
        /// password, port) under the names the installer reads, where the fields do not set them.
        /// </summary>
        public static void CreateConfigForMAMPInstaller(string siteUrl, string basePath, string documentRoot, string confPath, string serverName,
            IDictionary<string, string> fields, string dbHost, string dbPassword, string dbPort)
        {
            var values = new Dictionary<string, string>(fields);
            AddMissing(values, "MAMP_EXTRA_SITE_ADDRESS", siteUrl);
            AddMissing(values, "MAMP_EXTRA_INSTALLATION_HOST", siteUrl);
            AddMissing(values, "MAMP_EXTRA_DOCUMENT_ROOT", documentRoot);
            AddMissing(values, "MAMP_EXTRA_SERVER_NAME", serverName);
            AddMissing(values, "MAMP_EXTRA_MAMP_PATH", basePath);
            AddMissing(values, "MAMP_EXTRA_DB_HOST", dbHost);
            AddMissing(values, "MAMP_EXTRA_DB_PORT", dbPort);
            AddMissing(values, "MAMP_EXTRA_DB_CONF_PORT", dbPort);
            AddMissing(values, "MAMP_EXTRA_DB_USERNAME", "root");
            AddMissing(values, "MAMP_EXTRA_DB_PASSWORD", dbPassword);

            var sb = new StringBuilder("<?php\r\n");
            foreach (var pair in values)
            {
                sb.Append(PhpVariable(pair.Key, PhpString(pair.Value)));
            }
            FileManager.SaveTextToFile(confPath, sb.ToString());
        }

        /// <summary>
        /// Writes the uninstaller's configuration for one installed extra: its site, the paths the
        /// installer reported (uninstallPaths is their quoted, comma-separated list), whether to
        /// delete all its files and its database, and the MySQL server.
        /// </summary>
        public static void CreateConfigForMAMPUnInstaller(string basePath, string documentRoot, string confPath, string serverName, string siteName,
            string sitePath, string uninstallPaths, bool deleteAllFiles, bool deleteDatabase, string dbHost, string dbPassword, string dbCharset,
            string dbName, string dbPort)
        {
            var sb = new StringBuilder("<?php\r\n");
            sb.Append(PhpVariable("MAMP_EXTRA_MAMP_PATH", PhpString(basePath)));
            sb.Append(PhpVariable("MAMP_EXTRA_DOCUMENT_ROOT", PhpString(documentRoot)));
            sb.Append(PhpVariable("MAMP_EXTRA_SERVER_NAME", PhpString(serverName)));
            sb.Append(PhpVariable("MAMP_EXTRA_SITE_NAME", PhpString(siteName)));
            sb.Append(PhpVariable("MAMP_EXTRA_SITE_PATH", PhpString(sitePath)));
            sb.Append(PhpVariable("MAMP_EXTRA_UNINSTALL_PATHS", "array(" + uninstallPaths + ")"));
            sb.Append(PhpVariable("MAMP_EXTRA_DELETE_ALL_FILES", deleteAllFiles ? "true" : "false"));
            sb.Append(PhpVariable("MAMP_EXTRA_DELETE_DATABASE", deleteDatabase ? "true" : "false"));
            sb.Append(PhpVariable("MAMP_EXTRA_DB_HOST", PhpString(dbHost)));
            sb.Append(PhpVariable("MAMP_EXTRA_DB_PORT", PhpString(dbPort)));
            sb.Append(PhpVariable("MAMP_EXTRA_DB_USERNAME", PhpString("root")));
            sb.Append(PhpVariable("MAMP_EXTRA_DB_PASSWORD", PhpString(dbPassword)));
            sb.Append(PhpVariable("MAMP_EXTRA_DB_CHARSET", PhpString(dbCharset)));
            sb.Append(PhpVariable("MAMP_EXTRA_DB_NAME", PhpString(dbName)));
            FileManager.SaveTextToFile(confPath, sb.ToString());
        }

        /// <summary>
        /// Keeps the version of the installer (or with uninstaller, the uninstaller) that is now in
        /// the install base, in bin\mampinstaller\installer.version (uninstaller.version).
        /// </summary>
        public void UpdateLatestVersionInDb(string version, bool uninstaller)
        {
            string folder = Settings.GetBaseMampPath() + @"bin\mampinstaller\";
            FileManager.CheckAndCreateDirectory(folder);
            FileManager.SaveTextToFile(folder + (uninstaller ? "uninstaller.version" : "installer.version"), version ?? string.Empty);
        }

        private static void AddMissing(IDictionary<string, string> values, string key, string value)
        {
            if (!values.ContainsKey(key))
            {
                values.Add(key, value);
            }
        }

        private static string PhpVariable(string name, string phpValue)
        {
            return "$" + name + " = " + phpValue + ";\r\n";
        }

        /// <summary>A PHP single-quoted string: backslashes and quotes escaped.</summary>
        private static string PhpString(string value)
        {
            return "'" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'") + "'";
        }
    }
}
