namespace MAMPCore.Settings.Manager
{
    using MAMPCore.Utility;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// Where the stack's configuration files are written (below the install base, where the
    /// programs and services read them) and the templates they are written from.
    /// </summary>
    public static class ConfManager
    {
        /// <summary>
        /// The configuration file of an app (Constants.APP_APACHE, APP_NGINX, APP_MYSQL, APP_MYSQL56,
        /// APP_MYSQL57, APP_PHP): conf\apache\httpd.conf, conf\nginx\nginx.conf, conf\{mysql}\my.ini,
        /// conf\php{version}\php.ini. A PHP file with a suffix is a separate copy in the all-users
        /// conf folder, php{version}{suffix}.ini.
        /// </summary>
        public static string GetConfSavePathForApp(string app, string version, string suffix)
        {
            string conf = Settings.GetBaseMampPath() + Constants.mainconfPath;
            switch (app)
            {
                case Constants.APP_APACHE:
                    return Settings.GetBaseMampPath() + Constants.apacheconfpath;
                case Constants.APP_NGINX:
                    return conf + @"nginx\nginx.conf";
                case Constants.APP_PHP:
                    if (!string.IsNullOrEmpty(suffix))
                    {
                        return Settings.GetAllUsersConfFolder() + "php" + version + suffix + ".ini";
                    }
                    return conf + "php" + version + @"\php.ini";
                default:
                    return conf + app + @"\my.ini";
            }
        }

        /// <summary>
        /// The template of an app's configuration: the user's own template when there is one
        /// (Settings.GetTemplate*Path), else the one the core carries; a PHP version without a
        /// template of its own takes php.default.ini.
        /// </summary>
        public static string GetConfigurationTextForApp(string app, string version)
        {
            string userTemplate;
            string resource;
            switch (app)
            {
                case Constants.APP_APACHE:
                    userTemplate = Settings.GetTemplateApacheConfPath();
                    resource = "httpd.conf";
                    break;
                case Constants.APP_NGINX:
                    userTemplate = Settings.GetTemplateNginxConfPath();
                    resource = "nginx.conf";
                    break;
                case Constants.APP_PHP:
                    userTemplate = Settings.GetTemplatePHPConfPath(version);
                    resource = "php" + version + ".ini";
                    break;
                default:
                    userTemplate = Settings.GetTemplateMySQLConfPath();
                    resource = "my.ini";
                    break;
            }
            if (FileManager.FileExists(userTemplate))
            {
                return FileManager.LoadTextFromFile(userTemplate);
            }
            return ResourceManager.GetResourceText("MAMPCore.Resources.Templates." + resource)
                ?? ResourceManager.GetResourceText("MAMPCore.Resources.Templates.php.default.ini");
        }
    }
}
