// ReSharper disable UnusedMember.Local
// ReSharper disable InconsistentNaming
#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using ZENVOFEN.Properties;
using MAMPCore.Settings;
using MAMPCore.Utility;
using ZENVOFEN.Model;
using ZENVOFEN.Utility;
using Infrastructure.Services;
using CommonResources = ZENVOFEN.Properties.Resources;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for RestoreWindow.xaml
    /// </summary>
    public partial class RestoreWindow
    {
        /// <summary>
        /// The model and the caller's request are kept only to pass on to BackupRestoreWindow when
        /// a restore starts.
        /// </summary>
        private IModel data { get; set; }
        private ServiceHelper.HandleRequest request { get; set; }
        
        public RestoreWindow(IModel context, ServiceHelper.HandleRequest request)
        {
            InitializeComponent();
            this.request = request;
            data = context;
            this.DataContext = data; 
        }

        
        private void btnSelect_Click_1(object sender, RoutedEventArgs e)
        {
            SelectBackupFolder();
        }

        private void SelectBackupFolder()
        {
            System.Windows.Forms.FolderBrowserDialog dlgfolder = new System.Windows.Forms.FolderBrowserDialog();
            // A location already in the text box becomes the folder dialog's starting point;
            // otherwise the dialog opens at its default.
            if (!String.IsNullOrEmpty(tbRestoreLocation.Text))
            {
                dlgfolder.SelectedPath = tbRestoreLocation.Text;
            }
            if (dlgfolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CheckPathForRestore(dlgfolder.SelectedPath);
            }
        }

        /// <summary>
        /// The chosen path is first made full against the base path from Settings. Only a path that
        /// passes the backup check is written to tbRestoreLocation; otherwise a warning is shown
        /// and false is returned.
        /// </summary>
        private bool CheckPathForRestore(string pathtext)
        {
            string resultPath = MAMPCore.Utility.FileManager.CreateFullPath(pathtext, string.Empty, MAMPCore.Settings.Settings.GetBaseMampPath(), false);
            if (CheckIfFolderIsValidBackup(resultPath))
            {
                tbRestoreLocation.Text = resultPath;
                return true;
            }

            MessageBox.Show(CommonResources.RestoreWindow_Restorenobackuperror, CommonResources.RestoreWindow_RestorenobackuperrorCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        private bool CheckIfFolderIsValidBackup(string pathin)
        {
            string myPath = FileManager.CreateFullPath(pathin, string.Empty, MAMPCore.Settings.Settings.GetBaseMampPath(), false);
            // A folder counts as a backup when at least one of the two subfolders, the database
            // one or the hosts one, exists under the resources contents path. The method returns
            // false only when both are missing.
            string fullpathmysql = FileManager.ClearExcessBackSlashes(myPath + "\\" + MAMPCore.Constants.resourcescontents + MAMPCore.Constants.resourcesmysqlpath);
            string fullpathhosts = FileManager.ClearExcessBackSlashes(myPath + "\\" + MAMPCore.Constants.resourcescontents + MAMPCore.Constants.resourcesvhpath);
            if (!Directory.Exists(fullpathmysql) && !Directory.Exists(fullpathhosts))
                return false;
            return true;
        }


        /// <summary>
        /// Lets the user pick one file using the backup filter from resources and writes its name
        /// to tbRestoreLocation; a cancelled dialog leaves the text box unchanged.
        /// </summary>
        private void OpenFileDialogForRestore()
        {
			Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = ZENVOFEN.Properties.Resources.ControlPanel_BackupFilterMask;
            ofd.FilterIndex = 0;
            ofd.RestoreDirectory = true;
            ofd.Multiselect = false;
            bool? dialog = ofd.ShowDialog();
            if (dialog == true)
            {
                Stream s;
                if ((s = ofd.OpenFile()) != null)
                    s.Close();
                s.Close();
                tbRestoreLocation.Text = ofd.FileName;
            }
		}

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Empty or whitespace-only locations stop here with a warning before any path check
            // runs.
            if (String.IsNullOrEmpty(tbRestoreLocation.Text) || String.IsNullOrWhiteSpace(tbRestoreLocation.Text))
            {
                System.Windows.MessageBox.Show("Please provide location of backup file before restoring.", "Backup location", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }
            // Check first
            if (!CheckPathForRestore(tbRestoreLocation.Text))
            {
                // NOT VALID PATH
                return;
            }

            // Unchecked or indeterminate boxes both count as false.
            bRestoreHosts = restorehosts.IsChecked.GetValueOrDefault();
            bRestoreDBs = restoredb.IsChecked.GetValueOrDefault();

            // The general confirmation text is kept when both options or neither are checked.
            // Example: hosts checked and databases unchecked selects the hosts-only text.
            string messageConfirm = CommonResources.RestoreWindow_ConfirmOverwrite;
            if (bRestoreHosts && !bRestoreDBs)
                messageConfirm = CommonResources.RestoreWindow_ConfirmOverwriteOnlyHosts;
            else if (!bRestoreHosts && bRestoreDBs)
                messageConfirm = CommonResources.RestoreWindow_ConfirmOverwriteOnlyDatabases;

            MessageBoxResult dlgResult =
                System.Windows.MessageBox.Show(messageConfirm,
                    CommonResources.RestoreWindow_ConfirmOverwriteCaption, System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Warning);
            // Only No cancels; Yes goes on to the restore.
            if (dlgResult == MessageBoxResult.No)
                return;

            // The restore runs in a modal BackupRestoreWindow. This window closes only if
            // operationSuccess is set, so a failed or cancelled restore returns here with the same
            // location and options.
            BackupRestoreWindow backupw = new BackupRestoreWindow(data, request, tbRestoreLocation.Text, bRestoreHosts, bRestoreDBs, BackupRestoreWindow.BackupRestoreType.restore);
            backupw.ShowDialog();
            if(backupw.operationSuccess)
                this.Close();
        }

        /// <summary>
        /// Captured from the check boxes when Restore is clicked and passed unchanged to
        /// BackupRestoreWindow.
        /// </summary>
        private bool bRestoreHosts { get; set; }
        private bool bRestoreDBs { get; set; }

        /// <summary>
        /// Closes without restoring anything.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
