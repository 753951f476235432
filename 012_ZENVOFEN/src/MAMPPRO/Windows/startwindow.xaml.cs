using System;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using MAMPPRO.Classes.MAMP;
using System.Windows.Controls.Primitives;
using MAMPPRO.Model;
using MAMPCore.Settings;
using Logger;
using MAMPCore.Utility;
using MAMPCore;
using System.Reflection;


namespace MAMPPRO.Windows
{
    /// <summary>
    /// Interaction logic for StartWindow.xaml
    /// </summary>
    public partial class StartWindow : WindowBase
    {
        #region Private varibles

        private LoggerToFile log;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the StartWindow class.
        /// </summary>
        public StartWindow()
        {
            InitializeComponent();
            log = new LoggerToFile(MAMPCore.Utility.FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetBaseMampPath() + "\\logs\\" + Constants.mampProLogFile));
        }
        #endregion

        #region Protected members
        /// <summary>
        /// This event is raised after the window content is rendered.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Runs only after the window has rendered, so the splash is on screen before any
            // licence dialog or message box opens.
            CheckDataForStartup();
        }

        /// <summary>
        /// Saves dbcontext first. Only when dataContext is given are the app settings, hosts and
        /// DNS providers also written as indented JSON, encoded, into three files under the base
        /// path. Passing null for dataContext saves the database only.
        /// </summary>
        protected void SaveContext(Model.Model dbcontext, Model.Model dataContext)
        {
            if (dbcontext != null)
            {
                // Save changes.
                dbcontext.SaveChanges();

                if (dataContext != null)
                {
                    MAMPCore.Model.AppSettings tsdb = new MAMPCore.Model.AppSettings();
                    AutoMapper.Mapper.CreateMap<Model.Model, MAMPCore.Model.AppSettings>();
                    tsdb = AutoMapper.Mapper.Map<Model.Model, MAMPCore.Model.AppSettings>(dataContext);

                    // These two fields are set again after mapping so they always carry
                    // dataContext's values, whatever the map configured.
                    tsdb.dnsservicelogfile = dataContext.dnsservicelogfile;
                    tsdb.DnsUpdateInterval = dataContext.DnsUpdateInterval;

                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(tsdb, Newtonsoft.Json.Formatting.Indented);
                    string compressedstr = MAMPCore.Utility.Conversions.basicconverttoencfile(json);
                    string file = MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.servicesbindataAppSettings;
                    MAMPCore.Utility.FileManager.SaveTextToFile(file, compressedstr);

                    // hosts
                    compressedstr = Newtonsoft.Json.JsonConvert.SerializeObject(dataContext.HostsCollection, Newtonsoft.Json.Formatting.Indented);
                    compressedstr = MAMPCore.Utility.Conversions.basicconverttoencfile(compressedstr);
                    file = MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.servicesbindataHostsCollection;
                    MAMPCore.Utility.FileManager.SaveTextToFile(file, compressedstr);

                    // dns providers
                    compressedstr = Newtonsoft.Json.JsonConvert.SerializeObject(dataContext.DNSProvidersData, Newtonsoft.Json.Formatting.Indented);
                    compressedstr = MAMPCore.Utility.Conversions.basicconverttoencfile(compressedstr);
                    file = MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.servicesbindataDNSProviders;
                    MAMPCore.Utility.FileManager.SaveTextToFile(file, compressedstr);
                }
             
            
            }
        }


        private void CheckDataForStartup()
        {
            //#1 check if there is a most recent data, if we are still on web demo or trial version, if we are on demo version we need to check time left on this version.
            string messageForSerial = string.Empty;
            string titleForSerial = string.Empty;

            DateTime dtNow = DateTime.Now;
            DateTime startTime = dtNow.AddDays(-3);

            xdebugCacheModel dataxdebugCacheModel = new xdebugCacheModel(log);
            xdebugCacheModelTypes result = dataxdebugCacheModel.InitDataCache();

            // Demo version with no serial is active, show a message box and the exit no serial, we need to write last recorded date on filesystem
            if (result == xdebugCacheModelTypes.demo)
            {
                // The demo period is counted from three days before today and lasts 18 days, so it
                // ends 15 days from now. If today is day 10, the start is day 7 and the end is day
                // 25.
                ThreeButtonMessageBox tmb = new ThreeButtonMessageBox(true, startTime.AddDays(18));
                bool? dialogResult = tmb.ShowDialog();
                // Only an explicit false from the dialog exits. Any other result continues with
                // either the serial or the demo start.
                if (dialogResult == false)
                {
                    ExitApp();
                    return;
                }

                //we need db datacontext
                using (Model.Model dbcontext = new Model.Model())
                { 
                    // Row id 1 of phpDataCaches must exist. Its text holds the serial once one is
                    // entered, or the encoded demo start date otherwise.
                    if (tmb.EnteringSerial)
                    {
                        log.Add2Log("I", "Serial number is ok.");
                        MAMPCore.Model.phpcachesdatael phpael = dbcontext.phpDataCaches.SingleOrDefault(a => a.id == 1);
                        // actually serial
                        phpael.text = tmb.serialtext;
                        SaveContext(dbcontext, null);
                        log.Add2Log("I", "Saving Serial.");
                    }
                    else
                    {
                        MAMPCore.Model.phpcachesdatael phpael = dbcontext.phpDataCaches.SingleOrDefault(a => a.id == 1);
                        // start time save
                        System.Globalization.CultureInfo en_US = new System.Globalization.CultureInfo("en-US");
                        log.Add2Log("I", "Saving to db date time start period: " + startTime.ToString(en_US));
                        phpael.text = MAMPCore.Utility.Conversions.basicconverttoenc(startTime.ToString(en_US));
                        SaveContext(dbcontext, null);
                        bool canshow = true;


                        DateTime dtExpired = startTime.AddDays(18);
                        TimeSpan ts = DateTime.Now - dtExpired;

                        DateTime totalExpired = startTime.AddDays(18);
                        // The user sees the demo end date as a short local date string.
                        WindowBase.MessageForSerialBox =  totalExpired.ToLocalTime().ToShortDateString();


                        messageForSerial = Properties.Resources.Splash_DemoActivUntilMessage;
                        titleForSerial = Properties.Resources.Splash_DemoVersion;
                        log.Add2Log("I", "Demo Version is now active for MAMP PRO.");

                        if (canshow) ShowInfoMessage(messageForSerial, titleForSerial);

                    }
                }

                StartApp();
                return;

            }

            if (result == xdebugCacheModelTypes.expired)
            {
                // ask for serial number directly
                ThreeButtonMessageBox tmb = new ThreeButtonMessageBox(false, startTime.AddDays(18));
                tmb.ShowDialog();

                if (tmb.EnteringSerial)
                {
                    using (Model.Model dbcontext = new Model.Model())
                    {
                        log.Add2Log("I", "Entered serial ok.");
                        MAMPCore.Model.phpcachesdatael phpael = dbcontext.phpDataCaches.SingleOrDefault(a => a.id == 1);
                        phpael.text = tmb.serialtext;
                        SaveContext(dbcontext, null);
                    }

                    StartApp();
                    return;
                }
                else
                {
                    log.Add2Log("E", "Serial entered was not valid, shutdown.");
                    ExitApp();
                    return;
                }
              
            }

            if (result == xdebugCacheModelTypes.failed)
            {
                log.Add2Log("E", "As serial in data was not valid, shutdown app.");
                ExitApp();
                return;          
            }

            if (result == xdebugCacheModelTypes.confnotvalid)
            {
                log.Add2Log("E", "Configuration data was not valid, shutdown app.");
                ExitApp();
                return;      
            }

            if (result == xdebugCacheModelTypes.pro)
            {
                log.Add2Log("I", "Serial is a ok.");
                // For pro and trial results, compressdata is decoded and shown in the serial box.
                WindowBase.MessageForSerialBox = MAMPCore.Utility.Conversions.basicconverttodec(dataxdebugCacheModel.compressdata);
                StartApp();
                return;
            }

            if (result == xdebugCacheModelTypes.trialactive)
            {

                    log.Add2Log("I", "Serial is a ok.");
                    string compressedtext = MAMPCore.Utility.Conversions.basicconverttodec(dataxdebugCacheModel.compressdata);
                    WindowBase.MessageForSerialBox = compressedtext;

                    StartApp();
            }

        }


        /// <summary>
        /// Order matters. Start data and relative paths are fixed before the folder and service
        /// checks, and those end by opening the control panel.
        /// </summary>
        private void StartApp()
        {
            InitStartData();
            InitilizeMAMPPROOnStart();
        }







        private void ShowInfoMessage(string message, string title)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }));  

        }


        /// <summary>
        /// Each step opens the next one: folders, then services, then the control panel. When a
        /// setup dialog is needed, its handleRequestAfterCreating callback continues the chain.
        /// </summary>
        protected void InitilizeMAMPPROOnStart()
        {
            MAMPCore.Utility.ProVersionFileStructureManager proManager = new MAMPCore.Utility.ProVersionFileStructureManager();
            bool isfilestructurein = proManager.AreAllMAMPPROFoldersPresent();

            if (!isfilestructurein)
            {
                log.Add2Log("I", "initilize folder structure.");
                MAMPPROInitilizeManager initilizeManager = new MAMPPROInitilizeManager();
                initilizeManager.ActionDesc = Properties.Resources.Splash_InitFileStructure;
                initilizeManager.actionType = MAMPPROInitilizeManager.InitilizeType.MAMPPROFolders;
                initilizeManager.handleRequestAfterCreating = new MAMPCore.Utility.ServiceHelper.HandleRequest(CheckAndInstallServices);
                initilizeManager.ShowDialog();

                // Return here so CheckAndInstallServices runs only once, from the dialog's
                // callback.
                return;
            }
            else
            {
                log.Add2Log("I", "All folders are present, continue checking installed services.");
                CheckAndInstallServices();   

            }

        }


        private void CheckAndInstallServices()
        {
            log.Add2Log("I", "Check And Install Services.");
            MAMPCore.Utility.ProVersionFileStructureManager proManager = new MAMPCore.Utility.ProVersionFileStructureManager();
            bool isallservicesin = proManager.AreAllMAMPPROServicesInstalled();
            if (!isallservicesin)
            {
                log.Add2Log("I", "Initilize installing services.");
                MAMPPROInitilizeManager initilizeManager = new MAMPPROInitilizeManager();
                initilizeManager.ActionDesc = Properties.Resources.Splash_InitServices;
                initilizeManager.actionType = MAMPPROInitilizeManager.InitilizeType.Services;
                initilizeManager.handleRequestAfterCreating = new MAMPCore.Utility.ServiceHelper.HandleRequest(ShowMAMPControlPanelWindow);
                initilizeManager.ShowDialog();
                // Return here because the dialog's callback opens the control panel.
                return;
            }
            else
            {

                    log.Add2Log("I", "Folders are present and services are installed, show main panel.");
                    ShowMAMPControlPanelWindow();
                
            }

        }

        private void ShowMAMPControlPanelWindow()
        {
            log.Add2Log("I", "Showing Main control panel.");
            // The panel is shown before this window closes. Under WPF's default shutdown mode,
            // closing the last open window would end the app.
            ControlPanel cp = new ControlPanel();
            cp.Show();
            Close();
        }


        void InitStartData()
        {
            log.Add2Log("I", "MAMP PRO starting.");

            MAMPCore.Utility.SimpleLogger.Add2LogDirectly("MAMP PRO starting.");

            string fileVersion = MAMPCore.Utility.FileManager.GetMAMPFileVersion(System.Reflection.Assembly.GetExecutingAssembly());
            log.Add2Log("I", "MAMP version info is:" + fileVersion);

            string buildNumber = MAMPCore.Utility.FileManager.GetMAMPBuildVersion(System.Reflection.Assembly.GetExecutingAssembly());
            log.Add2Log("I", "MAMP build number is:" + buildNumber);

            // check if apache bianrary is 32 bit or 64 bit
            string apacheexepath = MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.ApacheExePath;
            // The result is only logged and does not change the start-up path.
            bool is64bitbinary = MAMPCore.Helpers.SytemInformation.CheckIfExeIs64bit(apacheexepath);
            if (is64bitbinary)
            {
                log.Add2Log("I", "Apache is 64 bit binary.");    
            }
            else
            {
                log.Add2Log("I", "Apache is 32 bit binary.");  
            }

            log.Add2Log("I", "Check and init relative paths.");
            InitRelativePaths();
            log.Add2Log("I", "End check and init relative paths.");
        }


        /// <summary>
        /// Only settings row id 1 and virtual host id 1 are converted. Each relative path is
        /// appended to the base path, and absolute values are kept as they are. A missing row is
        /// skipped.
        /// </summary>
        void InitRelativePaths()
        {
            using (Model.Model dbcontext = new Model.Model())
            {
                //Lets update apache config file with user setttings
                MAMPCore.Model.AppSettings ts1 = dbcontext.AppSettingsData.SingleOrDefault(a => a.id == 1);
                if (ts1 != null)
                {
                    if (MAMPCore.Utility.FileManager.IsPathAbsolute(ts1.logfilesdir) == false)
                    {
                        // its a relative path
                        ts1.logfilesdir = MAMPCore.Utility.FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetBaseMampPath() + ts1.logfilesdir);
                    }

                    if (MAMPCore.Utility.FileManager.IsPathAbsolute(ts1.mysqlerrorloglocation) == false)
                    {
                        // its a relative path
                        ts1.mysqlerrorloglocation = MAMPCore.Utility.FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetBaseMampPath() + ts1.mysqlerrorloglocation);
                    }

                    if (MAMPCore.Utility.FileManager.IsPathAbsolute(ts1.logfilesPHP) == false)
                    {
                        // its a relative path
                        ts1.logfilesPHP = MAMPCore.Utility.FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetBaseMampPath() + ts1.logfilesPHP);
                    }

                    if (MAMPCore.Utility.FileManager.IsPathAbsolute(ts1.dnsservicelogfile) == false)
                    {
                        // its a relative path
                        ts1.dnsservicelogfile = MAMPCore.Utility.FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetBaseMampPath() + ts1.dnsservicelogfile);
                    }

                    if (MAMPCore.Utility.FileManager.IsPathAbsolute(ts1.smtplogfile) == false)
                    {
                        // its a relative path
                        ts1.smtplogfile = MAMPCore.Utility.FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetBaseMampPath() + ts1.smtplogfile);
                    }
                }

                MAMPCore.Model.VirtualHosts hs = dbcontext.VirtualHostsData.SingleOrDefault(h => h.id == 1);
                if (hs != null)
                {
                    if (MAMPCore.Utility.FileManager.IsPathAbsolute(hs.documentroot) == false)
                    {
                        // its a relative path
                        hs.documentroot = MAMPCore.Utility.FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetBaseMampPath() + hs.documentroot);
                    }
                }

                // One save covers both entities. If neither row exists, nothing is written.
                dbcontext.SaveChanges();
            }
        }


        /// <summary>
        /// Open local document !!
        /// </summary>
        /// <param name="page">Page name in our documentation/html/*.html</param>
        protected bool OpenDocumentOnSystem(string page)
        {
            // Any failure to start the process is reported as false rather than thrown.
            try
            {
                System.Diagnostics.Process.Start(page);
                return true;
            }
            catch (Exception)
            {

            }

            return false;
        }


        private void ExitApp()
        {
            log.Add2Log("I", "Exiting application.");
            // Shutdown follows Close so the process ends even if other windows remain open or the
            // shutdown mode is not the default.
            this.Close();
            Application.Current.Shutdown();
        }

        #endregion
    }
}
