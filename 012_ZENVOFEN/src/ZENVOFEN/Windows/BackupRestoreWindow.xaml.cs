/*
 * Runs a backup or restore on a BackgroundWorker once the window has rendered. It first records
 * whether the Apache or MySQL service was active and stops all services. A backup then zips the
 * database folder and each host's document root into the chosen directory, along with a JSON list
 * of hosts. A restore unzips those archives and merges the saved hosts into the shared model.
 * Progress text goes to the UI thread as each stage starts, and on completion a message box
 * reports the outcome, the request callback may run, and the window closes.
 */
using Infrastructure.Services;
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using MAMPCore;
using Newtonsoft.Json;
using MAMPCore.Model;
using System.Linq;
using MAMPCore.Utility;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO.Compression;
using Properties = ZENVOFEN.Properties;

namespace ZENVOFEN.Windows
{
	public partial class BackupRestoreWindow : WindowBase
	{

		/// <summary>
		/// Created again on each render and handed the operation type as its argument.
		/// </summary>
		private BackgroundWorker workerInitilizeUIData;
		public ServiceHelper.HandleRequest handleRequestAfterCreating;
		public ServiceHelper.HandleRequest handleError;

		/// <summary>
		/// Only backup and restore have a branch in DoWork; any other value stops the services and
		/// then does nothing more.
		/// </summary>
		public enum BackupRestoreType
		{
			backup,
			restore,
			export,
			import,
			snapshotcreate,
			snapshotrestore
		}
		BackupRestoreType type { get; set; }

		/// <summary>
		/// For a backup this is the target folder ending in the contents subfolder, because
		/// BackupWindow passes it in that form. For a restore it is the folder that contains the
		/// contents subfolder.
		/// </summary>
		string backupDirectory { get; set; }

		/// <summary>
		/// Captured before services are stopped, so completion can decide whether to call request.
		/// </summary>
		bool servicesrunning { get; set; }
		IModel data { get; set; }
		ServiceHelper.HandleRequest request { get; set; }

		/// <summary>
		/// Read by the caller after ShowDialog returns; it stays false on error.
		/// </summary>
		public bool operationSuccess { get; set; }

		bool backupdb { get; set; }
		bool backuphosts { get; set; }

		public BackupRestoreWindow(IModel context, ServiceHelper.HandleRequest request, string backupFileName, bool backuphosts, bool backupdb, BackupRestoreType type = BackupRestoreType.backup)
		{
			InitializeComponent();
			data = context;
			DataContext = data;
			this.request = request;
			operationSuccess = false;
			this.backupdb = backupdb;
			this.backuphosts = backuphosts;
			backupDirectory = backupFileName;
			this.type = type;
		}

