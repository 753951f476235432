using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using MAMPCore.Utility.MySQLModel;

namespace MAMPCore.Utility
{
    /// <summary>
    /// The databases of the stack's local server, as root on the given port: the list, dumps through
    /// the stack's mysqldump and imports through its mysql client (bin\mysql\bin\).
    /// </summary>
    public class MySQLDBOperations
    {
        private readonly int port;
        private readonly string password;

        public MySQLDBOperations(int port, string password)
        {
            this.port = port;
            this.password = password ?? string.Empty;
        }

        private MySQLDBConnection Connect()
        {
            return new MySQLDBConnection("127.0.0.1", "mysql", "root", password, port);
        }

        public List<MySQLDatabase> GetAllDatabasesList()
        {
            var connection = Connect();
            try
            {
                return connection.SelectToDataTableShowDatabasesAsList();
            }
            finally
            {
                connection.CloseConnection();
            }
        }

        public bool DoesDatabaseExistsOnMySQL(string database)
        {
            return GetAllDatabasesList().Any(x => string.Equals(x.Database, database, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The name itself when no database has it, else the name with the first free number: database_1, database_2, ...
        /// </summary>
        public string GenerateNewDatabaseName(string name)
        {
            var taken = new HashSet<string>(GetAllDatabasesList().Select(x => x.Database), StringComparer.OrdinalIgnoreCase);
            var candidate = name;
            for (int i = 1; taken.Contains(candidate); i++)
            {
                candidate = name + "_" + i;
            }
            return candidate;
        }

        /// <summary>
        /// The SQL of a database, or of some of its tables: the argument is the database name,
        /// then the table names, separated by spaces. Throws when mysqldump fails.
        /// </summary>
        public string DoMySQLDump(string databaseAndTables)
        {
            string output, error;
            if (Run("mysqldump.exe", " " + databaseAndTables, null, out output, out error) != 0)
            {
                throw new Exception("mysqldump failed: " + error);
            }
            return output;
        }

        /// <summary>
        /// Runs the SQL file through the mysql client, into the given database or, with none, into
        /// those that its USE lines name. False when the client fails; the error is logged.
        /// </summary>
        public bool ImportMySQLDumpDatabases(string sqlFilePath, string database = null)
        {
            string output, error;
            var arguments = string.IsNullOrEmpty(database) ? string.Empty : " \"" + database + "\"";
            if (Run("mysql.exe", arguments, File.ReadAllBytes(sqlFilePath), out output, out error) != 0)
            {
                SimpleLogger.Add2LogDirectly("MySQL import of " + sqlFilePath + " failed: " + error);
                return false;
            }
            return true;
        }

        private int Run(string program, string arguments, byte[] input, out string output, out string error)
        {
            var info = new ProcessStartInfo(Settings.Settings.GetBaseMampPath() + @"bin\mysql\bin\" + program,
                "--host=127.0.0.1 --port=" + port + " --user=root --password=" + password + " --default-character-set=utf8mb4" + arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = input != null,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            using (var process = Process.Start(info))
            {
                var errorRead = process.StandardError.ReadToEndAsync();
                var outputRead = process.StandardOutput.ReadToEndAsync();
                if (input != null)
                {
                    process.StandardInput.BaseStream.Write(input, 0, input.Length);
                    process.StandardInput.Close();
                }
                process.WaitForExit();
                output = outputRead.Result;
                error = errorRead.Result;
                return process.ExitCode;
            }
        }
    }
}
