namespace MAMPCore.Utility
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using MySqlConnector;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// Database and user names on the stack's MySQL server: whether a name may be used, whether it
    /// is taken. The server is reached as root on the port and with the password of the active
    /// configuration's settings row.
    /// </summary>
    public static class DBHelper
    {
        /// <summary>
        /// A database name as MySQL takes it unquoted: 1 to 64 letters, digits, _ or $, not only
        /// digits.
        /// </summary>
        public static bool IsMySQLDatabaseNameValid(string name)
        {
            return name != null && Regex.IsMatch(name, @"^[0-9A-Za-z_$]{1,64}$") && !Regex.IsMatch(name, @"^[0-9]+$");
        }

        /// <summary>A table prefix: 1 to 64 letters, digits, _ or $.</summary>
        public static bool IsTableDatabaseNameValid(string prefix)
        {
            return prefix != null && Regex.IsMatch(prefix, @"^[0-9A-Za-z_$]{1,64}$");
        }

        /// <summary>Whether the server has the database; false, logged, when it cannot be asked.</summary>
        public static bool DoesThisDBExistInMysql(string name)
        {
            try
            {
                int port;
                string password;
                GetServer(out port, out password);
                return new MySQLDBOperations(port, password).DoesDatabaseExistsOnMySQL(name);
            }
            catch (Exception e)
            {
                SimpleLogger.Add2LogDirectly("Could not ask MySQL for database " + name + ": " + e.Message);
                return false;
            }
        }

        /// <summary>Whether the server has an account of that user name; false, logged, when it cannot be asked.</summary>
        public static bool DoesThisUserExistInMysql(string user)
        {
            try
            {
                int port;
                string password;
                GetServer(out port, out password);
                var builder = new MySqlConnectionStringBuilder { Server = "127.0.0.1", Port = (uint)port, UserID = "root", Password = password, SslMode = MySqlSslMode.None };
                using (var connection = new MySqlConnection(builder.ConnectionString))
                using (var command = new MySqlCommand("SELECT COUNT(*) FROM mysql.user WHERE User = @user", connection))
                {
                    connection.Open();
                    command.Parameters.AddWithValue("@user", user);
                    return Convert.ToInt64(command.ExecuteScalar()) > 0;
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Add2LogDirectly("Could not ask MySQL for user " + user + ": " + e.Message);
                return false;
            }
        }

        private static void GetServer(out int port, out string password)
        {
            int id = Settings.GetActiveConfigurationId();
            using (var context = new MAMPCore.Model.Model())
            {
                var settings = context.AppSettingsData.SingleOrDefault(a => a.id == id);
                if (settings == null)
                {
                    throw new Exception("No settings for configuration " + id);
                }
                port = settings.mysqlport;
                password = Conversions.basicconverttodec(settings.mysqlpassword ?? string.Empty);
            }
        }
    }
}
