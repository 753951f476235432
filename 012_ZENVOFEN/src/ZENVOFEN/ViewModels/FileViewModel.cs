/*
 * Backs one editor tab for a text file. It loads the file into an AvalonEdit TextDocument, picks
 * syntax highlighting from the file extension, and exposes editor settings, find/replace state and
 * zoom as bindable properties. Setting the path is the main flow: SetFilePathOut stores the path
 * and raises notices, and when the file exists it fills the language menu once, chooses
 * highlighting, resets the view flags and reads the text. Save, close, open-location and
 * properties commands do no work here; they call the workspace handler delegates given to the
 * constructor. Find, replace and print requests reach the view by changing a string property to a
 * fresh value, and dropped files are passed to the workspace's Open.
 */
using GongSolutions.Wpf.DragDrop;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using MAMPCore.Model;
using MAMPCore.Utility;
using ZENVOFEN.Commands;
using ZENVOFEN.Edit.Languages;
using ZENVOFEN.ViewModels.Base;
using ZENVOFEN.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ZENVOFEN.ViewModels
{
    /// <summary>
    /// View model for one open document tab; it also accepts files dragged onto the editor through
    /// the GongSolutions IDropTarget interface.
    /// </summary>
    public class FileViewModel : FileBaseViewModel, IDropTarget
    {
        #region Fields

        /// <summary>
        /// Shared by every instance to turn pack URI strings into tab icon images.
        /// </summary>
        private static ImageSourceConverter ISC = new ImageSourceConverter();
        private Workspace.SaveHandler saveHandler;
        private Workspace.CloseHandler closeHandler;
        private Workspace.OpenFilePropertiesHandler openFilePropertiesHandler;
        private Workspace.OpenFileLocationSingleItemHandler openFileLocationOfSingleItem;
        /// <summary>
        /// May be null. SetFilePathOut checks it, but EditorLanguageSelected and Drop call into it
        /// directly, so those paths need a workspace.
        /// </summary>
        private readonly Workspace workspace = null;
        private string _filePath;
        private TextDocument _document;
        private IHighlightingDefinition _highlightdef;
        private Boolean _isDirty;
        private bool mIsReadOnly = false;
        private string mIsReadOnlyReason = string.Empty;
        private bool mWordWrap = false;
        private bool mShowLineNumbers = false;
        /// <summary>
        /// Default editor options: tab characters are kept rather than turned into spaces, and the
        /// indentation size is 2.
        /// </summary>
        private TextEditorOptions mTextOptions = new TextEditorOptions()
        {
            ConvertTabsToSpaces = false,
            IndentationSize = 2
        };
        private int _offset;
        /// <summary>
        /// Zero means the size was never set; the FontSizeText getter turns it into 12.
        /// </summary>
        private int _FontSizeText;
        private Boolean _CodeFolding;
        private RelayCommand _saveCommand;
        private RelayCommand _saveAsCommand;
        private RelayCommand _closeCommand;
        private RelayCommand _openFileLocationCommand;
        private RelayCommand _openFilePropertiesCommand;
        private RelayCommand _printDocumentCommand;
        private int _selectedTabItem;
        private string _printDocumentString;
        private bool _IsReplaceDisAllowed;
        private string _findBoxText;
        private string _replaceBoxText;
        private ICommand _findNextCommand;
        private ICommand _replaceCommand;
        private ICommand _replaceAllCommand;
        private string _findText;
        private string _replaceText;
        private string _replaceAllText;
        private bool _cbSearchUp;
        private bool _cbCaseSensitive;
        private bool _cbRegex;
        private bool _cbWildcards;
        private bool _cbWholeWord;
        #endregion

        #region Constructors

        /// <summary>
        /// Opens an existing file. The workspace is stored before FilePath is set because setting
        /// FilePath runs SetFilePathOut, which reads workspace to build the language menu.
        /// </summary>
        public FileViewModel(string filePath, Workspace.SaveHandler saveHandler, Workspace.CloseHandler closeHandler, Workspace.OpenFileLocationSingleItemHandler openFileLocationHandler, Workspace.OpenFilePropertiesHandler openFilePropertiesHandler, Workspace workspace)
        {
            this.workspace = workspace;
            this.FilePath = filePath;
            // The Title getter always returns FileName, so this assignment only forwards the
            // current name to the base class.
            Title = FileName;
            this.saveHandler = saveHandler;
            this.closeHandler = closeHandler;
            this.openFileLocationOfSingleItem = openFileLocationHandler;
            this.openFilePropertiesHandler = openFilePropertiesHandler;
            IconSource = ISC.ConvertFromInvariantString("pack://application:,,,/Images/document.png") as ImageSource;
            PostInitilize();
        }

        /// <summary>
        /// Creates a new, unsaved document with no path. IsDirty is set first, so FileName and
        /// Title read "Noname*". No TextDocument is created here, so Document stays null until one
        /// is assigned.
        /// </summary>
        public FileViewModel(Workspace.SaveHandler saveHandler, Workspace.CloseHandler closeHandler, Workspace.OpenFileLocationSingleItemHandler openFileLocationHandler, Workspace.OpenFilePropertiesHandler openFilePropertiesHandler, Workspace workspace)
        {
            this.workspace = workspace;

            this.IsDirty = true;
            Title = FileName;
            this.saveHandler = saveHandler;
            this.closeHandler = closeHandler;
            this.openFileLocationOfSingleItem = openFileLocationHandler;
            this.openFilePropertiesHandler = openFilePropertiesHandler;
            IconSource = ISC.ConvertFromInvariantString("pack://application:,,,/Images/document.png") as ImageSource;

            PostInitilize();
        }

        /// <summary>
        /// Wires the three find/replace commands as Prism DelegateCommands. The string each one
        /// receives becomes the start of the value it publishes.
        /// </summary>
        private void PostInitilize()
        {
            FindNextCommand = new Prism.Commands.DelegateCommand<string>(DoFindNext);
            ReplaceCommand = new Prism.Commands.DelegateCommand<string>(SetReplaceString);
            ReplaceAllCommand = new Prism.Commands.DelegateCommand<string>(SetReplaceAllString);
        }

        // tricking it to update
        private void DoFindNext(string obj)
        {
            // The tick count makes the value differ between calls even for the same search text,
            // e.g. "foo" becomes "foo" followed by the current tick digits.
            obj += DateTime.Now.Ticks.ToString();
            this.FindText = obj;
        }
        private void SetReplaceAllString(string obj)
        {
            obj += DateTime.Now.Ticks.ToString();
            this.ReplaceAllText = obj;
        }
        private void SetReplaceString(string obj)
        {
            obj += DateTime.Now.Ticks.ToString();
            this.ReplaceText = obj;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Public entry point, since the FilePath setter is protected. It behaves like
        /// SetFilePathOut with the default FileShare.Read mode.
        /// </summary>
        public void SetFilePath(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Does nothing when the path is unchanged, so setting the same path again does not reload
        /// the file. When the path does not exist, only the path and its three notices change; the
        /// document, highlighting and flags keep their old values.
        /// </summary>
        public void SetFilePathOut(string value, bool overrideFileShare = false)
        {
            if (_filePath != value)
            {
                _filePath = value;
                this.RaisePropertyChanged("FilePath");
                this.RaisePropertyChanged("FileName");
                this.RaisePropertyChanged("Title");

                if (File.Exists(_filePath))
                {

                    string extension = FileManager.GetFileNameExtension(_filePath);
                    // Drops the dot and upper-cases the extension, e.g. ".php" becomes "PHP", to
                    // match highlighting definition names.
                    extension = extension.Replace(".", String.Empty).ToUpper(); // convert to upper for languages AvalonEditor definitions.


                    // Placeholder that is replaced once the file text is read below.
                    _document = new TextDocument();


                    if (workspace != null && workspace.MenuLanguages != null)
                    {
                        // The shared language menu is filled only while it is empty, so the first
                        // file loaded populates it and later files reuse it.
                        if (workspace.MenuLanguages.Count == 0)
                        {
                            EditorLangaugesManager.InitializeLanguages(HighlightingManager.Instance.HighlightingDefinitions.ToList(), workspace.MenuLanguages, this);
                        }

                    }

                    extension = FileManager.FixWellKnowApplicationExtensions(extension);

                    // Now Load Designated Application Highlight.
                    string FileHighlight = FileManager.ReturnApplicationHiglightForExtension(extension);
                    // Falls back to the PHP definition when no definition matches the name
                    // returned for the extension.
                    ChangeLocalEditorHighlighting(FileHighlight);

                    // Sets the field directly, bypassing the IsDirty setter, so no IsDirty, Title
                    // or FileName notice is raised here.
                    _isDirty = false;

                    // These per-file view settings are reset on every load.
                    this.IsReadOnly = false;
                    this.ShowLineNumbers = false;
                    this.WordWrap = false;

                    // Checks the file system read-only attribute. When it is set, the tab becomes
                    // read-only and a reason message is provided for the view.
                    if ((File.GetAttributes(_filePath) & FileAttributes.ReadOnly) != 0)
                    {
                        this.IsReadOnly = true;
                        this.IsReadOnlyReason = "This file cannot be edit because another process is currently writting to it.\nChange the file access permissions or save the file in a different location if you want to edit it.";
                    }

                    if (overrideFileShare)
                    {
                        // Shares read and write access, so a file another process holds open for
                        // writing can still be read. It asks only for read access, so a read-only
                        // file can be loaded too.
                        using (FileStream fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (StreamReader reader = ICSharpCode.AvalonEdit.Utils.FileReader.OpenStream(fs, Encoding.UTF8))
                        {
                            _document = new TextDocument(reader.ReadToEnd());
                        }
                    }
                    else
                    {
                        // FileShare.Read lets others only read, so the open throws an IOException
                        // when another process already holds the file open for writing. Nothing
                        // here catches it, so it reaches whoever set the path; overrideFileShare
                        // is the way to avoid this.
                        using (FileStream fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (StreamReader reader = ICSharpCode.AvalonEdit.Utils.FileReader.OpenStream(fs, Encoding.UTF8))
                        {
                            // Assigns the field rather than the Document property, so the freshly
                            // loaded file stays not dirty and no Document notice is raised.
                            _document = new TextDocument(reader.ReadToEnd());
                        }

                    }

                     // The content id is set to the full path only after a successful load.
                     ContentId = _filePath;
                }

            }
        }

        #endregion

        #region File Manager Variables

        /// <summary>
        /// The setter is protected and always goes through SetFilePathOut with the default share
        /// mode.
        /// </summary>
        public override string FilePath
        {
            get { return _filePath; }
            protected set
            {
                SetFilePathOut(value);
            }
        }

        /// <summary>
        /// A trailing "*" marks unsaved changes. For example, a dirty "C:\site\index.php" yields
        /// "index.php*", and a null path yields "Noname" or "Noname*".
        /// </summary>
        public string FileName
        {
            get
            {
                if (FilePath == null)
                {
                    return "Noname" + (IsDirty ? "*" : "");
                }
                return Path.GetFileName(FilePath) + (IsDirty ? "*" : "");
            }
        }

        /// <summary>
        /// Swapping in a different TextDocument marks the tab dirty. Edits typed into the same
        /// TextDocument do not pass through this setter.
        /// </summary>
        public TextDocument Document
        {
            get { return _document; }
            set
            {
                if (_document != value)
                {
                    _document = value;
                    this.RaisePropertyChanged("Document");
                    IsDirty = true;
                }
            }
        }


        public IHighlightingDefinition HighlightDef
        {
            get { return _highlightdef; }
            set { 
                    if(_highlightdef != value)
                    {
                        _highlightdef = value;
                        this.RaisePropertyChanged("HighlightDef"); 
                    }
                
                }
        }

        /// <summary>
        /// The getter ignores any stored title and always returns FileName, so the tab text follows
        /// the path and the dirty mark.
        /// </summary>
        public string Title
        {
            get { return FileName; }
            set
            {
                base.Title = value;
            }
        }

        /// <summary>
        /// Also raises Title and FileName, because both include the "*" dirty marker.
        /// </summary>
        public override bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    this.RaisePropertyChanged("IsDirty");
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("FileName");
                }
            }
        }

        public bool IsReadOnly
        {
            get { return mIsReadOnly; }
            protected set
            {
                if (mIsReadOnly != value)
                {
                    mIsReadOnly = value;
                    RaisePropertyChanged("IsReadOnly");
                }
            }
        }
        public string IsReadOnlyReason
        {
            get { return mIsReadOnlyReason; }
            protected set
            {
                if (mIsReadOnlyReason != value)
                {
                    mIsReadOnlyReason = value;
                    RaisePropertyChanged("IsReadOnlyReason");
                }
            }
        }

        public bool WordWrap
        {
            get { return mWordWrap; }
            set
            {
                if (mWordWrap != value)
                {
                    mWordWrap = value;
                    RaisePropertyChanged("WordWrap");
                }
            }
        }

        public bool ShowLineNumbers
        {
            get { return mShowLineNumbers; }
            set
            {
                if (mShowLineNumbers != value)
                {
                    mShowLineNumbers = value;
                    RaisePropertyChanged("ShowLineNumbers");
                }
            }
        }

        public TextEditorOptions TextOptions
        {
            get { return mTextOptions; }
            set
            {
                if (mTextOptions != value)
                {
                    mTextOptions = value;
                    RaisePropertyChanged("TextOptions");
                }
            }
        }

        /// <summary>
        /// Raises its notice on every assignment, even when the value is unchanged.
        /// </summary>
        public int Offset
        {
            get { return _offset; }
            set
            {
                _offset = value;
                RaisePropertyChanged("Offset");
            }
        }

        /// <summary>
        /// Font tempalte size -- Max font, Min font and return size.
        /// </summary>
        public int FontSizeText
        {
            // Clamps the size on every read and writes the clamped value back: 0 becomes 12, below
            // 5 becomes 5, and above 75 becomes 75. Zoom-in at 75 stores 76, and the next read
            // returns 75 again.
            get
            {
                if (_FontSizeText == 0) { _FontSizeText = 12; }
                if (_FontSizeText < 5) { _FontSizeText = 5; }
                if (_FontSizeText > 75) { _FontSizeText = 75; }
                return _FontSizeText;
            }
            set
            {
                // Stores the value unclamped; the range is enforced on the next read.
                _FontSizeText = value; ;
                RaisePropertyChanged("FontSizeText");
            }
        }

        public Boolean CodeFolding
        {
            get { return _CodeFolding; }
            set
            {
                _CodeFolding = value;
                RaisePropertyChanged("CodeFolding");
            }
        }

        public override ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    // Created once on first use. CanSave ties availability to IsDirty.
                    _saveCommand = new RelayCommand(par => OnSave(par), par => CanSave(par));
                }
                return _saveCommand;
            }
        }

        private bool CanSave(object parameter)
        {
            return IsDirty;
        }

        private void OnSave(object parameter)
        {
            if (saveHandler != null)
            {
                // False asks the handler for a plain save; OnSaveAs passes true for save-as.
                saveHandler(this, false);
            }
        }

        public ICommand SaveAsCommand
        {
            get
            {
                if (_saveAsCommand == null)
                {
                    _saveAsCommand = new RelayCommand(par => OnSaveAs(par), par => CanSaveAs(par));
                }
                return _saveAsCommand;
            }
        }

        private bool CanSaveAs(object parameter)
        {
            // Save-as is also offered only while there are unsaved changes.
            return IsDirty;
        }

        private void OnSaveAs(object parameter)
        {
            if (saveHandler != null)
            {
                saveHandler(this, true);
            }
        }

        public override ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(par => OnClose(), par => CanClose());
                }
                return _closeCommand;
            }
        }

        private bool CanClose()
        {
            return true;
        }

        private void OnClose()
        {
            if (closeHandler != null)
            {
                closeHandler(this);
            }
        }

        public ICommand OpenFileLocationCommand
        {
            get
            {
                if (_openFileLocationCommand == null)
                {
                    _openFileLocationCommand = new RelayCommand(par => OnOpenFileLocation(par), par => CanOpenFileLocation());
                }
                return _openFileLocationCommand;
            }
        }

        private bool CanOpenFileLocation()
        {
            return true;
        }

        private void OnOpenFileLocation(object parameter)
        {
            if (openFileLocationOfSingleItem != null)
            {
                // Cast with "as", so a parameter that is not a SingleItemViewModel reaches the
                // handler as null.
                openFileLocationOfSingleItem(parameter as SingleItemViewModel);
            }
        }

        public ICommand OpenFilePropertiesCommand
        {
            get
            {
                if (_openFilePropertiesCommand == null)
                {
                    _openFilePropertiesCommand = new RelayCommand(par => OnOpenFileProperties(par), par => CanOpenFileProperties());
                }
                return _openFilePropertiesCommand;
            }
        }

        private bool CanOpenFileProperties()
        {
            return true;
        }

        private void OnOpenFileProperties(object parameter)
        {
            if (openFilePropertiesHandler != null)
            {
                openFilePropertiesHandler(this);
            }
        }

        public ICommand PrintDocumentCommand
        {
            get
            {
                if (_printDocumentCommand == null)
                {
                    _printDocumentCommand = new RelayCommand(par => OnPrint(par), par => CanPrint(par));
                }
                return _printDocumentCommand;
            }
        }

        private bool CanPrint(object parameter)
        {
            return true;
        }

        private void OnPrint(object parameter)
        {
            // A new GUID always differs from the previous value, so every print request raises
            // PrintDocumentString for the view to react to.
            PrintDocumentString = Guid.NewGuid().ToString();
        }

        public int SelectedTabItem
        {
            get { return this._selectedTabItem; }
            set
            {
                if (_selectedTabItem != value)
                {
                    this._selectedTabItem = value;
                    this.RaisePropertyChanged("SelectedTabItem");
                }
            }
        }

        public string PrintDocumentString
        {
            get { return this._printDocumentString; }
            set
            {
                if (_printDocumentString != value)
                {
                    this._printDocumentString = value;
                    this.RaisePropertyChanged("PrintDocumentString");
                }
            }
        }

        public bool IsReplaceDisAllowed
        {
            get { return _IsReplaceDisAllowed; }
            set
            {
                if (_IsReplaceDisAllowed != value)
                {
                    _IsReplaceDisAllowed = value;
                    RaisePropertyChanged("IsReplaceDisAllowed");
                }

            }
        }
        string _editorLanguageSelected;

        public string EditorLanguageSelected
        {
            get { return _editorLanguageSelected; }
            set
            {
                if (_editorLanguageSelected != value)
                {
                    _editorLanguageSelected = value;
                    RaisePropertyChanged("EditorLanguageSelected");
                    // Every change of language is pushed to the workspace, which must be non-null
                    // here.
                    workspace.ChangeEditorHighlighting(this.EditorLanguageSelected);
                }
            }
        }

        /// <summary>
        /// Looks up the definition by name; an unknown or null lookup result selects the PHP
        /// definition instead.
        /// </summary>
        public void ChangeLocalEditorHighlighting(String language)
        {
            if (HighlightingManager.Instance.GetDefinition(language) != null)
            {
                HighlightDef = HighlightingManager.Instance.GetDefinition(language);
            }
            else
            {
                HighlightDef = HighlightingManager.Instance.GetDefinition("PHP"); // default if so.
            }
        }


        #region Find & Replace Command , Properity, Bindings

        /// <summary>
        /// Unlike most properties above, this setter and the ones below raise their notice even
        /// when the value is unchanged.
        /// </summary>
        public string FindBoxText
        {
            get => _findBoxText;
            set
            {
                this._findBoxText = value;
                RaisePropertyChanged(nameof(FindBoxText));
            }
        }

        public string ReplaceBoxText
        {
            get => _replaceBoxText;
            set
            {
                this._replaceBoxText = value;
                RaisePropertyChanged(nameof(ReplaceBoxText));
            }
        }

        /// <summary>
        /// Assigned once in PostInitilize; the setter raises no notice.
        /// </summary>
        public ICommand FindNextCommand
        {
            get
            {
                return this._findNextCommand;
            }

            set
            {
                this._findNextCommand = value;
            }
        }
        public ICommand ReplaceCommand
        {
            get
            {
                return this._replaceCommand;
            }

            set
            {
                this._replaceCommand = value;
            }
        }
        public ICommand ReplaceAllCommand
        {
            get
            {
                return this._replaceAllCommand;
            }

            set
            {
                this._replaceAllCommand = value;
            }
        }

        // Replace All queries
        public string FindText
        {
            get => this._findText;
            set
            {
                this._findText = value;
                this.RaisePropertyChanged(nameof(this.FindText));
            }
        }
        public string ReplaceText
        {
            get => this._replaceText;
            set
            {
                this._replaceText = value;
                this.RaisePropertyChanged(nameof(this.ReplaceText));
            }
        }
        public string ReplaceAllText
        {
            get => this._replaceAllText;
            set
            {
                this._replaceAllText = value;
                this.RaisePropertyChanged(nameof(this.ReplaceAllText));
            }
        }

        public bool cbSearchUp
        {
            get { return _cbSearchUp; }
            set
            {
                _cbSearchUp = value;
                this.RaisePropertyChanged(nameof(this.cbSearchUp));
            }
        }
        public bool cbCaseSensitive
        {
            get { return _cbCaseSensitive; }
            set
            {
                _cbCaseSensitive = value;
                this.RaisePropertyChanged(nameof(this.cbCaseSensitive));
            }
        }
        public bool cbRegex
        {
            get { return _cbRegex; }
            set
            {
                _cbRegex = value;
                this.RaisePropertyChanged(nameof(this.cbRegex));
            }
        }
        public bool cbWildcards
        {
            get { return _cbWildcards; }
            set
            {
                _cbWildcards = value;
                this.RaisePropertyChanged(nameof(this.cbWildcards));
            }
        }
        public bool cbWholeWord
        {
            get { return _cbWholeWord; }
            set
            {
                _cbWholeWord = value;
                this.RaisePropertyChanged(nameof(this.cbWholeWord));
            }
        }

        ICommand _templateFindReplaceDialogCommand;

        public ICommand TemplateFindReplaceDialogCommand
        {
            get
            {
                // A new RelayCommand is built on every read rather than cached.
                _templateFindReplaceDialogCommand = new RelayCommand(p => OpenFindReplaceDialogForDocument(p));
                return _templateFindReplaceDialogCommand;
            }
        }

        private void OpenFindReplaceDialogForDocument(object obj)
        {
            // The parameter selects the tab, e.g. "1" gives index 1. A null parameter converts to
            // 0, and a non-numeric string throws a FormatException.
            int n = Convert.ToInt32(obj);
            SelectedTabItem = n;
            // Each call opens another modeless dialog window bound to this view model.
            EditorTemplatesFindReplaceDialog editorTemplatesFindReplaceDialog = new EditorTemplatesFindReplaceDialog(this);
            editorTemplatesFindReplaceDialog.Show();
        }

        ICommand _templateZooomInCommand;

        public ICommand TemplateZooomInCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                return _templateZooomInCommand ??
                    (_templateZooomInCommand = new RelayCommand(TemplateZooomIn));
            }
        }

        private void TemplateZooomIn(object obj)
        {
            // The increment reads through the clamping getter, so the size never goes past 75 (and
            // never below 5 when zooming out).
            FontSizeText++;
        }


        ICommand _templateZooomOutCommand;

        public ICommand TemplateZooomOutCommand
        {
            get
            {
                return _templateZooomOutCommand ?? (_templateZooomOutCommand = new RelayCommand(TemplateZooomOut));
            }
        }

        private void TemplateZooomOut(object obj)
        {
            FontSizeText--;
        }

        ICommand _templateZooomResetCommand;

        public ICommand TemplateZooomResetCommand
        {
            get
            {
                return _templateZooomResetCommand ??
                    (_templateZooomResetCommand = new RelayCommand(TemplateZooomReset));
            }
        }

        private void TemplateZooomReset(object obj)
        {
            // Resets to 12, the same size the getter uses when none is set.
            FontSizeText = 12;
        }

        ICommand _templatefindNextOccuranceCommand;
        private ICommand _mouseWhellUpCommand;
        private ICommand _mouseWhellDownCommand;

        public ICommand TemplateFindNextOccuranceCommand
        {
            get
            {
                return _templatefindNextOccuranceCommand ??
                    (_templatefindNextOccuranceCommand = new RelayCommand(FindNextWordOccuranceInEditorText));
            }
        }

        private void FindNextWordOccuranceInEditorText(object obj)
        {
            // Sends an empty search string, so FindText becomes just the tick digits.
            FindNextCommand.Execute(string.Empty);
        }

        public ICommand MouseWhellUpCommand
        {

            get
            {
                // Like TemplateFindReplaceDialogCommand, this getter builds a new command on each
                // read.
                _mouseWhellUpCommand = new RelayCommand(
                    p => MouseWhellUpHandler(p));

                return _mouseWhellUpCommand;
            }
        }

        private void MouseWhellUpHandler(object p)
        {
            FontSizeText++;
        }

        public ICommand MouseWhellDownCommand
        {

            get
            {
                _mouseWhellDownCommand = new RelayCommand(
                    p => MouseWhellDownHandler(p));

                return _mouseWhellDownCommand;
            }

        }

        private void MouseWhellDownHandler(object p)
        {
            FontSizeText--;
        }
        #endregion


        #region DragDrop
        /// <summary>
        /// Allows a copy drop when the data is a non-empty Assets collection or a non-empty file
        /// drop list. A single Assets object leaves Effects untouched. Any other data is cast to
        /// DataObject, and the cast throws if the data is not one.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            // "as" gives null when the data is not an Assets collection, which sends control to
            // the file-list branch.
            List<Assets> assets = (dropInfo.Data as IEnumerable<Assets>)?.Cast<Assets>().ToList();

            if (assets != null)
            {
                // Any with an always-true predicate simply tests that the list is not empty.
                dropInfo.Effects = assets.Any(item => true) ? DragDropEffects.Copy : DragDropEffects.None;
            }
            else
            {
                if (!(dropInfo.Data is Assets))
                {
                    var fileList = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>();
                    dropInfo.Effects = fileList.Any(item => true)
                        ? DragDropEffects.Copy : DragDropEffects.None;
                }
            }

        }

        public void Drop(IDropInfo dropInfo)
        {
            // Assets data is ignored here; only file drop lists are opened.
            if (!(dropInfo.Data is Assets) && !(dropInfo.Data is IEnumerable<Assets>))
            {
                List<string> fileList = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>().ToList();


                int count = 0;
                count = fileList.Count();

                // An empty drop returns before setting Effects.
                if (count < 1)
                {
                    return;
                }

                dropInfo.Effects = DragDropEffects.Copy;

                foreach (var item in fileList)
                {
                    // Directories and missing paths are skipped. Each remaining file is opened
                    // through the workspace, in the order it was dropped.
                    if (FileManager.IsFile(item) && FileManager.FileExists(item))
                    {
                        workspace.Open(item);
                    }
                }


            }

        }



#endregion

        #endregion
    }

}
