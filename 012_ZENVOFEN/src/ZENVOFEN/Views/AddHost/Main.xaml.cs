using Infrastructure.Aggregators;
using Infrastructure.Services;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using Prism.Events;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZENVOFEN.Utility;
using static MAMPCore.Utility.NetworkHelper;
using static ZENVOFEN.Utility.AppHelper;

namespace ZENVOFEN.Views.AddHost
{
    /// <summary>
    /// The page of the add-host window: a new host with its name, document root (created when
    /// missing) and SSL. The host is saved and the servers restarted; then the window closes, or,
    /// with WordPress, WordPress is installed into the document root (ExtrasGeneral), which closes
    /// the window when it is done.
    /// </summary>
    public partial class Main : Page
    {
        public Main(IModel data, Logger.ILogger log, IEventAggregator eventAggregator, MySQLDatabaseQueueWatcher mysqlWatcher,
            HandleRequestSSLGenerate sslrequest, HandleRequestApplyChangesAndRestartServers saverestartRequest,
            HandleRequest closeWindow, HandleParamStringAndSaveInstaller PostInstallActions,
            HandleGenerateDatabaseName GenerateDBName, HandleCheckDatabase CheckDBName)
        {
            InitializeComponent();
            this.data = data;
            this.log = log;
            this.eventAggregator = eventAggregator;
            this.mysqlWatcher = mysqlWatcher;
            this.sslrequest = sslrequest;
            this.saverestartRequest = saverestartRequest;
            this.closeWindow = closeWindow;
            this.PostInstallActions = PostInstallActions;
            this.GenerateDBName = GenerateDBName;
            this.CheckDBName = CheckDBName;
            // A page in a frame does not take the window's data context.
            DataContext = data;
        }

        IModel data;
        Logger.ILogger log;
        IEventAggregator eventAggregator;
        MySQLDatabaseQueueWatcher mysqlWatcher;
        HandleRequestSSLGenerate sslrequest;
        HandleRequestApplyChangesAndRestartServers saverestartRequest;
        HandleRequest closeWindow;
        HandleParamStringAndSaveInstaller PostInstallActions;
        HandleGenerateDatabaseName GenerateDBName;
        HandleCheckDatabase CheckDBName;

        private void ChooseDocumentRoot_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms dialog holds native resources, hence the using.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    tbDocumentRoot.Text = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Proposes a free database name for WordPress unless one is entered.
        /// </summary>
        private void WordPress_Checked(object sender, RoutedEventArgs e)
        {
            // A name already entered, or one kept from an earlier check, is never replaced. The
            // raw, untrimmed server text is passed.
            if (string.IsNullOrEmpty(data.AddHostDatabaseName) && GenerateDBName != null)
            {
                data.AddHostDatabaseName = GenerateDBName(tbServerName.Text, "wordpress");
            }
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            // The name is trimmed first; from here on only the normalised servername is used.
            if (!GetVirtualHostNameFromText(tbServerName.Text.Trim(), out string servername))
            {
                MessageBox.Show("Enter a valid host name.", "Add host", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Names compare without case, so dev.local and DEV.local count as the same host.
            if (VirtualHostsHelper.GetFlatVirtualHostList(data.HostsCollection, true).Any(h => string.Equals(h.servername, servername, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show("A host with this name exists already.", "Add host", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            bool wordpress = cbWordPress.IsChecked == true;
            // The check shows its own message when the name is not allowed or taken.
            if (wordpress && CheckDBName != null && !CheckDBName(data.AddHostDatabaseName))
            {
                return;
            }

            // Without an entered folder, the root goes under htdocs, e.g. htdocs folder plus
            // dev.local. CreateDirectory does nothing for a folder that exists, so an existing
            // root is accepted as it is.
            string documentroot = string.IsNullOrWhiteSpace(tbDocumentRoot.Text) ? Settings.GetMAMPHtDocsFolder() + servername : tbDocumentRoot.Text.Trim();
            try
            {
                Directory.CreateDirectory(documentroot);
            }
            catch (Exception exc)
            {
                log.AddToLog("E", "Could not create the document root " + documentroot + ": " + exc.Message);
                MessageBox.Show(exc.Message, "Add host", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var host = new VirtualHosts
            {
                servername = servername,
                documentroot = documentroot,
                GUID = Guid.NewGuid().ToString(),
                sslenabled = cbSSL.IsChecked == true,
                ExecCGI = true,
                Includes = true,
                Indexes = true
            };
            // Adding to HostsCollection marks an unsaved edit through the model's collection
            // handler.
            data.HostsCollection.Add(host);
            // The host is added and selected before the save, so the save-and-restart request sees
            // it.
            data.SelectedVirtualHost = host;
            eventAggregator?.GetEvent<CheckNewHostServerActiveAggregator>().Publish(host);
            eventAggregator?.GetEvent<AddCloudMetadataForHostAggregator>().Publish(host);
            log.AddToLog("I", "Added host " + servername + " with document root " + documentroot);
            // Disabled so a second click cannot add the same host again while the save runs.
            btnCreate.IsEnabled = false;

            // The certificate is requested before the save and restart.
            if (host.sslenabled && sslrequest != null)
            {
                sslrequest(host);
            }
            // The last argument runs when the restart is done. With WordPress, closing is left to
            // ExtrasGeneral.
            saverestartRequest(this, e, true, wordpress ? InstallWordPress : closeWindow);
        }

        private void InstallWordPress()
        {
            // Invoke lets this run on whatever thread the save-and-restart handler calls it from.
            // ExtrasGeneral is built on the page's UI thread.
            Dispatcher.Invoke(() => new ExtrasGeneral(data, log, eventAggregator, mysqlWatcher, closeWindow, PostInstallActions, saverestartRequest, AutoInstallProgress).StartWordpressInstall());
        }

        /// <summary>
        /// ExtrasGeneral's progress: a message when shown, the percentage when it changed.
        /// </summary>
        private void AutoInstallProgress(bool showProgress, string message, bool progressChanged, int percentage)
        {
            // The two flags are independent, so one call may set the text, the value, both or
            // neither.
            if (showProgress)
            {
                data.AutoInstallTextDetails = message;
            }
            if (progressChanged)
            {
                data.AutoInstallProgressValue = percentage;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            closeWindow();
        }
    }
}
