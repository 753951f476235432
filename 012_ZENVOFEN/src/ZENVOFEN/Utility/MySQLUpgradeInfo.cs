using ZENVOFEN.Views;

namespace ZENVOFEN.Utility
{
    /// <summary>
    /// Reads the MySQL version from the text of the data folder's mysql_upgrade_info or
    /// dbversion.txt (e.g. "5.6.34").
    /// </summary>
    public static class MySQLUpgradeInfo
    {
        /// <summary>
        /// 5.5 and older give FiveFour, 5.6 FiveFive, 5.7 FiveSix; anything else FiveSeven.
        /// </summary>
        public static MySQLVersion GetMySQLVersionFromUpgradeText(string text)
        {
            string version = (text ?? string.Empty).Trim();
            if (version.StartsWith("5.6"))
            {
                return MySQLVersion.FiveFive;
            }
            if (version.StartsWith("5.7"))
            {
                return MySQLVersion.FiveSix;
            }
            if (System.Text.RegularExpressions.Regex.IsMatch(version, @"^(5\.[0-5]|[34]\.)"))
            {
                return MySQLVersion.FiveFour;
            }
            return MySQLVersion.FiveSeven;
        }
    }
}
