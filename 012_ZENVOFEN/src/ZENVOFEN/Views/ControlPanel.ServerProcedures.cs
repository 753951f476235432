/*
 * Runs the control panel's server life cycle: the close sequence, the startup checks, the
 * start/stop toggle and the save-and-restart path for settings and virtual hosts. A save goes from
 * ApplyChangesAndRestartServers, which validates hosts and writes the settings rows, to
 * ApplyChanges, which queues cloud renames and either stops the servers through
 * TerminateActiveServers with ConfigureConfAndRestart passed on as the follow-up request, or hands
 * that request straight to the access-rights handler. ConfigureConfAndRestart rebuilds
 * configuration in StartConfigurator and, when asked, calls StartApps, which clears logs and then
 * checks ports. The shared window fields (data, webserver, the loading-indicator and button
 * delegates, changeCloudNamesList and the static appDataSettings) carry state between these steps.
 */
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Interfaces;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using MAMPPRO.Helper;
using ZENVOFEN.Utility;
using ZENVOFEN.Services;
using ZENVOFEN.Utility;
using ZENVOFEN.ViewModels;
using ZENVOFEN.Windows;
using MahApps.Metro.Controls.Dialogs;
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Infrastructure.Services;
using static MAMPCore.Utility.NetworkHelper;
using AutoMapper;
using System.Windows.Controls;
using Process = System.Diagnostics.Process;
using Prism.Events;
using ZENVOFEN.Model;
using KellermanSoftware.CompareNetObjects;
using Telerik.Windows.Zip;
using static MAMPCore.Settings.Settings;
using System.Reflection;
using System.Net.Cache;
using CefSharp;

