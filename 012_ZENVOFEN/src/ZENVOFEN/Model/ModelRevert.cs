/*
 * Holds application state for the user interface and has no behaviour beyond storing values.
 * Scalar settings sit in private or public backing fields behind pass-through properties, and
 * every list is an ObservableCollection created empty the first time its getter is read. The
 * static finishedInitialization flag is shared by all instances, while everything else is per
 * instance. Setters raise no change notification themselves; only the collections report their own
 * item changes. The one coupled setter is IsFCGIModeEnabled, which also overwrites EnableFCGIMode,
 * so the order of those two assignments matters.
 */
using System.Collections.ObjectModel;
using System.Windows;
using MAMPCore.Model;
using MAMPCore.Utility;

namespace ZENVOFEN.Model
{
    // The whole purpose of the model is to have a loose coupling, so the model can be used with various ViewModels.
    // The model cannot know that the ViewModel is using it, which makes multi ViewModels
    // possible, as well as easier maintenance, and a whole more benefits
    public class ModelRevert
    {
        /// <summary>
        /// Declares a delegate type that takes no arguments and returns a string.
        /// </summary>
        public delegate string UIDelegateText();

        /// <summary>
        /// The constructor reads HostsCollection through its property, and that getter creates the
        /// collection when the field is null, so a new instance always starts with an empty host
        /// list.
        /// </summary>
        public ModelRevert()
        {
            if (HostsCollection == null)
                HostsCollection = new ObservableCollection<VirtualHosts>();
        }

        /// <summary>
        /// Static, so one value is shared by every ModelRevert instance and survives the creation
        /// of new ones.
        /// </summary>
        public static bool finishedInitialization { get; set; }

        public long id { get; set; }

        /// <summary>
        /// Visibility comes from WPF's System.Windows, and its zero value is Visible, so an
        /// unassigned field reports Visible.
        /// </summary>
        Visibility _VisibilityInfoMessageForMampExtras;

        public Visibility VisibilityInfoMessageForMampExtras
        {
            get { return _VisibilityInfoMessageForMampExtras; }
            // The setter stores the value without raising any notification, so bound views will
            // not refresh from this property alone.
            set
            {
                _VisibilityInfoMessageForMampExtras = value;
            }
        }

        public VirtualHosts hostToBeInstalled { get; set; }

        MAMPInstallerData _installerData;
        public MAMPInstallerData installerData { get { return _installerData; } set { _installerData = value; } }

        /// <summary>
        /// Until assigned, this holds the enum's zero value.
        /// </summary>
        public EnumExtrasAction actionInstaller { get; set; }


        ObservableCollection<PHPVersion> _phpVersionsList;
        public ObservableCollection<PHPVersion> phpVersionsList
        {
            get
            {
                // Lazy creation: if the setter stored null, the next get replaces it with a new
                // empty collection. For example, phpVersionsList = null followed by a read returns
                // a fresh instance, and code still holding the old reference no longer sees the
                // same list.
                if (_phpVersionsList == null)
                    _phpVersionsList = new ObservableCollection<PHPVersion>();
                return _phpVersionsList;
            }
            set { _phpVersionsList = value; }
        }

        /// <summary>
        /// dnsModel and DNSProvidersList have the same element type but separate backing fields, so
        /// filling one leaves the other empty unless the same instance is assigned to both.
        /// </summary>
        ObservableCollection<DNSProviders> _dnsModel;
        public ObservableCollection<DNSProviders> dnsModel
        {
            get
            {
                if (_dnsModel == null)
                    _dnsModel = new ObservableCollection<DNSProviders>();
                return _dnsModel;
            }
            set { _dnsModel = value; }
        }

        ObservableCollection<DNSProviders> _DNSProvidersList;
        public ObservableCollection<DNSProviders> DNSProvidersList
        {
            get
            {
                if (_DNSProvidersList == null)
                    _DNSProvidersList = new ObservableCollection<DNSProviders>();
                return _DNSProvidersList;
            }
            set { _DNSProvidersList = value; }
        }

