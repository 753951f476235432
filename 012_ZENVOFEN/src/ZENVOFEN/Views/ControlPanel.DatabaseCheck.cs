/*
 * Checks a proposed MySQL database name before it is created, and handles three menu commands.
 * CheckDatabase runs three checks in a fixed order: allowed characters, no clash with a database
 * already in the panel's collection, and no clash reported by DBHelper for the MySQL server. Two
 * menu handlers open external pages, and the third publishes an event. A nested class stores a
 * source and target MySQL version pairing with a logger for a transfer between them.
 */
#nullable enable
using Infrastructure;
using Infrastructure.Aggregators;
using MAMPCore.Model;
using MAMPCore.Utility;
using ZENVOFEN.Controls;
using ZENVOFEN.Utility;
using ZENVOFEN.ViewModels;
using MahApps.Metro;
using MahApps.Metro.Controls;
using Prism.Events;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Text.Json;
using System.Windows;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Returns true only when all three checks pass. The first failing check writes an "E" log
        /// entry, shows a warning owned by the main window if showmessages is true, and returns
        /// false, so the later checks never run. For example, a name already in DatabasesCollection
        /// fails at the second check and never reaches DoesThisDBExistInMysql.
        /// </summary>
        private bool CheckDatabase(string newdbname, bool showmessages = true)
        {
            string dbname = newdbname;
            if (!DBHelper.IsMySQLDatabaseNameValid(dbname))
            {
                log.AddToLog("E", $"Cannot create a MySQL database. A database name should contain only allowed characters: {dbname}");
                if (showmessages) MessageBox.Show(Application.Current.MainWindow, $"Cannot create a MySQL database. A database name should contain only allowed characters.", "Database name", MessageBoxButton.OK, MessageBoxImage.Warning);

                return false;


            }
            // The == comparison is exact and case-sensitive, so any entry with the identical name
            // rejects the new one.
            if (this.data.DatabasesCollection.Where(x => x.name == dbname).ToList().Count > 0)
            {
                log.AddToLog("E", $"Cannot create a MySQL database. A database with the name already exists: {dbname}");
                if (showmessages) MessageBox.Show(Application.Current.MainWindow, $"Cannot create a MySQL database. A database with the name already exists.", "Database name", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;

            }
            // This check is reached only after both local checks pass. newdbname holds the same
            // value as dbname.
            if (DBHelper.DoesThisDBExistInMysql(newdbname))
            {
                log.AddToLog("E", $"Database with the name already exists in the MySQL.");
                if (showmessages) MessageBox.Show(Application.Current.MainWindow, $"Database with the name already exists in the MySQL.", "Database name", MessageBoxButton.OK, MessageBoxImage.Warning);

                return false;
            }


            return true;
        }







        /// <summary>
        /// Opens the page through NetworkHelper rather than inside the application.
        /// </summary>
        private void MenuItem_Click_15(object sender, RoutedEventArgs e)
        {
            NetworkHelper.OpenDocumentOnSystem("https://www.vendor.example/en/release-notes/windows/");
        }

        private void MenuItem_Click_16(object sender, RoutedEventArgs e)
        {
            NetworkHelper.OpenDocumentOnSystem("https://www.vendor.example/store/");
        }

        private void MenuItem_Click_17(object sender, RoutedEventArgs e)
        {
            // Publishes with no payload, so showing the agreement is left to whichever handler
            // subscribes to OpenLicenseAgreementAggregator.
            eventAggregator.GetEvent<OpenLicenseAgreementAggregator>().Publish();
        }
        /// <summary>
        /// All five fields are set once by the constructor and are not reassigned elsewhere in this
        /// class.
        /// </summary>
        public class MySQLTransferDatabase
        {
            MySQLVersionData fromMySQL;
            MySQLSingleVersion fromMySQLVersion;
            MySQLVersionData toMySQL;
            MySQLSingleVersion toMySQLVersion;

            Logger.ILogger logger;

            public MySQLTransferDatabase(MySQLVersionData fromMySQL, MySQLSingleVersion fromMySQLVersion, MySQLVersionData toMySQL, MySQLSingleVersion toMySQLVersion, Logger.ILogger logger)
            {
                this.fromMySQL = fromMySQL;
                this.fromMySQLVersion = fromMySQLVersion;
                this.toMySQL = toMySQL;
                this.toMySQLVersion = toMySQLVersion;
                this.logger = logger;
            }


            public void StartTranfer()
            {

            }

            private void TransferSingleVersion()
            {
               
            }
        }
    }
}
