using MAMPCore.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using MAMPCore.Model;
using MAMPCore.Utility;
using Prism.Events;
using Prism.Mvvm;

namespace Infrastructure.Services
{
    /// <summary>Gives the text of a host's xip.io address.</summary>
    public delegate string UIDelegateText();

    /// <summary>Called for several hosts at once.</summary>
    public delegate void HandleMultipleHosts();

    /// <summary>Saves after hosts were removed, with the choices of what goes with them: mapped databases, the hosts' databases, all their files, their cloud copies and snapshots.</summary>
    public delegate void HandleRemoveAllHosts(List<VirtualHosts> hosts, bool removeMappedDatabases, bool deleteDatabase, bool deleteAllFiles, bool removeCloud, bool removeSnapshots);

    /// <summary>
    /// The bindable settings data behind the views; each setter raises PropertyChanged with the
    /// property's name. As in the app's ModelTest, a setter of the settings form also marks an
    /// unsaved edit through DataContextChangedState, which keeps its value until the static
    /// finishedInitialization is set, so values filled in while loading are no edits. An edit
    /// made while none is marked calls HandleContextChanged, through which the window enables
    /// Save and Revert. Collections are made on first read; adding or removing hosts marks an edit.
    /// </summary>
    public class Model : BindableBase, IModel
    {
        /// <summary>
        /// Static, so it is shared by every Model, the compare copy included. Until it is set,
        /// DataContextChangedState ignores all writes and stays false.
        /// </summary>
        public static bool finishedInitialization { get; set; }

        public static bool finishedInitializationForRecentHosts { get; set; }

        /// <summary>
        /// Reading HostsCollection here creates it, so the handler is attached to the collection
        /// that exists from construction on.
        /// </summary>
        public Model()
        {
            // Any add, remove, replace or reset marks an edit. The collection property is also
            // raised, so bindings to HostsCollection refresh when its contents change.
            HostsCollection.CollectionChanged += (a, b) => { DataContextChangedState = true; RaisePropertyChanged(nameof(HostsCollection)); };
        }