        /// <summary>
        /// HostsCollection is the list read by the constructor; the getter repeats the same
        /// null-to-empty guard.
        /// </summary>
        ObservableCollection<VirtualHosts> _HostsCollection;
        public ObservableCollection<VirtualHosts> HostsCollection
        {
            get
            {
                if (_HostsCollection == null)
                    _HostsCollection = new ObservableCollection<VirtualHosts>();
                return _HostsCollection;
            }
            set { _HostsCollection = value; }
        }

        /// <summary>
        /// The element type SinglePackage differs from the PackageInstalled type of
        /// singleSelectionPackage, so a selected item is not necessarily a member of this list.
        /// </summary>
        ObservableCollection<SinglePackage> _installedPackagesList;
        public ObservableCollection<SinglePackage> InstalledPackagesList
        {
            get
            {
                if (_installedPackagesList == null)
                    _installedPackagesList = new ObservableCollection<SinglePackage>();
                return _installedPackagesList;
            }
            set { _installedPackagesList = value; }
        }

        ObservableCollection<ApacheModule> _apacheModules;
        public ObservableCollection<ApacheModule> ApacheModulesList
        {
            get
            {
                if (_apacheModules == null)
                    _apacheModules = new ObservableCollection<ApacheModule>();
                return _apacheModules;
            }
            set { _apacheModules = value; }
        }

        ObservableCollection<PHPCacheVersions> _phpCacheVersions;
        public ObservableCollection<PHPCacheVersions> PhpCacheVersions
        {
            get
            {
                if (_phpCacheVersions == null)
                    _phpCacheVersions = new ObservableCollection<PHPCacheVersions>();
                return _phpCacheVersions;
            }
            set { _phpCacheVersions = value; }
        }

        /// <summary>
        /// PhpVersions is a second PHPVersion collection with its own field, independent of
        /// phpVersionsList.
        /// </summary>
        ObservableCollection<PHPVersion> _phpVersions;
        public ObservableCollection<PHPVersion> PhpVersions
        {
            get
            {
                if (_phpVersions == null)
                    _phpVersions = new ObservableCollection<PHPVersion>();
                return _phpVersions;
            }
            set { _phpVersions = value; }
        }

        /// <summary>
        /// Holds strings rather than a typed value, so its contents are whatever text the caller
        /// adds.
        /// </summary>
        ObservableCollection<string> _smtpSSLTypes;
        public ObservableCollection<string> SmtpSSLTypes
        {
            get
            {
                if (_smtpSSLTypes == null)
                    _smtpSSLTypes = new ObservableCollection<string>();
                return _smtpSSLTypes;
            }
            set { _smtpSSLTypes = value; }
        }

        public PackageInstalled singleSelectionPackage { get; set; }

        /// <summary>
        /// Stores a callback of the ServiceHelper delegate type; it stays null until a caller
        /// assigns it, so it should be checked before being invoked.
        /// </summary>
        public ServiceHelper.HandleRequestWithObject requestCallbackToRemoveHost { get; set; }

        #region Form Data

        /// <summary>
        /// Form fields start at their CLR defaults: 0 for the ints, false for the bools and null
        /// for the strings, until a caller fills them.
        /// </summary>
        string _Name;
        /// <summary>
        /// Ports are stored as int with no range check, so 0 or values above 65535 are accepted as
        /// they are.
        /// </summary>
        int _apacheport;
        int _mysqlport;
        int _sslport;
        int _smtpRelayPort;
        string _DocumentRoot;
        bool _SystemStartApacheMySQL;
        bool _StartWhenMAMPStart;
        bool _StopWhenMAMPStop;
        bool _OpenStartPageOnMAMPStart;
        bool _ClearLogsOnStartup;
        bool _TrayStartOnSystemStart;

        string _logfilesdir;
        string _StartPageForMAMP;

        /// <summary>
        /// DNS service credentials are held as strings and returned exactly as stored.
        /// </summary>
        string _dyndnsusername;
        string _dyndnspassword;
        string _easydnsusername;
        string _easydyndnspassword;
        string _noipusername;
        string _noippassword;
        string _DnsOMaticUsername;
        string _DnsOMaticPassword;

        string _serveradmin;
        string _servername;

        /// <summary>
        /// These selections are plain ints with no link to the PhpCacheVersions or PhpVersions
        /// collections; no bounds check is made against their counts.
        /// </summary>
        int _phpCacheSelected;
        int _phpVersionSelected;
        bool _phpErrorLog_startuperrors;
        bool _phpAllErrorsAndWarnings;

