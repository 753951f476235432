using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using MAMPPRO.Helper;
using MAMPPRO.Model;
using MAMPPRO.UserControls;
using MAMPPRO.Utility;
using Newtonsoft.Json;
using UserControl = System.Windows.Controls.UserControl;

namespace MAMPPRO
{
    /// <summary>
    /// Interaction logic for extrasinstall.xaml
    /// </summary>
    public partial class ExtrasInstaller : WindowBase, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Shared model passed in by the opener. It is the window's DataContext, supplies ports,
        /// hosts and the action mode, and receives manifest parameter defaults through reflection
        /// in InitDataForInstallation and ShowPackageFields.
        /// </summary>
        private Model.Model data;

        /// <summary>
        /// Local path of the downloaded installer archive, the base path plus
        /// Constants.mamppackinstaller_file_path. It is set before each installer download and
        /// checked for existence in CompletedInstallerDownload.
        /// </summary>
        private string mampinstallerfile { get; set; }
        private MAMPInstaller mampinstall { get; set; }
        /// <summary>
        /// Repository entry chosen in lstExtras. Its manifestPath, packagePath, packageHash and
        /// icon drive the manifest fetch, the package download, the hash check and the saved
        /// record. It stays null until a package is selected, and GetPackageManifestJson throws in
        /// that case.
        /// </summary>
        private SinglePackage packageToBeInstalled { get; set; }
        /// <summary>
        /// Where the package archive goes inside the unpacked installer folder under the selected
        /// host's document root. The cached or downloaded archive is copied here and hashed from
        /// here.
        /// </summary>
        private string mampinstallerpackagefilename { get; set; }
        /// <summary>
        /// Cache location of the package archive: the base path plus
        /// Constants.mampinstaller_file_cache_path plus the file name taken from the package URL. A
        /// later install of the same package can reuse it when the download is skipped.
        /// </summary>
        private string mampextrasfile { get; set; }
        /// <summary>
        /// Manifest of the package being installed, set by CompletedJSONPackage. Its parameters
        /// build the input fields, and SavePackageInstalledData stores its name and version rather
        /// than the repository entry's.
        /// </summary>
        private PackageManifest allRepoPackages { get; set; }

        /// <summary>
        /// Uninstall options copied from the checkboxes when the user confirms. Both are written
        /// into every uninstaller config, and for host removal the delete-all-files flag also makes
        /// TakeNextExtraToRemove remove the document root.
        /// </summary>
        bool optionUnistallDeleteAllFiles = false;
        bool optionUnistallDeleteDatabase = false;

        /// <summary>
        /// Parameter values keyed by field control Name, built in InstallExtraAfterPackageDownload.
        /// It stays null until then, so GetMampExtrasDictinoaryItem must only be called after that
        /// step.
        /// </summary>
        private IDictionary<string, string> mampExtrasDictionary { get; set; }

        /// <summary>
        /// Read only by CheckUnistaller. It must be assigned from outside before that method runs,
        /// or the call throws a NullReferenceException.
        /// </summary>
        public MAMPInstaller mampuninstall { get; set; }
        /// <summary>
        /// Base URL of a repository server picked at random. The repository list, icons, installer
        /// archive, manifest and package archive URLs are all built from whatever value it holds at
        /// that moment, and several steps reassign it.
        /// </summary>
        private string repositoryServer;
        /// <summary>
        /// Suffix used when writing the PHP ini for the installer scripts. The ini path is later
        /// rebuilt as the all-users conf folder plus "php", the version number, this suffix and
        /// ".ini", so both places depend on this one value.
        /// </summary>
        private string inisuffix = "-instl";

        /// <summary>
        /// Set to true only by CancelRemoveHostPackage_Click. Nothing in this class reads it; the
        /// opener can check it after the window closes.
        /// </summary>
        public bool IsCancelled { get; set; }

        /// <summary>
        /// Packages of the host being removed. NextRemoveHostPackage_Click fills it and each
        /// TakeNextExtraToRemove call takes one entry, so the uninstalls run strictly one after
        /// another.
        /// </summary>
        private Queue<PackageInstalled> hostExtras = new Queue<PackageInstalled>(); 

        /// <summary>
        /// Constructor initializer with data
        /// </summary>
        /// <param name="dataArg">Data</param>
        public ExtrasInstaller(Model.Model dataArg)
        {
            InitializeComponent();
            data = dataArg;
            // Bindings in the window resolve against the shared model from here on.
            this.DataContext = data;
            IsCancelled = false;
        }

