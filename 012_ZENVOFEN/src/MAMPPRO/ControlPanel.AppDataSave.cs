/*
 * Handles the control panel's save and housekeeping actions: writing edited settings and virtual
 * hosts back to the database, deleting a removed host with its dependent rows, opening log
 * viewers, launching the extras installer, and reacting to port-check results by starting services
 * or reporting the blocked port. The window's shared `data` object is both the source of values to
 * persist and the carrier of state handed to child dialogs such as the extras installer.
 * `SaveAppData` first runs `CheckCurrentModelData`, which wraps `CheckHostsCollection`; nothing is
 * written unless that returns true. Work that may finish off the UI thread is marshalled back
 * through `Dispatcher.Invoke` or a task continuation on the UI synchronization context. Several
 * static helpers walk the WPF visual or logical tree to find rows and check validation errors.
 */
using MAMPCore;
using MAMPCore.Exceptions;
using MAMPCore.Helpers;
using MAMPCore.Interfaces;
using MAMPCore.Model;
using MAMPCore.Model.Helpers;
using MAMPCore.Settings;
using MAMPCore.Utility;
using MAMPPRO.Commands;
using MAMPPRO.Exceptions;
using MAMPPRO.Model;
using MAMPPRO.PraseControlPanel;
using MAMPPRO.Properties;
using MAMPPRO.Utility;
using MAMPPRO.Windows;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MAMPPRO
{
	/// <summary>
	/// Interaction logic for ControlPanel.xaml
	/// </summary>
	public partial class ControlPanel : WindowBase
	{
		/// <summary>
		/// Deletes a removed virtual host from the database and then from the bound hosts
		/// collection. A host whose id is 0 was never saved, so only the in-memory entry is
		/// removed. The cast throws if `sender` is not a `VirtualHosts`.
		/// </summary>
		private void SavingChangesAfterRemovingVirtualHost(object sender)
		{
			VirtualHosts host = (VirtualHosts)sender;
			if (host != null)
			{
				if (host.id != 0)
				{

					using (Model.Model model = new Model.Model())
					{
						// Aliases and installed packages are removed before the host row, all in
						// one context, and saved together. `Single` throws if any child id is not
						// in the database, and then nothing is saved.
						foreach (var alias in host.VirtualHostServerAliases)
						{
							var alias2Remove = model.VirtualHostServerAliases.Single(a => a.id == alias.id);
							model.VirtualHostServerAliases.Remove(alias2Remove);
						}

						foreach (var pack in host.installedPackages)
						{
							var packRemove = model.installedPackages.Single(a => a.id == pack.id);
							model.installedPackages.Remove(packRemove);
						}

						var host2Remove = model.VirtualHostsData.Single(b => b.id == host.id);
						model.VirtualHostsData.Remove(host2Remove);
						WindowBase.SaveContext(model, data);
					}
				}
				// The collection is changed through the dispatcher so the UI-bound list is touched
				// on its own thread, whichever thread this runs on.
				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					data.HostsCollection.Remove(host);
				}));
			}
		}

		private void SwitchQuitApp(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void restartforce_Click(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Resolves the PHP error log path and opens it in a viewer, or warns if the file is
		/// missing.
		/// </summary>
		private void PHPLogOpen_Click(object sender, RoutedEventArgs e) //open logfileS
		{
			string filename = data.logfilesPHP;
			filename = FileManager.ChangeSlashToBackSlash(filename);
			// A relative path is appended to the base path by plain concatenation with no
			// separator added, so "C:\base\" plus "logs\php_error.log" gives
			// "C:\base\logs\php_error.log".
			if (!Path.IsPathRooted(filename))
			{
				StringBuilder strokeStr = new StringBuilder();
				strokeStr.Append(Settings.GetBaseMampPath());
				strokeStr.Append(filename);
				filename = strokeStr.ToString();
			}

			ct.Add2Log("<I>", "UI Opening PHP Error log file:" + filename);
			try
			{
				// The viewer is built before the existence check, but it is shown only when the
				// file exists.
				TextViewer logfileOpen = new TextViewer(Properties.Resources.ControlPanel_logfileTitle, filename);
				if (FileManager.FileExists(filename)==false)
				{
					ct.Add2Log("<E>", "UI Opening PHP Error log file:" + filename +" - file does not exist");
					MessageBox.Show(String.Format(Properties.Resources.ControlPanel_Logfilenotavail,Constants.php_app), Properties.Resources.ControlPanel_logfileTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}else
				{

					logfileOpen.Show();
				}
			}
			catch (Exception)
			{
				// Unable to open file, may be locked by System
			}

		}

		/// <summary>
		/// Passes the selected package to the extras installer in remove mode. The three `data`
		/// fields must be set before the installer is built, because it receives `data` and reads
		/// them from there.
		/// </summary>
		private void removeInstalledPackage_Click(object sender, RoutedEventArgs e)
		{
			if (lstInstalledPackages.SelectedItem != null)
			{
				data.singleSelectionPackage = (PackageInstalled)lstInstalledPackages.SelectedItem;
				data.actionInstaller = MAMPPRO.Model.EnumExtrasAction.RemovePackage;
				data.hostToBeInstalled = WindowBase.selectedVirtualHostData;
				ExtrasInstaller packageInstaller = new ExtrasInstaller(data);
				packageInstaller.ShowDialog();
			}
			else
			{
				MessageBox.Show(Properties.Resources.ControlPanel_SelectExtrasMessage, Properties.Resources.ControlPanel_SelectExtrasTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}

		}

		/// <summary>
		/// Does the same as the PHP log handler, but for the DNS service log file.
		/// </summary>
		private void dnsservicelogOpen_Click(object sender, RoutedEventArgs e) //open logfileS
		{
			string filename = data.dnsservicelogfile;
			filename = FileManager.ChangeSlashToBackSlash(filename);
			if (!Path.IsPathRooted(filename))
			{
				StringBuilder strokeStr = new StringBuilder();
				strokeStr.Append(Settings.GetBaseMampPath());
				strokeStr.Append(filename);
				filename = strokeStr.ToString();
			}

			ct.Add2Log("<I>", "UI Opening log file:" + filename);
			try
			{
				TextViewer logfileOpen = new TextViewer(Properties.Resources.ControlPanel_logfileTitle, filename);
				if (FileManager.FileExists(filename)==false)
				{
					ct.Add2Log("<E>", "UI Opening log file:" + filename + " - file does not exist");
					MessageBox.Show(String.Format(Properties.Resources.ControlPanel_Logfilenotavail,Constants.APP_SMTP), Properties.Resources.ControlPanel_logfileTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}
				else
				{
					logfileOpen.Show();
				}
			}
			catch (Exception)
			{
				// Unable to open file, may be locked by System
			}
		}

		private void addNewPackage_Click(object sender, RoutedEventArgs e)
		{
			if(ServiceHelper.IsServiceActive(Constants.apacheservicename) && ServiceHelper.IsServiceActive(Constants.mysqlservicename) == false)
			{
			}
			//Check for errors
			if (data.MyErrors.Count > 0)
			{
				MessageBox.Show(Properties.Resources.ControlPanel_CorrectErrors, Properties.Resources.ControlPanel_CorrectErrorsCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			else
			{
				//Extras
				if (dgHosts.SelectedItem != null)
				{
					VirtualHosts vh = dgHosts.SelectedItem as VirtualHosts;
					// Id 0 means the host is not yet saved, so packages cannot be attached to it
					// until changes are applied.
					if (vh.id != 0)
					{
						data.actionInstaller = MAMPPRO.Model.EnumExtrasAction.AddPackage;
						data.hostToBeInstalled = WindowBase.selectedVirtualHostData;
						// A null single selection marks add mode, unlike removal, which passes the
						// chosen package.
						data.singleSelectionPackage = null;
						ExtrasInstaller packageInstaller = new ExtrasInstaller(data);
						packageInstaller.Title = Properties.Resources.ExtrasIntall_Extras;
						packageInstaller.ShowDialog();
					}
					else
					{
						MessageBox.Show(Properties.Resources.ControlPanel_applychanges,
							Properties.Resources.ControlPanel_Savechanges,
							MessageBoxButton.OK, MessageBoxImage.Exclamation);
						return;
					}
				}
			}

		}

		private void lstApacheModules_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		private void phpmode0_Click(object sender, RoutedEventArgs e)
		{

		}

		private void phpmode1_Click(object sender, RoutedEventArgs e)
		{

		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{


		}
		private void MenuItem_Click_1(object sender, RoutedEventArgs e)
		{
			OpenDocumentOnSystem("http://docs.webstack.example/en/documentation");
		}

		/// <summary>
		/// Click even on info
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			About b = new About();
			b.ShowDialog();
		}

		/// <summary>
		/// Starts the services once every port check has passed. The static exception handler is
		/// set before the manager starts, so startup errors reach `ShowStartServicesExceptions`.
		/// `finishedrequest` is passed as the completion callback.
		/// </summary>
		protected void PortChecksOK()
		{
			ShowLoadingIndicatorUI();
			SimpleLogger.Add2LogDirectly("Port checks OK.");
			ct.Add2Log("I", "Port checks OK.");
			// In combined mode the manager also gets a web server object built for Apache on the
			// configured port, plus the all-users database folder. In standalone mode both are
			// passed as null.
			if (data.ServiceProcessType == (int)SettingsAppOptions.ServiceProcessType.ApacheNginxtogheter)
			{
				ServicesStartManager.exceptionHandler = ShowStartServicesExceptions;

				bool isDNSRequested = Settings.IsDNSServiceNeeded();
				IWebServer selectedWebServer = ParserMAMPConfFiles.ChooseWebServerCustom("apache", data.apacheport, null);
				string dbFolder = Settings.GetAllUsersDBFolder();

				ServicesStartManager manager = new ServicesStartManager(finishedrequest, isDNSRequested, null, false, data.IsSMTPEnabled, (int)SettingsAppOptions.ServiceProcessType.ApacheNginxtogheter, selectedWebServer, dbFolder);
				manager.StartServices();
			}
			else
			{
				ServicesStartManager.exceptionHandler = ShowStartServicesExceptions;

				bool isDNSRequested = Settings.IsDNSServiceNeeded();
				ServicesStartManager manager  = new ServicesStartManager(finishedrequest, isDNSRequested, null, false, data.IsSMTPEnabled, (int)SettingsAppOptions.ServiceProcessType.ApacheAndNginxAlone, null, null);
				manager.StartServices();
			}
		}

		/// <summary>
		/// Reports the application and port that blocked startup, then calls `finishedrequest` so
		/// the caller can leave its waiting state.
		/// </summary>
		private void PortChecksFailed(string app, int port)
		{
			ct.Add2Log("I", String.Format("Port check failed. app: {0} port: {1}", app, port));
			Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				string message = string.Empty;
				// The text comparison amounts to checking `port == 80`. Only that port gets the
				// extra paragraph appended.
				if (port.ToString().Trim() == "80")
				{
					message = String.Format(Properties.Resources.ControlPanel_MAMPPROcouldnotstartserviceVer2, app, port.ToString()) + " " + Properties.Resources.ControlPanel_MAMPPROcouldnotstartserviceVer2Additional;
				}else
				{
					message = String.Format(Properties.Resources.ControlPanel_MAMPPROcouldnotstartserviceVer2, app, port.ToString());
				}
				MessageBox.Show(message, "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				if (finishedrequest != null)
				{
					finishedrequest();
				}
			}));
		}

		/// <summary>
		/// Depth-first, pre-order search: each child is tested before its own subtree, so the first
		/// match in document order wins. Returns null for a null root or when there is no match.
		/// </summary>
		public static T GetFirstVisualChild<T>(DependencyObject depObj) where T : DependencyObject
		{
			if (depObj != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
					if (child != null && child is T) return (T)child;
					T childItem = GetFirstVisualChild<T>(child);
					if (childItem != null) return childItem;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds up `ActualHeight` for the direct children that are both `T` and `DataGridRow`. It
		/// does not recurse. The sum starts at -1, so two rows of 20 give 39, and no matching rows
		/// give -1.
		/// </summary>
		public static Double GetHeightForAllChildren<T>(DependencyObject depObj) where T : DependencyObject
		{
			double height = -1;
			if (depObj != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
					if (child != null && child is T)
					{
						DataGridRow row = child as DataGridRow;
						if (row != null)
						{
							height = height + row.ActualHeight;
						}
					}
				}
			}
			return height;
		}

		/// <summary>
		/// Returns false as soon as any generated row container in `dgHosts` has a validation
		/// error. Otherwise it requires `obj` and all its logical descendants to be error-free.
		/// Each recursive call repeats the grid-wide row check.
		/// </summary>
		private bool IsValid(DependencyObject obj)
		{
			// The dependency object is valid if it has no errors and all
			// of its children (that are dependency objects) are error-free.
			var ers = from i in dgHosts.ItemsSource.Cast<object>()
					  from c in new[] { dgHosts.ItemContainerGenerator.ContainerFromItem(i) }.Where(c => c != null)
					  where Validation.GetHasError(c)
					  select true;

			// Rows whose container has not been generated, for example rows scrolled out of a
			// virtualized grid, yield null and are skipped by the `Where`.
			if (ers.Any(x => x == true))
			{
				return false;
			}
			else
			{
				return !Validation.GetHasError(obj) &&
								LogicalTreeHelper.GetChildren(obj)
								.OfType<DependencyObject>()
								.All(IsValid);
			}
		}

		/// <summary>
		/// `lastChild` is overwritten on every pass, so only the final child decides the result. It
		/// is either that child, if it is `T`, or the last match inside its subtree. Earlier
		/// matches are discarded, and the result is null if the final branch has none.
		/// </summary>
		public T GetLastVisualChildRow<T>(Visual parent) where T : Visual
		{
			T lastChild = null;
			int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

			for (int i = 0; i < childrenCount; i++)
			{
				var v = (Visual)VisualTreeHelper.GetChild(parent, i);
				lastChild = v as T;
				if (lastChild == null)
				{
					try
					{

						// Errors while walking a child's subtree are swallowed, leaving
						// `lastChild` null for that child.
						lastChild = GetLastVisualChildRow<T>(v);
					}
					catch (Exception)
					{
					}
				}
			}
			return lastChild;
		}

		/// <summary>
		/// Checks validation over the logical tree only, without the grid row check that `IsValid`
		/// adds.
		/// </summary>
		private bool IsValidaw(DependencyObject obj)
		{
			// The dependency object is valid if it has no errors and all
			// of its children (that are dependency objects) are error-free.
			return !Validation.GetHasError(obj) &&
			LogicalTreeHelper.GetChildren(obj)
			.OfType<DependencyObject>()
			.All(IsValidaw);
		}
		void GetCommResult(string s)
		{
		}
		void GetCommError(Exception ex)
		{

		}

		/// <summary>
		/// Rewrites the PHP configuration for the latest 5.4 version. Stripping "php" from the
		/// stored value gives the bare version, so "php5.4.45" becomes "5.4.45". Any failure is
		/// ignored silently.
		/// </summary>
		private void DNSData_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var phpVersion = PHPSettings.GetLatest54PHPVersion();
				Configurator conf = new Configurator(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(),true);
				string versionOnly = phpVersion.Value.Replace("php", string.Empty);
				conf.UpdatePHPConfigFileForSinglePHPVersion(Constants.APP_PHP, versionOnly, phpVersion, phpVersion.Value);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Queries the local service over a named pipe for its permission state, a JSON string. It
		/// is deserialized into `PermissionPathData` and shown as one "path : rights" line per
		/// entry.
		/// </summary>
		private void UseForNamedPipes()
		{
			try
			{
				var myFactory2 = new ChannelFactory<IMAMPPROServiceState>(
						new NetNamedPipeBinding(),
						new EndpointAddress("net.pipe://localhost/PipeMAMPPROService"));

				IMAMPPROServiceState proxy = myFactory2.CreateChannel();
				string permissionResultRaw = proxy.GetStateAsString();
				var result = JsonConvert.DeserializeObject<PermissionPathData>(permissionResultRaw);
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("List of all rights for selected path:");
				foreach (var path in result.allpaths)
				{
					sb.AppendLine(path.path +" : "+path.rights.ToString());
				}
				MessageBox.Show(sb.ToString(),"Permissions",MessageBoxButton.OK,MessageBoxImage.Exclamation);
			}
			catch (Exception)
			{
				MessageBox.Show("MAMP PRO could not read permission state. Check if servers are started and try again to read permission state.", "Permissions", MessageBoxButton.OK, MessageBoxImage.Exclamation);

			}
		}

		/// <summary>
		/// Runs the Visual C++ runtime check on a background task and logs the findings there. The
		/// message boxes are raised in a continuation on the synchronization context captured here,
		/// so this should be called from the UI thread.
		/// </summary>
		private void CheckVisualCPPRuntimes()
		{
			ct.Add2Log("I","Starting checking VC rutime versions.");
			Task<CheckVisualCppRuntimes> t = Task<CheckVisualCppRuntimes>.Factory.StartNew(() =>
	   {
		   OSDetails msinfoReport = SytemInformation.GetOSDetails();
		   CheckVisualCppRuntimes vcHelper = new CheckVisualCppRuntimes(Settings.GetBaseMampPath(),msinfoReport.VistaOrNewer);
		   if(vcHelper.CheckIfAllRuntimesAreOk())
		   {
			   ct.Add2Log("I", "Executed checking VC versions was success.");
			   ct.Add2Log("I", "VC2008 runtime:" + vcHelper.IsVC2008.ToString());
			   ct.Add2Log("I", "VC2010 runtime:" + vcHelper.IsVC2010.ToString());
			   // The 2012 and 2015 runtimes are logged, and later reported, only on Vista or
			   // newer.
			   if(msinfoReport.VistaOrNewer)
			   {
				   ct.Add2Log("I", "VC2012 runtime:" + vcHelper.IsVC2012.ToString());
				   ct.Add2Log("I", "VC2015 runtime:" + vcHelper.IsVC2015.ToString());
			   }
		   }else
		   {
			   ct.Add2Log("E", "Checking VC versions was not success.");
		   }
		   return vcHelper;
	   });

			t.ContinueWith((continuation) =>
			{
				// The exception is checked before `Result` is read, because reading `Result` on a
				// faulted task would throw again inside the continuation.
				if (continuation.Exception == null)
				{
					if (continuation.Result != null)
					{
						CheckVisualCppRuntimes vcHelper = continuation.Result;
						// Each missing runtime gets its own message box, so several failures
						// produce several dialogs one after another.
						if (vcHelper.IsSuccess == false)
						{
							ct.Add2Log("E", "VC runtimes tests failed.");
							string message1 = "System has detected corrupted VC version:";
							string message2 = " Please exit application, reinstall VC runtime and run again.";
							if (!vcHelper.IsVC2008)
							{
								string message = message1 + " VC++ 2008." + message2;
								MessageBox.Show(message, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);
							}
							if (!vcHelper.IsVC2010)
							{
								string message = message1 + " VC++ 2010." + message2;
								MessageBox.Show(message, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);
							}
							if(vcHelper.IsVistaOrNewer)
							{
								if (!vcHelper.IsVC2012)
								{
									string message = message1 + " VC++ 2012." + message2;
									MessageBox.Show(message, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);
								}
								if (!vcHelper.IsVC2015)
								{
									string message = message1 + " VC++ 2015." + message2;
									MessageBox.Show(message, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);
								}
							}
						}else
						{
							ct.Add2Log("I", "VC runtimes tests were executed.");
						}
					}else
					{
						ct.Add2Log("E", "VC runtimes tests produced null as result.");
					}
				}else
				{
					ct.Add2Log("E", "VC runtimes tests failed with Exception:" + FileManager.GetAllMessagesFromExceptionAndInnerException(continuation.Exception));
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		

		/// <summary>
		/// Validates hosts, copies every edited setting from `data` onto each `AppSettingsData`
		/// row, saves, then saves the virtual hosts. It returns false only when validation stops
		/// the save.
		/// </summary>
		private bool SaveAppData()
		{
			if (!CheckCurrentModelData())
			{
				return false;
			}

			using (Model.Model context = new MAMPPRO.Model.Model())
			{

			   var cmdPorts = (from a in context.AppSettingsData
				   select a);

			   // Every row in the settings table gets the same values, even if more than one row
			   // exists.
			   foreach(var port in cmdPorts)
			   {
				   port.apacheport = data.apacheport;
				   
				   port.mysqlport = data.mysqlport;
				   port.mysqlpassword = data.mysqlpassword;
				   port.sslport = data.sslport;
				   port.smtpRelayPort = data.smtpRelayPort;
				   port.DocumentRoot = data.DocumentRoot;
				   port.SystemStartApacheMySQL = data.SystemStartApacheMySQL;
				   port.StartWhenMAMPStart = data.StartWhenMAMPStart;
				   port.StopWhenMAMPStop = data.StopWhenMAMPStop;
				   port.OpenStartPageOnMAMPStart = data.OpenStartPageOnMAMPStart;
				   port.ClearLogsOnStartup = data.ClearLogsOnStartup;
				   port.TrayStartOnSystemStart = data.TrayStartOnSystemStart;
				   port.logfilesdir = data.logfilesdir;
				   port.StartPageForMAMP = data.StartPageForMAMP;
				   port.DynDNSUserName = data.DynDNSUserName;
				   port.DynDnsPassword = data.DynDnsPassword;
				   port.EasyDynDnsUsername = data.EasyDynDnsUsername;
				   port.EasyDynDnsPassword = data.EasyDynDnsPassword;
				   port.NoIpUsername = data.NoIpUsername;
				   port.NoIpPassword = data.NoIpPassword;
				   port.DnsOMaticUsername = data.DnsOMaticUsername;
				   port.DnsOMaticPassword = data.DnsOMaticPassword;
				   port.servername = data.servername;
				   port.serveradmin = data.serveradmin;
				   port.PHPCacheID = data.PhpCacheSelected;
				   port.PHPVersionID = data.PhpVersionSelected;
				   port.IsFCGIModeEnabled = data.IsFCGIModeEnabled;
				   port.localmysqlonly = data.localmysqlonly;
				   port.PhpErrorLog_startuperrors = data.PhpErrorLog_startuperrors;
				   port.logfilesPHP = data.logfilesPHP;
				   port.PHPAllErrorsAndWarnings = data.PHPAllErrorsAndWarnings;
				   port.PHPDispalyErrors = data.PHPDispalyErrors;
				   port.PHPDispalyNoticies = data.PHPDispalyNoticies;
				   port.PHPDispalyOther = data.PHPDispalyOther;
				   port.PHPDispalyWarnings = data.PHPDispalyWarnings;
				   port.PHPDisplayTo = data.PHPDisplayTo;
				   port.PHPEnterOther = data.PHPEnterOther;
				   port.PHPLogTo = data.PHPLogTo;
				   port.smtpdomain = data.smtpdomain;
				   port.smtpport = data.smtpport;
				   port.smtpauthentication = data.authenticationsmtp;
				   port.smtpusername = data.usernamesmtp;
				   port.smtppassword = data.passwordsmtp;
				   port.smtpssl = data.sslsmtp;
				   port.smtplogfile = data.smtplogfile;
				   port.AskToUpdate = data.AskToUpdate;
				   port.IsXDebugEnabled = data.IsXDebugEnabled;
				   port.InvalidDocumentRoot = data.InvalidDocumentRoot;
				   port.InvalidIPAddress = data.InvalidIPAddress;
				   port.IgnoreMAMPServers = data.IgnoreMAMPServers;
				   port.mysqlerrorloglocation = data.mysqlerrorloglocation;
				   port.dnsservicelogfile = data.dnsservicelogfile;
				   port.DnsStartType = data.DnsStartType;
				   port.DnsUpdateInterval = data.DnsUpdateInterval;
				   // `mysqlpassword` is set twice. This later assignment from `appDataSettings` is
				   // the value that is stored.
				   port.mysqlpassword = appDataSettings.mysqlpassword;
				   port.phpversion = data.PhpVersionSelectedText;
				   port.phpcache = data.PhpCacheSelectedText;
				   port.WarningTemplateEdit = data.WarningTemplateEdit;
				   port.ServiceRunId = data.ServiceRunId;
				   port.IsSysPathEnabled = data.IsSysPathEnabled;
				   port.ServiceProcessType = data.ServiceProcessType;
				   port.IsSMTPEnabled = data.IsSMTPEnabled;
				   port.ActivateApache = data.ActivateApache;
				   port.ActivateNginx = data.ActivateNginx;
				   port.ActivateMySQL = data.ActivateMySQL;
				   port.ActivateDynDNS = data.ActivateDynDNS;
				   foreach (var mod in data.ApacheModulesList)
				   {
					   // `Single` throws if a module in the UI list has no matching id in the
					   // row's module list, which aborts the save before `SaveContext`.
					   ApacheModule changeMOd = port.ApacheModuleList.Single(b => b.id == mod.id);
					   changeMOd.IsEnabled = mod.IsEnabled;
				   }
			   }
			    SaveContext(context, data);
			}
			// Virtual hosts are saved in a separate step after the settings context has been saved
			// and disposed.
			SaveVirtualHosts();
			return true;
		}

		/// <summary>
		/// Returns true when the hosts pass validation, or when an `ArgumentException` occurs and
		/// the user chooses Yes to continue anyway. Any other exception shows an OK-only message
		/// and returns false.
		/// </summary>
		private bool CheckCurrentModelData()
		{
			try
			{
				CheckHostsCollection();

			}
			catch (ArgumentException aex)
			{
				ct.Add2Log("E", "Error in hosts collection: " + aex.Message.ToString());

				if (MessageBox.Show(aex.Message.ToString(), Properties.Resources.ControlPanel_ConfigurationErrorMessage, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
				{
					ct.Add2Log("E", "User has cancelled further action");
					return false;
				}
				ct.Add2Log("I", "User has continued after hosts error validation.");


			}
			catch (Exception exgen)
			{
				ct.Add2Log("E", "Error in hosts collection: " + exgen.Message.ToString());
				MessageBox.Show(exgen.Message.ToString(), Properties.Resources.ControlPanel_ConfigurationErrorMessage, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				ct.Add2Log("E", "User has cancelled further action");
				return false;
			}
			return true;
		}

		private void CheckHostsCollection()
		{

			// Stops at the first failing host. For each host, the order is certificate file, then
			// key file, then IP address. The exceptions raised here are plain `Exception`, so in
			// `CheckCurrentModelData` they always cancel the save.
			foreach (var host in data.HostsCollection)
			{
				if (host.sslenabled)
				{
					if (FileManager.FileExists(host.certificatefilename) == false)
					{
						throw new Exception(String.Format(Properties.Resources.ControlPanel_Certificatefiledoesnotexist, host.certificatefilename, host.servername));

					}
					if (FileManager.FileExists(host.certificatekeyfilename) == false)
					{
						throw new Exception(String.Format(Properties.Resources.ControlPanel_CertificateKeyfiledoesnotexist, host.certificatekeyfilename, host.servername));
					}
				}

				// Check if IP address is really pointing to one of the local network cards
				if (!data.InvalidIPAddress && !String.IsNullOrWhiteSpace(host.hostname))
				{
					List<string> ipAddresses = NetworkHelper.GetInterNetworkIPAddress();
					if (!ipAddresses.Contains(host.hostname))
					{

						throw new Exception(String.Format(Properties.Resources.ControlPanel_Enteredhostnameisnotvalid, host.hostname, host.servername));
					}
				}
			}

		}

	}
}
