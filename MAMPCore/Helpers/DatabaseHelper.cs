namespace MAMPCore.Helpers
{
    using System.Text.RegularExpressions;

    public static class DatabaseHelper
    {
        /// <summary>
        /// Whether the name can be a MySQL user name as the installers create it: 1 to 32
        /// letters, digits or underscores.
        /// </summary>
        public static bool ValidateDatabaseUserName(string username)
        {
            return username != null && Regex.IsMatch(username, "^[A-Za-z0-9_]{1,32}$");
        }
    }
}