namespace ZENVOFEN.Views
{
    public partial class ControlPanel : WindowBase
    {
        #region "init"
        /// <summary>
        /// Runs before the window closes and may cancel it. The steps are ordered: the prompts that
        /// can cancel come first, so nothing is shut down if the user backs out. After that come
        /// the editor windows, the browser engine, the tool windows, an optional relaunch, the
        /// saved layout and the server stop.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unsaved settings come first: a No in this save prompt cancels the close before any
            // window, engine or server is touched.
            if(data.SavingIsEnabled)
            {
                MessageBoxIconOkCancel wnd = new MessageBoxIconOkCancel(true, ZENVOFEN.Properties.Resources.ControlPanel_haveenteredchanges, string.Empty, ZENVOFEN.Properties.Resources.ControlPanel_SavechangesTitle);
                wnd.ShowDialog();
                if (wnd.clickedNo)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Any host in the flattened host list that still has IsCloudWorking set makes the user
            // confirm the exit; answering No cancels the close.
            if(VirtualHostsHelper.GetFlatVirtualHostList(data.HostsCollection, true).Where(x => x.IsCloudWorking == true).ToList().Count > 0)
            {
                if(MessageBox.Show(System.Windows.Application.Current.MainWindow, "BRIDATIA PRO is currently working with Cloud data. Are you sure that you want to exit BRIDATIA PRO?", "Cloud operations", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // This can set e.Cancel when an editor file is unsaved and auto-save is off, so the
            // flag is checked again right after the call.
            WorkSpaceWindowsClose(e);
            if (e.Cancel)
            {
                return;
            }

            // The browser engine is shut down only after the prompts and the editor check have
            // passed, so a cancelled close leaves it running.
            Cef.Shutdown();
            
            // Each tool window is hidden first when visible and then closed; a null field is
            // skipped.
            if (overviewWnd != null)
            {
                if (overviewWnd.IsVisible)
                {
                    overviewWnd.Hide();
                }

                overviewWnd.Close();
            }

            if(assetsWnd != null)
            {
                if(assetsWnd.IsVisible)
                {
                    assetsWnd.Hide();
                }
                assetsWnd.Close();
            }

            if(scrapPadWnd != null)
            {
                if(scrapPadWnd.IsVisible)
                {
                    scrapPadWnd.Hide();
                }

                scrapPadWnd.Close();
            }

            // A requested relaunch starts the launcher next to the base path with the standard
            // switch plus optional flags. Example: with logging on and deleteLayouts true, args
            // becomes " " + commandLineLauncherStd + " /logenable /deletelayouts".
            if (RestartMAMPPRO == true)
            {
                log.Add2Log("I", "Restarting BRIDATIA PRO.");
                log.AddToLog("I", "Restart.");
                string args = " " + Constants.commandLineLauncherStd;

                if (IsLogEnabled())
                {
                    args += " /logenable";
                }

                if(deleteLayouts)
                {
                    args += " /deletelayouts";
                }

                log.AddToLog("I", "Restart args: " + args);
                OpenDocumentOnSystemOpenExe(Settings.GetBaseMampPath() + "LauncherMAMPPRO.exe", args);
            }

            // The flag is cleared on every pass, so only this close can trigger the relaunch.
            RestartMAMPPRO = false;
            log.Add2Log("F", "Closing BRIDATIA PRO application.");
            // The window bounds are stored before the servers are stopped, while the window still
            // has its size and position.
            SaveMainWindowPosition();
            // With the stop-on-exit setting on, the servers are stopped with a null request, so no
            // follow-up runs after the stop; otherwise the exit finish routine is called at once.
            if (data.StopWhenMAMPStop == true)
            {
                ShowLoadingIndicatorUI();
                TerminateActiveServers(null, MAMPMySQLPort, MAMPMySQLDataDir, webserver, ChangeAccessRightsForFilesAndFoldersForServiceUser, false, MAMPCore.Utility.Conversions.basicconverttodec(data.mysqlpassword), data.mysqlport, data.IsSMTPEnabled);
            }
            else
            {
                FinishedStartStopServersForExit();
            }
        }

        /// <summary>
        /// Handles editor windows on close. If any file is unsaved and auto-save is on, everything
        /// is saved and all windows unloaded. With auto-save off, the close is cancelled (only when
        /// e is given), the first unsaved window is shown and activated with a message, and the
        /// method returns without unloading anything. When e is null nothing is cancelled, but the
        /// windows still stay loaded.
        /// </summary>
        private void WorkSpaceWindowsClose(System.ComponentModel.CancelEventArgs e)
        {
            windowmanager.CheckIfAnyFileIsDirty();
            Window w = windowmanager.GetFirstWindowUnsaved();

            if (w != null)
            {
                if (data.EditorSaveAuto)
                {
                    windowmanager.SaveAllDocuments();
                }
                else
                {
                    if (e != null)
                    {
                        e.Cancel = true;
                    }
                    (w.DataContext as Workspace).MessageOnActivate = "File is not saved. Please save file before exiting BRIDATIA PRO.";
                    if (!w.IsVisible)
                    {
                        w.Visibility = Visibility.Visible;
                    }
                    w.Activate();
                    return;
                }
            }

            // Reached only when no file was unsaved or auto-save has just stored them all.
            windowmanager.UnloadAllWindows();
        }

        /// <summary>
        /// Writes the window layout under the application's registry path as strings. A maximized
        /// window stores only the not-maximized flag as "False", leaving the last normal bounds in
        /// place. Otherwise the flag "True" is written together with Top, Left, Height and Width.
        /// Any failure is logged and swallowed, so closing continues.
        /// </summary>
        private void SaveMainWindowPosition()
        {
            string regpath = MAMPCore.ConfiguratorFour.GetRegistryPathForMamp();
            
            try
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    Settings.SetRegistryKey(regpath, Constants.registryNotMaximized, false.ToString());
                }
                else
                {
                    Settings.SetRegistryKey(regpath, Constants.registryNotMaximized, true.ToString());
                    Settings.SetRegistryKey(regpath, Constants.registryWindowTop, this.Top.ToString());
                    Settings.SetRegistryKey(regpath, Constants.registryWindowLeft, this.Left.ToString());
                    Settings.SetRegistryKey(regpath, Constants.registryWindowHeight, this.Height.ToString());
                    Settings.SetRegistryKey(regpath, Constants.registryWindowWidth, this.Width.ToString());
                }
            }
            catch (Exception err)
            {
                log.Add2Log("E", "Error in saving window position in registry save method.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(err));
            }
        }

        /// <summary>
        /// Matches a callback signature that carries a bool; the value is not used.
        /// </summary>
        private void FinishedStartStopServersForExit(bool res)
        {
            FinishedStartStopServersForExit();
        }

        private void FinishedStartStopServersForExit()
        {
        }

        #endregion

        #region "Main Func"

        /// <summary>
        /// The registry values are written before the folder, service and hosts-file checks run.
        /// </summary>
        private void DoMainInit()
        {
            InitilizeRegistry();
			CheckAllDirectoriesAndFolders();
        }

        /// <summary>
        /// Builds the key path from the software branch, company and app constants, each followed
        /// by a backslash. It writes the pro flag as "1" and the base install path there.
        /// </summary>
        private void InitilizeRegistry()
        {
            string regKeyMAMPPathRoot = Constants.registrySoftwareBranch + "\\" + Constants.companyName + "\\" + Constants.appName + "\\";
            Settings.SetRegistryKey(regKeyMAMPPathRoot, Constants.registryIsPro, "1");
            Settings.SetRegistryKey(regKeyMAMPPathRoot, Constants.registryMAMPPathKey, Settings.GetBaseMampPath());
        }

        /// <summary>
        /// The return values of the folder and service checks are not used here. An unwritable
        /// hosts file shows an error but does not stop startup, and the access-rights work then
        /// starts in the background.
        /// </summary>
        private void CheckAllDirectoriesAndFolders()
        {
            ProVersionFileStructureManager directoryHandler = new ProVersionFileStructureManager();
            directoryHandler.AreAllMAMPPROFoldersPresent();
            directoryHandler.AreAllMAMPPROServicesInstalledExt();

            if (!CheckIfHostsFileIsWriteable())
            {
                ShowErrorHostsFileBlocked();
            }

            CheckFileAccessRights();            
        }

        /// <summary>
        /// Logs both the all-users and current-user folders, then starts the background worker. A
        /// BackgroundWorker throws InvalidOperationException if RunWorkerAsync is called while it
        /// is still busy.
        /// </summary>
        private void CheckFileAccessRights()
        {
            log.Add2Log("I", "Public ELTEZO folder: " + MAMPCore.Settings.Settings.GetAllUsersMAMPFolder());
            log.Add2Log("I", "Get current user ELTEZO folder: " + MAMPCore.Settings.Settings.GetCurrentUserMAMPFolder());
            workerCheckInstallServices.RunWorkerAsync();
        }

        /// <summary>
        /// Only logs and shows a message box; every caller goes on after it returns.
        /// </summary>
        private void ShowErrorHostsFileBlocked()
        {
            log.Add2Log("E", "Hosts file write is blocked! Probably Antivirus blocks writing to hosts file or problem with permissions.");
            MessageBox.Show(System.Windows.Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ControlPanel_HostsFileBlocked, ZENVOFEN.Properties.Resources.ControlPanel_HostsFileBlockedCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Tests writability by opening the hosts file (system folder + hostsfilelocation) for
        /// writing and disposing the stream at once, without writing anything. A missing file is
        /// logged but still returns true. Any exception while opening returns false.
        /// </summary>
        public bool CheckIfHostsFileIsWriteable()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.System) + Constants.hostsfilelocation;

            try
            {
                if (FileManager.FileExists(path))
                {
                    File.OpenWrite(path).Dispose();
                }
                else
                {
                    log.Add2Log("E", "Hosts file does not exist!");
                }
            }
            catch (Exception err)
            {
                log.Add2Log("E", "Could not open file for write '" + path + "'. Blocked write.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(err));
                return false;
            }

            return true;
        }

        #endregion

        #region "main button clicks"

        private void WebStart_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// One button both stops and starts, depending on what is running.
        /// </summary>
        private void StartAll_Click(object sender, RoutedEventArgs e)
        {
            StartOrStopServers();
        }

        /// <summary>
        /// Saving always goes through the three-way restart dialog.
        /// </summary>
        private void SaveAll_Click(object sender, RoutedEventArgs e)
        {
            ShowRestartDialog();
        }

        /// <summary>
        /// Builds a chain of continuations while still on the UI thread, so both
        /// FromCurrentSynchronizationContext calls capture the UI context. The confirm-and-reload
        /// step and the host-selection step each run on the UI thread, with a short background task
        /// between them. The last step runs even when the user cancels, so it still selects the
        /// host with id 1. SingleOrDefault throws if two hosts share that id.
        /// </summary>
        private void RevertAll_Click(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(1);
            }).ContinueWith(continuation =>
            {
                if (System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ControlPanel_discardchanges, ZENVOFEN.Properties.Resources.ControlPanel_Discardsavechanges, MessageBoxButton.OKCancel, MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    // The data is reloaded from the repository, the changed flag is reset and the
                    // comparison copy is rebuilt from the database, in that order.
                    global::Infrastructure.Services.ModelRepository.InitilizeData(data as Infrastructure.Services.Model);
                    data.DataContextChangedState = false;
                    InitializeCloneDataFromDbContext();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith(continuation =>
            {
                Thread.Sleep(1);
            }).ContinueWith(continuation =>
            {
                var defaultHost = data.HostsCollection.SingleOrDefault(x => x.id == 1);

                if (defaultHost != null)
                {
                    data.SelectedVirtualHost = defaultHost;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

		/// <summary>
		/// Yes saves and restarts the servers (startservers keeps its default of true). No saves
		/// with startservers false, so ApplyChanges takes its no-restart branch. Cancel or
		/// dismissing the dialog saves nothing. Because the method is async void, an exception
		/// after the await is raised on the dispatcher.
		/// </summary>
		private async void ShowRestartDialog()
		{
			MetroDialogSettings mds = new MetroDialogSettings()
			{
				AffirmativeButtonText = "Yes",
				NegativeButtonText = "No",
				FirstAuxiliaryButtonText = "Cancel",
				ColorScheme = this.MetroDialogOptions.ColorScheme
			};

			MessageDialogResult result = await DialogManager.ShowMessageAsync(this, ZENVOFEN.Properties.Resources.ControlPanel_restartserverstitle, ZENVOFEN.Properties.Resources.ControlPanel_restartservers, MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, mds);

			if (result == MessageDialogResult.Affirmative)
			{
				ApplyChangesAndRestartServers(null);
			}
			else if (result == MessageDialogResult.Negative)
			{
				ApplyChangesAndRestartServers(null, null, false);
			}
		}

        #endregion

        #region "server procedures"
		
		/// <summary>
		/// Acts as a toggle. The skip check wins first. Otherwise, if the Apache or MySQL service
		/// is active or the in-process web server reports running, everything is stopped; if none
		/// is, StartApps runs. A null webserver is only logged, and stopping still goes ahead.
		/// </summary>
		private void StartOrStopServers()
		{
			if (TemplateChecker.DoISkip())
			{
				ShowSkipWindow();
				return;
			}

			if (ServiceHelper.IsServiceActive(Constants.apacheservicename) || (IsRunningWebserver()) || ServiceHelper.IsServiceActive(Constants.mysqlservicename))
			{
				if (webserver == null)
				{
					log.Add2Log("E", "Error - Web Server is null in ControlPanel.");
				}

				TerminateActiveServers(null, MAMPMySQLPort, MAMPMySQLDataDir, webserver, ChangeAccessRightsForFilesAndFoldersForServiceUser, false, MAMPCore.Utility.Conversions.basicconverttodec(data.mysqlpassword), data.mysqlport, data.IsSMTPEnabled);
			}
			else
			{
				StartApps();
			}
		}		

        /// <summary>
        /// A missing web server counts as not running, so the toggle falls back on the service
        /// checks.
        /// </summary>
        private bool IsRunningWebserver()
        {
            if(webserver == null)
            {
                return false;
            }

            return webserver.IsRunning();
        }

        /// <summary>
        /// Returns false when there is no web server; otherwise compares its reported name exactly.
        /// </summary>
        private bool IsWebserverName(string name)
        {
            if(webserver == null)
            {
                return false;
            }

            return webserver.GetName() == name;
        }
        
		/// <summary>
		/// the actual wrapper - starts the configurator -> configurators starts apps
		/// </summary>
		protected void StartApps()
		{
			try
			{
				if (TemplateChecker.DoISkip())
				{
					ShowSkipWindow();
					return;
				}

				// State 0 is sent while starting; the stop path in service mode sends 1.
				if (changeStartStopButtonState != null)
				{
					log.Add2Log("I", "Change Start Stop Button State.");
					changeStartStopButtonState(0);
				}

				if (showLoadingIndicator != null)
				{
					showLoadingIndicator();
				}

				// StartAppsContinue is passed as the request for the log-clearing step to call, so
				// the port checks come after it. Exceptions raised here are logged only.
				ClearLogsOnStartup(new ServiceHelper.HandleRequest(this.StartAppsContinue));
			}
			catch (Exception err)
			{
				log.Add2Log("E", "Error in start servers.");
				log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(err));
			}
		}

		/// <summary>
		/// Reads the settings fresh from the database and copies each row with a same-type
		/// AutoMapper map, so the static appDataSettings is a new object not tied to the disposed
		/// context. With several rows the last one wins. With none, the earlier static value is
		/// kept. The ports and feature flags are then handed to CheckAllPorts together with the OK
		/// and failed handlers.
		/// </summary>
		private void StartAppsContinue()
		{
			try
			{
				log.Add2Log("I", "Start Apps, first checking ports.");
				int pwpapacheport;
				int pwpmysqlport;
				int pwpsslport;
				int smtpport;
				bool isSMTPEnabled = false;

				using (var db = new MAMPCore.Model.Model())
				{
					foreach (var app in db.AppSettingsData.Select(a => a))
					{
						// The mapper configuration is built again for every row.
						var config = new MapperConfiguration(cfg => cfg.CreateMap<AppSettings, AppSettings>());
						var mapper = config.CreateMapper();
						var dest = mapper.Map<AppSettings, AppSettings>(app);

						WindowBase.appDataSettings = dest;
					}
				}

				if (WindowBase.appDataSettings != null)
				{
					log.Add2Log("I", "apacheport:" + WindowBase.appDataSettings.apacheport.ToString());
					log.Add2Log("I", "mysqlport:" + WindowBase.appDataSettings.mysqlport.ToString());
					log.Add2Log("I", "sslport:" + WindowBase.appDataSettings.sslport.ToString());
					log.Add2Log("I", "smtpRelayPort:" + WindowBase.appDataSettings.smtpRelayPort.ToString());
				}
				else
				{
					log.Add2Log("E", "App settings are not valid??");
				}

				// These reads run even when the null branch above was taken. In that case the
				// resulting exception is caught and logged below, and the loading indicator hidden.
				pwpapacheport = WindowBase.appDataSettings.apacheport;
				pwpmysqlport = WindowBase.appDataSettings.mysqlport;
				pwpsslport = WindowBase.appDataSettings.sslport;
				smtpport = WindowBase.appDataSettings.smtpRelayPort;
				isSMTPEnabled = WindowBase.appDataSettings.IsSMTPEnabled;

				log.Add2Log("I", "Starting checking ports from base.");

				// A null OK handler is only logged; the checker is still created and started with
				// it.
				if(portCheckOKHandler == null)
				{
					log.Add2Log("E", "Port Checking Handler is null?.");
				}

				CheckAllPorts portChecker = new CheckAllPorts(hostController, portCheckOKHandler, portCheckFailedHandler, pwpapacheport, pwpmysqlport, pwpsslport, smtpport, isSMTPEnabled, WindowBase.appDataSettings.ActivateMemcached, WindowBase.appDataSettings.memcachePort, WindowBase.appDataSettings.ActivateNginx, WindowBase.appDataSettings.NginxPort, WindowBase.appDataSettings.NginxSSLport, WindowBase.appDataSettings.ActivateRedis, WindowBase.appDataSettings.RedisPort);
				portChecker.StartCheckingPorts();

			}
			catch (Exception err)
			{
				log.Add2Log("E", "Exception during servers start.");
				log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(err));
				// No port check will run after a failure here, so the loading indicator is hidden.
				if (hideLoadingIndicator != null)
				{
					hideLoadingIndicator();
				}
			}
		}

        /// <summary>
        /// Shows the loading indicator and builds ProccessStartManagerFour with the stop callback,
        /// the follow-up request, the active-server list and the separate Apache and Nginx process
        /// objects, then stops the processes in parallel. The password, port and SMTP defaults
        /// apply only to callers that omit them; each call in this file passes all three.
        /// </summary>
        protected void TerminateActiveServers(ServiceHelper.HandleRequestWithBool request, int mysqlport, string mysqlDBdir, IWebServer webServer, ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool requestChangeFoldersFilesAccessRights, bool changeFolderFileRights,
                                                string ElteZoMySQLPassword = "root", int ElteZoMySQLProcessPort = 8889, bool IsSMTPEnabled = true)
        {
            if (showLoadingIndicator != null)
            {
                showLoadingIndicator();
            }

            var psm = new ProccessStartManagerFour(stoppedMAMPProcesses, request, mysqlport, requestChangeFoldersFilesAccessRights, changeFolderFileRights, data.ActiveServers, mysqlDBdir, 
                                                    Settings.GetAllUsersDBFolder(), ElteZoMySQLPassword, ElteZoMySQLProcessPort, IsSMTPEnabled, webprocserverApache, webprocserverNginx);

            // A null web server is logged with the current stack trace so the caller can be
            // traced. The stop still runs with the null value.
            if(webServer == null)
            {
                log.Add2Log("E", "Error - Web Server is null in WindowBase on TerminateActiveServers.");
                StackTrace st = new StackTrace();
                log.Add2Log("E", "Error StackTrace:" + st.ToString());
            }

            // No completion request is passed here; the follow-up request travels through the
            // manager to the stop callback instead.
            psm.StopProcessesParallel((ServiceHelper.HandleRequest)null, webServer);
        }
      
        /// <summary>
        /// The callback given to the process manager. Only in service-oriented mode does it set the
        /// button state to 1, show the indicator and stop the Windows services through
        /// ServicesStartManagerFour. That call passes request on and uses finishedrequest as its
        /// completion handler. In the other mode this method does nothing, so request is not passed
        /// on from here.
        /// </summary>
        private void stoppedMAMPProcesses(MAMPCore.Utility.ServiceHelper.HandleRequestWithBool request,
                                          MAMPCore.Utility.ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool changeFoldersHandler,
                                          bool changeFolderFileRights,
                                          bool IsSMTPEnabled)
        {
            if (ServiceOriented())
            {
                if (changeStartStopButtonState != null)
                {
                    changeStartStopButtonState(1);
                }

                if (showLoadingIndicator != null)
                {
                    showLoadingIndicator();
                }

                // Whether the DNS service is needed is read at stop time, not taken from the saved
                // settings.
                bool dnsServiceNeeded = Settings.IsDNSServiceNeeded();
                var ssm = new ServicesStartManagerFour(WindowBase.appDataSettings, finishedrequest, dnsServiceNeeded, changeFoldersHandler, changeFolderFileRights, data.ActiveServers, IsSMTPEnabled,
                                                        data.ActivateApache, data.ActivateNginx, data.ActivateMySQL, data.ActivateDynDNS);
                ssm.StopServices(request);
            }
        }

        /// <summary>
        /// Appends a trailing backslash to the base path only for the log line; for example "C:\x"
        /// becomes "C:\x\". On a worker task it loads the predefined app data for the all-users
        /// folder through ConfiguratorFour. It then returns to the UI thread to either start the
        /// servers or run the pending after-configuration handlers.
        /// </summary>
        protected void StartConfigurator(bool startapps)
        {
            if (showLoadingIndicator != null)
            {
                showLoadingIndicator();
            }

            string path = GetBaseMampPath();
            if(path.EndsWith("\\") == false)
            {
                path += "\\";
            }

            log.Add2Log("I", "path is: " + path);

			Task.Factory.StartNew(() =>
			{			
				ConfiguratorFour confOld = new ConfiguratorFour(Settings.GetAllUsersMAMPFolder(), true);
				confOld.LoadAppPredefineds();
				
			}).ContinueWith(obj =>
			{
				// The continuation runs whether or not the load failed, so an error is only logged
				// and the next step still runs.
				if (obj.Exception != null)
				{
					log.Add2Log("E", "There was an error in configuration create.");
					log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(obj.Exception));
				}

				// Invoke with Send priority blocks the worker task until the UI thread has run
				// this block.
				Dispatcher.Invoke(DispatcherPriority.Send, new Action(() => {
					
					if (startapps)
					{
						StartApps();
					}
					else
					{
						if (hideLoadingIndicator != null)
						{
							hideLoadingIndicator();
						}

						// The host held back before extra adding is saved only when both the
						// handler and the host are set, and this happens before the
						// configuration-done handler.
						if(handlerSaveBeforeExtraAdding != null && hostBeforeExtraAdding != null)
						{
							handlerSaveBeforeExtraAdding(hostBeforeExtraAdding);
						}

						if(configurationDoneHandlerFunc != null)
						{
							log.Add2Log("I", "Executing handler after auto-generating host.");
							configurationDoneHandlerFunc();
						}
					}
					
				}));
			});
        }
		
		/// <summary>
		/// opens an application on the system and returns whether or not opened
		/// </summary>
		/// <param name="exe"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		private bool OpenDocumentOnSystemOpenExe(string exe, string args)
		{
			// With shell execute on, the launcher is opened like a double-click. True is returned
			// whenever Process.Start returns, and an exception from Process.Start reaches the
			// caller.
			ProcessStartInfo info = new ProcessStartInfo() { FileName = exe, Arguments = args, UseShellExecute = true };
			System.Diagnostics.Process.Start(info);
			return true;
		}

		/// <summary>
		/// Tries three locations in order: basepath + page, then page next to the executing
		/// assembly, then page in that folder's parent. The third candidate is used even if it is
		/// also missing. Any exception from Process.Start shows a warning with the page name and
		/// returns false.
		/// </summary>
		protected bool OpenDocumentOnSystemVersion5(string basepath, string page)
		{
			string path = string.Empty;

			try
			{
				path = basepath + page;
				log.Add2Log("I", "Path1: " + path);

				if (File.Exists(path) == false)
				{
					// ClearExcessBackSlashes tidies the joined path, since the directory part and
					// page may both contribute a backslash.
					path = FileManager.ClearExcessBackSlashes(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + page);
				}

				log.Add2Log("I", "Path2: " + path);
				if (File.Exists(path) == false)
				{
					path = FileManager.ClearExcessBackSlashes(FileManager.GetDirectoryParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + "\\" + page);
					log.Add2Log("I", "Parent path: " + path);
				}

				log.Add2Log("I", "Path3: " + path);
				ProcessStartInfo info = new ProcessStartInfo() { FileName = path, UseShellExecute = true };
				Process prc = Process.Start(info);
				return true;
			}
			catch (Exception)
			{
				System.Windows.MessageBox.Show(Application.Current.MainWindow, ZENVOFEN.Properties.Resources.WindowBase_Couldnotopen + " " + page, ZENVOFEN.Properties.Resources.WindowBase_CouldnotopenTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				log.Add2Log("E", "Could not start sys tray: " + path);
			}

			return false;
		}

		/// <summary>
		/// Opens the page (a file or URL) through the shell. When a process object comes back
		/// (Process.Start returns null if the shell reuses an existing process), the window is
		/// brought to the foreground on the UI thread after two short waits. Errors in that step
		/// are ignored. True is returned as soon as the start succeeds, before the foreground step
		/// runs.
		/// </summary>
		protected bool OpenDocumentOnSystemUIThread(string page)
		{
		    try
		    {
				ProcessStartInfo info = new ProcessStartInfo() { FileName = page, UseShellExecute = true };
				Process prc = Process.Start(info);

				if (prc != null)
				{
					Task.Factory.StartNew(() =>
					{
						Thread.Sleep(10);
					}).ContinueWith(delegate (Task cont)
					{
					}, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith(delegate (Task cont)
					{
						Thread.Sleep(10);
					}).ContinueWith(delegate (Task cont)
					{
						try
						{
							ExternalProcess.SetExternalWindowToForeground(prc);
						}
						catch (Exception) { }
					}, TaskScheduler.FromCurrentSynchronizationContext());
				}

				return true;
		    }
		    catch(Exception err)
		    {
				System.Windows.MessageBox.Show(Application.Current.MainWindow, ZENVOFEN.Properties.Resources.WindowBase_Couldnotopen + " " + page, ZENVOFEN.Properties.Resources.WindowBase_CouldnotopenTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
		        log.Add2Log("E", "Exception in the opening php info.");
		        log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(err));
		    }

			return false;
		}

		/// <summary>
		/// thread issue resolved
		/// </summary>
		/// <param name="page"></param>
		/// <returns></returns>
		protected bool OpenDocumentOnSystem(string page)
		{
			// Invoke marshals the call synchronously to the UI thread, so worker threads can use
			// it. The inner result is dropped and true is always returned.
			Dispatcher.Invoke(DispatcherPriority.Send, new Action(() => {
				OpenDocumentOnSystemUIThread(page);
			}));

			return true;
		}

        /// <summary>
        /// this is a more complex function to call the whole monty
        /// </summary>
        /// <param name="removeservers"></param>
        /// <returns></returns>
        protected bool ApplyChanges(bool removeservers, int mysqlport, string MAMPMySQLDataDir,  IWebServer webserver, ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool requestChangeFoldersFilesAccessRights, ServiceHelper.HandleRequest CheckPHPVersionsPresenceFCGIMode, bool restart = true, bool changeFolderFileRights = false,
                                  string ElteZoMysqlpassword = "root", int ElteZoMysqlport = 8889, bool IsSMTPEnabled = true)
        {
            try
            {
                if(CheckPHPVersionsPresenceFCGIMode != null)
                {
                    CheckPHPVersionsPresenceFCGIMode();
                }

                // This request is what eventually regenerates the configuration once the stop has
                // finished.
                ServiceHelper.HandleRequestWithBool request = new ServiceHelper.HandleRequestWithBool(this.ConfigureConfAndRestart);
                // Must run before UpdateNamesOnCloud, which reads the list this rebuilds.
                DoPreSaveRestartConfiguration();
                UpdateNamesOnCloud();

                UpdateWebApps();

                if (restart == true)
                {
                    log.Add2Log("I", "Stopping services");
                    TerminateActiveServers(request, mysqlport, MAMPMySQLDataDir, webserver, requestChangeFoldersFilesAccessRights, changeFolderFileRights, ElteZoMysqlpassword, ElteZoMysqlport, IsSMTPEnabled);
                }
                else
                {
                    // Here requestChangeFoldersFilesAccessRights is called without a null check; a
                    // null handler throws, and the method returns false.
                    requestChangeFoldersFilesAccessRights(false, new ServiceHelper.HandleRequestWithBool(ConfigureConfAndRestart), false);
                }

                return true;
            }
            catch (Exception)
            {

            }

            return false;
        }

        private void UpdateWebApps()
        {
            // Runs the web-start feed update on the caller's thread.
            ExecutorOverScript scriptExec = new ExecutorOverScript();
            scriptExec.DoExecuteMAMPWebStartFeedUpdate();
        }

        /// <summary>
        /// Does nothing when no host needs a cloud rename. Otherwise it sets data.IsCloudWorking
        /// and runs the renames on a background task. Each rename is waited for before the next, so
        /// they run in list order. Entries with an empty old or new name, or identical names, are
        /// skipped.
        /// </summary>
        private void UpdateNamesOnCloud()
        {
            if(changeCloudNamesList.Count > 0)
            {
                data.IsCloudWorking = true;

                Task.Factory.StartNew(() =>
                {
                    CloudOperations cloudManager = new CloudOperations(log, data, null, CloudLayerChangeState, CloudLayerSetMessage, PostProgressInit, PostProgressChange, PostMessageHandler, SaveMetaData, MessageCloudChanges, eventAggregator);
                    // The manager calls this handler after a name change, so the host can be saved
                    // again.
                    cloudManager.handlerAfterCloudNameChange = CloudOperationSaveHostAfter;

                    foreach (var item in changeCloudNamesList)
                    {
                        if (string.IsNullOrEmpty(item.newName) == false && string.IsNullOrEmpty(item.oldName) == false)
                        {
                            if (item.oldName != item.newName)
                            {
                                cloudManager.ChangeFileOnCloud(item.newName, item.oldName, item.GUID).Wait();
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Rebuilds the rename list from scratch on each save. It keeps only hosts whose local
        /// server name changed, that have a cloud file id and that have CloudNameChange set. The
        /// old name comes from CloudNameForChangedHost and the new one from the current servername.
        /// </summary>
        private void DoPreSaveRestartConfiguration()
        {
            changeCloudNamesList = new List<CloudOldNameNewName>();

            foreach (var item in data.HostsCollection.Where(x => x.LocalServerNameChanged == true && string.IsNullOrEmpty(x.cloudFileId) == false).ToList())
            {
                if(item.CloudNameChange == true)
                {
                    var res = new CloudOldNameNewName();
                    var newName = item.servername;

                    res.cloudFileId = item.cloudFileId;
                    res.oldName = item.CloudNameForChangedHost;
                    res.newName = newName;
                    res.GUID = item.GUID;
                    changeCloudNamesList.Add(res);
                }
            }
        }

        /// <summary>
        /// we execute the configurator at that point to re-create all the configs
        /// </summary>
        protected void ConfigureConfAndRestart(bool startapps = true)
        {
            log.Add2Log("I", "Start  ConfigureConfAndRestarting Servers");

            if (showLoadingIndicator != null)
            {
                showLoadingIndicator();
            }

            // StartConfigurator shows the indicator as well; startapps decides between starting
            // the servers and running the after-configuration handlers.
            StartConfigurator(startapps);
        }

        #endregion

        #region "apply and save"

        /// <summary>
        /// Saves the settings and hosts, writes the configuration and, with startservers, restarts
        /// the servers. Nothing is saved while two hosts share name, IP and SSL setting or the
        /// window shows a validation error. finished runs after a successful save.
        /// </summary>
        private void ApplyChangesAndRestartServers(object sender = null, EventArgs e = null, bool startservers = true, NetworkHelper.HandleRequest finished = null)
        {
            // A hosts file that cannot be written only shows an error; saving still goes on.
            if (!CheckIfHostsFileIsWriteable())
            {
                ShowErrorHostsFileBlocked();
            }

            // Any duplicate aborts the save before anything is written. The hints are joined with
            // "; " and end in "; ", so two entries a and b read "a; b; ".
            ICollection<string> sNamesPortsDuplicated = CheckDuplicateVirtualHosts();
            if (sNamesPortsDuplicated.Count > 0)
            {
                string hints = string.Join("; ", sNamesPortsDuplicated) + "; ";
                log.Add2Log("E", "Duplicate virtual hosts server names and ports, aborting saving data." + hints);
                MessageBox.Show(System.Windows.Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ControlPanel_DuplicateNamesFront + " " + hints + ZENVOFEN.Properties.Resources.ControlPanel_DuplicateNamesBack,
                    ZENVOFEN.Properties.Resources.ControlPanel_DuplicateNamesCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Missing document roots are warned about and logged, but the save still goes on.
            if (!CheckVirtualHostsFolders())
            {
                log.Add2Log("E", "Missing folder(s) for one or more virtual hosts.");
            }

            // A validation error anywhere in the window aborts the save and the restart.
            if (!Validator.IsValid(this))
            {
                log.Add2Log("E", "Aborting saving data and restarting as UI contains validation errors.");
                MessageBox.Show(System.Windows.Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ControlPanel_SavingValidationError,
                    ZENVOFEN.Properties.Resources.ControlPanel_SavingValidationErrorCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The ServiceRunId stored before this save; another stored value than 1 counts as a
            // change of the run type, which changes the folders' access rights.
            int runType = 0;
            // With several settings rows the last one's value wins. With no rows runType stays 0,
            // which later counts as a change.
            using (var dataAccess = new MAMPCore.Model.Model())
            {
                foreach (AppSettings a in dataAccess.AppSettingsData)
                {
                    runType = a.ServiceRunId;
                }
            }

            // Zero is treated as unset and stored as 1.
            if (data.ServiceRunId == 0)
            {
                data.ServiceRunId = 1;
            }

            // A false here means the user declined after a host error, and nothing was written.
            if (!SaveAppData())
            {
                return;
            }

            // The static copies are updated right after the save so other windows read the new
            // start and stop options.
            WindowBase.boolSystemStartApacheMySQL = data.SystemStartApacheMySQL;
            WindowBase.boolStopWhenMAMPStop = data.StopWhenMAMPStop;
            WindowBase.boolOpenStartPageOnMAMPStart = data.OpenStartPageOnMAMPStart;
            WindowBase.boolLocalmysqlonly = data.localmysqlonly;

            // The service user is updated with the just-saved ServiceRunId before servers are
            // stopped or restarted.
            UpdateUserOnApacheAndMySQL(null, data.ServiceRunId);

            // Example: a stored value of 1 gives false; a stored 2, or no row (0), gives true and
            // asks for the access rights to be changed.
            bool changed = runType != 1;

            if (webserver == null)
            {
                log.Add2Log("E", "WebServer is null before applying changes!");
            }

            // startservers becomes ApplyChanges' restart flag and changed becomes its
            // changeFolderFileRights flag.
            bool result = ApplyChanges(false, MAMPMySQLPort, MAMPMySQLDataDir, webserver, ChangeAccessRightsForFilesAndFoldersForServiceUser,
                CheckPHPVersionsPresenceFCGIMode, startservers, changed, MAMPCore.Utility.Conversions.basicconverttodec(data.mysqlpassword), data.mysqlport, data.IsSMTPEnabled);

            // After a success the saved copy is read again and the changed flag cleared; after a
            // failure the edited values stay on screen.
            if (result)
            {
                InitializeCloneDataFromDbContext();
                data.DataContextChangedState = false;
                data.SavingIsEnabled = false;
                finished?.Invoke();
            }
        }

        /// <summary>
        /// Writes the settings into every settings row and then the hosts. False (nothing
        /// written) when a host's data is not valid and the user does not go on.
        /// </summary>
        private bool SaveAppData()
        {
            if (!CheckCurrentModelData())
            {
                return false;
            }

            // Every settings row gets the same values; with no rows only the context save and the
            // hosts save take effect.
            using (var context = new MAMPCore.Model.Model())
            {
                foreach (var settings in context.AppSettingsData)
                {
                    settings.apacheport = data.apacheport;
                    settings.mysqlport = data.mysqlport;
                    settings.mysqlpassword = data.mysqlpassword;
                    settings.sslport = data.sslport;
                    settings.smtpRelayPort = data.smtpRelayPort;
                    settings.memcachePort = data.memcachePort;
                    settings.memcacheMemoryType = data.memcacheMemoryType;
                    settings.memcacheLogType = data.memcacheLogType;
                    settings.logmemcache = data.logmemcache;
                    settings.NginxRelayProxy = data.NginxRelayProxy;
                    settings.DocumentRoot = data.DocumentRoot;
                    settings.SystemStartApacheMySQL = data.SystemStartApacheMySQL;
                    settings.StartWhenMAMPStart = data.StartWhenMAMPStart;
                    settings.StopWhenMAMPStop = data.StopWhenMAMPStop;
                    settings.OpenStartPageOnMAMPStart = data.OpenStartPageOnMAMPStart;
                    settings.ClearLogsOnStartup = data.ClearLogsOnStartup;
                    settings.TrayStartOnSystemStart = data.TrayStartOnSystemStart;
                    settings.logfilesdir = data.logfilesdir;
                    settings.StartPageForMAMP = data.StartPageForMAMP;
                    settings.DynDNSUserName = data.DynDNSUserName;
                    settings.DynDnsPassword = data.DynDnsPassword;
                    settings.EasyDynDnsUsername = data.EasyDynDnsUsername;
                    settings.EasyDynDnsPassword = data.EasyDynDnsPassword;
                    settings.NoIpUsername = data.NoIpUsername;
                    settings.NoIpPassword = data.NoIpPassword;
                    settings.DnsOMaticUsername = data.DnsOMaticUsername;
                    settings.DnsOMaticPassword = data.DnsOMaticPassword;
                    settings.servername = data.servername;
                    settings.serveradmin = data.serveradmin;
                    settings.IsFCGIModeEnabled = data.IsFCGIModeEnabled;
                    settings.localmysqlonly = data.localmysqlonly;
                    settings.PHPCacheID = data.PhpCacheSelected;
                    settings.PHPVersionID = data.PhpVersionSelected;
                    settings.PhpErrorLog_startuperrors = data.PhpErrorLog_startuperrors;
                    settings.PHPAllErrorsAndWarnings = data.PHPAllErrorsAndWarnings;
                    settings.PHPDispalyErrors = data.PHPDispalyErrors;
                    settings.PHPDispalyWarnings = data.PHPDispalyWarnings;
                    settings.PHPDispalyNoticies = data.PHPDispalyNoticies;
                    settings.PHPDispalyOther = data.PHPDispalyOther;
                    settings.PHPEnterOther = data.PHPEnterOther;
                    settings.PHPDisplayTo = data.PHPDisplayTo;
                    settings.PHPLogTo = data.PHPLogTo;
                    settings.logfilesPHP = data.logfilesPHP;
                    settings.mysqlerrorloglocation = data.mysqlerrorloglocation;
                    settings.dnsservicelogfile = data.dnsservicelogfile;
                    settings.DnsStartType = data.DnsStartType;
                    settings.DnsUpdateInterval = data.DnsUpdateInterval;
                    settings.smtpdomain = data.smtpdomain;
                    settings.smtpport = data.smtpport;
                    settings.smtpauthentication = data.authenticationsmtp;
                    settings.smtpusername = data.usernamesmtp;
                    settings.smtppassword = data.passwordsmtp;
                    settings.smtpssl = data.sslsmtp;
                    settings.smtplogfile = data.smtplogfile;
                    settings.AskToUpdate = data.AskToUpdate;
                    settings.IsXDebugEnabled = data.IsXDebugEnabled;
                    settings.InvalidDocumentRoot = data.InvalidDocumentRoot;
                    settings.InvalidIPAddress = data.InvalidIPAddress;
                    settings.IgnoreMAMPServers = data.IgnoreMAMPServers;
                    settings.phpversion = data.PhpVersionSelectedText;
                    settings.phpcache = data.PhpCacheSelectedText;
                    settings.WarningTemplateEdit = data.WarningTemplateEdit;
                    settings.ServiceRunId = data.ServiceRunId;
                    settings.IsSysPathEnabled = data.IsSysPathEnabled;
                    settings.ServiceProcessType = data.ServiceProcessType;
                    settings.IsSMTPEnabled = data.IsSMTPEnabled;
                    settings.ActivateApache = data.ActivateApache;
                    settings.ActivateNginx = data.ActivateNginx;
                    settings.ActivateMySQL = data.ActivateMySQL;
                    settings.ActivateDynDNS = data.ActivateDynDNS;
                    settings.ActivateMemcached = data.ActivateMemcached;
                    settings.ActivateCloud = data.ActivateCloud;
                    settings.ActivateRedis = data.ActivateRedis;
                    settings.MySQLDBVersion = data.MySQLDBVersion;
                    settings.NginxPort = data.NginxPort;
                    settings.NginxSSLport = data.NginxSSLport;
                    settings.NginxLogFile = data.NginxLogFile;
                    settings.EditorSaveAuto = data.EditorSaveAuto;
                    settings.EditorShowInv = data.EditorShowInv;
                    settings.EditorLineNum = data.EditorLineNum;
                    settings.EditorMatchBrac = data.EditorMatchBrac;
                    settings.EditorCodeFold = data.EditorCodeFold;
                    settings.EditorPageGuide = data.EditorPageGuide;
                    settings.EditorPageGuideColumn = data.EditorPageGuideColumn;
                    settings.EditorTabWidth = data.EditorTabWidth;
                    settings.EditorIndentWidth = data.EditorIndentWidth;
                    settings.EditorIdentSpaces = data.EditorIdentSpaces;
                    settings.EditorTabStops = data.EditorTabStops;
                    settings.EditorIndentNewLinesSame = data.EditorIndentNewLinesSame;
                    settings.EditorWrapLine = data.EditorWrapLine;
                    settings.EditorHighlightCurrentLine = data.EditorHighlightCurrentLine;
                    settings.EditorEnableRectangularSelection = data.EditorEnableRectangularSelection;
                    settings.EditorEnableTextDragDrop = data.EditorEnableTextDragDrop;
                    settings.EditorOpenIndex = data.EditorOpenIndex;
                    settings.EditorOpenIndexFileNames = data.EditorOpenIndexFileNames;
                    settings.CreateIndexFileRoot = data.CreateIndexFileRoot;
                    settings.PythonPathEnabled = data.PythonPathEnabled;
                    settings.PerlPathEnabled = data.PerlPathEnabled;
                    settings.RubyPathEnabled = data.RubyPathEnabled;
                    settings.DefTextApp = data.DefTextApp;
                    settings.DefTextAppPath = data.DefTextAppPath;
                    settings.DefImageApp = data.DefImageApp;
                    settings.DefImageAppPath = data.DefImageAppPath;
                    settings.DefPDFApp = data.DefPDFApp;
                    settings.DefPDFAppPath = data.DefPDFAppPath;
                    settings.DefMovieApp = data.DefMovieApp;
                    settings.DefMovieAppPath = data.DefMovieAppPath;
                    settings.DefTextAppDerivedName = data.DefTextAppDerivedName;
                    settings.DefImageAppDerivedName = data.DefImageAppDerivedName;
                    settings.DefPDFAppDerivedName = data.DefPDFAppDerivedName;
                    settings.DefMovieAppDerivedName = data.DefMovieAppDerivedName;
                    settings.ImagickEnabled = data.ImagickEnabled;
                    settings.TidyEnabled = data.TidyEnabled;
                    settings.OAuthEnabled = data.OAuthEnabled;
                    settings.DisableWarningGroupStart = data.DisableWarningGroupStart;
                    settings.DropBoxToken = data.DropBoxToken;
                    settings.CloudLogFile = data.CloudLogFile;
                    settings.IsCloudEncrypted = data.IsCloudEncrypted;
                    settings.CloudEncryptionKey = data.CloudEncryptionKey;
                    settings.IsCloudKeyOnDesktop = data.IsCloudKeyOnDesktop;
                    settings.IsCloudPreventSleep = data.IsCloudPreventSleep;
                    settings.DisableCloudNewWarning = data.DisableCloudNewWarning;
                    settings.IsRedisEnabled = data.IsRedisEnabled;
                    settings.RedisPort = data.RedisPort;
                    settings.RedisLogType = data.RedisLogType;
                    settings.RedisLogFile = data.RedisLogFile;
                    settings.RedisCompressChecksumTurnOff = data.RedisCompressChecksumTurnOff;
                    // The MySQL password changes only through its own window, which stores it.
                    settings.mysqlpassword = appDataSettings.mysqlpassword;
                }
                // The settings are stored before the hosts, so a failure in SaveVirtualHosts
                // leaves the new settings already written.
                SaveContext(context, data);
            }
            SaveVirtualHosts();
            return true;
        }

        /// <summary>
        /// Reports only the first bad host, since CheckHostsCollection throws on the first problem.
        /// Yes lets the save go on despite it; No returns false and stops the save.
        /// </summary>
        private bool CheckCurrentModelData()
        {
            try
            {
                CheckHostsCollection();
            }
            catch (Exception exgen)
            {
                log.Add2Log("E", "Error in hosts collection: " + exgen.Message);
                if (MessageBox.Show(System.Windows.Application.Current.MainWindow, exgen.Message, ZENVOFEN.Properties.Resources.ControlPanel_ConfigurationErrorMessage, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    log.Add2Log("E", "User has cancelled further action");
                    return false;
                }
                log.Add2Log("I", "User has continued after hosts error validation.");
            }
            return true;
        }

        /// <summary>
        /// Stops at the first host whose SSL certificate or key file is missing or whose IP
        /// address belongs to no network card of this computer (unless invalid addresses are
        /// allowed).
        /// </summary>
        private void CheckHostsCollection()
        {
            foreach (var host in VirtualHostsHelper.GetFlatVirtualHostList(data.HostsCollection, true))
            {
                if (host.sslenabled)
                {
                    if (!FileManager.FileExists(host.certificatefilename))
                    {
                        throw new Exception(String.Format(ZENVOFEN.Properties.Resources.ControlPanel_Certificatefiledoesnotexist, host.certificatefilename, host.servername));
                    }
                    if (!FileManager.FileExists(host.certificatekeyfilename))
                    {
                        throw new Exception(String.Format(ZENVOFEN.Properties.Resources.ControlPanel_CertificateKeyfiledoesnotexist, host.certificatekeyfilename, host.servername));
                    }
                }

                // Hosts with an empty or whitespace hostname are skipped. Otherwise the hostname
                // must match one of the machine's IPv4 addresses exactly as a string.
                if (!data.InvalidIPAddress && !String.IsNullOrWhiteSpace(host.hostname))
                {
                    if (!NetworkHelper.GetInterNetworkIPAddress().Contains(host.hostname))
                    {
                        throw new Exception(String.Format(ZENVOFEN.Properties.Resources.ControlPanel_Enteredhostnameisnotvalid, host.hostname, host.servername));
                    }
                }
            }
        }

        /// <summary>
        /// Half a second after the call, in FCGI mode, warns about hosts whose PHP version is not
        /// installed; every such host is logged in either mode.
        /// </summary>
        private void CheckPHPVersionsPresenceFCGIMode()
        {
            // ContinueWith without options runs also when the delay is cancelled, and then without
            // waiting. The work runs on a thread-pool thread.
            Task.Delay(500, ctCheckPHPVersions).ContinueWith(continuation =>
            {
                var missing = new Dictionary<string, string>();
                foreach (var host in data.HostsCollection)
                {
                    // A host is flagged when its PHP version is set but not in the installed list.
                    // SingleOrDefault throws if two list entries share a version. Two hosts with
                    // the same servername keep only the last version in the dictionary.
                    if (!string.IsNullOrEmpty(host.phpversion) && data.PHPVersionListHosts.SingleOrDefault(x => x.phpversion == host.phpversion) == null)
                    {
                        log.Add2Log("E", "Missing PHP version as used in hosts collection: " + host.phpversion);
                        missing[host.servername] = host.phpversion;
                    }
                }

                if (missing.Count > 0)
                {
                    log.Add2Log("E", "Missing at least one PHP version as used in hosts collection!");
                    // Only in FCGI mode are the missing versions shown to the user; otherwise they
                    // are only logged.
                    if (data.IsFCGIModeEnabled)
                    {
                        var sb = new System.Text.StringBuilder();
                        sb.AppendLine(ZENVOFEN.Properties.Resources.ControlPanel_MissingPHPversion);
                        foreach (var pair in missing)
                        {
                            sb.AppendLine("on host : " + pair.Key + " missing PHP version : " + pair.Value);
                        }
                        MessageBox.Show(sb.ToString(), ZENVOFEN.Properties.Resources.ControlPanel_MissingPHPversionCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            });
        }

        /// <summary>
        /// Warns about hosts whose document root is missing (network paths are not checked);
        /// false when there is one.
        /// </summary>
        private bool CheckVirtualHostsFolders()
        {
            // A network path is never tested, so it is never reported missing. A null or empty
            // document root fails Directory.Exists and is reported with the "folder missing" text.
            var missing = VirtualHostsHelper.GetFlatVirtualHostList(data.HostsCollection, true)
                .Where(host => !FileManager.IsNetworkPath(host.documentroot) && !Directory.Exists(host.documentroot))
                .Select(host => new Tuple<string, string>(host.servername, host.documentroot)).ToList();

            string message;
            // One missing host gets a short message naming it; two or more get a header line plus
            // one line per host.
            if (missing.Count == 0)
            {
                return true;
            }
            else if (missing.Count == 1)
            {
                message = string.Format(ZENVOFEN.Properties.Resources.ControlPanel_InvalidDocumentRoot, missing[0].Item1);
            }
            else
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine(ZENVOFEN.Properties.Resources.ControlPanel_InvalidDocumentRootHosts);
                foreach (var item in missing)
                {
                    sb.AppendLine(item.Item2 != null
                        ? string.Format(ZENVOFEN.Properties.Resources.ControlPanel_InvalidDocumentRootHostsFolder, item.Item1, item.Item2)
                        : string.Format(ZENVOFEN.Properties.Resources.ControlPanel_InvalidDocumentRootHostsFolderMissing, item.Item1));
                }
                message = sb.ToString();
            }

            log.Add2Log("E", message);
            // Invoke puts the message box on the UI thread, so the check can be called from
            // another thread.
            Dispatcher.Invoke(() => MessageBox.Show(System.Windows.Application.Current.MainWindow, message, ZENVOFEN.Properties.Resources.ControlPanel_InvalidDocumentRootCaption, MessageBoxButton.OK, MessageBoxImage.Hand));
            return false;
        }

        #endregion

        #region "services"

        /// <summary>
        /// Starts the service only when its status text equals the stopped constant, and returns
        /// true right after issuing Start, without waiting. A running service returns false. An
        /// unknown service makes ServiceController throw, which is caught and also gives false.
        /// </summary>
        protected bool ServiceRun(string serviceName)
        {
            try
            {
                ServiceController sc = new ServiceController();
                sc.ServiceName = serviceName;

                if (sc.Status.ToString() == Constants.serviceStatusStopped)
                {
                    sc.Start();
                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Like the overload above, but it waits for Running before calling request. WaitForStatus
        /// without a timeout blocks the calling thread until that status is reached. A null request
        /// throws after the service has started, and the method then returns false.
        /// </summary>
        protected bool ServiceRun(string serviceName, ServiceHelper.HandleRequest request)
        {
            try
            {
                ServiceController sc = new ServiceController();
                sc.ServiceName = serviceName;

                if (sc.Status.ToString() == Constants.serviceStatusStopped)
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running);
                    request();
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        #endregion
    }
}