        /// <summary>
        /// Unlike BindableBase.SetProperty, this assigns and raises even when the value is
        /// unchanged. Writing the same value again to an edit property still marks an edit. Called
        /// from the apacheport setter, propertyName is "apacheport".
        /// </summary>
        private void Set<T>(ref T storage, T value, bool edit, [CallerMemberName] string propertyName = null)
        {
            storage = value;
            if (edit)
            {
                DataContextChangedState = true;
            }
            // Raised after storing and marking, so handlers already see the new value and the edit
            // mark.
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// The first read stores a new empty instance without raising PropertyChanged. Setting a
        /// collection to null and reading it again gives a fresh empty one.
        /// </summary>
        private T GetOrCreate<T>(ref T storage) where T : new()
        {
            if (storage == null)
            {
                storage = new T();
            }
            return storage;
        }

        /// <summary>
        /// Plain auto-properties: they raise no PropertyChanged and never mark an edit.
        /// </summary>
        public IEventAggregator eventAggregator { get; set; }
        public ServiceHelper.HandleRequestWithObject requestCallbackToRemoveHost { get; set; }
        public HandleRemoveAllHosts requestCallbackRemoveAllHosts { get; set; }
        public HandleMultipleHosts handlerMultipleHosts { get; set; }
        public UIDelegateText XioPathHandler { get; set; }
        /// <summary>
        /// Called once per change of the edit mark from false to true, and only after
        /// initialization.
        /// </summary>
        public NetworkHelper.HandleRequest HandleContextChanged { get; set; }
        public VirtualHosts hostToBeInstalled { get; set; }
        public EnumExtrasAction actionInstaller { get; set; }
        public PackageInstalled singleSelectionPackage { get; set; }

        private bool _DataContextChangedState;
        public bool DataContextChangedState
        {
            get { return _DataContextChangedState; }
            set
            {
                // Before initialization even a reset to false is dropped, as are the edits that
                // loading causes.
                if (finishedInitialization)
                {
                    // Only the step from false to true is an edit. Repeated true calls nothing;
                    // writing false rearms the next call.
                    bool edit = value && !_DataContextChangedState;
                    // edit is false here, since true would re-enter this setter.
                    Set(ref _DataContextChangedState, value, false);
                    if (edit)
                    {
                        HandleContextChanged?.Invoke();
                    }
                }
            }
        }

        private bool _IsFCGIModeEnabled;
        /// <summary>
        /// Edit properties pass true. They mark an unsaved change and, on the first one, call
        /// HandleContextChanged.
        /// </summary>
        public bool IsFCGIModeEnabled { get { return _IsFCGIModeEnabled; } set { Set(ref _IsFCGIModeEnabled, value, true); } }

        /// <summary>
        /// Switching the Activate flags never marks an edit.
        /// </summary>
        private bool _ActivateApache;
        public bool ActivateApache { get { return _ActivateApache; } set { Set(ref _ActivateApache, value, false); } }
        private bool _ActivateCloud;
        public bool ActivateCloud { get { return _ActivateCloud; } set { Set(ref _ActivateCloud, value, false); } }
        private bool _ActivateDynDNS;
        public bool ActivateDynDNS { get { return _ActivateDynDNS; } set { Set(ref _ActivateDynDNS, value, false); } }
        private bool _ActivateMemcached;
        public bool ActivateMemcached { get { return _ActivateMemcached; } set { Set(ref _ActivateMemcached, value, false); } }
        private bool _ActivateMySQL;
        public bool ActivateMySQL { get { return _ActivateMySQL; } set { Set(ref _ActivateMySQL, value, false); } }
        private bool _ActivateNginx;
        public bool ActivateNginx { get { return _ActivateNginx; } set { Set(ref _ActivateNginx, value, false); } }
        private bool _ActivateRedis;
        public bool ActivateRedis { get { return _ActivateRedis; } set { Set(ref _ActivateRedis, value, false); } }
        private SortableBindingList<Server> _ActiveServers;
        /// <summary>
        /// Each collection getter below creates its list on first read, so bindings never meet
        /// null.
        /// </summary>
        public SortableBindingList<Server> ActiveServers { get { return GetOrCreate(ref _ActiveServers); } set { Set(ref _ActiveServers, value, false); } }
        private string _AddHostDatabaseName;
        /// <summary>
        /// The add-host page's values are never edits. WordPress_Checked fills AddHostDatabaseName
        /// when it is empty.
        /// </summary>
        public string AddHostDatabaseName { get { return _AddHostDatabaseName; } set { Set(ref _AddHostDatabaseName, value, false); } }
        private string _AddHostDatabasePassword;
        public string AddHostDatabasePassword { get { return _AddHostDatabasePassword; } set { Set(ref _AddHostDatabasePassword, value, false); } }
        private string _AddHostDatabaseUser;
        public string AddHostDatabaseUser { get { return _AddHostDatabaseUser; } set { Set(ref _AddHostDatabaseUser, value, false); } }
        private string _AddHostWordpressAdmin;
        public string AddHostWordpressAdmin { get { return _AddHostWordpressAdmin; } set { Set(ref _AddHostWordpressAdmin, value, false); } }
        private string _AddHostWordpressPassword;
        public string AddHostWordpressPassword { get { return _AddHostWordpressPassword; } set { Set(ref _AddHostWordpressPassword, value, false); } }
        private bool _AltIsPressed;
        public bool AltIsPressed { get { return _AltIsPressed; } set { Set(ref _AltIsPressed, value, false); } }
        private ObservableCollection<ApacheModule> _ApacheModulesList;
        public ObservableCollection<ApacheModule> ApacheModulesList { get { return GetOrCreate(ref _ApacheModulesList); } set { Set(ref _ApacheModulesList, value, false); } }
        private int _apacheport;
        /// <summary>
        /// Ports and startup choices below that pass true count as unsaved settings.
        /// </summary>
        public int apacheport { get { return _apacheport; } set { Set(ref _apacheport, value, true); } }
        private bool _AskToUpdate;
        public bool AskToUpdate { get { return _AskToUpdate; } set { Set(ref _AskToUpdate, value, true); } }
        private ObservableCollection<Assets> _AssetsCollection;
        public ObservableCollection<Assets> AssetsCollection { get { return GetOrCreate(ref _AssetsCollection); } set { Set(ref _AssetsCollection, value, false); } }
        private bool _authenticationsmtp;
        public bool authenticationsmtp { get { return _authenticationsmtp; } set { Set(ref _authenticationsmtp, value, true); } }
        private int _AutoInstallProgressMax;
        /// <summary>
        /// The progress range, value and text are fed while extras install, e.g. from the add-host
        /// page's AutoInstallProgress. None of them is an edit.
        /// </summary>
        public int AutoInstallProgressMax { get { return _AutoInstallProgressMax; } set { Set(ref _AutoInstallProgressMax, value, false); } }
        private int _AutoInstallProgressMin;
        public int AutoInstallProgressMin { get { return _AutoInstallProgressMin; } set { Set(ref _AutoInstallProgressMin, value, false); } }
        private bool _AutoInstallProgressShow;
        public bool AutoInstallProgressShow { get { return _AutoInstallProgressShow; } set { Set(ref _AutoInstallProgressShow, value, false); } }
        private int _AutoInstallProgressValue;
        public int AutoInstallProgressValue { get { return _AutoInstallProgressValue; } set { Set(ref _AutoInstallProgressValue, value, false); } }
        private string _AutoInstallTextDetails;
        public string AutoInstallTextDetails { get { return _AutoInstallTextDetails; } set { Set(ref _AutoInstallTextDetails, value, false); } }
        private bool _boolDBUsersGrant;
        public bool boolDBUsersGrant { get { return _boolDBUsersGrant; } set { Set(ref _boolDBUsersGrant, value, false); } }
        private ObservableCollection<Browser> _BrowsersAll;
        public ObservableCollection<Browser> BrowsersAll { get { return GetOrCreate(ref _BrowsersAll); } set { Set(ref _BrowsersAll, value, false); } }
        private ObservableCollection<Browser> _BrowsersAllList;
        public ObservableCollection<Browser> BrowsersAllList { get { return GetOrCreate(ref _BrowsersAllList); } set { Set(ref _BrowsersAllList, value, false); } }
        private bool _ClearLogsOnStartup;
        public bool ClearLogsOnStartup { get { return _ClearLogsOnStartup; } set { Set(ref _ClearLogsOnStartup, value, true); } }
        private bool _CloudCancelOperation;
        /// <summary>
        /// Cloud state and credentials below never mark an edit.
        /// </summary>
        public bool CloudCancelOperation { get { return _CloudCancelOperation; } set { Set(ref _CloudCancelOperation, value, false); } }
        private string _CloudEncryptionKey;
        public string CloudEncryptionKey { get { return _CloudEncryptionKey; } set { Set(ref _CloudEncryptionKey, value, false); } }
        private string _CloudLogFile;
        public string CloudLogFile { get { return _CloudLogFile; } set { Set(ref _CloudLogFile, value, false); } }
        private bool _CreateIndexFileRoot;
        public bool CreateIndexFileRoot { get { return _CreateIndexFileRoot; } set { Set(ref _CreateIndexFileRoot, value, false); } }
        private ObservableCollection<Databases> _DatabasesCollection;
        public ObservableCollection<Databases> DatabasesCollection { get { return GetOrCreate(ref _DatabasesCollection); } set { Set(ref _DatabasesCollection, value, false); } }
        private ObservableCollection<DatabasesMapper> _DatabasesMapperCollection;
        public ObservableCollection<DatabasesMapper> DatabasesMapperCollection { get { return GetOrCreate(ref _DatabasesMapperCollection); } set { Set(ref _DatabasesMapperCollection, value, false); } }
        private string _DefImageApp;
        public string DefImageApp { get { return _DefImageApp; } set { Set(ref _DefImageApp, value, false); } }
        private string _DefImageAppDerivedName;
        public string DefImageAppDerivedName { get { return _DefImageAppDerivedName; } set { Set(ref _DefImageAppDerivedName, value, false); } }
        private string _DefImageAppPath;
        public string DefImageAppPath { get { return _DefImageAppPath; } set { Set(ref _DefImageAppPath, value, false); } }
        private string _DefMovieApp;
        public string DefMovieApp { get { return _DefMovieApp; } set { Set(ref _DefMovieApp, value, false); } }
        private string _DefMovieAppDerivedName;
        public string DefMovieAppDerivedName { get { return _DefMovieAppDerivedName; } set { Set(ref _DefMovieAppDerivedName, value, false); } }
        private string _DefMovieAppPath;
        public string DefMovieAppPath { get { return _DefMovieAppPath; } set { Set(ref _DefMovieAppPath, value, false); } }
        private string _DefPDFApp;
        public string DefPDFApp { get { return _DefPDFApp; } set { Set(ref _DefPDFApp, value, false); } }
        private string _DefPDFAppDerivedName;
        public string DefPDFAppDerivedName { get { return _DefPDFAppDerivedName; } set { Set(ref _DefPDFAppDerivedName, value, false); } }
        private string _DefPDFAppPath;
        public string DefPDFAppPath { get { return _DefPDFAppPath; } set { Set(ref _DefPDFAppPath, value, false); } }
        private string _DefTextApp;
        public string DefTextApp { get { return _DefTextApp; } set { Set(ref _DefTextApp, value, false); } }
        private string _DefTextAppDerivedName;
        public string DefTextAppDerivedName { get { return _DefTextAppDerivedName; } set { Set(ref _DefTextAppDerivedName, value, false); } }
        private string _DefTextAppPath;
        public string DefTextAppPath { get { return _DefTextAppPath; } set { Set(ref _DefTextAppPath, value, false); } }
        private bool _DisableCloudNewWarning;
        public bool DisableCloudNewWarning { get { return _DisableCloudNewWarning; } set { Set(ref _DisableCloudNewWarning, value, false); } }
        private bool _DisableWarningGroupStart;
        public bool DisableWarningGroupStart { get { return _DisableWarningGroupStart; } set { Set(ref _DisableWarningGroupStart, value, false); } }
        private ObservableCollection<DNSProviders> _dnsModel;
        public ObservableCollection<DNSProviders> dnsModel { get { return GetOrCreate(ref _dnsModel); } set { Set(ref _dnsModel, value, false); } }
        private string _DnsOMaticPassword;
        /// <summary>
        /// The dynamic DNS credentials, interval and start type are edits.
        /// </summary>
        public string DnsOMaticPassword { get { return _DnsOMaticPassword; } set { Set(ref _DnsOMaticPassword, value, true); } }
        private string _DnsOMaticUsername;
        public string DnsOMaticUsername { get { return _DnsOMaticUsername; } set { Set(ref _DnsOMaticUsername, value, true); } }
        private ObservableCollection<DNSProviders> _DNSProviders;
        public ObservableCollection<DNSProviders> DNSProviders { get { return GetOrCreate(ref _DNSProviders); } set { Set(ref _DNSProviders, value, false); } }
        private ObservableCollection<DNSProviders> _DNSProvidersList;
        public ObservableCollection<DNSProviders> DNSProvidersList { get { return GetOrCreate(ref _DNSProvidersList); } set { Set(ref _DNSProvidersList, value, false); } }
        private string _dnsservicelogfile;
        public string dnsservicelogfile { get { return _dnsservicelogfile; } set { Set(ref _dnsservicelogfile, value, true); } }
        private int _DnsStartType;
        public int DnsStartType { get { return _DnsStartType; } set { Set(ref _DnsStartType, value, true); } }
        private int _DnsUpdateInterval;
        public int DnsUpdateInterval { get { return _DnsUpdateInterval; } set { Set(ref _DnsUpdateInterval, value, true); } }
        private string _DocumentRoot;
        /// <summary>
        /// The main DocumentRoot is an edit; the hosts' own roots live in VirtualHosts.
        /// </summary>
        public string DocumentRoot { get { return _DocumentRoot; } set { Set(ref _DocumentRoot, value, true); } }
        private string _DropBoxToken;
        public string DropBoxToken { get { return _DropBoxToken; } set { Set(ref _DropBoxToken, value, false); } }
        private ObservableCollection<VirtualHosts> _DummyHostsCollection;
        public ObservableCollection<VirtualHosts> DummyHostsCollection { get { return GetOrCreate(ref _DummyHostsCollection); } set { Set(ref _DummyHostsCollection, value, false); } }
        private string _DynDnsPassword;
        public string DynDnsPassword { get { return _DynDnsPassword; } set { Set(ref _DynDnsPassword, value, true); } }
        private string _DynDNSUserName;
        public string DynDNSUserName { get { return _DynDNSUserName; } set { Set(ref _DynDNSUserName, value, true); } }
        private string _EasyDynDnsPassword;
        public string EasyDynDnsPassword { get { return _EasyDynDnsPassword; } set { Set(ref _EasyDynDnsPassword, value, true); } }
        private string _EasyDynDnsUsername;
        public string EasyDynDnsUsername { get { return _EasyDynDnsUsername; } set { Set(ref _EasyDynDnsUsername, value, true); } }
        private bool _EditorCodeFold;
        /// <summary>
        /// No editor option marks an edit; they raise PropertyChanged only.
        /// </summary>
        public bool EditorCodeFold { get { return _EditorCodeFold; } set { Set(ref _EditorCodeFold, value, false); } }
        private bool _EditorEnableRectangularSelection;
        public bool EditorEnableRectangularSelection { get { return _EditorEnableRectangularSelection; } set { Set(ref _EditorEnableRectangularSelection, value, false); } }
        private bool _EditorEnableTextDragDrop;
        public bool EditorEnableTextDragDrop { get { return _EditorEnableTextDragDrop; } set { Set(ref _EditorEnableTextDragDrop, value, false); } }
        private bool _EditorHighlightCurrentLine;
        public bool EditorHighlightCurrentLine { get { return _EditorHighlightCurrentLine; } set { Set(ref _EditorHighlightCurrentLine, value, false); } }
        private bool _EditorIdentSpaces;
        public bool EditorIdentSpaces { get { return _EditorIdentSpaces; } set { Set(ref _EditorIdentSpaces, value, false); } }
        private bool _EditorIndentNewLinesSame;
        public bool EditorIndentNewLinesSame { get { return _EditorIndentNewLinesSame; } set { Set(ref _EditorIndentNewLinesSame, value, false); } }
        private int _EditorIndentWidth;
        public int EditorIndentWidth { get { return _EditorIndentWidth; } set { Set(ref _EditorIndentWidth, value, false); } }
        private ObservableCollection<object> _EditorItems;
        public ObservableCollection<object> EditorItems { get { return GetOrCreate(ref _EditorItems); } set { Set(ref _EditorItems, value, false); } }
        private bool _EditorLineNum;
        public bool EditorLineNum { get { return _EditorLineNum; } set { Set(ref _EditorLineNum, value, false); } }
        private bool _EditorMatchBrac;
        public bool EditorMatchBrac { get { return _EditorMatchBrac; } set { Set(ref _EditorMatchBrac, value, false); } }
        private int _EditorOpenIndex;
        public int EditorOpenIndex { get { return _EditorOpenIndex; } set { Set(ref _EditorOpenIndex, value, false); } }
        private string _EditorOpenIndexFileNames;
        public string EditorOpenIndexFileNames { get { return _EditorOpenIndexFileNames; } set { Set(ref _EditorOpenIndexFileNames, value, false); } }
        private bool _EditorPageGuide;
        public bool EditorPageGuide { get { return _EditorPageGuide; } set { Set(ref _EditorPageGuide, value, false); } }
        private int _EditorPageGuideColumn;
        public int EditorPageGuideColumn { get { return _EditorPageGuideColumn; } set { Set(ref _EditorPageGuideColumn, value, false); } }
        private int _EditorPanelSelectedIndex;
        public int EditorPanelSelectedIndex { get { return _EditorPanelSelectedIndex; } set { Set(ref _EditorPanelSelectedIndex, value, false); } }
        private bool _EditorSaveAuto;
        public bool EditorSaveAuto { get { return _EditorSaveAuto; } set { Set(ref _EditorSaveAuto, value, false); } }
        private bool _EditorShowInv;
        public bool EditorShowInv { get { return _EditorShowInv; } set { Set(ref _EditorShowInv, value, false); } }
        private bool _EditorTabStops;
        public bool EditorTabStops { get { return _EditorTabStops; } set { Set(ref _EditorTabStops, value, false); } }
        private int _EditorTabWidth;
        public int EditorTabWidth { get { return _EditorTabWidth; } set { Set(ref _EditorTabWidth, value, false); } }
        private bool _EditorWrapLine;
        public bool EditorWrapLine { get { return _EditorWrapLine; } set { Set(ref _EditorWrapLine, value, false); } }
        private bool _ExtraDoesHaveEmail;
        public bool ExtraDoesHaveEmail { get { return _ExtraDoesHaveEmail; } set { Set(ref _ExtraDoesHaveEmail, value, false); } }
        private ObservableCollection<string> _FTPTypesAll;
        public ObservableCollection<string> FTPTypesAll { get { return GetOrCreate(ref _FTPTypesAll); } set { Set(ref _FTPTypesAll, value, false); } }
        private bool _GeneralWorkingState;
        public bool GeneralWorkingState { get { return _GeneralWorkingState; } set { Set(ref _GeneralWorkingState, value, false); } }
        private ObservableCollection<VirtualHosts> _HostsCollection;
        /// <summary>
        /// Replacing the whole collection raises PropertyChanged but marks no edit. Only changes
        /// inside the collection built at construction do.
        /// </summary>
        public ObservableCollection<VirtualHosts> HostsCollection { get { return GetOrCreate(ref _HostsCollection); } set { Set(ref _HostsCollection, value, false); } }
        private List<VirtualHosts> _HostsToBeDeleted;
        /// <summary>
        /// A List raises nothing when items are added or removed; only replacing it notifies.
        /// </summary>
        public List<VirtualHosts> HostsToBeDeleted { get { return GetOrCreate(ref _HostsToBeDeleted); } set { Set(ref _HostsToBeDeleted, value, false); } }
        private bool _IgnoreMAMPServers;
        public bool IgnoreMAMPServers { get { return _IgnoreMAMPServers; } set { Set(ref _IgnoreMAMPServers, value, true); } }
        private bool _ImagickEnabled;
        public bool ImagickEnabled { get { return _ImagickEnabled; } set { Set(ref _ImagickEnabled, value, false); } }
        private ObservableCollection<SinglePackage> _InstalledPackagesList;
        public ObservableCollection<SinglePackage> InstalledPackagesList { get { return GetOrCreate(ref _InstalledPackagesList); } set { Set(ref _InstalledPackagesList, value, false); } }
        private bool _InvalidDocumentRoot;
        public bool InvalidDocumentRoot { get { return _InvalidDocumentRoot; } set { Set(ref _InvalidDocumentRoot, value, true); } }
        private bool _InvalidIPAddress;
        public bool InvalidIPAddress { get { return _InvalidIPAddress; } set { Set(ref _InvalidIPAddress, value, true); } }
        private bool _IsBonjourInstalled;
        public bool IsBonjourInstalled { get { return _IsBonjourInstalled; } set { Set(ref _IsBonjourInstalled, value, false); } }
        private bool _IsCloudEncrypted;
        public bool IsCloudEncrypted { get { return _IsCloudEncrypted; } set { Set(ref _IsCloudEncrypted, value, false); } }
        private bool _IsCloudKeyOnDesktop;
        public bool IsCloudKeyOnDesktop { get { return _IsCloudKeyOnDesktop; } set { Set(ref _IsCloudKeyOnDesktop, value, false); } }
        private bool _IsCloudPreventSleep;
        public bool IsCloudPreventSleep { get { return _IsCloudPreventSleep; } set { Set(ref _IsCloudPreventSleep, value, false); } }
        private bool _IsCloudWorking;
        public bool IsCloudWorking { get { return _IsCloudWorking; } set { Set(ref _IsCloudWorking, value, false); } }
        private bool _IsRedisEnabled;
        public bool IsRedisEnabled { get { return _IsRedisEnabled; } set { Set(ref _IsRedisEnabled, value, false); } }
        private bool _IsSMTPEnabled;
        public bool IsSMTPEnabled { get { return _IsSMTPEnabled; } set { Set(ref _IsSMTPEnabled, value, false); } }
        private bool _IsSysPathEnabled;
        public bool IsSysPathEnabled { get { return _IsSysPathEnabled; } set { Set(ref _IsSysPathEnabled, value, false); } }
        private bool _isUsingWindowDefenderManager;
        public bool isUsingWindowDefenderManager { get { return _isUsingWindowDefenderManager; } set { Set(ref _isUsingWindowDefenderManager, value, false); } }
        private bool _IsXDebugEnabled;
        public bool IsXDebugEnabled { get { return _IsXDebugEnabled; } set { Set(ref _IsXDebugEnabled, value, true); } }
        private bool _localmysqlonly;
        public bool localmysqlonly { get { return _localmysqlonly; } set { Set(ref _localmysqlonly, value, true); } }
        private string _logfilesdir;
        public string logfilesdir { get { return _logfilesdir; } set { Set(ref _logfilesdir, value, true); } }
        private string _logfilesPHP;
        public string logfilesPHP { get { return _logfilesPHP; } set { Set(ref _logfilesPHP, value, true); } }
        private string _logmemcache;
        public string logmemcache { get { return _logmemcache; } set { Set(ref _logmemcache, value, false); } }
        private ObservableCollection<RedisLogInfo> _logRedisVariables;
        public ObservableCollection<RedisLogInfo> logRedisVariables { get { return GetOrCreate(ref _logRedisVariables); } set { Set(ref _logRedisVariables, value, false); } }
        private int _lstDBUsersIndex;
        public int lstDBUsersIndex { get { return _lstDBUsersIndex; } set { Set(ref _lstDBUsersIndex, value, false); } }
        private string _lstDBUsersText;
        public string lstDBUsersText { get { return _lstDBUsersText; } set { Set(ref _lstDBUsersText, value, false); } }
        private List<string> _lstPhpWarnings;
        /// <summary>
        /// Same as HostsToBeDeleted: adding warnings raises nothing.
        /// </summary>
        public List<string> lstPhpWarnings { get { return GetOrCreate(ref _lstPhpWarnings); } set { Set(ref _lstPhpWarnings, value, false); } }
        private string _MAMP_EXTRA_ACCOUNT_PASSWORD;
        public string MAMP_EXTRA_ACCOUNT_PASSWORD { get { return _MAMP_EXTRA_ACCOUNT_PASSWORD; } set { Set(ref _MAMP_EXTRA_ACCOUNT_PASSWORD, value, false); } }
        private string _MAMP_EXTRA_ACCOUNT_USERNAME;
        public string MAMP_EXTRA_ACCOUNT_USERNAME { get { return _MAMP_EXTRA_ACCOUNT_USERNAME; } set { Set(ref _MAMP_EXTRA_ACCOUNT_USERNAME, value, false); } }
        private string _MAMP_EXTRA_ADMIN_EMAIL;
        public string MAMP_EXTRA_ADMIN_EMAIL { get { return _MAMP_EXTRA_ADMIN_EMAIL; } set { Set(ref _MAMP_EXTRA_ADMIN_EMAIL, value, false); } }
        private string _MAMP_EXTRA_DB_CHARSET;
        public string MAMP_EXTRA_DB_CHARSET { get { return _MAMP_EXTRA_DB_CHARSET; } set { Set(ref _MAMP_EXTRA_DB_CHARSET, value, false); } }
        private string _MAMP_EXTRA_DB_HOST;
        public string MAMP_EXTRA_DB_HOST { get { return _MAMP_EXTRA_DB_HOST; } set { Set(ref _MAMP_EXTRA_DB_HOST, value, false); } }
        private string _MAMP_EXTRA_DB_NAME;
        public string MAMP_EXTRA_DB_NAME { get { return _MAMP_EXTRA_DB_NAME; } set { Set(ref _MAMP_EXTRA_DB_NAME, value, false); } }
        private string _MAMP_EXTRA_DB_PASSWORD;
        public string MAMP_EXTRA_DB_PASSWORD { get { return _MAMP_EXTRA_DB_PASSWORD; } set { Set(ref _MAMP_EXTRA_DB_PASSWORD, value, false); } }
        private string _MAMP_EXTRA_DB_USERNAME;
        public string MAMP_EXTRA_DB_USERNAME { get { return _MAMP_EXTRA_DB_USERNAME; } set { Set(ref _MAMP_EXTRA_DB_USERNAME, value, false); } }
        private string _MAMP_EXTRA_SITE_ADDRESS;
        public string MAMP_EXTRA_SITE_ADDRESS { get { return _MAMP_EXTRA_SITE_ADDRESS; } set { Set(ref _MAMP_EXTRA_SITE_ADDRESS, value, false); } }
        private string _MAMP_EXTRA_SITE_ADMIN_PAGE;
        public string MAMP_EXTRA_SITE_ADMIN_PAGE { get { return _MAMP_EXTRA_SITE_ADMIN_PAGE; } set { Set(ref _MAMP_EXTRA_SITE_ADMIN_PAGE, value, false); } }
        private string _MAMP_EXTRA_SITE_NAME;
        public string MAMP_EXTRA_SITE_NAME { get { return _MAMP_EXTRA_SITE_NAME; } set { Set(ref _MAMP_EXTRA_SITE_NAME, value, false); } }
        private string _MAMP_EXTRA_SITE_PATH;
        public string MAMP_EXTRA_SITE_PATH { get { return _MAMP_EXTRA_SITE_PATH; } set { Set(ref _MAMP_EXTRA_SITE_PATH, value, false); } }
        private string _MAMP_EXTRA_SITE_START_PAGE;
        public string MAMP_EXTRA_SITE_START_PAGE { get { return _MAMP_EXTRA_SITE_START_PAGE; } set { Set(ref _MAMP_EXTRA_SITE_START_PAGE, value, false); } }
        private ObservableCollection<object> _MAMPPROLangauges;
        public ObservableCollection<object> MAMPPROLangauges { get { return GetOrCreate(ref _MAMPPROLangauges); } set { Set(ref _MAMPPROLangauges, value, false); } }
        private ObservableCollection<object> _MAMPPROSettingsSection;
        public ObservableCollection<object> MAMPPROSettingsSection { get { return GetOrCreate(ref _MAMPPROSettingsSection); } set { Set(ref _MAMPPROSettingsSection, value, false); } }
        private int _memcacheLogType;
        public int memcacheLogType { get { return _memcacheLogType; } set { Set(ref _memcacheLogType, value, false); } }
        private ObservableCollection<object> _MemcacheLogTypesList;
        public ObservableCollection<object> MemcacheLogTypesList { get { return GetOrCreate(ref _MemcacheLogTypesList); } set { Set(ref _MemcacheLogTypesList, value, false); } }
        private int _memcacheMemoryType;
        public int memcacheMemoryType { get { return _memcacheMemoryType; } set { Set(ref _memcacheMemoryType, value, false); } }
        private ObservableCollection<object> _MemcacheMemoryTypesList;
        public ObservableCollection<object> MemcacheMemoryTypesList { get { return GetOrCreate(ref _MemcacheMemoryTypesList); } set { Set(ref _MemcacheMemoryTypesList, value, false); } }
        private int _memcachePort;
        public int memcachePort { get { return _memcachePort; } set { Set(ref _memcachePort, value, false); } }
        private int _MySQLDBVersion;
        public int MySQLDBVersion { get { return _MySQLDBVersion; } set { Set(ref _MySQLDBVersion, value, false); } }
        private string _MySQLDBVersionString;
        public string MySQLDBVersionString { get { return _MySQLDBVersionString; } set { Set(ref _MySQLDBVersionString, value, false); } }
        private string _mysqlerrorloglocation;
        public string mysqlerrorloglocation { get { return _mysqlerrorloglocation; } set { Set(ref _mysqlerrorloglocation, value, true); } }
        private ObservableCollection<object> _MySQLMainDBVersionSource;
        public ObservableCollection<object> MySQLMainDBVersionSource { get { return GetOrCreate(ref _MySQLMainDBVersionSource); } set { Set(ref _MySQLMainDBVersionSource, value, false); } }
        private int _MySQLOldDBVersion;
        public int MySQLOldDBVersion { get { return _MySQLOldDBVersion; } set { Set(ref _MySQLOldDBVersion, value, false); } }
        private string _mysqlpassword;
        /// <summary>
        /// Unlike mysqlport, changing the password marks no edit.
        /// </summary>
        public string mysqlpassword { get { return _mysqlpassword; } set { Set(ref _mysqlpassword, value, false); } }
        private int _mysqlport;
        public int mysqlport { get { return _mysqlport; } set { Set(ref _mysqlport, value, true); } }
        private ObservableCollection<object> _MySQLVersionsDestination;
        public ObservableCollection<object> MySQLVersionsDestination { get { return GetOrCreate(ref _MySQLVersionsDestination); } set { Set(ref _MySQLVersionsDestination, value, false); } }
        private ObservableCollection<object> _MySQLVersionsSource;
        public ObservableCollection<object> MySQLVersionsSource { get { return GetOrCreate(ref _MySQLVersionsSource); } set { Set(ref _MySQLVersionsSource, value, false); } }
        private VirtualHosts _NewVirtualHost;
        /// <summary>
        /// Not an edit; holds a host being prepared, not a saved setting.
        /// </summary>
        public VirtualHosts NewVirtualHost { get { return _NewVirtualHost; } set { Set(ref _NewVirtualHost, value, false); } }
        private string _NginxLogFile;
        public string NginxLogFile { get { return _NginxLogFile; } set { Set(ref _NginxLogFile, value, false); } }
        private int _NginxPort;
        public int NginxPort { get { return _NginxPort; } set { Set(ref _NginxPort, value, false); } }
        private bool _NginxRelayProxy;
        public bool NginxRelayProxy { get { return _NginxRelayProxy; } set { Set(ref _NginxRelayProxy, value, false); } }
        private int _NginxSSLport;
        public int NginxSSLport { get { return _NginxSSLport; } set { Set(ref _NginxSSLport, value, false); } }
        private string _NoIpPassword;
        public string NoIpPassword { get { return _NoIpPassword; } set { Set(ref _NoIpPassword, value, true); } }
        private string _NoIpUsername;
        public string NoIpUsername { get { return _NoIpUsername; } set { Set(ref _NoIpUsername, value, true); } }
        private bool _OAuthEnabled;
        public bool OAuthEnabled { get { return _OAuthEnabled; } set { Set(ref _OAuthEnabled, value, false); } }
        private bool _OpenStartPageOnMAMPStart;
        public bool OpenStartPageOnMAMPStart { get { return _OpenStartPageOnMAMPStart; } set { Set(ref _OpenStartPageOnMAMPStart, value, true); } }
        private string _passwordsmtp;
        public string passwordsmtp { get { return _passwordsmtp; } set { Set(ref _passwordsmtp, value, true); } }
        private bool _PerlPathEnabled;
        public bool PerlPathEnabled { get { return _PerlPathEnabled; } set { Set(ref _PerlPathEnabled, value, false); } }
        private bool _PHPAllErrorsAndWarnings;
        public bool PHPAllErrorsAndWarnings { get { return _PHPAllErrorsAndWarnings; } set { Set(ref _PHPAllErrorsAndWarnings, value, true); } }
        private int _PhpCacheSelected;
        /// <summary>
        /// Index and text are both edits. Writing both calls HandleContextChanged once, since only
        /// the first flips the mark.
        /// </summary>
        public int PhpCacheSelected { get { return _PhpCacheSelected; } set { Set(ref _PhpCacheSelected, value, true); } }
        private string _PhpCacheSelectedText;
        public string PhpCacheSelectedText { get { return _PhpCacheSelectedText; } set { Set(ref _PhpCacheSelectedText, value, true); } }
        private ObservableCollection<PHPCacheVersions> _PhpCacheVersions;
        public ObservableCollection<PHPCacheVersions> PhpCacheVersions { get { return GetOrCreate(ref _PhpCacheVersions); } set { Set(ref _PhpCacheVersions, value, false); } }
        private bool _PHPDispalyErrors;
        public bool PHPDispalyErrors { get { return _PHPDispalyErrors; } set { Set(ref _PHPDispalyErrors, value, true); } }
        private bool _PHPDispalyNoticies;
        public bool PHPDispalyNoticies { get { return _PHPDispalyNoticies; } set { Set(ref _PHPDispalyNoticies, value, true); } }
        private bool _PHPDispalyOther;
        public bool PHPDispalyOther { get { return _PHPDispalyOther; } set { Set(ref _PHPDispalyOther, value, true); } }
        private bool _PHPDispalyWarnings;
        public bool PHPDispalyWarnings { get { return _PHPDispalyWarnings; } set { Set(ref _PHPDispalyWarnings, value, true); } }
        private bool _PHPDisplayTo;
        public bool PHPDisplayTo { get { return _PHPDisplayTo; } set { Set(ref _PHPDisplayTo, value, true); } }
        private string _PHPEnterOther;
        public string PHPEnterOther { get { return _PHPEnterOther; } set { Set(ref _PHPEnterOther, value, true); } }
        private bool _PhpErrorLog_startuperrors;
        public bool PhpErrorLog_startuperrors { get { return _PhpErrorLog_startuperrors; } set { Set(ref _PhpErrorLog_startuperrors, value, true); } }
        private bool _PHPLogTo;
        public bool PHPLogTo { get { return _PHPLogTo; } set { Set(ref _PHPLogTo, value, true); } }
        private ObservableCollection<PHPVersionRepository> _PHPRepository;
        public ObservableCollection<PHPVersionRepository> PHPRepository { get { return GetOrCreate(ref _PHPRepository); } set { Set(ref _PHPRepository, value, false); } }
        private bool _PHPRepositoryLoaded;
        public bool PHPRepositoryLoaded { get { return _PHPRepositoryLoaded; } set { Set(ref _PHPRepositoryLoaded, value, false); } }
        private ObservableCollection<PHPVersionBundle> _PHPVersionList;
        public ObservableCollection<PHPVersionBundle> PHPVersionList { get { return GetOrCreate(ref _PHPVersionList); } set { Set(ref _PHPVersionList, value, false); } }
        private ObservableCollection<PHPVersionBundle> _PHPVersionListHosts;
        public ObservableCollection<PHPVersionBundle> PHPVersionListHosts { get { return GetOrCreate(ref _PHPVersionListHosts); } set { Set(ref _PHPVersionListHosts, value, false); } }
        private ObservableCollection<PHPVersion> _PhpVersions;
        public ObservableCollection<PHPVersion> PhpVersions { get { return GetOrCreate(ref _PhpVersions); } set { Set(ref _PhpVersions, value, false); } }
        private int _PhpVersionSelected;
        /// <summary>
        /// As with the cache: setting the index and then the text gives one HandleContextChanged
        /// call.
        /// </summary>
        public int PhpVersionSelected { get { return _PhpVersionSelected; } set { Set(ref _PhpVersionSelected, value, true); } }
        private string _PhpVersionSelectedText;
        public string PhpVersionSelectedText { get { return _PhpVersionSelectedText; } set { Set(ref _PhpVersionSelectedText, value, true); } }
        private ObservableCollection<PHPVersion> _phpVersionsList;
        public ObservableCollection<PHPVersion> phpVersionsList { get { return GetOrCreate(ref _phpVersionsList); } set { Set(ref _phpVersionsList, value, false); } }
        private ObservableCollection<string> _PublicIPAddresses;
        public ObservableCollection<string> PublicIPAddresses { get { return GetOrCreate(ref _PublicIPAddresses); } set { Set(ref _PublicIPAddresses, value, false); } }
        private bool _PythonPathEnabled;
        public bool PythonPathEnabled { get { return _PythonPathEnabled; } set { Set(ref _PythonPathEnabled, value, false); } }
        private ObservableCollection<RecentVirtualHost> _RecentHostsCollection;
        public ObservableCollection<RecentVirtualHost> RecentHostsCollection { get { return GetOrCreate(ref _RecentHostsCollection); } set { Set(ref _RecentHostsCollection, value, false); } }
        private bool _RedisCompressChecksumTurnOff;
        public bool RedisCompressChecksumTurnOff { get { return _RedisCompressChecksumTurnOff; } set { Set(ref _RedisCompressChecksumTurnOff, value, false); } }
        private string _RedisLogFile;
        public string RedisLogFile { get { return _RedisLogFile; } set { Set(ref _RedisLogFile, value, false); } }
        private int _RedisLogType;
        public int RedisLogType { get { return _RedisLogType; } set { Set(ref _RedisLogType, value, false); } }
        private int _RedisPort;
        public int RedisPort { get { return _RedisPort; } set { Set(ref _RedisPort, value, false); } }
        private bool _RemoteIsProgressDeterminate;
        public bool RemoteIsProgressDeterminate { get { return _RemoteIsProgressDeterminate; } set { Set(ref _RemoteIsProgressDeterminate, value, false); } }
        private string _RemoteMessagesCaption;
        public string RemoteMessagesCaption { get { return _RemoteMessagesCaption; } set { Set(ref _RemoteMessagesCaption, value, false); } }
        private string _RemoteMessagesDetails;
        public string RemoteMessagesDetails { get { return _RemoteMessagesDetails; } set { Set(ref _RemoteMessagesDetails, value, false); } }
        private int _RemoteProgressCount;
        public int RemoteProgressCount { get { return _RemoteProgressCount; } set { Set(ref _RemoteProgressCount, value, false); } }
        private int _RemoteProgressMax;
        public int RemoteProgressMax { get { return _RemoteProgressMax; } set { Set(ref _RemoteProgressMax, value, false); } }
        private int _RemoteProgressMin;
        public int RemoteProgressMin { get { return _RemoteProgressMin; } set { Set(ref _RemoteProgressMin, value, false); } }
        private bool _RemoteProgressVisible;
        public bool RemoteProgressVisible { get { return _RemoteProgressVisible; } set { Set(ref _RemoteProgressVisible, value, false); } }
        private bool _RubyPathEnabled;
        public bool RubyPathEnabled { get { return _RubyPathEnabled; } set { Set(ref _RubyPathEnabled, value, false); } }
        private bool _SavingIsEnabled;
        /// <summary>
        /// Not an edit, so setting it never calls HandleContextChanged.
        /// </summary>
        public bool SavingIsEnabled { get { return _SavingIsEnabled; } set { Set(ref _SavingIsEnabled, value, false); } }
        private VirtualHosts _SelectedVirtualHost;
        /// <summary>
        /// Not an edit. The add-host page selects each new host without marking anything beyond the
        /// collection change.
        /// </summary>
        public VirtualHosts SelectedVirtualHost { get { return _SelectedVirtualHost; } set { Set(ref _SelectedVirtualHost, value, false); } }
        private string _serveradmin;
        public string serveradmin { get { return _serveradmin; } set { Set(ref _serveradmin, value, true); } }
        private string _servername;
        /// <summary>
        /// The model's server name, an edit; each VirtualHosts carries its own servername.
        /// </summary>
        public string servername { get { return _servername; } set { Set(ref _servername, value, true); } }
        private ObservableCollection<string> _ServiceAccounts;
        public ObservableCollection<string> ServiceAccounts { get { return GetOrCreate(ref _ServiceAccounts); } set { Set(ref _ServiceAccounts, value, false); } }
        private int _ServiceProcessType;
        public int ServiceProcessType { get { return _ServiceProcessType; } set { Set(ref _ServiceProcessType, value, false); } }
        private int _ServiceRunId;
        public int ServiceRunId { get { return _ServiceRunId; } set { Set(ref _ServiceRunId, value, false); } }
        private bool _SetTableIsCheckedLastState;
        public bool SetTableIsCheckedLastState { get { return _SetTableIsCheckedLastState; } set { Set(ref _SetTableIsCheckedLastState, value, false); } }
        private bool _ShowBuy;
        public bool ShowBuy { get { return _ShowBuy; } set { Set(ref _ShowBuy, value, false); } }
        private string _smtpdomain;
        public string smtpdomain { get { return _smtpdomain; } set { Set(ref _smtpdomain, value, true); } }
        private string _smtplogfile;
        public string smtplogfile { get { return _smtplogfile; } set { Set(ref _smtplogfile, value, true); } }
        private string _smtpport;
        public string smtpport { get { return _smtpport; } set { Set(ref _smtpport, value, true); } }
        private int _smtpRelayPort;
        public int smtpRelayPort { get { return _smtpRelayPort; } set { Set(ref _smtpRelayPort, value, true); } }
        private ObservableCollection<string> _SmtpSSLTypes;
        public ObservableCollection<string> SmtpSSLTypes { get { return GetOrCreate(ref _SmtpSSLTypes); } set { Set(ref _SmtpSSLTypes, value, false); } }
        private int _sslport;
        /// <summary>
        /// The SSL and SMTP settings below that pass true are edits.
        /// </summary>
        public int sslport { get { return _sslport; } set { Set(ref _sslport, value, true); } }
        private bool _sslsmtp;
        public bool sslsmtp { get { return _sslsmtp; } set { Set(ref _sslsmtp, value, true); } }
        private string _StartPageForMAMP;
        public string StartPageForMAMP { get { return _StartPageForMAMP; } set { Set(ref _StartPageForMAMP, value, true); } }
        private bool _StartWhenMAMPStart;
        public bool StartWhenMAMPStart { get { return _StartWhenMAMPStart; } set { Set(ref _StartWhenMAMPStart, value, true); } }
        private bool _StopWhenMAMPStop;
        public bool StopWhenMAMPStop { get { return _StopWhenMAMPStop; } set { Set(ref _StopWhenMAMPStop, value, true); } }
        private bool _SystemStartApacheMySQL;
        public bool SystemStartApacheMySQL { get { return _SystemStartApacheMySQL; } set { Set(ref _SystemStartApacheMySQL, value, true); } }
        private ObservableCollection<Tables> _TablesCollection;
        public ObservableCollection<Tables> TablesCollection { get { return GetOrCreate(ref _TablesCollection); } set { Set(ref _TablesCollection, value, false); } }
        private bool _TidyEnabled;
        public bool TidyEnabled { get { return _TidyEnabled; } set { Set(ref _TidyEnabled, value, false); } }
        private string _TransferMessages;
        public string TransferMessages { get { return _TransferMessages; } set { Set(ref _TransferMessages, value, false); } }
        private bool _TrayStartOnSystemStart;
        public bool TrayStartOnSystemStart { get { return _TrayStartOnSystemStart; } set { Set(ref _TrayStartOnSystemStart, value, true); } }
        private string _usernamesmtp;
        public string usernamesmtp { get { return _usernamesmtp; } set { Set(ref _usernamesmtp, value, true); } }
        private bool _WarningTemplateEdit;
        public bool WarningTemplateEdit { get { return _WarningTemplateEdit; } set { Set(ref _WarningTemplateEdit, value, true); } }

        /// <summary>
        /// A model made as the saved copy of the settings, which the live model is compared with
        /// to tell whether there are unsaved changes.
        /// </summary>
        public Model(bool isThisCompareData) : this()
        {
            // this() runs first, so the copy watches its own HostsCollection. It also shares the
            // static initialization flag, so its edit properties mark edits like the live model's.
            IsThisCompareData = isThisCompareData;
        }

        public bool IsThisCompareData { get; set; }

        private ObservableCollection<RegisteredApplication> _OpenWithMenuItemsText;
        /// <summary>
        /// The open-with menus are made on first read; setting them is no edit.
        /// </summary>
        public ObservableCollection<RegisteredApplication> OpenWithMenuItemsText { get { return GetOrCreate(ref _OpenWithMenuItemsText); } set { Set(ref _OpenWithMenuItemsText, value, false); } }
        private ObservableCollection<RegisteredApplication> _OpenWithMenuItemsImage;
        public ObservableCollection<RegisteredApplication> OpenWithMenuItemsImage { get { return GetOrCreate(ref _OpenWithMenuItemsImage); } set { Set(ref _OpenWithMenuItemsImage, value, false); } }
        private ObservableCollection<RegisteredApplication> _OpenWithMenuItemsPDF;
        public ObservableCollection<RegisteredApplication> OpenWithMenuItemsPDF { get { return GetOrCreate(ref _OpenWithMenuItemsPDF); } set { Set(ref _OpenWithMenuItemsPDF, value, false); } }
        private ObservableCollection<RegisteredApplication> _OpenWithMenuItemsMovie;
        public ObservableCollection<RegisteredApplication> OpenWithMenuItemsMovie { get { return GetOrCreate(ref _OpenWithMenuItemsMovie); } set { Set(ref _OpenWithMenuItemsMovie, value, false); } }
        private ObservableCollection<RegisteredApplication> _OpenWithMenuItemsAll;
        public ObservableCollection<RegisteredApplication> OpenWithMenuItemsAll { get { return GetOrCreate(ref _OpenWithMenuItemsAll); } set { Set(ref _OpenWithMenuItemsAll, value, false); } }
        private object _DefTextAppIcon;
        /// <summary>
        /// Typed object so the view can bind whatever icon source is given; none of them is an
        /// edit.
        /// </summary>
        public object DefTextAppIcon { get { return _DefTextAppIcon; } set { Set(ref _DefTextAppIcon, value, false); } }
        private object _DefImageAppIcon;
        public object DefImageAppIcon { get { return _DefImageAppIcon; } set { Set(ref _DefImageAppIcon, value, false); } }
        private object _DefPDFAppIcon;
        public object DefPDFAppIcon { get { return _DefPDFAppIcon; } set { Set(ref _DefPDFAppIcon, value, false); } }
        private object _DefMovieAppIcon;
        public object DefMovieAppIcon { get { return _DefMovieAppIcon; } set { Set(ref _DefMovieAppIcon, value, false); } }
    }
}
