/*
 * Runs the desktop application's startup on WPF. OnStartup creates the file logger and reacts to
 * command-line switches, then CheckStartup forces English culture, points DataDirectory at the
 * user folder, creates and upgrades the user SQLite settings database, refuses a second running
 * copy and repairs stored records. CheckDataForStartup then branches on the result of the serial
 * and trial check, and either exits or calls StartApp. StartApp resolves relative paths and then
 * moves through folder, web app and service checks, each stage passing the next one as a callback,
 * until ShowMAMPControlPanelWindow runs the Bootstrapper. Failures end in ExitApp or in an
 * exception thrown out of OnStartup.
 */
using AutoMapper;
using Infrastructure.Services;
using Logger;
using Microsoft.Win32;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Utility;
using ZENVOFEN.Properties;
using ZENVOFEN.Windows;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Settings = MAMPCore.Settings.Settings;

namespace ZENVOFEN
{
    public partial class App : Application
    {
        protected LoggerToFile log;
        public string Version { get; set; }

        /// <summary>
        /// Runs after WPF constructs App. It creates the log under the base path's logs folder,
        /// registers code-page encodings, scans every command-line argument and then calls
        /// CheckStartup synchronously, so every dialog that follows opens before any main window
        /// exists.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            log = new LoggerToFile(FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + @"\logs\" + Constants.mampProLogFile));
            log.Add2Log("S", "BRIDATIA PRO start.");
            // Registering CodePagesEncodingProvider makes non-Unicode code pages available through
            // Encoding.GetEncoding on .NET Core and later. Without it, lookups of those encodings
            // throw.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // The arguments include the executable path as the first element, so it is logged too.
            // Each switch is matched as a case-insensitive substring, so any argument containing
            // the text matches.
            foreach (string s in Environment.GetCommandLineArgs())
            {
                log.Add2Log("S", s);
                if (s.ToLower().Contains("logenable"))
                {
                    if (log != null)
                    {
                        // Both enable flags are set through the type name, so they are static and
                        // change logging for every logger of that type, not just this instance.
                        LoggerToFile.IsEnabled = true;
                        log.Add2Log("S", "Log enabled.");
                    }
                    SimpleLogger.IsEnabled = true;
                }
                if (s.ToLower().Contains("deletelayouts"))
                {
                    // Empties the current user's editor layouts folder. A failure is only logged
                    // and startup continues.
                    if (!MAMPCore.Utility.FileManager.DeleteAllFilesAndFoldersInDirectory(Settings.GetCurrentUserEditorLayoutsFolder()))
                    {
                        log.Add2Log("E", "Layout folder could not be cleared.");
                    }
                    else
                    {
                        log.Add2Log("I", "Layout folder cleared.");
                    }
                }
            }
            CheckStartup();
        }

        /*******************************************************************
         Constructor
        ********************************************************************/
        /// <summary>
        /// Constructor
        /// </summary>
        public App()
        {
            // Explicit shutdown keeps the process alive while only startup dialogs are open. Every
            // exit before the main window must go through ExitApp or Shutdown.
            // ShowMAMPControlPanelWindow later switches this to OnMainWindowClose.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // These are process-wide ServicePointManager settings that apply to later
            // HttpWebRequest and WebClient connections: the 100-Continue handshake is kept and TLS
            // 1.2 is required.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The callback is added with +=, so other handlers may also be attached. This one
            // accepts a certificate only when there are no policy errors.
            ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(AllwaysGoodCertificate);
        }

        /// <summary>
        /// Decides in CheckStartup whether the DataDirectory, user database and version steps run.
        /// </summary>
        private bool MAMPIsInstalled;
        /// <summary>
        /// Chooses the Wow6432Node uninstall key in CheckMAMPIsInstalled. With its initial value of
        /// true, the 32-bit registry view is read.
        /// </summary>
        private bool Is32bitInstaller = true;



        /// <summary>
        /// Check the registry for BRIDATIA
        /// </summary>
        private bool CheckMAMPIsInstalled()
        {
            // Fails when no uninstall entry's DisplayName matches and the services start file is
            // also missing from the base folder. Even after a match, one of the two executables
            // must be present in the base folder, or the result is false.
            log.Add2Log("I", "Checking if BRIDATIA is in list of installed applications.");

            // Uninstall entries live under HKLM. The Wow6432Node path holds the entries that
            // 32-bit installers write on 64-bit Windows.
            string path = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            if (Is32bitInstaller)
                path = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            string rez = string.Empty;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                bool MAMPMACFound = false;
                foreach (string subkey_name in key.GetSubKeyNames())
                {
                    using (RegistryKey subkey = key.OpenSubKey(subkey_name))
                    {
                        if (subkey.GetValue("DisplayName") != null)
                        {
                            string data = subkey.GetValue("DisplayName").ToString();
                            rez += data + "\\n";
                            // The second Contains test implies the first, so only names that
                            // contain the longer text match.
                            if (data.Contains("BRIDATIA") && data.Contains("BRIDATIA PRO"))
                            {
                                log.Add2Log("I", "Found BRIDATIA in list of installed applications.");
                                MAMPMACFound = true;
                            }
                        }
                    }
                }
                // The registry match is required only when the services start file is absent. If
                // that file exists, the registry result does not decide the outcome.
                if (!FileManager.FileExistsInMampFolder(Constants.fileServicesStart))
                {
                    if (!MAMPMACFound)
                    {
                        log.Add2Log("E", "Not found BRIDATIA in list of installed applications!");
                        return false;
                    }
                }
            }

