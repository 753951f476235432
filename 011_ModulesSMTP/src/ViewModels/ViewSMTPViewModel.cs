/*
 * Backs the SMTP screen with two commands that work on the shared model's smtplogfile setting.
 * ChooseEmailLogCommand opens a folder browser at the log's current folder and, on OK, stores a
 * new path built from the chosen folder and the existing file name. OpenEmailLogCommand opens that
 * file through the shell. Both reach the setting by casting the injected IModel to
 * Infrastructure.Services.Model.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;
using Infrastructure.Services;
using MAMPCore.Settings;
using System.Windows.Forms;
using MAMPCore.Utility;

namespace ModulesSMTP.ViewModels
{
    public class ViewSMTPViewModel : BindableBase
    {
        ICommand _chooseEmailLogCommand;
        ICommand _openEmailLogCommand;

        public IModel data { get; set; }

        public ViewSMTPViewModel(IModel data)
        {
            this.data = data;
            ChooseEmailLogCommand = new DelegateCommand(openChooseDir);
            OpenEmailLogCommand = new DelegateCommand(openEmailLog);

        }

        void openChooseDir()
        {
            // Splits the stored log path, resolved against the base path, into parts: path seeds
            // the dialog and filename is carried into the new setting.
            MAMPCore.Utility.ConstructFilePathsAndNames pathfile = new ConstructFilePathsAndNames((data as Infrastructure.Services.Model).smtplogfile, null, Settings.GetBaseMampPath());

            var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = pathfile.path;

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                // Joins the chosen folder with the old file name relative to the base path, so
                // only the folder changes. Cancelling leaves the setting untouched.
                string newdir = FileManager.CreateFullPath(folderBrowserDialog.SelectedPath, pathfile.filename, Settings.GetBaseMampPath(), false);

                (data as Infrastructure.Services.Model).smtplogfile = newdir;
            }
        }

        void openEmailLog()
        {
            // Opens the relay's log file (relative paths under the base path) with the system's
            // program for it, as the tray opens its logs; a file that cannot be opened stays shut.
            try
            {
                FileManager.ShellOpenTextFile(FileManager.CheckAndCreateRootedPath((data as Infrastructure.Services.Model).smtplogfile, Settings.GetBaseMampPath()));
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Set once in the constructor. The setter raises no change notification, so bound controls
        /// would not see a replacement.
        /// </summary>
        public ICommand ChooseEmailLogCommand
        {
            get
            {
                return _chooseEmailLogCommand;
            }

            set
            {
                _chooseEmailLogCommand = value;
            }
        }

        public ICommand OpenEmailLogCommand
        {
            get
            {
                return _openEmailLogCommand;
            }

            set
            {
                _openEmailLogCommand = value;
            }
        }
    }
}
