/*
 * Lets the user choose what to back up and where, then runs the backup in a modal
 * BackupRestoreWindow. The start button requires at least one of the host and database boxes to be
 * ticked. A folder dialog then picks the parent folder, and the contents folder under it becomes
 * the target. An existing target needs a Yes before it is overwritten, and this window closes only
 * when the backup window reports operationSuccess.
 */
using MAMPCore.Utility;
using System.IO;
using System.Windows;

namespace MAMPPRO.Windows
{
    public partial class BackupWindow : Window
    {
        private Model.Model data { get; set; }
        private MAMPCore.Utility.ServiceHelper.HandleRequest request { get; set; }


        /// <summary>
        /// request is handed unchanged to each BackupRestoreWindow opened from here.
        /// </summary>
        public BackupWindow(Model.Model context, MAMPCore.Utility.ServiceHelper.HandleRequest request)
        {
            InitializeComponent();
            this.request = request;
            data = context;
            DataContext = data;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SelectBackupFolder()
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string localFolderPath;
                localFolderPath = FileManager.CreateFullPath(dialog.SelectedPath, string.Empty, MAMPCore.Settings.Settings.GetBaseMampPath(), false);
                // The target ends with a backslash because BackupRestoreWindow appends its
                // sub-paths with no separator of its own.
                localFolderPath = FileManager.ClearExcessBackSlashes(localFolderPath + @"\" + MAMPCore.Constants.resourcescontents + @"\");

                // An existing contents folder may hold an earlier backup; answering No returns
                // with nothing done.
                if (Directory.Exists(localFolderPath))
                {
                    if (MessageBox.Show(Properties.Resources.BackupWindow_ConfirmOverwrite, Properties.Resources.BackupWindow_ConfirmOverwriteCaption, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
                    {
                        //overwrite
                        BackupRestoreWindow bwwindow = new BackupRestoreWindow(data, this.request, localFolderPath, backuphosts.IsChecked.Value, backupdb.IsChecked.Value);
                        // ShowDialog blocks until the backup window closes, so operationSuccess is
                        // final when read.
                        bwwindow.ShowDialog();
                        if (bwwindow.operationSuccess)
                        {
                            Close();
                        }

                    }
                }
                else
                {
                    //folder doesn't exist, create and start
                    BackupRestoreWindow bwwindow = new BackupRestoreWindow(data, this.request, localFolderPath, backuphosts.IsChecked.Value, backupdb.IsChecked.Value);
                    bwwindow.ShowDialog();
                    if (bwwindow.operationSuccess)
                    {
                        Close();
                    }
                }

            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value throws if a box is indeterminate (null); with both boxes cleared a
            // warning is shown and no dialog opens.
            if (!backuphosts.IsChecked.Value && !backupdb.IsChecked.Value)
            {
                MessageBox.Show(Properties.Resources.Backup_SelectOneMessage, Properties.Resources.ControlPanel_SelectExtrasTitle, System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

            }
            else
            {
                SelectBackupFolder();
            }
        }

        private void FileBackupMethod()
        {
            var filename = "backup.mampbackup";
            Microsoft.Win32.SaveFileDialog dialog;
            dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.FileName = filename;
            dialog.Filter = Properties.Resources.Backup_FileFilter;
            dialog.FilterIndex = 0;
            dialog.RestoreDirectory = true;

            dialog.ShowDialog();
            Stream stream;
            if ((stream = dialog.OpenFile()) != null)
            {
                stream.Close();
            }
            filename = dialog.FileName;
            var path = dialog.InitialDirectory;

            // The chosen file path, not a folder, becomes the backup target, with the default
            // backup type.
            BackupRestoreWindow bwwindow = new BackupRestoreWindow(data, this.request, filename, backuphosts.IsChecked.Value, backupdb.IsChecked.Value);
            bwwindow.ShowDialog();
            if (bwwindow.operationSuccess)
            {
                Close();
            }

        }
    }
}
