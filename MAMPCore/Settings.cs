/*
 * Collects the app's static lookups: folder and file paths, registry and app-config access,
 * language choice, version stamps and the settings database's required rows. Paths are built by
 * string concatenation on three roots. The first is GetBaseMampPath, the install base, which is
 * worked out anew on each call. The others are the current user's roaming application-data folder
 * and the all-users common documents folder. Folder getters end in a backslash so a file name can
 * be appended directly. Templates sit in the user's templates folder, while the live config copies
 * sit in all-users folders. Registry reads take a path starting with a hive name; writes take a
 * path relative to the hive they open.
 */
namespace MAMPCore.Settings
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using Microsoft.Win32;
    using MAMPCore.Utility;

    public class Settings
    {
        /// <summary>
        /// Set by each GetBaseMampPath call to the value that call returns, which always ends in a
        /// backslash.
        /// </summary>
        public static string mampPath;

        /// <summary>
        /// Reads from the application-level config file of the running executable
        /// (ConfigurationUserLevel.None), not a per-user one. The key must exist: an unknown key
        /// gives a null element, and reading its Value then throws.
        /// </summary>
        public static string ReadAppSetting(string appsetting)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.ToString();
            return configuration.AppSettings.Settings[appsetting].Value;
        }

        /// <summary>
        /// Updates the key when it is present and otherwise adds it. Save then writes the whole
        /// executable config file back, so the change is still there after a restart.
        /// </summary>
        public static void SaveAppSetting(string appsetting, string value)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.ToString();
            KeyValueConfigurationElement element = configuration.AppSettings.Settings[appsetting];
            if (element != null)
            {
                element.Value = value;
            }
            else
            {
                configuration.AppSettings.Settings.Add(appsetting, value);
            }
            configuration.Save();
        }

        /// <summary>
        /// Resolves the install base from the running assembly's folder on every call; it never
        /// reads back the cached mampPath.
        /// </summary>
        public static string GetBaseMampPath()
        {
            string pathMAMPware = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The main app runs from netcoreapp3.1\ below the install base, where the launcher
            // starts it; its base is the folder above.
            if (Path.GetFileName(pathMAMPware) == "netcoreapp3.1")
            {
                pathMAMPware = Path.GetDirectoryName(pathMAMPware);
            }
            // Under a debugger the fixed default path replaces whatever was found, so a debug
            // session uses that install no matter where the binaries run from.
            if (Debugger.IsAttached)
            {
                pathMAMPware = Constants.MAMPDefaultpath;
            }
            // Every path getter appends subfolders such as htdocs\ with no separator, so this
            // trailing backslash must stay. For example, an assembly folder C:\X\netcoreapp3.1
            // ends up here as C:\X\.
            if (!pathMAMPware.EndsWith(@"\"))
            {
                pathMAMPware += @"\";
            }
            mampPath = pathMAMPware;
            return pathMAMPware;
        }

        /// <summary>
        /// Gives a path relative to a hive. GetRegistryKey needs a hive name prefixed to it, as
        /// IsProVersion and GetActiveConfigurationId do; SetRegistryKey takes it as is.
        /// </summary>
        public static string GetRegistryPathForMamp()
        {
            return Constants.registrySoftwareBranch + @"\" + Constants.companyName + @"\" + Constants.appName + @"\";
        }

        /// <summary>
        /// registryPath must begin with a hive name, as Registry.GetValue requires. A missing key
        /// and a missing value both give null, because null is also the default passed in. The
        /// value must be stored as a string for the cast to succeed.
        /// </summary>
        public static string GetRegistryKey(string registryPath, string key)
        {
            string valueLocalMachine = (string)Registry.GetValue(registryPath, key, null);
            if (valueLocalMachine != null)
            {
                return valueLocalMachine;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Creates the subkey under HKEY_CURRENT_USER when it is missing, or opens it for writing,
        /// then stores the value as a string. The true result carries no information: a failure
        /// throws instead.
        /// </summary>
        public static bool SetRegistryKey(string registryPath, string keyName, string keyValue)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(registryPath);
            key.SetValue(keyName, keyValue);
            key.Close();
            return true;
        }

        /// <summary>
        /// Does the same as SetRegistryKey but under HKEY_LOCAL_MACHINE, which normally needs
        /// administrative rights to write.
        /// </summary>
        public static bool SetMachineRegistryKey(string registryPath, string keyName, string keyValue)
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(registryPath);
            key.SetValue(keyName, keyValue);
            key.Close();
            return true;
        }

        /// <summary>
        /// Deletes one value under HKEY_CURRENT_USER. Returns false when the subkey is missing or
        /// when deleting throws, for example because the value does not exist; the exception is
        /// swallowed.
        /// </summary>
        public static bool RemoveRegistrykey(string registryPath, string keyName)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryPath, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue(keyName);
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                exception.Message.ToString();
            }
            return false;
        }

        /// <summary>
        /// Pro only when the current user's value reads exactly "1"; a missing value or any other
        /// text counts as not Pro.
        /// </summary>
        public static bool IsProVersion()
        {
            string registryPathForMamp = Constants.registrySoftwareBranch + @"\" + Constants.companyName + @"\" + Constants.appName + @"\";
            if (GetRegistryKey(Constants.registryCurrentUser + @"\" + registryPathForMamp, Constants.registryIsPro) == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists each connection string from the config as one "name-provider-connectionstring"
        /// line below a header line. With none, only the header is returned.
        /// </summary>
        public static string GetConnectionStrings()
        {
            ConnectionStringSettingsCollection connections = ConfigurationManager.ConnectionStrings;
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Connection strings");
            if (connections != null)
            {
                foreach (ConnectionStringSettings connectionStringSettings in connections)
                {
                    stringBuilder.AppendLine(connectionStringSettings.Name + "-" + connectionStringSettings.ProviderName + "-" + connectionStringSettings.ConnectionString);
                }
            }
            return stringBuilder.ToString();
        }

        public static string GetMAMPHtDocsFolder()
        {
            return (GetBaseMampPath() + @"htdocs\");
        }

        /// <summary>
        /// The joined path goes through FileManager.ClearExcessBackSlashes before it is returned.
        /// SimpleLogger appends "debug.log" directly to this result.
        /// </summary>
        public static string GetGeneralMAMPLogsFolder()
        {
            return (FileManager.ClearExcessBackSlashes(GetBaseMampPath() + Constants.mainlogsPath));
        }

        /// <summary>
        /// Per-user root under the roaming application-data folder, with a fixed two-level
        /// subfolder. The current-user folder getters below all build on it.
        /// </summary>
        public static string GetCurrentUserMAMPFolder()
        {
            string str = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!str.EndsWith(@"\"))
            {
                str = str + @"\";
            }
            str = str + @"Calmero\MAMPPRO\";
            return str;
        }

        public static string GetCurrentUserTemplatesFolder()
        {
            return (GetCurrentUserMAMPFolder() + @"templates\");
        }

        /// <summary>
        /// Path.GetDirectoryName drops the last segment of the configured database subpath and
        /// leaves its folder. The separator is then restored, because GetDirectoryName returns the
        /// folder without one. GetPathToCurrentUserDb appends mamp.db to this folder.
        /// </summary>
        public static string GetCurrentUserSqliteDBFolder()
        {
            string str = GetCurrentUserMAMPFolder();
            str = str + Constants.pathtoCurrentUserSqlLiteDb;
            str = Path.GetDirectoryName(str);
            if (!str.EndsWith(@"\"))
            {
                str = str + @"\";
            }
            return str;
        }

        /// <summary>
        /// Unlike GetPathToCurrentUserDb, this keeps the configured subpath whole instead of
        /// replacing its last segment with mamp.db.
        /// </summary>
        public static string GetCurrentUserSqliteDBSettingsFile()
        {
            return FileManager.ClearExcessBackSlashes(GetCurrentUserMAMPFolder() + Constants.pathtoCurrentUserSqlLiteDb);
        }

        /// <summary>
        /// All-users root under the common documents folder. GetAllUsersMAMPFolder goes one level
        /// deeper into a further fixed subfolder.
        /// </summary>
        public static string GetAllUsersCalmeroFolder()
        {
            string str = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            if (!str.EndsWith(@"\"))
            {
                str = str + @"\";
            }
            str = str + @"Calmero\";
            return str;
        }

        public static string GetAllUsersMAMPMonitorFolder()
        {
            return (GetAllUsersCalmeroFolder() + @"MAMPMonitor\");
        }

        public static string GetAllUsersMAMPFolder()
        {
            string str = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            if (!str.EndsWith(@"\"))
            {
                str = str + @"\";
            }
            str = str + @"Calmero\MAMPPRO\";
            return str;
        }

        /// <summary>
        /// The folder of the main app's programs, which is the install base.
        /// </summary>
        public static string GetBaseMAMPPROFolder()
        {
            return GetBaseMampPath();
        }

        public static string GetAllUsersDB56Folder()
        {
            return (GetAllUsersDBFolder() + @"mysql56\");
        }

        public static string GetAllUsersDB57Folder()
        {
            return (GetAllUsersDBFolder() + @"mysql57\");
        }

        public static string GetAllUsersDBBackupFolder()
        {
            return (GetAllUsersDBFolder() + @"backup\");
        }

        public static string GetAllUsersMampWebAppFeedFolder()
        {
            return (GetAllUsersMampWebAppFolder() + @"feed\");
        }

        /// <summary>
        /// The bin folder of a MySQL version under the base folder (Constants.APP_MYSQL, APP_MYSQL56, ...).
        /// </summary>
        public static string GetPathMySQLBinFolder(string mysqlApp)
        {
            return (GetBaseMampPath() + @"bin\" + mysqlApp + @"\bin\");
        }

        public static string GetCurrentAssetFolder()
        {
            return (GetCurrentUserMAMPFolder() + @"assets\");
        }

        public static string GetCurrentRemoteFolder()
        {
            return (GetCurrentUserMAMPFolder() + @"remote\");
        }

        public static string GetCurrentUserCloudPackDocumentRootFolder()
        {
            return (GetCurrentUserMAMPFolder() + @"cloudpack\");
        }

        public static string GetCurrentUserEditorLayoutsFolder()
        {
            return (GetCurrentUserMAMPFolder() + @"layouts\");
        }

        public static string GetCurrentUserScrapPadWindowFolder()
        {
            return (GetCurrentUserMAMPFolder() + @"scrappad\");
        }

        public static string GetCurrentUserSnapshotFolder()
        {
            return (GetCurrentUserMAMPFolder() + @"snapshots\");
        }

        public static string GetCurrentUserDesktopFolder()
        {
            // Here the trailing separator comes from FileManager.FixPathIfNotFinishedWithSlash
            // rather than from an inline EndsWith check.
            return FileManager.FixPathIfNotFinishedWithSlash(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        }

        /// <summary>
        /// Creates the settings database of DataDirectory (the current user's folder) with the
        /// Model's tables when it is missing, and the rows that the main app's start and window
        /// read: the Development configuration's AppSettings row (the ports of its Development
        /// reset) and row 1 of phpcachesdataelva, where the start stores the trial's start. A
        /// database without them (the tray makes an empty one) gets them; DBVersionUpgrader then
        /// stamps its version.
        /// </summary>
        public static void CurrentUserSqlLiteSettingsDBCheckAndCreate()
        {
            using (var context = new MAMPCore.Model.Model())
            {
                // Find looks each row up by primary key, so the Development row (id 1) and
                // phpcachesdataelva row 1 are each added only when absent. A second run adds
                // nothing.
                if (context.AppSettingsData.Find((int)Configurations.Development) == null)
                {
                    context.AppSettingsData.Add(new MAMPCore.Model.AppSettings { id = (int)Configurations.Development, apacheport = 8888, sslport = 8890, mysqlport = 8889, StopWhenMAMPStop = true });
                }
                if (context.phpcachesdataelva.Find(1) == null)
                {
                    context.phpcachesdataelva.Add(new MAMPCore.Model.phpcachesdataelva { id = 1 });
                }
                // One SaveChanges commits both inserts together. When both rows already exist, it
                // writes nothing.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// The bundle is 64-bit when its Apache is.
        /// </summary>
        public static bool IsThis64BitBinariesDistro()
        {
            // CheckIfExeIs64bit returns false for a missing or unreadable Apache executable, so
            // such a bundle counts as 32-bit.
            return MAMPCore.Helpers.SytemInformation.CheckIfExeIs64bit(GetBaseMampPath() + Constants.ApacheExePath);
        }

        /// <summary>
        /// Where the PHP version bundles of this app version are downloaded from.
        /// </summary>
        public static string GetRepositoryForMAMPPROPHPVersions(Assembly assembly)
        {
            // The server name from NetworkHelper.RandomizeMAMPRepositoryServerName fills the
            // format slot of Constants.mamprepository_server. Then "php/<major>/" is appended,
            // where the major version comes from the given assembly's file version.
            return string.Format(Constants.mamprepository_server, NetworkHelper.RandomizeMAMPRepositoryServerName())
                + "php/" + FileManager.GetMAMPPROMajorFileVersion(assembly) + "/";
        }

        public static string GetAllUsersBinFolder()
        {
            return (GetAllUsersMAMPFolder() + @"bin\");
        }

        public static string GetAllUsersConfFolder()
        {
            return (GetAllUsersMAMPFolder() + @"conf\");
        }

        public static string GetAllUsersDBFolder()
        {
            return (GetAllUsersMAMPFolder() + @"db\");
        }

        public static string GetAllUsersMampWebAppFolder()
        {
            return (GetAllUsersMAMPFolder() + @"mamp\");
        }

        public static string GetAllUsersPhpMyAdminFolder()
        {
            return (GetAllUsersMAMPFolder() + @"phpmyadmin\");
        }

        public static string GetAllUsersSqlLiteManagerFolder()
        {
            return (GetAllUsersMAMPFolder() + @"sqlitemanager\");
        }

        public static string GetAllUsersPhpLiteAdminFolder()
        {
            return (GetAllUsersMAMPFolder() + @"phpliteadmin\");
        }

        /// <summary>
        /// This folder sits under the install base's bin folder, not under GetAllUsersMAMPFolder.
        /// </summary>
        public static string GetAllUsersEMailRelayFolder()
        {
            return (GetBaseMampPath() + @"bin\emailrelay\");
        }

        public static string GetPathToCurrentUserDb()
        {
            return (GetCurrentUserSqliteDBFolder() + @"mamp.db");
        }

        public static string GetTemplateApacheConfPath()
        {
            return (GetCurrentUserTemplatesFolder() + "httpd.conf");
        }

        public static string GetTemplateNginxConfPath()
        {
            return (GetCurrentUserTemplatesFolder() + "nginx.conf");
        }

        public static string GetTemplateApacheSSLConfPath()
        {
            return (GetCurrentUserTemplatesFolder() + "httpd-ssl.conf");
        }

        public static string GetTemplateMySQLConfPath()
        {
            return (GetCurrentUserTemplatesFolder() + "my.ini");
        }

        /// <summary>
        /// Accepts the version with or without the "php" prefix: both "7.4" and "php7.4" map to
        /// php7.4.ini in the templates folder.
        /// </summary>
        public static string GetTemplatePHPConfPath(string phpVersion)
        {
            string str = string.Empty;
            if (phpVersion.StartsWith("php"))
            {
                str = GetCurrentUserTemplatesFolder() + phpVersion + ".ini";
            }
            else
            {
                str = GetCurrentUserTemplatesFolder() + "php" + phpVersion + ".ini";
            }
            return str;
        }

        public static string GetTemplateMAMPWebAppConfPath()
        {
            return (GetCurrentUserTemplatesFolder() + @"mamp.conf.json");
        }

        public static string GetTemplatePhpMyAdminConfPath()
        {
            return (GetCurrentUserTemplatesFolder() + @"config.inc.php");
        }

        public static string GetTemplatePhpLiteAdminConfPath()
        {
            return (GetCurrentUserTemplatesFolder() + @"phpliteadmin.config.php");
        }

        public static string GetTemplateEMailRelayConfPath()
        {
            return (GetCurrentUserTemplatesFolder() + @"emailrelay.conf");
        }

        public static string GetApacheConfPath()
        {
            return (GetAllUsersConfFolder() + "httpd.conf");
        }

        public static string GetApacheSSLConfPath()
        {
            return (GetAllUsersConfFolder() + "httpd-ssl.conf");
        }

        public static string GetMySQLConfPath()
        {
            return (GetAllUsersConfFolder() + "my.ini");
        }

        /// <summary>
        /// Unlike GetTemplatePHPConfPath, this adds no "php" prefix: "php7.4" gives php7.4.ini,
        /// while "7.4" gives 7.4.ini.
        /// </summary>
        public static string GetPHPConfPath(string phpVersion)
        {
            string str = string.Empty;
            str = GetAllUsersConfFolder() + phpVersion + ".ini";
            return str;
        }

        public static string GetMAMPWebAppConfPath()
        {
            return (GetAllUsersMampWebAppFolder() + @"mamp.conf.json");
        }

        public static string GetPhpMyAdminConfPath()
        {
            return (GetAllUsersPhpMyAdminFolder() + @"config.inc.php");
        }

        public static string GetPhpLiteAdminConfPath()
        {
            return (GetAllUsersPhpLiteAdminFolder() + @"phpliteadmin.config.php");
        }

        /// <summary>
        /// The email relay's config path points at the start batch file in
        /// GetAllUsersEMailRelayFolder, not at a conf file.
        /// </summary>
        public static string GetEMailRelayConfPath()
        {
            return (GetAllUsersEMailRelayFolder() + @"emailrelay-start.bat");
        }

        public static string GetPathToPythonFolder()
        {
            return GetBaseMampPath() + @"bin\python\";
        }

        public static string GetPathToPythonLibFolder()
        {
            return GetPathToPythonFolder() + @"Lib\";

        }

        /**
         * path to the folder containing the perl executable
         */
        public static string GetPathToPerlFolder()
        {
            return GetBaseMampPath() + @"\bin\perl\";
        }

        /// <summary>
        /// Returns the two-letter ISO code of the calling thread's current culture, so the result
        /// can differ between threads.
        /// </summary>
        public static string GetCurrentLanguageCode()
        {
            return (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString());
        }

        /// <summary>
        /// Keeps the code when it is one of the seven listed languages (en, de, es, ru, fr, ja,
        /// it). Any other code, such as "pt", falls back to "en".
        /// </summary>
        public static string GetCurrentLanguageCodeGetDefault()
        {
            string currentCode = GetCurrentLanguageCode();
            switch (currentCode)
            {
                case "en":
                    return currentCode;

                case "de":
                    return currentCode;

                case "es":
                    return currentCode;

                case "ru":
                    return currentCode;

                case "fr":
                    return currentCode;

                case "ja":
                    return currentCode;

                case "it":
                    return currentCode;
            }
            return "en";
        }

        /// <summary>
        /// Narrows the seven codes down to en and de; "fr", for example, becomes "en" here.
        /// </summary>
        public static string GetCurrentLanguageCodeOnlyAvailable()
        {
            string currentCode = GetCurrentLanguageCodeGetDefault();
            switch (currentCode)
            {
                case "en":
                    return currentCode;

                case "de":
                    return currentCode;
            }
            return "en";
        }

        /// <summary>
        /// Its input can only be "en" or "de", so the result is "English" or "German".
        /// </summary>
        public static string GetFullLanguageNameOnlyAvailable()
        {
            string currentCode = GetCurrentLanguageCodeOnlyAvailable();
            switch (currentCode)
            {
                case "en":
                    return "English";
                case "de":
                    return "German";

                case "fr":
                    return "French";

                case "es":
                    return "Spanish";

                case "ja":
                    return "Japanese";

                case "ru":
                    return "ru";
            }
            return "English";
        }

        /// <summary>
        /// Only urls containing "/MAMP" change, and only when the language is not English. The
        /// query is appended with no separator, so "/MAMP/" becomes
        /// "/MAMP/index.php?language=German". The url must end with a slash for this to form a
        /// path.
        /// </summary>
        public static string StartPageUpdateUrl(string url)
        {
            if (url.Contains("/MAMP"))
            {
                string currentCode = GetFullLanguageNameOnlyAvailable();
                if (currentCode != "English")
                {
                    url = url + "index.php?language=" + currentCode;
                }
                return url;
            }
            return url;
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison against every argument, including the first,
        /// which is the program's own path.
        /// </summary>
        public static bool DoesCommandLineContains(string arg)
        {
            string[] args = Environment.GetCommandLineArgs();
            foreach (string s in args)
            {
                if (s == arg)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// These values double as the ids of the settings rows in AppSettingsData, as
        /// CurrentUserSqlLiteSettingsDBCheckAndCreate and GetActiveConfigurationId use them.
        /// </summary>
        public enum Configurations
        {
            Development = 1,

            Public = 2
        }

        public enum MAMPApplications
        {
            apache = 0,
            apachessl = 1,
            mysql = 2,
            php = 3,
            smtp = 4,
            mampwebapp = 5,
            phpmyadmin = 6,
            sqllitemanager = 7,
            phpliteadmin = 8
        }

        public static long GetDbVersion()
        {
            return 3;
        }

        public static long GetAppVersion()
        {
            return 1;
        }

        /// <summary>
        /// The main app's file version as major.minor.
        /// </summary>
        public static string GetAppVersionFormated()
        {
            // GetEntryAssembly can be null when the process was not started from a managed entry
            // point. The executing assembly is used in that case.
            return FileManager.GetMAMPFileVersion(Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// This build is no beta: empty, so the app runs its serial and trial check at start
        /// (a beta caption would skip it) and reads the release feed.
        /// </summary>
        public static string GetPROBetaVersion()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string when there is no beta string, and otherwise "Beta " followed by
        /// it.
        /// </summary>
        public static string GetPROBetaVersionWithCaption()
        {
            return string.IsNullOrEmpty(GetPROBetaVersion()) ? string.Empty : "Beta " + GetPROBetaVersion();
        }

        /// <summary>
        /// The id of the active configuration's settings row: the current user's registry value,
        /// Development when it is missing or not a number.
        /// </summary>
        public static int GetActiveConfigurationId()
        {
            // A missing registry value gives null, which TryParse rejects, so a fresh install
            // yields Development (1). A stored "2" yields Public.
            string value = GetRegistryKey(Constants.registryCurrentUser + @"\" + GetRegistryPathForMamp(), Constants.registryActiveConfiguration);
            int id;
            // TryParse accepts any integer, even one with no enum member or settings row. For such
            // an id, IsDNSServiceNeeded finds no row and answers false.
            if (int.TryParse(value, out id))
            {
                return id;
            }
            return (int)Configurations.Development;
        }

        /// <summary>
        /// The DNS service is needed when the active configuration activates dynamic DNS. No
        /// settings row means not needed.
        /// </summary>
        public static bool IsDNSServiceNeeded()
        {
            using (var context = new MAMPCore.Model.Model())
            {
                int id = GetActiveConfigurationId();
                // SingleOrDefault gives null when the active id has no row, and the next line
                // turns that into false.
                var settings = context.AppSettingsData.SingleOrDefault(a => a.id == id);
                return settings != null && settings.ActivateDynDNS;
            }
        }

        /// <summary>
        /// The beta revision of this build; 0, as this build is no beta (GetPROBetaVersion).
        /// </summary>
        public static int GetBetaRevision()
        {
            return 0;
        }
    }
}
