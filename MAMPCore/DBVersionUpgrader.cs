namespace MAMPCore.Utility
{
    using System;
    using System.Data.SQLite;
    using System.IO;
    using MAMPCore.Model;

    /// <summary>
    /// The version of the per-user settings database is SQLite's user_version of the file, read
    /// straight from the file rather than through the Model. An upgrade lets the Model add what its
    /// schema lacks, then stamps the required version.
    /// </summary>
    public class DBVersionUpgrader
    {
        private readonly long requiredVersion;
        private string dbFile;

        public long currentVersion { get; private set; }

        public DBVersionUpgrader(long requiredVersion)
        {
            this.requiredVersion = requiredVersion;
        }

        /// <summary>A missing or unreadable file throws: the app then ends its start.</summary>
        public bool DoesNeedUpdate(string file)
        {
            dbFile = file.Replace('\\', Path.DirectorySeparatorChar);
            using (var connection = new SQLiteConnection("data source=" + dbFile + ";FailIfMissing=True"))
            {
                connection.Open();
                currentVersion = Convert.ToInt64(new SQLiteCommand("PRAGMA user_version", connection).ExecuteScalar());
            }
            return currentVersion < requiredVersion;
        }

        public ComplexResult DoUpdateDb()
        {
            try
            {
                using (var dataContext = new MAMPCore.Model.Model())
                {
                    dataContext.Database.Initialize(true);
                }
                using (var connection = new SQLiteConnection("data source=" + dbFile))
                {
                    connection.Open();
                    // PRAGMA takes no parameters; the value is the number the code requires.
                    new SQLiteCommand("PRAGMA user_version = " + requiredVersion, connection).ExecuteNonQuery();
                }
                currentVersion = requiredVersion;
                return new ComplexResult { success = true };
            }
            catch (Exception exc)
            {
                return new ComplexResult { success = false, exception = exc };
            }
        }
    }
}
