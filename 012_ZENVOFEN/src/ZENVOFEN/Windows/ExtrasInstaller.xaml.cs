/*
 * Runs a WPF window that installs a web app package, called an extra, into a virtual host, or
 * removes extras and whole hosts, picking the flow from data.actionInstaller once content renders.
 * Installing fetches the package list, the installer zip and the package manifest from one
 * repository server, builds a form from the manifest, gets the package file by download or from
 * cache, checks its hash, runs the PHP installer and saves the result. Removal unpacks the same
 * zip into each host and runs the PHP uninstaller for one extra at a time, each completion
 * callback starting the next. Callbacks arrive off the UI thread, so UI work goes through the
 * dispatcher.
 */
using static MAMPCore.Utility.ServiceHelper;
using System;
using System.IO;
using System.Windows;
using System.Threading;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

using MAMPCore.Utility;
using MAMPCore.Model;
using Infrastructure.Services;

using System.Net;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MAMPCore;
using System.Diagnostics;


using MessageBox = System.Windows.MessageBox;
using Binding = System.Windows.Data.Binding;
using Label = System.Windows.Controls.Label;
using Visual = System.Windows.Media.Visual;
using WebHelper = ZENVOFEN.Helper.WebHelper;
using Properties = ZENVOFEN.Properties;
using AutoMapper;
using Prism.Events;
using KellermanSoftware.CompareNetObjects;
using MAMPCore.Settings;
using System.Windows.Controls;

using ZENVOFEN.Model;
using ZENVOFEN.Utility;
using ZENVOFEN.UserControls;
using System.Windows.Controls.Primitives;
using ZENVOFEN.Helper;
using Infrastructure.Aggregators;

namespace ZENVOFEN.Windows
{
	/// <summary>
	/// Called after an extra's removal with the host, the removed extra and whether its database
	/// is deleted too.
	/// </summary>
	public delegate void HandleChangesAfterRemovingHostDatabase(VirtualHosts host, PackageInstalled package, bool deleteDatabase);

	public partial class ExtrasInstaller : WindowBase
	{
		#region Properties
		/// <summary>
		/// Shared model for the window and also its DataContext; host, port, password, collection
		/// and mode state are read from it and written back to it by every flow.
		/// </summary>
		private IModel data;

		//Uninstall params
		private bool optionUnistallDeleteAllFiles = false;
		/// <summary>
		/// These option flags are copied from the checkboxes only when the user confirms a removal,
		/// and are later read by the uninstaller config, the host cleanup in TakeNextExtraToRemove
		/// and the remove-all callback.
		/// </summary>
		private bool optionUnistallDeleteDatabase = false;
		private bool optionRemoveMappedDatabases = false;
		private bool optionRemoveCloud = false;
		private bool optionRemoveSnapshots = false;


		/// <summary>
		/// Local path of the downloaded installer zip; it is set before each DoDownload and checked
		/// for existence in the completion handlers, which unpack it into a host's document root.
		/// </summary>
		string mampinstallerfile { get; set; }
		MAMPInstaller mampinstall { get; set; }
		/// <summary>
		/// Package chosen in the list; later steps read it for the manifest path, package file URL,
		/// hash check, suggested database name and saved icon, so it must stay set across the whole
		/// install chain.
		/// </summary>
		SinglePackage packageToBeInstalled { get; set; }
		/// <summary>
		/// Copy of the package file inside the host's installer folder; the hash is checked on this
		/// copy before the PHP installer runs.
		/// </summary>
		string mampinstallerpackagefilename { get; set; }
		/// <summary>
		/// Cache copy of the package file under the MAMP cache path, named after the last part of
		/// the package URL; downloads land here first and are then copied to the installer folder.
		/// </summary>
		string mampextrasfile { get; set; }
		/// <summary>
		/// Repository base URL picked by addNewExtra or its fallback; installer, icon, manifest and
		/// package URLs in the install flow are all built from it, so they come from the same
		/// server.
		/// </summary>
		string repositoryServer;

		/// <summary>
		/// Manifest of the package being installed, set by CompletedJSONPackage; its name and
		/// version are stored on the installed package record and its name decides the site path
		/// default.
		/// </summary>
		PackageManifest allRepoPackages { get; set; }

		

		#endregion

		/// <summary>
		/// Form values captured when installation starts; GetMampExtrasDictinoaryItem reads them
		/// while saving, so they must be captured before SavePackageInstalledData runs.
		/// </summary>
		IDictionary<string, String> mampExtrasDictionary { get; set; }

		/// <summary>
		/// Manifest URL of the package, stored on the installed record as manifestUrlString.
		/// </summary>
		string strPackageUrl { get; set; }

		/// <summary>
		/// Step run after the installer zip is handled: ContinueWithInstallingExtra for install,
		/// TakeNextExtraToRemove for a single host, TakeNextExtraToRemoveForAll for remove-all,
		/// null for a single extra removal.
		/// </summary>
		HandleRequest handlerAfterMampInstallerDownloaded;

		/// <summary>
		/// Extras of the single host being removed, consumed one per uninstaller run by
		/// TakeNextExtraToRemove.
		/// </summary>
		Queue<PackageInstalled> hostExtras = new Queue<PackageInstalled>();
		Queue<VirtualHosts> queHostsRemoved = new Queue<VirtualHosts>();
		/// <summary>
		/// Host and extra pairs for the remove-all flow, built after the option scan in
		/// RemoveMultipleHosts and drained one pair per run by RemoveSingleExtraLoop.
		/// </summary>
		Queue<HostPackagesBundle> queHostsAndPackagesForRemoval = new Queue<HostPackagesBundle>();

		bool SavingRequestAllowed { get; set; }

		public MAMPInstaller mampuninstall { get; set; }

		IEventAggregator eventAggregator { get; set; }
		/// <summary>
		/// Set only by the host-removal cancel button; it is public so code outside the window can
		/// tell a cancelled window from one that ran.
		/// </summary>
		public bool IsCancelled { get; set; }

		/// <summary>
		/// Called by RemovePackageForVirtualHost after an extra is removed with the delete-database
		/// option; when it is null the call is skipped.
		/// </summary>
		public HandleChangesAfterRemovingHostDatabase delegateForSavingAfterRemovingDatabase { get; set; }

		/// <summary>
		/// Suffix for the PHP ini written for installer runs, so the ini path becomes the conf
		/// folder plus "php", the version number, this suffix and ".ini".
		/// </summary>
		String inisuffix = "-instl";

		/// <summary>
		/// Chooses the test-extras repository list URL in addNewExtra.
		/// </summary>
		bool testExtras { get; set; }

		/// <summary>
		/// Filled by a background task started in the constructor, so it reads false until that
		/// check returns.
		/// </summary>
		bool IsWindowsDefenderRunning { get; set; }

		/// <summary>
		/// Times the package download for the remaining-time label; it is restarted when the
		/// package download begins and on every installer zip progress event.
		/// </summary>
		Stopwatch sw = new Stopwatch();

		/// <summary>
		/// Its monitoring is paused before a PHP install run and switched back on when that run
		/// reports back.
		/// </summary>
		MySQLDatabaseQueueWatcher mysqlWatcher;

		/// <summary>
		/// Optional callback that suggests a database name from the server name and the lowercased
		/// package name, used when the form is built.
		/// </summary>
		NetworkHelper.HandleGenerateDatabaseName GenerateDBName { get; set; }

		NetworkHelper.HandleCheckDatabase CheckDBName { get; set; }

		FileDownloader _download;

		/// <summary>
		/// Created on first read, so reading download never yields null; each request replaces it
		/// with a new FileDownloader and the Closing handler cancels whichever one is current.
		/// </summary>
		FileDownloader download
		{
			get
			{
				if (_download == null)
				{
					_download = new FileDownloader();
				}
				return _download;
			}
			set
			{
				_download = value;
			}
		}

		/// <summary>
		/// Total package size from the size request, kept for the remaining-time estimate in
		/// Progresspackage.
		/// </summary>
		long bytesToDownload;
		int previouspercent;
		long bytesCompleted;

		/// <summary>
		/// Binds the model as DataContext and stores the collaborators; the Windows Defender check
		/// runs on a pool task, so the constructor returns without waiting for it.
		/// </summary>
		public ExtrasInstaller(IModel dataArg, IEventAggregator eventAggregator, bool testExtras, MySQLDatabaseQueueWatcher mysqlWatcher, NetworkHelper.HandleGenerateDatabaseName GenerateDBName, NetworkHelper.HandleCheckDatabase CheckDBName)
		{
			
			InitializeComponent();

			data = dataArg;
			DataContext = data;

			IsCancelled = false;

			this.eventAggregator = eventAggregator;
			this.testExtras = testExtras;
			this.mysqlWatcher = mysqlWatcher;

			this.GenerateDBName = GenerateDBName;
			this.CheckDBName = CheckDBName;

			Task.Factory.StartNew(() =>
			 {
				 AVTests tests = new AVTests();
				 IsWindowsDefenderRunning = tests.IsWindowsDefenderRunning();
			 });
		}

		#region Installer

		/// <summary>
		/// Starts the install flow by requesting the package list for this build's version from a
		/// randomly picked repository server. Success goes to CompletedJSONRepository; failure
		/// retries once with Constants.versionFallbackTo in
		/// NotCompletedJSONRepositoryTryFallbackVersion.
		/// </summary>
		private void addNewExtra()
		{
			log.Add2Log("I", "Adding package to virtual host.");

			//Get new version of MAMPUninstaller app
			download = new FileDownloader();

			repositoryServer = string.Format(Constants.mamprepository_server, NetworkHelper.RandomizeMAMPRepositoryServerName());
			string url = repositoryServer + String.Format(Constants.mamprepository_url, FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly()));

			double versionBuild = FileManager.GetMAMPFileVersionAsDouble(Assembly.GetExecutingAssembly());

			string fallback = FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());

			url = repositoryServer + String.Format(Constants.mamprepository_url, fallback);
            // The test flag switches to a separate repository list URL built from the same version
            // string.
            if (testExtras)
			{
				url = repositoryServer + String.Format(Constants.mamprepositoryTestExtras_url, fallback);
			}

			log.Add2Log("I","Url to fetch repository: " + url);

