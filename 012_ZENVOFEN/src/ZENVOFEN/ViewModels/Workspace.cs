using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using ZENVOFEN.Commands;
using ZENVOFEN.Edit.Languages;
using ZENVOFEN.ViewModels.Base;

namespace ZENVOFEN.ViewModels
{
    /// <summary>
    /// Data context of a host's editor window: the open documents, the file manager of the host's
    /// document root and the language menu, with the save, close, location and properties handlers
    /// that each document calls.
    /// </summary>
    public class Workspace : ViewModelBase
    {
        public delegate void SaveHandler(FileBaseViewModel fileToSave, bool saveAsFlag);
        public delegate void CloseHandler(FileBaseViewModel fileToClose);
        public delegate void OpenFileLocationSingleItemHandler(SingleItemViewModel item);
        public delegate void OpenFilePropertiesHandler(FileBaseViewModel file);

        /// <summary>
        /// The open documents. Every path through Activate leaves at most one of them active.
        /// </summary>
        private readonly ObservableCollection<FileBaseViewModel> _files = new ObservableCollection<FileBaseViewModel>();
        private ICommand _openFileCommand;

        public ObservableCollection<FileBaseViewModel> Files
        {
            get { return _files; }
        }

        public ObservableCollection<IMenuItemEx> MenuLanguages { get; } = new ObservableCollection<IMenuItemEx>();

        public RecentFilesViewModel RecentFiles { get; set; }

        public string documentRoot { get; set; }

        public string hostname { get; set; }

        public string Port { get; set; }

        public bool IsSSL { get; set; }

        public int defaultPort { get; set; }

        /// <summary>
        /// A message the editor window shows when it is activated next.
        /// </summary>
        public string MessageOnActivate { get; set; }

        /// <summary>
        /// Opens the file of a file-manager item (the command parameter) in the editor.
        /// </summary>
        public ICommand OpenFileCommand
        {
            get
            {
                // Made on first read and reused afterwards; folders are ignored.
                return _openFileCommand ?? (_openFileCommand = new RelayCommand(p =>
                {
                    SingleItemViewModel item = p as SingleItemViewModel;
                    if (item != null && !item.IsDir)
                    {
                        Open(item.FullPath);
                    }
                }));
            }
        }

        /// <summary>
        /// A file already open is activated; otherwise it is loaded into a new document.
        /// </summary>
        public FileViewModel Open(string filepath)
        {
            // Paths compare without case, as on Windows, so differently cased spellings of one
            // file share a document. Only FileViewModel items are searched.
            FileViewModel fileViewModel = _files.OfType<FileViewModel>().FirstOrDefault(f => string.Equals(f.FilePath, filepath, StringComparison.OrdinalIgnoreCase));
            if (fileViewModel == null)
            {
                // The document gets this workspace's handlers, so its save, close, location and
                // properties requests come back here.
                fileViewModel = new FileViewModel(filepath, Save, Close, OpenFileLocation, OpenFileProperties, this);
                _files.Add(fileViewModel);
            }
            Activate(fileViewModel);
            return fileViewModel;
        }

        /// <summary>
        /// Applies the language chosen in the menu to the active document.
        /// </summary>
        public void ChangeEditorHighlighting(string language)
        {
            // With no active document, the language choice is dropped.
            FileViewModel active = _files.OfType<FileViewModel>().FirstOrDefault(f => f.IsActive);
            if (active != null)
            {
                active.ChangeLocalEditorHighlighting(language);
            }
        }

        private void Activate(FileBaseViewModel file)
        {
            foreach (FileBaseViewModel item in _files)
            {
                // A file not in the list leaves every document inactive.
                item.IsActive = item == file;
            }
        }

        private void Save(FileBaseViewModel fileToSave, bool saveAsFlag)
        {
            FileViewModel file = fileToSave as FileViewModel;
            // Documents of other kinds, or without text, are ignored.
            if (file == null || file.Document == null)
            {
                return;
            }
            string path = file.FilePath;
            // A document without a path always asks for one, even on a plain save.
            if (saveAsFlag || string.IsNullOrEmpty(path))
            {
                SaveFileDialog dlg = new SaveFileDialog();
                if (!string.IsNullOrEmpty(path))
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(path);
                    dlg.FileName = Path.GetFileName(path);
                }
                // ShowDialog returns null or false when cancelled; both leave the document unsaved
                // and dirty.
                if (dlg.ShowDialog() != true)
                {
                    return;
                }
                path = dlg.FileName;
            }
            // If the write throws, the document stays dirty and keeps its old path.
            File.WriteAllText(path, file.Document.Text);
            file.IsDirty = false;
            // The comparison is ordinal, so a save-as that only changes case also updates the
            // path.
            if (path != file.FilePath)
            {
                file.SetFilePath(path);
            }
        }

        private void Close(FileBaseViewModel fileToClose)
        {
            // Cancel keeps the document open; No closes it without saving.
            if (fileToClose.IsDirty)
            {
                MessageBoxResult result = MessageBox.Show("Save changes to " + Path.GetFileName(fileToClose.FilePath) + "?", "Close", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
                if (result == MessageBoxResult.Yes)
                {
                    Save(fileToClose, false);
                }
            }
            _files.Remove(fileToClose);
        }

        /// <summary>
        /// Shows the item (or, with none, the active document) selected in the file explorer.
        /// </summary>
        private void OpenFileLocation(SingleItemViewModel item)
        {
            // With no item, the active document is used; with neither, nothing opens.
            string path = item != null ? item.FullPath : _files.FirstOrDefault(f => f.IsActive)?.FilePath;
            if (!string.IsNullOrEmpty(path))
            {
                // The path is quoted so that spaces and commas in it do not split the /select
                // argument.
                Process.Start("explorer.exe", "/select,\"" + path + "\"");
            }
        }

        /// <summary>
        /// Opens the shell's properties dialog of the document's file.
        /// </summary>
        private void OpenFileProperties(FileBaseViewModel file)
        {
            if (file == null || string.IsNullOrEmpty(file.FilePath))
            {
                return;
            }
            SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
            // The shell checks cbSize against the native size. Measuring at run time gives the
            // right size for both 32- and 64-bit processes.
            info.cbSize = Marshal.SizeOf(info);
            info.lpVerb = "properties";
            info.lpFile = file.FilePath;
            info.nShow = 5;
            info.fMask = 0x0000000C; // SEE_MASK_INVOKEIDLIST
            ShellExecuteEx(ref info);
        }

        /// <summary>
        /// CharSet.Auto binds the wide ShellExecuteExW, matching the struct's string marshalling.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        /// <summary>
        /// Field order and types must follow the native SHELLEXECUTEINFO layout exactly, or the
        /// shell reads the wrong fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            public string lpVerb;
            public string lpFile;
            public string lpParameters;
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }
    }
}