            // Either of the two executable names directly in the base folder counts as installed.
            // Otherwise the method logs an error and returns false.
            if (FileManager.FileExists(Settings.GetBaseMampPath() + "BRIDATIA.exe") ||
                 FileManager.FileExists(Settings.GetBaseMampPath() + "BRIDATIA4.exe"))
            {
                log.Add2Log("I", "BRIDATIA is installed on this machine.");
            }
            else
            {
                log.Add2Log("E", "Error - BRIDATIA is missing in base folder!");
                return false;
            }
            return true;

        }

        /// <summary>
        /// Compares the user SQLite settings file with Settings.GetDbVersion through
        /// DBVersionUpgrader and upgrades it in place when needed. DoesNeedUpdate and DoUpdateDb
        /// are called on the same upg instance, with the read step first, and the currentVersion
        /// logged before the upgrade comes from that instance.
        /// </summary>
        private void CheckUserDBVersion()
        {
            log.Add2Log("I", "Checking user db version.");
            log.Add2Log("I", "Required user db version: " + Settings.GetDbVersion().ToString());
            DBVersionUpgrader upg = new DBVersionUpgrader(Settings.GetDbVersion());
            bool needUpgrade = false;
            try
            {
                log.Add2Log("I", "Checking if user db file needs update.");
                needUpgrade = upg.DoesNeedUpdate(Settings.GetCurrentUserSqliteDBSettingsFile());
                if (needUpgrade)
                {
                    log.Add2Log("I", "User db file needs update.");
                }
                else
                {
                    log.Add2Log("I", "User db file does not need update.");
                }
            }
            catch (Exception exc)
            {
                log.Add2Log("E", "Exception in checking user db.");
                log.Add2Log("E", "Message:" + exc.Message.ToString());
                // The stack trace is logged under the same Message: prefix as the message itself.
                log.Add2Log("E", "Message:" + exc.StackTrace.ToString());
                if (exc.InnerException != null)
                {
                    log.Add2Log("E", "Message:" + exc.InnerException.ToString());
                }

                // A failure to read the version shows this message and ends startup. A failed
                // upgrade below is logged and also ends startup.
                MessageBox.Show(ZENVOFEN.Properties.Resources.MAMPPRO_DBVersion_Missing, ZENVOFEN.Properties.Resources.MAMPPRO_UserSettingsData_Caption, MessageBoxButton.OK, MessageBoxImage.Error);
                // The exception propagates out through CheckStartup and OnStartup, so no later
                // startup step runs.
                throw exc;
            }
            if (needUpgrade)
            {
                //we need to update data
                log.Add2Log("I", "User db updating.");
                log.Add2Log("I", "User db current version:" + upg.currentVersion.ToString());
                ComplexResult cres = upg.DoUpdateDb();
                // Upgrade results are logged. A failed upgrade ends startup.
                if (cres.success)
                {
                    log.Add2Log("I", "Db upgraded ok.");
                }
                else
                {
                    if (cres.exception != null)
                    {
                        log.Add2Log("E", "Error in Db upgrade.");
                        log.Add2Log("E", "Exception:" + cres.exception.Message.ToString());
                        if (cres.exception.InnerException != null)
                        {
                            log.Add2Log("E", "InnerException:" + cres.exception.InnerException.Message.ToString());
                        }
                    }
                    else
                    {
                        // Success is already known to be false here, so this branch logs whenever
                        // the upgrade failed without an exception.
                        if (!cres.success)
                        {
                            log.Add2Log("E", "Error. Db not upgraded.");
                        }
                    }
                    // cres.exception can be null on this path, and the new exception then has no
                    // inner exception.
                    throw new InvalidOperationException("User db upgrade failed.", cres.exception);
                }
            }
            else
            {
                log.Add2Log("I", "Db version ok.");
            }
        }

        /// <summary>
        /// Runs the startup steps in a fixed order. It reads the language key, warns when not
        /// elevated, forces English culture, decides from the arguments whether to check for other
        /// instances, prepares DataDirectory and the user database, upgrades it, refuses a second
        /// instance, creates the database if it is still absent and repairs records. It ends by
        /// starting directly when a beta caption exists, or by running the serial and trial check.
        /// </summary>
        private void CheckStartup()
        {
            string reg = ConfiguratorFour.GetRegistryPathForMamp();
            string lang = Settings.GetRegistryKey(Constants.registryCurrentUser + @"\" + reg, Constants.registryLanguage);

            //check if we are running as administrator
            if (!ProccessHelper.IsAdministrator())
            {
                // This is only a warning: startup continues whether or not the process is
                // elevated.
                MessageBox.Show("Please start BRIDATIA PRO only with launcher.", "Launcher", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Setting en on the current thread and as the default for new threads keeps number and
            // date formatting, and resource lookups through CurrentUICulture, independent of the
            // OS locale.
            System.Globalization.CultureInfo defaultCulture = new CultureInfo("en");
            Thread.CurrentThread.CurrentCulture = defaultCulture;
            Thread.CurrentThread.CurrentUICulture = defaultCulture;
            CultureInfo.DefaultThreadCurrentCulture = defaultCulture;
            CultureInfo.DefaultThreadCurrentUICulture = defaultCulture;


            bool checkInstances = true;

            // Contains on the array matches an argument equal to restart, not a substring as in
            // OnStartup. Such an argument turns off the duplicate-process check below.
            var args = Environment.GetCommandLineArgs();
            if (args.Count() > 0)
                if (args.Contains("restart"))
                {
                    SimpleLogger.Add2LogDirectly("BRIDATIA PRO was restarted, not checking instances.");
                    checkInstances = false;
                }


            MAMPIsInstalled = false;
            // log is normally set already by OnStartup. This guard covers a call to CheckStartup
            // without it.
            if (log == null)
            {
                log = new LoggerToFile(FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + @"\logs\" + Constants.mampProLogFile));
            }
            log.Add2Log("S", "BRIDATIA PRO start.");
            MAMPIsInstalled = true;
            if (!MAMPIsInstalled)
            {
                log.Add2Log("E", "Error - BRIDATIA is not installed.");
            }
            else
            {
                log.Add2Log("I", "Setting datadirectory app domain.");
                // Set before the user db file is created or checked, and before its version is
                // read: every Model context opens the database of this folder.
                AppDomain.CurrentDomain.SetData("DataDirectory", Settings.GetCurrentUserMAMPFolder());
                try
                {
                    log.Add2Log("I", "BRIDATIA PRO executable: " + Assembly.GetExecutingAssembly().Location);
                    log.Add2Log("I", "BRIDATIA PRO working folder: " + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                    log.Add2Log("I", "Base BRIDATIA working folder: " + Settings.GetBaseMampPath());
                    log.Add2Log("I", "Start cheking user db file.");
                    // Creates the user SQLite settings file if it is missing. Any exception is
                    // shown in a message box, logged and rethrown, which ends startup.
                    Settings.CurrentUserSqlLiteSettingsDBCheckAndCreate();
                    log.Add2Log("I", "User db file ok.");
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message.ToString(), "Settings file", MessageBoxButton.OK, MessageBoxImage.Error);
                    log.Add2Log("I", "Error in accessing or copying user db file.");
                    throw exc;
                }

                // The version check reads the file created above through the DataDirectory set
                // earlier, so it has to come after both.
                CheckUserDBVersion();
            }



            //for one instance
            #region "single instance"

            var thisprocessname = Process.GetCurrentProcess().ProcessName;
            log.Add2Log("I", "ProcessName: " + thisprocessname);
            bool start = false;

            if (checkInstances)
            {
                // The count includes this process, so a value above 1 means another copy with the
                // same process name is running. For example, two running copies give 2, and this
                // copy then shuts down with exit code 1.
                if (Process.GetProcesses().Count(p => p.ProcessName == thisprocessname) > 1)
                {
                    start = true;
                }
            }

            if (start)
            {
                log.Add2Log("I", "Shutting down, multiple BRIDATIA PRO instances are not allowed.");
                // Shutdown(1) sets the exit code and is what ends the process under
                // OnExplicitShutdown. The return stops any further setup.
                Shutdown(1);
                return;
            }

            // A second existence check on the database path. If the file is still missing,
            // CreateUserDbFolderFile makes the user folder first and then the file.
            if (!MAMPCore.Utility.FileManager.FileExists(Settings.GetPathToCurrentUserDb()))
            {
                log.Add2Log("E", "Not having userdb file, maybe BRIDATIA PRO was never started before? Creating userdb settings now.");
                CreateUserDbFolderFile();
                log.Add2Log("I", "Created user db settings.");
            }
            #endregion

            // Runs only after the database exists and is at the required version, because it reads
            // and writes several of its tables.
            CheckAndFixDbIncosistency();
            try
            {
                // A non-empty beta caption skips the serial and trial check and starts the app
                // directly.
                if (!string.IsNullOrEmpty(Settings.GetPROBetaVersionWithCaption()))
                {
                    StartApp();
                }
                else
                {
                    //demo period check and info or errors for nothaving serial
                    CheckDataForStartup();
                }
            }
            catch (ArgumentException argexc)
            {
                // Only ArgumentException is caught here. It is logged with its inner messages and
                // the app exits, while other exceptions propagate.
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(argexc));
                ExitApp();
            }
        }

        /// <summary>
        /// Repairs the settings database in one Model context. Host 1's editor document root is
        /// marked selected when unset, and VirtualHosts, PackageInstalled, VirtualHostServerAlias
        /// and Databases rows without a GUID get a new one. SystemStartApacheMySQL is cleared when
        /// StartWhenMAMPStart is also set, and an empty Tables table is filled from Databases and
        /// DatabasesMapper. doUpdate records whether anything changed, and SaveContext runs only
        /// then.
        /// </summary>
        private void CheckAndFixDbIncosistency()
        {
            using (var dataContext = new MAMPCore.Model.Model())
            {
                bool doUpdate = false;
                log.Add2Log("I", "VirtualHosts1");
                SimpleLogger.Add2LogDirectly("VirtualHosts1");
                //virtual host in initial state, too big performance impact in BRIDATIA
                VirtualHosts vm = dataContext.VirtualHosts.SingleOrDefault(x => x.id == 1
                  && x.EditorDocumentRootSelected == false &&
                  string.IsNullOrEmpty(x.EditorDocumentRoot));
                log.Add2Log("I", "VirtualHosts2");
                SimpleLogger.Add2LogDirectly("VirtualHosts2");
                if (vm != null)
                {
                    vm.EditorDocumentRootSelected = true;
                    doUpdate = true;
                }

                log.Add2Log("I", "Before calling virtual hosts");
                SimpleLogger.Add2LogDirectly("Before calling virtual hosts");
                var hosts = dataContext.VirtualHosts.Where(x => string.IsNullOrEmpty(x.GUID)).ToList();
                log.Add2Log("I", "After calling virtual hosts");
                SimpleLogger.Add2LogDirectly("After calling virtual hosts");
                if (hosts.Count > 0)
                {
                    // ToList forces the lambda to run on each tracked entity. The returned list is
                    // discarded, and the new GUIDs reach the database at the next SaveContext.
                    hosts.Select(c =>
                    {
                        c.GUID = Guid.NewGuid().ToString();
                        return c;
                    }).ToList();
                    doUpdate = true;
                }
                //PackageInstalled
                var packs = dataContext.PackageInstalled.Where(x => string.IsNullOrEmpty(x.GUID)).ToList();
                if (packs.Count > 0)
                {
                    // Same GUID backfill as for virtual hosts, applied to installed packages.
                    packs.Select(c =>
                    {
                        c.GUID = Guid.NewGuid().ToString();
                        return c;
                    }).ToList();
                    doUpdate = true;
                }

                //VirtualHostServerAlias
                var aliases = dataContext.VirtualHostServerAlias.Where(x => string.IsNullOrEmpty(x.GUID)).ToList();
                if (aliases.Count > 0)
                {
                    // Same GUID backfill, applied to server aliases.
                    aliases.Select(c =>
                    {
                        c.GUID = Guid.NewGuid().ToString();
                        return c;
                    }).ToList();
                    doUpdate = true;
                }

                // appSettings is used without a null check, so row id 1 of AppSettingsData has to
                // exist.
                AppSettings appSettings = dataContext.AppSettingsData.SingleOrDefault(x => x.id == 1);
                // When both flags are set, SystemStartApacheMySQL is turned off and only
                // StartWhenMAMPStart stays on.
                if (appSettings.SystemStartApacheMySQL && appSettings.StartWhenMAMPStart)
                {
                    appSettings.SystemStartApacheMySQL = false;
                    doUpdate = true;
                }

                var packages = dataContext.PackageInstalled.Where(c => c.id > -1).ToList();
                // Packages with a database name each get an extras Databases row linked to their
                // virtual host. This happens only while no extras row exists yet, so it runs at
                // most once. For example, two such packages with valid hosts add two rows.
                var packagesToEvaluateForDb = dataContext.PackageInstalled.Where(x => x.dbname != null
                && x.dbname != string.Empty).ToList();
                if (packagesToEvaluateForDb.Count > 0)
                {
                    //not calculating databases if no db extras is found
                    if (dataContext.Databases.Where(y => y.extras == true).ToList().Count == 0)
                    {
                        foreach (var single in packagesToEvaluateForDb)
                        {
                            // A package whose virtualhostid matches no host is logged and skipped.
                            var single2 = dataContext.VirtualHosts.SingleOrDefault(w => w.id == single.virtualhostid);
                            if (single2 != null)
                            {
                                Databases add = new Databases();
                                add.extras = true;
                                add.name = single.dbname;
                                add.virtualhostguid = single2.GUID;
                                add.virtualhostid = single2.id;
                                dataContext.Databases.Add(add);
                                doUpdate = true;
                            }
                            else
                            {
                                log.Add2Log("E", "Missing host id from packages installed (maybe imported package?)");
                            }
                        }
                    }
                }

                // An empty Tables table is treated as a first run.
                if (dataContext.Tables.ToList().Count < 1)
                {
                    //there are no tables, must be first run
                    List<KeyValuePair<string, string>> added = new List<KeyValuePair<string, string>>();
                    if (doUpdate)
                    {
                        // Saving first writes the Databases rows added above, so the Databases
                        // query below returns them. A query to the database does not see unsaved
                        // added entities.
                        SaveContext(dataContext, null);
                    }
                    foreach (var singleDb in dataContext.Databases.Where(c => !string.IsNullOrEmpty(c.virtualhostguid)).ToList())
                    {
                        // A database row without a GUID gets one here, so its Tables row has a
                        // database key.
                        if (string.IsNullOrEmpty(singleDb.GUID))
                        {
                            singleDb.GUID = Guid.NewGuid().ToString();
                        }
                        dataContext.Tables.Add(new Tables() { databaseGUID = singleDb.GUID, hostGUID = singleDb.virtualhostguid, IsChecked = true });
                        // added keeps the pairs just queued. The Tables query below reads the
                        // database, which does not hold these unsaved rows yet, so this list is
                        // what stops mapper entries from duplicating them.
                        added.Add(new KeyValuePair<string, string>(singleDb.GUID, singleDb.virtualhostguid));
                    }

                    foreach (var singleMap in dataContext.DatabasesMapper.ToList())
                    {
                        // A mapper pair gets a Tables row only when neither the saved Tables nor
                        // the added list holds that database and host pair.
                        if (dataContext.Tables.Where(cv => cv.hostGUID == singleMap.guid_virtualhost
                        && cv.databaseGUID == singleMap.guid_database).ToList().Count < 1)
                        {
                            if (added.Where(bn => bn.Key == singleMap.guid_database
                            && bn.Value == singleMap.guid_virtualhost).ToList().Count == 0)
                            {
                                //not found in list, add and flag
                                dataContext.Tables.Add(new Tables() { databaseGUID = singleMap.guid_database, hostGUID = singleMap.guid_virtualhost, IsChecked = true });
                            }
                        }
                    }
                    // Set even when nothing was queued, so the save below always runs on a first
                    // run.
                    doUpdate = true;
                }

                if (doUpdate)
                {
                    SaveContext(dataContext, null);
                }

                //GUIDs
                //Databases:
                var dbs = dataContext.Databases.ToList();
                // Any Databases row still without a GUID gets one, followed by another save.
                var dbsGuidNullOrEmpty = dataContext.Databases.Where(x => string.IsNullOrEmpty(x.GUID)).ToList();
                if (dbs.Count > 0 && dbsGuidNullOrEmpty.Count > 0)
                {
                    // Same ToList-forced GUID assignment as above.
                    dbsGuidNullOrEmpty.Select(c =>
                    {
                        c.GUID = Guid.NewGuid().ToString();
                        return c;
                    }).ToList();
                    doUpdate = true;
                }

                if (doUpdate)
                {
                    SaveContext(dataContext, null);
                }


                var mv = dataContext.DatabasesMapper.ToList();
                var vd = dataContext.VirtualHosts.ToList();

                if (doUpdate)
                {
                    SaveContext(dataContext, null);

                }
            }
        }

        /// <summary>
        /// Saves dbcontext. When a services Model is also given, AutoMapper maps it onto
        /// AppSettings, and that object, HostsCollection and DNSProviders are each written as
        /// indented JSON, passed through Conversions.basicconverttoencfile, to three files under
        /// the base path. Nothing happens for a null dbcontext, and every call here passes null as
        /// the second argument, so only SaveChanges runs.
        /// </summary>
        protected void SaveContext(MAMPCore.Model.Model dbcontext, Infrastructure.Services.Model dataContext)
        {
            if (dbcontext != null)
            {
                dbcontext.SaveChanges();

                if (dataContext != null)
                {
                    AppSettings appSettings = new AppSettings();
                    // The mapper configuration is built again on every call, and CreateMap matches
                    // members by name.
                    var config = new MapperConfiguration(cfg =>
                    {
                        cfg.CreateMap<Infrastructure.Services.Model, AppSettings>();
                    });

                    IMapper mapper = config.CreateMapper();
                    appSettings = mapper.Map<Infrastructure.Services.Model, AppSettings>(dataContext);

                    // These two are assigned after mapping, so they hold dataContext's values even
                    // when the name-based map does not carry them.
                    appSettings.dnsservicelogfile = dataContext.dnsservicelogfile;
                    appSettings.DnsUpdateInterval = dataContext.DnsUpdateInterval;
                    var payload = JsonConvert.SerializeObject(appSettings, Formatting.Indented);
                    var enc = Conversions.basicconverttoencfile(payload);



                    FileManager.SaveTextToFile(Settings.GetBaseMampPath() + Constants.servicesbindataAppSettings, enc, null);


                    payload = JsonConvert.SerializeObject(dataContext.HostsCollection, Formatting.Indented);
                    enc = Conversions.basicconverttoencfile(payload);
                    FileManager.SaveTextToFile(Settings.GetBaseMampPath() + Constants.servicesbindataHostsCollection, enc, null);

                    payload = JsonConvert.SerializeObject(dataContext.DNSProviders, Formatting.Indented);
                    enc = Conversions.basicconverttoencfile(payload);
                    FileManager.SaveTextToFile(Settings.GetBaseMampPath() + Constants.servicesbindataDNSProviders, enc, null);
                }
            }
        }

        /// <summary>
        /// Check serial/ demo period data
        /// </summary>
        private void CheckDataForStartup()
        {
            // Loads both phpcachesdatael tables, lets xdebugCacheModel.InitDataCache classify them
            // and acts on the returned value: dialogs or a direct start for most results, and
            // ExitApp for Fatal and NoMatch. dataStart is three days before now, so dataStart plus
            // 18 days falls 15 days from now. For example, on the 10th dataStart is the 7th and
            // the end date passed is the 25th.
            DateTime dtnow = DateTime.Now;
            DateTime? dataStart = dtnow.AddDays(-3);
            xdebugCacheModel cacheModel = new xdebugCacheModel();
            List<phpcachesdatael> basicdata = null;
            List<phpcachesdataelva> internData = null;


            using (var dataContext = new MAMPCore.Model.Model())
            {
                // Both lists are loaded into memory before the context is disposed, so
                // InitDataCache works on in-memory data.
                basicdata = dataContext.phpcachesdatael.ToList();
                internData = dataContext.phpcachesdataelva.ToList();
            }


            xdebugCacheModelTypes res = cacheModel.InitDataCache(basicdata, internData);

            // A false dialog result exits. Otherwise the entered serial is saved to row id 1, or
            // the encoded start date is saved there and the demo end date becomes the serial box
            // message. Both paths then start the app. Row id 1 of phpcachesdataelva is made with
            // the user db file (Settings.CurrentUserSqlLiteSettingsDBCheckAndCreate).
            if (res == xdebugCacheModelTypes.FatalNoStartWarning)
            {
                //no serial and no trial data: the demo period starts
                ThreeButtonMessageBox serialBox =
                    new ThreeButtonMessageBox(true, dataStart.Value.AddDays(18));
                // ShowDialog returns a nullable bool. Only an explicit false exits, so a null
                // result counts as continue.
                var rb = serialBox.ShowDialog();
                if (rb == false)
                {
                    ExitApp();
                    return;
                }
                else
                {
                    using (var dataContext = new MAMPCore.Model.Model())
                    {
                        if (serialBox.EnteringSerial)
                        {
                            log.Add2Log("I", "Serial number is ok.");
                            // The row is used without a null check. The entered serial text
                            // replaces its stored value.
                            dataContext.phpcachesdataelva.SingleOrDefault(a => a.id == 1).text = serialBox.serialtext;
                            SaveContext(dataContext, null);
                            log.Add2Log("I", "Saving Serial.");
                        }
                        else
                        {
                            //ok continuing BRIDATIA in the demo period
                            var rowToSave = dataContext.phpcachesdataelva.SingleOrDefault(a => a.id == 1);
                            // en-US fixes the month and day order of the stored start date,
                            // whatever the thread culture is.
                            CultureInfo cult = new CultureInfo("en-US");
                            log.Add2Log("I", "Saving to db date time start period: " + dataStart.Value.ToString(cult));
                            // The row stores the encoded date string, not the raw date.
                            rowToSave.text = Conversions.basicconverttoenc(dataStart.Value.ToString(cult));
                            SaveContext(dataContext, null);

                            var timebegin = dtnow - dataStart.Value.AddDays(18);
                            DateTime actualBeginDemo = dataStart.Value.AddDays(18);


                            actualBeginDemo = actualBeginDemo.ToLocalTime();

                            // ToShortDateString uses the thread culture, which CheckStartup set to
                            // en.
                            WindowBase.MessageForSerialBox = actualBeginDemo.ToShortDateString();
                            var msg1 = ZENVOFEN.Properties.Resources.Splash_DemoActivUntilMessage;
                            var msg2 = ZENVOFEN.Properties.Resources.Splash_DemoVersion;
                            log.Add2Log("I", "Demo Version is now active for BRIDATIA PRO.");
                            log.Add2Log("I", msg1);
                            log.Add2Log("I", msg2);
                        }
                    }
                }
                StartApp();
            }
            else
            {
                if (res == xdebugCacheModelTypes.NoKeyFound)
                {
                    //demo period has expired: show the expired info, quit or go on with the limits
                    ThreeButtonMessageBox serialBox =
                  new ThreeButtonMessageBox(false, dataStart.Value.AddDays(18));
                    serialBox.ShowDialog();
                    if (serialBox.ShutItDown)
                    {
                        log.Add2Log("I", "Quit was used.");
                        ExitApp();
                        return;
                    }
                    else
                    {
                        if (serialBox.EnteringSerial)
                        {
                            log.Add2Log("I", "Demo is active.");
                            using (var dataContext = new MAMPCore.Model.Model())
                            {
                                log.Add2Log("I", "Entered serial ok.");
                                dataContext.phpcachesdataelva.SingleOrDefault(a => a.id == 1).text = serialBox.serialtext;
                                SaveContext(dataContext, null);
                            }
                        }
                        else
                        {
                            //ok continuing BRIDATIA when expired
                            log.Add2Log("I", "Continue when expired is entered.");
                            // Continuing without a serial sets TemplateChecker.SetDataForList to
                            // Constants.SerialDataForMain before the app starts.
                            TemplateChecker.SetDataForList = Constants.SerialDataForMain;
                        }
                    }
                    StartApp();
                    return;
                }


                if (res == xdebugCacheModelTypes.Fatal)
                {
                    log.Add2Log("E", "As serial in data was not valid, shutdown app.");
                    ExitApp();
                    return;
                }
                if (res == xdebugCacheModelTypes.NoMatch)
                {
                    log.Add2Log("E", "Configuration data was not valid, shutdown app.");
                    ExitApp();
                    return;
                }
                if (res == xdebugCacheModelTypes.MatchOk)
                {
                    log.Add2Log("I", "Serial is a ok.");
                    // The decoded compressdata text from InitDataCache becomes the serial box
                    // message.
                    WindowBase.MessageForSerialBox = Conversions.basicconverttodec(cacheModel.compressdata);
                    StartApp();
                    return;
                }
                if (res == xdebugCacheModelTypes.MatchOkPeriodInSerial)
                {
                    log.Add2Log("I", "Serial is a ok.");
                    var serialTime = Conversions.basicconverttodec(cacheModel.compressdata);
                    WindowBase.MessageForSerialBox = serialTime;
                    DateTime dt;
                    CultureInfo cult = new CultureInfo("en-US");
                    // If the decoded text parses as an en-US date, the serial dialog opens with
                    // that date. If it does not parse, no dialog opens and the app still starts.
                    if (DateTime.TryParse(serialTime, cult, DateTimeStyles.None, out dt))
                    {
                        ThreeButtonMessageBox serialBox = new ThreeButtonMessageBox(true, dt);
                        var rb = serialBox.ShowDialog();
                        if (rb == false)
                        {
                            ExitApp();
                            return;
                        }
                        else
                        {
                            using (var dataContext = new MAMPCore.Model.Model())
                            {
                                // When the dialog closes without EnteringSerial, nothing is saved
                                // and the app still starts.
                                if (serialBox.EnteringSerial)
                                {
                                    log.Add2Log("I", "Serial number is ok.");
                                    dataContext.phpcachesdataelva.SingleOrDefault(a => a.id == 1).text = serialBox.serialtext;
                                    SaveContext(dataContext, null);
                                    log.Add2Log("I", "Saving Serial.");
                                }
                            }
                        }
                    }
                    StartApp();
                    return;
                }
            }
        }

        /// <summary>
        /// Logs versions and resolves stored relative paths first, then starts the chain of folder,
        /// web app and service checks.
        /// </summary>
        private void StartApp()
        {
            InitStartData();
            InitilizeMAMPPROOnStart();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the message box on the UI thread and blocks the caller until it
        /// closes, so this can be called from another thread.
        /// </summary>
        private void ShowInfoMessage(string message, string title)
        {
            base.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        () =>
                        {
                            System.Windows.MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        ));
        }

        /// <summary>
        /// When folders are missing, MAMPPROInitilizeManager opens with CheckWebAppFolders as its
        /// continuation, and ShowDialog blocks until it closes. Otherwise CheckWebAppFolders runs
        /// at once.
        /// </summary>
        protected void InitilizeMAMPPROOnStart()
        {
            ProVersionFileStructureManager manager = new ProVersionFileStructureManager();
            if (!manager.AreAllMAMPPROFoldersPresent())
            {
                //create missing
                log.Add2Log("I", "initilize folder structure.");
                MAMPPROInitilizeManager initManager = new MAMPPROInitilizeManager()
                {
                    ActionDesc = ZENVOFEN.Properties.Resources.Splash_InitFileStructure,
                    actionType = MAMPPROInitilizeManager.InitilizeType.MAMPPROFolders,
                    handleRequestAfterCreating = CheckWebAppFolders
                };
                initManager.ShowDialog();
            }
            else
            {
                log.Add2Log("I", "All folders are present, continue checking installed services.");
                CheckWebAppFolders();
            }
        }

        private void CheckWebAppFolders()
        {
            ProVersionFileStructureManager manager = new ProVersionFileStructureManager();
            // CheckAndInstallServices is passed as the continuation that keeps the chain going
            // after the web app version check.
            manager.CheckWebAppsVersions(CheckAndInstallServices);
        }

        private void CheckAndInstallServices()
        {
            log.Add2Log("I", "Check And Install Services.");
            ProVersionFileStructureManager manager = new ProVersionFileStructureManager();
            // Same pattern as for folders: missing services are installed through the dialog,
            // which then calls ShowMAMPControlPanelWindow.
            if (!manager.AreAllMAMPPROServicesInstalledExt())
            {
                //install services
                log.Add2Log("I", "Initilize installing services.");
                MAMPPROInitilizeManager initManager = new MAMPPROInitilizeManager()
                {
                    ActionDesc = ZENVOFEN.Properties.Resources.Splash_InitServices,
                    actionType = MAMPPROInitilizeManager.InitilizeType.Services,
                    handleRequestAfterCreating = ShowMAMPControlPanelWindow
                };
                initManager.ShowDialog();
            }
            else
            {
                log.Add2Log("I", "Folders are present and services are installed, show main panel.");
                //start manager frontend
                ShowMAMPControlPanelWindow();
            }
        }

        private void ShowMAMPControlPanelWindow()
        {
            log.Add2Log("I", "Showing Main control panel with bootstrapper.");
            //bootstrapper can manage mainwindow so clear this from app
            Application.Current.MainWindow = null;
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            try
            {
                var bootstrapper = new Bootstrapper();
                bootstrapper.Run();
            }
            catch (Exception exc)
            {
                // Any exception from Bootstrapper.Run is written to the error log with an error
                // box, and then the app exits.
                if (exc != null)
                {
                    SaveExceptionStackToLogger(exc);
                }
                ExitApp();
            }
        }

        /// <summary>
        /// Logs version information and initializes relative paths.
        /// </summary>
        private void InitStartData()
        {
            log.Add2Log("I", "BRIDATIA PRO starting.");
            SimpleLogger.Add2LogDirectly("BRIDATIA PRO starting.");
            //show version info from BRIDATIA and build version from apache
            //Get BRIDATIA assemblie version
            string mampFileVersion = FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());
            log.Add2Log("I", "BRIDATIA version info is:" + mampFileVersion);
            string mampBuildVersion = FileManager.GetMAMPBuildVersion(Assembly.GetExecutingAssembly());
            log.Add2Log("I", "BRIDATIA build number is:" + mampBuildVersion);

            // Only logs whether the server executable at Constants.ApacheExePath is 64-bit.
            // Nothing here depends on the result.
            if (SytemInformation.CheckIfExeIs64bit(Settings.GetBaseMampPath() + Constants.ApacheExePath))
            {
                log.Add2Log("I", "Apache is 64 bit binary.");
            }
            else
            {
                log.Add2Log("I", "Apache is 32 bit binary.");
            }

            log.Add2Log("I", "Check and init relative paths.");
            //check all relative paths and update
            InitRelativePaths();

            log.Add2Log("I", "End check and init relative paths.");
        }

        /// <summary>
        /// Makes each stored log path and host 1's document root absolute by putting the base path
        /// in front of any relative value, then saves. Values that are already absolute stay
        /// unchanged, so running this again on the next start changes nothing.
        /// </summary>
        private void InitRelativePaths()
        {
            using (var dataContext = new MAMPCore.Model.Model())
            {
                AppSettings settings = dataContext.AppSettingsData.SingleOrDefault(a => a.id == 1);
                if (settings != null)
                {
                    if (!FileManager.IsPathAbsolute(settings.logfilesdir))
                    {
                        settings.logfilesdir = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + settings.logfilesdir);
                    }

                    if (!FileManager.IsPathAbsolute(settings.mysqlerrorloglocation))
                    {
                        settings.mysqlerrorloglocation = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + settings.mysqlerrorloglocation);
                    }
                    if (!FileManager.IsPathAbsolute(settings.logfilesPHP))
                    {
                        settings.logfilesPHP = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + settings.logfilesPHP);
                    }

                    if (!FileManager.IsPathAbsolute(settings.dnsservicelogfile))
                    {
                        settings.dnsservicelogfile = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + settings.dnsservicelogfile);
                    }

                    if (!FileManager.IsPathAbsolute(settings.smtplogfile))
                    {
                        settings.smtplogfile = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + settings.smtplogfile);
                    }

                    if (!FileManager.IsPathAbsolute(settings.NginxLogFile))
                    {
                        settings.NginxLogFile = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + settings.NginxLogFile);
                    }

                    if (!FileManager.IsPathAbsolute(settings.logmemcache))
                    {
                        settings.logmemcache = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + settings.logmemcache);
                    }

                    if (!FileManager.IsPathAbsolute(settings.CloudLogFile))
                    {
                        settings.CloudLogFile = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + settings.CloudLogFile);
                    }

                    if (!FileManager.IsPathAbsolute(settings.RedisLogFile))
                    {
                        settings.RedisLogFile = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + settings.RedisLogFile);
                    }
                }

                VirtualHosts vh = dataContext.VirtualHosts.SingleOrDefault(x => x.id == 1);
                if (vh != null)
                {
                    if (!FileManager.IsPathAbsolute(vh.documentroot))
                    {
                        vh.documentroot = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + vh.documentroot);
                    }
                }
                // SaveChanges also runs when row 1 of settings or hosts is missing. With no
                // changed entity it has nothing to write.
                dataContext.SaveChanges();
            }
        }

        private void ExitApp()
        {
            // Application.Current.Shutdown() ends with exit code 0 and is what stops the process
            // while ShutdownMode is OnExplicitShutdown.
            log.Add2Log("I", "Exiting application.");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Creates the user folder only when it is missing, then creates the database file inside
        /// it.
        /// </summary>
        private void CreateUserDbFolderFile()
        {
            string userMampFolder = Settings.GetCurrentUserMAMPFolder();
            if (!FileManager.DoesDirectoryExists(userMampFolder))
            {
                FileManager.CheckAndCreateDirectory(userMampFolder, false, null);
            }

            Settings.CurrentUserSqlLiteSettingsDBCheckAndCreate();
        }

        /// <summary>
        /// Writes the exception to the error log and shows the error box, but leaves Handled false,
        /// so WPF still treats the exception as unhandled.
        /// </summary>
        void DispatcherUnhandledExceptionEventHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e != null)
            {
                SaveExceptionStackToLogger(e.Exception);
            }
            e.Handled = false;
        }



        private void SaveExceptionStackToLogger(Exception exc)
        {
            string logFile = Settings.GetBaseMampPath() + @"logs\\" + "ElteZoAppErr.log";
            string val = string.Empty;
            if (exc != null)
            {
                val = FileManager.GetAllMessagesFromExceptionAndInnerException(exc);

            }

            // The combined messages go to ElteZoAppErr.log under the logs folder, then a generic
            // error box is shown.
            SimpleLogger.Add2LogDirectly(logFile, val, true);
            MessageBox.Show(ZENVOFEN.Properties.Resources.App_ExceptionMsg, ZENVOFEN.Properties.Resources.App_ExceptionMsgCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Opens a file or URL with the shell's default handler. UseShellExecute has to be true on
        /// .NET Core for non-executables. Any failure is caught and reported as false.
        /// </summary>
        protected bool OpenDocumentOnSystem(string page)
        {
            try
            {
                Process.Start(new ProcessStartInfo(page) { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns true only when SslPolicyErrors is None, which gives the same result as the
        /// default certificate validation.
        /// </summary>
        private static bool AllwaysGoodCertificate(
                      object sender,
                      X509Certificate certificate,
                      X509Chain chain,
                      System.Net.Security.SslPolicyErrors policyErrors)
        {
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
