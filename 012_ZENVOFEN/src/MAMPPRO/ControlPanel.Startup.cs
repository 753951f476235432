using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using MAMPCore.Model;
using MAMPCore;
using MAMPCore.Utility;
using System.ComponentModel;
using System.IO;
using MAMPPRO.Model;
using MAMPPRO.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MAMPCore.Interfaces;
using System.Text;
using System.Text.RegularExpressions;
using MAMPCore.Helpers; 


namespace MAMPPRO
{
    public partial class ControlPanel : WindowBase
    {
        #region Initilize data

        private void InitilizeBackgroundWorker()
        {
            this.workerInitilizeUIData = new System.ComponentModel.BackgroundWorker();
            this.workerInitilizeUIData.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerInitilizeUIData_DoWork);
            workerInitilizeUIData.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerInitilizeUIData_RunWorkerCompleted);

            this.workerImageLoader = new System.ComponentModel.BackgroundWorker();
            this.workerImageLoader.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerImageLoader_DoWork);
            this.workerImageLoader.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerImageLoader_RunWorkerCompleted);
            this.workerImageLoader.ProgressChanged += new ProgressChangedEventHandler(this.workerImageLoader_ProgressChanged);

            this.workerReconfigureConfFiles = new System.ComponentModel.BackgroundWorker();
            this.workerReconfigureConfFiles.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerReconfigureConfFiles_DoWork);
            this.workerReconfigureConfFiles.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerReconfigureConfFiles_RunWorkerCompleted);

            this.workerCheckTemplates = new BackgroundWorker();
            this.workerCheckTemplates.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerCheckTemplates_DoWork);
            this.workerCheckTemplates.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerCheckTemplates_RunWorkerCompleted);

            this.workerCheckWorkingFolders = new System.ComponentModel.BackgroundWorker();
            this.workerCheckWorkingFolders.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerCheckWorkingFolders_DoWork);
            this.workerCheckWorkingFolders.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerCheckWorkingFolders_RunWorkerCompleted);

        }


        /// <summary>
        /// Runs on a worker thread. Setup is finished in RunWorkerCompleted on the UI thread,
        /// because InitGUIHandlers starts the worker from the dispatcher.
        /// </summary>
        private void workerInitilizeUIData_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {

            SetLoadingIndicators();
            ct.Add2Log("I", "Initilizing MAMP PRO app data in workerInitilizeUIData_DoWork.");
            InitilizeDataOnStart();

            ct.Add2Log("I", "Executing ParseMAMPConfiguration.");
            ParseMAMPConfiguration();
          
            portCheckOKHandler = new NetworkHelper.HandleRequest(PortChecksOK);
            portCheckFailedHandler = new NetworkHelper.HandleError(PortChecksFailed);

            ct.Add2Log("I", "Initilizing DNS PRoviders data.");
            PopulateDNSProvidersData();
            ct.Add2Log("I", "Finished initializing UI Settings in workerInitilizeUIData_DoWork.");


        }

        void ParseMAMPConfiguration()
        {
            ct.Add2Log("I", "Creating parse object in ParseMAMPConfiguration.");
            var parse = new ParserMAMPConfFiles(MAMPCore.Settings.Settings.GetBaseMampPath() + Constants.apacheconfpath,
                                        MAMPCore.Settings.Settings.GetBaseMampPath() + Constants.mysqlconfpath);
            if (parse == null)
            {
                ct.Add2Log("E", "Parse object is null? Check configuration files.");
                return;
            }
            ct.Add2Log("I", "Parse object initialized ok.");

            var serverSetting = FileManager.GetValueFromMAMPAppConfFile("WebServer");

            if(string.IsNullOrEmpty(serverSetting))
            {
                 ct.Add2Log("E", "Server name parser is null? Check configuration files.");                
            }
            else
            {
                ct.Add2Log("I", "WebServer name from configuration:" + serverSetting);                
                
            }


            int apacheport = 0;
            // webserver is set only when the Apache port parses; otherwise it keeps its previous
            // value.
            if (int.TryParse(parse.getApachePortFromConf(), out apacheport))
            {
                ct.Add2Log("I", "Apache port from MAMP configuration is:" + apacheport.ToString());
                webserver = ParserMAMPConfFiles.ChooseWebServer(serverSetting, parse, apacheport);
                if (webserver == null)
                {
                    ct.Add2Log("E", "Error in initilizing WebServer from  MAMP configuration files!");
                }
                else
                {
                    ct.Add2Log("I", "Initilized WebServer from  MAMP configuration files.");
                }

            }
            else
            {
                ct.Add2Log("E", "Could not initilize WebServer from  MAMP configuration files.");
            }


            // On a failed parse TryParse leaves MAMPMySQLPort at 0.
            if (int.TryParse(parse.GetMySQLPortFromConf(), out MAMPMySQLPort))
            {
                ct.Add2Log("I", "Mysql port from MAMP configuration files: " + MAMPMySQLPort.ToString());            
            }
            else
            {
                ct.Add2Log("E", "Could not initilize MySQL from  MAMP configuration files.");            
            }


            MAMPMySQLDataDir = parse.GetMySQLDataDirFromConf();
            ct.Add2Log("I", "Mysql DB folder from MAMP configuration files: " + MAMPMySQLDataDir);            

        }

        private void workerInitilizeUIData_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            ct.Add2Log("I", "Finishing initialization on UI thread.");
            // The port check handlers are assigned again here on the UI thread, after DoWork
            // already set them.
            portCheckOKHandler = new NetworkHelper.HandleRequest(PortChecksOK);
            portCheckFailedHandler = new NetworkHelper.HandleError(PortChecksFailed);
            //Let us take first host to show on start
            try
            {
                // Any exception here is only logged; startup continues with
                // selectedVirtualHostData unchanged.
                var hostServerName = GetServerNameForFirstHost();
                ct.Add2Log("I", "Finishing initialization on UI thread.");
                selectedVirtualHostData = GetDataForHostServerName(hostServerName);
            }
            catch (Exception exc)
            {
                ct.Add2Log("E", "Error - no first host, are hosts empty?");
                ct.Add2Log("E", "Exception:" + FileManager.GetAllMessagesFromExceptionAndInnerException(exc));
            }

          ct.Add2Log("I", "Populating all service accounts for use by services.");
          PopulateAllServiceAccounts();
            InitUISettings();
            ct.Add2Log("I", "Initilizied UI data model.");

            ct.Add2Log("I", "Checking Current PHP Version.");
            var action = CheckCurrentPHPVersion();
            // ElementAt throws if ServiceRunId is outside the service account list filled above.
            var selectedAccount = data.ServiceAccounts.ElementAt(data.ServiceRunId);
            UpdateUserOnApacheAndMySQL(null, data.ServiceRunId);

            // Set only after service accounts and UI settings above have been applied.
            Model.Model.finishedInitialization = true;
            ct.Add2Log("I", "Initilizied UI settings.");
            CheckAndHideMenuPHPItems();


            // Continues the startup chain: this worker's completed handler starts
            // workerCheckTemplates, and the action decides whether predefineds are reloaded.
            workerReconfigureConfFiles.RunWorkerAsync(action);
            CheckAndNotifyFromBackground();

            // Attached only now, so values put into these boxes earlier in initialization don't
            // raise apacheport_TextChanged.
            apacheport.TextChanged += new TextChangedEventHandler(apacheport_TextChanged);
            sslport.TextChanged += new TextChangedEventHandler(apacheport_TextChanged);
            mysqlport.TextChanged += new TextChangedEventHandler(apacheport_TextChanged);

            //MAMP PRO 3.3.* - Prepare for PHP version from commander!
            data_PhpVersionChanged();
            CheckPHPVersionsPresenceFCGIMode();

            //Check for updates 
            if (data.AskToUpdate == true)
            {

                // ContinueWith without options also runs when ctCheckVersion cancels the delay, so
                // the version worker is started after a cancelled wait too.
                var t = TaskEx.Delay(2000, ctCheckVersion);

                t.ContinueWith(continuation =>
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    delegate()
                    {
                        VersionArgumentComplex vac = new VersionArgumentComplex();
                        vac.argument = 0;
                        vac.dataContext = data;

                        workerLatestVersion.RunWorkerAsync(vac);

                        return;
                    }));
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }


            // No scheduler is given, so the continuation runs on a pool thread; address changes in
            // the first 5 seconds are not handled.
            var task = TaskEx.Delay(5000, ctAddressChange);
            //Do it after interface has loaded and if we are connected to network.
            task.ContinueWith(continuation =>
            {
                try
                {
                    ct.Add2Log("I", "Setting network address change handler.");
                    NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
                }
                catch (Exception exc)
                {
                    ct.Add2Log("E", "There was an error in setting network address change handler.");
                    FileManager.GetAllMessagesFromExceptionAndInnerException(exc);
                }
            }
            );

            // Subscribed after the direct data_PhpVersionChanged call above, so the first label
            // update comes from that call.
            data.HostCollectionChanged += new NetworkHelper.HandleRequest(OnHostCollectionListChanged);
         data.PhpVersionChanged += new NetworkHelper.HandleRequest(data_PhpVersionChanged);

            CheckVisualCPPRuntimes();


            ct.Add2Log("I", "Finished initilizing UI settings in main sequence.");
        }


        private void CheckPHPVersionsPresenceFCGIMode()
        {

            var t = TaskEx.Delay(500, ctCheckPHPVersions);

            // Runs on a pool thread after 500 ms, reading the host collections and showing the
            // message box from there.
            t.ContinueWith(continuation =>
            {
                Dictionary<string, string> MissingPHPVersionToHosts = new Dictionary<string, string>();

                bool missingPHPVersion = false;
                foreach (var host in data.HostsCollection)
                {
                    if(!string.IsNullOrEmpty(host.phpversion))
                    {
                       // SingleOrDefault throws if two list entries share this phpversion; no
                       // match marks the host's version as missing.
                       var phplDelect = data.PHPVersionListHosts.SingleOrDefault(x=> x.phpversion == host.phpversion);                     

                       if(phplDelect == null)
                       {
                            missingPHPVersion = true;
                            ct.Add2Log("E", "Missing PHP version as used in hosts collection: " + host.phpversion);
                            // Add throws if two hosts with a missing version share a servername.
                            MissingPHPVersionToHosts.Add(host.servername, host.phpversion);
                       }
                    }
                }//host loop

                if(missingPHPVersion)
                {
                    ct.Add2Log("E", "Missing at least one PHP version as used in hosts collection!");

                    // Missing versions are always logged but shown to the user only in FCGI mode.
                    if (data.IsFCGIModeEnabled)
                    {
                        StringBuilder sb = new StringBuilder();

                    sb.AppendLine(MAMPPRO.Properties.Resources.ControlPanel_MissingPHPversion);

                     foreach (var pair in MissingPHPVersionToHosts)
                    {
                        sb.AppendLine("on host : " + pair.Key + " missing PHP version : " + pair.Value);       
                    }


                    MessageBox.Show(sb.ToString(), MAMPPRO.Properties.Resources.ControlPanel_MissingPHPversionCaption, MessageBoxButton.OK, MessageBoxImage.Error);

                    }

                }                            
            }
            );


        }


        void testact()
        {

        }


        /// <summary>
        /// Validation always reruns; the hosts panel is resized only once justOnceonAppStart is
        /// false.
        /// </summary>
        void OnHostCollectionListChanged()
        {
            tabHosts_Validation_Error(null, null);
            if (justOnceonAppStart == false)
            {
                SetStackHostsHeight();
            }
        }


        void data_PhpVersionChanged()
        {
            // Rewrites the first list entry's text to the default caption plus the selected
            // version, e.g. caption(7.4.1); ElementAt(0) throws on an empty list.
            this.data.PHPVersionListHosts.ElementAt(0).phpversion = MAMPPRO.Properties.Resources.ControlPanel_HostsDefaultCaption + "(" + this.data.PhpVersionSelectedText + ")";
        }

        void workerReconfigureConfFiles_DoWork(object sender, DoWorkEventArgs e)
        {

            // Unboxing throws if no PostPHPSetActions was passed. Only startreconfigure reloads
            // predefined settings; the checks below always run.
            var action = (PostPHPSetActions)e.Argument;

            if(action == PostPHPSetActions.startreconfigure)
            {
            Configurator config = new Configurator(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(), true);
            config.LoadAppPredefineds();
            }
        //Now when we have reconfigured ports - to check if UI shows userport in add2hostfile or not?      
        TemplateChecker tc = new TemplateChecker();
            tc.Needsbackup();

        // These checks run on the worker thread, and CheckVirtualHostsFolders shows its message
        // box from it.
        CheckLogsAndServerDocumentRoot();
        CheckVirtualHostsFolders();

        }

        /// <summary>
        /// Returns true only when all six paths exist. Failures are only logged; a single one is
        /// logged by its label, without the path.
        /// </summary>
        bool CheckLogsAndServerDocumentRoot()
        {
            List<Tuple<string, string>> missingLogFiles = new List<Tuple<string, string>>();
            if (!FileManager.FileExists(data.logfilesdir))
            {
                Tuple<string, string> tp = new Tuple<string, string>("Missing apache error log",
                                              data.logfilesdir);

                missingLogFiles.Add(tp);
            }

            var localServerRoot = VirtualHostController.GetLocalHostDocumentRoot(data.HostsCollection);
            // The server document root is checked as a directory, the other entries as files.
            if (!FileManager.DoesDirectoryExists(localServerRoot))
            {
                Tuple<string, string> tpItem = new Tuple<string, string>("Missing server document root", VirtualHostController.GetLocalHostDocumentRoot(data.HostsCollection));
                missingLogFiles.Add(tpItem);
            }

            if (!FileManager.FileExists(data.logfilesPHP))
            {
                Tuple<string, string> tpItem = new Tuple<string, string>("Missing php error log",
                                              data.logfilesPHP);

                missingLogFiles.Add(tpItem);
            }


            if (!FileManager.FileExists(data.mysqlerrorloglocation))
            {
                Tuple<string, string> tpItem = new Tuple<string, string>("Missing MySQL error log",
                                              data.mysqlerrorloglocation);

                missingLogFiles.Add(tpItem);
            }

            if (!FileManager.FileExists(data.dnsservicelogfile))
            {
                Tuple<string, string> tpItem = new Tuple<string, string>("Missing Dynamic DNS log",
                                              data.dnsservicelogfile);

                missingLogFiles.Add(tpItem);
            }

            if (!FileManager.FileExists(data.smtplogfile))
            {
                Tuple<string, string> tpItem = new Tuple<string, string>("Missing SMTP log",
                                              data.smtplogfile);

                missingLogFiles.Add(tpItem);
            }

            if (missingLogFiles.Count == 1)
            {
                string messageOneItem = string.Empty;
                messageOneItem = string.Format("MAMP PRO has detected missing log file: {0}",
                   missingLogFiles.ElementAt(0).Item1.ToString());

                ct.Add2Log("E", messageOneItem);
                return false;
            }
            else if (missingLogFiles.Count > 1)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("MAMP PRO has detected multiple missing log files. Please correct paths for active virtual hosts and restart MAMP PRO servers.");

                foreach (var itemLogFile in missingLogFiles)
                {
                    if (itemLogFile.Item2 != null)
                    {
                        sb.AppendLine(string.Format("Log file: {0} Folder: {1}", itemLogFile.Item1, itemLogFile.Item2));
                    }
                    else
                    {
                        sb.AppendLine(string.Format("Log file: {0}", itemLogFile.Item1));
                    }

                }


                ct.Add2Log("E", sb.ToString());
                return false;
            }
            else
            {
                ct.Add2Log("I", "Files for log files are OK.");                            
                return true;
            }
        }

        bool CheckVirtualHostsFolders()
        {
            List<Tuple<string, string>> missingvhostFolders = new List<Tuple<string, string>>();

            foreach (var host in data.HostsCollection)
            {
                // Network paths are not checked, so a missing share is never reported.
                if(!FileManager.IsNetworkPath(host.documentroot) && !Directory.Exists(host.documentroot))
                {
                    missingvhostFolders.Add(new Tuple<string, string>(host.servername, host.documentroot));
                }
            }
            // A single missing folder is reported by server name only; several are listed with
            // name and folder.
            if (missingvhostFolders.Count == 1)
            {
                string messageOneItem = string.Empty;

                messageOneItem = string.Format(MAMPPRO.Properties.Resources.ControlPanel_InvalidDocumentRoot, 
                    missingvhostFolders.ElementAt(0).Item1.ToString());

                ct.Add2Log("E", messageOneItem);

                MessageBox.Show(messageOneItem,
                    MAMPPRO.Properties.Resources.ControlPanel_InvalidDocumentRootCaption,
                    MessageBoxButton.OK, MessageBoxImage.Hand);

                return false;
            }
            else if (missingvhostFolders.Count > 1)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(MAMPPRO.Properties.Resources.ControlPanel_InvalidDocumentRootHosts);

                foreach (var itemLogFile in missingvhostFolders)
                {
                    if (itemLogFile.Item2 != null)
                    {
                        sb.AppendLine(string.Format(MAMPPRO.Properties.Resources.ControlPanel_InvalidDocumentRootHostsFolder, itemLogFile.Item1, itemLogFile.Item2));
                    }
                    else
                    {
                        sb.AppendLine(string.Format(MAMPPRO.Properties.Resources.ControlPanel_InvalidDocumentRootHostsFolderMissing, itemLogFile.Item1));
                    }

                }


                ct.Add2Log("E", sb.ToString());

                MessageBox.Show(sb.ToString(),
                    MAMPPRO.Properties.Resources.ControlPanel_InvalidDocumentRootCaption,
                    MessageBoxButton.OK, MessageBoxImage.Hand);


                return false;
            }
            else
            {
                ct.Add2Log("I", "Folders for virtual hosts: OK");                
                return true;
            }
        }

        
        /// <summary>
        /// Templates are checked only after the configuration worker has finished.
        /// </summary>
        private void workerReconfigureConfFiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            //Let us now check templates!
            workerCheckTemplates.RunWorkerAsync();


        }

        private void StartingServers()
        {
            if (boolStartWhenMAMPStart == true)
            {

                ct.Add2Log("I", "Start servers when MAMP has started.");
                // Services are not started when Apache runs outside the MAMP service, or when a
                // MySQL process for this data directory is already active.
                if ((IsRunningWebserver() && (!ServiceHelper.IsServiceActive(Constants.apacheservicename))) || 
                  (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true,this.MAMPMySQLDataDir)))
                {
                    ct.Add2Log("I", "MAMP servers are running. Not starting MAMP PRO services.");
                    HideLoadingIndicatorUI();
                }
                else
                {
                    ct.Add2Log("I", "Starting services.");
                    StartApps();

                }

            }
            else
            {
                ct.Add2Log("I", "Do not start servers when MAMP servers are started.");
                HideLoadingIndicatorUI();
            }

            // The tray app is launched only when no MibeBex process runs and neither the command
            // line switch nor the block file is present.
            if (data.TrayStartOnSystemStart == true && !ProccessHelper.IsProcessActiveByNameInMemory("MibeBex"))
            {

                if (MAMPCore.Settings.Settings.DoesCommandLineContains(Constants.commandLineBlockTray) ||
                     FileManager.FileExistsInMampFolder(Constants.fileBlockTrayApp))
                {
                    ct.Add2Log("I", "Not using tray app.");
                    // Returning here skips only the tray launch; the server part has already run.
                    return;
                }
                else
                {
                    //WE could be in MAMP PRO. DIR or in appdata. dir
                    OpenDocumentOnSystem(MAMPCore.Settings.Settings.GetBaseMAMPPROFolder() + "MibeBex.exe");
                }

            }

        }

        #endregion


      /// <summary>
      /// Returns startreconfigure only when it rewrote the PHP version in the stored settings; the
      /// caller hands the result to workerReconfigureConfFiles, which then reloads the predefined
      /// settings.
      /// </summary>
      PostPHPSetActions CheckCurrentPHPVersion()
        {
            //MAMP PRO 3.3.1 and  OS<Vista, XP, 2003**
           var detailsOS = MAMPCore.Helpers.SytemInformation.GetOSDetails();
            if(detailsOS.VistaOrNewer == false)
            {
                ct.Add2Log("I", "Setting php version for old OS (OS<Vista, XP or 2003, etc.)");
                //5x supported
                if (data.PhpVersionSelectedText != null && (data.PhpVersionSelectedText.StartsWith("5.4") ||
                 data.PhpVersionSelectedText.StartsWith("5.3") ||
                 data.PhpVersionSelectedText.StartsWith("5.2")||
                  data.PhpVersionSelectedText.StartsWith("5.1")    
                     ))
                {
                    return PostPHPSetActions.noaction;
                }else
                {
                    //Change to last 5.x
                    foreach (var phpbundle in this.data.PHPVersionList)
                    {
                        // Each match overwrites the previous one, so the last 5.1–5.4 entry in
                        // list order wins; e.g. [5.3.29, 5.4.45, 7.0.0] selects 5.4.45. If none
                        // match, the old text stays and is still saved.
                        if (phpbundle.phpversion.StartsWith("5.4") ||
                     phpbundle.phpversion.StartsWith("5.3") ||
                     phpbundle.phpversion.StartsWith("5.2") ||
                     phpbundle.phpversion.StartsWith("5.1"))
                        {
                            data.PhpVersionSelectedText = phpbundle.phpversion;
                            data.PhpCacheSelectedText = null;
                        }

                    }

                    using (var context = new Model.Model())
                    {
                        int activeConfigId = MAMPCore.Settings.Settings.GetActiveConfigurationId();
                        var app = context.AppSettingsData.SingleOrDefault(a => a.id == activeConfigId);
                        // When no settings row has the active configuration id, nothing is saved
                        // and the method falls through to noaction, though the in-memory selection
                        // has already changed.
                        if (app != null)
                        {
                            app.phpversion = data.PhpVersionSelectedText;
                            app.phpcache = data.PhpCacheSelectedText;

                            SaveContext(context, data);
                            return PostPHPSetActions.startreconfigure;
                        }
                    }                
                }             
            }


            else
            {
                //MAMP PRO 3.3.1- Missing definition of PHP version on any OS but needed for FCGI (6.x)**
                if (string.IsNullOrEmpty(data.PhpVersionSelectedText) ||
                  string.IsNullOrWhiteSpace(data.PhpVersionSelectedText))
                {
                    ct.Add2Log("I", "PHP version is not set. Setting default php version.");

                    // Last() throws on an empty PHPVersionList; its last entry is taken as the
                    // default version.
                    var maxPHP = data.PHPVersionList.Last();

                    using (var context = new Model.Model())
                    {
                        int activeConfigId = MAMPCore.Settings.Settings.GetActiveConfigurationId();
                        var app = context.AppSettingsData.SingleOrDefault(a => a.id == activeConfigId);
                        if (app != null)
                        {
                            app.phpversion = maxPHP.phpversion;
                            app.phpcache = null;
                            ct.Add2Log("I", "Setting PHP version as deafult: " + app.phpversion);
                            data.PhpVersionSelectedText = maxPHP.phpversion;
                            data.PhpCacheSelectedText = null;
                            SaveContext(context, data);
                            return PostPHPSetActions.startreconfigure;
                        }
                    }
                }
                //MAMP PRO 3.3.1- PHP version is set to some but not existing**
                else
                {
                    // Contains is a substring match, so a stored "7.1" is accepted when the list
                    // holds "7.1.33". Only when no entry contains the text is the last list entry
                    // forced.
                    var phpInAppSettings = data.PHPVersionList.FirstOrDefault(x => x.phpversion.Contains(data.PhpVersionSelectedText) == true);
                    if (phpInAppSettings == null)
                    {
                        var maxPHP = data.PHPVersionList.Last();

                        using (var context = new Model.Model())
                        {
                            int activeConfigId = MAMPCore.Settings.Settings.GetActiveConfigurationId();
                            var app = context.AppSettingsData.SingleOrDefault(a => a.id == activeConfigId);
                            if (app != null)
                            {
                                app.phpversion = maxPHP.phpversion;
                                app.phpcache = null;
                                ct.Add2Log("I", "Setting PHP version as deafult: " + app.phpversion);
                                data.PhpVersionSelectedText = maxPHP.phpversion;
                                data.PhpCacheSelectedText = null;
                                SaveContext(context, data);
                                return PostPHPSetActions.startreconfigure;
                            }
                        }

                    }
                }
            }
            return PostPHPSetActions.noaction;

        }




        #region GUI handlers

        void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = false;
            if (e.Key == Key.System)
            {
                // Alt toggles the main menu and marks the key handled; other keys are only logged.
                if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                {
                    if (mainMenu.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        mainMenu.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        mainMenu.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    ct.Add2Log("I", "Handling pressing alt key.");
                    e.Handled = true;
                }
            }
            if (e.Handled == false)
            {
                ct.Add2Log("I", "Key not handled, bubbling up event.");
                try
                {
                    ct.Add2Log("I", "Key:" + e.Key.ToString());
                    ct.Add2Log("I", "System.key:" + e.SystemKey.ToString());

                }
                catch (Exception)
                {
                    ct.Add2Log("E", "Could not get key state.");
                }

            }
        }



        void InitGUIHandlers()
        {
            ct.Add2Log("I", "Starting gui handlers and starting services.");
            // The worker is started inside the dispatcher so its RunWorkerCompleted handler is
            // raised back on the UI thread.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
            {
                isMySQLFirstStart = true; //small process - no need to come here every time in form.
                isAppStart = true;

                //MAMP PRO 3.3 - PHP versions here
                this.SetAllPhpVersions();
                workerInitilizeUIData.RunWorkerAsync();

            });

        }




        //APP wants to start - let us show user the reason
        void ShowStartServicesExceptions(Exception exc)
        {

            string exceptionMessage = exc.Message.ToString();
            // Expected form is "ServiceStartFailed:<name>", and match.Value keeps the angle
            // brackets. Without a closing bracket no message is shown, but the indicator is still
            // hidden.
            if (exceptionMessage.StartsWith("ServiceStartFailed:<"))
            {
                string result = Regex.Replace(exceptionMessage, @"\<([^>]*)\>", string.Empty);
                Match match = Regex.Match(exceptionMessage, @"\<([^>]*)\>");

                if (match.Success)
                {
                    ct.Add2Log("E", "MAMP PRO could not start service: " + match.Value);
                    MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_ServerStartFailed,
                        MAMPPRO.Properties.Resources.ControlPanel_ErrorstartingservicesCaption,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                ct.Add2Log("E", "MAMP PRO could not start services.");
                MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_ServerStartFailed,
                       MAMPPRO.Properties.Resources.ControlPanel_ErrorstartingservicesCaption,
                       MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            HideLoadingIndicatorUI();

        }


        void SetLoadingIndicators()
        {
            finishedrequest = new ServiceHelper.HandleRequest(FinishedStartStopServers);
            showLoadingIndicator = new ShowLoadingIndicator(ShowLoadingIndicatorUI);
            hideLoadingIndicator = new HideLoadingIndicator(HideLoadingIndicatorUI);
        }



        void MySQLUpgradeVersion()
        {


            // Both 5.5 and an undetected version open the transfer dialog.
            if(TryToGetMySQLVersionFromFiles() == MySQLVersion.MySQL5_5 ||  TryToGetMySQLVersionFromFiles() == MySQLVersion.NotEstablished)

            {
                ct.Add2Log("I", "Database version 5.5 upgrading to 5.6.");


            MySQLTransferDatabasesSimple mtds = new MySQLTransferDatabasesSimple(0,
                                                                             1,
                                                                              0,
                                                                              this.data,
                                                                              ct,
                                                                              null);
            mtds.ShowDialog();
            }


        }



        void FinishedStartStopServers()
        {

            // Invoke blocks this thread until the MySQL check and any upgrade dialog opened from
            // it have returned, so the indicator is hidden only afterwards.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
            {                

                if (IsMySQLMAMPPRORunnig())
                {
                    MySQLUpgradeVersion();

                }
            });


            HideLoadingIndicatorUI();


            ct.Add2Log("I", "Finished starting or stopping services - OK.");

            //Here open or not, or both paths

            if (boolOpenStartPageOnMAMPStart == true && AppFirstStart==true)
            {
                // Cleared before the thread starts, so the start page opens at most once per run.
                AppFirstStart = false;
                threadOpenStartPage = new Thread(() =>
                    {
                        do
                        {
                            Thread.Sleep(500);
                        }
                        // Polls every 500 ms for as long as either MySQL or Apache is not running,
                        // then waits another 500 ms before opening the page.
                        while(!IsProcessActiveByName(Constants.PROC_MYSQL) ||
                        !IsProcessActiveByName(Constants.PROC_APACHE));                    
                        Thread.Sleep(500);
                        OpenMAMPStartPage();


                    }
                );

                threadOpenStartPage.Start();
            }


           var t = Task.Factory.StartNew(() =>
            {

                ProcessModules pm = new ProcessModules();
               string result = pm.AttachToProcessAndGetModules();
               ct.Add2Log("I", "Modules used by apache and mysql servers.");                    
               ct.Add2Log("I",result);

            });

            t.ContinueWith(continuation =>
            {
                // Only the fact of a failure is logged, not the exception text.
                if (continuation.Exception != null)
                {
                    ct.Add2Log("E", "there was an error in generating modules list.");
                }

            });


        }
        #endregion



    }
}
