/*
 * Presents one file or directory of a workspace as a node in a lazily loaded tree, and carries the
 * context-menu and drag-and-drop actions for that node. Each instance wraps a FileDir and, when it
 * is given one, the Workspace whose document root, selection and host settings the actions read. A
 * rename reaches the disk only through the Name setter while IsInEditMode is on, and the
 * RenameFile command turns that mode on and off. Commands are created on first read and then
 * cached. Each command acts on the file system through FileManager and asks the user with message
 * boxes before overwrites and deletes.
 */
using MAMPCore.Model;
using MAMPCore.Utility;
using ZENVOFEN.Properties;
using ZENVOFEN.Commands;
using ZENVOFEN.Model;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using static MAMPCore.Utility.ServiceHelper;

namespace ZENVOFEN.ViewModels
{
    public class SingleItemViewModel : TreeViewItemViewModel, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Backing data that Name, FullPath and IsDir read and write.
        /// </summary>
        FileDir _filedir;
        /// <summary>
        /// Flag stored by OpenWithItems; setting it is what fills the open-with menu.
        /// </summary>
        private bool _openWithItems;
        /// <summary>
        /// True when this node is a directory whose path equals the workspace's document root; the
        /// constructors that take a workspace compute it.
        /// </summary>
        private bool _isDocumentRoot;
        /// <summary>
        /// Stays null when the node is built with a constructor that takes no workspace;
        /// LoadChildren hands it on to every child.
        /// </summary>
        private Workspace _workspace;

        /// <summary>
        /// Created empty on first read of OpenWithMenuItems and filled by InitOpenWith.
        /// </summary>
        private ObservableCollection<OpenWithApplicationItem> _openWithMenuItems;

        /// <summary>
        /// Top-level node with no parent and no workspace; the base adds the lazy-load placeholder
        /// only when the entry is a directory.
        /// </summary>
        public SingleItemViewModel(FileDir region) : base(null, true, region.IsDir)
        {
            this._filedir = region;
        }

        /// <summary>
        /// Top-level node tied to a workspace. IsDocumentRoot uses exact, case-sensitive string
        /// equality, so with documentRoot C:\www the paths C:\www\ and c:\www give false.
        /// </summary>
        public SingleItemViewModel(FileDir region, Workspace workspace) : base(null, true, region.IsDir)
        {
            this._filedir = region;
            _workspace = workspace;
            IsDocumentRoot = _workspace.documentRoot == _filedir.Path && IsDir == true;
        }

        /// <summary>
        /// Child node built through the two-argument base constructor, which adds the placeholder
        /// child whether or not the entry is a directory; no workspace is set.
        /// </summary>
        public SingleItemViewModel(FileDir region, SingleItemViewModel parent) : base(parent, true)
        {
            this._filedir = region;
        } 

        /// <summary>
        /// Child node built by LoadChildren. The IsDir argument decides whether a placeholder child
        /// is added, and the workspace is shared with the parent. The parameter hides the property,
        /// so this.IsDir is what reads the FileDir flag.
        /// </summary>
        public SingleItemViewModel(FileDir region, SingleItemViewModel parent,bool IsDir, Workspace workspace) : base(parent, true,IsDir)
        {
            this._filedir = region;
            _workspace = workspace;
            IsDocumentRoot = _workspace.documentRoot == _filedir.Path && this.IsDir == true;
        }

        /// <summary>
        /// Fills OpenWithMenuItems with the applications registered for this file's extension. It
        /// runs only for files and only while the menu is empty, so once the menu has items, later
        /// calls do nothing.
        /// </summary>
        private void InitOpenWith()
        {
            if(IsDir == false && OpenWithMenuItems.Count() < 1)
            {
                string ext = FileManager.GetFileNameExtension(Name);
                // A missing leading dot is added before the registry lookup, e.g. php becomes
                // .php.
                if (ext.StartsWith(".") == false)
                {
                    ext = "." + ext;
                }

                // Each registered application becomes one menu item carrying its name, executable
                // path, icon and derived name.
                foreach(var app in FileManager.RegistryGetRegisteredApplicationExtended(ext).ToList())
                {
                    OpenWithMenuItems.Add(new OpenWithApplicationItem()
                    {
                        Title = app.Name,
                        AppExecutablePath = app.Path, 
                        AppIcon = app.IconBitmapImage,
                        AppDerivedName = app.AppDerivedName
                    });
                }
            }
        }


