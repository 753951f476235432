namespace MAMPCore.Utility
{
    using System.Text.RegularExpressions;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// Reads values from the stack's configuration files: Apache's httpd.conf and MySQL's my.ini,
    /// given to the constructor, and nginx's conf\nginx\nginx.conf under the base folder.
    /// A value that is not found comes back empty.
    /// </summary>
    public class ParserMAMPConfFiles
    {
        private readonly string apacheConfText;
        private readonly string mysqlConfText;

        public ParserMAMPConfFiles(string apacheConf, string mysqlConf)
        {
            apacheConfText = FileManager.LoadTextFromFile(apacheConf);
            mysqlConfText = FileManager.LoadTextFromFile(mysqlConf);
        }

        /// <summary>
        /// The port of the first Listen line of httpd.conf ("Listen 80" or "Listen 127.0.0.1:80").
        /// </summary>
        public string getApachePortFromConf()
        {
            return Find(apacheConfText, @"^\s*Listen\s+(?:\S*:)?(\d+)\s*$");
        }

        /// <summary>
        /// The PHP version folder that PHPIniDir names in httpd.conf, e.g. "php7.4.33" for
        /// PHPIniDir "C:/MAMP/conf/php7.4.33".
        /// </summary>
        public string GetPHPversion()
        {
            return Find(apacheConfText, @"^\s*PHPIniDir\s+""?[^""\r\n]*[\\/](php[^""\\/\r\n]+)[\\/]?""?\s*$");
        }

        /// <summary>
        /// The datadir of my.ini as written there; null when there is none, so that the callers
        /// use their default.
        /// </summary>
        public string GetMySQLDataDirFromConf()
        {
            string datadir = Find(mysqlConfText, @"^\s*datadir\s*=\s*""?([^""\r\n]+?)""?\s*$");
            return datadir.Length > 0 ? datadir : null;
        }

        /// <summary>
        /// The port of the first listen line of conf\nginx\nginx.conf; 0 when there is none.
        /// </summary>
        public int getNginxListenPort()
        {
            string nginxConfText = FileManager.LoadTextFromFile(Settings.GetBaseMampPath() + Constants.mainconfPath + @"nginx\nginx.conf");
            int.TryParse(Find(nginxConfText, @"^\s*listen\s+(?:\S*:)?(\d+)"), out int port);
            return port;
        }

        private static string Find(string text, string pattern)
        {
            Match match = Regex.Match(text, pattern, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : string.Empty;
        }

        /// <summary>
        /// The process-mode web server for the name ("nginx" or else Apache) on the given port;
        /// nginx runs PHP of the given version folder (e.g. "php7.4.33") through php-cgi on 9100.
        /// </summary>
        public static MAMPCore.Interfaces.IWebServer ChooseWebServerCustom(string serverName, int port, string phpversion)
        {
            if (serverName == Constants.nginx_app)
            {
                return new MAMPCore.Servers.NginxWebServer("127.0.0.1", port, 9100, phpversion,
                    FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + Constants.mainconfPath + phpversion + "\\php.ini"));
            }
            return new MAMPCore.Servers.ApacheWebServer(port);
        }
    }
}
