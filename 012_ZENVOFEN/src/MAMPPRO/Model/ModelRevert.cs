/*
 * Holds one snapshot of server settings as plain get/set state: ports, paths and start/stop flags
 * for Apache and MySQL, dynamic DNS account pairs, PHP error and cache options, SMTP relay fields
 * and warning flags, plus observable lists of hosts, PHP versions, DNS providers, packages and
 * Apache modules. Every collection getter creates an empty collection the first time it is read,
 * so callers can add items without a null check. Setting a collection to null just brings back a
 * fresh empty one on the next read. No setter validates input or raises change notifications; the
 * only cross-property rule is that setting IsFCGIModeEnabled also copies the value into
 * EnableFCGIMode. The static finishedInitialization flag is shared by every instance.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Windows;
using MAMPCore.Model;
using MAMPCore.Utility;
using MAMPCore.ViewModel.ViewModelWindow;
using MAMPPRO.Helper;
using MAMPPRO.Model;

namespace MAMPPRO.Model
{
    /// <summary>
    /// Implements no change-notification interface, so a WPF binding to a scalar property here does
    /// not see later assignments. Only the ObservableCollection properties report item additions
    /// and removals to a view.
    /// </summary>
    public class ModelRevert
    {
        /// <summary>
        /// After construction the HostsCollection backing field holds an empty collection, created
        /// by its getter on this first read. The other collection fields stay null until their own
        /// first read.
        /// </summary>
        public ModelRevert()
        {
            if (HostsCollection == null)
            {
                HostsCollection = new ObservableCollection<VirtualHosts>();
            }
        }

        #region location of Streams
        /// <summary>
        /// Defaults to 0, and nothing in this class assigns or checks it.
        /// </summary>
        public long id { get; set; }
        #endregion
        #region prop


        /// <summary>
        /// Static, so one value is shared by every ModelRevert instance. It starts as false, and no
        /// member of this class changes it.
        /// </summary>
        public static bool finishedInitialization { get; set; }
        #region UIProperty


        /// <summary>
        /// Defaults to Visibility.Visible, the first member of the WPF enum, because the backing
        /// field is never initialized.
        /// </summary>
        public Visibility VisibilityInfoMessageForMampExtras
        {
            get { return _VisibilityInfoMessageForMampExtras; }
            set { _VisibilityInfoMessageForMampExtras = value; }
        }
        private Visibility _VisibilityInfoMessageForMampExtras;

        /// <summary>
        /// May be null: unlike the collection properties, no constructor or getter creates it.
        /// </summary>
        public MAMPInstallerData installerData
        {
            get { return _installerData; }
            set { _installerData = value; }
        }
        private MAMPInstallerData _installerData;
        /// <summary>
        /// Lazy pattern used by every collection below: when the field is null, the first read
        /// stores a new empty collection and returns it. Separate from PhpVersions further down,
        /// because each has its own backing field; filling one leaves the other empty.
        /// </summary>
        public ObservableCollection<PHPVersion> phpVersionsList
        {
            get
            {
                if (_phpVersionsList == null)
                {               
                    _phpVersionsList = new ObservableCollection<PHPVersion>();
                }
                return _phpVersionsList;
            }
            set { _phpVersionsList = value; }
        }
        private ObservableCollection<PHPVersion> _phpVersionsList;
        /// <summary>
        /// Of the same element type as DNSProvidersList but backed by a different field. The two
        /// lists share items only if a caller assigns the same instance to both.
        /// </summary>
        public ObservableCollection<DNSProviders> dnsModel
        {
            get
            {
                if (_dnsModel == null)
                {                    
                    _dnsModel = new ObservableCollection<DNSProviders>();
                }
                return _dnsModel;
            }
            set { _dnsModel = value; }
        }
        private ObservableCollection<DNSProviders> _dnsModel;

        public ObservableCollection<DNSProviders> DNSProvidersList
        {
            get
            {
                if (_DNSProvidersList == null)
                {                    
                    _DNSProvidersList = new ObservableCollection<DNSProviders>();
                }
                return _DNSProvidersList;
            }
            set { _DNSProvidersList = value; }
        }
        private ObservableCollection<DNSProviders> _DNSProvidersList;

        /// <summary>
        /// The constructor reads this property once, so this backing field is already non-null when
        /// a new instance is returned. Assigning null is still accepted and is replaced by an empty
        /// collection on the next read.
        /// </summary>
        public ObservableCollection<VirtualHosts> HostsCollection
        {
            get
            {
                if (_HostsCollection == null)
                {
                    _HostsCollection = new ObservableCollection<VirtualHosts>();
                }
                return _HostsCollection;
            }
            set { _HostsCollection = value; }
        }
        private ObservableCollection<VirtualHosts> _HostsCollection;
        /// <summary>
        /// Read lazily like the lists above. Replacing the whole collection through the setter
        /// gives bound views a new instance, while Add and Remove on the existing one notify them
        /// in place.
        /// </summary>
        public ObservableCollection<SinglePackage> InstalledPackagesList
        {
            get
            {
                if (_installedPackagesList == null)
                {
                    
                    _installedPackagesList = new ObservableCollection<SinglePackage>();
                }
                return _installedPackagesList;
            }
            set { _installedPackagesList = value; }
        }
        private ObservableCollection<SinglePackage> _installedPackagesList;
        public ObservableCollection<ApacheModule> ApacheModulesList
        {
            get
            {
                if (_apacheModules == null)
                {
                    
                    _apacheModules = new ObservableCollection<ApacheModule>();

                }
                return _apacheModules;
            }
            set { _apacheModules = value; }
        }
        private ObservableCollection<ApacheModule> _apacheModules;
        public ObservableCollection<PHPCacheVersions> PhpCacheVersions
        {
            get
            {
                if (_phpCacheVersions == null)
                {
                    
                    _phpCacheVersions = new ObservableCollection<PHPCacheVersions>();
                }
                return _phpCacheVersions;
            }
            set { _phpCacheVersions = value; }
        }
        private ObservableCollection<PHPCacheVersions> _phpCacheVersions;
        public ObservableCollection<PHPVersion> PhpVersions
        {
            get
            {
                if (_phpVersions == null)
                {
                   
                    _phpVersions = new ObservableCollection<PHPVersion>();
                }
                return _phpVersions;
            }
            set { _phpVersions = value; }
        }
        private ObservableCollection<PHPVersion> _phpVersions;
        /// <summary>
        /// Starts empty, and nothing in this class fills it, so a caller must add the entries
        /// before a view can list them.
        /// </summary>
        public ObservableCollection<string> SmtpSSLTypes
        {
            get
            {
                if (_smtpSSLTypes == null)
                {

                    _smtpSSLTypes = new ObservableCollection<string>();

                }
                return _smtpSSLTypes;
            }
            set { _smtpSSLTypes = value; }
        }
        private ObservableCollection<string> _smtpSSLTypes;

        /// <summary>
        /// These four are not created lazily and stay null until assigned, so readers must expect
        /// null.
        /// </summary>
        public VirtualHosts hostToBeInstalled { get; set; }
        public EnumExtrasAction actionInstaller { get; set; }
        public PackageInstalled singleSelectionPackage { get; set; }
        /// <summary>
        /// Holds a callback of the ServiceHelper delegate type. Invoking it while it is unset
        /// throws NullReferenceException, so callers need a null check or ?.Invoke.
        /// </summary>
        public ServiceHelper.HandleRequestWithObject requestCallbackToRemoveHost { get; set; }



        #endregion
        #region APACHE

        public string Name
        {
            get => _Name;
            set => _Name = value;
        }
        private string _Name;

        /// <summary>
        /// Ports default to 0 when never set. No range check is applied, so values outside 1–65535
        /// are stored as given.
        /// </summary>
        public int apacheport
        {
            get => _apacheport;
            set => _apacheport = value;
        }
        private int _apacheport;

        public int mysqlport
        {
            get => _mysqlport;
            set => _mysqlport = value;
        }
        private int _mysqlport;

        public int sslport
        {
            get => _sslport;
            set => _sslport = value;
        }

        private int _sslport;

        /// <summary>
        /// Stored as an int, whereas smtpport in the SMTP section is a string. They are separate
        /// fields, and neither is derived from the other.
        /// </summary>
        public int smtpRelayPort
        {
            get => _smtpRelayPort;
            set => _smtpRelayPort = value;
        }

        private int _smtpRelayPort;
        
        public string DocumentRoot
        {
            get => _DocumentRoot;
            set => _DocumentRoot = value;
        }
        private string _DocumentRoot;

        /// <summary>
        /// These start and stop flags default to false and are independent. For example, setting
        /// StartWhenMAMPStart does not change StopWhenMAMPStop or SystemStartApacheMySQL.
        /// </summary>
        public bool SystemStartApacheMySQL
        {
            get => _SystemStartApacheMySQL;
            set => _SystemStartApacheMySQL = value;
        }
        private bool _SystemStartApacheMySQL;

        public bool StartWhenMAMPStart
        {
            get => _StartWhenMAMPStart;
            set => _StartWhenMAMPStart = value;
        }
        private bool _StartWhenMAMPStart;

        public bool StopWhenMAMPStop
        {
            get => _StopWhenMAMPStop;
            set => _StopWhenMAMPStop = value;
        }
        private bool _StopWhenMAMPStop;

        public bool OpenStartPageOnMAMPStart
        {
            get => _OpenStartPageOnMAMPStart;
            set => _OpenStartPageOnMAMPStart = value;
        }
        private bool _OpenStartPageOnMAMPStart;

        public bool ClearLogsOnStartup
        {
            get => _ClearLogsOnStartup;
            set => _ClearLogsOnStartup = value;
        }
        private bool _ClearLogsOnStartup;

        public bool TrayStartOnSystemStart
        {
            get => _TrayStartOnSystemStart;
            set => _TrayStartOnSystemStart = value;
        }
        private bool _TrayStartOnSystemStart;

        /// <summary>
        /// Path strings such as this one and DocumentRoot default to null, not empty. Code that
        /// combines or opens them must handle that case.
        /// </summary>
        public string logfilesdir
        {
            get => _logfilesdir;
            set => _logfilesdir = value;
        }
        private string _logfilesdir;

        public string StartPageForMAMP
        {
            get => _StartPageForMAMP;
            set => _StartPageForMAMP = value;
        }
        private string _StartPageForMAMP;

        #endregion
        #region DNS

        /// <summary>
        /// Each dynamic DNS service has its own username and password pair in separate fields. The
        /// setters store whatever is passed, including null or empty strings.
        /// </summary>
        public string DynDNSUserName
        {
            get => _dyndnsusername;
            set => _dyndnsusername = value;
        }
        private string _dyndnsusername;

        public string DynDnsPassword
        {
            get => _dyndnspassword;
            set => _dyndnspassword = value;
        }
        private string _dyndnspassword;

        public string EasyDynDnsUsername
        {
            get => _easydnsusername;
            set => _easydnsusername = value;
        }
        private string _easydnsusername;

        public string EasyDynDnsPassword
        {
            get => _easydyndnspassword;
            set => _easydyndnspassword = value;
        }
        private string _easydyndnspassword;

        public string NoIpUsername
        {
            get => _noipusername;
            set => _noipusername = value;
        }
        private string _noipusername;

        public string NoIpPassword
        {
            get => _noippassword;
            set => _noippassword = value;
        }
        private string _noippassword;

        public string DnsOMaticUsername
        {
            get => _DnsOMaticUsername;
            set => _DnsOMaticUsername = value;
        }
        private string _DnsOMaticUsername;

        public string DnsOMaticPassword
        {
            get => _DnsOMaticPassword;
            set => _DnsOMaticPassword = value;
        }
        private string _DnsOMaticPassword;

        #endregion
        #region PHP
        /// <summary>
        /// Declares a nested delegate type for methods that take no arguments and return a string.
        /// This class declares no member of that type.
        /// </summary>
        public delegate string UIDelegateText();

        public string serveradmin
        {
            get => _serveradmin;
            set => _serveradmin = value;
        }
        private string _serveradmin;
        public string servername
        {
            get => _servername;
            set => _servername = value;
        }
        private string _servername;

        /// <summary>
        /// Kept apart from the PhpCacheVersions collection. Nothing here keeps it within that
        /// collection's bounds, so a caller using it as an index there must check the count first.
        /// </summary>
        public int PhpCacheSelected
        {
            get => _phpCacheSelected;
            set => _phpCacheSelected = value;
        }

        private int _phpCacheSelected;

        public int PhpVersionSelected
        {
            get => _phpVersionSelected;
            set => _phpVersionSelected = value;
        }
        private int _phpVersionSelected;

        public bool PhpErrorLog_startuperrors
        {
            get => _phpErrorLog_startuperrors;
            set => _phpErrorLog_startuperrors = value;
        }
        private bool _phpErrorLog_startuperrors;

        /// <summary>
        /// Independent of the individual display flags below. Setting it to true does not set
        /// PHPDispalyErrors, PHPDispalyWarnings, PHPDispalyNoticies or PHPDispalyOther.
        /// </summary>
        public bool PHPAllErrorsAndWarnings
        {
            get => _phpAllErrorsAndWarnings;
            set => _phpAllErrorsAndWarnings = value;
        }
        private bool _phpAllErrorsAndWarnings;

        public bool PHPDispalyErrors
        {
            get => _PHPDispalyErrors;
            set => _PHPDispalyErrors = value;
        }
        private bool _PHPDispalyErrors;

        public bool PHPDispalyWarnings
        {
            get => _PHPDispalyWarnings;
            set => _PHPDispalyWarnings = value;
        }
        private bool _PHPDispalyWarnings;

        public bool PHPDispalyNoticies
        {
            get => _PHPDispalyNoticies;
            set => _PHPDispalyNoticies = value;
        }
        private bool _PHPDispalyNoticies;

        public bool PHPDispalyOther
        {
            get => _PHPDispalyOther;
            set => _PHPDispalyOther = value;
        }
        private bool _PHPDispalyOther;

        /// <summary>
        /// Stored separately from PHPDispalyOther. Clearing that flag leaves this text in place.
        /// </summary>
        public string PHPEnterOther
        {
            get => _PHPEnterOther;
            set => _PHPEnterOther = value;
        }
        private string _PHPEnterOther;

        public bool PHPDisplayTo
        {
            get => _PHPDisplayTo;
            set => _PHPDisplayTo = value;
        }
        private bool _PHPDisplayTo;

        public bool PHPLogTo
        {
            get => _PHPLogTo;
            set => _PHPLogTo = value;
        }
        private bool _PHPLogTo;

        public string logfilesPHP
        {
            get => _logfilesPHP;
            set => _logfilesPHP = value;
        }

        private string _logfilesPHP;

        /// <summary>
        /// Public, so writing this field directly skips the IsFCGIModeEnabled setter and leaves
        /// EnableFCGIMode unchanged.
        /// </summary>
        public bool _isFCGIModeEnabled;

        /// <summary>
        /// Example: setting this to true stores true and copies it into EnableFCGIMode. Setting
        /// EnableFCGIMode to false afterwards leaves this property true, because the copy runs in
        /// one direction only.
        /// </summary>
        public bool IsFCGIModeEnabled
        {
            get => _isFCGIModeEnabled;
            set
            {
                _isFCGIModeEnabled = value;
                // Reads the field written on the line above, so EnableFCGIMode receives the new
                // value on every set.
                EnableFCGIMode = _isFCGIModeEnabled;
            }
        }

        /// <summary>
        /// Public like _isFCGIModeEnabled, so it can also be changed without going through either
        /// property.
        /// </summary>
        public bool _enableFCGIMode;

        public bool EnableFCGIMode
        {
            get => _enableFCGIMode;
            set => _enableFCGIMode = value;
        }

        #endregion

        #region MYSQL

        /// <summary>
        /// The backing field is public, so it and the property are two routes to the same value.
        /// </summary>
        public bool localmysqlonly
        {
            get => _localmysqlonly;
            set => _localmysqlonly = value;
        }
        public bool _localmysqlonly;

        public string mysqlerrorloglocation
        {
            get => _mysqlerrorloglocation;
            set => _mysqlerrorloglocation = value;
        }
        private string _mysqlerrorloglocation;

        #endregion

        #region DNSSERVER

        public string dnsservicelogfile
        {
            get => _dnsservicelogfile;
            set => _dnsservicelogfile = value;
        }
        private string _dnsservicelogfile;

        /// <summary>
        /// Both of these ints default to 0, and their backing fields are public. Nothing here
        /// checks a start type value or an interval.
        /// </summary>
        public int DnsStartType
        {
            get => _DnsStartType;
            set => _DnsStartType = value;
        }
        public int _DnsStartType;

        public int DnsUpdateInterval
        {
            get => _DnsUpdateInterval;
            set => _DnsUpdateInterval = value;
        }
        public int _DnsUpdateInterval;
        #endregion
        #region SMTP

        public string smtpdomain
        {
            get => _smtpdomain;
            set => _smtpdomain = value;
        }
        private string _smtpdomain;

        /// <summary>
        /// A string rather than an int, so an empty or non-numeric value is stored as given. Any
        /// conversion to a number is left to the caller.
        /// </summary>
        public string smtpport
        {
            get => _smtpport;
            set => _smtpport = value;
        }
        private string _smtpport;

        /// <summary>
        /// Independent of usernamesmtp and passwordsmtp, so it can be true while both are still
        /// null.
        /// </summary>
        public bool authenticationsmtp
        {
            get => _authenticationsmtp;
            set => _authenticationsmtp = value;
        }
        private bool _authenticationsmtp;

        public string usernamesmtp
        {
            get => _usernamesmtp;
            set => _usernamesmtp = value;
        }
        private string _usernamesmtp;

        public string passwordsmtp
        {
            get => _passwordsmtp;
            set => _passwordsmtp = value;
        }
        private string _passwordsmtp;

        /// <summary>
        /// A single flag, separate from the SmtpSSLTypes list. Nothing here links the flag to an
        /// entry in that list.
        /// </summary>
        public bool sslsmtp
        {
            get => _sslsmtp;
            set => _sslsmtp = value;
        }
        private bool _sslsmtp;

        public string smtplogfile
        {
            get => _smtplogfile;
            set => _smtplogfile = value;
        }
        private string _smtplogfile;

        #endregion
        #region MISC OPTIONS

        /// <summary>
        /// Defaults to false when never set. The public backing field allows writes that bypass the
        /// property.
        /// </summary>
        public bool AskToUpdate
        {
            get => _AskToUpdate;
            set => _AskToUpdate = value;
        }
        public bool _AskToUpdate;

        /// <summary>
        /// A plain flag with no side effect. Unlike IsFCGIModeEnabled, setting it changes no other
        /// member.
        /// </summary>
        public bool IsXDebugEnabled
        {
            get => _IsXDebugEnabled;
            set => _IsXDebugEnabled = value;
        }
        private bool _IsXDebugEnabled;
        #endregion
        #region Error Warnings
        /// <summary>
        /// Nothing here compares this flag with DocumentRoot. If DocumentRoot changes later, the
        /// flag keeps its old value until a caller sets it again.
        /// </summary>
        public bool InvalidDocumentRoot
        {
            get => _InvalidDocumentRoot;
            set => _InvalidDocumentRoot = value;
        }
        public bool _InvalidDocumentRoot;

        /// <summary>
        /// Like InvalidDocumentRoot, this is only a stored result with a public backing field, and
        /// the class performs no address check of its own.
        /// </summary>
        public bool InvalidIPAddress
        {
            get => _InvalidIPAddress;
            set => _InvalidIPAddress = value;
        }
        public bool _InvalidIPAddress;
        /// <summary>
        /// Defaults to false. Its backing field is private, unlike the two warning flags above, so
        /// it can only be changed through this property.
        /// </summary>
        public bool IgnoreMAMPServers
        {
            get => _IgnoreMAMPServers;
            set => _IgnoreMAMPServers = value;
        }
        private bool _IgnoreMAMPServers;
        #endregion






        #endregion
    }
}