        bool _PHPDispalyErrors;
        bool _PHPDispalyWarnings;
        bool _PHPDispalyNoticies;
        bool _PHPDispalyOther;
        string _PHPEnterOther;

        bool _PHPDisplayTo;
        bool _PHPLogTo;
        string _logfilesPHP;
        /// <summary>
        /// These backing fields are public, so writing _isFCGIModeEnabled directly skips the
        /// syncing of EnableFCGIMode that the IsFCGIModeEnabled property performs.
        /// </summary>
        public bool _isFCGIModeEnabled;
        public bool _enableFCGIMode;
        public bool _localmysqlonly;

        string _mysqlerrorloglocation;
        string _dnsservicelogfile;

        /// <summary>
        /// Public ints with default 0; nothing here maps them to meanings or validates them.
        /// </summary>
        public int _DnsStartType;
        public int _DnsUpdateInterval;

        string _smtpdomain;
        /// <summary>
        /// smtpport is a string, unlike the int port fields above, so it is not checked to be
        /// numeric.
        /// </summary>
        string _smtpport;
        bool _authenticationsmtp;
        string _usernamesmtp;
        string _passwordsmtp;
        bool _sslsmtp;
        string _smtplogfile;

        /// <summary>
        /// Public field, so it can be changed without going through AskToUpdate.
        /// </summary>
        public bool _AskToUpdate;

        bool _IsXDebugEnabled;

        /// <summary>
        /// The validity flags are set by callers only; nothing in this class computes them.
        /// </summary>
        public bool _InvalidDocumentRoot;

        public bool _InvalidIPAddress;

        bool _IgnoreMAMPServers;

        /// <summary>
        /// Each property below is a pass-through to its field, with no validation or side effect.
        /// </summary>
        public string Name { get => _Name; set => _Name = value; }
        public int apacheport { get => _apacheport; set => _apacheport = value; }
        public int mysqlport { get => _mysqlport; set => _mysqlport = value; }
        public int sslport { get => _sslport; set => _sslport = value; }
        public int smtpRelayPort { get => _smtpRelayPort; set => _smtpRelayPort = value; }
        public string DocumentRoot { get => _DocumentRoot; set => _DocumentRoot = value; }
        public bool SystemStartApacheMySQL { get => _SystemStartApacheMySQL; set => _SystemStartApacheMySQL = value; }
        public bool StartWhenMAMPStart { get => _StartWhenMAMPStart; set => _StartWhenMAMPStart = value; }
        public bool StopWhenMAMPStop { get => _StopWhenMAMPStop; set => _StopWhenMAMPStop = value; }
        public bool OpenStartPageOnMAMPStart { get => _OpenStartPageOnMAMPStart; set => _OpenStartPageOnMAMPStart = value; }
        public bool ClearLogsOnStartup { get => _ClearLogsOnStartup; set => _ClearLogsOnStartup = value; }
        public bool TrayStartOnSystemStart { get => _TrayStartOnSystemStart; set => _TrayStartOnSystemStart = value; }
        public string logfilesdir { get => _logfilesdir; set => _logfilesdir = value; }
        public string StartPageForMAMP { get => _StartPageForMAMP; set => _StartPageForMAMP = value; }
        public string DynDNSUserName { get => _dyndnsusername; set => _dyndnsusername = value; }
        public string DynDnsPassword { get => _dyndnspassword; set => _dyndnspassword = value; }
        public string EasyDynDnsUsername { get => _easydnsusername; set => _easydnsusername = value; }
        public string EasyDynDnsPassword { get => _easydyndnspassword; set => _easydyndnspassword = value; }
        public string NoIpUsername { get => _noipusername; set => _noipusername = value; }
        public string NoIpPassword { get => _noippassword; set => _noippassword = value; }
        public string DnsOMaticUsername { get => _DnsOMaticUsername; set => _DnsOMaticUsername = value; }
        public string DnsOMaticPassword { get => _DnsOMaticPassword; set => _DnsOMaticPassword = value; }
        public string serveradmin { get => _serveradmin; set => _serveradmin = value; }
        public string servername { get => _servername; set => _servername = value; }
        public int PhpCacheSelected { get => _phpCacheSelected; set => _phpCacheSelected = value; }
        public int PhpVersionSelected { get => _phpVersionSelected; set => _phpVersionSelected = value; }

