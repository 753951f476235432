/*
 * Runs the control panel's startup in two phases. A BackgroundWorker DoWork handler loads hosts,
 * PHP error levels, browsers, configuration and purchase state off the UI thread. Its
 * RunWorkerCompleted handler then finishes on the UI thread: it picks the first host, fills
 * service accounts, checks the PHP version, starts the reconfigure and version workers, and seeds
 * the MySQL version lists. It also launches task chains that read keyword files, query registered
 * file handlers for four extensions and apply cloud changes. All steps share the `data` model, and
 * several chains come back to the UI synchronization context before touching bound collections.
 */
using MAMPCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Settings;
using ZENVOFEN.Model;
using ZENVOFEN.Utility;
using MessageBox = System.Windows.MessageBox;
using RadioButton = System.Windows.Controls.RadioButton;
using ListView = System.Windows.Controls.ListView;
using MenuItem = System.Windows.Controls.MenuItem;
using Binding = System.Windows.Data.Binding;
using System.Net.Http;
using System.Windows.Shapes;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using MAMPCore.Utility;
using System.Windows.Media.Animation;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using CefSharp;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    ///
    public partial class ControlPanel
    {
        #region Private Methods

        /// <summary>
        /// Handle Init UI Data Async
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void workerInitilizeUIData_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so collection changes inside InitilizeDataOnStart go
            // through Dispatcher.Invoke. Hosts and the browser list are loaded before the
            // configuration is parsed.
            log.Add2Log("I", "Initilizing BRIDATIA PRO app data in workerInitilizeUIData_DoWork.");
            InitilizeDataOnStart();
            log.Add2Log("I", "Executing ParseMAMPConfiguration.");
            ParseMAMPConfiguration();
            // assign delegate 
            portCheckOKHandler = PortChecksOK;
            // Both port-check callbacks are only stored here as fields. Neither is called in this
            // file.
            portCheckFailedHandler = PortChecksFailed;

            log.Add2Log("I", "Initilizing DNS PRoviders data.");
            PopulateDNSProvidersData();
            PopulateDatabasesData();
            // The version string is computed on the worker thread and stored on the model before
            // the completed handler runs.
            data.MySQLDBVersionString = GetPROMySQLVersionAsText();

            log.Add2Log("I", "Finished initializing UI Settings in workerInitilizeUIData_DoWork.");
            List<phpcachesdataelva> paymentdatas = null;
            using (MAMPCore.Model.Model ctent = new MAMPCore.Model.Model())
            {
                // ToList runs the query inside the using block. A deferred query would run only
                // after the context had been disposed.
                paymentdatas = ctent.phpcachesdataelva.ToList();
            }
            // ShowBuy is the negation of IsBought over all rows read, so it is true when IsBought
            // returns false for them.
            data.ShowBuy = !AppUtility.IsBought(paymentdatas);
        }

        private void PopulateDatabasesData()
        {
        }

        /// <summary>
        /// Hanlde InitUI Data RunWorkerCompleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void workerInitilizeUIData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the thread that started the worker, after DoWork has returned. From here on,
            // the bound model can be changed directly.
            log.Add2Log("I", "Finishing initialization on UI thread.");
            // If no first host can be found, for example when the hosts collection is empty, the
            // error is logged and selectedVirtualHostData keeps its previous value. Startup still
            // continues.
            try
            {
                string firstHostServerName = GetServerNameForFirstHost();
                log.Add2Log("I", "Finishing initialization on UI thread.");
                selectedVirtualHostData = GetDataForHostServerName(firstHostServerName);
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error - no first host, are hosts empty?");
                log.Add2Log("E", "Exception:" + FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
            }

            log.Add2Log("I", "Populating all service accounts for use by services.");
            // Service accounts must be filled before ServiceRunId is used to index into them.
            PopulateAllServiceAccounts();
            InitUISettings();
            log.Add2Log("I", "Initilizied UI data model.");

            log.Add2Log("I", "Checking Current PHP Version.");
            PostPHPSetActions phpchanged = CheckCurrentPHPVersion();
            // ElementAt picks by position: with three accounts and ServiceRunId 1, the second
            // account is taken. An index at or past the count throws, and this line is outside any
            // try block.
            var username = data.ServiceAccounts.ElementAt(data.ServiceRunId);
            UpdateUserOnApacheAndMySQL(null, data.ServiceRunId);
            // The shared flag is raised only after the service user has been applied to Apache and
            // MySQL.
            Infrastructure.Services.Model.finishedInitialization = true;

            log.Add2Log("I", "Initilizied UI settings.");
            // Rebuilds the php.ini menu from data.PHPVersionList, which must already be filled at
            // this point.
            CheckAndHideMenuPHPItems();
            rbHosts.IsChecked = true;

            // Receives what follows the PHP version check (reconfigure or not), so the check has
            // to run first.
            workerReconfigureConfFiles.RunWorkerAsync(phpchanged);
            CheckPHPVersionsPresenceFCGIMode();
            // Rewrites the caption of the first hosts-list PHP entry so it shows the currently
            // selected version.
            data_PhpVersionChanged();
            // Recent Hosts
            try
            {
                // A failure while loading recent hosts is logged and does not stop the rest of
                // startup.
                InitRecentHostsData();
            
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "There was an error in init of recent hosts data.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
            }
            // Selects the host with id 1. SingleOrDefault yields null when no host has that id,
            // and throws if more than one does.
            VirtualHosts single = data.HostsCollection.SingleOrDefault(x => x.id == 1);
            data.SelectedVirtualHost = single;
            if (data.AskToUpdate)
            {
                // Waits two seconds on the thread pool, then returns to the UI context. There it
                // starts workerLatestVersion with argument 0 and the shared model.
                Task t1 = Task.Delay(2000, ctCheckVersion).ContinueWith(continuation => Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    VersionArgumentComplex vac = new VersionArgumentComplex();
                    vac.argument = 0;
                    vac.dataContext = data;
                    workerLatestVersion.RunWorkerAsync(vac);
                })), TaskScheduler.FromCurrentSynchronizationContext());
            }
            // Runs right after the version check is scheduled, without waiting for the delay.
            CheckVisualCPPRuntimes();

            log.Add2Log("I", "Finished initilizing UI settings in main sequence.");
            log.Add2Log("I", "Adding mysql versions.");
            //for initialization of upgrade
            data.MySQLOldDBVersion = data.MySQLDBVersion;
            // Three version entries with ids 0 to 2. The same three instances are later added to
            // the main-DB list and the destination source, so a change to one entry shows up in
            // all three lists.
            MySQLVersionForAppSource version1 = new MySQLVersionForAppSource();
            version1.id = 0;
            version1.name = "5.5.49";
            MySQLVersionForAppSource version2 = new MySQLVersionForAppSource();
            version2.id = 1;
            version2.name = "5.6.21";
            MySQLVersionForAppSource version3 = new MySQLVersionForAppSource();
            version3.id = 2;
            version3.name = "5.7.11";

            MySQLAppSource mysqlSource = new MySQLAppSource();
            mysqlSource.appname = "BRIDATIA PRO";
            mysqlSource.versions.Add(version1);
            mysqlSource.versions.Add(version2);
            mysqlSource.versions.Add(version3);


            // A separate instance with the same id and name as version1, so the one-version source
            // does not share its object with the three-version lists.
            MySQLVersionForAppSource version1_basic = new MySQLVersionForAppSource();
            version1_basic.id = 0;
            version1_basic.name = "5.5.49";

            MySQLAppSource mysqlsource_basic = new MySQLAppSource();
            mysqlsource_basic.appname = "BRIDATIA";
            mysqlsource_basic.versions.Add(version1_basic);

            // Order matters for binding: the three-version source comes first and the one-version
            // source second.
            data.MySQLVersionsSource.Add(mysqlSource);
            data.MySQLVersionsSource.Add(mysqlsource_basic);
            // start destination versions
            data.MySQLMainDBVersionSource.Add(version1);
            data.MySQLMainDBVersionSource.Add(version2);
            data.MySQLMainDBVersionSource.Add(version3);

            // The destination list holds only the three-version source, built from the same
            // version objects as above.
            MySQLAppSource destinationsource = new MySQLAppSource();
            destinationsource.appname = "BRIDATIA PRO";
            destinationsource.versions.Add(version1);
            destinationsource.versions.Add(version2);
            destinationsource.versions.Add(version3);
            data.MySQLVersionsDestination.Add(destinationsource);

            // Work on async as this might take a while
            Task.Factory.StartNew(() =>
            {
                // Runs on the thread pool. The continuation is empty, so nothing on the UI side
                // waits for the web-server choice.
                InitWebServersAsProcesses();
            }).ContinueWith(continuation =>
            {
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // Only schedules tasks and returns at once, so the "Open with" lists and default
            // applications are filled later.
            InitilizeMetaDataAndDefaultApplications();

            // The loading indicator is hidden before the scheduled metadata and cloud tasks have
            // finished.
            if (hideLoadingIndicator != null)
            {
                hideLoadingIndicator();
            }

            // Each step starts after the previous one completes, whatever its outcome. The cloud
            // check runs on the thread pool, the flag and HandleChangesInCloudOptions run on the
            // UI context, and the watcher is created on the default scheduler.
            Task.Factory.StartNew(() =>
             {
                 Task.Delay(1000);
             }).ContinueWith(continuation =>
             {
                 FirstStartCheckCloudChanges();
             }).ContinueWith(continuation =>
             {
                 Infrastructure.Services.Model.finishedInitializationForRecentHosts = true;
                 HandleChangesInCloudOptions();
             }, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith(continuation =>
             {
                 var allusersdirdb = Settings.GetAllUsersDBFolder();
                 // The watcher gets the model, the all-users database folder, the log and
                 // DoPostStartMySQLUpdates as its callback. It is kept in the mysqlDataWatcher
                 // field.
                 mysqlDataWatcher = new MySQLDatabaseQueueWatcher(data, allusersdirdb, log, DoPostStartMySQLUpdates);
             });
        }

        private void InitWebServersAsProcesses()
        {
            // Only process mode (type 1) builds the two web-server objects. Apache gets null as
            // its third argument, while Nginx gets the selected PHP version text. In any other
            // mode, both fields are left unchanged.
            if (data.ServiceProcessType == 1)
            {
                webprocserverApache = MAMPCore.Utility.ParserMAMPConfFiles.ChooseWebServerCustom(Constants.apache_app, data.apacheport, null);
                webprocserverNginx = MAMPCore.Utility.ParserMAMPConfFiles.ChooseWebServerCustom(Constants.nginx_app, data.NginxPort, data.PhpVersionSelectedText);
            }
        }

        /// <summary>
        /// Start data for recent hosts
        /// </summary>
        private void InitRecentHostsData()
        {
            // Reloads recent hosts from file on every call. The full hosts collection is passed in
            // alongside them.
            RecentHostsManager.LoadFromFileClearOld(data.RecentHostsCollection, data.HostsCollection);
            // The view, its sort and its filter are set up only on the first call. Later calls
            // reuse them.
            if (viewRecentHosts == null)
            {
                viewRecentHosts = (ListCollectionView)CollectionViewSource.GetDefaultView(lstRecentHosts.ItemsSource);
                viewRecentHosts.SortDescriptions.Add(new SortDescription("Sort", ListSortDirection.Descending));
                // For every item tested, the filter recomputes the ten entries with the highest
                // Sort. An item is shown only if it is among them, so with 15 recent hosts, 5 are
                // hidden. Contains compares with the item's Equals.
                viewRecentHosts.Filter = o =>
                {
                    var itemsToDisplay = data.RecentHostsCollection.OrderByDescending(s => s.Sort).ToList().ToList()
                        .Take(10).ToList();
                    var itm = o as RecentVirtualHost;
                    if (itm != null)
                    {
                        if (itemsToDisplay.Contains(itm))
                            return (true);
                    }

                    return (false);
                };
            }
        }

        /// <summary>
        /// Obtain for specific extension default handler types
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        private RegisteredApplication GetFileAssociation(string extension)
        {
            // Name and Path are queried separately. If one query throws, that property stays at
            // its default and the other is still filled.
            var r = new RegisteredApplication();
            try
            {
                r.Name = FileManager.AssocQueryString(FileManager.AssocStr.FriendlyAppName, extension);
            }
            catch (Exception ex)
            {
            }

            try
            {
                r.Path = FileManager.AssocQueryString(FileManager.AssocStr.Executable, extension);
            }
            catch (Exception ex)
            {
            }

            return r;
        }

        private void ReadParseTextStatic()
        {
            // Runs on the thread pool and is not awaited by the caller. Each file's path is the
            // base path joined to a constant with no separator added, so the constant must supply
            // any separator.
            Task.Factory.StartNew(() =>
            {
                // php
                var lines = File.ReadAllLines(Settings.GetBaseMampPath() + Constants.PHPSourceBasePath);
                string[] delimiterChars = {"|||"};
                foreach (var line in lines)
                {
                    // Splits on the literal "|||": for "a|||b|||c", the key is "a", the value is
                    // "b", and "c" is dropped. A line without the delimiter yields one element, so
                    // splitted[1] throws. The exception is captured in the task, and the remaining
                    // files are not read.
                    string[] splitted = line.Split(delimiterChars, StringSplitOptions.None);
                    SourceMetaData.PHPSourceBase.Add(splitted[0], splitted[1]);
                }

                // html
                lines = File.ReadAllLines(Settings.GetBaseMampPath() + Constants.HTMLSourceBasePath);
                foreach (var line in lines)
                {
                    string[] splitted = line.Split(delimiterChars, StringSplitOptions.None);
                    SourceMetaData.HTMLSourceBase.Add(splitted[0], splitted[1]);
                }
                // Javascript
                lines = File.ReadAllLines(Settings.GetBaseMampPath() + Constants.JavascriptSourceBasePath);
                foreach (var line in lines)
                {
                    string[] splitted = line.Split(delimiterChars, StringSplitOptions.None);
                    SourceMetaData.JavaScriptSourceBase.Add(splitted[0], splitted[1]);
                }
                // Perl
                lines = File.ReadAllLines(Settings.GetBaseMampPath() + Constants.PerlSourceBasePath);
                foreach (var line in lines)
                {
                    string[] splitted = line.Split(delimiterChars, StringSplitOptions.None);
                    SourceMetaData.PerlSourceBase.Add(splitted[0], splitted[1]);
                }
                // Python
                lines = File.ReadAllLines(Settings.GetBaseMampPath() + Constants.PythonSourceBasePath);
                foreach (var line in lines)
                {
                    string[] splitted = line.Split(delimiterChars, StringSplitOptions.None);
                    SourceMetaData.PythonSourceBase.Add(splitted[0], splitted[1]);
                }
                // Ruby
                lines = File.ReadAllLines(Settings.GetBaseMampPath() + Constants.RubySourceBasePath);
                foreach (var line in lines)
                {
                    string[] splitted = line.Split(delimiterChars, StringSplitOptions.None);
                    SourceMetaData.RubySourceBase.Add(splitted[0], splitted[1]);
                }
            });
        }

        private void InitilizeMetaDataAndDefaultApplications()
        {
            Task.Factory.StartNew(() =>
            {
                // ReadParseTextStatic starts its own task and returns, so keyword parsing may
                // still be running when the next continuation starts.
                ReadParseTextStatic();
                InitializeCloneDataFromDbContext();

            }).ContinueWith(continuation =>
            {
                data.IsBonjourInstalled = true;
                log.Add2Log("I", "Checking Bonjour service is installed.");

                // One sample extension per category (.txt, .png, .pdf, .avi) stands for text,
                // image, PDF and movie handlers. This query runs on a thread-pool continuation,
                // before the UI step.
                AppData.lstTextHandlers =
                    MAMPCore.Utility.FileManager.RegistryGetRegisteredApplicationExtended(".txt").ToList();

                AppData.lstImageHandlers =
                    MAMPCore.Utility.FileManager.RegistryGetRegisteredApplicationExtended(".png").ToList();

                AppData.lstPDFHandlers =
                    MAMPCore.Utility.FileManager.RegistryGetRegisteredApplicationExtended(".pdf").ToList();

                AppData.lstMovieHandlers =
                    MAMPCore.Utility.FileManager.RegistryGetRegisteredApplicationExtended(".avi").ToList();
            }).ContinueWith(continuation =>
            {
                // Runs on the UI context. Each handler is added to its category list and to
                // OpenWithMenuItemsAll, so a handler registered for two of these extensions
                // appears twice in the combined list.
                foreach (var text1 in AppData.lstTextHandlers)
                {
                    data.OpenWithMenuItemsText.Add(text1);
                    data.OpenWithMenuItemsAll.Add(text1);
                }

                foreach (
                    var image1 in
                    AppData.lstImageHandlers)
                {
                    data.OpenWithMenuItemsImage.Add(image1);
                    data.OpenWithMenuItemsAll.Add(image1);
                }

                foreach (var pdf1 in AppData.lstPDFHandlers)
                {
                    data.OpenWithMenuItemsPDF.Add(pdf1);
                    data.OpenWithMenuItemsAll.Add(pdf1);
                }

                foreach (var movie1 in AppData.lstMovieHandlers)
                {
                    data.OpenWithMenuItemsMovie.Add(movie1);
                    data.OpenWithMenuItemsAll.Add(movie1);
                }

                // When no image handler was found, the known browsers are offered for images
                // instead. They are added only to the image list, not to OpenWithMenuItemsAll.
                if (data.OpenWithMenuItemsImage.Count < 1)
                {
                    foreach (var brws in data.BrowsersAll)
                    {
                        BitmapImage browserIcon = BrowserHelper.GetFileIcon(brws.IconPath);
                        data.OpenWithMenuItemsImage.Add(new RegisteredApplication()
                        {
                            Name = brws.Name,
                            Path = brws.ExePath,
                            AppDerivedName = brws.Name,
                            IconBitmapImage = browserIcon
                        });
                    }
                }

                //set their properties Text
                //if setting for text is empty set it as the first in list
                if (data.DefTextApp == null || data.DefTextAppPath == null)
                {
                    // If either the saved name or the saved path is null, both are replaced from
                    // the first text handler. With no handlers, the settings stay as they were.
                    // The icon is taken from the executable path extracted from the shell open
                    // command.
                    var firstDefaultItem = AppData.lstTextHandlers.FirstOrDefault();
                    if (firstDefaultItem != null)
                    {
                        data.DefTextApp = firstDefaultItem.Name;
                        data.DefTextAppPath = firstDefaultItem.Path;
                        data.DefTextAppDerivedName = firstDefaultItem.AppDerivedName;
                        // get icon path
                        if (data.DefTextAppPath != null)
                            data.DefTextAppIcon =
                                BrowserHelper.GetFileIconSimple(
                                    FileManager.GetExecutablePathFromShellRegistryOpenPath(
                                        data.DefTextAppPath));
                    }
                }
                else if (data.DefTextAppIcon == null && data.DefTextAppPath != null)
                {
                    // Saved settings are kept as they are. Only a missing icon is filled in from
                    // the stored path.
                    data.DefTextAppIcon = BrowserHelper.GetFileIconSimple(
                        FileManager.GetExecutablePathFromShellRegistryOpenPath(data.DefTextAppPath));
                }

                //set their properties Image
                //if setting for text is empty set it as the first in list
                if (data.DefImageApp == null || data.DefImageAppPath == null)
                {
                    // Same rule as for text: the first image handler replaces an incomplete saved
                    // setting, and the icon is derived from its path.
                    var firstDefaultItem = AppData.lstImageHandlers.FirstOrDefault();
                    if (firstDefaultItem != null)
                    {
                        data.DefImageApp = firstDefaultItem.Name;
                        data.DefImageAppPath = firstDefaultItem.Path;
                        data.DefImageAppDerivedName = firstDefaultItem.AppDerivedName;
                        // get icon path
                        if (data.DefImageAppPath != null)
                            data.DefImageAppIcon =
                                BrowserHelper.GetFileIconSimple(
                                    FileManager.GetExecutablePathFromShellRegistryOpenPath(
                                        data.DefImageAppPath));
                    }
                }
                else if (data.DefImageAppIcon == null && data.DefImageAppPath != null)
                {
                    // Fills only a missing image icon while keeping the saved image application.
                    data.DefImageAppIcon =
                        BrowserHelper.GetFileIconSimple(
                            FileManager.GetExecutablePathFromShellRegistryOpenPath(data.DefImageAppPath));
                }
                //set their properties PDF
                //if setting for text is empty set it as the first in list
                if (data.DefPDFApp == null || data.DefPDFAppPath == null)
                {
                    // Same rule for PDF: the first PDF handler replaces an incomplete saved
                    // setting.
                    var firstDefaultItem = AppData.lstPDFHandlers.FirstOrDefault();
                    if (firstDefaultItem != null)
                    {
                        data.DefPDFApp = firstDefaultItem.Name;
                        data.DefPDFAppPath = firstDefaultItem.Path;
                        data.DefPDFAppDerivedName = firstDefaultItem.AppDerivedName;
                        // get icon path
                        if (data.DefPDFAppPath != null)
                            data.DefPDFAppIcon =
                                BrowserHelper.GetFileIconSimple(
                                    FileManager.GetExecutablePathFromShellRegistryOpenPath(
                                        data.DefPDFAppPath));
                    }
                }
                else if (data.DefPDFAppIcon == null && data.DefPDFAppPath != null)
                {
                    // Fills only a missing PDF icon.
                    data.DefPDFAppIcon =
                        BrowserHelper.GetFileIconSimple(
                            FileManager.GetExecutablePathFromShellRegistryOpenPath(data.DefPDFAppPath));
                }
                //set their properties Movie
                //if setting for text is empty set it as the first in list
                if (data.DefMovieApp == null || data.DefMovieAppPath == null)
                {
                    // Same rule for movies: the first movie handler replaces an incomplete saved
                    // setting.
                    var firstDefaultItem = AppData.lstMovieHandlers.FirstOrDefault();
                    if (firstDefaultItem != null)
                    {
                        data.DefMovieApp = firstDefaultItem.Name;
                        data.DefMovieAppPath = firstDefaultItem.Path;
                        data.DefMovieAppDerivedName = firstDefaultItem.AppDerivedName;
                        // get icon path
                        if (data.DefMovieAppPath != null)
                            data.DefMovieAppIcon =
                                BrowserHelper.GetFileIconSimple(
                                    FileManager.GetExecutablePathFromShellRegistryOpenPath(
                                        data.DefMovieAppPath));
                    }
                }
                else if (data.DefMovieAppIcon == null && data.DefMovieAppPath != null)
                {
                    // Fills only a missing movie icon.
                    data.DefMovieAppIcon =
                        BrowserHelper.GetFileIconSimple(
                            FileManager.GetExecutablePathFromShellRegistryOpenPath(data.DefMovieAppPath));
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Builds the php.ini menu items for the available PHP versions
        /// </summary>
        private void CheckAndHideMenuPHPItems()
        {
            // Checks whether the Apache executable is 64-bit. When it is, PHP 5.4.x entries are
            // left out of the menu.
            var isApache64bit = SytemInformation.CheckIfExeIs64bit(Settings.GetBaseMampPath() + Constants.ApacheExePath);
            var menuitem = MenuPHPVersions;
            // Clearing first lets the menu be rebuilt without duplicate entries.
            menuitem.Items.Clear();
            foreach (PHPVersionBundle singleitem in data.PHPVersionList)
            {
                var attrname = "php" + singleitem.phpversion;
                var mi = new MenuItem();
                mi.Header = "PHP " + singleitem.phpversion + " php.ini";
                mi.Click += MenuItem_Template_Click;
                // WPF element names cannot contain dots, so "7.1.2" becomes "php7x1x2".
                mi.Name = attrname.Replace(".", "x");
                if (isApache64bit && singleitem.phpversion.StartsWith("5.4."))
                {
                }
                else
                {
                    menuitem.Items.Add(mi);
                }
            }
        }

        private void data_PhpVersionChanged()
        {
            // ElementAt(0) throws if the hosts PHP list is empty. The entry's version text becomes
            // the caption followed by the selected version in parentheses, for example "<caption>
            // (7.1.2)".
            var singleitem = data.PHPVersionListHosts.ElementAt(0);
            singleitem.phpversion = ZENVOFEN.Properties.Resources.ControlPanel_HostsDefaultCaption + " (" + data.PhpVersionSelectedText + ")";
        }

        #endregion Private Methods

        private void InitilizeDataOnStart()
        {
            // Host data is loaded first, before the PHP and browser lists.
            InitData();
            log.Add2Log("I", "Init PHP settings.");
            phpsettings = new PHPSettings();
            phpErrorsList = new List<string>();
            // Fourteen error-level constants are added in a fixed order, which is the order they
            // keep in the list.
            phpErrorsList.Add(Constants.PhpError_E_ALL);
            phpErrorsList.Add(Constants.PhpError_E_ERROR);
            phpErrorsList.Add(Constants.PhpError_E_RECOVERABLE_ERROR);
            phpErrorsList.Add(Constants.PhpError_E_WARNING);
            phpErrorsList.Add(Constants.PhpError_E_PARSE);
            phpErrorsList.Add(Constants.PhpError_E_NOTICE);
            phpErrorsList.Add(Constants.PhpError_E_STRICT);
            phpErrorsList.Add(Constants.PhpError_E_CORE_ERROR);
            phpErrorsList.Add(Constants.PhpError_E_CORE_WARNING);
            phpErrorsList.Add(Constants.PhpError_E_COMPILE_ERROR);
            phpErrorsList.Add(Constants.PhpError_E_COMPILE_WARNING);
            phpErrorsList.Add(Constants.PhpError_E_USER_ERROR);
            phpErrorsList.Add(Constants.PhpError_E_USER_WARNING);
            phpErrorsList.Add(Constants.PhpError_E_USER_NOTICE);

            log.Add2Log("I", "Adding browsers.");
            try
            {
                // Each browser is added in its own synchronous Invoke. The worker waits until the
                // UI thread has added it to both browser collections.
                foreach (var single in webbrowsers.browsers)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        data.BrowsersAll.Add(single);
                        data.BrowsersAllList.Add(single);
                    }));
                }


                // The four FTP types are added in one UI call. If anything in this block throws,
                // the error is logged, and the lists may be left partly filled.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    data.FTPTypesAll.Add("FTP");
                    data.FTPTypesAll.Add("FTP with Implicit SSL");
                    data.FTPTypesAll.Add("FTP with TLS/SSL");
                    data.FTPTypesAll.Add("SFTP with Password");
                }));
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "There was an error in generating browser list");
                log.Add2Log("E", "Exception:" + FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
            }

            log.Add2Log("I", "Finished InitilizeDataOnStart.");
        }
        private void InitData()
        {
            log.Add2Log("I", "Init smtp host data.");
            log.Add2Log("I", "init host collection data.");
            // Loads the hosts collection that later steps, such as first-host lookup and
            // recent-host loading, rely on.
            InitHostCollectionData();
            data.MAMP_EXTRA_SITE_NAME = "";
        }
    }
}