        public FileDir Filedir
        {
            get
            {
                return _filedir;
            }
            set
            {
                _filedir = value;
            }
        }

        /// <summary>
        /// Every write first calls InitOpenWith, so the first write fills the menu, whatever value
        /// is written.
        /// </summary>
        public bool OpenWithItems 
        {
            get
            {
                return _openWithItems;
            }
            set
            {
                InitOpenWith();
                _openWithItems = value;
                RaisePropertyChanged("OpenWithItems");
            }
        }

        /// <summary>
        /// Reading returns the FileDir name. A write in edit mode first renames on disk. If
        /// RenameFileAfterCommand returns false, the setter returns without storing the name,
        /// raising a change or leaving edit mode. Otherwise, and always outside edit mode, it
        /// stores the value, raises the change and turns edit mode off.
        /// </summary>
        public string Name
        {
            get
            {
                return this._filedir.Name;
            }
            set
            {
                if(IsInEditMode && RenameFileAfterCommand(value) == true )
                {
                    this._filedir.Name = value;
                }
                else if(IsInEditMode)
                {
                    // The user declined an overwrite, so the old name stays and the editor stays
                    // open.
                    return;
                }
                else
                {
                    this._filedir.Name = value;
                }

                RaisePropertyChanged("Name");
                IsInEditMode = false;

            }
        }

        /// <summary>
        /// Disk path of the entry; delete, duplicate, copy-path and URL building all start from it.
        /// </summary>
        public string FullPath
        {
            get
            {
                return this._filedir.Path;
            }
            set
            {
                this._filedir.Path = value;
                RaisePropertyChanged("Path");

            }
        }

        /// <summary>
        /// Reads and writes the FileDir flag, which decides folder versus file handling in rename,
        /// delete, drop and the open-with menu.
        /// </summary>
        public bool IsDir
        {
            get
            {
                return this._filedir.IsDir;
            }
            set
            {
                this._filedir.IsDir = value;
                RaisePropertyChanged("IsDir");

            }
        }
        public bool IsDocumentRoot
        {
            get
            {
                return _isDocumentRoot;
            }
            set
            {
                _isDocumentRoot = value;
                RaisePropertyChanged("IsDocumentRoot");
            }
        }
        public Workspace workspace
        {
            get
            {
                return _workspace;
            }
            set
            {
                _workspace = value;
                RaisePropertyChanged("workspace");
            }
        }

        /// <summary>
        /// Never returns null, because the collection is created on first read.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ZENVOFEN.Model.OpenWithApplicationItem> OpenWithMenuItems
        {
            get 
            {
                if(_openWithMenuItems == null)
                {
                    _openWithMenuItems = new System.Collections.ObjectModel.ObservableCollection<Model.OpenWithApplicationItem>();
                }
                return _openWithMenuItems;
            }
            set
            {
                _openWithMenuItems = value;
            }
        }

