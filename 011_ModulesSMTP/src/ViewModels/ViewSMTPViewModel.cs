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

        public IModel data { get; set; }

        /// <summary>
        /// The injected model is assumed to be the concrete Model; any other type makes the casts
        /// below yield null.
        /// </summary>
        public ViewSMTPViewModel(IModel data)
        {
            this.data = data;
            ChooseEmailLogCommand = new DelegateCommand(openChooseDir);

        }

        void openChooseDir()
        {
            // Splits the saved log path into folder and file name so the dialog opens at the
            // current folder.
            MAMPCore.Utility.ConstructFilePathsAndNames pathfile = new ConstructFilePathsAndNames((data as Infrastructure.Services.Model).smtplogfile, null, Settings.GetBaseMampPath());

            var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = pathfile.path;

            // Cancelling the dialog leaves the saved log path unchanged.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                // Keeps the old file name and joins it to the chosen folder, relative to the base
                // path.
                string newdir = FileManager.CreateFullPath(folderBrowserDialog.SelectedPath, pathfile.filename, Settings.GetBaseMampPath(), false);

                (data as Infrastructure.Services.Model).smtplogfile = newdir;
            }
        }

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
    }
}
