/*
 * Exposes a set of settings as bindable properties: scalar values, lists of versions, hosts,
 * modules, providers and browsers, and text fields for a site setup form. Most setters store the
 * value and call OnPropertyChanged, which logs the property name and raises PropertyChanged. Most
 * of them also set DataContextChangedState to true to mark an unsaved edit. That dirty flag is
 * gated by the static finishedInitialization, so values assigned while it is still false leave the
 * flag untouched. The constructor wires collection events so list edits raise notifications too,
 * and the NotMapped attribute, which Entity Framework reads, leaves the marked properties out of
 * its mapping.
 */
using MAMPCore.Model;
using MAMPCore.Utility;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Windows;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace ZENVOFEN.Model
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand: each property raises its own name through
    /// OnPropertyChanged. Bindings therefore see only changes made through the property setters,
    /// not direct writes to backing fields.
    /// </summary>
    public class ModelTest : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one value is shared by every instance. While it is false,
        /// DataContextChangedState ignores every write, including writes of false. Example: with it
        /// false, apacheport = 80 stores 80 and raises "apacheport", but the flag stays false.
        /// After it becomes true, the same assignment sets the flag, raises
        /// "DataContextChangedState", and then raises "apacheport".
        /// </summary>
        public static bool finishedInitialization { get; set; }
        private Visibility _VisibilityInfoMessageForMampExtras;

        /// <summary>
        /// Attaches collection handlers so that changes inside the lists, not only replacement of
        /// the lists, reach bindings.
        /// </summary>
        public ModelTest()
        {
            // Reading HostsCollection here goes through its lazy getter, so the handler sits on
            // the collection that exists at construction. A collection assigned later through the
            // setter does not get this handler. Any add, remove, replace, move or reset marks the
            // model changed, subject to finishedInitialization, and re-raises "HostsCollection".
            HostsCollection.CollectionChanged += (a, b) => { DataContextChangedState = true; OnPropertyChanged("HostsCollection"); };

            // In a new instance these backing fields are still null, so each of the three branches
            // runs. These three getters have no lazy creation of their own, so the constructor is
            // what makes them non-null at first.
            if (PHPVersionList == null)
            {
                PHPVersionList = new ObservableCollection<PHPVersionBundle>();
            }
            // Unlike the hosts handler, this one and the two below only notify. Editing these
            // lists never marks the model changed.
            PHPVersionList.CollectionChanged += (a, b) => { OnPropertyChanged("PHPVersionList"); };

            if (PHPVersionListHosts == null)
            {
                PHPVersionListHosts = new ObservableCollection<PHPVersionBundle>();
            }
            PHPVersionListHosts.CollectionChanged += (a, b) => { OnPropertyChanged("PHPVersionListHosts"); };

            if (BrowsersAll == null)
            {
                // This assignment goes through the BrowsersAll setter, which calls
                // OnPropertyChanged. No handler can be subscribed yet, so nothing is raised or
                // logged.
                BrowsersAll = new ObservableCollection<Browser>();
            }
            BrowsersAll.CollectionChanged += (a, b) => { OnPropertyChanged("BrowsersAll"); };
        }

        /// <summary>
        /// Marks the model changed for any collection event and ignores both arguments. The class
        /// never attaches this method itself, so it acts only on a collection that a caller
        /// subscribes it to. Like every dirty write, it has no effect before finishedInitialization
        /// is true.
        /// </summary>
        public void ApacheModulesList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DataContextChangedState = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;


        private void UpdateInfoVisibility()
        {
        }

        /// <summary>
        /// Raises a notification on change but never marks the model changed.
        /// </summary>
        [NotMapped]
        public Visibility VisibilityInfoMessageForMampExtras
        {
            get
            {
                return _VisibilityInfoMessageForMampExtras;
            }
            set
            {
                _VisibilityInfoMessageForMampExtras = value;
                OnPropertyChanged("VisibilityInfoMessageForMampExtras");
            }
        }


        private MAMPInstallerData _installerData;

        [NotMapped]
        public MAMPInstallerData installerData
        {
            get
            {
                return _installerData;
            }
            set
            {
                _installerData = value;
            }
        }

        private ObservableCollection<PHPVersion> _phpVersionsList;
        [NotMapped]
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

        private ObservableCollection<DNSProviders> _dnsModel;

        [NotMapped]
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
            set
            {
                _dnsModel = value;
            }
        }

        private ObservableCollection<DNSProviders> _DNSProvidersList;

        [NotMapped]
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
            set
            {
                _DNSProvidersList = value;
            }
        }


        private ObservableCollection<VirtualHosts> _HostsCollection;

        [NotMapped]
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
            set
            {
                // Compares references only. Assigning the instance already held does nothing,
                // while assigning a different instance raises "HostsCollection" but does not mark
                // the model changed.
                if (_HostsCollection != value)
                {
                    _HostsCollection = value;
                    OnPropertyChanged("HostsCollection");
                }
            }
        }



        private ObservableCollection<Browser> _BrowsersAll;

        [NotMapped]
        public ObservableCollection<Browser> BrowsersAll
        {
            get
            {
                return _BrowsersAll;
            }
            set
            {
                _BrowsersAll = value;
                OnPropertyChanged("BrowsersAll");
            }
        }

        private ObservableCollection<SinglePackage> _installedPackagesList;

        [NotMapped]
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
            set
            {
                _installedPackagesList = value;
                OnPropertyChanged("InstalledPackagesList");
            }
        }

        private ObservableCollection<ApacheModule> _apacheModules;

        [NotMapped]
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
            set
            {
                _apacheModules = value;
                OnPropertyChanged("ApacheModulesList");
            }
        }


        private ObservableCollection<PHPCacheVersions> _phpCacheVersions;

        [NotMapped]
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
            set
            {
                _phpCacheVersions = value;
            }
        }

        private ObservableCollection<PHPVersion> _phpVersions;

        [NotMapped]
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
            set
            {
                _phpVersions = value;
            }
        }
        private ObservableCollection<string> _smtpSSLTypes;

        [NotMapped]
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

        private ObservableCollection<PHPVersionBundle> _PHPVersionList;
        [NotMapped]
        public ObservableCollection<PHPVersionBundle> PHPVersionList
        {

            get
            {
                return _PHPVersionList;
            }
            set
            {
                _PHPVersionList = value;

            }
        }

        private ObservableCollection<PHPVersionBundle> _PHPVersionListHosts;
        [NotMapped]
        public ObservableCollection<PHPVersionBundle> PHPVersionListHosts
        {
            get
            {
                return _PHPVersionListHosts;
            }
            set
            {
                _PHPVersionListHosts = value;
            }
        }


        [NotMapped]
        public VirtualHosts hostToBeInstalled { get; set; }

        [NotMapped]
        public EnumExtrasAction actionInstaller { get; set; }

        [NotMapped]
        public PackageInstalled singleSelectionPackage { get; set; }

        /// <summary>
        /// Not marked NotMapped, unlike the working-state properties above. It has no notification
        /// and does not touch the dirty flag.
        /// </summary>
        public long id { get; set; }

        private bool _dataContextChanged;

        [NotMapped]
        public ServiceHelper.HandleRequestWithObject requestCallbackToRemoveHost { get; set; }


        [NotMapped]
        public bool DataContextChangedState
        {
            get { return _dataContextChanged; }
            set
            {
                // this flag must be false util Data content finished loaded
                if (finishedInitialization)
                {
                    // The notification is inside the gate too, so before initialization a blocked
                    // write raises nothing for this property.
                    _dataContextChanged = value;
                    OnPropertyChanged("DataContextChangedState");
                }
            }
        }

        private string _Name;

        [NotMapped]
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                DataContextChangedState = true;
                OnPropertyChanged("Name");
            }
        }

        private int _apacheport;
        /// <summary>
        /// The same pattern repeats down to logfilesPHP and beyond: store the value, set the dirty
        /// flag, then raise the property name. The dirty notification therefore reaches listeners
        /// before the property's own. There is no equality check and no range check, so 0, negative
        /// numbers or an unchanged value are stored and still count as edits.
        /// </summary>
        public int apacheport
        {
            get { return _apacheport; }
            set
            {
                _apacheport = value;
                DataContextChangedState = true;
                OnPropertyChanged("apacheport");
            }
        }

        private int _mysqlport;
        public int mysqlport
        {
            get { return _mysqlport; }
            set
            {
                _mysqlport = value;
                DataContextChangedState = true;
                OnPropertyChanged("mysqlport");
            }
        }

        private int _sslport;
        public int sslport
        {
            get { return _sslport; }
            set
            {
                _sslport = value;
                DataContextChangedState = true;
                OnPropertyChanged("sslport");
            }
        }

        private int _smtpRelayPort;
        public int smtpRelayPort
        {
            get { return _smtpRelayPort; }
            set
            {
                _smtpRelayPort = value;
                DataContextChangedState = true;
                OnPropertyChanged("smtpRelayPort");
            }
        }

        private string _DocumentRoot;
        /// <summary>
        /// Stored exactly as given, with no path check. InvalidDocumentRoot is a separate flag that
        /// this setter does not update.
        /// </summary>
        public string DocumentRoot
        {
            get { return _DocumentRoot; }
            set
            {
                _DocumentRoot = value;
                DataContextChangedState = true;
                OnPropertyChanged("DocumentRoot");
            }
        }

        private bool _SystemStartApacheMySQL;
        public bool SystemStartApacheMySQL
        {
            get { return _SystemStartApacheMySQL; }
            set
            {
                _SystemStartApacheMySQL = value;
                DataContextChangedState = true;
                OnPropertyChanged("SystemStartApacheMySQL");
            }
        }
        private bool _StartWhenMAMPStart;
        public bool StartWhenMAMPStart
        {
            get { return _StartWhenMAMPStart; }
            set
            {
                _StartWhenMAMPStart = value;
                DataContextChangedState = true;
                OnPropertyChanged("StartWhenMAMPStart");
            }
        }

        private bool _StopWhenMAMPStop;
        public bool StopWhenMAMPStop
        {
            get { return _StopWhenMAMPStop; }
            set
            {
                _StopWhenMAMPStop = value;
                DataContextChangedState = true;
                OnPropertyChanged("StopWhenMAMPStop");
            }
        }
        private bool _OpenStartPageOnMAMPStart;
        public bool OpenStartPageOnMAMPStart
        {
            get { return _OpenStartPageOnMAMPStart; }
            set
            {
                _OpenStartPageOnMAMPStart = value;
                DataContextChangedState = true;
                OnPropertyChanged("OpenStartPageOnMAMPStart");
            }
        }

        private bool _ClearLogsOnStartup;
        public bool ClearLogsOnStartup
        {
            get { return _ClearLogsOnStartup; }
            set
            {
                _ClearLogsOnStartup = value;
                DataContextChangedState = true;
                OnPropertyChanged("ClearLogsOnStartup");
            }
        }

        private bool _TrayStartOnSystemStart;
        public bool TrayStartOnSystemStart
        {
            get { return _TrayStartOnSystemStart; }
            set
            {
                _TrayStartOnSystemStart = value;
                DataContextChangedState = true;
                OnPropertyChanged("TrayStartOnSystemStart");
            }
        }

        private string _logfilesdir;
        public string logfilesdir
        {
            get { return _logfilesdir; }
            set
            {
                _logfilesdir = value;
                DataContextChangedState = true;
                OnPropertyChanged("logfilesdir");
            }
        }

        private string _StartPageForMAMP;
        public string StartPageForMAMP
        {
            get { return _StartPageForMAMP; }
            set
            {
                _StartPageForMAMP = value;
                DataContextChangedState = true;
                OnPropertyChanged("StartPageForMAMP");
            }
        }

        private string _dyndnsusername;
        public string DynDNSUserName
        {
            get { return _dyndnsusername; }
            set
            {
                _dyndnsusername = value;
                DataContextChangedState = true;
                OnPropertyChanged("DynDNSUserName");
            }
        }

        private string _dyndnspassword;
        /// <summary>
        /// A plain string field. OnPropertyChanged logs only the property name, so the value itself
        /// does not reach the log through this class.
        /// </summary>
        public string DynDnsPassword
        {
            get { return _dyndnspassword; }
            set
            {
                _dyndnspassword = value;
                DataContextChangedState = true;
                OnPropertyChanged("DynDnsPassword");
            }
        }

        private string _easydnsusername;
        public string EasyDynDnsUsername
        {
            get { return _easydnsusername; }
            set
            {
                _easydnsusername = value;
                DataContextChangedState = true;
                OnPropertyChanged("EasyDynDnsUsername");
            }
        }

        private string _easydyndnspassword;
        public string EasyDynDnsPassword
        {
            get { return _easydyndnspassword; }
            set
            {
                _easydyndnspassword = value;
                DataContextChangedState = true;
                OnPropertyChanged("EasyDynDnsPassword");
            }
        }

        private string _noipusername;
        public string NoIpUsername
        {
            get { return _noipusername; }
            set
            {
                _noipusername = value;
                DataContextChangedState = true;
                OnPropertyChanged("NoIpUsername");
            }
        }

        private string _noippassword;
        public string NoIpPassword
        {
            get { return _noippassword; }
            set
            {
                _noippassword = value;
                DataContextChangedState = true;
                OnPropertyChanged("NoIpPassword");
            }
        }

        private string _DnsOMaticUsername;
        public string DnsOMaticUsername
        {
            get { return _DnsOMaticUsername; }
            set
            {
                _DnsOMaticUsername = value;
                DataContextChangedState = true;
                OnPropertyChanged("DnsOMaticUsername");
            }
        }

        private string _DnsOMaticPassword;
        public string DnsOMaticPassword
        {
            get { return _DnsOMaticPassword; }
            set
            {
                _DnsOMaticPassword = value;
                DataContextChangedState = true;
                OnPropertyChanged("DnsOMaticPassword");
            }
        }

        private string _serveradmin;
        public string serveradmin
        {
            get { return _serveradmin; }
            set
            {
                _serveradmin = value;
                DataContextChangedState = true;
                OnPropertyChanged("serveradmin");
            }
        }

        private string _servername;
        public string servername
        {
            get { return _servername; }
            set
            {
                _servername = value;
                DataContextChangedState = true;
                OnPropertyChanged("servername");
            }
        }

        private int _phpCacheSelected;
        /// <summary>
        /// An index-style number kept apart from PhpCacheSelectedText. Setting one does not update
        /// the other, so callers have to keep the two consistent.
        /// </summary>
        public int PhpCacheSelected
        {
            get { return _phpCacheSelected; }
            set
            {
                _phpCacheSelected = value;
                DataContextChangedState = true;
                OnPropertyChanged("PhpCacheSelected");
            }
        }

        private int _phpVersionSelected;
        /// <summary>
        /// Likewise independent of PhpVersionSelectedText.
        /// </summary>
        public int PhpVersionSelected
        {
            get { return _phpVersionSelected; }
            set
            {
                _phpVersionSelected = value;
                DataContextChangedState = true;
                OnPropertyChanged("PhpVersionSelected");
            }
        }

        private bool _phpErrorLog_startuperrors;
        public bool PhpErrorLog_startuperrors
        {
            get { return _phpErrorLog_startuperrors; }
            set
            {
                _phpErrorLog_startuperrors = value;
                DataContextChangedState = true;
                OnPropertyChanged("PhpErrorLog_startuperrors");
            }
        }

        private bool _phpAllErrorsAndWarnings;
        public bool PHPAllErrorsAndWarnings
        {
            get { return _phpAllErrorsAndWarnings; }
            set
            {
                _phpAllErrorsAndWarnings = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPAllErrorsAndWarnings");
            }
        }


        private bool _PHPDispalyErrors;
        public bool PHPDispalyErrors
        {
            get { return _PHPDispalyErrors; }
            set
            {
                _PHPDispalyErrors = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyErrors");
            }
        }

        private bool _PHPDispalyWarnings;
        public bool PHPDispalyWarnings
        {
            get { return _PHPDispalyWarnings; }
            set
            {
                _PHPDispalyWarnings = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyWarnings");
            }
        }

        private bool _PHPDispalyNoticies;
        public bool PHPDispalyNoticies
        {
            get { return _PHPDispalyNoticies; }
            set
            {
                _PHPDispalyNoticies = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyNoticies");
            }
        }

        private bool _PHPDispalyOther;
        public bool PHPDispalyOther
        {
            get { return _PHPDispalyOther; }
            set
            {
                _PHPDispalyOther = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyOther");
            }
        }

        private string _PHPEnterOther;
        /// <summary>
        /// Free text kept apart from the PHPDispalyOther flag. Neither setter reads the other.
        /// </summary>
        public string PHPEnterOther
        {
            get { return _PHPEnterOther; }
            set
            {
                _PHPEnterOther = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPEnterOther");
            }
        }


        private bool _PHPDisplayTo;
        public bool PHPDisplayTo
        {
            get { return _PHPDisplayTo; }
            set
            {
                _PHPDisplayTo = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPDisplayTo");
            }
        }

        private bool _PHPLogTo;
        public bool PHPLogTo
        {
            get { return _PHPLogTo; }
            set
            {
                _PHPLogTo = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPLogTo");
            }
        }

        private string _logfilesPHP;
        public string logfilesPHP
        {
            get { return _logfilesPHP; }
            set
            {
                _logfilesPHP = value;
                DataContextChangedState = true;
                OnPropertyChanged("logfilesPHP");
            }
        }

        /// <summary>
        /// A public backing field: writing it directly skips both EnableFCGIMode and every
        /// notification.
        /// </summary>
        public bool _isFCGIModeEnabled;
        public bool IsFCGIModeEnabled
        {
            get
            {
                return _isFCGIModeEnabled;
            }
            set
            {
                _isFCGIModeEnabled = value;
                // Copies the new value into EnableFCGIMode through its setter. One assignment
                // raises, in order: "DataContextChangedState", "EnableFCGIMode",
                // "DataContextChangedState" again, and then "IsFCGIModeEnabled".
                EnableFCGIMode = _isFCGIModeEnabled;
                DataContextChangedState = true;
                OnPropertyChanged("IsFCGIModeEnabled");
            }
        }
        public bool _enableFCGIMode;
        /// <summary>
        /// The link is one-way. Setting EnableFCGIMode alone leaves IsFCGIModeEnabled unchanged.
        /// </summary>
        public bool EnableFCGIMode
        {
            get
            {
                return _enableFCGIMode;
            }
            set
            {
                _enableFCGIMode = value;
                DataContextChangedState = true;
                OnPropertyChanged("EnableFCGIMode");
            }
        }

        public bool _localmysqlonly;
        public bool localmysqlonly
        {
            get { return _localmysqlonly; }
            set
            {
                _localmysqlonly = value;
                DataContextChangedState = true;
                OnPropertyChanged("localmysqlonly");
            }
        }

        private string _mysqlerrorloglocation;
        public string mysqlerrorloglocation
        {
            get { return _mysqlerrorloglocation; }
            set
            {
                _mysqlerrorloglocation = value;
                DataContextChangedState = true;
                OnPropertyChanged("mysqlerrorloglocation");
            }
        }

        private string _dnsservicelogfile;
        public string dnsservicelogfile
        {
            get { return _dnsservicelogfile; }
            set
            {
                _dnsservicelogfile = value;
                DataContextChangedState = true;
                OnPropertyChanged("dnsservicelogfile");
            }
        }

        /// <summary>
        /// A public field like the other public underscore fields. Direct writes bypass the dirty
        /// flag and notification.
        /// </summary>
        public int _DnsStartType;
        public int DnsStartType
        {
            get { return _DnsStartType; }
            set
            {
                _DnsStartType = value;
                DataContextChangedState = true;
                OnPropertyChanged("DnsStartType");
            }
        }

        public int _DnsUpdateInterval;
        /// <summary>
        /// An int with no unit or bounds enforced here. Any value, including 0, is stored and marks
        /// the model changed.
        /// </summary>
        public int DnsUpdateInterval
        {
            get { return _DnsUpdateInterval; }
            set
            {
                _DnsUpdateInterval = value;
                DataContextChangedState = true;
                OnPropertyChanged("DnsUpdateInterval");
            }
        }

        private string _smtpdomain;
        public string smtpdomain
        {
            get { return _smtpdomain; }
            set
            {
                _smtpdomain = value;
                DataContextChangedState = true;
                OnPropertyChanged("smtpdomain");
            }
        }

        private string _smtpport;
        /// <summary>
        /// Held as a string, unlike the int port properties above. No parsing or validation happens
        /// here, so non-numeric text is stored as is.
        /// </summary>
        public string smtpport
        {
            get { return _smtpport; }
            set
            {
                _smtpport = value;
                DataContextChangedState = true;
                OnPropertyChanged("smtpport");
            }
        }

        private bool _authenticationsmtp;
        public bool authenticationsmtp
        {
            get { return _authenticationsmtp; }
            set
            {
                _authenticationsmtp = value;
                DataContextChangedState = true;
                OnPropertyChanged("authenticationsmtp");
            }
        }

        private string _usernamesmtp;
        public string usernamesmtp
        {
            get { return _usernamesmtp; }
            set
            {
                _usernamesmtp = value;
                DataContextChangedState = true;
                OnPropertyChanged("usernamesmtp");
            }
        }

        private string _passwordsmtp;
        /// <summary>
        /// Plain text in memory, like the other password properties. Only its name is logged on
        /// change.
        /// </summary>
        public string passwordsmtp
        {
            get { return _passwordsmtp; }
            set
            {
                _passwordsmtp = value;
                DataContextChangedState = true;
                OnPropertyChanged("passwordsmtp");
            }
        }

        private bool _sslsmtp;
        public bool sslsmtp
        {
            get { return _sslsmtp; }
            set
            {
                _sslsmtp = value;
                DataContextChangedState = true;
                OnPropertyChanged("sslsmtp");
            }
        }

        private string _smtplogfile;
        public string smtplogfile
        {
            get { return _smtplogfile; }
            set
            {
                _smtplogfile = value;
                DataContextChangedState = true;
                OnPropertyChanged("smtplogfile");
            }
        }

        public bool _AskToUpdate;
        public bool AskToUpdate
        {
            get { return _AskToUpdate; }
            set
            {
                _AskToUpdate = value;
                DataContextChangedState = true;
                OnPropertyChanged("AskToUpdate");
            }
        }

        private bool _IsXDebugEnabled;
        public bool IsXDebugEnabled
        {
            get { return _IsXDebugEnabled; }
            set
            {
                _IsXDebugEnabled = value;
                DataContextChangedState = true;
                OnPropertyChanged("IsXDebugEnabled");
            }
        }

        public bool _InvalidDocumentRoot;
        /// <summary>
        /// Even this validation flag marks the model changed when set, so recording a validation
        /// result counts as an edit once initialization has finished.
        /// </summary>
        public bool InvalidDocumentRoot
        {
            get { return _InvalidDocumentRoot; }
            set
            {
                _InvalidDocumentRoot = value;
                DataContextChangedState = true;
                OnPropertyChanged("InvalidDocumentRoot");
            }
        }
        public bool _InvalidIPAddress;

        public bool InvalidIPAddress
        {
            get { return _InvalidIPAddress; }
            set
            {
                _InvalidIPAddress = value;
                DataContextChangedState = true;
                OnPropertyChanged("InvalidIPAddress");
            }
        }


        private bool _IgnoreMAMPServers;
        public bool IgnoreMAMPServers
        {
            get { return _IgnoreMAMPServers; }
            set
            {
                _IgnoreMAMPServers = value;
                DataContextChangedState = true;
                OnPropertyChanged("IgnoreMAMPServers");
            }
        }

        private string _PhpCacheSelectedText;
        public string PhpCacheSelectedText
        {
            get { return _PhpCacheSelectedText; }
            set
            {
                _PhpCacheSelectedText = value;
                DataContextChangedState = true;
                OnPropertyChanged("PhpCacheSelectedText");
            }
        }

        private string _PhpVersionSelectedText;
        public string PhpVersionSelectedText
        {
            get { return _PhpVersionSelectedText; }
            set
            {
                _PhpVersionSelectedText = value;
                DataContextChangedState = true;
                OnPropertyChanged("PhpVersionSelectedText");
            }
        }

        private ObservableCollection<System.Windows.Controls.ValidationError> _MyErrors;

        /// <summary>
        /// Not marked NotMapped. The getter lazily creates the list, so it never returns null.
        /// </summary>
        public ObservableCollection<System.Windows.Controls.ValidationError> MyErrors
        {
            get
            {
                if (_MyErrors == null)
                {
                    _MyErrors = new ObservableCollection<System.Windows.Controls.ValidationError>();

                    // The handler is attached only when the getter creates the list. A collection
                    // assigned through the setter raises "MyErrors" once on assignment but not for
                    // its later changes.
                    _MyErrors.CollectionChanged += (a, b) => { OnPropertyChanged("MyErrors"); };
                }
                return _MyErrors;
            }
            // It notifies on every assignment, even the same instance, and never marks the model
            // changed.
            set { _MyErrors = value; OnPropertyChanged("MyErrors"); }
        }


        private bool _WarningTemplateEdit;

        public bool WarningTemplateEdit
        {
            get { return _WarningTemplateEdit; }
            set
            {
                _WarningTemplateEdit = value;
                DataContextChangedState = true;
                OnPropertyChanged("WarningTemplateEdit");
            }
        }

        private string _MAMP_EXTRA_SITE_NAME;

        [NotMapped]
        public string MAMP_EXTRA_SITE_NAME
        {
            get
            {
                return _MAMP_EXTRA_SITE_NAME;
            }
            set
            {
                _MAMP_EXTRA_SITE_NAME = value;
                OnPropertyChanged("MAMP_EXTRA_SITE_NAME");
            }
        }

        private string _MAMP_EXTRA_ADMIN_EMAIL;

        [NotMapped]
        public string MAMP_EXTRA_ADMIN_EMAIL
        {
            get
            {
                return _MAMP_EXTRA_ADMIN_EMAIL;
            }
            set
            {
                _MAMP_EXTRA_ADMIN_EMAIL = value;
                OnPropertyChanged("MAMP_EXTRA_ADMIN_EMAIL");
            }
        }

        private string _MAMP_EXTRA_DB_HOST;

        [NotMapped]
        public string MAMP_EXTRA_DB_HOST
        {
            get
            {
                return _MAMP_EXTRA_DB_HOST;
            }
            set
            {
                _MAMP_EXTRA_DB_HOST = value;
                OnPropertyChanged("MAMP_EXTRA_DB_HOST");
            }
        }

        private string _MAMP_EXTRA_DB_USERNAME;

        [NotMapped]
        public string MAMP_EXTRA_DB_USERNAME
        {
            get
            {
                return _MAMP_EXTRA_DB_USERNAME;
            }
            set
            {
                _MAMP_EXTRA_DB_USERNAME = value;
                OnPropertyChanged("MAMP_EXTRA_DB_USERNAME");
            }
        }


        private string _MAMP_EXTRA_DB_PASSWORD;

        [NotMapped]
        public string MAMP_EXTRA_DB_PASSWORD
        {
            get
            {
                return _MAMP_EXTRA_DB_PASSWORD;
            }
            set
            {
                _MAMP_EXTRA_DB_PASSWORD = value;
                OnPropertyChanged("MAMP_EXTRA_DB_PASSWORD");
            }
        }

        private string _MAMP_EXTRA_DB_CHARSET;

        [NotMapped]
        public string MAMP_EXTRA_DB_CHARSET
        {
            get
            {
                return _MAMP_EXTRA_DB_CHARSET;
            }
            set
            {
                _MAMP_EXTRA_DB_CHARSET = value;
                OnPropertyChanged("MAMP_EXTRA_DB_CHARSET");
            }
        }

        private string _MAMP_EXTRA_SITE_START_PAGE;

        [NotMapped]
        public string MAMP_EXTRA_SITE_START_PAGE
        {
            get
            {
                return _MAMP_EXTRA_SITE_START_PAGE;
            }
            set
            {
                _MAMP_EXTRA_SITE_START_PAGE = value;
                OnPropertyChanged("MAMP_EXTRA_SITE_START_PAGE");
            }
        }


        private string _MAMP_EXTRA_SITE_PATH;

        [NotMapped]
        public string MAMP_EXTRA_SITE_PATH
        {
            get
            {
                return _MAMP_EXTRA_SITE_PATH;
            }
            set
            {
                _MAMP_EXTRA_SITE_PATH = value;
                OnPropertyChanged("MAMP_EXTRA_SITE_PATH");
            }
        }


        private string _MAMP_EXTRA_SITE_ADMIN_PAGE;

        [NotMapped]
        public string MAMP_EXTRA_SITE_ADMIN_PAGE
        {
            get
            {
                return _MAMP_EXTRA_SITE_ADMIN_PAGE;
            }
            set
            {
                _MAMP_EXTRA_SITE_ADMIN_PAGE = value;
                OnPropertyChanged("MAMP_EXTRA_SITE_ADMIN_PAGE");
            }
        }


        private string _MAMP_EXTRA_DB_NAME;

        [NotMapped]
        public string MAMP_EXTRA_DB_NAME
        {
            get
            {
                return _MAMP_EXTRA_DB_NAME;
            }
            set
            {
                _MAMP_EXTRA_DB_NAME = value;
                OnPropertyChanged("MAMP_EXTRA_DB_NAME");
            }
        }
        private string _MAMP_EXTRA_ACCOUNT_USERNAME;

        [NotMapped]
        public string MAMP_EXTRA_ACCOUNT_USERNAME
        {
            get
            {
                return _MAMP_EXTRA_ACCOUNT_USERNAME;
            }
            set
            {
                _MAMP_EXTRA_ACCOUNT_USERNAME = value;
                OnPropertyChanged("MAMP_EXTRA_ACCOUNT_USERNAME");
            }
        }

        private string _MAMP_EXTRA_ACCOUNT_PASSWORD;

        [NotMapped]
        public string MAMP_EXTRA_ACCOUNT_PASSWORD
        {
            get
            {
                return _MAMP_EXTRA_ACCOUNT_PASSWORD;
            }
            set
            {
                _MAMP_EXTRA_ACCOUNT_PASSWORD = value;
                OnPropertyChanged("MAMP_EXTRA_ACCOUNT_PASSWORD");
            }
        }

        private string _MAMP_EXTRA_SITE_ADDRESS;

        [NotMapped]
        public string MAMP_EXTRA_SITE_ADDRESS
        {
            get
            {
                return _MAMP_EXTRA_SITE_ADDRESS;
            }
            set
            {
                _MAMP_EXTRA_SITE_ADDRESS = value;
                OnPropertyChanged("MAMP_EXTRA_SITE_ADDRESS");
            }
        }

        /// <summary>
        /// Every notifying setter in the class funnels through here. The PropertyChangedEventArgs
        /// carries only the name, so listeners must read the property back to get the value.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // Logging happens only when at least one listener is subscribed. With no
                // listeners, a change is neither logged nor raised.
                SimpleLogger.Add2LogDirectly("Property changed:" + name);
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