			download.DownloadAsString(url, new FileDownloader.Completedfile(CompletedJSONRepository), new FileDownloader.NotCompleted(NotCompletedJSONRepositoryTryFallbackVersion));
		}

		/// <summary>
		/// Runs once the window content is shown and picks the flow: install fetches the package
		/// list, removeAllHosts scans the hosts to be deleted, removeHost fills the host-removal
		/// options, and any other action shows the options for removing
		/// data.singleSelectionPackage.
		/// </summary>
		protected override void OnContentRendered(EventArgs e)
		{
			
			base.OnContentRendered(e);
			// On close, any current download is cancelled and the selected host's installer folder
			// is deleted, so an aborted flow leaves no unpacked installer in the document root;
			// errors here are swallowed so closing goes on.
			Closing += (arg, ob) =>
			 {
				 if (download != null)
				 {
					 try
					 {
						 download.CancelDownload();
						 if (data.SelectedVirtualHost != null)
						 {
							 FileManager.DeleteDirectory(data.SelectedVirtualHost.documentroot + @"\" + Constants.mampinstaller_app + @"\");
						 }
					 }
					 catch (Exception ee)
					 {
						 ee.Message.ToString();
					 }
				 }

			 };

			if (data.actionInstaller == EnumExtrasAction.install)
			{
				handlerAfterMampInstallerDownloaded = new HandleRequest(ContinueWithInstallingExtra);
				ExtrasChangeLayouts(0);
				addNewExtra();
			}
			else if (data.actionInstaller == EnumExtrasAction.removeAllHosts)
			{
				RemoveMultipleHosts();
			}
			else if (data.actionInstaller == EnumExtrasAction.removeHost)
			{
				if (data.hostToBeInstalled != null)
				{
					handlerAfterMampInstallerDownloaded = new HandleRequest(TakeNextExtraToRemove);
					
					lblRemovingHost.Text = string.Format(Properties.Resources.ExtrasInstall_RemoveHostCaption, data.hostToBeInstalled.servername);
					lblCaptionRemoveDataBasesForHost.Content = string.Format(Properties.Resources.ExtrasInstall_RemoveHostDeleteFilesCaption, data.hostToBeInstalled.servername);

					// Each checkbox starts unchecked and is enabled only when the host has
					// something for it to remove: installed extras for their databases, mapped
					// databases, or a recorded cloud load or save time.
					if (data.hostToBeInstalled.installedPackages.Count() > 0)
					{
						chkRemoveHostDeleteDatabases.IsChecked = false;
						chkRemoveHostDeleteDatabases.IsEnabled = true;
					}
					else
					{
						chkRemoveHostDeleteDatabases.IsChecked = false;
						chkRemoveHostDeleteDatabases.IsEnabled = false;
					}

					chkRemoveMappedDatabases.IsChecked = false;

					if (data.hostToBeInstalled.VirtualHostDatabases.Count() > 0)
					{
						chkRemoveMappedDatabases.IsEnabled = true;
					}
					else
					{
						chkRemoveMappedDatabases.IsEnabled = false;
					}



					chkRemoveCloudData.IsChecked = false;
					if (data.hostToBeInstalled.cloudLastLoadDateTime != null || data.hostToBeInstalled.cloudLastSaveDateTime != null)
					{
						chkRemoveCloudData.IsEnabled = true;
					}
					else
					{
						chkRemoveCloudData.IsEnabled = false;
					}


					// A document root that is a system or special folder must not be deleted, so
					// the delete-all-files option is unchecked and disabled and a warning is
					// logged.
					if (MAMPCore.Utility.FileManager.IsThisSystemOrSpecialFolder(data.hostToBeInstalled.documentroot))
					{
						log.Add2Log("W", string.Format("Host: {0} is using special folder: {1}", data.hostToBeInstalled.servername, data.hostToBeInstalled.documentroot));
						chkRemoveHostDeleteAllFiles.IsChecked = false;
						chkRemoveHostDeleteAllFiles.IsEnabled = false;
					}

					ExtrasChangeLayouts(5);
				}
			}
			else
			{
				// Single extra removal sets no post-download handler, because
				// NextUNInstallPackage_Click downloads with its own Completed callback.
				if (data.singleSelectionPackage != null)
				{
					handlerAfterMampInstallerDownloaded = null;
					lblRemovingExtra.Content = string.Format(Properties.Resources.ExtrasInstall_RemoveExtraCaption, data.singleSelectionPackage.packagename, data.hostToBeInstalled.servername);

					lblRemoveDatabaseDesc.Text = string.Format(Properties.Resources.ExtrasInstall_RemoveExtraDeleteDatabaseDesc, data.singleSelectionPackage.packagename);
					lblRemoveFilesDesc.Text = string.Format(Properties.Resources.ExtrasInstall_RemoveExtraRemoveFilesDesc, data.singleSelectionPackage.packagename);

					ExtrasChangeLayouts(4);
				}

			}
		}

		/// <summary>
		/// Prepares removal of every host in data.HostsToBeDeleted: the progress layout shows while
		/// a pool task checks what the hosts hold, a UI continuation then sets the checkboxes, and
		/// a second UI continuation fills the host and extra queue and switches to the options
		/// layout.
		/// </summary>
		private void RemoveMultipleHosts()
		{
			ExtrasChangeLayouts(2);

			// Flags set on the pool thread and read in the continuation; the continuation only
			// starts after the scan finishes, so it sees the final values.
			bool removePackages = false;
			bool removeDatabases = false;
			bool removeCloud = false;
			bool removeAllFilesDisabled = false;
			bool removesnapshots = false;

			

			// One host gets its name in both captions; more hosts get generic text.
			if (data.HostsToBeDeleted.Count == 1)
			{
				VirtualHosts hostToRemove = data.HostsToBeDeleted[0];
				lblRemovingHost.Text = string.Format(Properties.Resources.ExtrasInstall_RemoveHostCaption, hostToRemove.servername);
				lblCaptionRemoveDataBasesForHost.Content = string.Format(Properties.Resources.ExtrasInstall_RemoveHostDeleteFilesCaption, hostToRemove.servername);
			}
			else
			{
				lblRemovingHost.Text = string.Format("Removing multiple hosts:");
				lblCaptionRemoveDataBasesForHost.Content = string.Format("Remove the databases of the hosts installed Extras");
			}

			handlerAfterMampInstallerDownloaded = new HandleRequest(TakeNextExtraToRemoveForAll);

			Task.Factory.StartNew(() =>
			{
				foreach (VirtualHosts host in data.HostsToBeDeleted)
				{
					if (host.installedPackages.Count() > 0)
					{
						removePackages = true;
					}
					if (host.VirtualHostDatabases.Count() > 0)
					{
						removeDatabases = true;
					}

					if (host.cloudLastLoadDateTime != null || host.cloudLastSaveDateTime != null)
					{
						removeCloud = true;
					}


					if (MAMPCore.Utility.FileManager.IsThisSystemOrSpecialFolder(host.documentroot))
					{
						log.Add2Log("W", string.Format("Host: {0} is using special folder: {1}", host.servername, host.documentroot));
						removeAllFilesDisabled = true;
					}

					//check snapshot
					String snapshotFolder = Settings.GetCurrentUserSnapshotFolder() + host.servername + @"\";
					// Snapshots count only when the host's folder under the user's snapshot folder
					// exists and holds files.
					if (MAMPCore.Utility.FileManager.DoesDirectoryExists(snapshotFolder) && MAMPCore.Utility.FileManager.DoesDirectoryContainFiles(snapshotFolder))
					{
						removesnapshots = true;
					}


				}
			}).ContinueWith((cont) =>
			{
				// All options start unchecked; each is enabled only if at least one host needs it,
				// cloud removal is disabled again while cloud is off, and delete-all-files stays
				// as it was if any host uses a special folder.
				chkRemoveHostDeleteDatabases.IsChecked = false;
				chkRemoveMappedDatabases.IsChecked = false;
				chkRemoveCloudData.IsChecked = false;
				chkRemoveHostDeleteAllFiles.IsChecked = false;
				chkRemoveSnapshots.IsChecked = false;

				if (removePackages)
				{
					chkRemoveHostDeleteDatabases.IsEnabled = true;
				}
				if (removeDatabases)
				{
					chkRemoveMappedDatabases.IsEnabled = true;
				}
				if (removeCloud)
				{
					chkRemoveCloudData.IsEnabled = true;
				}
				if (!data.ActivateCloud)
				{
					chkRemoveCloudData.IsEnabled = false;
				}
				if(removesnapshots)
				{
					chkRemoveSnapshots.IsEnabled = true;
				}
				if (!removeAllFilesDisabled)
				{
					chkRemoveHostDeleteAllFiles.IsEnabled = true;	
				}

			}, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith((cont) =>
			{
				// The queue is rebuilt each time, one entry per installed extra in host order;
				// hosts without extras add nothing, so with no extras at all RemoveSingleExtraLoop
				// goes straight to its final callback.
				queHostsAndPackagesForRemoval.Clear();
				foreach (VirtualHosts data in this.data.HostsToBeDeleted)
				{
					foreach (PackageInstalled package in data.installedPackages)
					{
						queHostsAndPackagesForRemoval.Enqueue(new HostPackagesBundle { host = data, package = package });
					}
				}
				ExtrasChangeLayouts(5);
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// Result back from file download
		/// </summary>
		private void CompletedJSONRepository(object text, object args)
		{
			#region CompletedJSONRepository action
			// Turns the downloaded JSON array into packages, fetches each icon, then fills the
			// list. A null result, as from an empty or "null" body, shows the invalid-repository
			// message, which closes the window when dismissed.
			string allpacksText = (string)text;
			List<MAMPCore.Model.SinglePackage> allpacks = JsonConvert.DeserializeObject<List<MAMPCore.Model.SinglePackage>>(allpacksText);

			if (allpacks == null)
			{
				NotValidJSONRepositoryMessage();
				return;
			}

			log.Add2Log("I","Fetched package repository information.");

			// The dispatcher call captures the UI thread's SynchronizationContext; icons are then
			// fetched on a separate thread and each BitmapImage is built through sc.Send, which
			// blocks until the UI thread has set apps.Image.
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
			   () =>
			   {
				   SynchronizationContext sc = SynchronizationContext.Current;

				   Thread helper = new Thread(new ThreadStart(() =>
				   {
					   foreach (SinglePackage apps in allpacks)
					   {
						   string url = string.Format(Constants.mamprepository_resources_icons, repositoryServer, apps.icon);
						   // The cache file name is the icon path run through
						   // Conversions.EncodeBase64, so each icon gets its own file under the
						   // installer cache images folder.
						   string urlencoded = Conversions.EncodeBase64(apps.icon);
						   string mycachefile = this.GetBaseMampPath() + @"\" + Constants.mampinstaller_app + @"\" + Constants.cachefolder + @"\images\" + urlencoded;
						   mycachefile = FileManager.ClearExcessBackSlashes(mycachefile);
						   log.Add2Log("I", "Package icon path: " + mycachefile);
						   log.Add2Log("I", "Fetching package icon: " + mycachefile);

						   Stream m = null;
						   try
						   {
							   m = WebHelper.DownloadImage(new Uri(url), mycachefile);
							   sc.Send(new SendOrPostCallback(p =>
							   {
								   #region
								   log.Add2Log("I", "Fetching package icon.");
								   BitmapImage bitmap = new BitmapImage();
								   bitmap.BeginInit();
								   bitmap.StreamSource = (Stream)p;
								   bitmap.EndInit();
								   apps.Image = bitmap;
								   log.Add2Log("I", "Package icon fetched ok.");

								   #endregion
							   }), m);
						   }
						   catch (Exception eee)
						   {
							   // A failing icon is logged and skipped; its package still appears
							   // in the list without an image.
							   log.Add2Log("E", "There was an error in fethcing Extras icon: " + url);
							   log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(eee));
						   }
					   }

					   // After all icons are processed, the list is replaced with the packages,
					   // each pointed at the model, and the first is selected so the install
					   // button has a target.
					   this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
						   () =>
						   {
							   #region
							   this.data.InstalledPackagesList.Clear();


							   foreach (SinglePackage apps in allpacks)
							   {
								   apps.modeldata = this.data;
								   this.data.InstalledPackagesList.Add(apps);
							   }

								//Selecting first in list
								lstExtras.SelectedIndex = 0;

							   log.Add2Log("I","Added all packages to host.");
							   ExtrasChangeLayouts(1);

							   // With an expired trial the list still shows but the install button
							   // is disabled with a tooltip; the double-click path checks the same
							   // condition.
							   if (TemplateChecker.DoISkip())
							   {
								   addPackageInstall.IsEnabled = false;
								   addPackageInstall.ToolTip = Properties.Resources.Extras_InstallExpiredTrial;
							   }



							   #endregion
						   }));
				   }));
				   helper.Start();


			   }));
			#endregion
		}

		/// <summary>
		/// Called if there is error in downloading repository json, tries version fallback.
		/// </summary>
		private void NotCompletedJSONRepositoryTryFallbackVersion(object sender)
		{
			// Second attempt with a freshly randomized server and the fixed fallback version; a
			// failure here ends in NotCompletedJSONRepository.
			download = new FileDownloader();
			repositoryServer = string.Format(Constants.mamprepository_server, NetworkHelper.RandomizeMAMPRepositoryServerName());

			string fallback = Constants.versionFallbackTo;
			string url = repositoryServer + String.Format(Constants.mamprepository_url, fallback);
			download.DownloadAsString(url, new FileDownloader.Completedfile(CompletedJSONRepository), new FileDownloader.NotCompleted(NotCompletedJSONRepository));
		}

		/// <summary>
		/// Logs the failed repository download and shows the download error, which closes the
		/// window when dismissed.
		/// </summary>
		private void NotCompletedJSONRepository(object sender)
		{
			String fallback = null;

			log.Add2Log("E", "There was an error in downloading JSON repository information.");

			if (!String.IsNullOrEmpty(fallback))
			{
				CompletedJSONRepository(fallback, null);
				return;
			}

			ShowErrorInformation(Properties.Resources.ExtrasIntall_MAMPInstaller, Properties.Resources.ExtrasIntall_notdownloadinstallerError);
		}


		private void NotValidJSONRepositoryMessage()
		{
			ShowErrorInformation(Properties.Resources.ExtrasInstall_ExtrasJsonNotValid_Caption, Properties.Resources.ExtrasInstall_ExtrasJsonNotValid);
		}

		/// <summary>
		/// Both error helpers marshal to the UI thread, so download and process callbacks can call
		/// them, and close the window once the box returns OK.
		/// </summary>
		private void ShowMAMPInstallerErrorInformation()
		{
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
			   () =>
			   {
				   if (MessageBox.Show(Properties.Resources.ExtrasIntall_notdownloadinstallerError, Properties.Resources.ExtrasIntall_MAMPInstaller, MessageBoxButton.OK, MessageBoxImage.Error) == MessageBoxResult.OK)
				   {
					   this.Close();
				   }
			   }));
		}

		private void ShowErrorInformation(string caption, string message)
		{
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
			   () =>
			   {
				   if (MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error) == MessageBoxResult.OK)
				   {
					   this.Close();
				   }
			   }));
		}

		/// <summary>
		/// Shows the box directly and leaves the window open; every caller returns right after it.
		/// </summary>
		private void ShowMAMPArchiveInstallerInfomration()
		{
			MessageBox.Show(Properties.Resources.ExtrasIntall_Couldnotdecompress, Properties.Resources.ExtrasIntall_MAMPInstaller, MessageBoxButton.OK, MessageBoxImage.Error);
		}



		/// <summary>
		/// Shows one of the six panels by number: 0 repository download, 1 package list, 2
		/// progress, 3 install fields, 4 extra uninstall options, 5 host removal options. Layouts 0
		/// and 1 set height 450, 3 sets 850, 5 sets 400, while 2 and 4 keep the current height; any
		/// other number changes nothing.
		/// </summary>
		private void ExtrasChangeLayouts(int num)
		{
			if (num == 0)
			{ //install downloaded
				this.Height = 450;
				extrasPackageInstallerDownloadRepository.Visibility = Visibility.Visible;
				extrasPackagesAvailable.Visibility = Visibility.Collapsed;
				extrasPackageInstalling.Visibility = Visibility.Collapsed;
				extrasInstallerFields.Visibility = Visibility.Collapsed;
				extrasPackageUnInstallOptions.Visibility = Visibility.Collapsed;
				extrasHostRemoveOptions.Visibility = Visibility.Collapsed;
			}
			else if (num == 1)
			{ //install extras
				this.Height = 450;
				extrasPackageInstallerDownloadRepository.Visibility = Visibility.Collapsed;
				extrasPackagesAvailable.Visibility = Visibility.Visible;
				extrasPackageInstalling.Visibility = Visibility.Collapsed;
				extrasInstallerFields.Visibility = Visibility.Collapsed;
				extrasPackageUnInstallOptions.Visibility = Visibility.Collapsed;
				extrasHostRemoveOptions.Visibility = Visibility.Collapsed;
			}
			else if (num == 2)
			{ //install progress
				extrasPackageInstallerDownloadRepository.Visibility = Visibility.Collapsed;
				extrasPackagesAvailable.Visibility = Visibility.Collapsed;
				extrasPackageInstalling.Visibility = Visibility.Visible;
				extrasInstallerFields.Visibility = Visibility.Collapsed;
				extrasPackageUnInstallOptions.Visibility = Visibility.Collapsed;
				extrasHostRemoveOptions.Visibility = Visibility.Collapsed;
			}
			else if (num == 3)
			{ //install configurator
				this.Height = 850;
				extrasPackageInstallerDownloadRepository.Visibility = Visibility.Collapsed;
				extrasPackagesAvailable.Visibility = Visibility.Collapsed;
				extrasPackageInstalling.Visibility = Visibility.Collapsed;
				extrasInstallerFields.Visibility = Visibility.Visible;
				extrasPackageUnInstallOptions.Visibility = Visibility.Collapsed;
				extrasHostRemoveOptions.Visibility = Visibility.Collapsed;
			}
			else if (num == 4)
			{ //deinstalling config
				extrasPackageInstallerDownloadRepository.Visibility = Visibility.Collapsed;
				extrasPackagesAvailable.Visibility = Visibility.Collapsed;
				extrasPackageInstalling.Visibility = Visibility.Collapsed;
				extrasInstallerFields.Visibility = Visibility.Collapsed;
				extrasPackageUnInstallOptions.Visibility = Visibility.Visible;
				extrasHostRemoveOptions.Visibility = Visibility.Collapsed;
			}
			else if (num == 5)
			{ //remove config
				this.Height = 400;
				extrasPackageInstallerDownloadRepository.Visibility = Visibility.Collapsed;
				extrasPackagesAvailable.Visibility = Visibility.Collapsed;
				extrasPackageInstalling.Visibility = Visibility.Collapsed;
				extrasInstallerFields.Visibility = Visibility.Collapsed;
				extrasPackageUnInstallOptions.Visibility = Visibility.Collapsed;
				extrasHostRemoveOptions.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Double-click installs the selected package through the same handler as the button,
		/// unless the trial check says to skip or nothing is selected.
		/// </summary>
		private void lstExtras_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (TemplateChecker.DoISkip())
			{
				return;
			}
			ListBox item = sender as ListBox;

			if (item == null)
				return;

			if (item.SelectedItem == null)
				return;

			addPackageInstall_Click(null, null);
		}

		/// <summary>
		/// Starts installing the selected package: optionally asks about Windows Defender, then
		/// downloads the installer zip from the current repository server into the MAMP folder,
		/// with CompletedInstallerDownload continuing the flow.
		/// </summary>
		private void addPackageInstall_Click(object sender, RoutedEventArgs e)
		{
			data.isUsingWindowDefenderManager = false;

			// Only when Defender was found running: exclude turns on exclusions around the PHP
			// run, do_not_uninstall leaves them off, and any other answer cancels the install
			// before any download.
			if (this.IsWindowsDefenderRunning)
			{
				MessageBoxWindowsDefenderWarn defender = new MessageBoxWindowsDefenderWarn(this.data.NewVirtualHost, this.eventAggregator);
				defender.ShowDialog();

				AVManageExclusionsWD WD = new AVManageExclusionsWD();

				if (defender.SelectedOption == enumWindowsDefenderOptions.exclude)
				{
					this.data.isUsingWindowDefenderManager = true;
				}
				else if (defender.SelectedOption == enumWindowsDefenderOptions.do_not_uninstall)
				{
					this.data.isUsingWindowDefenderManager = false;
				}
				else
				{
					return;
				}
			}

			
			// No selection shows a message and stops before any download starts.
			packageToBeInstalled = (SinglePackage)lstExtras.SelectedItem;
			if (packageToBeInstalled == null)
			{
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
						() =>
						{
							MessageBox.Show("Please select the package in the Extras list.", "Selection", MessageBoxButton.OK, MessageBoxImage.Error);
						}));
				return;
			}

			InstallerWaitProgress(true, false);

			ExtrasChangeLayouts(2);

			//Get new version of MAMPInstaller app
			download = new FileDownloader();
			// repositoryServer must already be set by the package-list request; the zip is saved
			// under GetBaseMampPath and later steps find it through mampinstallerfile.
			string url = repositoryServer + Constants.mamppackinstaller_path_toinstallerfile;
			mampinstallerfile = FileManager.ClearExcessBackSlashes(GetBaseMampPath() + Constants.mamppackinstaller_file_path);

			download.DoDownload(url, mampinstallerfile, new FileDownloader.Completedfile(CompletedInstallerDownload), new FileDownloader.Progress(ProgressChanged));
		}

		/// <summary>
		/// Returns from the fields form to the package list without downloading anything new.
		/// </summary>
		private void CancelInstallPackage_Click(object sender, RoutedEventArgs e)
		{
			ExtrasChangeLayouts(1);
		}

		/// <summary>
		/// Validates the form and, only if every visible field passes, runs the post-download step
		/// with the progress bar shown; in install mode that step is ContinueWithInstallingExtra. A
		/// missing step is logged and thrown.
		/// </summary>
		private void NextInstallPackage_Click(object sender, RoutedEventArgs e)
		{
			if (CheckParamsForInstallingPackage())
			{
				if (handlerAfterMampInstallerDownloaded != null)
				{
					InstallerWaitProgress(true, true);
					ExtrasChangeLayouts(2);
					handlerAfterMampInstallerDownloaded();
				}
				else
				{
					log.Add2Log("E", "Handler for download is null.");
					throw new Exception("Handler for download is null."); 
				}

			}
		}

		/// <summary>
		/// Runs the PHP installer for the verified package: optional Defender exclusions, form
		/// values captured into mampExtrasDictionary, installer config written into the host's
		/// installer folder, an installer ini prepared, then the PHP script started with
		/// phpinstallerFinished and phperrorFinished as callbacks.
		/// </summary>
		void InstallExtraAfterPackageDownload()
		{
			//Add exclusion for window defender;
			AVManageExclusionsWD WD = new AVManageExclusionsWD();
			int exitcode = -10;
			// Exclusions cover the document root and a fixed PHP folder under the MAMP path;
			// phpinstallerFinished removes the same two paths when the run reports back.
			if (this.data.isUsingWindowDefenderManager)
			{
				log.Add2Log("I", "Adding Windows Defender Exclusions.");
				
				exitcode = WD.AddExclusionGetExitCode(this.data.SelectedVirtualHost.documentroot);
				log.AddToLog("I", "Add exclusion: document root");
				SimpleLogger.Add2LogDirectly("Add exclusion result: " + exitcode.ToString());
				log.AddToLog("I", "Add exclusion result: " + exitcode.ToString());

				WD.AddExclusionGetExitCode(MAMPCore.Settings.Settings.GetBaseMampPath() + @"bin\php\php5.5.38");
				log.AddToLog("I", "Add exclusion: bin\\php\\php5.5.38");
				SimpleLogger.Add2LogDirectly("Add exclusion result: " + exitcode.ToString());
				log.AddToLog("I", "Add exclusion result: " + exitcode.ToString());
			}
			log.Add2Log("I", "Started configuration for installing extra.");

			InstallerWaitProgress(true, false);
			ExtrasChangeLayouts(2);
			showInstallerWait.Content = Properties.Resources.ExtrasIntall_Pleasewait;

			string port = data.mysqlport.ToString();
			string mysqlpass = Conversions.basicconverttodec(appDataSettings.mysqlpassword);

			// Reading the fields lowercases the database name in its control, so the config and
			// the saved record both use the lowercase name.
			this.mampExtrasDictionary = GetInstallerFields();

			log.Add2Log("I","Start of creating configuration for mampinstaller configuration.");

			//Create config for extra

			string mampinstallerconf = FileManager.ClearExcessBackSlashes(data.SelectedVirtualHost.documentroot + @"\" + Constants.mampinstaller_app + @"\" + Constants.mampinstallerconf);
			// For a host served by nginx the link is rebuilt with the nginx ports as the first two
			// port arguments instead of the Apache ports.
			var newFullPathToVirtualHost = NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, data.SelectedVirtualHost.servername, data.SelectedVirtualHost.sslenabled, data.SelectedVirtualHost.hostip, data.SelectedVirtualHost.nginxserver, data.NginxPort, data.NginxSSLport);

			if (this.data.SelectedVirtualHost.nginxserver)
			{
				newFullPathToVirtualHost = NetworkHelper.CreateLinkToOpenSite(data.NginxPort, data.NginxSSLport, data.SelectedVirtualHost.servername, data.SelectedVirtualHost.sslenabled, data.SelectedVirtualHost.hostip, data.SelectedVirtualHost.nginxserver, data.NginxPort, data.NginxSSLport);
			}

			MAMPInstaller.CreateConfigForMAMPInstaller(newFullPathToVirtualHost, GetBaseMampPath(), data.SelectedVirtualHost.documentroot, mampinstallerconf, data.SelectedVirtualHost.servername, mampExtrasDictionary, "127.0.0.1", mysqlpass, port);

			log.Add2Log("I", "Created configuration for mampinstaller configuration.");
			// The generated config holds the database password, so only its path is written to the log.
			log.Add2Log("I", "Configuration file for extra:" + mampinstallerconf);

			// PHP settings are loaded before the version for the installer run is picked.
			PHPSettings.InitPhpSettings();

			string usedphpversion = string.Empty;
            try
            {

				// The chosen version's ini is regenerated with the -instl suffix; the Value with
				// "php" stripped picks both the php.exe folder and the ini name, e.g. "phpX" gives
				// bin\php\phpX\php.exe and phpX-instl.ini. Any failure is logged and rethrown, so
				// the installer never starts.
				KeyValuePair<double, string> currentphpversion = PHPSettings.GetLatest54PHPVersion();

                ConfiguratorFour configuratorfour = new ConfiguratorFour(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(), true, (uint)0, true, false, null, null);
                string phpVersionNumber = currentphpversion.Value.Replace("php", "");
                configuratorfour.UpdatePHPConfigFileForSinglePHPVersion(Constants.APP_PHP, phpVersionNumber, currentphpversion, currentphpversion.Value, inisuffix);

                usedphpversion = phpVersionNumber;

            }
            catch (Exception eee)
			{
				log.Add2Log("E", "Error in creating and setting max 5.4 php version for Extras Install.");
				log.Add2Log("E", "Exception is: " + FileManager.GetAllMessagesFromExceptionAndInnerException(eee));
				throw eee;
			}


            log.Add2Log("I", "Used php version for Extras Installer:" + usedphpversion);

            string installerapppath = FileManager.ClearExcessBackSlashes(data.SelectedVirtualHost.documentroot + @"\" + Constants.mampinstaller_app + @"\" + Constants.mamp_installer);
			string phpconfigfilepathforextras = FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetAllUsersConfFolder() + "php" + usedphpversion + inisuffix + ".ini");

			log.Add2Log("I","Executing php command handler for installing extra, start of installing.");
			// php.exe is relative to the MAMP base path; -f names the installer script and -c the
			// ini file, each in quotes so paths with spaces stay whole.
			string phpbinpath = @"bin\php\php" + usedphpversion + @"\php.exe";
			string phpinstallerpath = @" -f """ + installerapppath + @""" -c """ + phpconfigfilepathforextras + @"""";


			log.Add2Log("I","phpbinpath:" + phpbinpath);
			log.Add2Log("I","installerapppath:" + phpinstallerpath);

			// MySQL monitoring is paused while the installer creates its database. It is switched
			// back on when the window closes after an empty, success, error or unreadable
			// result.
			mysqlWatcher.DisableMonitoring();
			ProcessStartHelper.DoShellExecuteCommandErrorResultHandler(GetBaseMampPath(), phpbinpath, phpinstallerpath, new HandleRequestWithResult(phpinstallerFinished), new HandleErrorRequest(phperrorFinished));
		}


		/// <summary>
		/// Handles the installer's JSON output. Defender exclusions are removed first. Empty or
		/// unparsable output shows an error, re-enables MySQL monitoring and closes. Otherwise, on
		/// the UI thread, code 0 saves the extra and its database and reports success, while any
		/// other code shows the script's description; both delete the installer folder, close the
		/// window and re-enable monitoring.
		/// </summary>
		private void phpinstallerFinished(String result)
		{
			//Remove Exclusion

			AVManageExclusionsWD WD = new AVManageExclusionsWD();
			int exitcode = -10;
			if (this.data.isUsingWindowDefenderManager)
			{
				exitcode = WD.RemoveExclusionGetExitCode(this.data.SelectedVirtualHost.documentroot);
				log.AddToLog("I", "Removing exclusion: document root");
				SimpleLogger.Add2LogDirectly("Removing exclusion result: " + exitcode.ToString());
				log.AddToLog("I", "Removing exclusion result: " + exitcode.ToString());

				exitcode = WD.RemoveExclusionGetExitCode(MAMPCore.Settings.Settings.GetBaseMampPath() + @"bin\php\php5.5.38");
				log.AddToLog("I", "Removing exclusion: bin\\php\\php5.5.38");
				SimpleLogger.Add2LogDirectly("Removing exclusion result: " + exitcode.ToString());
				log.AddToLog("I", "Removing exclusion result: " + exitcode.ToString());
			}


			log.Add2Log("I", "result after installing extra:###" + result + "###");
			if (String.IsNullOrEmpty(result))
			{
				log.Add2Log("E", "Result is null or empty, error in installing extra.");
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
				   () =>
				   {
					   MessageBox.Show(Properties.Resources.ExtrasIntall_errorinstalling, Properties.Resources.ExtrasIntall_Installererror, MessageBoxButton.OK, MessageBoxImage.Error);
					   this.mysqlWatcher.EnableMonitoring();
					   this.Close();
				   }));
				return;
			}

			InstallerResult iresult = null;
			try
			{
				iresult = JsonConvert.DeserializeObject<InstallerResult>(result);
			}
			catch (Exception ex)
			{
				log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
			}

			// A result that cannot be deserialized stops here: nothing is saved, monitoring comes
			// back on and the window closes.
			if (iresult == null)
			{
				log.Add2Log("E", "After deserilize result code is null. Aborting save.");
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
				   () =>
				   {
					   MessageBox.Show(Properties.Resources.ExtrasIntall_errorinstalling, Properties.Resources.ExtrasIntall_Installererror, MessageBoxButton.OK, MessageBoxImage.Error);
					   this.mysqlWatcher.EnableMonitoring();
					   this.Close();
				   }));
				return;
			}


			log.Add2Log("I","Result code is : " + iresult.code.ToString());

			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
		   () =>
		   {
			   // Code 0 is the only value treated as success.
			   if (iresult.code == 0)
			   {
				   log.Add2Log("I", "Saving package installed data.");
				   // SavePackageInstalledData adds the new record in memory with id 0; the block
				   // below writes every id-0 package of the host to the database.
				   SavePackageInstalledData(data.SelectedVirtualHost.id, iresult, packageToBeInstalled);

				   //Inserting to host
				   VirtualHosts host = data.HostsCollection.Single(b => b.id == data.SelectedVirtualHost.id);

				   // A fresh model context is used: the unsaved packages are attached to the
				   // stored host and saved, then each is found again by site path, site name,
				   // package name and database name so its generated id is copied onto the
				   // in-memory record, which removal later looks up by id.
				   using (MAMPCore.Model.Model m = new MAMPCore.Model.Model())
				   {
					   VirtualHosts context = m.VirtualHosts.SingleOrDefault(a => a.id == data.SelectedVirtualHost.id);

					   if(context != null)
					   {
						   foreach (PackageInstalled p in host.installedPackages.Where(unsaved => unsaved.id == 0))
						   {
							   context.installedPackages.Add(p);
						   }

						   SaveContext(m, data);
					   }

					   VirtualHosts vvvv = m.VirtualHosts.SingleOrDefault(a => a.id == data.SelectedVirtualHost.id);
					   foreach (PackageInstalled package in host.installedPackages.Where(unsaved => unsaved.id == 0))
					   {
						   if (package.id == 0)
						   {
							   VirtualHosts hostContext = m.VirtualHosts.SingleOrDefault(a => a.id == data.SelectedVirtualHost.id);
							   if (hostContext != null)
							   {
								   var afterinsertigpackage = hostContext.installedPackages.SingleOrDefault(pack => pack.sitepath == package.sitepath && pack.sitename == package.sitename && pack.packagename == package.packagename && pack.dbname == package.dbname);
								   if (afterinsertigpackage != null)
									   package.id = afterinsertigpackage.id;
							   }
						   }
					   }
				   }

				   log.Add2Log("I","Finished saving extras data and deleting destination directory.");
				   FileManager.DeleteDirectory(data.SelectedVirtualHost.documentroot + @"\" + Constants.mampinstaller_app + @"\");
				   this.Close();
				   MessageBox.Show(Properties.Resources.ExtrasIntall_Extrainstalled, Properties.Resources.ExtrasIntall_ExtrainstalledTitle, MessageBoxButton.OK, MessageBoxImage.Information);
			   }
			   else
			   {
				   log.Add2Log("E","There was an error for saving installer data:" + iresult.description);
				   MessageBox.Show(iresult.description, Properties.Resources.ExtrasIntall_Installererror, MessageBoxButton.OK, MessageBoxImage.Error);

				   // The installer folder is deleted on failure as well; the deletion is logged
				   // only when DeleteDirectory reports success.
				   if (MAMPCore.Utility.FileManager.DeleteDirectory(data.SelectedVirtualHost.documentroot + @"\" + Constants.mampinstaller_app + @"\"))
				   {
					   log.Add2Log("I", "Deleted instalation folder for mampinstaller: " + data.SelectedVirtualHost.documentroot + @"\" + Constants.mampinstaller_app + @"\");
				   }
				   this.Close();
			   }


			   this.mysqlWatcher.EnableMonitoring();


		   }));
		}

		/// <summary>
		/// The PHP run itself could not complete: the exception is saved, an error is shown and
		/// monitoring is switched back on before the window closes.
		/// </summary>
		private void phperrorFinished(Exception exc)
		{
			log.Add2Log("E", "There was an error in installing extra.");
			SaveExceptionMessagesAndTrace(exc);
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
		   () =>
		   {
			   MessageBox.Show(Properties.Resources.ExtrasIntall_errorwhileinstalling, Properties.Resources.ExtrasIntall_Installererror, MessageBoxButton.OK, MessageBoxImage.Error);
			   this.mysqlWatcher.EnableMonitoring();
			   this.Close();
		   }));
		}

		protected void SaveOnlyOneVirtualHost(int hostid, IModel dataModel)
		{
			//no saving here
		}

		/// <summary>
		/// Builds the installed-package record from the form values, the manifest and the installer
		/// result, adds it and a database entry to the host in memory, and publishes two database
		/// objects sharing one GUID, one to DatabaseAddAggregator and one to
		/// DatabaseAddMapperAggregator.
		/// </summary>
		private void SavePackageInstalledData(int virtualHostID, InstallerResult iresult, MAMPCore.Model.SinglePackage package)
		{
			// Single throws unless exactly one host in HostsCollection has this id.
			VirtualHosts host = this.data.HostsCollection.Single(b => b.id == virtualHostID);

			var packagedescription = Conversions.GetPackageDescriptionBasedOnLanguage(package.info);
			string visitpagepath = NetworkHelper.GetWebUrlForSingleVirtualHost(host, this.data.apacheport, this.data.NginxPort, this.data.sslport, this.data.NginxSSLport);

			// Admin and start URLs are the host's web URL plus the page, with the site path
			// between them when it is set: site path blog and admin page admin append
			// ClearExcessSlashes("blog/admin"), while an empty site path appends the admin page
			// alone; a start page without site path is appended unchanged.
			if (String.IsNullOrEmpty(GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH")) || String.IsNullOrWhiteSpace(GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH")))
			{
				visitpagepath += FileManager.ClearExcessSlashes(GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_ADMIN_PAGE"));
			}
			else
			{
				visitpagepath += FileManager.ClearExcessSlashes(GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH") + @"/" + GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_ADMIN_PAGE"));
			}

			string visitstartpath = NetworkHelper.GetWebUrlForSingleVirtualHost(host, this.data.apacheport, this.data.NginxPort, this.data.sslport, this.data.NginxSSLport);

			if (String.IsNullOrEmpty(GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH")) || String.IsNullOrWhiteSpace(GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH")))
			{
				visitstartpath += GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_START_PAGE");
			}
			else
			{
				visitstartpath += FileManager.ClearExcessSlashes(GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH") + @"/" + GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_START_PAGE"));
			}

			// Package name and version come from the manifest, uninstall paths from the installer
			// result joined by CreateUninstallStringFromArray, and a new GUID identifies the
			// record; its id stays 0 until phpinstallerFinished saves it.
			host.installedPackages.Add(new PackageInstalled { virtualhostid = virtualHostID, packagename = allRepoPackages.name, version = allRepoPackages.version, sitename = GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_NAME"), sitepath = GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_PATH"), unistallPaths = CreateUninstallStringFromArray(iresult.path), startpage = GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_START_PAGE"), sitepathadmin = GetMampExtrasDictinoaryItem("MAMP_EXTRA_SITE_ADMIN_PAGE"), dbname = iresult.database, active = true, logourl = package.icon, description = packagedescription, manifestUrlString = this.strPackageUrl, adminUrlString = visitpagepath, openInBrowserUrlString = visitstartpath, tablePrefix_A = GetMampExtrasDictinoaryItem("MAMP_EXTRA_DB_PREFIX"), GUID = Guid.NewGuid().ToString()});


			// extras = true keeps this database out of the first drop pass in
			// RemoveMappedDatabases, which selects only databases with extras false.
			Databases databaseItem = new Databases();
			databaseItem.extras = true;
			databaseItem.name = iresult.database;
			databaseItem.virtualhostguid = host.GUID;
			databaseItem.virtualhostid = virtualHostID;
			databaseItem.GUID = Guid.NewGuid().ToString();
			host.VirtualHostDatabases.Add(databaseItem);

			//Saving this one to database
			eventAggregator.GetEvent<DatabaseAddAggregator>().Publish(databaseItem);

			////mapper databases
			Databases newobject = new Databases();
			// The mapper copy reuses databaseItem's GUID, so both entries refer to the same
			// database.
			newobject.name = iresult.database;
			newobject.virtualhostguid = host.GUID;
			newobject.virtualhostid = host.id;
			newobject.GUID = databaseItem.GUID;
			newobject.extras = true;

			//Saving this one to mapper database
			eventAggregator.GetEvent<DatabaseAddMapperAggregator>().Publish(newobject);
		}

		/// <summary>
		/// Quotes each path and joins them with commas: paths a and b give "a","b", one path gives
		/// "a", an empty collection gives an empty string, and a null collection throws in the
		/// foreach.
		/// </summary>
		private string CreateUninstallStringFromArray(ICollection<String> data)
		{
			String returnstring = string.Empty;
			int i = 0;
			foreach (String item in data)
			{
				if (i == 0)
					returnstring += "\"" + item + "\"";
				else
					returnstring += ",\"" + item + "\"";
				i++;
			}

			return returnstring;
		}

		/// <summary>
		/// Returns the captured form value, or an empty string when the manifest had no such field;
		/// mampExtrasDictionary must already be captured.
		/// </summary>
		private String GetMampExtrasDictinoaryItem(string item)
		{
			if (mampExtrasDictionary.ContainsKey(item))
			{
				return mampExtrasDictionary[item].ToString();
			}
			return string.Empty;
		}

		private void InitMAMPExtras()
		{
			using (var m = new MAMPCore.Model.Model())
			{
				var ids = data.SelectedVirtualHost.id;
				var mampextra = m.PackageInstalled.Where(a => a.virtualhostid == data.SelectedVirtualHost.id);
			}
		}

		/// <summary>
		/// Validates the visible form controls in panel order and stops at the first failure with a
		/// message box, returning false; hidden controls are never checked. The username and
		/// password rules compare against the other field's value from the snapshot taken at the
		/// start, ignoring case.
		/// </summary>
		private bool CheckParamsForInstallingPackage()
		{
			IDictionary<string, string> installerFields = GetInstallerFields();


			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(spInstallPackagePanel); i++)
			{
				Visual currentInstallerField = (Visual)VisualTreeHelper.GetChild(spInstallPackagePanel, i);

				if (currentInstallerField is InstallerFiledUserControl)
				{

					InstallerFiledUserControl filteredInstallerField = (InstallerFiledUserControl)currentInstallerField;
					if (filteredInstallerField.Visibility == Visibility.Visible)
					{
						if (filteredInstallerField.Name == "MAMP_EXTRA_DB_NAME")
						{
							if (string.IsNullOrWhiteSpace(filteredInstallerField.UserControltxtMainText) || string.IsNullOrEmpty(filteredInstallerField.UserControltxtMainText))
							{
								MessageBox.Show("Database name can't be empty.", "Validation", MessageBoxButton.OK, MessageBoxImage.Error);
								return false;
							}
							else
							{
								// A name that already exists in MySQL is refused, so the installer
								// gets a database name not yet in use.
								if (DBHelper.DoesThisDBExistInMysql(filteredInstallerField.UserControltxtMainText))
								{
									MessageBox.Show(Properties.Resources.ExtrasIntall_alreadyexists, Properties.Resources.ExtrasIntall_Databasename, MessageBoxButton.OK, MessageBoxImage.Error);
									return false;
								}
							}
						}
						else if (filteredInstallerField.Name == "MAMP_EXTRA_ADMIN_EMAIL")
						{
							if (EMailHelper.IsEmailAddressValid(filteredInstallerField.UserControltxtMainText) == false)
							{
								MessageBox.Show(Properties.Resources.ExtrasIntall_addressnotvalid, Properties.Resources.ExtrasIntall_addressnotvalidTitle, MessageBoxButton.OK, MessageBoxImage.Error);
								return false;
							}
						}
						else if (filteredInstallerField.Name == "MAMP_EXTRA_ACCOUNT_USERNAME")
						{
							string password = string.Empty;
							// If the form has no password field, TryGetValue leaves password null
							// and the equality check below never matches a non-empty username.
							installerFields.TryGetValue("MAMP_EXTRA_ACCOUNT_PASSWORD", out password);
							string username = filteredInstallerField.UserControltxtMainText;

							if (String.IsNullOrWhiteSpace(username) || String.IsNullOrEmpty(username))
							{
								MessageBox.Show("User name can't be empty.", "Validation", MessageBoxButton.OK, MessageBoxImage.Error);
								return false;
							}
							else if (MAMPCore.Helpers.DatabaseHelper.ValidateDatabaseUserName(username) == false)
							{
								MessageBox.Show("Username is not valid.", "Validation", MessageBoxButton.OK, MessageBoxImage.Error);
								return false;
							}
							else if (string.Equals(username, password, StringComparison.OrdinalIgnoreCase))
							{
								MessageBox.Show("Username and Password can't be the same.", "Validation", MessageBoxButton.OK, MessageBoxImage.Error);
								return false;
							}
						}
						else if (filteredInstallerField.Name == "MAMP_EXTRA_ACCOUNT_PASSWORD")
						{

							string username = String.Empty;
							installerFields.TryGetValue("MAMP_EXTRA_ACCOUNT_USERNAME", out username);
							string password = filteredInstallerField.UserControltxtMainText;

							if (String.IsNullOrWhiteSpace(password) || String.IsNullOrEmpty(password))
							{
								MessageBox.Show("Password can't be empty.", "Validation", MessageBoxButton.OK, MessageBoxImage.Error);
								return false;
							}
							else if (password.Length < 5)
							{
								MessageBox.Show("Password should be at least 5 characters long.", "Validation", MessageBoxButton.OK, MessageBoxImage.Error);
								return false;
							}
							else if (string.Equals(password, username, StringComparison.OrdinalIgnoreCase))
							{
								MessageBox.Show("Username and Password can not be the same.", "Validation", MessageBoxButton.OK, MessageBoxImage.Error);
								return false;
							}
						}
						else if (filteredInstallerField.Name == "MAMP_EXTRA_DB_PREFIX")
						{
							if (MAMPCore.Utility.DBHelper.IsTableDatabaseNameValid(filteredInstallerField.UserControltxtMainText) == false)
							{
								MessageBox.Show("Table prefix is not valid.", "Table prefix", MessageBoxButton.OK, MessageBoxImage.Error);
								return false;
							}
						}
						else if (filteredInstallerField.Name == "MAMP_EXTRA_SITE_PATH")
						{
							string installpath = string.Empty;
							// A relative path is resolved under the document root. An existing
							// folder that is not the document root itself, holds files directly
							// (subfolders alone don't count) and isn't "/" is refused as a target.
							if (FileManager.IsPathAbsolute(filteredInstallerField.UserControltxtMainText))
							{
								installpath = filteredInstallerField.UserControltxtMainText;
							}
							else
							{
								installpath = data.SelectedVirtualHost.documentroot + @"\" + filteredInstallerField.UserControltxtMainText;
							}
							if (Directory.Exists(installpath))
							{
								// Trailing backslashes and surrounding spaces are ignored, so
								// C:\sites\a\ and C:\sites\a count as the same root.
								var correctedRootPath = data.SelectedVirtualHost.documentroot.TrimEnd('\\').Trim();
								var correctedInputPath = filteredInstallerField.UserControltxtMainText.TrimEnd('\\').Trim();
								if (!(correctedRootPath == correctedInputPath))
								{
									if (Directory.GetFiles(installpath).Length != 0)
									{
										if (!String.IsNullOrWhiteSpace(filteredInstallerField.UserControltxtMainText) && !String.IsNullOrEmpty(filteredInstallerField.UserControltxtMainText))
										{
											if (filteredInstallerField.UserControltxtMainText != "/")
											{
												MessageBox.Show(Properties.Resources.ExtrasIntall_Selecteddirectory, Properties.Resources.ExtrasIntall_Directory, MessageBoxButton.OK, MessageBoxImage.Error);
												return false;
											}

										}
									}
								}
							}
							// Any path that passes has the document root prefix cut from the
							// control's text, e.g. root C:\sites\a and input C:\sites\a\blog leave
							// \blog.
							filteredInstallerField.UserControltxtMainText = filteredInstallerField.UserControltxtMainText.Replace(data.SelectedVirtualHost.documentroot, "");
						}

					}
				}
			}
			return true;
		}

		private void CancelUnInstallPackage_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// After confirmation, copies the options, re-randomizes the repository server and
		/// downloads the installer zip; Completed then unpacks it and runs the uninstaller for
		/// data.singleSelectionPackage.
		/// </summary>
		private void NextUNInstallPackage_Click(object sender, RoutedEventArgs e)
		{

			MessageBoxResult result = MessageBox.Show(Properties.Resources.ExtrasIntall_uninstallpackage, Properties.Resources.ExtrasIntall_uninstallpackageTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

			if (result == MessageBoxResult.Yes)
			{
				this.optionUnistallDeleteAllFiles = chkUnistallDeleteAllFiles.IsChecked.Value;
				this.optionUnistallDeleteDatabase = chkUnistallDeleteDatabase.IsChecked.Value;
				this.optionRemoveMappedDatabases = chkRemoveMappedDatabases.IsChecked.Value;
				this.optionRemoveCloud = chkRemoveCloudData.IsChecked.Value;
				this.optionRemoveSnapshots = chkRemoveSnapshots.IsChecked.Value;

				InstallerWaitProgress(true, false);

				ExtrasChangeLayouts(2);
				//Get latest package manager
				download = new FileDownloader();

				repositoryServer = string.Format(Constants.mamprepository_server, NetworkHelper.RandomizeMAMPRepositoryServerName());
				mampinstallerfile = GetBaseMampPath() + Constants.mamppackinstaller_file_path;
				string url = repositoryServer + Constants.mamppackinstaller_path_toinstallerfile;

				download.DoDownload(url, mampinstallerfile, new FileDownloader.Completedfile(Completed), new FileDownloader.Progress(ProgressChanged));
			}
		}

		/// <summary>
		/// A missing zip shows a message and leaves the window open. Otherwise the zip is unpacked
		/// into the selected host's installer folder, the uninstaller config is written there with
		/// the chosen file and database options, the -instl ini is prepared and the PHP uninstaller
		/// runs, reporting to phpuninstallerFinished or phpuninstallErrorFinished.
		/// </summary>
		private void Completed(object sender, AsyncCompletedEventArgs e)
		{
			string mampuninstallerfile = GetBaseMampPath() + Constants.mamppackinstaller_file_path;

			if (!File.Exists(mampuninstallerfile))
			{
				MessageBox.Show(Properties.Resources.ExtrasIntall_MAMPUnInstallerNotAvail, Properties.Resources.ExtrasIntall_MAMPUnInstallerNotAvailTitle);
				return;
			}
			string destinationpath = data.SelectedVirtualHost.documentroot;
			destinationpath = destinationpath + @"\" + Constants.mampinstaller_app;
			Directory.CreateDirectory(destinationpath);

			try
			{
				FileManager.ZipDecompress(mampuninstallerfile, destinationpath);
			}
			catch (Exception ex)
			{
				ShowMAMPArchiveInstallerInfomration();
				return;
			}

			string port = data.mysqlport.ToString();
			string password = Conversions.basicconverttodec(appDataSettings.mysqlpassword);
			//create config for unistalling mampinstaller
			MAMPInstaller.CreateConfigForMAMPUnInstaller(GetBaseMampPath(), data.SelectedVirtualHost.documentroot, data.SelectedVirtualHost.documentroot + @"\" + Constants.mampinstaller_app + @"\" + Constants.mamp_uninstallerconf, data.SelectedVirtualHost.servername, data.singleSelectionPackage.sitename, data.singleSelectionPackage.sitepath, data.singleSelectionPackage.unistallPaths, optionUnistallDeleteAllFiles, optionUnistallDeleteDatabase, "127.0.0.1", password, "utf-8", data.singleSelectionPackage.dbname, port);

			string usedphpversion = string.Empty;

			// As with installs, a failure preparing the PHP version is logged and rethrown before
			// anything runs.
			try
			{
                KeyValuePair<double, string> currentphpversion = PHPSettings.GetLatest54PHPVersion();

                ConfiguratorFour configuratorfour = new ConfiguratorFour(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(), true, (uint)0, true, false, null, null);
                string phpVersionNumber = currentphpversion.Value.Replace("php", "");
                configuratorfour.UpdatePHPConfigFileForSinglePHPVersion(Constants.APP_PHP, phpVersionNumber, currentphpversion, currentphpversion.Value, inisuffix);

                usedphpversion = phpVersionNumber;

            }
            catch (Exception eee)
			{
				log.Add2Log("E", "Error in creating and setting max 5.4 php version for Extras Install.");
				log.Add2Log("E", "Exception is: " + FileManager.GetAllMessagesFromExceptionAndInnerException(eee));
				throw eee;
			}


			string installerapppath = FileManager.ClearExcessBackSlashes(data.SelectedVirtualHost.documentroot + @"\" + Constants.mampinstaller_app + @"\" + Constants.mamp_uninstaller);
			string phpconfigfilepathforextras = FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetAllUsersConfFolder() + "php" + usedphpversion + inisuffix + ".ini");


			ProcessStartHelper.DoShellExecuteCommandErrorResultHandler(GetBaseMampPath(), @"bin\php\php" + usedphpversion + @"\php.exe", " -f \"" + installerapppath + "\" -c \"" + phpconfigfilepathforextras + "\"", new HandleRequestWithResult(phpuninstallerFinished), new HandleErrorRequest(phpuninstallErrorFinished));
		}

		/// <summary>
		/// Records mampuninstall's new version as the latest in the database and creates the host's
		/// installer folder, unless the installer zip is missing, which only shows a message.
		/// </summary>
		private void CheckUnistaller()
		{
			if (!File.Exists(GetBaseMampPath() + Constants.mamppackinstaller_file_path))
			{
				MessageBox.Show(Properties.Resources.ExtrasIntall_MAMPUnInstallerNotAvail, Properties.Resources.ExtrasIntall_MAMPUnInstallerNotAvailTitle);
				return;
			}
			mampuninstall.UpdateLatestVersionInDb(mampuninstall.new_un_version, true);
			Directory.CreateDirectory(data.SelectedVirtualHost.documentroot + @"\" + Constants.mampinstaller_app);
		}

		/// <summary>
		/// Confirms host removal, copies the options (cloud forced off while cloud is inactive),
		/// queues the extras of data.hostToBeInstalled and downloads the installer zip.
		/// CompletedInstallerDownload then runs TakeNextExtraToRemove or, in remove-all mode,
		/// starts RemoveSingleExtraLoop.
		/// </summary>
		private void NextRemoveHostPackage_Click(object sender, RoutedEventArgs e)
		{
			// The queue is emptied first so extras from an earlier attempt are not queued twice.
			hostExtras.Clear();

			this.optionUnistallDeleteAllFiles = chkRemoveHostDeleteAllFiles.IsChecked.Value;
			this.optionUnistallDeleteDatabase = chkRemoveHostDeleteDatabases.IsChecked.Value;
			this.optionRemoveMappedDatabases = chkRemoveMappedDatabases.IsChecked.Value;
			this.optionRemoveCloud = chkRemoveCloudData.IsChecked.Value;

			if (!data.ActivateCloud)
			{
				this.optionRemoveCloud = false;
			}

			this.optionRemoveSnapshots = chkRemoveSnapshots.IsChecked.Value;

			string caption = Properties.Resources.ExtrasIntall_DeleteHost;
			// Choosing to delete all files switches the dialog text to the version about files and
			// directories.
			if (optionUnistallDeleteAllFiles)
			{
				caption = Properties.Resources.ExtrasIntall_DeleteHostFilesDirectories;
			}

			string message = "Are you sure you want to empty trash and delete hosts?";

			MessageBoxResult result = MessageBox.Show(caption, message, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

			if (result == MessageBoxResult.Yes)
			{
				if (data.hostToBeInstalled != null)
				{
					if (data.hostToBeInstalled.installedPackages != null)
					{
						foreach (PackageInstalled item in data.hostToBeInstalled.installedPackages)
						{
							this.hostExtras.Enqueue(item);
						}
					}
				}


				InstallerWaitProgress(true, true);
				ExtrasChangeLayouts(2);
				ApperanceOfInstallerDynamicFields(false);

				//Get latest package manager
				download = new FileDownloader();

				repositoryServer = string.Format(Constants.mamprepository_server, NetworkHelper.RandomizeMAMPRepositoryServerName());
				mampinstallerfile = GetBaseMampPath() + Constants.mamppackinstaller_file_path;
				string url = repositoryServer + Constants.mamppackinstaller_path_toinstallerfile;

				download.DoDownload(url, mampinstallerfile, new FileDownloader.Completedfile(CompletedInstallerDownload), new FileDownloader.Progress(ProgressChanged));
			}
		}

		/// <summary>
		/// Uninstalls the host's extras one at a time: each call takes one from hostExtras and the
		/// run's completion calls back here. Every run writes the same uninstaller config path in
		/// the host's installer folder, so running them in sequence keeps one config from replacing
		/// another mid-run. With the queue empty, the chosen host cleanup runs and the window
		/// closes.
		/// </summary>
		private void TakeNextExtraToRemove()
		{
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
			() =>
			{
				InstallerWaitProgress(true, false);
				ExtrasChangeLayouts(2);
			}));
			PackageInstalled extra = null;
			if (hostExtras.Count > 0)
			{
				extra = hostExtras.Dequeue();
				UninstallSingleExtra(extra);
			}
			else
			{
				//Remove host after all installer processes are done.
				if (data.requestCallbackToRemoveHost != null)
				{
					// Cleanup runs only when requestCallbackToRemoveHost is set; a failure
					// deleting the document root is swallowed so the database, cloud and snapshot
					// steps still run.
					if (optionUnistallDeleteAllFiles)
					{
						try
						{

							MAMPCore.Utility.FileManager.RemoveDirectory(this.data.hostToBeInstalled.documentroot);
						}
						catch (Exception)
						{
						}
					}

					if (optionRemoveMappedDatabases)
					{
						log.Add2Log("I", "Removing mapped databases.");
						this.RemoveMappedDatabases(this.data.SelectedVirtualHost);
					}

					if (optionRemoveCloud)
					{
						log.Add2Log("I", "Removing data from cloud.");
						eventAggregator.GetEvent<CloudDeleteAgreggator>().Publish(this.data.SelectedVirtualHost);
					}
					if (this.optionRemoveSnapshots)
					{
						// The snapshot folder is the user's snapshot folder plus the host's server
						// name.
						FileManager.DeleteDirectory(Settings.GetCurrentUserSnapshotFolder() + data.SelectedVirtualHost.servername + @"\");
					}
				}

				CloseWndOnUIThread();
			}
		}

		private void TakeNextExtraToRemoveForAll()
		{
		}

		private void RemoveMappedDatabases(VirtualHosts dropdbHost)
		{
			log.Add2Log("I","Removing mapped databases");

			if (dropdbHost.VirtualHostDatabases.Count > 0)
			{
				string mysqlpass = Conversions.basicconverttodec(data.mysqlpassword);
				MySQLDBConnection connguestmode = new MySQLDBConnection("127.0.0.1", "mysql", "root", mysqlpass, data.mysqlport);
				if (connguestmode.TestConnection() == true)
				{
					var dbs = data.DatabasesCollection.Where(x => x.virtualhostguid == dropdbHost.GUID && x.extras == false).ToList();

					if (dbs.Count > 0)
					{
						foreach (var DatabaseItem in dbs)
						{
							try
							{
                                // The name is escaped and wrapped in backticks so MySQL reads it
                                // as one identifier.
                                connguestmode.ExecuteSQLOnPHPInline("DROP DATABASE IF EXISTS `" + EscapeIdentifier(DatabaseItem.name) + "`;");

								this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
												() =>
												{
													data.DatabasesCollection.Remove(DatabaseItem);
												}));


							}
							catch (Exception ex)
							{
								log.AddToLog("E", "There was an error in executing database name query (DatabasesCollection). Please check log for more information.");
								log.AddToLog("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
								throw ex;
							}
						}
					}

					var dbcollectionmapper = data.DatabasesMapperCollection.Where(x => x.guid_virtualhost == dropdbHost.GUID).ToList();
					if (dbcollectionmapper.Count > 0)
					{
						foreach (DatabasesMapper item in dbcollectionmapper)
						{
							string dbGUID = item.guid_database;
							data.DatabasesMapperCollection.Remove(item);
							var dbss = data.DatabasesCollection.Where(x => x.GUID == dbGUID).ToList();

							if (dbss.Count > 0)
							{
								foreach (var DatabaseItem in dbss)
								{
									try
									{
                                        connguestmode.ExecuteSQLOnPHPInline("DROP DATABASE IF EXISTS `" + EscapeIdentifier(DatabaseItem.name) + "`;");

										this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
												() =>
												{
													data.DatabasesCollection.Remove(DatabaseItem);
												}));

									}
									catch (Exception ex)
									{
										log.AddToLog("E", "There was an error in executing database name query (DatabasesMapperCollection). Please check log for more information.");
										log.AddToLog("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
										throw ex;
									}
								}
							}
						}
					}

					// Last, the host's own database list is emptied on the UI thread.
					this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
												() =>
												{
													dropdbHost.VirtualHostDatabases.Clear();

												}));
				}
				connguestmode.CloseConnection();
			}
		}

		/// <summary>
		/// Doubles each backtick so the name can sit inside a backtick-quoted MySQL identifier: a`b
		/// becomes a``b, and null becomes an empty name.
		/// </summary>
		private static string EscapeIdentifier(string name)
		{
			return (name ?? string.Empty).Replace("`", "``");
		}

		private void CloseWndOnUIThread()
		{
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
							() =>
							{
								this.Close();
							}));
		}

		/// <summary>
		/// Writes the uninstaller config for one extra of data.hostToBeInstalled, with the file and
		/// database options and the extra's site, paths and database, prepares the -instl ini and
		/// runs the uninstaller script. hostToBeInstalled must already point at the extra's host;
		/// RemoveSingleExtraLoop sets it before calling.
		/// </summary>
		private void UninstallSingleExtra(PackageInstalled extra)
		{
			string port = data.mysqlport.ToString();
			string password = Conversions.basicconverttodec(appDataSettings.mysqlpassword);

			MAMPInstaller.CreateConfigForMAMPUnInstaller(Settings.GetBaseMampPath(), data.hostToBeInstalled.documentroot, data.hostToBeInstalled.documentroot + @"\" + Constants.mampinstaller_app + @"\" + Constants.mamp_uninstallerconf, data.hostToBeInstalled.servername, extra.sitename, extra.sitepath, extra.unistallPaths, optionUnistallDeleteAllFiles, optionUnistallDeleteDatabase, "127.0.0.1", password, "utf-8", extra.dbname, port);

			string usedphpversion = string.Empty;

			try
			{
                KeyValuePair<double, string> currentphpversion = PHPSettings.GetLatest54PHPVersion();

                ConfiguratorFour configuratorfour = new ConfiguratorFour(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(), true, (uint)0, true, false, null, null);
                string phpVersionNumber = currentphpversion.Value.Replace("php", "");
                configuratorfour.UpdatePHPConfigFileForSinglePHPVersion(Constants.APP_PHP, phpVersionNumber, currentphpversion, currentphpversion.Value, inisuffix);

                usedphpversion = phpVersionNumber;
            }
            catch (Exception eee)
			{
				log.Add2Log("E", "Error in creating and setting max 5.4 php version for Extras Install.");
				log.Add2Log("E", "Exception is: " + FileManager.GetAllMessagesFromExceptionAndInnerException(eee));
				throw eee;
			}

			string installerapppath = FileManager.ClearExcessBackSlashes(data.hostToBeInstalled.documentroot + @"\" + Constants.mampinstaller_app + @"\" + Constants.mamp_uninstaller);
			string phpconfigfilepathforextras = FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetAllUsersConfFolder() + "php" + usedphpversion + inisuffix + ".ini");


			ProcessStartHelper.DoShellExecuteCommandErrorResultHandler(GetBaseMampPath(), @"bin\php\php" + usedphpversion + @"\php.exe", " -f \"" + installerapppath + "\" -c \"" + phpconfigfilepathforextras + "\"", new HandleRequestWithResult(UninstallSingleExtraFinished), new HandleErrorRequest(UninstallSingleExtraErrorFinished));
		}

		/// <summary>
		/// Any uninstaller failure shows a message and closes the window, so queued extras after it
		/// are not processed.
		/// </summary>
		private void UninstallSingleExtraErrorFinished(Exception e)
		{
			MessageBox.Show(Properties.Resources.ExtrasIntall_couldnotremove, Properties.Resources.ExtrasIntall_Removinghosts, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			this.CloseWndOnUIThread();
		}

		/// <summary>
		/// The output is not read; the mode decides the next step, either the remove-all loop or
		/// the single-host queue.
		/// </summary>
		private void UninstallSingleExtraFinished(string result)
		{
			if (data.actionInstaller == EnumExtrasAction.removeAllHosts)
			{
				this.RemoveSingleExtraLoop();
				return;
			}
			TakeNextExtraToRemove();
		}

		/// <summary>
		/// On the UI thread, removes the extra's record, deletes the host's installer folder and
		/// closes the window.
		/// </summary>
		private void phpuninstallerFinished(string result)
		{
			log.Add2Log("I", "Finished uninstalling extra.");
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
			() =>
			{
				this.RemovePackageForVirtualHost();
				InitMAMPExtras();
				FileManager.DeleteDirectory(data.hostToBeInstalled.documentroot + @"\" + Constants.mampinstaller_app + @"\");
				this.Close();
			}));
		}

		/// <summary>
		/// Removes data.singleSelectionPackage from the in-memory host by id and, when its id is
		/// not 0, from the database too; then, if database deletion was chosen and the callback is
		/// set, reports host and package with deleteDatabase true.
		/// </summary>
		private void RemovePackageForVirtualHost()
		{
			if (data.singleSelectionPackage != null)
			{
				VirtualHosts host = data.HostsCollection.Single(c => c.id == data.SelectedVirtualHost.id);
				PackageInstalled item = null;

				item = host.installedPackages.Single(b => b.id == data.singleSelectionPackage.id);
				host.installedPackages.Remove(item);

				using (MAMPCore.Model.Model m = new MAMPCore.Model.Model())
				{
					
					if(data.singleSelectionPackage.id != 0)
					{
						PackageInstalled insidedatabase = m.PackageInstalled.Single(b => b.id == data.singleSelectionPackage.id);
						m.PackageInstalled.Remove(insidedatabase);
						SaveContext(m, data);
					}
				}

				if (this.optionUnistallDeleteDatabase && (delegateForSavingAfterRemovingDatabase != null))
				{
					delegateForSavingAfterRemovingDatabase(host, this.data.singleSelectionPackage, true);
				}
			}
		}

		private void phpuninstallErrorFinished(Exception exc)
		{
			log.Add2Log("E", "There was an error in uninstalling extra.");
			SaveExceptionMessagesAndTrace(exc);
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
			() =>
			{
				MessageBox.Show(Properties.Resources.ExtrasIntall_couldnotremove, Properties.Resources.ExtrasIntall_uninstallpackageTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				this.Close();
			}));
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{

		}

		private void CancelInstall_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// true shows the install form's name label and buttons and hides the wait indicator; false
		/// hides them and shows the progress bar.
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
		/// show toggles the wait panel, image and text; progress then picks the progress bar or the
		/// image. The progress flag is applied last, so with show false and progress false the
		/// image is set visible again.
		/// </summary>
		private void InstallerWaitProgress(bool show, bool progress)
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

			if (progress)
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

		private void MAMPInstallerCheckNotCompleted(object sender)
		{
			ShowMAMPInstallerErrorInformation();
		}

		/// <summary>
		/// Continues every flow that downloads the installer zip through this handler; a missing
		/// file shows an error and closes. In remove-all mode the loop starts on a pool task and
		/// unpacks per host; otherwise the zip goes into the selected host's installer folder, and
		/// a broken zip is reported and deleted.
		/// </summary>
		private void CompletedInstallerDownload(object sender, AsyncCompletedEventArgs e)
		{
			if (!File.Exists(mampinstallerfile))
			{
				ShowMAMPInstallerErrorInformation();
				return;
			}


			string destinationpath = null;

			if (data.actionInstaller == EnumExtrasAction.removeAllHosts)
			{
				this.SavingRequestAllowed = true;
				this.data.handlerMultipleHosts = null;

				Task.Factory.StartNew(() =>
				{
					RemoveSingleExtraLoop();
				});
			}
			else
			{
				destinationpath = data.SelectedVirtualHost.documentroot;

				destinationpath = destinationpath + @"\" + Constants.mampinstaller_app;
				Directory.CreateDirectory(destinationpath);

				try
				{
					FileManager.ZipDecompress(mampinstallerfile, destinationpath);
				}
				catch (Exception ex)
				{
					ShowMAMPArchiveInstallerInfomration();
					File.Delete(mampinstallerfile);
					return;
				}
			}

			if (data.actionInstaller == EnumExtrasAction.removeHost)
			{
				// In removeHost mode the handler is TakeNextExtraToRemove, called directly from
				// this callback.
				this.handlerAfterMampInstallerDownloaded();
				return;
			}

			// Only the install mode goes on to fetch the package manifest; a failure there is
			// logged, reported and the zip deleted.
			if ((data.actionInstaller != EnumExtrasAction.removeAllHosts) && (data.actionInstaller != EnumExtrasAction.remove))
			{
				try
				{
					GetPackageManifestJson(null, null);
				}
				catch (Exception ex)
				{
					log.Add2Log("E", "There was an error in downloaded package data. Please try again later.");
					log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
					ShowErrorInformation("There was an error in downloaded package data. Please try again later.", "Package error");
					File.Delete(mampinstallerfile);
					return;
				}
			}
		}

		/// <summary>
		/// Works through the remove-all queue one pair per call: unpack the installer into that
		/// host, point hostToBeInstalled at it and run UninstallSingleExtra, whose completion calls
		/// back here. With the queue empty, requestCallbackRemoveAllHosts receives the hosts and
		/// every chosen option, and the window closes.
		/// </summary>
		private void RemoveSingleExtraLoop()
		{

			if (queHostsAndPackagesForRemoval.Count > 0)
			{
				HostPackagesBundle current = queHostsAndPackagesForRemoval.Dequeue();

				//Copy installer to next host.
				string destinationpath = current.host.documentroot;
				destinationpath = destinationpath + @"\" + Constants.mampinstaller_app;
				Directory.CreateDirectory(destinationpath);

				//Decompress it
				try
				{
					FileManager.ZipDecompress(mampinstallerfile, destinationpath);
				}
				catch (Exception ex)
				{
					// A broken zip is reported, the download deleted and the loop stopped;
					// remaining pairs stay in the queue.
					ShowMAMPArchiveInstallerInfomration();
					File.Delete(mampinstallerfile);
					return;
				}

				//Set Host
				this.data.hostToBeInstalled = current.host;
				this.UninstallSingleExtra(current.package);
			}
			else
			{
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
					() =>
					{
						if (this.data.requestCallbackRemoveAllHosts != null)
						{
							this.data.requestCallbackRemoveAllHosts(this.data.HostsToBeDeleted, this.optionRemoveMappedDatabases, this.optionUnistallDeleteDatabase, this.optionUnistallDeleteAllFiles, this.optionRemoveCloud, this.optionRemoveSnapshots);
						}
						CloseWndOnUIThread();
					}));
			}
		}

		void RemoveMultipleHostsFromTrash()
		{

		}

		/// <summary>
		/// On the UI thread, picks where the package file comes from. With internet available, or
		/// with no cached copy, the size is requested and the file downloaded into the cache;
		/// otherwise the cached copy is copied into the host's installer folder, hash-checked and
		/// installed. Any exception shows the installer error.
		/// </summary>
		private void ContinueWithInstallingExtra()
		{
			log.Add2Log("I", "Entering installing extra step.");
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
		   () =>
		   {
			   mampinstallerpackagefilename = this.data.SelectedVirtualHost.documentroot + @"\" + Constants.mampinstaller_app + @"\" + Constants.mamppackagefilename;
			   mampextrasfile = GetBaseMampPath() + Constants.mampinstaller_file_cache_path + FileDownloader.GetFileNameFromURL(packageToBeInstalled.packagePath);

			   if (packageToBeInstalled != null)
			   {

				   try
				   {
					   // The cache is reused only when InternetAvailable is false (no connection,
					   // or the force-cache marker file) and the cache file exists.
					   if (InternetAvailable() || !File.Exists(this.mampextrasfile))
					   {
						   download = new FileDownloader();
						   string url = string.Format(Constants.mamprepository_resources_packages, this.repositoryServer, packageToBeInstalled.packagePath);

						   log.Add2Log("I", "Downloading mampextras file from url:" + url);

						   download.GetFileSizeAsync(url, this.mampextrasfile, new FileDownloader.FileSizeCompletedWithExtrasFile(CompletedFileSizeExtra), new FileDownloader.FileSizeNotCompleted(NotCompletedFileSizeExtra));
					   }
					   else
					   {
						   if (!File.Exists(this.mampextrasfile))
						   {
							   ShowMAMPInstallerErrorInformation();
							   this.Close();
							   return;
						   }

						   log.Add2Log("I", "Copying file from cache:" + this.mampextrasfile);
						   log.Add2Log("I", "Copying file from cache:" + this.mampinstallerpackagefilename);
						   File.Copy(this.mampextrasfile, this.mampinstallerpackagefilename, true);
						   if (!CheckPackageHash(this.packageToBeInstalled, this.mampinstallerpackagefilename))
						   {
							   log.Add2Log("E", "Package hash does not match:" + this.mampinstallerpackagefilename);
							   return;
						   }
						   this.InstallExtraAfterPackageDownload();
					   }
				   }
				   catch (Exception ex)
				   {
					   ShowMAMPInstallerErrorInformation();
				   }
			   }
		   }));
		}

		/// <summary>
		/// Stores the total size for the time estimate, downloads the package into the cache file
		/// and starts timing the download.
		/// </summary>
		void CompletedFileSizeExtra(long bytesTotal, string mampextrasfile, string packageUrl)
		{
			log.Add2Log("I", "Get file size for extra." + bytesTotal.ToString() + " with package url: " + packageUrl);
			download = new FileDownloader();
			this.bytesToDownload = bytesTotal;
			download.DoDownload(packageUrl, mampextrasfile, new FileDownloader.Completedfile(CompletedExtrasDownloadHandler), new FileDownloader.Progress(Progresspackage));
			sw.Restart();
		}

		void NotCompletedFileSizeExtra()
		{
			this.ShowMAMPInstallerErrorInformation();
			return;
		}

		/// <summary>
		/// Installer zip progress only restarts the timer; no label changes.
		/// </summary>
		private void ProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			sw.Stop();
			sw.Restart();
		}

		/// <summary>
		/// A cancelled or failed download is only logged. A good one is copied over any older copy
		/// in the installer folder and hash-checked before installing.
		/// </summary>
		void CompletedExtrasDownloadHandler(object sender, AsyncCompletedEventArgs e)
		{
			sw.Stop();
			if (!e.Cancelled && e.Error == null)
			{
				log.Add2Log("I", "Download completed:" + this.mampinstallerpackagefilename);
				File.Copy(this.mampextrasfile, this.mampinstallerpackagefilename, true);
				if (!CheckPackageHash(this.packageToBeInstalled, this.mampinstallerpackagefilename))
				{
					log.Add2Log("E", "Package hash does not match:" + this.mampinstallerpackagefilename);
					return;
				}
				this.InstallExtraAfterPackageDownload();

			}
			else
			{
				log.Add2Log("E", "Download was not successful:" + this.mampinstallerpackagefilename);
			}
			return;
		}

		/// <summary>
		/// Compares the listed packageHash with FileManager.CalculateExtrasFileHash of the copy as
		/// exact strings; a mismatch shows the installer error, closes the window and returns
		/// false. A null package passes.
		/// </summary>
		private bool CheckPackageHash(SinglePackage packageToBeInstalled, string mampinstallerpackagefilename)
		{
			if (packageToBeInstalled != null)
			{
				string hash = FileManager.CalculateExtrasFileHash(mampinstallerpackagefilename);
				if (packageToBeInstalled.packageHash != hash)
				{
					ShowMAMPInstallerErrorInformation();
					this.Close();
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// False when the force-cache marker file is in the MAMP folder, even with a working
		/// connection; otherwise the connection check decides.
		/// </summary>
		private bool InternetAvailable()
		{
			bool forcecache = FileManager.FileExistsInMampFolder(Constants.fileServicesUseFileCache);
			if (forcecache)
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
		/// Shows the percentage and a remaining time from the elapsed time: remaining = elapsed ×
		/// 100 / percent − elapsed, since bytesToDownload cancels out. At 25% after 5 s this gives
		/// 5×4−5 = 15, shown as "15s"; after 25 s it gives 75, shown as "1m:15s". Nothing is
		/// estimated at 0% or before any time has elapsed.
		/// </summary>
		private void Progresspackage(object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			int progressPercentage = e.ProgressPercentage;
			pbFileDonwload.Value = progressPercentage;

			if (sw.ElapsedMilliseconds > 0)
			{
				if (progressPercentage > 0)
				{
					float timeusedinseconds = sw.ElapsedMilliseconds / 1000f;
					float currentValue = (bytesToDownload / 100f * progressPercentage);

					float secondsRemaining = (bytesToDownload / currentValue * timeusedinseconds) - timeusedinseconds;
					int i1 = (int)secondsRemaining;
					string secondsleft = Convert.ToString(i1) + "s";
					if (i1 > 59)
					{
						TimeSpan timeRemaining = new TimeSpan(0, 0, (int)secondsRemaining);
						secondsleft = string.Format("{0}m:{1:00}s", (int)timeRemaining.TotalMinutes, timeRemaining.Seconds);
					}
					showInstallerWait.Content = "Loading extra (" + secondsleft + " left)";
				}
			}
			previouspercent = e.ProgressPercentage;

		}

		/// <summary>
		/// Downloads the selected package's manifest from the current repository server, keeping
		/// its URL for the saved record; with no selected package it throws, which
		/// CompletedInstallerDownload catches and reports.
		/// </summary>
		private void GetPackageManifestJson(object sender, AsyncCompletedEventArgs e)
		{
			if (this.packageToBeInstalled != null)
			{
				download = new FileDownloader();
				strPackageUrl = string.Format(Constants.mamprepository_resources_packages, repositoryServer, packageToBeInstalled.manifestPath);
				download.DownloadAsString(strPackageUrl, new FileDownloader.Completedfile(CompletedJSONPackage), new FileDownloader.NotCompleted(NotCompletedJSONPackage));
			}
			else
			{
				throw new Exception("Package to be installed is null.");
			}

		}

		/// <summary>
		/// Keeps the manifest in allRepoPackages and writes a reduced copy into the host's
		/// installer folder: name, version, author, packager, contents and, per parameter, name,
		/// default, editable and show. The form is then built on the UI thread.
		/// </summary>
		private void CompletedJSONPackage(object text, object args)
		{
			string textjson = (string)text;
			string packagemanifestfile = data.SelectedVirtualHost.documentroot + @"\" + Constants.mampinstaller_app + @"\" + Constants.mamppackagemanifestfile;


			allRepoPackages = JsonConvert.DeserializeObject<PackageManifest>(textjson);

			string mainjson;
			InstallerManifest manifestForConfig = new InstallerManifest();
			manifestForConfig.name = this.allRepoPackages.name;
			manifestForConfig.version = this.allRepoPackages.version;
			manifestForConfig.author = this.allRepoPackages.author;
			manifestForConfig.packager = this.allRepoPackages.packager;
			manifestForConfig.contents = this.allRepoPackages.contents;
			manifestForConfig.parameters = new List<InstallParameter>();

			foreach (PackageParameter item in this.allRepoPackages.parameters)
			{
				InstallParameter iparam = new InstallParameter();
				iparam.name = item.name;
				iparam.@default = item.@default;
				iparam.editable = item.editable;
				iparam.show = item.show;
				manifestForConfig.parameters.Add(iparam);
			}

			mainjson = JsonConvert.SerializeObject(manifestForConfig);

			FileManager.SaveTextToFile(packagemanifestfile, mainjson, null);



			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
			() =>
			{
				ShowPackageFields(this.allRepoPackages);
				ExtrasChangeLayouts(3);
			}));
		}

		private void NotCompletedJSONPackage(object text)
		{
			log.Add2Log("E", "There was an error in downloading package manifest.");
			ShowErrorInformation("Package error", "There was an error in downloaded package data. Please try again later.");
		}

		/// <summary>
		/// Builds the install form in ordered continuations. A UI step shows the form layout; the
		/// next fills the hidden panel with one control per parameter, named after it with its
		/// default, and records whether an admin email field exists; the last revisits each control
		/// to apply visibility, model defaults, a suggested database name, the folder picker,
		/// localized help and label, then shows the panel.
		/// </summary>
		private void ShowPackageFields(PackageManifest package)
		{
			if (this.packageToBeInstalled != null)
			{
				lblPackageInstallerName.Content = packageToBeInstalled.name + " " + packageToBeInstalled.version;
				lblVirtualHostName.Content = this.data.SelectedVirtualHost.servername;
			}





			Task.Factory.StartNew(() =>
			{

			}).ContinueWith((continuation) =>
			{
				ApperanceOfInstallerDynamicFields(true);
				ExtrasChangeLayouts(3);
			}, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith((contination) =>
			{
				Thread.Sleep(1);
			}).ContinueWith((contination) =>
			{
				spInstallPackagePanel.Children.Clear();
				spInstallPackagePanel.Visibility = Visibility.Hidden;

				foreach (PackageParameter parameter in package.parameters)
				{
					try
					{
						InstallerFiledUserControl filedUserControl = new InstallerFiledUserControl();
						filedUserControl.Name = parameter.name;
						filedUserControl.UserControllblDescription = parameter.name;
						filedUserControl.UserControltxtMainText = parameter.@default;

						if (parameter.name == "MAMP_EXTRA_DB_PORT")
						{
							// A hidden port parameter with no default gets the current MySQL port,
							// so the installer config still receives a port.
							if ((!parameter.show) && (string.IsNullOrEmpty(parameter.@default)))
							{
								string port = data.mysqlport.ToString();
								filedUserControl.UserControltxtMainText = port;
							}
						}

						if (parameter.editable == false)
						{
							filedUserControl.IsEnabled = false;
						}
						if (parameter.show == true)
						{
							filedUserControl.Visibility = Visibility.Visible;
						}
						else
						{
							filedUserControl.Visibility = Visibility.Collapsed;
						}
						filedUserControl.Margin = new Thickness(0, 10, 0, 0);
						spInstallPackagePanel.Children.Add(filedUserControl);
					}
					catch (Exception ex)
					{
						log.Add2Log("E", "Error in evaluating visual tree:" + FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
					}
				}

				PackageParameter currentPackageParameter = package.parameters.SingleOrDefault(x => x.name == "MAMP_EXTRA_ADMIN_EMAIL");

				if (currentPackageParameter == null)
				{
					this.data.ExtraDoesHaveEmail = false;
				}
				else
				{
					this.data.ExtraDoesHaveEmail = true;
				}

			}, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith((contination) =>
			{
				Thread.Sleep(1);
			}).ContinueWith((contination) =>
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(spInstallPackagePanel); i++)
				{
					Visual currentInstallerField = (Visual)VisualTreeHelper.GetChild(spInstallPackagePanel, i);

					if (currentInstallerField is InstallerFiledUserControl)
					{

						InstallerFiledUserControl filteredInstallerField = (InstallerFiledUserControl)currentInstallerField;
						// Each control is hidden first and shown again only if a matching
						// parameter says show.
						filteredInstallerField.Visibility = Visibility.Collapsed;
						foreach (PackageParameter parameter in package.parameters)
						{

							if (parameter.name == filteredInstallerField.Name.ToString())
							{
								InitDataForInstallation(parameter);
								if (parameter.show)
								{
									filteredInstallerField.Visibility = Visibility.Visible;
								}
								else
								{
									filteredInstallerField.Visibility = Visibility.Collapsed;
								}



								if (parameter.name == "MAMP_EXTRA_DB_NAME")
								{
									//Check if generate database name function is not null
									try
									{
										string dbSuggestedName = string.Empty;

										// Without a generator callback the database field ends up
										// empty; errors from the callback are swallowed.
										if (this.GenerateDBName != null)
										{
											dbSuggestedName = this.GenerateDBName(this.data.SelectedVirtualHost.servername, this.packageToBeInstalled.name.ToLower());
										}

										filteredInstallerField.UserControltxtMainText = dbSuggestedName;
									}
									catch (Exception ex)
									{
										ex.Message.ToString();
									}
								}
								if (parameter.name == "MAMP_EXTRA_SITE_PATH")
								{
									filteredInstallerField.btnChooseFolder.Visibility = Visibility.Visible;
									filteredInstallerField.UserControlDefaultPath = data.SelectedVirtualHost.documentroot;
								}

								// The site path keeps its manifest default only for the package
								// named webedition in any case; every other package starts with an
								// empty site path.
								if (parameter.name == "MAMP_EXTRA_SITE_PATH" && this.allRepoPackages.name.ToLower() != "webedition")
								{
									filteredInstallerField.UserControltxtMainText = "";
								}
								//set help
								try
								{
									// Help text uses the current language code and falls back to
									// "en"; a manifest with neither key throws
									// KeyNotFoundException, which is logged and leaves the
									// control's help text unchanged.
									string currentUserLanguageCode = Settings.GetCurrentLanguageCode();

									string helpString = string.Empty;
									if (parameter.localization != null)
									{
										if (parameter.localization.help.ContainsKey(currentUserLanguageCode))
										{
											helpString = parameter.localization.help[currentUserLanguageCode].ToString();
										}
										else
										{
											helpString = parameter.localization.help["en"].ToString();
										}

									}

									if (filteredInstallerField != null)
									{
										filteredInstallerField.UserControllblDescriptionPackage = helpString;
									}
								}
								catch (Exception ex)
								{
									log.Add2Log("E", "Error in setting help parameter from metadata to control: " + parameter.name);
									log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
								}


								//set label
								try
								{
									string currentUserLanguageCode = Settings.GetCurrentLanguageCode();
									if (parameter.localization != null)
									{
										string labelString = string.Empty;
										if (parameter.localization.label.ContainsKey(currentUserLanguageCode))
										{
											labelString = parameter.localization.label[currentUserLanguageCode].ToString();
										}
										else
										{
											labelString = parameter.localization.label["en"].ToString();
										}

										filteredInstallerField.UserControllblDescription = labelString;
									}
								}
								catch (Exception ex)
								{
									log.Add2Log("E", "Error in setting label parameter from metadata to control: " + parameter.name);
									log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
								}

								if (!parameter.editable)
								{
									filteredInstallerField.IsEnabled = parameter.editable;
								}
							}
						}
					}
				}
				this.spInstallPackagePanel.Visibility = Visibility.Visible;
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// Used when creating custom fields and setting default values in GUI
		/// </summary>
		private void InitDataForInstallation(PackageParameter parameter)
		{
			// Copies the parameter's default into the model property of the same name, converted
			// with Convert.ChangeType to that property's type; a missing property is logged and a
			// conversion error is swallowed.
			try
			{
				string defaultValue = parameter.@default;

				System.Reflection.PropertyInfo pi = this.data.GetType().GetProperty(parameter.name);

				if (pi != null)
				{
					pi.SetValue(this.data, Convert.ChangeType(defaultValue, pi.PropertyType), null);
				}
				else
				{
					log.Add2Log("E", "Check - After adding property for MAMP extra installer, it is null:" + parameter.name);
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Marks the window as cancelled before closing, so the caller can read IsCancelled.
		/// </summary>
		private void CancelRemoveHostPackage_Click(object sender, RoutedEventArgs e)
		{
			this.IsCancelled = true;
			this.Close();
		}

		private void moreInfo_Click(object sender, RoutedEventArgs e)
		{
			string item = ((Button)sender).Tag.ToString();
			if (item != null)
			{
				OpenDocumentOnSystemExt(item);
			}
		}

		/// <summary>
		/// Collects every form control, visible or hidden, into a name-to-text map in panel order.
		/// As a side effect the database name control's text is lowercased. A duplicate control
		/// name makes Add throw, which is swallowed, so the first value wins.
		/// </summary>
		private IDictionary<string, String> GetInstallerFields()
		{
			IDictionary<string, String> mampInstallerFields = new Dictionary<string, String>();

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(spInstallPackagePanel); i++)
			{
				try
				{
					Visual currentInstallerField = (Visual)VisualTreeHelper.GetChild(spInstallPackagePanel, i);

					if (currentInstallerField is InstallerFiledUserControl)
					{
						InstallerFiledUserControl filteredInstallerField = (InstallerFiledUserControl)currentInstallerField;

						if (filteredInstallerField.Name == "MAMP_EXTRA_DB_NAME")
						{
							filteredInstallerField.UserControltxtMainText = filteredInstallerField.UserControltxtMainText.ToLower();
						}
						mampInstallerFields.Add(filteredInstallerField.Name, filteredInstallerField.UserControltxtMainText);
					}
				}
				catch (Exception)
				{
				}
			}
			return mampInstallerFields;
		}
	}
	#endregion
}