        /// <summary>
        /// Function for downloading extra package list
        /// </summary>
        private void addNewExtra()
        {
            ct.Add2Log("I", "Adding package to virtual host.");
            download = new MAMPCore.Utility.FileDownloader();
            // Each call picks a server at random through NetworkHelper and formats it into the
            // server template. The icon URLs built later use the same value.
            repositoryServer = String.Format(Constants.mamprepository_server, NetworkHelper.RandomizeMAMPRepositoryServerName());
            // The repository URL embeds the executing assembly's file version, so each build asks
            // for its own package list.
            var url = repositoryServer + String.Format(Constants.mamprepository_url, FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly()));
            FileManager.GetMAMPFileVersionAsDouble(Assembly.GetExecutingAssembly());
            var versionURL = FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());
            url = repositoryServer + String.Format(Constants.mamprepository_url, versionURL);
            ct.Add2Log("I", "Url to fetch repository: " + url);
            // The list is fetched as a string. Success goes to CompletedJSONRepository; failure
            // goes to the fallback, which retries with Constants.versionFallbackTo in place of
            // this build's version.
            download.DownloadAsString(url, CompletedJSONRepository, NotCompletedJSONRepositoryTryFallbackVersion);
        }

        /// <summary>
        /// Load enumerated itens in rendered window
        /// </summary>
        /// <param name="e">Event</param>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // On close, any running download is cancelled and the installer folder under the
            // selected host's document root is deleted. The download getter creates a downloader
            // when none exists, so this block runs on every close in every mode. Errors are
            // swallowed so they do not interrupt closing.
            this.Closing += (arg, ob) =>
                                {
                                    if (download != null)
                                    {
                                            try
                                            {
                                                download.CancelDownload();
                                                // selectedVirtualHostData may be null when no host
                                                // is selected; then only the download is cancelled.
                                                if (WindowBase.selectedVirtualHostData != null)
                                                {
                                                    FileManager.DeleteDirectory(string.Format("{0}\\{1}\\",
                                                                                              WindowBase.
                                                                                                  selectedVirtualHostData
                                                                                                  .documentroot,
                                                                                              Constants.
                                                                                                  mampinstaller_app));
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                ex.Message.ToString();
                                            }
                                    }
                                };
            // Install mode: Next will run ContinueWithInstallingExtra, the repository-download
            // panel (layout 0) is shown and the package list is requested. Returning skips the
            // other branches.
            if (data.actionInstaller == EnumExtrasAction.AddNew)
            {
                handlerAfterMampInstallerDownloaded = ContinueWithInstallingExtra;
                ExtrasChangeLayouts(0);
                addNewExtra();
                return;
            }
            else if (data.actionInstaller == EnumExtrasAction.DeleteHost)
            {
                // Host removal mode. If hostToBeInstalled is null, no handler, caption or layout
                // is set here.
                if (data.hostToBeInstalled != null)
                {
                    // In this mode CompletedInstallerDownload calls the handler directly once the
                    // installer archive is unpacked, which starts the queued uninstall chain.
                    handlerAfterMampInstallerDownloaded = TakeNextExtraToRemove;
                    lblRemovingHost.Text = String.Format(MAMPPRO.Properties.Resources.ExtrasInstall_RemoveHostCaption,
                                                        data.hostToBeInstalled.servername);
                    lblCaptionRemoveDataBasesForHost.Content =
                            String.Format(MAMPPRO.Properties.Resources.ExtrasInstall_RemoveHostDeleteFilesCaption,
                                          data.hostToBeInstalled.servername);
                    // The database checkbox starts unchecked in both cases. It is enabled only
                    // when the host has at least one installed package to uninstall.
                    if (data.hostToBeInstalled.installedPackages.Count() > 0)
                    {
                        this.chkRemoveHostDeleteDatabases.IsChecked = false;
                        this.chkRemoveHostDeleteDatabases.IsEnabled = true;
                    }
                    else
                    {
                        this.chkRemoveHostDeleteDatabases.IsChecked = false;
                        this.chkRemoveHostDeleteDatabases.IsEnabled = false;
                    }
                    // A document root that FileManager.IsThisSystemOrSpecialFolder reports as
                    // special gets the delete-all-files box unchecked and disabled.
                    // TakeNextExtraToRemove then never calls RemoveDirectory on that root from
                    // this dialog.
                    if (FileManager.IsThisSystemOrSpecialFolder(data.hostToBeInstalled.documentroot))
                    {
                        ct.Add2Log("W", String.Format("Host: {0} is using special folder: {1}",
                            data.hostToBeInstalled.servername, data.hostToBeInstalled.documentroot));
                        this.chkRemoveHostDeleteAllFiles.IsChecked = false;
                        this.chkRemoveHostDeleteAllFiles.IsEnabled = false;
                    }
                    // Layout 5 is the host-removal options panel. Work starts only when
                    // NextRemoveHostPackage_Click is confirmed.
                    ExtrasChangeLayouts(5);
                    return;
                }
            }
            else if (data.singleSelectionPackage != null)
            {
                // Single-package uninstall. No handler is needed because
                // NextUNInstallPackage_Click chains its own callbacks. The captions below also
                // read hostToBeInstalled, so the opener must set both it and
                // singleSelectionPackage.
                handlerAfterMampInstallerDownloaded = null;
                lblRemovingExtra.Content = String.Format(MAMPPRO.Properties.Resources.ExtrasInstall_RemoveExtraCaption,
                                                         data.singleSelectionPackage.packagename,
                                                         data.hostToBeInstalled.servername);
                lblRemoveDatabaseDesc.Text =
                        String.Format(MAMPPRO.Properties.Resources.ExtrasInstall_RemoveExtraDeleteDatabaseDesc,
                                      data.singleSelectionPackage.packagename);
                lblRemoveFilesDesc.Text =
                        String.Format(MAMPPRO.Properties.Resources.ExtrasInstall_RemoveExtraRemoveFilesDesc,
                                      data.singleSelectionPackage.packagename);
                // Layout 4 shows the single-package uninstall options.
                ExtrasChangeLayouts(4);
            }
        }

        /// <summary>
        /// Receives the repository text. A null deserialization result, for example from the text
        /// null, shows an error and closes the window; malformed JSON throws from DeserializeObject
        /// inside this callback.
        /// </summary>
        private void CompletedJSONRepository(Object text, Object args)
        {
            var json = (string)text;
            var allpacks = JsonConvert.DeserializeObject<List<MAMPPRO.Model.SinglePackage>>(json);
            if (allpacks == null)
            {
                NotValidJSONRepositoryMessage();
                return;
            }
            ct.Add2Log("I", "Fetched package repository information.");
            // The block runs on the UI thread, so SynchronizationContext.Current below is the UI
            // context. The block only starts a worker thread and returns, so icon downloads happen
            // off the UI thread.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate
                                                                                                      {

                                                                                                          SynchronizationContext sc =
                                                                                                              SynchronizationContext
                                                                                                                  .
                                                                                                                  Current;
                                                                                                          // The worker walks every package in list order,
                                                                                                          // loading one icon at a time, then hands the
                                                                                                          // finished list back to the UI thread.
                                                                                                          Thread
                                                                                                              thread = new
                                                                                                                          Thread
                                                                                                                          (
                                                                                                                          delegate ()
                                                                                                                              {

                                                                                  foreach (SinglePackage apps in allpacks)
                                                                                  {
                                                                                      // The icon URL is the resources template filled with
                                                                                      // the current server and the package's icon name.
                                                                                      var imgurl = string.Format(Constants.mamprepository_resources_icons, repositoryServer, apps.icon);     
                                                                                      // The cache file is named by the Base64 form of the
                                                                                      // icon string, so two packages share a cached file
                                                                                      // only when their icon strings are identical.
                                                                                      var iconHashedName = Conversions.EncodeBase64(apps.icon);

                                      // Cache path: the base path, the installer app folder, the
                                      // cache folder, then images.
                                      var imagefilename = GetBaseMampPath() + "\\" + Constants.mampinstaller_app + "\\"
                                      + Constants.cachefolder + "\\images\\" + iconHashedName;
                                      imagefilename = FileManager.ClearExcessBackSlashes(imagefilename);
                                      ct.Add2Log("I", "Package icon path: " + imagefilename);
                                                                                      // Cache miss: the icon is downloaded both to the
                                                                                      // cache file and into a stream that becomes the
                                                                                      // image.
                                                                                      if (!File.Exists(imagefilename))
                                    {
                                        ct.Add2Log("I", "Fetching package icon: " + imagefilename);
                                        Stream stream = null;
                                        try
                                        {

                                            stream = WebHelper.DownloadImage(new Uri(imgurl), imagefilename);
                                            // Send blocks the worker until the UI thread has built
                                            // the BitmapImage from the stream. An unfrozen
                                            // BitmapImage belongs to the thread that created it,
                                            // so it must be made on the thread whose bindings show
                                            // it. The next package starts only afterwards.
                                            sc.Send(p =>
                                                {
                                                    ct.Add2Log("I", "Fetching package icon.");
                                                    var image = new BitmapImage();
                                                    image.BeginInit();
                                                    image.StreamSource = (Stream) p;
                                                    image.EndInit();
                                                    apps.Image = image;
                                                    ct.Add2Log("I", "Package icon fetched ok.");
                                                }, stream);
                                        }
                                                                                          catch (Exception e)
                                        {
                                            // A failed download leaves that package's Image unset;
                                            // the package still appears in the list, without an
                                            // icon.
                                            ct.Add2Log("E",
                                                       "There was an error in fethcing Extras icon: " + imgurl);
                                            ct.Add2Log("E", e.GetAllMessagesFromExceptionAndInnerException());
                                            continue;
                                        }

                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Cache hit: the file is opened and decoded on the UI
                                            // thread, and CacheOption.OnLoad makes EndInit read
                                            // the whole image at once.
                                            sc.Send(p =>
                                            {
                                                ct.Add2Log("I", "Icon file exists, loading bitmap icon.");
                                                var filestream = new FileStream(imagefilename, FileMode.Open, FileAccess.Read);
                                                var imageNew = new BitmapImage();
                                                imageNew.BeginInit();
                                                imageNew.StreamSource = (Stream)filestream;
                                                imageNew.CacheOption = BitmapCacheOption.OnLoad;
                                                imageNew.EndInit();
                                                apps.Image = imageNew;
                                                ct.Add2Log("I","Bitmap icon loaded.");
                                                

                                            }, null);
                                        }
                                        catch (Exception e)
                                        {
                                            // A decode failure is logged, and that package also
                                            // keeps no image.
                                            ct.Add2Log("E", "There was an error in decoding Extras icon. ");
                                            ct.Add2Log("E", e.GetAllMessagesFromExceptionAndInnerException());
                                        }
                                    }
                                }

                    // Runs after every icon has been tried. The list is cleared first so a
                    // repeated load does not duplicate entries, then refilled with every
                    // repository entry, and the list panel (layout 1) is shown.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
                                                                                                            {
                                                                                                                data.
                                                                                                                    InstalledPackagesList
                                                                                                                    .Clear
                                                                                                                    ();
                                                                                                                foreach
                                                                                                                    (
                                                                                                                    var
                                                                                                                        both
                                                                                                                        in
                                                                                                                        allpacks
                                                                                                                    )
                                                                                                                {
                                                                                                                    data.
                                                                                                                        InstalledPackagesList
                                                                                                                        .
                                                                                                                        Add
                                                                                                                        (
                                                                                                                        both
                                                                                                                        );
                                                                                                                }
                                                                                                                ct
                                                                                                                    .
                                                                                                                    Add2Log
                                                                                                                    (
                                                                                                                    "I",
                                                                                                                    "Added all packages to host.");
                                                                                                                ExtrasChangeLayouts
                                                                                                                    (1);
                                                                                                            }
                                                );

               }
                                                                                              );
                                                                                              // Starting the thread is the last thing the
                                                                                              // UI-thread block does.
                                                                                              thread.Start();
                                                                                          }
                                                                                          );


        }


        /// <summary>
        /// Second attempt after the first list download fails, with a fresh downloader, a newly
        /// picked server and Constants.versionFallbackTo in the URL instead of the build's version.
        /// Success lands in the same CompletedJSONRepository; a second failure goes to
        /// NotCompletedJSONRepository.
        /// </summary>
        void NotCompletedJSONRepositoryTryFallbackVersion(Object sender)
        {
            download = new MAMPCore.Utility.FileDownloader();
            //Do a random server selection just before downloading
            repositoryServer = String.Format(Constants.mamprepository_server, NetworkHelper.RandomizeMAMPRepositoryServerName());
            var url = repositoryServer + String.Format(Constants.mamprepository_url, Constants.versionFallbackTo);
            download.DownloadAsString(url, CompletedJSONRepository, NotCompletedJSONRepository);
        }

        void NotCompletedJSONRepository(Object sender)
        {
            String jsonRepository = null;
            ct.Add2Log("E", "There was an error in downloading JSON repository information.");
            if (!String.IsNullOrEmpty(jsonRepository))
            {
                CompletedJSONRepository(jsonRepository, null);
                return;
            }
            // With no list available, the error dialog closes the window once it is acknowledged.
            ShowErrorInformation(MAMPPRO.Properties.Resources.ExtrasIntall_MAMPInstaller,
                                         MAMPPRO.Properties.Resources.ExtrasIntall_notdownloadinstallerError);
        }

        /// <summary>
        /// Shown when the repository text deserializes to null; the window closes after OK.
        /// </summary>
        private void NotValidJSONRepositoryMessage()
        {
            ShowErrorInformation(MAMPPRO.Properties.Resources.ExtrasInstall_ExtrasJsonNotValid_Caption,
                                        MAMPPRO.Properties.Resources.ExtrasInstall_ExtrasJsonNotValid);        
        }

        /// <summary>
        /// Generic installer failure dialog. It marshals to the UI thread so download and process
        /// callbacks can call it, and it closes the window once OK is returned.
        /// </summary>
        void ShowMAMPInstallerErrorInformation()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate
                                                                                                     {
                                                                                                         if (
                                                System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ExtrasIntall_notdownloadinstallerError, MAMPPRO.Properties.Resources.ExtrasIntall_MAMPInstaller,
                                                                             MessageBoxButton.OK, MessageBoxImage.Error) ==
                                                MessageBoxResult.OK)
                                                                                                         {
                                                                                                             this.Close();
                                                                                                         }
                                                                                                     });
        }

        /// <summary>
        /// Same as above with caller-supplied caption and message. Many error paths that end the
        /// flow go through here.
        /// </summary>
        private void ShowErrorInformation(String caption, String message)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                                                                                                     {
                                                                                                         if (
                                                System.Windows.MessageBox.Show(message, caption,
                                                                             MessageBoxButton.OK, MessageBoxImage.Error) ==
                                                MessageBoxResult.OK)
                                                                                                         {
                                                                                                             this.Close();
                                                                                                         }
                                                                                                     });
        }


        /// <summary>
        /// Unlike the two dialogs above, this one runs on the calling thread and does not close the
        /// window. Callers return right after it, leaving the progress panel on screen.
        /// </summary>
        void ShowMAMPArchiveInstallerInfomration()
        {
            System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ExtrasIntall_Couldnotdecompress, MAMPPRO.Properties.Resources.ExtrasIntall_MAMPInstaller,
                                         MessageBoxButton.OK, MessageBoxImage.Error);
        }


        /// <summary>
        /// Shows exactly one of six panels: 0 repository download, 1 package list, 2 progress, 3
        /// installer fields, 4 single-package uninstall options, 5 host removal options. Any other
        /// number changes nothing. Cases 4 and 5 do not return early, but the later checks cannot
        /// match, so the result is the same.
        /// </summary>
        private void ExtrasChangeLayouts(int num)
        {
            if (num == 0)
            {
                //extras repository update package
                extrasPackageInstallerDownloadRepository.Visibility = Visibility.Visible;
                extrasPackagesAvailable.Visibility = Visibility.Collapsed;
                extrasPackageInstalling.Visibility = Visibility.Collapsed;
                extrasInstallerFields.Visibility = Visibility.Collapsed;
                extrasPackageUnInstallOptions.Visibility = Visibility.Collapsed;
                extrasHostRemoveOptions.Visibility = Visibility.Collapsed;
                return;
            }
            if (num == 1)
            {
                //extras list
                extrasPackageInstallerDownloadRepository.Visibility = Visibility.Collapsed;
                extrasPackagesAvailable.Visibility = Visibility.Visible;
                extrasPackageInstalling.Visibility = Visibility.Collapsed;
                extrasInstallerFields.Visibility = Visibility.Collapsed;
                extrasPackageUnInstallOptions.Visibility = Visibility.Collapsed;
                extrasHostRemoveOptions.Visibility = Visibility.Collapsed;
                return;
            }
            if (num == 2)
            {
                extrasPackageInstallerDownloadRepository.Visibility = Visibility.Collapsed;
                extrasPackagesAvailable.Visibility = Visibility.Collapsed;
                extrasPackageInstalling.Visibility = Visibility.Visible;
                extrasInstallerFields.Visibility = Visibility.Collapsed;
                extrasPackageUnInstallOptions.Visibility = Visibility.Collapsed;
                extrasHostRemoveOptions.Visibility = Visibility.Collapsed;
                return;
            }
            if (num == 3)
            {
                extrasPackageInstallerDownloadRepository.Visibility = Visibility.Collapsed;
                extrasPackagesAvailable.Visibility = Visibility.Collapsed;
                extrasPackageInstalling.Visibility = Visibility.Collapsed;
                extrasInstallerFields.Visibility = Visibility.Visible;
                extrasPackageUnInstallOptions.Visibility = Visibility.Collapsed;
                extrasHostRemoveOptions.Visibility = Visibility.Collapsed;
                return;
            }
            if(num == 4)
            {
                extrasPackageInstallerDownloadRepository.Visibility = Visibility.Collapsed;
                extrasPackagesAvailable.Visibility = Visibility.Collapsed;
                extrasPackageInstalling.Visibility = Visibility.Collapsed;
                extrasInstallerFields.Visibility = Visibility.Collapsed;
                extrasPackageUnInstallOptions.Visibility = Visibility.Visible;
                extrasHostRemoveOptions.Visibility = Visibility.Collapsed;
            }

            if (num == 5)
            {
                extrasPackageInstallerDownloadRepository.Visibility = Visibility.Collapsed;
                extrasPackagesAvailable.Visibility = Visibility.Collapsed;
                extrasPackageInstalling.Visibility = Visibility.Collapsed;
                extrasInstallerFields.Visibility = Visibility.Collapsed;
                extrasPackageUnInstallOptions.Visibility = Visibility.Collapsed;
                extrasHostRemoveOptions.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        ///  Current file downloader, created on first use
        /// </summary>
        FileDownloader download
        {
            get
            {
                if (_download == null)
                {
                    // Callers still assign a new downloader before each transfer, so in the flows
                    // below no downloader is used for two requests.
                    _download = new FileDownloader();
                }
                return _download;
            }
            set { _download = value; }
        }

        /// <summary>
        /// Total size of the package archive, set by CompletedFileSizeExtra. Progresspackage reads
        /// it when turning a percentage into a time estimate.
        /// </summary>
        long bytesToDownload = 0;
        /// <summary>
        /// Last percentage reported by Progresspackage.
        /// </summary>
        int previouspercent = 0;
        long bytesCompleted = 0;
        private FileDownloader _download;
        /// <summary>
        /// Step run once the installer archive is ready. It is ContinueWithInstallingExtra in
        /// install mode, invoked from NextInstallPackage_Click, and TakeNextExtraToRemove in host
        /// removal mode, invoked from CompletedInstallerDownload. It is null for a single-package
        /// uninstall.
        /// </summary>
        private MAMPCore.Utility.ServiceHelper.HandleRequest handlerAfterMampInstallerDownloaded;

        /// <summary>
        /// Double-clicking a package behaves like the add button; the handler ignores sender and
        /// event arguments.
        /// </summary>
        private void lstExtras_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            addPackageInstall_Click(null, null);
        }

        private void addPackageInstall_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected this is null. The installer download still runs, and
            // GetPackageManifestJson then throws.
            packageToBeInstalled = (SinglePackage) this.lstExtras.SelectedItem;
            // The installer archive, not the package itself, is fetched first into the base path,
            // and CompletedInstallerDownload unpacks it and then asks for the package manifest.
            // ProgressChanged only restarts the stopwatch, so this download shows no percentage.
            InstallerWaitProgress(true, false);
            ExtrasChangeLayouts(2);
            download = new FileDownloader();
            var addonURL = repositoryServer + Constants.mamppackinstaller_path_toinstallerfile;
            mampinstallerfile = GetBaseMampPath() + Constants.mamppackinstaller_file_path;
            download.DoDownload(addonURL, mampinstallerfile, CompletedInstallerDownload, ProgressChanged);
        }

        /// <summary>
        /// Returns to the package list without removing the unpacked installer folder; the Closing
        /// handler deletes that folder later.
        /// </summary>
        private void CancelInstallPackage_Click(object sender, RoutedEventArgs e)
        {
            ExtrasChangeLayouts(1);
        }

        private void NextInstallPackage_Click(object sender, RoutedEventArgs e)
        {
            // Validation may show its own dialog and also rewrites the site path field text, so it
            // runs before anything is started.
            if (CheckParamsForInstallingPackage())
            {
                // Single-uninstall mode leaves the handler null, and reaching this point then
                // throws.
                if (handlerAfterMampInstallerDownloaded != null)
                {
                    // Switches to the progress panel with the bar visible before the handler
                    // starts downloading.
                    InstallerWaitProgress(true, true);
                    ExtrasChangeLayouts(2);
                    handlerAfterMampInstallerDownloaded();
                }
                else
                {
                    ct.Add2Log("E","Handler for download is null.");
                    throw new Exception("Handler for download is null.");
                }
            }
        }

        /// <summary>
        /// Final install step, reached once the package archive has passed the hash check. It
        /// gathers the field values, writes the installer config, prepares a PHP ini and starts the
        /// PHP installer script. The output arrives in phpinstallerFinished, failures in
        /// phperrorFinished.
        /// </summary>
        void InstallExtraAfterPackageDownload()
        {
            ct.Add2Log("I", "Started configuration for installing extra.");
            InstallerWaitProgress(true, false);
            ExtrasChangeLayouts(2);
            showInstallerWait.Content = MAMPPRO.Properties.Resources.ExtrasIntall_Pleasewait;
            var mysqlport = data.mysqlport.ToString();
            // The stored MySQL password is passed through Conversions.basicconverttodec before it
            // goes into the config.
            var passwordputty = Conversions.basicconverttodec(appDataSettings.mysqlpassword);
            mampExtrasDictionary = new Dictionary<string, string>();
            // Every InstallerFiledUserControl in the panel contributes its Name and text,
            // including collapsed fields for parameters whose show flag is false, so hidden
            // parameters still reach the installer.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(spInstallPackagePanel); i++)
            {
                try
                {
                    Visual hostEntry = (Visual)VisualTreeHelper.GetChild(spInstallPackagePanel, i);
                    if (hostEntry is InstallerFiledUserControl)
                    {
                        var child = (InstallerFiledUserControl) hostEntry;
                        // Dictionary.Add throws on a duplicate Name, and the catch below skips
                        // that control, so the first field with a given name wins.
                        mampExtrasDictionary.Add(child.Name, child.UserControltxtMainText);
                    }
                }
                catch (Exception e)
                {
                    e.Message.ToString();
                }
            }
            ct.Add2Log("I", "Start of creating configuration for mampinstaller configuration.");
            // Config path: the selected host's document root, the installer app folder and the
            // config file name, joined with backslashes and passed through
            // FileManager.ClearExcessBackSlashes.
            var appFileConfigMAMPExtrasInstaller =
                                    FileManager.ClearExcessBackSlashes(string.Format
                                        (@"{0}\{1}\{2}", WindowBase.selectedVirtualHostData.documentroot,
                                            Constants.mampinstaller_app, Constants.mampinstallerconf));
            // Address of the host's site, built from the Apache and SSL ports, server name, SSL
            // flag and IP, for the installer to use.
            var linkToMampExtrasWebPage =
                NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport,
                                                            WindowBase.selectedVirtualHostData.servername, WindowBase.selectedVirtualHostData.sslenabled, WindowBase.selectedVirtualHostData.hostip);
            MAMPInstaller.CreateConfigForMAMPInstaller(linkToMampExtrasWebPage, GetBaseMampPath(),
                                                       WindowBase.selectedVirtualHostData.documentroot, appFileConfigMAMPExtrasInstaller,
                                                       WindowBase.selectedVirtualHostData.servername, mampExtrasDictionary,
                                                       "127.0.0.1", passwordputty, mysqlport);
            ct.Add2Log("I", "Created configuration for mampinstaller configuration.");
            ct.Add2Log("I", "Configuration file for extra:" + appFileConfigMAMPExtrasInstaller);
            // PHP settings are loaded before a version is chosen below.
            PHPSettings.InitPhpSettings();
            var usedPhpVersion = string.Empty;
            try
            {
                // The version comes from PHPSettings.GetLatest54PHPVersion, and the number is its
                // Value with "php" removed. A Value of "php5.4.10" gives "5.4.10", which names
                // both the ini file and the bin folder.
                var phpapp = PHPSettings.GetLatest54PHPVersion();
                var config = new Configurator(Settings.GetAllUsersMAMPFolder(), true, 0, true);
                var phpExecutedNum = phpapp.Value.Replace("php", string.Empty);
                // Writes the ini for that one version with inisuffix; appFilePhpIni below is built
                // from the same number and suffix.
                config.UpdatePHPConfigFileForSinglePHPVersion(Constants.APP_PHP, phpExecutedNum, phpapp, phpapp.Value, inisuffix);
                usedPhpVersion = phpExecutedNum;
            }
            catch (Exception e)
            {
                ct.Add2Log("E", "Error in creating and setting max 5.4 php version for Extras Install.");
                ct.Add2Log("E", "Exception is: " + e.GetAllMessagesFromExceptionAndInnerException());
                // Logged and rethrown, so no installer process is started without a PHP version.
                throw e;
            }
            ct.Add2Log("I", "Used php version for Extras Installer:" + usedPhpVersion);
            var appFileInstaller =
                                    FileManager.ClearExcessBackSlashes(string.Format
                                        (@"{0}\{1}\{2}", WindowBase.selectedVirtualHostData.documentroot, Constants.mampinstaller_app,
                                            Constants.mamp_installer));
            var appFilePhpIni =
                FileManager.ClearExcessBackSlashes(string.Format(@"{0}php{1}{2}.ini", Settings.GetAllUsersConfFolder(),
                                                                       usedPhpVersion, inisuffix));
            ct.Add2Log("I", "Executing php command handler for installing extra, start of installing.");
            // Relative to the base path passed as the first argument below. For version "5.4.10"
            // this is bin\php\php5.4.10\php.exe.
            string phpbinpath = "bin\\php\\php" + usedPhpVersion + "\\php.exe";
            // -f names the script and -c the ini. Both paths are wrapped in quotes so spaces in
            // the document root do not split them.
            string installerapppath = " -f \"" + appFileInstaller + "\" -c \"" + appFilePhpIni + "\"";
            ct.Add2Log("I", "phpbinpath:" + phpbinpath);
            ct.Add2Log("I", "installerapppath:" + installerapppath);
            // Runs the command with the base path as working folder. The script's output goes to
            // phpinstallerFinished and failures go to phperrorFinished.
            ProcessStartHelper.DoShellExecuteCommandErrorResultHandler(GetBaseMampPath(), 
                phpbinpath, installerapppath,
                                    phpinstallerFinished, phperrorFinished);
        }

        /// <summary>
        /// Handles the PHP installer's output, which is expected to be JSON for InstallerResult.
        /// Empty output, unparsable output and a nonzero code are all treated as failures. Code 0
        /// saves the installed package and removes the installer folder.
        /// </summary>
        private void phpinstallerFinished(String result)
        {
            ct.Add2Log("I", "result after installing extra:###"+result+"###");
            if (string.IsNullOrEmpty(result))
            {
                ct.Add2Log("E", "Result is null or empty, error in installing extra.");
                // Empty output: an error dialog and then close, both on the UI thread.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate
                                                                                                         {
                                                                                                             System.Windows.MessageBox.
                                                                                                                 Show(
                                                                                         MAMPPRO.Properties.Resources.ExtrasIntall_errorinstalling,
                                                                                         MAMPPRO.Properties.Resources.ExtrasIntall_Installererror,
                                                                                         MessageBoxButton.OK,
                                                                                         MessageBoxImage.Error);
                                                                                             this.Close();
                                                                                         });
                return;
            }


            InstallerResult iresult = null;
            try
            {
                // Only JsonException is caught here. iresult stays null for that case and for the
                // literal text null.
                iresult = JsonConvert.DeserializeObject<InstallerResult>(result);
            }
            catch (JsonException jex)
            {
                ct.Add2Log("E", "Result could not be deserialized: " + jex.Message);
            }
            // ShowErrorInformation also closes the window.
            if (iresult == null)
            {
                ct.Add2Log("E", "After deserilize result code is null. Aborting save.");
                ShowErrorInformation(MAMPPRO.Properties.Resources.ExtrasIntall_Installererror,
                                     MAMPPRO.Properties.Resources.ExtrasIntall_errorinstalling);
                return;
            }
            ct.Add2Log("I", "Result code is : "+iresult.code);
            // Everything after this touches the UI and the shared model, so it runs on the UI
            // thread.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
                                                                                                    {
                                                                                                        if (iresult.
                                                                                                                code == 0)
                                                                                                        {
                                                                                                            ct.Add2Log("I",
                                                                                                                "Saving package installed data.");
                                                                                                            // Adds a new PackageInstalled with id 0 to the host
                                                                                                            // in HostsCollection; nothing is stored in the
                                                                                                            // database yet.
                                                                                                            SavePackageInstalledData
                                                                                                                ((int)
                                                                                                                 WindowBase.
                                                                                                                     selectedVirtualHostData
                                                                                                                     .id,
                                                                                                                 iresult,
                                                                                                                 packageToBeInstalled
                                                                                                                    );

                                                                                                            // Single throws unless exactly one host in the
                                                                                                            // collection has the selected id.
                                                                                                            VirtualHosts selectedVirtHost = 
                                                                                                                data.HostsCollection.Single(b => b.id == (int)WindowBase.selectedVirtualHostData.id);

                                                                                                            
                                                                                                            // A fresh Model context is used for persistence,
                                                                                                            // separate from the shared model.
                                                                                                            using (var dd = new Model.Model())
                                                                                                            {
                                                                                                                var currentvirtualhost =
                                                                                                                    dd.VirtualHostsData.SingleOrDefault(
                                                                                                    a =>
                                                                                                    a.id ==
                                                                                                    (int)WindowBase
                                             .selectedVirtualHostData
                                             .id);
                                                                                                                // If the database has no row for the host, nothing
                                                                                                                // is saved, and the lookups below find nothing
                                                                                                                // either.
                                                                                                                if(currentvirtualhost!=null){
                                                                                                                // id 0 marks records not yet saved. The Where is
                                                                                                                // deferred and evaluated in the foreach, and each
                                                                                                                // such record is added to the stored host's package
                                                                                                                // list before SaveContext persists it.
                                                                                                                var newPackages = 
                                                                                                                selectedVirtHost.installedPackages.Where((unsaved)=> unsaved.id == 0);
                                                                                                                foreach(var packageInst in newPackages){
                                                                                                                    currentvirtualhost.installedPackages.Add(packageInst);
                                                                                                                }
                                                                                                                SaveContext(dd, data);
                                                                                                                }
                                                                                                                // Second pass: the stored host is read again, and
                                                                                                                // each in-memory record whose id is still 0 is
                                                                                                                // matched by site path, site name, package name and
                                                                                                                // database name. The stored id is copied back so
                                                                                                                // RemovePackageForVirtualHost can later find and
                                                                                                                // delete the row. SingleOrDefault throws if two
                                                                                                                // stored records match all four fields.
                                                                                                                var currentvirtualhostAgain =
                                                                                                                    dd.VirtualHostsData.SingleOrDefault(
                                                                                                    a =>
                                                                                                    a.id ==
                                                                                                    (int)WindowBase
                                             .selectedVirtualHostData
                                             .id);
                                                                                                                var newPackagesAgain =
                                                                                                                selectedVirtHost.installedPackages.Where((unsaved) 
                                                                                                                => unsaved.id == 0);
                                                                                                                foreach(var pack in newPackagesAgain){
                                                                                                                    var innerpack = pack;
                                                                                                                    if(currentvirtualhostAgain!=null){
                                                                                                                    var innerpackid= currentvirtualhostAgain.installedPackages
                                                                                                                        .SingleOrDefault(
                                                                                                                        (existing) =>
                                                             existing.sitepath ==
                                                             innerpack.sitepath &&
                                                             existing.sitename ==
                                                             innerpack.sitename &&
                                                             existing.packagename ==
                                                             innerpack.packagename &&
                                                             existing.dbname ==
                                                             innerpack.dbname);
                                                                                                                    if(innerpackid!=null){
                                                                                                                        pack.id = innerpackid.id;
                                                                                                                    }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                            ct.Add2Log("I",
                                                                                                                "Finished saving extras data and deleting destination directory.");
                                                                                                            // Success: a confirmation, then the unpacked
                                                                                                            // installer folder is deleted and the window closes.
                                                                                                            System.Windows.MessageBox.
                                                                                                                Show(
                                                                                        MAMPPRO.Properties.Resources.ExtrasIntall_Extrainstalled,
                                                                                        MAMPPRO.Properties.Resources.ExtrasIntall_ExtrainstalledTitle,
                                                                                        MessageBoxButton.OK,
                                                                                        MessageBoxImage.Information);
                                                                                                            FileManager.DeleteDirectory(string.Format("{0}\\{1}\\",
                                    WindowBase.
                                        selectedVirtualHostData.
                                        documentroot,
                                    Constants.
                                        mampinstaller_app));
                                                                                                            this.Close();
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            // Nonzero code: the script's description is shown as
                                                                                                            // the error text.
                                                                                                            ct.Add2Log(
                                                                                                                "E",
                                                                                                                "There was an error for saving installer data:" + iresult.
                                                                                                                                                                         description);
                                                                                                            System.Windows.MessageBox.
                                                                                                                Show(
                                                                                                                    iresult.
                                                                                                                        description,
                                                                                                                    MAMPPRO.Properties.Resources.ExtrasIntall_Installererror,
                                                                                                                    MessageBoxButton.OK,
                                                                                                                    MessageBoxImage.Hand);
                                                                                                            // The installer folder is removed, and the log line
                                                                                                            // is written only when DeleteDirectory returns true.
                                                                                                            if (
                                        FileManager.DeleteDirectory(string.Format("{0}\\{1}\\",
                                    WindowBase.
                                        selectedVirtualHostData.
                                        documentroot,
                                    Constants.
                                        mampinstaller_app)))
                                    {
                                        ct.Add2Log("I",
                                                   "Deleted instalation folder for mampinstaller: " +
                                                   WindowBase.selectedVirtualHostData.documentroot + "\\" +
                                                   Constants.mampinstaller_app + "\\");
                                    }
                                                                                                            try
                                                                                                            {
                                                                                                                // The site folder chosen in the MAMP_EXTRA_SITE_PATH
                                                                                                                // control is also deleted, with a trailing backslash
                                                                                                                // added to match the other directory paths. If no
                                                                                                                // path was chosen, nothing is deleted. Any failure
                                                                                                                // is logged and the window still closes.
                                                                                                                if(MAMP_EXTRA_SITE_PATH.lblselectedPath.Content != null){
                                                                                                                    var path = MAMP_EXTRA_SITE_PATH.
                                                                                                                                       lblselectedPath.
                                                                                                                                       Content.
                                                                                                                                       ToString();
                                                                                                                    if(!path.EndsWith("\\")){
                                                                                                                        path += "\\";
                                                                                                                    }

                                                                                                                    FileManager.DeleteDirectory(path);
                                                                                                                    ct.Add2Log("I",
                                                                                                                   "Deleted instalation folder for extra:" +
                                                                                                                   path);
                                                                                                            
                                                                                                        }}
                                                                                                            catch (Exception)
                                                                                                            {
                                                                                                                ct.Add2Log("E",
                                                                                                                    "Could not delete instalation folder for extra in: "+WindowBase.selectedVirtualHostData.documentroot);
                                                                                                            }
                                                                                                            this.Close();
                                                                                                        }
                                                                                                    }); 
        }

        /// <summary>
        /// Process failure: the exception goes to SaveExceptionMessagesAndTrace, an error is shown
        /// and the window closes on the UI thread. No record is saved, and the Closing handler
        /// removes the unpacked installer folder.
        /// </summary>
        private void phperrorFinished(Exception exc)
        {
            ct.Add2Log("E", "There was an error in installing extra.");
            SaveExceptionMessagesAndTrace(exc);
             this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate
                                                                                                     {
                                                                                                         System.Windows.MessageBox.
                                                                               Show(
                                                                                   MAMPPRO.Properties.Resources.ExtrasIntall_errorwhileinstalling,
                                                                                   MAMPPRO.Properties.Resources.ExtrasIntall_Installererror,
                                                                                   MessageBoxButton.OK,
                                                                                   MessageBoxImage.Error);
                                                                                                         this.Close();
                                                                                                     });
            
        }

        protected void SaveOnlyOneVirtualHost(int hostid, Model.Model dataModel)
        {
        }


        /// <summary>
        /// Builds the installed-package record from four sources: the manifest (name, version), the
        /// field dictionary (site name, path, start page, admin page), the installer result
        /// (uninstall paths, database) and the repository entry (icon, localized description). It
        /// is only appended to the in-memory host; phpinstallerFinished writes it to the database.
        /// </summary>
        private void SavePackageInstalledData(int virtualHostID, InstallerResult iresult,SinglePackage package  )
        {
            PackageInstalled packIns = new PackageInstalled();
            // Single throws unless exactly one host has this id.
            var vhost = data.HostsCollection.Single(b => b.id == virtualHostID);
            
            var descToSave = Conversions.GetPackageDescriptionBasedOnLanguage(package.info);
                packIns.virtualhostid = virtualHostID;
                packIns.packagename = allRepoPackages.name;
                packIns.version = allRepoPackages.version;
                // A field name that no control had becomes an empty string through
                // GetMampExtrasDictinoaryItem.
                packIns.sitename = GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_NAME");
                packIns.sitepath = GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH");

                // The result's path list is stored as one quoted, comma-separated string that
                // later goes into the uninstaller config.
                packIns.unistallPaths = CreateUninstallStringFromArray(iresult.path);
                packIns.startpage = GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_START_PAGE");
                packIns.sitepathadmin = GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_ADMIN_PAGE");
                packIns.dbname = iresult.database;
                packIns.active = true;
                packIns.logourl = package.icon;
                packIns.description = descToSave;

                vhost.installedPackages.Add(packIns);
           
        }

        /// <summary>
        /// Joins items as quoted, comma-separated text: a and b give "a","b", and a single item
        /// gives "a". An empty collection gives an empty string, and a null one throws at the
        /// foreach. The parameter hides the data field inside this method.
        /// </summary>
        private string CreateUninstallStringFromArray(ICollection<string> data)
        {
            var finalCommaString = string.Empty;
            int i = 0;
            foreach (var d in data)
            {
                // Only the first item gets no leading comma.
                if (i == 0)
                {
                    finalCommaString = finalCommaString + "\"" + d + "\"";
                }
                else
                {
                    finalCommaString = finalCommaString + ",\"" + d + "\"";
                }
                i++;
            }
            return finalCommaString;
        }

        /// <summary>
        /// Returns the value for a field name, or an empty string when no field had that name.
        /// </summary>
        private string GetMampExtrasDictinoaryItem(String item)
        {
            if(mampExtrasDictionary.ContainsKey(item)){
            return mampExtrasDictionary[item].ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Opens a Model context, builds a query for the selected host's installed packages and
        /// disposes the context.
        /// </summary>
        private void InitMAMPExtras()
        {
            using (var dd = new Model.Model())
            {
                var host = WindowBase.selectedVirtualHostData.id;
                var query = dd.installedPackages.Where(a =>a.virtualhostid== WindowBase.selectedVirtualHostData.id);  
            }
        }

        /// <summary>
        /// Checks the visible installer fields in panel order and stops at the first failure with a
        /// dialog. Only three names are checked: the database name must not already exist in MySQL,
        /// the admin e-mail must be valid, and the site path must not point at a folder that
        /// already holds files. Hidden fields are not checked.
        /// </summary>
        private bool CheckParamsForInstallingPackage()
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(spInstallPackagePanel); i++)
            {
                Visual hostEntry = (Visual)VisualTreeHelper.GetChild(spInstallPackagePanel, i);
                if (hostEntry is InstallerFiledUserControl)
                {
                    var childInstallField = (InstallerFiledUserControl)hostEntry;
                    if(childInstallField.Visibility == Visibility.Visible){
                    if (childInstallField.Name == "MAMP_EXTRA_DB_NAME")
                    {
                        if(DBHelper.DoesThisDBExistInMysql(childInstallField.UserControltxtMainText)){
                            System.Windows.MessageBox.Show(
                                                                                MAMPPRO.Properties.Resources.ExtrasIntall_alreadyexists,
                                                                                MAMPPRO.Properties.Resources.ExtrasIntall_Databasename,
                                                                                MessageBoxButton.OK,
                                                                                MessageBoxImage.Error);
                            return false;
                        }
                    }
                    else if (childInstallField.Name == "MAMP_EXTRA_ADMIN_EMAIL")
                    {
                        if(!EMailHelper.IsEmailAddressValid(childInstallField.UserControltxtMainText)){
                            System.Windows.MessageBox.Show(
                                                                                MAMPPRO.Properties.Resources.ExtrasIntall_addressnotvalid,
                                                                                MAMPPRO.Properties.Resources.ExtrasIntall_addressnotvalidTitle,
                                                                                MessageBoxButton.OK,
                                                                                MessageBoxImage.Error);
                            return false;
                        }
                    }
                    else if (childInstallField.Name == "MAMP_EXTRA_SITE_PATH")
                    {
                        var finalpath = String.Empty;
                        // A relative entry is resolved against the selected host's document root,
                        // so root C:\www and entry blog give C:\www\blog.
                        if (FileManager.IsPathAbsolute(childInstallField.UserControltxtMainText))
                        {
                            finalpath = childInstallField.UserControltxtMainText;
                        }
                        else
                        {
                            finalpath = selectedVirtualHostData.documentroot + "\\" +
                                        childInstallField.UserControltxtMainText;
                        }
                        // Rejected only when the folder exists and has at least one file directly
                        // inside it, and the entry is not blank and not "/". Subfolders alone do
                        // not count as files. A blank entry would resolve to the root itself and
                        // is accepted.
                        if (Directory.Exists(finalpath) && Directory.GetFiles(finalpath).Length > 0 &&  !string.IsNullOrWhiteSpace(childInstallField.UserControltxtMainText) && !string.IsNullOrEmpty(childInstallField.UserControltxtMainText)
                            && !childInstallField.UserControltxtMainText.Equals(@"/"))
                        {
                            System.Windows.MessageBox.Show(
                                                                                MAMPPRO.Properties.Resources.ExtrasIntall_Selecteddirectory,
                                                                                MAMPPRO.Properties.Resources.ExtrasIntall_Directory,
                                                                                MessageBoxButton.OK,
                                                                                MessageBoxImage.Error);
                            return false;
                        }else{
                            // On acceptance the document root is cut out of the entry, so
                            // C:\www\blog becomes \blog. This edits the field even if a later
                            // field then fails validation.
                            childInstallField.UserControltxtMainText = childInstallField.UserControltxtMainText.Replace(selectedVirtualHostData.documentroot, String.Empty);
                        }
                    }               
                }
                }
            }
           // True when no visible field failed, which includes an empty panel.
           return true;
        }

        private void CancelUnInstallPackage_Click(object sender, RoutedEventArgs e)
        {
            // Leaves without uninstalling anything.
            this.Close();
        }

        /// <summary>
        /// Single-package uninstall. After confirmation the options are read, the progress panel is
        /// shown and the installer archive is downloaded again from a newly picked server;
        /// CompletedForUnistall continues. IsChecked.Value needs each checkbox to hold true or
        /// false.
        /// </summary>
        private void NextUNInstallPackage_Click(object sender, RoutedEventArgs e)
        {
            if (
                System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ExtrasIntall_uninstallpackage, MAMPPRO.Properties.Resources.ExtrasIntall_uninstallpackageTitle,
                                             MessageBoxButton.OKCancel, MessageBoxImage.Warning)==MessageBoxResult.OK)
            {
                optionUnistallDeleteAllFiles = chkUnistallDeleteAllFiles.IsChecked.Value;
                optionUnistallDeleteDatabase = chkUnistallDeleteDatabase.IsChecked.Value;
                InstallerWaitProgress(true, false);
                ExtrasChangeLayouts(2);
                download = new MAMPCore.Utility.FileDownloader();
                repositoryServer = String.Format(Constants.mamprepository_server, NetworkHelper.RandomizeMAMPRepositoryServerName());
                mampinstallerfile = GetBaseMampPath() + Constants.mamppackinstaller_file_path;
                var addonURL = repositoryServer + Constants.mamppackinstaller_path_toinstallerfile;
                download.DoDownload(addonURL, mampinstallerfile, CompletedForUnistall, ProgressChanged);
            }
        }

        /// <summary>
        /// Unpacks the installer archive into the selected host's document root, writes the
        /// uninstaller config for data.singleSelectionPackage, prepares the PHP ini and runs the
        /// uninstaller script.
        /// </summary>
        void CompletedForUnistall(object sender, AsyncCompletedEventArgs e)
        {
            String mampInstallerPackFile = GetBaseMampPath() + Constants.mamppackinstaller_file_path;
            // Success is judged only by the archive file being present; e.Cancelled and e.Error
            // are not read. When the file is missing, a dialog is shown but the window stays open.
            if(!File.Exists(mampInstallerPackFile))
            {
                MessageBox.Show(MAMPPRO.Properties.Resources.ExtrasIntall_MAMPUnInstallerNotAvail, MAMPPRO.Properties.Resources.ExtrasIntall_MAMPUnInstallerNotAvailTitle);
                return;
            }
            var folder = WindowBase.selectedVirtualHostData.documentroot;
                                                     folder = folder + "\\" + Constants.mampinstaller_app;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(folder);
            try
            {
                FileManager.ZipDecompress(mampInstallerPackFile, folder);
            }
            catch(Exception)
            {
                // A bad archive shows the decompress error. Unlike CompletedInstallerDownload,
                // this path does not delete the archive.
                ShowMAMPArchiveInstallerInfomration();
                return;
            }
            var mysqlport = data.mysqlport.ToString();
            var passwordputty = Conversions.basicconverttodec(appDataSettings.mysqlpassword);
            // The config gets the package's site name, path, stored uninstall paths and database
            // plus both option flags, so the script knows what to remove.
            MAMPInstaller.CreateConfigForMAMPUnInstaller(GetBaseMampPath(),WindowBase.selectedVirtualHostData.documentroot, WindowBase.selectedVirtualHostData.documentroot + "\\" + Constants.mampinstaller_app 
                                                       + "\\" + Constants.mamp_uninstallerconf, 
                                                         WindowBase.selectedVirtualHostData.servername, data.singleSelectionPackage.sitename, 
                                                         data.singleSelectionPackage.sitepath, data.singleSelectionPackage.unistallPaths, optionUnistallDeleteAllFiles, 
                                                         optionUnistallDeleteDatabase, "127.0.0.1", passwordputty, "utf-8", 
                                                         data.singleSelectionPackage.dbname, mysqlport);

            
            // The PHP version and ini are chosen exactly as for installing, so install and
            // uninstall run under the same version and ini.
            var usedPhpVersion = string.Empty;
            try
            {
                var phpapp = PHPSettings.GetLatest54PHPVersion();
                var config = new Configurator(Settings.GetAllUsersMAMPFolder(), true, 0, true);
                var phpExecutedNum = phpapp.Value.Replace("php", string.Empty);
                config.UpdatePHPConfigFileForSinglePHPVersion(Constants.APP_PHP, phpExecutedNum, phpapp, phpapp.Value, inisuffix);
                usedPhpVersion = phpExecutedNum;
            }
            catch (Exception ex)
            {
                ct.Add2Log("E", "Error in creating and setting max 5.4 php version for Extras Install.");
                ct.Add2Log("E", "Exception is: " + ex.GetAllMessagesFromExceptionAndInnerException());
                throw ex;
            }
            var appFileInstaller =
                                    FileManager.ClearExcessBackSlashes(string.Format
                                        (@"{0}\{1}\{2}", WindowBase.selectedVirtualHostData.documentroot, Constants.mampinstaller_app,
                                            Constants.mamp_uninstaller));
            var appFilePhpIni =
                FileManager.ClearExcessBackSlashes(string.Format(@"{0}php{1}{2}.ini", Settings.GetAllUsersConfFolder(),
                                                                       usedPhpVersion, inisuffix));
            // Success goes to phpuninstallerFinished and failure to phpuninstallErrorFinished.
            ProcessStartHelper.DoShellExecuteCommandErrorResultHandler(GetBaseMampPath(), 
                "bin\\php\\php" + usedPhpVersion + "\\php.exe", 
                                    " -f \"" + appFileInstaller + "\" -c \"" + appFilePhpIni+"\"",
                                    phpuninstallerFinished, phpuninstallErrorFinished);
        }

        /// <summary>
        /// Checks that the installer archive exists, records mampuninstall.new_un_version through
        /// UpdateLatestVersionInDb, and makes sure the installer folder exists under the selected
        /// host.
        /// </summary>
        private void CheckUnistaller()
        {
            String mampInstallerPackFile = GetBaseMampPath() + Constants.mamppackinstaller_file_path;
            if(!File.Exists(mampInstallerPackFile))
            {
                MessageBox.Show(MAMPPRO.Properties.Resources.ExtrasIntall_MAMPUnInstallerNotAvail, MAMPPRO.Properties.Resources.ExtrasIntall_MAMPUnInstallerNotAvailTitle);
                return;
            }
            mampuninstall.UpdateLatestVersionInDb(mampuninstall.new_un_version, true);
            var folder = WindowBase.selectedVirtualHostData.documentroot;
                                                     folder = folder + "\\" + Constants.mampinstaller_app;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Host removal. The confirmation text depends on whether all files will be deleted. On OK
        /// every installed package of the host is queued, the progress bar is shown and the
        /// installer archive is downloaded; CompletedInstallerDownload then calls
        /// TakeNextExtraToRemove.
        /// </summary>
        private void NextRemoveHostPackage_Click(object sender, RoutedEventArgs e)
        {
            optionUnistallDeleteAllFiles = chkRemoveHostDeleteAllFiles.IsChecked.Value;
            optionUnistallDeleteDatabase = chkRemoveHostDeleteDatabases.IsChecked.Value;
            String messageToShow = MAMPPRO.Properties.Resources.ExtrasIntall_DeleteHost;
            if(optionUnistallDeleteAllFiles)
            {
                messageToShow = MAMPPRO.Properties.Resources.ExtrasIntall_DeleteHostFilesDirectories;
            }
            if (System.Windows.MessageBox.Show(messageToShow, 
                MAMPPRO.Properties.Resources.ExtrasIntall_DeleteHostTitle,
                                             MessageBoxButton.OKCancel, MessageBoxImage.Warning)==MessageBoxResult.OK)
            {
                // Queued in the host's list order, which is the order the extras are uninstalled.
                foreach(var packageHost in data.hostToBeInstalled.installedPackages)
                {
                    hostExtras.Enqueue(packageHost);
                }


                this.InstallerWaitProgress(true, true);
                ExtrasChangeLayouts(2);
                // Hides the package name label and the install Cancel and Next buttons.
                ApperanceOfInstallerDynamicFields(false);
                repositoryServer = String.Format(Constants.mamprepository_server, NetworkHelper.RandomizeMAMPRepositoryServerName());
                mampinstallerfile = GetBaseMampPath() + Constants.mamppackinstaller_file_path;
                download = new MAMPCore.Utility.FileDownloader();
                var addonURL = repositoryServer + Constants.mamppackinstaller_path_toinstallerfile;
                download.DoDownload(addonURL, mampinstallerfile, CompletedInstallerDownload, ProgressChanged);
            }
        }

        /// <summary>
        /// Drives host removal as a chain. Each call either uninstalls the next queued extra, whose
        /// completion calls this method again, or, once the queue is empty, finishes the host. With
        /// extras A and B, the first call starts A, A's completion starts B, and B's completion
        /// removes the host and closes. A host with no extras goes straight to removal.
        /// </summary>
        void TakeNextExtraToRemove(){
            
            // Called from download and process callbacks, so the progress layout is set through
            // the dispatcher.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate{
                InstallerWaitProgress(true, false);
                ExtrasChangeLayouts(2);
            });
            PackageInstalled packageInstalled =null;
            if(hostExtras.Count>0)
            {
                packageInstalled = hostExtras.Dequeue();
                UninstallSingleExtra(packageInstalled);
                return;
            }
            // The host itself is removed only when the opener supplied
            // requestCallbackToRemoveHost. Otherwise the window just closes after the uninstalls.
            if(data.requestCallbackToRemoveHost!=null)
            {
                if(optionUnistallDeleteAllFiles)
                {
                    // Removing the document root is attempted only when delete-all-files was
                    // chosen. Failures are ignored, so the callback below still runs.
                    try
                    {
                        FileManager.RemoveDirectory(data.hostToBeInstalled.documentroot);
                    }
                    catch(Exception)
                    {

                    }
                }
                // The callback receives hostToBeInstalled.
                data.requestCallbackToRemoveHost(data.hostToBeInstalled);
            }
            CloseWndOnUIThread();
        }

        /// <summary>
        /// Closes the window on the UI thread, because callers may run on another thread
        /// </summary>
        private void CloseWndOnUIThread()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate{
                    this.Close();
             }
            );
        }

        /// <summary>
        /// Uninstalls one extra of the host being removed. CompletedInstallerDownload has already
        /// unpacked the installer archive, so only the uninstaller config is written, to the same
        /// path for every extra, before the PHP uninstaller runs.
        /// </summary>
        void UninstallSingleExtra(PackageInstalled extra){
             var mysqlport = data.mysqlport.ToString();
            var passwordputty = Conversions.basicconverttodec(appDataSettings.mysqlpassword);
            MAMPInstaller.CreateConfigForMAMPUnInstaller(Settings.GetBaseMampPath(), data.hostToBeInstalled.documentroot, data.hostToBeInstalled.documentroot + "\\" + Constants.mampinstaller_app 
                                                       + "\\" + Constants.mamp_uninstallerconf, 
                                                         data.hostToBeInstalled.servername, extra.sitename, 
                                                         extra.sitepath, extra.unistallPaths, optionUnistallDeleteAllFiles, 
                                                         optionUnistallDeleteDatabase, "127.0.0.1", passwordputty, "utf-8", 
                                                        extra.dbname, mysqlport);

            var usedPhpVersion = string.Empty;
            try
            {
                var phpapp = PHPSettings.GetLatest54PHPVersion();
                var config = new Configurator(Settings.GetAllUsersMAMPFolder(), true, 0, true);
                var phpExecutedNum = phpapp.Value.Replace("php", string.Empty);
                config.UpdatePHPConfigFileForSinglePHPVersion(Constants.APP_PHP, phpExecutedNum, phpapp, phpapp.Value, inisuffix);
                usedPhpVersion = phpExecutedNum;
            }
            catch (Exception e)
            {
                ct.Add2Log("E", "Error in creating and setting max 5.4 php version for Extras Install.");
                ct.Add2Log("E", "Exception is: " + e.GetAllMessagesFromExceptionAndInnerException());
                throw e;
            }
            var appFileInstaller =
                                    FileManager.ClearExcessBackSlashes(string.Format
                                        (@"{0}\{1}\{2}", data.hostToBeInstalled.documentroot, Constants.mampinstaller_app,
                                            Constants.mamp_uninstaller));
            var appFilePhpIni =
                FileManager.ClearExcessBackSlashes(string.Format(@"{0}php{1}{2}.ini", Settings.GetAllUsersConfFolder(),
                                                                       usedPhpVersion, inisuffix));
            // Completion continues the chain through UninstallSingleExtraFinished, and an error
            // stops it in UninstallSingleExtraErrorFinished.
            ProcessStartHelper.DoShellExecuteCommandErrorResultHandler(GetBaseMampPath(), "bin\\php\\php"
                                                                                          + usedPhpVersion + "\\php.exe",
                                    " -f \"" + appFileInstaller + "\" -c \"" + appFilePhpIni + "\"",
                 UninstallSingleExtraFinished, UninstallSingleExtraErrorFinished);
        }

        /// <summary>
        /// Any failed uninstall ends host removal: a warning is shown and the window closes.
        /// Remaining queued extras are not processed, and the host-removal callback is not called.
        /// </summary>
        void UninstallSingleExtraErrorFinished(Exception e)
        {
            MessageBox.Show(MAMPPRO.Properties.Resources.ExtrasIntall_couldnotremove, MAMPPRO.Properties.Resources.ExtrasIntall_Removinghosts, MessageBoxButton.OK, MessageBoxImage.Warning);
            CloseWndOnUIThread();
        }

        /// <summary>
        /// The script's output is not examined; any completed run counts as done and the chain
        /// moves on.
        /// </summary>
        void UninstallSingleExtraFinished(String result){

             TakeNextExtraToRemove();
        }


        /// <summary>
        /// Single-package uninstall finished. On the UI thread the record is removed from the model
        /// and database, the installer folder under hostToBeInstalled is deleted and the window
        /// closes. The script output is not examined.
        /// </summary>
        private void phpuninstallerFinished(String result)
        {
            ct.Add2Log("I","Finished uninstalling extra.");
                                                                                                     this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate
                                                                                                                                                                                     {
                                                                                                                                                                                        RemovePackageForVirtualHost();
                                                                                                                                                                                        InitMAMPExtras();
                                                                                                                                                                                        FileManager.
                                                                                                                        DeleteDirectory(
                                                                                                                            data.
                                                                                                                                hostToBeInstalled.
                                                                                                                                documentroot +
                                                                                                                            "\\" +
                                                                                                                            Constants.
                                                                                                                                mampinstaller_app +
                                                                                                                            "\\");
                                                                                                                                        this.Close();
                                                                                                     });
        }

        /// <summary>
        /// Removes data.singleSelectionPackage from the in-memory host by id; Single throws unless
        /// exactly one package matches. When its id is not 0, the matching database row is also
        /// deleted and saved. A record that was never stored keeps id 0, so only the in-memory copy
        /// is removed.
        /// </summary>
        private void RemovePackageForVirtualHost()
        {
            if (data.singleSelectionPackage != null)
            {
                var host =
                    data.HostsCollection.Single(c => c.id == WindowBase.selectedVirtualHostData.id);
                
                var packId =
                        host.installedPackages.Single(b => b.id == data.singleSelectionPackage.id);
                host.installedPackages.Remove(packId);
                using (var db = new Model.Model())
                {
                    if(data.singleSelectionPackage.id!=0)
                    {
                        var pack = db.installedPackages.Single(b => b.id==data.singleSelectionPackage.id);
                        db.installedPackages.Remove(pack);
                        SaveContext(db, data);
                    }
                }

            }
        }

        /// <summary>
        /// The package record is kept, and the dialog closes the window.
        /// </summary>
        private void phpuninstallErrorFinished(Exception exc)
        {
            ct.Add2Log("E", "There was an error in uninstalling extra: " + exc.Message);
            ShowErrorInformation(MAMPPRO.Properties.Resources.ExtrasIntall_uninstallpackageTitle, MAMPPRO.Properties.Resources.ExtrasIntall_couldnotremove);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void CancelInstall_Click(object sender, RoutedEventArgs e)
        {
            // Closes without starting any work.
            this.Close();

        }


        /// <summary>
        /// Shows the installer-field header and buttons and hides the progress area, or the
        /// reverse, with the progress bar visible.
        /// </summary>
        private void ApperanceOfInstallerDynamicFields(bool visible)
        {
            if (visible)
            {
                InstallerWaitProgress(false, false);
                lblPackageInstallerName.Visibility = Visibility.Visible;
                CancelInstallPackage.Visibility = Visibility.Visible;
                NextInstallPackage.Visibility = Visibility.Visible;
            }
            else
            {
                InstallerWaitProgress(true, true);
                lblPackageInstallerName.Visibility = Visibility.Collapsed;
                CancelInstallPackage.Visibility = Visibility.Collapsed;
                NextInstallPackage.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Shows image progress or percment download progress
        /// </summary>
        /// <param name="show">True for instalation progress</param> 
        /// <param name="progress">True for download progress</param>
        void InstallerWaitProgress(bool show, bool progress)
        {
            if (show)
            {
                spInstallProgress.Visibility = Visibility.Visible;
                imgProgessInstaller.Visibility = Visibility.Visible;
                showInstallerWait.Visibility = Visibility.Visible;
            }
            else
            {
                spInstallProgress.Visibility = Visibility.Collapsed;
                imgProgessInstaller.Visibility = Visibility.Collapsed;
                showInstallerWait.Visibility = Visibility.Collapsed;
            }
            // The second flag overrides the image visibility set above: true shows the percentage
            // bar instead of the progress image, false shows the image.
            if(progress)
            {
                pbFileDonwload.Visibility = Visibility.Visible;
                imgProgessInstaller.Visibility = Visibility.Collapsed;
            }
            else
            {
                pbFileDonwload.Visibility = Visibility.Collapsed;
                imgProgessInstaller.Visibility = Visibility.Visible;
            }

        }


        /// <summary>
        /// Failure callback that shows the generic installer error, which closes the window.
        /// </summary>
        void MAMPInstallerCheckNotCompleted(object sender)
        {
            ShowMAMPInstallerErrorInformation();
        }

        /// <summary>
        /// Shared by install and host removal after the installer archive download. A missing file
        /// shows the error and closes the window. Otherwise the archive is unpacked into the
        /// selected host's document root, under the installer app folder.
        /// </summary>
        void CompletedInstallerDownload(object sender, AsyncCompletedEventArgs e)
        {
            if(!File.Exists(mampinstallerfile))
            {
                ShowMAMPInstallerErrorInformation();
                return;
            }

            var folder = WindowBase.selectedVirtualHostData.documentroot;
            folder = folder + "\\" + Constants.mampinstaller_app;
            Directory.CreateDirectory(folder);
            try
            {
                FileManager.ZipDecompress(mampinstallerfile, folder);
            }
            catch (Exception)
            {
                ShowMAMPArchiveInstallerInfomration();
                // A bad archive is deleted after the message, and the flow stops with the window
                // still open.
                File.Delete(mampinstallerfile);
                return;
            }
            // Host removal goes straight to the queued uninstalls; install mode fetches the
            // package manifest next.
            if(data.actionInstaller == EnumExtrasAction.DeleteHost)
            {
                handlerAfterMampInstallerDownloaded();
                return;
            }
            GetPackageManifestJson(null, null);
            
        }
        /// <summary>
        /// Install handler run from NextInstallPackage_Click. On the UI thread it works out where
        /// the package archive goes, then either downloads it (size first, then the file) or copies
        /// the cached copy. Either way the archive is hash-checked before the installer starts.
        /// </summary>
        void ContinueWithInstallingExtra()
        {
            ct.Add2Log("I", "Entering installing extra step.");
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
            {
            // Package archive path inside the unpacked installer folder of the selected host.
            mampinstallerpackagefilename = WindowBase.selectedVirtualHostData.documentroot + "\\" +
              Constants.mampinstaller_app + "\\" + Constants.mamppackagefilename;
            
            // Cache path built from the file name of packagePath; it has to be known before
            // deciding whether to download.
            mampextrasfile = GetBaseMampPath() + Constants.mampinstaller_file_cache_path + FileDownloader.GetFileNameFromURL(packageToBeInstalled.packagePath); 
               if(packageToBeInstalled!=null)
               {
                   try
                   {
                    
                       // Downloads when InternetAvailable is true or no cached copy exists. The
                       // cache is used only when a cached file exists and InternetAvailable is
                       // false, which includes the case where the cache marker file forces offline
                       // use.
                       if (InternetAvailable() || !File.Exists(mampextrasfile))
                       {
                           
                           download = new MAMPCore.Utility.FileDownloader();
                           String packageURL = String.Format(Constants.mamprepository_resources_packages, repositoryServer, packageToBeInstalled.packagePath);
                           ct.Add2Log("I","Downloading mampextras file from url:" + packageURL);
                           
                           // The size request comes first; CompletedFileSizeExtra then starts the
                           // real download into the cache path.
                           download.GetFileSizeAsync(packageURL, mampextrasfile, CompletedFileSizeExtra, NotCompletedFileSizeExtra);
                           
                       }
                       else
                       {
                           if (!File.Exists(mampextrasfile))
                           {
                               ShowMAMPInstallerErrorInformation();
                               this.Close();
                               return;
                           }
                           else
                           {
                               // Offline path: the cached archive is copied over any earlier copy
                               // in the installer folder and hash-checked before installing.
                               ct.Add2Log("I", "Copying file from cache:" + mampextrasfile);
                               ct.Add2Log("I", "Copying file from cache:" + mampinstallerpackagefilename);
                               File.Copy(mampextrasfile, mampinstallerpackagefilename, true);
                               if (CheckPackageHash(packageToBeInstalled, mampinstallerpackagefilename))
                               {
                                   InstallExtraAfterPackageDownload();
                               }
                           }

                       }
                   }
                   catch (Exception)
                   {
                       // Any exception in this block shows the installer error dialog, which
                       // closes the window.
                       ShowMAMPInstallerErrorInformation();
                   }
               }
            });
        }

        /// <summary>
        /// Stores the total size for the estimate and starts the package download into the cache
        /// path, with Progresspackage reporting. The stopwatch is restarted so elapsed time counts
        /// from this start.
        /// </summary>
        void CompletedFileSizeExtra(long bytesTotal, string mampextrasfile, string packageUrl)
        {
            ct.Add2Log("I","Get file size for extra." + bytesTotal.ToString()+ " with package url: "+packageUrl);
            download = new MAMPCore.Utility.FileDownloader();
            bytesToDownload = bytesTotal;
            download.DoDownload(packageUrl, mampextrasfile, CompletedExtrasDownloadHandler, Progresspackage);
            sw.Restart();
        }

        /// <summary>
        /// Without a size the package is not downloaded, and the generic error closes the window.
        /// </summary>
        void NotCompletedFileSizeExtra()
        {
            ShowMAMPInstallerErrorInformation();
        }

        /// <summary>
        /// Times downloads for the estimate in Progresspackage. It is restarted when a package
        /// download starts or an installer progress event arrives, and stopped on package
        /// completion.
        /// </summary>
        private Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Progress handler for installer archive downloads; it updates no UI and only resets the
        /// stopwatch.
        /// </summary>
        void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            sw.Stop();

            sw.Restart();
        }

        /// <summary>
        /// Finished package download. On success the cached file is copied into the installer
        /// folder, hash-checked and installed. A cancelled or failed download is only logged,
        /// leaving the progress panel on screen.
        /// </summary>
        void CompletedExtrasDownloadHandler(object sender, AsyncCompletedEventArgs e)
        {
            sw.Stop();
            if (!e.Cancelled && e.Error == null)
            {
                ct.Add2Log("I", "Download completed:" + mampinstallerpackagefilename);
                File.Copy(mampextrasfile, mampinstallerpackagefilename, true);
                if (CheckPackageHash(packageToBeInstalled, mampinstallerpackagefilename))
                {
                    InstallExtraAfterPackageDownload();
                }
            }
            else
            {
                ct.Add2Log("E","Download was not successful:" + mampinstallerpackagefilename);
            }
        }

        /// <summary>
        /// Compares the package's packageHash with FileManager.CalculateExtrasFileHash of the
        /// copied file. A mismatch shows the error, closes the window and returns false so the
        /// caller does not install. A null package passes. The parameters hide the fields of the
        /// same names.
        /// </summary>
        bool CheckPackageHash(SinglePackage packageToBeInstalled, string mampinstallerpackagefilename)
        {
            if (packageToBeInstalled != null && packageToBeInstalled.packageHash != FileManager.CalculateExtrasFileHash(mampinstallerpackagefilename))
            {
                ShowMAMPInstallerErrorInformation();
                this.Close();
                return false;
            }
            return true;
        }

        /// <summary>
        /// False whenever the cache marker file Constants.fileServicesUseFileCache exists in the
        /// base folder, even if the network is up. Otherwise it returns the result of
        /// NetworkHelper.CheckIfInternetConnectionIsOn.
        /// </summary>
        bool InternetAvailable()
        {
            if(FileManager.FileExistsInMampFolder(Constants.fileServicesUseFileCache))
            {
                return false;
            }
            if (NetworkHelper.CheckIfInternetConnectionIsOn())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the bar and the remaining-time label. The byte count cancels out: bytes / (bytes
        /// / 100 × p) × elapsed = 100 × elapsed / p. At 25% after 10 s the total is 40 s, 30 s
        /// remain and the label shows 30s. At 2% after 10 s the total is 500 s, 490 s remain and
        /// the label shows 8m:10s.
        /// </summary>
        void Progresspackage(object sender, DownloadProgressChangedEventArgs e)
        {
            int lastAlert =e.ProgressPercentage;
            pbFileDonwload.Value = lastAlert;
            // Skipped until both the elapsed time and the percentage are above zero, which keeps
            // zero percent out of the division.
            if (sw.ElapsedMilliseconds > 0 && lastAlert > 0)
            {
                var elapsed_time = sw.ElapsedMilliseconds / 1000f;
                var total = bytesToDownload / 100f * lastAlert;
                var estimated_total_time = bytesToDownload / total * elapsed_time;
                var estimated_time = estimated_total_time - elapsed_time;
                var humanized_time = (int) estimated_time;
                var time_left = humanized_time + "s";
                // Above 59 seconds the label switches to whole minutes and zero-padded seconds.
                if (humanized_time > 59)
                {
                    TimeSpan t = new TimeSpan(0, 0, (int) estimated_time);
                    time_left = string.Format("{0}m:{1:00}s", (int)t.TotalMinutes, t.Seconds);
                }

                showInstallerWait.Content = "Loading extra (" + time_left + " left)";
            }
            previouspercent = e.ProgressPercentage;
        }

        /// <summary>
        /// Has an event-handler signature but is called directly with nulls from
        /// CompletedInstallerDownload. It downloads the selected package's manifest as text from
        /// the current server; a null package throws.
        /// </summary>
        private void GetPackageManifestJson(Object sender, AsyncCompletedEventArgs e)
        {
            if (packageToBeInstalled != null)
            {
                download = new MAMPCore.Utility.FileDownloader();
                String packageURL = String.Format(Constants.mamprepository_resources_packages, repositoryServer, packageToBeInstalled.manifestPath);
                download.DownloadAsString(packageURL, CompletedJSONPackage, NotCompletedJSONPackage);
            }
            else
            {
                throw new Exception("Package to be installed is null.");
            }
        }

        /// <summary>
        /// Parses the manifest into allRepoPackages and writes a reduced copy to the manifest file
        /// in the unpacked installer folder. The copy keeps name, version, author, packager,
        /// contents and each parameter's name, default, editable and show flags, but not
        /// localization or other manifest data. Then the fields are built and layout 3 is shown on
        /// the UI thread.
        /// </summary>
        private void CompletedJSONPackage(Object text, Object args)
        {
            var json = (string) text;
            var packageFile = WindowBase.selectedVirtualHostData.documentroot + "\\" +
                              Constants.mampinstaller_app + "\\" + Constants.mamppackagemanifestfile;
            // Text that deserializes to null leaves allRepoPackages null, and the property reads
            // below then throw.
            allRepoPackages = JsonConvert.DeserializeObject<PackageManifest>(json);
            
            var simplePackage = new InstallerManifest();
            simplePackage.name = allRepoPackages.name;
            simplePackage.version = allRepoPackages.version;
            simplePackage.author = allRepoPackages.author;
            simplePackage.packager = allRepoPackages.packager;
            simplePackage.contents = allRepoPackages.contents;
            simplePackage.parameters = new List<InstallParameter>();
            foreach (var pack in allRepoPackages.parameters)
            {
                var simpleparam = new InstallParameter();
                simpleparam.name = pack.name;
                simpleparam.@default = pack.@default;
                simpleparam.editable = pack.editable;
                simpleparam.show = pack.show;
                simplePackage.parameters.Add(simpleparam);
            }
            // Saved before the fields are shown, so the file exists before the installer script
            // can be started.
            var condenses = JsonConvert.SerializeObject(simplePackage);
            FileManager.SaveTextToFile(packageFile,condenses,null);
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate
                                                                                                     {
                                                                                                         ShowPackageFields(
                                    allRepoPackages);
                                                                                                         
                                                                                                         ExtrasChangeLayouts
                                                                                                             (3);
                                                                                                     });
            
        }

        /// <summary>
        /// Manifest download failed, and the error dialog closes the window.
        /// </summary>
        private void NotCompletedJSONPackage(Object text)
        {
            ct.Add2Log("E", "There was an error in downloading package manifest.");
            ShowErrorInformation("Package error", "There was an error in downloaded package data. Please try again later.");
        }

        /// <summary>
        /// Builds the input fields for the manifest through a chain of tasks. The UI-context
        /// continuations all use the scheduler captured when this method runs, so it must be called
        /// on the UI thread, as CompletedJSONPackage does through the dispatcher. The short sleeps
        /// between them are given no scheduler, so they run off the UI thread.
        /// </summary>
        private void ShowPackageFields(PackageManifest allRepoPackages)
        {
            if(packageToBeInstalled!=null)
            {
                lblPackageInstallerName.Content = packageToBeInstalled.name + " " + packageToBeInstalled.version;
                lblVirtualHostName.Content = WindowBase.selectedVirtualHostData.servername;
            }
            // The empty first task only gives the chain a starting point; its continuation
            // switches to the UI context.
            var left = Task.Factory.StartNew(() => { }) //this runs on the default TaskScheduler
            .ContinueWith((continuation)=>
                               {
                                        ApperanceOfInstallerDynamicFields(true);
                                        ExtrasChangeLayouts(3);
                                   // this runs on the UI thread
                               } , TaskScheduler.FromCurrentSynchronizationContext())
            .ContinueWith((contination)=>
                              {
                                  Thread.Sleep(1);//Let user see message change of layouts before doing logic
                              })
            .ContinueWith((contination)=>
                              {
                                  //reset value and label with  default.
                                  foreach (var packageParameter in allRepoPackages.parameters)
                                  {
                                      // For each parameter, every field control in the panel has
                                      // its text cleared and is checked for a matching Name. A
                                      // parameter with no matching control gets a new collapsed
                                      // control named after it. FrameworkElement.Name only accepts
                                      // valid identifiers, so an invalid parameter name throws and
                                      // ends this continuation. The later steps still run, because
                                      // ContinueWith does not check the previous result.
                                      var innerHost = false;
                                      for (var i = 0;
                                           i < VisualTreeHelper.GetChildrenCount(spInstallPackagePanel);
                                           i++)
                                      {
                                          try
                                          {
                                              var hostEntry =
                                                  VisualTreeHelper.GetChild(spInstallPackagePanel, i) as Visual;
                                              if (hostEntry != null)
                                              {
                                                  if (hostEntry is InstallerFiledUserControl)
                                                  {
                                                      var child = hostEntry as InstallerFiledUserControl;
                                                      if (child != null)
                                                      {
                                                          // Cleared for every control on every parameter pass,
                                                          // so no earlier input survives into the new
                                                          // package's fields.
                                                          child.txtMainText.Text = string.Empty;
                                                          if (packageParameter.name == child.Name)
                                                          {
                                                              innerHost = true;
                                                          }
                                                      }
                                                  }
                                              }
                                          }
                                          catch (Exception e)
                                          {
                                              ct.Add2Log("E",
                                                         "Error in evaluating visual tree:" +
                                                         e.GetAllMessagesFromExceptionAndInnerException());
                                          }
                                      }
                                      if(!innerHost)
                                      {
                                          var ifu = new InstallerFiledUserControl();
                                          ifu.Name = packageParameter.name;
                                          ifu.UserControllblDescription = packageParameter.name;
                                          ifu.Visibility = Visibility.Collapsed;
                                          spInstallPackagePanel.Children.Add(ifu);
                                      }
                                  }
                              }, TaskScheduler.FromCurrentSynchronizationContext())
            .ContinueWith((contination)=>
                              {
                                  Thread.Sleep(1);
                              })
            .ContinueWith((contination)=>
                            {
                                // Second pass over the controls: each one is collapsed, then for
                                // its matching parameter the default is written to data,
                                // visibility follows the show flag, and the label, help text and
                                // enabled state are applied.
                                for (var i = 0;
                                    i < VisualTreeHelper.GetChildrenCount(spInstallPackagePanel);
                                    i++)
                                {
                                    Visual hostEntry = (Visual) VisualTreeHelper.GetChild(spInstallPackagePanel, i);
                                    if (hostEntry is InstallerFiledUserControl)
                                    {
                                        var child = (InstallerFiledUserControl) hostEntry;
                                        child.Visibility = Visibility.Collapsed;
                                        foreach (var packageParameter in allRepoPackages.parameters)
                                        {
                                            if (packageParameter.name == child.Name)
                                            {
                                                // Writes the parameter's default into the data
                                                // property of the same name.
                                                InitDataForInstallation(packageParameter);
                                                if(packageParameter.show)
                                                {
                                                    child.Visibility = Visibility.Visible;
                                                }
                                                else
                                                {
                                                    child.Visibility = Visibility.Collapsed;
                                                }
                                                // For the database name, the default is replaced by
                                                // DBHelper.CreateNewNameForDBName of the trimmed
                                                // default, overwriting what InitDataForInstallation
                                                // just set. A missing property or a conversion error
                                                // is swallowed.
                                                if(packageParameter.name == "MAMP_EXTRA_DB_NAME"){
                                                      try{
                                                          var valueWord = DBHelper.CreateNewNameForDBName(packageParameter.@default.Trim());
                                                          PropertyInfo propertyInfo =
                                                              data.GetType().GetProperty(packageParameter.name);
                                                          propertyInfo.SetValue(data, Convert.ChangeType(valueWord, propertyInfo.PropertyType), null);
                                                      }
                                                      catch(Exception e)
                                                      {
                                                          e.Message.ToString();
                                                      }

                                                }
                                                // The site path field gets a folder picker that
                                                // starts at the host's document root.
                                                if (packageParameter.name == "MAMP_EXTRA_SITE_PATH")
                                                {
                                                   child.btnChooseFolder.Visibility = Visibility.Visible;
                                                   child.UserControlDefaultPath =
                                                       selectedVirtualHostData.documentroot;
                                                    
                                                }
                                                if (packageParameter.name == "MAMP_EXTRA_SITE_PATH")
                                                {
                                                    // For every package except the one named in this
                                                    // comparison, the site path text is emptied so the
                                                    // user picks a folder.
                                                    if (allRepoPackages.name.ToLower() != "webedition")
                                                    {
                                                        child.UserControltxtMainText = string.Empty;
                                                    }    
                                                }
                                                try
                                                {
                                                    // Help text for the current language. A missing
                                                    // language key throws and is swallowed, leaving the
                                                    // control's help text as it was.
                                                    var currentLanguage = Settings.GetCurrentLanguageCode();
                                                    var helpInstaller = String.Empty;
                                                    if (packageParameter.localization != null)
                                                    {
                                                        helpInstaller = packageParameter.localization.help[currentLanguage].ToString();
                                                    }
                                                    if (child != null) child.UserControllblDescriptionPackage = helpInstaller;
                                                }
                                                catch (Exception e)
                                                {
                                                    e.Message.ToString();
                                                }
                                                var currentLanguageLabel = Settings.GetCurrentLanguageCode();
                                                if (packageParameter.localization != null)
                                                {
                                                    // The label is replaced only when a translation
                                                    // exists for the current language; otherwise the
                                                    // text set when the control was created stays.
                                                    if (packageParameter.localization.label.ContainsKey(currentLanguageLabel))
                                                    {
                                                        var labelForInstaller = packageParameter.localization.label
                                                                                                [currentLanguageLabel].ToString();
                                                        child.UserControllblDescription = labelForInstaller;
                                                    }
                                                }
                                                // Non-editable parameters disable their control;
                                                // editable ones leave IsEnabled as it was.
                                                if(packageParameter.editable==false)
                                                {
                                                    child.IsEnabled = packageParameter.editable;
                                                }
                                            }
                                        }

                                    }

                                }
                            } , TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Sets the data property named after the parameter to its default, converted with
        /// Convert.ChangeType to the property's type. A missing property is logged. Conversion and
        /// other errors are swallowed, leaving the property unchanged.
        /// </summary>
        private void InitDataForInstallation(PackageParameter parameter){
            try{
            var result = parameter.@default;
            PropertyInfo propertyInfo = data.GetType().GetProperty(parameter.name);
            if(propertyInfo != null){
                propertyInfo.SetValue(data, 
                                               Convert.ChangeType(result, propertyInfo.PropertyType), 
                                               null);
            }else{
                ct.Add2Log("E","Check - After adding property for MAMP extra installer, it is null:"+ parameter.name);
            }
            }catch(Exception){
                
            }
        }

        private void CancelRemoveHostPackage_Click(object sender, RoutedEventArgs e)
        {
            // Marks the window as cancelled before closing, so the opener can tell this from a
            // completed removal.
            IsCancelled = true;
            this.Close();
        }

        /// <summary>
        /// Opens the URL stored in the clicked button's Tag through OpenDocumentOnSystem; a button
        /// without a Tag does nothing.
        /// </summary>
        private void moreInfo_Click(object sender, RoutedEventArgs e)
        {
            var b = (System.Windows.Controls.Button)sender;
            var url = b.Tag != null ? b.Tag.ToString() : null;
            if(url!=null)
            {
                OpenDocumentOnSystem(url);
            }
        }

    }
}
