using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MAMPCore;
using MAMPCore.Utility;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// The main app's MySQL operations against the MariaDB that .ci/run starts on 127.0.0.1
    /// (port MYSQL_TEST_PORT, default 3316; root's password "root").
    /// </summary>
    public class MySQLTests
    {
        /// <summary>
        /// Port from MYSQL_TEST_PORT, or 3316 when it is unset.
        /// </summary>
        static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("MYSQL_TEST_PORT") ?? "3316");
        /// <summary>
        /// The name is unique per test instance, so tests do not clash over databases or users;
        /// e.g. "t" plus 10 hex digits.
        /// </summary>
        readonly string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 10);

        static readonly string Base = MAMPCore.Settings.Settings.GetBaseMampPath().TrimEnd('\\');

        public MySQLTests() => Directory.CreateDirectory(Base + "/logs");

        static MySQLDBConnection Root(string database = "mysql") => new MySQLDBConnection("127.0.0.1", database, "root", "root", Port);

        /// <summary>The stack's program in bin\mysql\bin\, as a script that runs Debian's one over TCP, as on Windows.</summary>
        static void Tool(string name, string debianProgram)
        {
            var path = Base + "/bin/mysql/bin/" + name + ".exe";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // exec keeps the process the caller started; --protocol=tcp makes the client use the
            // host and port rather than a local socket.
            File.WriteAllText(path, "#!/bin/sh\nexec " + debianProgram + " --protocol=tcp \"$@\"\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        [Fact]
        public void A_database_is_created_listed_and_dropped()
        {
            var con = Root();
            var ops = new MySQLDBOperations(Port, "root");
            Assert.True(con.TestConnection());
            con.ExecuteSQLOnPHPInline("CREATE DATABASE IF NOT EXISTS `" + name + "`");

            Assert.Contains(name, Root().GetAllDatabasesOnServer());
            // The system schema "mysql" is left out of the listed databases.
            Assert.DoesNotContain("mysql", Root().GetAllDatabasesOnServer());
            Assert.True(ops.DoesDatabaseExistsOnMySQL(name));
            // A taken name gets the suffix "_1"; once dropped, the name comes back unchanged.
            Assert.Equal(name + "_1", ops.GenerateNewDatabaseName(name));

            con.ExecuteSQLOnPHPInline("DROP DATABASE `" + name + "`");
            con.CloseConnection();
            Assert.False(ops.DoesDatabaseExistsOnMySQL(name));
            Assert.Equal(name, ops.GenerateNewDatabaseName(name));
        }

        [Fact]
        public void A_dump_by_the_stacks_mysqldump_restores_through_its_mysql_client()
        {
            Tool("mysqldump", "mariadb-dump");
            Tool("mysql", "mariadb");
            var con = Root();
            // 'Grüße' checks that non-ASCII text survives the dump and the import.
            con.ExecuteSQLOnPHPInline("CREATE DATABASE `" + name + "`; CREATE TABLE `" + name + "`.posts (id INT, title VARCHAR(20)); " +
                "INSERT INTO `" + name + "`.posts VALUES (1, 'Grüße'); CREATE TABLE `" + name + "`.other (id INT)");
            var ops = new MySQLDBOperations(Port, "root");
            // "database table" dumps only posts, so after the drop and import, other must stay
            // absent.
            string dump = ops.DoMySQLDump(name + " posts");
            var file = Path.GetTempFileName();
            File.WriteAllText(file, dump);
            con.ExecuteSQLOnPHPInline("DROP TABLE `" + name + "`.posts, `" + name + "`.other");

            Assert.True(ops.ImportMySQLDumpDatabases(file, name));
            var tables = Root(name).SelectToDataTableShowTables();
            Assert.Single(tables.Rows);
            Assert.Equal("posts", tables.Rows[0][0]);
            // Importing into a missing database returns false, while dumping one throws.
            Assert.False(ops.ImportMySQLDumpDatabases(file, name + "_missing"));
            Assert.Throws<Exception>(() => ops.DoMySQLDump(name + "_missing"));
            con.ExecuteSQLOnPHPInline("DROP DATABASE `" + name + "`");
            con.CloseConnection();
            File.Delete(file);
        }

        [Fact]
        public void The_check_tool_runs_the_stacks_mysqlcheck_and_reports_each_table()
        {
            Tool("mysqlcheck", "mariadb-check");
            var lines = new List<string>();
            var done = new ManualResetEventSlim();
            // The arguments come from the constant with the user and port filled in; either the
            // success or the error callback ends the wait.
            ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(Base, @"\bin\mysql\bin\mysqlcheck.exe",
                " " + string.Format(Constants.mysqlCmdCheckMysqlCommand, "root", Port), s => done.Set(), e => done.Set(),
                (sender, e) => { lock (lines) lines.Add(e.message); });

            Assert.True(done.Wait(60000));
            // mysqlcheck reports one line per table, such as "mysql.db  OK".
            Assert.Contains(lines, line => line.StartsWith("mysql.db ") && line.EndsWith("OK"));
        }

        [Fact]
        public void A_database_user_reaches_only_the_database_granted_to_it()
        {
            var con = Root();
            con.ExecuteSQLOnPHPInline("CREATE DATABASE `" + name + "`; CREATE USER '" + name + "'@'localhost' IDENTIFIED BY 'pw'; " +
                "GRANT ALL PRIVILEGES ON `" + name + "`.* TO '" + name + "'@'localhost'; FLUSH PRIVILEGES;");
            try
            {
                var own = new MySQLDBConnection("127.0.0.1", name, name, "pw", Port);
                Assert.True(own.TestConnection());
                own.ExecuteSQLOnPHPInline("CREATE TABLE t (id INT)");
                // The user's database list holds only the database granted to it.
                Assert.Equal(new[] { name }, own.GetAllDatabasesOnServer());
                Assert.False(new MySQLDBConnection("127.0.0.1", "mysql", name, "pw", Port).TestConnection());
                Assert.False(new MySQLDBConnection("127.0.0.1", name, name, "wrong", Port).TestConnection());
            }
            finally
            {
                // Runs even when an assert fails, so neither the user nor the database is left
                // behind.
                con.ExecuteSQLOnPHPInline("DROP USER '" + name + "'@'localhost'; DROP DATABASE `" + name + "`");
                con.CloseConnection();
            }
        }
    }
}
