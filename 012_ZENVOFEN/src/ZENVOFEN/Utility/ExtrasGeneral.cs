/*
 * Installs a blog package into the selected virtual host through a chain of asynchronous steps. It
 * fetches the JSON package repository, picks the first package whose name contains "ordpress" and
 * caches its icon. It then downloads and unzips the installer app into the host's document root,
 * saves a trimmed installer manifest, and downloads or copies from cache the package archive.
 * Finally it writes the installer configuration and a PHP ini and runs the installer with php.exe.
 * Each step is started from the completion callback of the one before, and the fields
 * repositoryServer, packWord, mampinstallerfile, mampextrasfile and mampExtrasDictionary are set
 * by earlier steps and read by later ones, so StartWordpressInstall must be the entry point.
 */
using Infrastructure.Aggregators;
using Infrastructure.Services;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Utility;
using ZENVOFEN.Helper;
using ZENVOFEN.Model;
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace ZENVOFEN.Utility
{
    public class ExtrasGeneral
    {
        /// <summary>
        /// Total size reported by the size probe, stored in CompletedFileSizeExtra before the
        /// archive download starts.
        /// </summary>
        private long bytesToDownload;
        /// <summary>
        /// Restarted when the archive download starts and stopped in
        /// CompletedExtrasDownloadHandler.
        /// </summary>
        private Stopwatch sw = new Stopwatch();
        /// <summary>
        /// Monitoring is switched off just before php.exe runs the installer and switched back on
        /// in phperrorFinished.
        /// </summary>
        private MySQLDatabaseQueueWatcher mysqlWatcher;
        private IModel data;
        private Logger.ILogger log { get; set; }

        private IEventAggregator eventAggregator;
        /// <summary>
        /// When true, StartWordpressInstall asks for the test repository URL instead of the regular
        /// one.
        /// </summary>
        private bool testExtras { get; set; }
        /// <summary>
        /// Package chosen in CompletedJSONRepository. Later steps read its icon, manifestPath,
        /// packagePath, name, version and info, so it must be set before any of them run.
        /// </summary>
        private SinglePackage packWord;
        /// <summary>
        /// Copy of the package archive inside the host's installer folder, where the installer
        /// reads it.
        /// </summary>
        private string mampinstallerpackagefilename;
        /// <summary>
        /// Cached archive under the base path. When no internet is available,
        /// ExecuteAddingWordpressPackage copies it instead of downloading.
        /// </summary>
        private string mampextrasfile;

        /// <summary>
        /// Filled by PopulateMampExtrasDictionary and read back through GetMampExtrasDictinoaryItem
        /// when the installed package is recorded.
        /// </summary>
        private Dictionary<string, string> mampExtrasDictionary { get; set; }

        private NetworkHelper.HandleRequest closeWindow { get; set; }

        private string repositoryServer { get; set; }

        /// <summary>
        /// Zip of the installer app, downloaded under the base path and unzipped into the host's
        /// document root.
        /// </summary>
        private string mampinstallerfile;
        /// <summary>
        /// Appended to the PHP version to name a separate ini file for the installer run, next to
        /// the normal one.
        /// </summary>
        private const string inisuffix = "-instl";

        /// <summary>
        /// Receives the installer output together with SavePackageInstalledData as the callback
        /// that records the result.
        /// </summary>
        private AppHelper.HandleParamStringAndSaveInstaller PostInstallActions { get; set; }

        private NetworkHelper.HandleRequestApplyChangesAndRestartServers saverestartRequest { get; set; }

        /// <summary>
        /// Called with (true, message, false, 0) to show a status text and with (false, null, true,
        /// percent) to push download progress.
        /// </summary>
        private NetworkHelper.HandleRequestAutoInstallPostDispatcher autopostdispatcher { get; set; }

        /// <summary>
        /// Only stores the collaborators. Nothing runs until StartWordpressInstall is called.
        /// </summary>
        public ExtrasGeneral(IModel data, Logger.ILogger logIn, IEventAggregator eventAggr, MySQLDatabaseQueueWatcher mysqlWatcher, NetworkHelper.HandleRequest closeWindow, AppHelper.HandleParamStringAndSaveInstaller PostInstallActions, NetworkHelper.HandleRequestApplyChangesAndRestartServers saverestartRequest, NetworkHelper.HandleRequestAutoInstallPostDispatcher autopostdispatcher)
        {
            this.data = data;
            this.log = logIn;
            this.eventAggregator = eventAggr;
            this.mysqlWatcher = mysqlWatcher;
            this.closeWindow = closeWindow;
            this.PostInstallActions = PostInstallActions;
            this.saverestartRequest = saverestartRequest;
            this.autopostdispatcher = autopostdispatcher;
        }

        /// <summary>
        /// Fetches the repository JSON for the exact file version of the executing assembly. If
        /// that fails, NotCompletedJSONRepositoryTryFallbackVersion retries with the major version.
        /// </summary>
        public void StartWordpressInstall()
        {
            this.autopostdispatcher(true, "Downloading WordPress metadata...", false, 0);
            FileDownloader fdown = new FileDownloader();
            // The randomized server is kept in repositoryServer and reused for the icon,
            // installer, manifest and package URLs, so one run talks to one server unless the
            // fallback picks a new one.
            repositoryServer = string.Format(Constants.mamprepository_server, NetworkHelper.RandomizeMAMPRepositoryServerName());
            string requestUrl = repositoryServer + string.Format(Constants.mamprepository_url, FileManager.GetMAMPFileVersion(System.Reflection.Assembly.GetExecutingAssembly()));
            var versionAsDouble = FileManager.GetMAMPFileVersionAsDouble(System.Reflection.Assembly.GetExecutingAssembly());
            var version = FileManager.GetMAMPFileVersion(System.Reflection.Assembly.GetExecutingAssembly());
            requestUrl = repositoryServer + string.Format(Constants.mamprepository_url, version);
            if (testExtras)
            {
                requestUrl = repositoryServer + string.Format(Constants.mamprepositoryTestExtras_url, version);
            }
            log.AddToLog("I", "Url to fetch repository: " + requestUrl);
            // Success continues in CompletedJSONRepository, and failure goes to the fallback with
            // the major version.
            fdown.DownloadAsString(requestUrl, CompletedJSONRepository, NotCompletedJSONRepositoryTryFallbackVersion);
        }

        private void CompletedJSONRepository(object text, object args)
        {
            // A body that deserializes to null stops the chain with an exception.
            List<SinglePackage> packs = JsonConvert.DeserializeObject<List<SinglePackage>>((string)text);
            if (packs == null)
            {
                log.AddToLog("E", "Not valid json repository.");
                throw new Exception("Not valid json repository.");
            }
            log.AddToLog("I", "Fetched package repository information.");
            // The match is lowercase substring matching and the first hit wins. If nothing
            // matches, packWord keeps its earlier value, which on a first run is null and leads to
            // the exception below.
            var packages = packs.Where(m => m.name.ToLower().Contains("ordpress")).ToList();
            if (packages.Count > 0)
                packWord = packages.ElementAt(0);

            if (packWord == null)
            {
                throw new Exception("Could not download WordPress package metadata.");
            }
            var url = string.Format(Constants.mamprepository_resources_icons, repositoryServer, packWord.icon);
            // The icon path is Base64-encoded to give a flat file name for the images cache, so
            // each icon path maps to one cache file.
            var strIn = Conversions.EncodeBase64(packWord.icon);
            var imageTo = MAMPCore.Settings.Settings.GetBaseMampPath() + "\\" + Constants.mampinstaller_app + "\\" + Constants.cachefolder + "\\images\\" + strIn;
            imageTo = FileManager.ClearExcessBackSlashes(imageTo);
            log.AddToLog("I", "Package icon path: " + imageTo);
            // On a cache miss, WebHelper downloads the icon to imageTo and returns a stream for
            // the bitmap. On a hit, the file on disk is decoded instead.
            if (!System.IO.File.Exists(imageTo))
            {
                log.AddToLog("I", "Fetching package icon: " + imageTo);
                System.IO.Stream stream = null;
                try
                {
                    stream = WebHelper.DownloadImage(new Uri(url), imageTo);

                    log.AddToLog("I", "Fetching package icon.");
                    BitmapImage src = new BitmapImage();
                    src.BeginInit();
                    src.StreamSource = stream;
                    src.EndInit();
                    packWord.Image = src;
                    log.AddToLog("I", "Package icon fetched ok.");
                }
                catch (Exception exc)
                {
                    log.AddToLog("E", "There was an error in fethcing Extras icon: " + url);
                    log.AddToLog("E", FileManager.GetAllMessagesFromExceptionAndInnerException(exc));
                    throw exc;
                }

            }
            else
            {
                try
                {
                    log.AddToLog("I", "Icon file exists, loading bitmap icon.");
                    FileStream stream = new FileStream(imageTo, FileMode.Open, FileAccess.Read);
                    BitmapImage src = new BitmapImage();
                    src.BeginInit();
                    src.StreamSource = stream;
                    // OnLoad makes EndInit read the whole stream at once, so the bitmap no longer
                    // depends on the stream after this step.
                    src.CacheOption = BitmapCacheOption.OnLoad;
                    src.EndInit();
                    packWord.Image = src;
                    log.AddToLog("I", "Bitmap icon loaded.");
                }
                catch (Exception exc)
                {
                    log.AddToLog("E", "There was an error in decoding Extras icon. ");
                    log.AddToLog("E", FileManager.GetAllMessagesFromExceptionAndInnerException(exc));
                    throw exc;
                }

            }

            // The installer download starts only after the icon is resolved. Any exception above
            // ends the chain here.
            this.ExecuteMAMPInstallerDownload();
        }

        /// <summary>
        /// Resets the model's progress bar to the 0 to 100 range and shows it, then downloads the
        /// installer app zip from the same repository server.
        /// </summary>
        private void ExecuteMAMPInstallerDownload()
        {
            this.autopostdispatcher(true, "Downloading installers ...", false, 0);
            FileDownloader fdown = new FileDownloader();
            string requestUrl = this.repositoryServer + Constants.mamppackinstaller_path_toinstallerfile;
            mampinstallerfile = MAMPCore.Settings.Settings.GetBaseMampPath() + Constants.mamppackinstaller_file_path;
            data.AutoInstallProgressMin = 0;
            data.AutoInstallProgressMax = 100;
            data.AutoInstallProgressValue = 0;
            data.AutoInstallProgressShow = true;
            fdown.DoDownload(requestUrl, mampinstallerfile, CompletedInstallerDownload, InstallerDownloadProgressChanged);
        }

        /// <summary>
        /// Forwards the download percentage as a progress-only update through autopostdispatcher.
        /// </summary>
        private void InstallerDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.autopostdispatcher(false, null, true, e.ProgressPercentage);
        }

        /// <summary>
        /// Success is judged by whether the zip exists at mampinstallerfile, not by the event
        /// arguments.
        /// </summary>
        private void CompletedInstallerDownload(object sender, AsyncCompletedEventArgs e)
        {
            data.AutoInstallProgressShow = false;

            log.AddToLog("I", "WordPress downloaded...");
            data.AutoInstallTextDetails = "WordPress downloaded...";
            if (!System.IO.File.Exists(mampinstallerfile))
            {
                ShowMAMPInstallerErrorInformation();
                return;
            }
            log.AddToLog("I", "Preparing WordPress installation ...");
            data.AutoInstallTextDetails = "Preparing WordPress installation ...";
            string targetInstallFolder = data.SelectedVirtualHost.documentroot;
            // The installer app is unzipped into a subfolder of the selected host's document root.
            // CreateDirectory does nothing if the folder already exists.
            targetInstallFolder = targetInstallFolder + "\\" + Constants.mampinstaller_app;
            System.IO.Directory.CreateDirectory(targetInstallFolder);
            try
            {
                FileManager.ZipDecompress(mampinstallerfile, targetInstallFolder);
            }
            catch (Exception)
            {
                ShowMAMPInstallerErrorInformation();
                File.Delete(mampinstallerfile);
                return;
            }
            // Called directly with nulls. The signature matches a download completion handler, but
            // the arguments are not used.
            GetPackageManifestJson(null, null);
        }

        /// <summary>
        /// Requests the selected package's manifest from the repository. The response is handled by
        /// CompletedJSONPackage.
        /// </summary>
        private void GetPackageManifestJson(object sender, AsyncCompletedEventArgs e)
        {
            if (packWord != null)
            {
                FileDownloader fdown = new FileDownloader();
                var url = string.Format(Constants.mamprepository_resources_packages, repositoryServer, packWord.manifestPath);
                fdown.DownloadAsString(url, CompletedJSONPackage, NotCompletedJSONPackage);
            }
            else
            {
                throw new Exception("Package to be installed is null.");
            }
        }

        /// <summary>
        /// Rebuilds the downloaded manifest as an InstallerManifest. Each parameter keeps only
        /// name, default, editable and show. The result is saved into the installer folder, and
        /// then the archive step starts.
        /// </summary>
        private void CompletedJSONPackage(object text, object args)
        {
            var str = (string)text;
            var pathto = data.SelectedVirtualHost.documentroot + "\\" + Constants.mampinstaller_app + "\\" + Constants.mamppackagemanifestfile;
            PackageManifest package = JsonConvert.DeserializeObject<PackageManifest>(str);
            InstallerManifest iManifest = new InstallerManifest();
            iManifest.name = package.name;
            iManifest.version = package.version;
            iManifest.author = package.author;
            iManifest.packager = package.packager;
            iManifest.contents = package.contents;
            iManifest.parameters = new List<InstallParameter>();
            foreach (var param in package.parameters)
            {
                InstallParameter iinParameter = new InstallParameter();
                iinParameter.name = param.name;
                iinParameter.@default = param.@default;
                iinParameter.editable = param.editable;
                iinParameter.show = param.show;
                iManifest.parameters.Add(iinParameter);
            }
            str = JsonConvert.SerializeObject(iManifest);
            FileManager.SaveTextToFile(pathto, str, null);
            this.ExecuteAddingWordpressPackage();
        }

        private void NotCompletedJSONPackage(object text)
        {
        }

        /// <summary>
        /// Picks a new random server and asks for the major-version repository. A second failure
        /// goes to NotCompletedJSONRepository, which only logs, so the chain stops.
        /// </summary>
        private void NotCompletedJSONRepositoryTryFallbackVersion(object sender)
        {
            FileDownloader fdown = new FileDownloader();
            repositoryServer = string.Format(Constants.mamprepository_server, NetworkHelper.RandomizeMAMPRepositoryServerName());
            string requestUrl = repositoryServer + string.Format(Constants.mamprepository_url, FileManager.GetMAMPPROMajorFileVersion(System.Reflection.Assembly.GetExecutingAssembly()));
            fdown.DownloadAsString(requestUrl, CompletedJSONRepository, NotCompletedJSONRepository);
        }

        private void NotCompletedJSONRepository(object sender)
        {
            log.AddToLog("E", "There was an error in downloading JSON repository information.");
        }

        /// <summary>
        /// When the file-cache flag file exists in the MAMP folder, this returns false whatever the
        /// real connectivity is, which forces the cached archive to be used.
        /// </summary>
        private bool InternetAvailable()
        {
            if (MAMPCore.Utility.FileManager.FileExistsInMampFolder(MAMPCore.Constants.fileServicesUseFileCache))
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
        /// Sets the archive paths, makes sure the installer folder exists, then either downloads
        /// the archive or copies it from cache.
        /// </summary>
        private void ExecuteAddingWordpressPackage()
        {
            this.log.AddToLog("I", "WordPress Extra download ...");
            data.AutoInstallTextDetails = "WordPress Extra download ...";
            mampinstallerpackagefilename = this.data.SelectedVirtualHost.documentroot + "\\" + Constants.mampinstaller_app + "\\" + Constants.mamppackagefilename;
            mampextrasfile = MAMPCore.Settings.Settings.GetBaseMampPath() + Constants.mampinstaller_file_cache_path + FileDownloader.GetFileNameFromURL(packWord.packagePath);
            var mampextrfolder = this.data.SelectedVirtualHost.documentroot + "\\" + Constants.mampinstaller_app + "\\";
            if (!FileManager.DoesDirectoryExists(mampextrfolder))
            {
                FileManager.CheckAndCreateDirectory(mampextrfolder, false);
            }
            if (packWord != null)
            {
                try
                {
                    // When online, the archive is downloaded again even if a cached copy exists.
                    // When offline, the cached copy is used, and the download is attempted only if
                    // no cached copy exists.
                    if (InternetAvailable() || !File.Exists(mampextrasfile))
                    {
                        FileDownloader fdown = new FileDownloader();
                        var requestUrl = String.Format(Constants.mamprepository_resources_packages, repositoryServer, packWord.packagePath);
                        this.log.AddToLog("I", "Downloading mampextras file from url:" + requestUrl);

                        // Sizes the file first. CompletedFileSizeExtra gets the size, the target
                        // path and the URL back, and only then starts the real download.
                        fdown.GetFileSizeAsync(requestUrl, mampextrasfile, CompletedFileSizeExtra, NotCompletedFileSizeExtra);
                    }
                    else
                    {
                        if (!File.Exists(mampextrasfile))
                        {
                            throw new Exception("Extras installer does not exist.");
                        }
                        log.AddToLog("I", "Copying file from cache:" + mampextrasfile);

                        log.AddToLog("I", "Copying file from cache:" + mampinstallerpackagefilename);
                        System.IO.File.Copy(mampextrasfile, mampinstallerpackagefilename, true);
                        this.InstallExtraAfterPackageDownload();
                    }
                }
                catch (Exception exc)
                {
                    this.ShowMAMPInstallerErrorInformation();
                }
            }
        }

        /// <summary>
        /// Always throws. Callers use it to abort the chain with one generic message.
        /// </summary>
        private void ShowMAMPInstallerErrorInformation()
        {
            throw new Exception("Extras installer infomrations is not valid.");
        }


        /// <summary>
        /// The mampextrasfile parameter hides the field of the same name. It carries back the path
        /// given to GetFileSizeAsync, so the archive is written to the cache location.
        /// </summary>
        private void CompletedFileSizeExtra(long bytesTotal, string mampextrasfile, string packageUrl)
        {
            log.AddToLog("I", "Get file size for extra." + bytesTotal.ToString() + " with package url: " + packageUrl);
            FileDownloader fdown = new FileDownloader();

            bytesToDownload = bytesTotal;
            data.AutoInstallProgressMin = 0;
            data.AutoInstallProgressMax = 100;
            data.AutoInstallProgressValue = 0;
            data.AutoInstallProgressShow = true;
            fdown.DoDownload(packageUrl, mampextrasfile, CompletedExtrasDownloadHandler, Progresspackage);
            // The stopwatch starts after DoDownload returns, so it times the asynchronous
            // transfer.
            sw.Restart();
        }

        private void Progresspackage(object sender, DownloadProgressChangedEventArgs e)
        {
            this.autopostdispatcher(false, null, true, e.ProgressPercentage);
        }


        private void NotCompletedFileSizeExtra()
        {
            this.ShowMAMPInstallerErrorInformation();
        }

        /// <summary>
        /// On success the cached archive is copied over the document-root copy and installation
        /// begins. If the download was cancelled or failed, it is only logged and the chain ends.
        /// </summary>
        private void CompletedExtrasDownloadHandler(object sender, AsyncCompletedEventArgs e)
        {
            sw.Stop();
            if (!e.Cancelled && e.Error == null)
            {
                log.AddToLog("I", "Download completed:" + mampinstallerpackagefilename );
                System.IO.File.Copy(mampextrasfile, mampinstallerpackagefilename, true);
                this.InstallExtraAfterPackageDownload();
            }
            else
            {
                log.AddToLog("E", "Download was not successful:" + mampinstallerpackagefilename);
            }
        }

        /// <summary>
        /// Builds the installer configuration, prepares a PHP ini for the installer and launches
        /// php.exe asynchronously. Completion is handled by phpinstallerFinished or
        /// phperrorFinished.
        /// </summary>
        private void InstallExtraAfterPackageDownload()
        {
            this.log.AddToLog("I", "Started configuration for installing extra.");
            this.log.AddToLog("I", "Installing WordPress extra...");
            data.AutoInstallTextDetails = "Installing WordPress extra...";

            string dataPortGlobaltxt = data.mysqlport.ToString();
            // The stored MySQL password goes through basicconverttodec. The same converted value
            // is used in the dictionary and later for the root connection in
            // AddWordpressDatabaseUser.
            string passwordUsed = Conversions.basicconverttodec(data.mysqlpassword);
            log.AddToLog("I", "Start of creating configuration for mampinstaller configuration.");
            var mampinstallconfpath = FileManager.ClearExcessBackSlashes(data.SelectedVirtualHost.documentroot + "\\" + Constants.mampinstaller_app + "\\" + Constants.mampinstallerconf);
            string showurl = NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, data.SelectedVirtualHost.servername,
                data.SelectedVirtualHost.sslenabled, data.SelectedVirtualHost.hostip, data.SelectedVirtualHost.nginxserver, data.NginxPort, data.NginxSSLport);
            // The dictionary is filled before the nginx override below, so its site address always
            // uses the Apache and SSL ports. Only the URL passed to CreateConfigForMAMPInstaller
            // switches to nginx ports.
            PopulateMampExtrasDictionary(showurl, data.SelectedVirtualHost.documentroot);
            if (data.SelectedVirtualHost.nginxserver)
            {
                showurl = NetworkHelper.CreateLinkToOpenSite(data.NginxPort, data.NginxSSLport, data.SelectedVirtualHost.servername, data.SelectedVirtualHost.sslenabled, data.SelectedVirtualHost.hostip, data.SelectedVirtualHost.nginxserver, data.NginxPort, data.NginxSSLport);
            }
            
            MAMPCore.Utility.MAMPInstaller.CreateConfigForMAMPInstaller(showurl, MAMPCore.Settings.Settings.GetBaseMampPath(), data.SelectedVirtualHost.documentroot, mampinstallconfpath,
                data.SelectedVirtualHost.servername, mampExtrasDictionary, "127.0.0.1", passwordUsed, dataPortGlobaltxt);
            log.AddToLog("I", "Created configuration for mampinstaller configuration.");

            string configSectionsBase = FileManager.LoadTextFromFile(mampinstallconfpath);
            log.AddToLog("I", "Configuration text for extra loaded.");

            // PHP settings are initialized before GetLatest54PHPVersion is asked for a version.
            PHPSettings.InitPhpSettings();
            string usedphpVersion = string.Empty;
            try
            {
                var latestPHPVersion = PHPSettings.GetLatest54PHPVersion();
                var configuratorHandler = new MAMPCore.ConfiguratorFour(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(), true, 0, true, false, null, null);
                // Removes "php" from the version value, for example "php5.4.45" becomes "5.4.45".
                // That number then names both the bin folder and the installer ini.
                var tmpVersion = latestPHPVersion.Value.Replace("php", string.Empty);
                // Writes a separate ini for this version with the installer suffix. If it fails,
                // usedphpVersion stays empty and the exception is rethrown, so php.exe is never
                // started.
                configuratorHandler.UpdatePHPConfigFileForSinglePHPVersion(Constants.APP_PHP, tmpVersion, latestPHPVersion, latestPHPVersion.Value, inisuffix);
                usedphpVersion = tmpVersion;
            }
            catch (Exception exc)
            {
                log.AddToLog("E", "Error in creating and setting max 5.4 php version for Extras Install.");
                log.AddToLog("E", "Exception is: " + FileManager.GetAllMessagesFromExceptionAndInnerException(exc));
                throw exc;
            }
            log.AddToLog("I", "Used php version for Extras Installer:" + usedphpVersion);

            var installerapppath = FileManager.ClearExcessBackSlashes(data.SelectedVirtualHost.documentroot + "\\" + Constants.mampinstaller_app + "\\" + Constants.mamp_installer);
            // Continuing the example above, version "5.4.45" gives the ini file
            // "php5.4.45-instl.ini" in the all-users conf folder.
            var inifilephp = FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetAllUsersConfFolder() + "php" + usedphpVersion + inisuffix + ".ini");

            log.AddToLog("I", "Executing php command handler for installing extra, start of installing.");
            // The path is relative, for example bin\php\php5.4.45\php.exe. It resolves against the
            // base MAMP path given as the working folder below.
            var phpbinpath = @"bin\php\php" + usedphpVersion + @"\php.exe";
            var installparams = " -f \"" + installerapppath + "\" -c \"" + inifilephp + "\"";
            log.AddToLog("I", "phpbinpath:" + phpbinpath);
            log.AddToLog("I", "installerapppath:" + installparams);
            // MySQL monitoring is off while the installer runs. phperrorFinished turns it back on.
            mysqlWatcher.DisableMonitoring();

            // Runs php.exe from the base MAMP path with -f pointing at the installer script and -c
            // at the prepared ini. The output string goes to phpinstallerFinished, and an
            // exception goes to phperrorFinished.
            ProcessStartHelper.DoShellExecuteCommandErrorResultHandler(MAMPCore.Settings.Settings.GetBaseMampPath(), phpbinpath, installparams, phpinstallerFinished, phperrorFinished);
        }

        /// <summary>
        /// Creates a new dictionary on each call, so the Add calls cannot hit a duplicate key.
        /// Database settings come from the model, and the rest are fixed literals. An empty site
        /// path means the site sits at the document root, which changes how
        /// SavePackageInstalledData builds its URLs.
        /// </summary>
        private void PopulateMampExtrasDictionary(string url, string documentroot)
        {
            mampExtrasDictionary = new Dictionary<string, string>();
            mampExtrasDictionary.Add("MAMP_EXTRA_SITE_NAME", "My Great Blog");
            mampExtrasDictionary.Add("MAMP_EXTRA_ADMIN_EMAIL", "test@example.com");
            mampExtrasDictionary.Add("MAMP_EXTRA_DB_HOST", "127.0.0.1");
            mampExtrasDictionary.Add("MAMP_EXTRA_DB_PORT", data.mysqlport.ToString());
            mampExtrasDictionary.Add("MAMP_EXTRA_DB_USERNAME", "root");
            mampExtrasDictionary.Add("MAMP_EXTRA_DB_PASSWORD", Conversions.basicconverttodec(data.mysqlpassword));
            mampExtrasDictionary.Add("MAMP_EXTRA_DB_CHARSET", "utf8");
            mampExtrasDictionary.Add("MAMP_EXTRA_SITE_START_PAGE", "index.php");
            mampExtrasDictionary.Add("MAMP_EXTRA_SITE_ADMIN_PAGE", "wp-login.php");
            mampExtrasDictionary.Add("MAMP_EXTRA_SITE_PATH", "");
            mampExtrasDictionary.Add("MAMP_EXTRA_DB_PREFIX", "wp_");
            mampExtrasDictionary.Add("MAMP_EXTRA_DB_NAME", data.AddHostDatabaseName);
            mampExtrasDictionary.Add("MAMP_EXTRA_ACCOUNT_USERNAME", data.AddHostWordpressAdmin);
            mampExtrasDictionary.Add("MAMP_EXTRA_ACCOUNT_PASSWORD", data.AddHostWordpressPassword);
            mampExtrasDictionary.Add("MAMP_EXTRA_SITE_ADDRESS", url);
            mampExtrasDictionary.Add("MAMP_EXTRA_DOCUMENT_ROOT", documentroot);
            mampExtrasDictionary.Add("MAMP_EXTRA_INSTALLATION_HOST", url);
            mampExtrasDictionary.Add("MAMP_EXTRA_DB_CONF_PORT", data.mysqlport.ToString());
        }

        /// <summary>
        /// Null becomes an empty string. Backslashes are doubled before quotes are escaped, so
        /// "o'k\" becomes "o\'k\\". In the other order, the backslash added before a quote would
        /// itself be doubled and the quote would end the literal.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Doubles any backtick and wraps the result in backticks, so "my`db" becomes "`my``db`"
        /// and null becomes an empty quoted name.
        /// </summary>
        private static string QuoteSqlIdentifier(string value)
        {
            return "`" + (value ?? string.Empty).Replace("`", "``") + "`";
        }

        private void AddWordpressDatabaseUser()
        {
            var extractPass = Conversions.basicconverttodec(data.mysqlpassword);
            var mysqlPassCopy = extractPass;
            var mysqlConnCopy = new MySQLDBConnection("127.0.0.1", "mysql", "root", mysqlPassCopy, this.data.mysqlport);
            try
            {
                var success = mysqlConnCopy.TestConnection();
                if (success)
                {
                    var dbUser = EscapeSqlString(data.AddHostDatabaseUser);
                    var dbName = QuoteSqlIdentifier(data.AddHostDatabaseName);
                    // The user name and password are escaped for single-quoted literals, and the
                    // database name is quoted as an identifier, because all three come from the
                    // model.
                    string createUser = "CREATE USER '" + dbUser + "'@'localhost' IDENTIFIED BY '" + EscapeSqlString(data.AddHostDatabasePassword) + "';";
                    mysqlConnCopy.ExecuteSQLOnPHPInline(createUser);

                    createUser = "GRANT ALL PRIVILEGES ON " + dbName + ".* TO '" + dbUser + "'@'localhost';";
                    mysqlConnCopy.ExecuteSQLOnPHPInline(createUser);
                    createUser = "FLUSH PRIVILEGES;";
                    mysqlConnCopy.ExecuteSQLOnPHPInline(createUser);
                    createUser = "GRANT CREATE, SELECT, INSERT, UPDATE, DELETE, DROP ON " + dbName + ".* TO '" + dbUser + "'@'localhost';";
                    mysqlConnCopy.ExecuteSQLOnPHPInline(createUser);
                    createUser = "FLUSH PRIVILEGES;";
                    mysqlConnCopy.ExecuteSQLOnPHPInline(createUser);
                }

            }
            catch (Exception exca)
            {
                mysqlConnCopy.CloseConnection();
                this.log.AddToLog("E", "There was an error in executing create database. Please check log for more information.");
                this.log.AddToLog("E", FileManager.GetAllMessagesFromExceptionAndInnerException(exca));
                throw new Exception("There was an error in executing create database. Please check log for more information.");
            }
        }

        /// <summary>
        /// Runs the post-install actions with SavePackageInstalledData, starts database user
        /// creation on a background task, then closes the window and requests save and restart. The
        /// task is not awaited, so the last two steps do not wait for the user to be created.
        /// </summary>
        private void phpinstallerFinished(string result)
        {
            this.log.AddToLog("I", "WordPress installation completed ...");
            data.AutoInstallTextDetails = "WordPress installation completed ...";
            if (PostInstallActions != null)
            {
                this.PostInstallActions(result, this.SavePackageInstalledData);
            }
            Task.Factory.StartNew(() => { this.AddWordpressDatabaseUser(); return; });

            if (closeWindow != null)
            {
                this.closeWindow();
            }
           
            if (saverestartRequest != null)
            {
                this.saverestartRequest(null, null, false, null);
            }
        }

        /// <summary>
        /// Restores MySQL monitoring before throwing, so a failed install does not leave monitoring
        /// off.
        /// </summary>
        private void phperrorFinished(Exception exc)
        {
            this.log.AddToLog("E", "There was an error in installing extra.");
            this.mysqlWatcher.EnableMonitoring();
            throw new Exception("Error during installation of extra. Please check logs for additional information.");
        }

        /// <summary>
        /// Single throws unless exactly one host has this id. Both URLs start from the host's web
        /// URL. With an empty site path, the admin URL gets "wp-login.php" appended. With site path
        /// "blog", it gets ClearExcessSlashes("blog/wp-login.php") appended instead.
        /// </summary>
        private void SavePackageInstalledData(int virtualHostID, InstallerResult iresult)
        {
            VirtualHosts host = data.HostsCollection.Single<VirtualHosts>(b => b.id == virtualHostID);
            var description = Conversions.GetPackageDescriptionBasedOnLanguage(packWord.info);
            var adminUrlString = NetworkHelper.GetWebUrlForSingleVirtualHost(host, data.apacheport, data.NginxPort, data.sslport, data.NginxSSLport);
            if (string.IsNullOrEmpty(this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH"))
                || string.IsNullOrWhiteSpace(this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH")))
            {
                adminUrlString = adminUrlString +
            FileManager.ClearExcessSlashes(this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_ADMIN_PAGE"));
            }
            else
            {
                adminUrlString = adminUrlString +
            FileManager.ClearExcessSlashes(this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH") + "/" + this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_ADMIN_PAGE"));

            }
            var openInBrowserUrlString = NetworkHelper.GetWebUrlForSingleVirtualHost(host, data.apacheport, data.NginxPort, data.sslport, data.NginxSSLport);
            if (string.IsNullOrEmpty(this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH"))
                || string.IsNullOrWhiteSpace(this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH")))
            {
                openInBrowserUrlString = openInBrowserUrlString + this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_START_PAGE");
            }
            else
            {
                openInBrowserUrlString = openInBrowserUrlString + FileManager.ClearExcessSlashes(this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH") + "/" + this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_START_PAGE"));

            }

            var manifestPath = string.Format(Constants.mamprepository_resources_packages, repositoryServer, packWord.manifestPath);
            // Records the installed package on the host, with uninstall paths joined by
            // CreateUninstallStringFromArray, the database name from the installer result, and a
            // new GUID.
            host.installedPackages.Add(new PackageInstalled() { virtualhostid = virtualHostID, packagename = packWord.name, version = packWord.version, sitename = this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_NAME"), sitepath = this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH"), unistallPaths = this.CreateUninstallStringFromArray(iresult.path), startpage = this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_START_PAGE"), sitepathadmin = this.GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_ADMIN_PAGE"), dbname = iresult.database, active = true, logourl = packWord.icon, description = description, manifestUrlString = manifestPath, adminUrlString = adminUrlString, openInBrowserUrlString = openInBrowserUrlString, tablePrefix_A = GetMampExtrasDictinoaryItem("MAMP_EXTRA_DB_PREFIX"), GUID = System.Guid.NewGuid().ToString() });
            // Two separate Databases objects share one GUID. The first is added to the host and
            // published on DatabaseAddAggregator, and the second is published on
            // DatabaseAddMapperAggregator. Its host id is the same value, because Single matched
            // on it.
            Databases database = new Databases();
            database.extras = true;
            database.name = iresult.database;
            database.virtualhostguid = host.GUID;
            database.virtualhostid = ((int)virtualHostID);
            database.GUID = Guid.NewGuid().ToString();
            host.VirtualHostDatabases.Add(database);
            this.eventAggregator.GetEvent<DatabaseAddAggregator>().Publish(database);
            Databases dbtoadd = new Databases();
            dbtoadd.name = iresult.database;
            dbtoadd.virtualhostguid = host.GUID;
            dbtoadd.virtualhostid = host.id;
            dbtoadd.GUID = database.GUID;
            dbtoadd.extras = true;
            this.eventAggregator.GetEvent<DatabaseAddMapperAggregator>().Publish(dbtoadd);

        }

        /// <summary>
        /// Returns an empty string for a missing key. PopulateMampExtrasDictionary must have run
        /// first, or the dictionary is null.
        /// </summary>
        private string GetMampExtrasDictinoaryItem(string item)
        {
            if (mampExtrasDictionary.ContainsKey(item))
            {
                return mampExtrasDictionary[item].ToString();
            }
            return String.Empty;
        }

        /// <summary>
        /// Wraps each item in double quotes and joins them with commas, so {"a","b"} becomes
        /// "a","b". An empty collection gives an empty string, and quotes inside items are not
        /// escaped. The parameter hides the data field.
        /// </summary>
        private string CreateUninstallStringFromArray(ICollection<string> data)
        {
            var tmp = String.Empty;
            int itemCount = 0;
            foreach (var item in data)
            {
                if (itemCount == 0)
                {
                    tmp = tmp + "\"" + item + "\"";
                }
                else
                {
                    tmp = tmp + ",\"" + item + "\"";
                }
                itemCount++;
            }
            return tmp;
        }
    }
}
