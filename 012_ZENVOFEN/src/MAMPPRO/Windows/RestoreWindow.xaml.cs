namespace MAMPPRO.Windows
{
    using System;
    using System.IO;
    using System.Windows;
    using MAMPCore.Settings;
    using MAMPCore.Utility;
    using MAMPPRO.Model;
    using Microsoft.Win32;
    using WinForms = System.Windows.Forms;

    /// <summary>
    /// Interaction logic for RestoreWindow.xaml
    /// </summary>
    public partial class RestoreWindow : Window
    {
        /// <summary>
        /// Data context.
        /// </summary>
        private MAMPPRO.Model.Model data
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets ServiceHelper.HandleRequest.
        /// </summary>
        private ServiceHelper.HandleRequest request
        {
            get; set;
        }

        /// <summary>
        /// Initializes a new instance of the RestoreWindow class.
        /// </summary>
        /// <param name="context">Model.</param>
        /// <param name="request">HandleRequest.</param>
        public RestoreWindow(MAMPPRO.Model.Model context, ServiceHelper.HandleRequest request)
        {
            this.InitializeComponent();
            this.request = request;
            this.data = context;
            this.DataContext = this.data;
        }

        /// <summary>
        /// Handles the Click event of the btnSelect.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Parameters.</param>
        private void btnSelect_Click_1(object sender, RoutedEventArgs e)
        {
            this.SelectBackupFolder();
        }

        /// <summary>
        /// Opens Folder Dialog.
        /// </summary>
        private void SelectBackupFolder()
        {
            WinForms.FolderBrowserDialog fbd = new WinForms.FolderBrowserDialog();
            if (!string.IsNullOrEmpty(tbRestoreLocation.Text))
            {
                // The folder dialog opens at the current text when there is some; otherwise it
                // uses its own default location.
                fbd.SelectedPath = tbRestoreLocation.Text;
            }

            WinForms.DialogResult result = fbd.ShowDialog();

            if (result == WinForms.DialogResult.OK)
            {
                // The result is ignored here. An invalid choice shows a warning and leaves the
                // text box unchanged.
                this.CheckPathForRestore(fbd.SelectedPath);
            }
        }

        /// <summary>
        /// Check if path is valid.
        /// </summary>
        /// <param name="pathtext">Path string.</param>
        /// <returns>Status.</returns>
        private bool CheckPathForRestore(string pathtext)
        {
            // Relative input is resolved against the base install path, so the text box always
            // ends up holding a full path.
            string path = FileManager.CreateFullPath(pathtext, string.Empty, MAMPCore.Settings.Settings.GetBaseMampPath(), false);

            // Check here if it's a backup path.
            bool check = this.CheckIfFolderIsValidBackup(path);

            if (!check)
            {
                MessageBox.Show(Properties.Resources.RestoreWindow_Restorenobackuperror, Properties.Resources.RestoreWindow_RestorenobackuperrorCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // The text box is updated only after the folder passes the check, so Restore never
                // works on an unchecked path.
                tbRestoreLocation.Text = path;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if folder is valid backup.
        /// </summary>
        /// <param name="pathin">String path.</param>
        /// <returns>Status.</returns>
        private bool CheckIfFolderIsValidBackup(string pathin)
        {
            string path = FileManager.CreateFullPath(pathin, string.Empty, MAMPCore.Settings.Settings.GetBaseMampPath(), false);

            // Check here if it's a backup path.
            string checkdb = FileManager.ClearExcessBackSlashes(path + "\\" + MAMPCore.Constants.resourcescontents + MAMPCore.Constants.resourcesmysqlpath);
            string checkvh = FileManager.ClearExcessBackSlashes(path + "\\" + MAMPCore.Constants.resourcescontents + MAMPCore.Constants.resourcesvhpath);

            // A folder counts as a backup if it has either the MySQL data folder or the virtual
            // hosts folder; both are not required.
            if (!Directory.Exists(checkdb) && !Directory.Exists(checkvh))
            {
                // no backup
                return false;
            }

            return true;
        }

        /// <summary>
        /// Open File Dialog to select backup.
        /// </summary>
        private void OpenFileDialogForRestore()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = Properties.Resources.ControlPanel_BackupFilterMask;
            openFileDialog.FilterIndex = 0;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false;

            Nullable<bool> result = openFileDialog.ShowDialog();

            // Process open file dialog box results.
            if (result == true)
            {
                // Open selected file.
                Stream filestream;
                // OpenFile returns a stream, and it is opened here only to check that the file can
                // be read before its name is kept.
                if ((filestream = openFileDialog.OpenFile()) != null)
                {
                    filestream.Close();
                }

                filestream.Close();

                this.tbRestoreLocation.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Handles the Click event of restorebtn.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Parameters.</param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Check if restore path is valid.
            if (!this.CheckPathForRestore(tbRestoreLocation.Text))
            {
                // not valid, return.
                return;
            }

            // Are you sure?
            if (MessageBox.Show(Properties.Resources.RestoreWindow_ConfirmOverwrite, Properties.Resources.RestoreWindow_ConfirmOverwriteCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // The restore itself runs in the BackupRestoreWindow dialog, using the path that
                // was checked and, if needed, rewritten above.
                BackupRestoreWindow bw = new BackupRestoreWindow(this.data, this.request, tbRestoreLocation.Text, true, true, BackupRestoreWindow.BackupRestoreType.restore);
                bw.ShowDialog();

                // On failure this window stays open, so the user can pick another folder or try
                // again.
                if (bw.operationSuccess)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Handles the Click event of cancelbtn.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Parameters.</param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