        public bool PhpErrorLog_startuperrors { get => _phpErrorLog_startuperrors; set => _phpErrorLog_startuperrors = value; }
        public bool PHPAllErrorsAndWarnings { get => _phpAllErrorsAndWarnings; set => _phpAllErrorsAndWarnings = value; }
        public bool PHPDispalyErrors { get => _PHPDispalyErrors; set => _PHPDispalyErrors = value; }
        public bool PHPDispalyWarnings { get => _PHPDispalyWarnings; set => _PHPDispalyWarnings = value; }
        public bool PHPDispalyNoticies { get => _PHPDispalyNoticies; set => _PHPDispalyNoticies = value; }
        public bool PHPDispalyOther { get => _PHPDispalyOther; set => _PHPDispalyOther = value; }
        public string PHPEnterOther { get => _PHPEnterOther; set => _PHPEnterOther = value; }
        public bool PHPDisplayTo { get => _PHPDisplayTo; set => _PHPDisplayTo = value; }
        public bool PHPLogTo { get => _PHPLogTo; set => _PHPLogTo = value; }
        public string logfilesPHP { get => _logfilesPHP; set => _logfilesPHP = value; }

        /// <summary>
        /// Setting this property also writes EnableFCGIMode. For example, EnableFCGIMode = true
        /// followed by IsFCGIModeEnabled = false leaves both false.
        /// </summary>
        public bool IsFCGIModeEnabled
        {
            get { return _isFCGIModeEnabled; }
            set
            {
                _isFCGIModeEnabled = value;
                // Assigns through the EnableFCGIMode property rather than its field, so the sync
                // goes through that setter.
                EnableFCGIMode = _isFCGIModeEnabled;
            }
        }

        /// <summary>
        /// Can be set on its own afterwards to differ from IsFCGIModeEnabled, because the coupling
        /// runs in one direction only.
        /// </summary>
        public bool EnableFCGIMode { get => _enableFCGIMode; set => _enableFCGIMode = value; }
        public bool localmysqlonly { get => _localmysqlonly; set => _localmysqlonly = value; }
        public string mysqlerrorloglocation { get => _mysqlerrorloglocation; set => _mysqlerrorloglocation = value; }
        public string dnsservicelogfile { get => _dnsservicelogfile; set => _dnsservicelogfile = value; }
        public int DnsStartType { get => _DnsStartType; set => _DnsStartType = value; }
        public int DnsUpdateInterval { get => _DnsUpdateInterval; set => _DnsUpdateInterval = value; }
        public string smtpdomain { get => _smtpdomain; set => _smtpdomain = value; }
        public string smtpport { get => _smtpport; set => _smtpport = value; }
        public bool authenticationsmtp { get => _authenticationsmtp; set => _authenticationsmtp = value; }
        public string usernamesmtp { get => _usernamesmtp; set => _usernamesmtp = value; }
        /// <summary>
        /// The SMTP password is stored and returned exactly as given.
        /// </summary>
        public string passwordsmtp { get => _passwordsmtp; set => _passwordsmtp = value; }
        public bool sslsmtp { get => _sslsmtp; set => _sslsmtp = value; }
        public string smtplogfile { get => _smtplogfile; set => _smtplogfile = value; }
        public bool AskToUpdate { get => _AskToUpdate; set => _AskToUpdate = value; }

        public bool IsXDebugEnabled { get => _IsXDebugEnabled; set => _IsXDebugEnabled = value; }
        /// <summary>
        /// InvalidDocumentRoot does not look at DocumentRoot; it only returns the flag stored in
        /// its public field.
        /// </summary>
        public bool InvalidDocumentRoot { get => _InvalidDocumentRoot; set => _InvalidDocumentRoot = value; }
        public bool InvalidIPAddress { get => _InvalidIPAddress; set => _InvalidIPAddress = value; }
        /// <summary>
        /// Like the other flags here, it defaults to false and has no side effects.
        /// </summary>
        public bool IgnoreMAMPServers { get => _IgnoreMAMPServers; set => _IgnoreMAMPServers = value; }


        #endregion
    }
}
