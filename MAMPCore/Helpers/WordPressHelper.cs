namespace MAMPCore.Helpers
{
    using System.Text.RegularExpressions;
    using MAMPCore.Model;
    using MAMPCore.Utility;

    /// <summary>The MySQL server and database that a WordPress site's wp-config.php is pointed at.</summary>
    public class ServerUpdateMetaData
    {
        public string host { get; set; }
        public string dbname { get; set; }
        public string dbuser { get; set; }
        public string dbpassword { get; set; }
        public int dbport { get; set; }
    }

    /// <summary>Rewrites the database settings (DB_HOST, DB_NAME, DB_USER, DB_PASSWORD) of wp-config.php.</summary>
    public static class WordPressHelper
    {
        /// <summary>
        /// Points the wp-config.php at path to the server of meta (its port added to the host when
        /// set) or, without meta, to the host's remote MySQL server. A missing file is logged and
        /// left alone.
        /// </summary>
        public static void SingleWpConfigUpdate(string path, VirtualHosts host, ServerUpdateMetaData meta, Logger.ILogger log = null)
        {
            if (!FileManager.FileExists(path))
            {
                log?.AddToLog("E", "No wp-config.php to update: " + path);
                return;
            }
            if (meta == null)
            {
                meta = new ServerUpdateMetaData
                {
                    host = host.remoteMySQLDBhost,
                    dbname = host.remoteMySQLDBname,
                    dbuser = host.remoteMySqlUsername,
                    dbpassword = string.IsNullOrEmpty(host.remoteMySqlPassword) ? string.Empty : Conversions.basicconverttodec(host.remoteMySqlPassword),
                };
            }
            string dbhost = meta.dbport > 0 ? meta.host + ":" + meta.dbport : meta.host;

            string text = FileManager.LoadTextFromFile(path);
            text = UpdateWordpressConfigText(text, @"define\((.*)'DB_HOST', '(.*)", "define('DB_HOST', " + PhpString(dbhost) + ");");
            text = UpdateWordpressConfigText(text, @"define\((.*)'DB_NAME', '(.*)", "define('DB_NAME', " + PhpString(meta.dbname) + ");");
            text = UpdateWordpressConfigText(text, @"define\((.*)'DB_USER', '(.*)", "define('DB_USER', " + PhpString(meta.dbuser) + ");");
            text = UpdateWordpressConfigText(text, @"define\((.*)'DB_PASSWORD', '(.*)", "define('DB_PASSWORD', " + PhpString(meta.dbpassword) + ");");
            FileManager.SaveTextToFile(path, text);
            log?.AddToLog("I", "Updated wp-config.php: " + path);
        }

        /// <summary>Replaces each match of the pattern with the replacement, taken as plain text (a $ in a password stays).</summary>
        public static string UpdateWordpressConfigText(string text, string pattern, string replacement)
        {
            return Regex.Replace(text, pattern, m => replacement);
        }

        private static string PhpString(string value)
        {
            return "'" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'") + "'";
        }
    }
}
