/*
 * Document-tab view model for either the start page or a file opened by path, exposing close,
 * title, icon and zoom state. The parameterless constructor gives the start page a fixed title,
 * tip text and ContentId, so that one shared tab is found again when activated. The path
 * constructor sets FilePath, which raises FilePath, FileName and Title and takes the path as
 * ContentId when the file exists. Closing calls the supplied close handler with this instance;
 * saving is not offered and IsDirty is always false.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZENVOFEN.Commands;
using ZENVOFEN.ViewModels.Base;

namespace ZENVOFEN.ViewModels
{
    public class StartPageViewModel : FileBaseViewModel
    {
        /// <summary>
        /// Static converter shared by all instances that turns pack URIs into image sources.
        /// </summary>
        private static ImageSourceConverter ISC = new ImageSourceConverter();
        /// <summary>
        /// Handlers supplied by the path constructor; the close handler is the only one this class
        /// calls.
        /// </summary>
        Workspace.SaveHandler saveHandler = null;
        Workspace.CloseHandler closeHandler = null;

        Workspace.OpenFilePropertiesHandler openFilePropertiesHandler = null;
        Workspace.OpenFileLocationSingleItemHandler openFileLocationOfSingleItem = null;

        private RelayCommand _closeCommand;
        string _filePath = null;
        /// <summary>
        /// Zoom factor that starts at 1; ImageScale keeps it at 0.1 or above when read.
        /// </summary>
        float _imageScale = 1.00f;

        public StartPageViewModel(string filePath, Workspace.SaveHandler saveHandler, Workspace.CloseHandler closeHandler, Workspace.OpenFileLocationSingleItemHandler openFileLocationHandler, Workspace.OpenFilePropertiesHandler openFilePropertiesHandler)
        {
            this.FilePath = filePath;
            this.Title = this.FileName;
            this._imageScale = 1.00f;

            this.saveHandler = saveHandler;
            this.closeHandler = closeHandler;
            this.openFileLocationOfSingleItem = openFileLocationHandler;
            this.openFilePropertiesHandler = openFilePropertiesHandler;
        
            this.IconSource = ISC.ConvertFromInvariantString("pack://application:,,,/Images/document.png") as ImageSource;
        }

        public StartPageViewModel()
        {
            this.Title = "Start Page";
            this.StartPageTip = @"Welcome to Edi. Review the content of the start page to get started.";

            //As we will keep only one copy of the scratch pad around we set
            // the content id so that the same window is located when activated.
            this.ContentId = "{StartPage_ContentId}";
            this._imageScale = 1.00f;
        }

        /// <summary>
        /// Created once and cached; CanClose always returns true, so the command is always enabled.
        /// </summary>
        public override ICommand CloseCommand
        {
            get
            {
                if (this._closeCommand == null)
                {
                    this._closeCommand = new RelayCommand(p => this.OnClose(), p => this.CanClose());
                }
                return this._closeCommand;
            }
        }

        private bool CanClose()
        {
            //Start page can always close.
            return true;
        }

        /// <summary>
        /// Does nothing when no close handler was passed, as is the case for the parameterless
        /// constructor.
        /// </summary>
        private void OnClose()
        {
            if (this.closeHandler != null)
            {
                this.closeHandler(this);
            }
        }

        /// <summary>
        /// Returning null leaves any Save binding without a command.
        /// </summary>
        public override ICommand SaveCommand
        {
            get
            {
                return null;  // We cannot save the start page.
            }
        }

        #region File Operations
        public override ImageSource IconSource
        {
            get
            {
                // A new ImageSource is converted from the pack URI on every read.
                return ISC.ConvertFromInvariantString("pack://application:,,,/Images/document.png") as ImageSource;
            }
        }

        public string StartPageTip { get; set; }

        public override bool IsDirty
        {
            get
            {
                return false;
            }
            set
            {
                // Any write throws NotSupportedException, so callers must not set IsDirty on this
                // type.
                throw new NotSupportedException("Start page cannot be saved therfore setting dirty cannot be useful.");
            }
        }

        public override String FilePath
        {
            get
            {
                return this._filePath;
            }
            protected set
            {
                // Setting the same path again raises nothing.
                if (this._filePath != value)
                {
                    this._filePath = value;
                    this.RaisePropertyChanged("FilePath");
                    this.RaisePropertyChanged("FileName");
                    this.RaisePropertyChanged("Title");

                    //Once the file path has been set on the start page we no longer want
                    // to try and locate the window when it is acvived and hence if we
                    // do beeline the content id to the FilePath.
                    if (File.Exists(this._filePath))
                    {
                        this.ContentId = this._filePath;
                    }
                }
            }
        }

        public String FileName
        {
            get
            {
                // With no path the name is Noname.
                if (this.FilePath == null)
                    return "Noname" + (this.IsDirty ? "*" : "");
                else
                    return Path.GetFileName(this.FilePath) + (this.IsDirty ? "*" : "");
            }
        }

        public float ImageScale
        {
            get
            {
                // Reading clamps values below 0.1 and stores the result, so a set of 0.05 reads
                // back as 0.1; the setter itself accepts any value and raises the change.
                if (this._imageScale < 0.1)
                {
                    this._imageScale = 0.1f;
                }
                return this._imageScale;
            }
            set
            {
                this._imageScale = value;
                this.RaisePropertyChanged("ImageScale");
            }
        }
        #endregion
    }
}
