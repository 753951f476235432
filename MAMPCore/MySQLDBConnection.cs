using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MAMPCore.Utility;
using MAMPCore.Utility.MySQLModel;
using MySqlConnector;

namespace MAMPCore
{
    /// <summary>
    /// A connection to the stack's MySQL server as one user on one database. It opens on first use
    /// and stays open until CloseConnection, so a TestConnection is followed by statements on the
    /// same session.
    /// </summary>
    public class MySQLDBConnection
    {
        /// <summary>The server's own schemas, which are no user's database.</summary>
        public static readonly string[] SystemDatabases = { "information_schema", "mysql", "performance_schema", "sys" };

        private readonly MySqlConnection connection;

        public MySQLDBConnection(string server, string database, string user, string password, int port)
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = server,
                Port = (uint)port,
                Database = database,
                UserID = user,
                Password = password ?? string.Empty,
                SslMode = MySqlSslMode.None,
                AllowUserVariables = true,
            };
            connection = new MySqlConnection(builder.ConnectionString);
        }

        private MySqlConnection Open()
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            return connection;
        }

        /// <summary>
        /// True when the server takes the user, password and database; any failure answers false.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                Open();
                return true;
            }
            catch (Exception e)
            {
                SimpleLogger.Add2LogDirectly("MySQL connection failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the statements as the SQL tab of the web admin runs them; errors are thrown to the caller.
        /// </summary>
        public int ExecuteSQLOnPHPInline(string sql)
        {
            using (var command = new MySqlCommand(sql, Open()))
            {
                return command.ExecuteNonQuery();
            }
        }

        public void CloseConnection()
        {
            connection.Close();
        }

        private DataTable SelectToDataTable(string sql)
        {
            var table = new DataTable();
            using (var command = new MySqlCommand(sql, Open()))
            using (var reader = command.ExecuteReader())
            {
                table.Load(reader);
            }
            return table;
        }

        /// <summary>The tables of the connection's database, one row each, the name in the first column.</summary>
        public DataTable SelectToDataTableShowTables()
        {
            return SelectToDataTable("SHOW TABLES");
        }

        public List<MySQLDatabase> SelectToDataTableShowDatabasesAsList()
        {
            return SelectToDataTable("SHOW DATABASES").Rows.Cast<DataRow>()
                .Select(row => new MySQLDatabase { Database = row[0].ToString() }).ToList();
        }

        /// <summary>The users' databases on the server, without the server's own schemas.</summary>
        public List<string> GetAllDatabasesOnServer()
        {
            var names = SelectToDataTableShowDatabasesAsList().Select(x => x.Database)
                .Where(name => !SystemDatabases.Contains(name.ToLowerInvariant())).ToList();
            CloseConnection();
            return names;
        }
    }
}
