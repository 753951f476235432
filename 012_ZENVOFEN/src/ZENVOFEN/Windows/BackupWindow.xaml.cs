/*
 * Lets the user choose what to back up (hosts, database, or both) and a target folder. It then
 * hands the work to a modal BackupRestoreWindow and closes itself only if that window reports
 * success. A folder is refused when IsPathInPath matches it against any host's document root. An
 * existing contents folder must be confirmed before it is overwritten.
 */
using Infrastructure.Services;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Windows;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Utility;
using MAMPCore.Settings;
using System.IO;
using Properties = ZENVOFEN.Properties;

namespace ZENVOFEN.Windows
{
	public partial class BackupWindow : MetroWindow
	{
		IModel data { get; set; }
		ServiceHelper.HandleRequest request { get; set; }
		public BackupWindow(IModel context, ServiceHelper.HandleRequest request)
		{
			InitializeComponent();
			this.request = request;
			data = context;
			DataContext = data;
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void SelectBackupFolder()
		{
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The flattened list reaches hosts nested in groups, so a folder under any of
				// their document roots is caught, which would otherwise be zipped into its own
				// backup.
				ICollection<VirtualHosts> flatlist = VirtualHostsHelper.GetFlatVirtualHostList(data.HostsCollection, true);
				foreach (VirtualHosts host in flatlist)
				{
					if(FileManager.IsPathInPath(host.documentroot, dialog.SelectedPath))
					{
						MessageBox.Show("MAMP PRO can't backup inside path used by host: " + host.servername, "Backup path", MessageBoxButton.OK, MessageBoxImage.Warning);
						return;
					}
				}
				
				// Appends the contents subfolder with a trailing backslash, the form
				// BackupRestoreWindow appends its path constants to.
				string fullbackupPath = FileManager.CreateFullPath(dialog.SelectedPath, string.Empty, Settings.GetBaseMampPath(), false);
				fullbackupPath = FileManager.ClearExcessBackSlashes(fullbackupPath + "\\" + Constants.resourcescontents + "\\");
				if (Directory.Exists(fullbackupPath))
				{
					// Answering No returns without starting anything, leaving this window open.
					if (MessageBox.Show(Properties.Resources.BackupWindow_ConfirmOverwrite, Properties.Resources.BackupWindow_ConfirmOverwriteCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
					{
						BackupRestoreWindow window = new BackupRestoreWindow(data, request, fullbackupPath, backuphosts.IsChecked.Value, backupdb.IsChecked.Value);
						window.ShowDialog();
						if (window.operationSuccess)
						{
							Close();
						}
					}
				}
				else
				{
					BackupRestoreWindow window = new BackupRestoreWindow(data, request, fullbackupPath, backuphosts.IsChecked.Value, backupdb.IsChecked.Value);
					window.ShowDialog();
					if (window.operationSuccess)
					{
						Close();
					}
				}

			}
		}

		private void Button_Click_2(object sender, RoutedEventArgs e)
		{
			// At least one of the two checkboxes must be ticked before a folder is asked for.
			if (!backuphosts.IsChecked.Value && !backupdb.IsChecked.Value)
			{
				MessageBox.Show(Properties.Resources.Backup_SelectOneMessage, Properties.Resources.ControlPanel_SelectExtrasTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			else
			{
				SelectBackupFolder();
			}
		}


		private void FileBackupMethod()
		{
			string filename = "backup.mampbackup";
			Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.FileName = filename; // Default file name
			dlg.Filter = Properties.Resources.Backup_FileFilter;
			dlg.FilterIndex = 0;
			dlg.RestoreDirectory = true;
			dlg.ShowDialog();
			Stream stream;
			if ((stream = dlg.OpenFile()) != null)
			{
				stream.Close();
			}
			filename = dlg.FileName;
			var directory = dlg.InitialDirectory;
			BackupRestoreWindow window = new BackupRestoreWindow(data, request, filename, backuphosts.IsChecked.Value, backupdb.IsChecked.Value);
			window.ShowDialog();
			if (window.operationSuccess)
			{
				Close();
			}


		}
	}

}
