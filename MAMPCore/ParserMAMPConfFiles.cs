namespace MAMPCore.Utility
{
    using System.Text.RegularExpressions;
    using MAMPCore.Interfaces;
    using MAMPCore.Servers;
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
        /// The port of the first port line of my.ini ("port = 3306"); empty when there is none.
        /// </summary>
        public string GetMySQLPortFromConf()
        {
            return Find(mysqlConfText, @"^\s*port\s*=\s*(\d+)");
        }

        /// <summary>
        /// The web server that the app's WebServer setting names: nginx on the listen port of
        /// nginx.conf with the PHP version of httpd.conf (FastCGI on 9100), anything else Apache on
        /// the given port.
        /// </summary>
        public static IWebServer ChooseWebServer(string serverName, ParserMAMPConfFiles parse, int apacheport)
        {
            if (serverName == Constants.nginx_app)
            {
                return ChooseWebServerCustom(serverName, parse.getNginxListenPort(), parse.GetPHPversion().Replace("php", string.Empty));
            }
            return new ApacheWebServer(apacheport);
        }

        /// <summary>
        /// A web server of the given name ("apache" or "nginx") on the given port; nginx runs the
        /// given PHP version (without the "php" prefix) through FastCGI on 9100. Null for another
        /// name.
        /// </summary>
        public static IWebServer ChooseWebServerCustom(string serverName, int port, string phpversion)
        {
            if (serverName == Constants.apache_app)
            {
                return new ApacheWebServer(port);
            }
            if (serverName == Constants.nginx_app)
            {
                string phpfolder = "php" + phpversion;
                return new NginxWebServer("127.0.0.1", port, 9100, phpfolder,
                    FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + Constants.mainconfPath + phpfolder + "\\php.ini"));
            }
            return null;
        }
    }
}