		/// <summary>
		/// Work starts only after the window is shown, so the progress labels are visible. Every
		/// type other than backup gets the restore title.
		/// </summary>
		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);
			workerInitilizeUIData = new BackgroundWorker();
			workerInitilizeUIData.DoWork += new DoWorkEventHandler(workerInitilizeUIData_DoWork);
			workerInitilizeUIData.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerInitilizeUIData_RunWorkerCompleted);
			if (type == BackupRestoreType.backup)
			{
				Title = Properties.Resources.BackupRestore_Backup;
			}
			else
			{
				Title = Properties.Resources.BackupRestore_Restore;
			}
			workerInitilizeUIData.RunWorkerAsync(type);
		}

		private void workerInitilizeUIData_DoWork(Object sender, DoWorkEventArgs e)
		{
			BackupRestoreType typecase = (BackupRestoreType)e.Argument;
			// Controls belong to the UI thread, so the worker posts label changes through the
			// Dispatcher.
			Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
			{
				ActionDescription.Content = Properties.Resources.BackupRestore_Servicesstopping;
			}));

			if (ServiceHelper.IsServiceActive(Constants.apacheservicename) || ServiceHelper.IsServiceActive(Constants.mysqlservicename))
			{
				servicesrunning = true;
			}
			else
			{
				servicesrunning = false;
			}
			// Both operation branches below run only after this call returns.
			ServicesStartManager.StopAllServicesBlockUI();
			switch (typecase)
			{

				case BackupRestoreType.backup:
					FinishedStoppingServices();
					break;
				case BackupRestoreType.restore:
					FinishedStoppingServicesForRestore();
					break;
			}

		}

		/// <summary>
		/// Paths are built by plain concatenation, so the path constants must carry their own
		/// separators. Any existing archive is deleted first because ZipFile.CreateFromDirectory
		/// throws when the destination file already exists.
		/// </summary>
		private void FinishedStoppingServices()
		{

			if (!Directory.Exists(backupDirectory))
			{
				Directory.CreateDirectory(backupDirectory);
			}

			if (backupdb)
			{
				PostDataOnUIThread(ActionDescription, Properties.Resources.BackupRestore_Backingupdatabase);
				string fullbackupDB = backupDirectory + Constants.resourcesmysqlpath;
				if (!Directory.Exists(fullbackupDB))
				{
					Directory.CreateDirectory(fullbackupDB);
				}
				string fullbackupname = fullbackupDB + Constants.resourcesArchiveFileName;
				if (File.Exists(fullbackupname))
				{
					File.Delete(fullbackupname);
				}
				// includeBaseDirectory is false, so archive entries are relative to the database
				// folder itself.
				System.IO.Compression.ZipFile.CreateFromDirectory(MAMPCore.Settings.Settings.GetAllUsersDBFolder(), fullbackupname, System.IO.Compression.CompressionLevel.Fastest, false);
			}
			if (backuphosts)
			{
				// With no hosts, no host folder or JSON file is written, but the finished message
				// below is still shown.
				if (data.HostsCollection.Count > 0)
				{
					PostDataOnUIThread(ActionDescription, Properties.Resources.BackupRestore_Backingupfiles);
					string fullbackupHosts = backupDirectory + Constants.resourcesvhpath;
					if (!Directory.Exists(fullbackupHosts))
					{
						Directory.CreateDirectory(fullbackupHosts);
					}
					foreach (VirtualHosts host in data.HostsCollection)
					{
						// Only entries of the host type get an archive; a host with an empty
						// document root gets a folder but no zip, which restore skips because it
						// checks File.Exists.
						if (host.GroupType == (int)VirtualHosts.VirtualHostType.host)
						{
							string fullbackupHostname = fullbackupHosts + host.servername;
							if (!Directory.Exists(fullbackupHostname))
							{
								Directory.CreateDirectory(fullbackupHostname);
							}
							string fullbackupname = FileManager.ClearExcessBackSlashes(fullbackupHostname + "\\" + Constants.resourcesArchiveFileName);
							if (File.Exists(fullbackupname))
							{
								File.Delete(fullbackupname);
							}
							if (host.documentroot != null && host.documentroot != string.Empty)
							{
								System.IO.Compression.ZipFile.CreateFromDirectory(host.documentroot, fullbackupname, System.IO.Compression.CompressionLevel.Fastest, false);
							}
						}
					}
					// The whole collection is saved, group entries included.
					// ReferenceLoopHandling.Ignore skips any property that would point back into
					// an object already being written.
					string hostsjson = JsonConvert.SerializeObject(data.HostsCollection, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
					FileManager.SaveTextToFile(fullbackupHosts + Constants.resourcesVHSettingsFile, hostsjson);
				}
				PostDataOnUIThread(ActionDescription, "Finished file backup.");
			}
		}
		delegate void ProgressDelegate(String sMessage);
		private void ShowZipFileNames(string message)
		{
			PostDataOnUIThread(FileDescription, message);
		}

		private void StartedAllServices()
		{
		}

		private void FinishedStoppingServicesForRestore()
		{
			// Reads from backupDirectory\contents\..., and the joined backslashes pass through
			// ClearExcessBackSlashes. Either the database archive or the host list may be missing,
			// and each part is restored on its own.
			string fullbackupDB = FileManager.ClearExcessBackSlashes(backupDirectory + "\\" + Constants.resourcescontents + Constants.resourcesmysqlpath + Constants.resourcesArchiveFileName);
			string fullbackupHosts = FileManager.ClearExcessBackSlashes(backupDirectory + "\\" + Constants.resourcescontents + Constants.resourcesvhpath);
			string fullbackupHostPath = FileManager.ClearExcessBackSlashes($"{fullbackupHosts}{Constants.resourcesVHSettingsFile}");
			if (File.Exists(fullbackupDB))
			{
				PostDataOnUIThread(ActionDescription, Properties.Resources.BackupRestore_Restoringdatabase);
				// ZipDecompress replaces files of the same name, but files not in the archive
				// stay in place.
				FileManager.ZipDecompress(fullbackupDB, MAMPCore.Settings.Settings.GetAllUsersDBFolder());
			}
			if (File.Exists(fullbackupHostPath))
			{

				string json = FileManager.LoadTextFromFile(fullbackupHostPath);
				var hostdata = JsonConvert.DeserializeObject<ICollection<VirtualHosts>>(json);
				foreach (VirtualHosts host in hostdata)
				{
					string hostpath = FileManager.ClearExcessBackSlashes($"{fullbackupHosts}\\{host.servername}\\{Constants.resourcesArchiveFileName}");
					PostDataOnUIThread(ActionDescription, Properties.Resources.BackupRestore_Restoringfiles);
					// Files go to the document root recorded in the backup, not the one in the
					// current model.
					if (host.GroupType == (int)VirtualHosts.VirtualHostType.host && File.Exists(hostpath))
					{
						FileManager.ZipDecompress(hostpath, host.documentroot);
					}
					// Saved entries other than the vhwithgroup and vhwithoutgroup types are merged
					// by id. A matching model entry is replaced only if it is a host, and an
					// unmatched one is appended. If two model entries share an id, SingleOrDefault
					// throws and the worker ends with an error.
					if (host.GroupType != (int)VirtualHosts.VirtualHostType.vhwithgroup && host.GroupType != (int)VirtualHosts.VirtualHostType.vhwithoutgroup)
					{
						VirtualHosts apphostdata = data.HostsCollection.SingleOrDefault(apphost => apphost.id == host.id);
						// HostsCollection is changed on the UI thread because the window binds to
						// it.
						Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
						{
							if (apphostdata != null)
							{
								if (apphostdata.GroupType == (int)VirtualHosts.VirtualHostType.host)
								{
									int index = data.HostsCollection.IndexOf(apphostdata);
									data.HostsCollection[index] = host;
								}
							}
							else
							{
								data.HostsCollection.Add(host);
							}
						}));
					}
				}
			}
		}

		private void workerInitilizeUIData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// An exception thrown anywhere in DoWork arrives here as e.Error. The window then
			// closes with operationSuccess still false and request not called.
			if (e.Error != null)
			{
				MessageBox.Show(Properties.Resources.BackupRestore_Errorcreatingbackup, Properties.Resources.BackupRestore_Backup, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			else
			{
				if (type == BackupRestoreType.backup)
				{
					MessageBox.Show(Properties.Resources.BackupRestore_Backupsuccess, Properties.Resources.BackupRestore_Backupdone, MessageBoxButton.OK, MessageBoxImage.Information);
				}
				else
				{
					MessageBox.Show(Properties.Resources.BackupRestore_Restoresuccess, Properties.Resources.BackupRestore_Restoredone, MessageBoxButton.OK, MessageBoxImage.Information);
				}
				operationSuccess = true;
				// If neither service was active before the operation, request is not called and
				// the services are left stopped.
				if (request != null && servicesrunning)
				{
					request();
				}
			}
			Close();
		}

	}
}