        /// <summary>
        /// Renames the entry on disk inside its parent folder and reports whether the caller may
        /// store the new name. basePath is the parent directory of the current path plus a
        /// backslash, e.g. C:\www\a.php gives C:\www\. When the name is unchanged it returns true
        /// without touching the disk. It returns false only when the user refuses to overwrite an
        /// existing target.
        /// </summary>
        private bool RenameFileAfterCommand(string value)
        {
            string basePath = System.IO.Path.GetDirectoryName(_filedir.Path) + "\\";
            basePath = FileManager.ClearExcessBackSlashes(basePath);
            if (_filedir.IsDir == true && _filedir.Name != value)
            {
                if (FileManager.DoesDirectoryExists(basePath + value) == true)
                {
                    if (System.Windows.MessageBox.Show("Directory already exists with the same name. Would you like to overwrite existing directory?", "Confirm overwrite", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return false;
                    }

                }
                // Once the user confirms, the directory rename is attempted even though the target
                // exists.
                FileManager.RenameDirectory(basePath+_filedir.Name , basePath + value);
            }
            else if (_filedir.Name != value)
            {
                if (FileManager.FileExists(basePath + value) == true)
                {
                    if (System.Windows.MessageBox.Show("File already exists with the same name. Would you like to overwrite existing file?", "Confirm overwrite", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return false;
                    }
                    // An existing target file is deleted before the move unless it differs from
                    // the current name only in letter case, as in a.php to A.php. On a
                    // case-insensitive file system that target is the file being renamed, so the
                    // move alone changes the case.
                    if (string.Equals(_filedir.Name, value, StringComparison.OrdinalIgnoreCase) == false)
                    {
                        System.IO.File.Delete(basePath + value);
                    }
                }
                System.IO.File.Move(basePath + _filedir.Name, basePath + value);
            }
            return true;
        }

        /// <summary>
        /// The base class calls this the first time the node is expanded while it holds its
        /// placeholder. It adds one child per entry returned for this path, and each child shares
        /// this node's workspace.
        /// </summary>
        protected override void LoadChildren()
        {
            foreach (FileDir fls in FileManager.GetFilesDirsWrapped(_filedir.Path))
                base.Children.Add(new SingleItemViewModel(fls, this, fls.IsDir, workspace));
        }


        #region RenameFileCommand

        private ICommand _EscapeEditNameCommand;

        /// <summary>
        /// Created on first read and cached, so every binding gets the same instance; the other
        /// commands below follow the same pattern.
        /// </summary>
        public ICommand EscapeEditNameCommand
        {
            get
            {
                return _EscapeEditNameCommand
                        ?? (_EscapeEditNameCommand = new RelayCommand(
                          param => EscapeEditName(param)));
            }
        }

        /// <summary>
        /// Assigns the current name to itself. In edit mode the rename check sees no change and
        /// returns true, so the setter only raises the change and leaves edit mode, with nothing
        /// renamed.
        /// </summary>
        private object EscapeEditName(object param)
        {
            this.Name = this.Name;
            return null;
        }


        private ICommand _EditNameCommand;

        public ICommand EditNameCommand
        {
            get
            {
                return _EditNameCommand
                        ?? (_EditNameCommand = new RelayCommand(
                          param => EditName(param)));
            }
        }

        /// <summary>
        /// Sends the edited text through the Name setter, so in edit mode it renames on disk; a
        /// parameter that is not a string becomes null.
        /// </summary>
        private object EditName(object param)
        {
            this.Name = param as string;
            return null;
        }


        private ICommand _RenameFileCommand;

        public ICommand RenameFileCommand
        {
            get
            {
                return _RenameFileCommand
                        ?? (_RenameFileCommand = new RelayCommand(
                          RenameFile));
            }
        }

        /// <summary>
        /// Toggles edit mode: a second call closes the editor without renaming anything.
        /// </summary>
        void RenameFile(object obj)
        {
            if(IsInEditMode==true)
            {
                IsInEditMode = false;
                return;
            }

            IsInEditMode = true;

        }

        /// <summary>
        /// Same toggle as the overload above, without a parameter.
        /// </summary>
        void RenameFile()
        {
            if (IsInEditMode == true)
            {
                IsInEditMode = false;
                return;
            }

            IsInEditMode = true;
        }
        #endregion

        #region DuplicateFileCommand

        private ICommand _duplicateFileCommand;

        public ICommand DuplicateFileCommand
        {
            get
            {
                return _duplicateFileCommand
                        ?? (_duplicateFileCommand = new RelayCommand(
                          DuplicateFile));
            }
        }
        /// <summary>
        /// Copies the file passed as the parameter into this node's parent folder, under the first
        /// free name. For index.php with an extension of .php, it tries index- Copy.php, then
        /// index- Copy (1).php, index- Copy (2).php and so on, until FileExists returns false. Only
        /// files are checked when looking for a free name.
        /// </summary>
        void DuplicateFile(object obj)
        {
            SingleItemViewModel singleItemViewModel = obj as SingleItemViewModel;
            string reg = FileManager.GetFileNameFromPath(singleItemViewModel.FullPath);
            string ext = FileManager.GetFileNameExtension(singleItemViewModel.FullPath);

            // Replace removes every occurrence of the extension text in the name, not only the
            // trailing one.
            string pureFileName = reg.Replace(ext, String.Empty);
            string destinationFile = String.Empty;
            string appendString = "- Copy";
            string appendNumber = String.Empty;
            int i = 0;

            string basePath = System.IO.Path.GetDirectoryName(_filedir.Path) + "\\";
            basePath = FileManager.ClearExcessBackSlashes(basePath);
            while (true)
            {
                destinationFile = basePath+pureFileName + appendString + appendNumber + ext;
                if (FileManager.FileExists(destinationFile) == false)
                {
                    break;
                }
                i++;
                appendNumber = " (" + i.ToString() + ")";

            }
            FileManager.CopyFile(singleItemViewModel.FullPath, destinationFile, false);

        }


        #endregion 

        #region DeleteFileCommand

        private ICommand _deleteFileCommand;

        public ICommand DeleteFileCommand
        {
            get
            {
                return _deleteFileCommand
                        ?? (_deleteFileCommand = new RelayCommand(
                          DeleteFile));
            }
        }
        /// <summary>
        /// Asks once, then deletes the item passed as the parameter, as a folder or as a file
        /// according to its IsDir; answering No leaves the disk untouched.
        /// </summary>
        void DeleteFile(object obj)
        {
            SingleItemViewModel singleItemViewModel = obj as SingleItemViewModel;
            if (System.Windows.MessageBox.Show("Are you sure you want to delete file " + singleItemViewModel.Name + "?", "Confirm overwrite", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            if (singleItemViewModel.IsDir == true)
            {
                FileManager.DeleteDirectory(singleItemViewModel.FullPath);
            }
            else
            {
                FileManager.DeleteFile(singleItemViewModel.FullPath);
            }
        }


        #endregion

        #region OpenWithCommand

        private ICommand _OpenWithCommand;

        public ICommand OpenWithCommand
        {
            get
            {
                return _OpenWithCommand
                        ?? (_OpenWithCommand = new RelayCommand(
                          OpenWithApplication));
            }
        }

        /// <summary>
        /// Runs the chosen application on the item currently selected in the workspace's
        /// recent-files tree, which need not be this node. The parameter is a command line. If it
        /// contains %1, the selected path replaces it, so "C:\app\x.exe" "%1" becomes
        /// "C:\app\x.exe" "C:\www\a.php"; otherwise the path is appended in quotes after a space. A
        /// null parameter or an empty selection ends at the warning box.
        /// </summary>
        void OpenWithApplication(object obj)
        {
            var commandArgument = obj as string;
            if (commandArgument != null
                && commandArgument.Contains("%1"))
            {
                SingleItemViewModel selected = GetSelected();
                if (selected != null)
                {
                    string commandArgumentSelected = commandArgument.Replace("%1", selected.FullPath);
                    OpenDocumentOnSystem(commandArgumentSelected);
                    return;
                }
            }
            else if (commandArgument != null)
            {
                SingleItemViewModel selected = GetSelected();
                if (selected != null)
                {
                    string commandArgumentSelected = commandArgument  + " \""+selected.FullPath+"\"";
                    OpenDocumentOnSystem(commandArgumentSelected);
                    return;

                }
            }

            System.Windows.MessageBox.Show("BRIDATIA PRO could not open file in selected application.", "Open with...", MessageBoxButton.OK, MessageBoxImage.Warning);

        }

        /// <summary>
        /// Returns the tree selection held by the workspace's RecentFiles, or null when nothing is
        /// selected.
        /// </summary>
        private SingleItemViewModel GetSelected()
        {
            if (workspace.RecentFiles.SelectedItemInTree != null)
            {
                return workspace.RecentFiles.SelectedItemInTree;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The whole line is lower-cased, then split at the first ".exe", because ".*?" is lazy.
        /// Everything up to there is the executable and the rest is the argument. Example:
        /// "c:\app\x.exe" "c:\www\a.php" gives the command c:\app\x.exe and the argument
        /// "c:\www\a.php" (leading space kept).
        /// </summary>
        protected bool OpenDocumentOnSystem(string page)
        {
            
            
            try
            {
                page = page.ToLower();
                Match matchDefault = Regex.Match(page, @".*?\.exe");
                
                // When the lowercased line contains no .exe, nothing is started and the method
                // still returns true.
                if (matchDefault.Success)
                {
                    string command = matchDefault.Value;
                    // Quotes around the executable are stripped; the argument keeps its lowercased
                    // path.
                    command = command.TrimStart('\"').TrimEnd('\"');
                    // Replace removes every occurrence of the matched prefix, and what is left is
                    // the argument.
                    string argument = page.Replace(matchDefault.Value, string.Empty);
                    argument = argument.TrimStart('\"');

                    // The process is started in the background; a failure reported through the
                    // error callback shows a warning but does not change this method's return
                    // value.
                    ProcessStartHelper.DoStartProcessShowWindowFromBackground(string.Empty, command, argument, () =>
                    {
                    }, (exceptionArg) =>
                    {
                        System.Windows.MessageBox.Show("BRIDATIA PRO could not start selected application.", "Open with...", MessageBoxButton.OK, MessageBoxImage.Warning);

                    });

                }
                // true means the line was handed on or held no .exe, not that the application
                // actually started.
                return true;
            }
            catch (Exception er)
            {
                // Reached only when an exception is thrown here synchronously; the message shows
                // the lowercased line.
                System.Windows.MessageBox.Show(ZENVOFEN.Properties.Resources.WindowBase_Couldnotopen + " " + page, ZENVOFEN.Properties.Resources.WindowBase_CouldnotopenTitle, MessageBoxButton.OK, MessageBoxImage.Warning);

            }
            return false;
        }


        #endregion

        #region CopyPathClipboardCommand

        private ICommand _copyPathClipboardCommand;

        public ICommand CopyPathClipboardCommand
        {
            get
            {
                return _copyPathClipboardCommand
                        ?? (_copyPathClipboardCommand = new RelayCommand(
                          CopyPathClipboard));
            }
        }
        /// <summary>
        /// Copies the full path of the parameter item. Any exception from the clipboard is ignored,
        /// so a failed copy gives no message.
        /// </summary>
        void CopyPathClipboard(object obj)
        {
            SingleItemViewModel singleItemViewModel = obj as SingleItemViewModel;
            try
            {
                Clipboard.SetText(singleItemViewModel.FullPath);
            }
            catch (Exception)
            {
            }
        }


        #endregion
        #region CopyUrlClipboardCommand

        private ICommand _copyUrlClipboardCommand;

        public ICommand CopyUrlClipboardCommand
        {
            get
            {
                return _copyUrlClipboardCommand
                        ?? (_copyUrlClipboardCommand = new RelayCommand(
                          CopyUrlClipboard));
            }
        }
        /// <summary>
        /// Copies the URL built by CreateUrlForHostAndFileName. That call sits outside the try, so
        /// its exceptions are not caught here.
        /// </summary>
        void CopyUrlClipboard(object obj)
        {
            SingleItemViewModel singleItemViewModel = obj as SingleItemViewModel;
            string url = CreateUrlForHostAndFileName(singleItemViewModel);                
            try
            {
                Clipboard.SetText(url);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Creates url for host and file name.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public string CreateUrlForHostAndFileName(SingleItemViewModel data)
        {
            FileInfo fileInfo = new FileInfo(data.FullPath);
            // Removes every occurrence of the document root from the path, then turns the rest
            // into a forward-slash path with no leading slash. Example: root C:\www and path
            // C:\www\blog\a.php give \blog\a.php, then /blog/a.php, then blog/a.php.
            string innerpath = data.FullPath.Replace(data.workspace.documentRoot, string.Empty);
            innerpath = FileManager.ChangeBackSlashToSlash(innerpath);
            innerpath = FileManager.ClearExcessSlashes(innerpath);
            innerpath = innerpath.TrimStart('/');

            return ConstructUrl(data.workspace.hostname, innerpath, data.workspace.Port, data.workspace.IsSSL, data.workspace.defaultPort);
        }

        private string ConstructUrl(string hostname, string innerpath, string port, bool isSSL, int defaultPort)
        {
            string portString = string.Empty;
            if (string.IsNullOrEmpty(port) == true)
            {
                portString = ":" + defaultPort.ToString();
            }
            else
            {
                portString = ":" + port;
            }

            string beginning = "http://";
            if (isSSL == true)
            {
                beginning = "https://";
            }

            return beginning + hostname + portString + "/" + innerpath;
        }
        #endregion

        #region SelectCellCommand


        private DelegateCommand<object> _selectCellCommand;

        /// <summary>
        /// Created on first read and cached.
        /// </summary>
        public DelegateCommand<object> SelectCellCommand
        {
            get
            {
                if (_selectCellCommand == null)
                    _selectCellCommand = new DelegateCommand<object>(OnCellSelected);
                return _selectCellCommand;
            }
        }

        private void OnCellSelected(object obj)
        {
        }


        #endregion 

        #region DRAG DROP

        /// <summary>
        /// Sets the drag cursor. Assets, whether single or in a collection, always allow Copy.
        /// Anything else is read as a file-drop DataObject, which allows Copy when it holds at
        /// least one path and None otherwise.
        /// </summary>
        public void DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            if(dropInfo.Data is ICollection<MAMPCore.Model.Assets> )
            {
                dropInfo.Effects = DragDropEffects.Copy;
            }
            else if(dropInfo.Data is MAMPCore.Model.Assets)
            {
                dropInfo.Effects = DragDropEffects.Copy;
            }
            else
            {
                var value = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>();
                dropInfo.Effects = value.Any(item =>
                {
                    var extension = Path.GetExtension(item);
                    return true;
                }) ? DragDropEffects.Copy : DragDropEffects.None;
            }
        }
        /// <summary>
        /// Copies dropped content into this node's folder, or into the folder holding this node's
        /// file. Three sources are handled in order: a sequence of Assets, a single Assets, and a
        /// Windows file-drop list. A non-empty drop asks for confirmation once. After that, each
        /// item whose target already exists asks again. Declining at that point returns at once, so
        /// items already copied stay and the rest are skipped.
        /// </summary>
        public void Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            if (dropInfo.Data is IEnumerable<MAMPCore.Model.Assets>)
            {
                var list = ((IEnumerable<MAMPCore.Model.Assets>)dropInfo.Data).Cast<MAMPCore.Model.Assets>().ToList<MAMPCore.Model.Assets>();
                if(list.Count() > 0 )
                {
                    if (System.Windows.MessageBox.Show("Are you sure you want to copy?", "Confirm copy" ,System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                dropInfo.Effects = DragDropEffects.Copy;
                foreach (var assetFile in list)
                {


                    // Target is the dropped item's file name placed under this node's path; for a
                    // file node it goes under that file's folder instead.
                    string destination = FileManager.AppendBackSlashOnEndPath(Filedir.Path) + FileManager.GetFileNameFromPath(assetFile.Name);
                    if(Filedir.IsDir == false)
                    {
                        destination = FileManager.AppendBackSlashOnEndPath(FileManager.GetDirectoryPathFromFileNamePath(Filedir.Path)) + FileManager.GetFileNameFromPath(assetFile.Name);
                    }
                    if(assetFile.IsFolder == false)
                    {

                        if(FileManager.FileExists(destination) == true )
                        {
                            if (System.Windows.MessageBox.Show("Are you sure you want to overwrite file " + destination + " ?", "Confirm overwrite", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                            {
                                return;
                            }
                        }

                        // Files are copied with overwrite set to true, after any existing target
                        // has been confirmed above.
                        FileManager.CopyFile(assetFile.Path, destination, true);
                    }
                    else
                    {
                        if (FileManager.DoesDirectoryExists(destination) == true)
                        {
                            if (System.Windows.MessageBox.Show("Are you sure you want to overwrite folder " + destination + " ?", "Confirm overwrite", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                            {
                                return;
                            }
                        }
                        else
                        {
                            // A missing target folder is created before its contents are copied;
                            // an existing folder is merged into with overwrite set.
                            FileManager.CheckAndCreateDirectory(destination);
                        }
                        FileManager.CopyAllFilesFromSourceToDestination(assetFile.Path,destination,true);

                    }
                }
            }
            else if(dropInfo.Data is Assets)
            {
                // A single dragged asset always asks for copy confirmation, then follows the same
                // file and folder rules as the list branch.
                var list = ((Assets)dropInfo.Data);
                if (System.Windows.MessageBox.Show("Are you sure you want to copy?", "Confirm copy", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                dropInfo.Effects = DragDropEffects.Copy;
                string destination = FileManager.AppendBackSlashOnEndPath(Filedir.Path) + FileManager.GetFileNameFromPath(list.Name);
                if (Filedir.IsDir == false)
                {
                    destination = FileManager.AppendBackSlashOnEndPath(FileManager.GetDirectoryPathFromFileNamePath(Filedir.Path)) + FileManager.GetFileNameFromPath(list.Name);
                }

                if (list.IsFolder == false)
                {
                    if (FileManager.FileExists(destination) == true)
                    {
                        if (System.Windows.MessageBox.Show("Are you sure you want to overwrite file " + destination + " ?", "Confirm overwrite", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                    FileManager.CopyFile(list.Path, destination, true);
                }
                else
                {
                    if (FileManager.DoesDirectoryExists(destination) == true)
                    {
                        if (System.Windows.MessageBox.Show("Are you sure you want to overwrite folder " + destination + " ?", "Confirm overwrite", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                    else
                    {
                        FileManager.CheckAndCreateDirectory(destination);
                    }
                    FileManager.CopyAllFilesFromSourceToDestination(list.Path, destination, true);
                }

            }
            else
            {
                // The data is treated as a file-drop list of paths, and FileManager.IsFile decides
                // for each path whether a file or a whole folder is copied.
                var list = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>().ToList<string>();
                if (list.Count() > 0)
                {
                    if (System.Windows.MessageBox.Show("Are you sure you want to copy files?", "Confirm copy", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                dropInfo.Effects = DragDropEffects.Copy;
                foreach (var fileSourcePath in list)
                {
                    var extension = Path.GetExtension(fileSourcePath);
                    string destination = FileManager.AppendBackSlashOnEndPath(Filedir.Path) + FileManager.GetFileNameFromPath(fileSourcePath);
                    if (Filedir.IsDir == false)
                    {
                        destination = FileManager.AppendBackSlashOnEndPath( FileManager.GetDirectoryPathFromFileNamePath(Filedir.Path)) + FileManager.GetFileNameFromPath(fileSourcePath);
                    }

                    if (FileManager.IsFile(fileSourcePath) == true)
                    {
                        if (FileManager.FileExists(destination) == true)
                        {
                            if (System.Windows.MessageBox.Show("Are you sure you want to overwrite file " + destination + " ?", "Confirm overwrite", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                            {
                                return;
                            }
                        }
                        FileManager.CopyFile(fileSourcePath, destination, true);
                    }
                    else
                    {
                        if (FileManager.DoesDirectoryExists(destination) == true)
                        {
                            if (System.Windows.MessageBox.Show("Are you sure you want to overwrite folder " + destination + " ?", "Confirm overwrite", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                            {
                                return;
                            }
                        }
                        else
                        {
                            FileManager.CheckAndCreateDirectory(destination);
                        }
                        FileManager.CopyAllFilesFromSourceToDestination(fileSourcePath, destination, true);
                    }
                }
            }

        }
        #endregion
    }
}
