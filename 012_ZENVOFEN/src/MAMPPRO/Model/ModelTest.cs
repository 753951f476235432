/*
 * Holds one record of server settings, such as ports, paths, DNS and SMTP credentials and PHP
 * error options, together with the lists and form state that WPF bindings read, and reports every
 * change through INotifyPropertyChanged. Most scalar settings share one setter pattern: store the
 * value, set DataContextChangedState to true, then raise PropertyChanged for the property.
 * DataContextChangedState works as a dirty flag, but its setter only takes effect once the static
 * finishedInitialization is true, so values loaded before that point leave the flag untouched.
 * Members with the NotMapped attribute are kept out of database mapping. Most of the collections
 * among them are created lazily, and the constructor attaches CollectionChanged handlers to four
 * of them so that edits inside those lists also raise notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations.Schema;

using MAMPCore.Model;
using MAMPCore.Utility;
using MAMPPRO.Helper;

namespace MAMPPRO.Model
{
    /// <summary>
    /// Every notification passes through OnPropertyChanged. After initialization, a subscriber to
    /// PropertyChanged therefore sees two events from each marking setter: DataContextChangedState
    /// first, then the property's own name.
    /// </summary>
    public class ModelTest : INotifyPropertyChanged
    {
       

        /// <summary>
        /// Stays null until a listener subscribes. OnPropertyChanged checks for this, so property
        /// writes made before any subscription raise nothing and log nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Plain auto-property without notification or a NotMapped attribute. Changing it neither
        /// raises PropertyChanged nor marks the record as changed.
        /// </summary>
        public long id 
        { get; set; }

     
        #region EXTENDED ===================================

        /// <summary>
        /// Static, so this one flag controls DataContextChangedState for every instance at once.
        /// While it is false, setters still store and announce their values, but the dirty flag can
        /// be neither set nor cleared. Once it is true, even a ModelTest created later marks itself
        /// changed as soon as one of its constructor-wired collections is edited.
        /// </summary>
        public static bool finishedInitialization { get; set; }
        void UpdateInfoVisibility()
        {
        }

        private Visibility _VisibilityInfoMessageForMampExtras;

        /// <summary>
        /// Notifies on every write but does not touch DataContextChangedState, so toggling this
        /// visibility never marks the record as changed.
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
                this._VisibilityInfoMessageForMampExtras = value;
                OnPropertyChanged("VisibilityInfoMessageForMampExtras");
            }
        }

       

        MAMPInstallerData _installerData;

        /// <summary>
        /// Plain holder with no notification. Assigning a new object does not refresh bindings to
        /// this property unless something else raises PropertyChanged for its name.
        /// </summary>
        [NotMapped]
        public MAMPInstallerData installerData
        {
            get { return _installerData; }
            set { _installerData = value; }
        }


        ObservableCollection<PHPVersion> _phpVersionsList;

        /// <summary>
        /// The getter creates an empty collection on first read, so callers never receive null.
        /// Assigning null is allowed, and the next read replaces it with a fresh empty collection.
        /// The setter raises no notification.
        /// </summary>
        [NotMapped]
        public ObservableCollection<PHPVersion> phpVersionsList
        {
            get
            {
                if (_phpVersionsList == null)
                    _phpVersionsList = new ObservableCollection<PHPVersion>();
                return _phpVersionsList;
            }
            set { _phpVersionsList = value; }
        }

        ObservableCollection<DNSProviders> _dnsModel;

        /// <summary>
        /// Follows the same lazy pattern as phpVersionsList. dnsModel and DNSProvidersList are
        /// separate collections of the same element type, and filling one does not affect the
        /// other.
        /// </summary>
        [NotMapped]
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

        [NotMapped]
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

        ObservableCollection<VirtualHosts> _HostsCollection;

        [NotMapped]
        public ObservableCollection<VirtualHosts> HostsCollection
        {
            get
            {
                if (_HostsCollection == null)
                    _HostsCollection = new ObservableCollection<VirtualHosts>();
                return _HostsCollection;
            }
            set
            {
                // Compares references only. Assigning the instance already held raises nothing,
                // while a different instance raises HostsCollection even if its contents are
                // equal. This setter does not mark the record changed, and it does not move the
                // CollectionChanged handler attached in the constructor, which stays on the
                // collection that existed at that time.
                if(_HostsCollection != value)
                {
                    _HostsCollection = value;
                    OnPropertyChanged("HostsCollection");
                }
                
            }
        }

       

        ObservableCollection<Browser> _BrowsersAll;

        [NotMapped]
        public ObservableCollection<Browser> BrowsersAll
        {
            get
            {
                // Has no lazy creation. The constructor is what guarantees a non-null collection
                // here, and assigning null through the setter makes later reads return null.
                return _BrowsersAll;
            }
            set
            {
                // Replacing the collection raises BrowsersAll. The constructor's CollectionChanged
                // handler stays on the original instance, though, so edits to the replacement
                // raise nothing of their own.
                _BrowsersAll = value;
                OnPropertyChanged("BrowsersAll");
            }
        }

       

        ObservableCollection<SinglePackage> _installedPackagesList;

        /// <summary>
        /// Lazily created. Its setter notifies but does not mark the record changed, so swapping
        /// the whole package list is not counted as a settings edit.
        /// </summary>
        [NotMapped]
        public ObservableCollection<SinglePackage> InstalledPackagesList
        {
            get
            {
                if (_installedPackagesList == null)
                    _installedPackagesList = new ObservableCollection<SinglePackage>();
                return _installedPackagesList;
            }
            set { _installedPackagesList = value; OnPropertyChanged("InstalledPackagesList"); }
        }

        ObservableCollection<ApacheModule> _apacheModules;

        [NotMapped]
        public ObservableCollection<ApacheModule> ApacheModulesList
        {
            get
            {
                if (_apacheModules == null)
                    _apacheModules = new ObservableCollection<ApacheModule>();
                return _apacheModules;
            }
            // Notifies but does not mark the record changed. ApacheModulesList_CollectionChanged
            // further down is the member that marks module edits, once it is attached to a
            // collection.
            set { _apacheModules = value; OnPropertyChanged("ApacheModulesList"); }
        }

        ObservableCollection<PHPCacheVersions> _phpCacheVersions;

        /// <summary>
        /// Same lazy, silent-setter pattern as phpVersionsList. Bindings see replacements only when
        /// something else raises PropertyChanged for this name.
        /// </summary>
        [NotMapped]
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

        ObservableCollection<PHPVersion> _phpVersions;

        [NotMapped]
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

        ObservableCollection<String> _smtpSSLTypes;

        /// <summary>
        /// Lazily created and empty at first. This class never adds entries to it, so its contents
        /// depend entirely on whoever fills it.
        /// </summary>
        [NotMapped]
        public ObservableCollection<String> SmtpSSLTypes
        {
            get
            {
                if (_smtpSSLTypes == null)
                    _smtpSSLTypes = new ObservableCollection<String>();
                return _smtpSSLTypes;
            }
            set { _smtpSSLTypes = value; }
        }

        ObservableCollection<PHPVersionBundle> _PHPVersionList;

        [NotMapped]
        public ObservableCollection<PHPVersionBundle> PHPVersionList
        {
            get
            {
                // Returns null until the constructor fills it. The constructor relies on that null
                // check to decide whether to create the list.
                return _PHPVersionList;
            }
            set
            {
                // Replacing the list raises no notification, and the constructor's
                // CollectionChanged subscription does not carry over to the new instance.
                _PHPVersionList = value;
            }
        }

        ObservableCollection<PHPVersionBundle> _PHPVersionListHosts;

        [NotMapped]
        public ObservableCollection<PHPVersionBundle> PHPVersionListHosts
        {
            get
            {
                // Null until constructed, like PHPVersionList. The two are separate instances, so
                // adding a bundle to one does not show up in the other.
                return _PHPVersionListHosts;
            }
            set
            {
                _PHPVersionListHosts = value;
            }
        }

        /// <summary>
        /// Plain auto-properties from here to requestCallbackToRemoveHost hold transient selection
        /// and action state. None of them raise notifications or mark the record changed.
        /// </summary>
        [NotMapped]
        public VirtualHosts hostToBeInstalled { get; set; }

        [NotMapped]
        public EnumExtrasAction actionInstaller { get; set; }

        [NotMapped]
        public PackageInstalled singleSelectionPackage { get; set; }

        /// <summary>
        /// Stores a callback of type ServiceHelper.HandleRequestWithObject. This class only keeps
        /// the reference and never invokes it.
        /// </summary>
        [NotMapped]
        public ServiceHelper.HandleRequestWithObject requestCallbackToRemoveHost { get; set; }

        /// <summary>
        /// Starts false for each instance and changes only through DataContextChangedState after
        /// finishedInitialization becomes true.
        /// </summary>
        bool _dataContextChanged = false;

        [NotMapped]
        public bool DataContextChangedState
        {
            get { return _dataContextChanged; }
            set
            {
                // Writes made before initialization finishes are silently discarded, whether true
                // or false, and raise no notification. For example, with finishedInitialization
                // false, setting apacheport to 8080 stores 8080 and raises apacheport while the
                // flag stays false. Once finishedInitialization is true, setting mysqlport to 3306
                // makes the flag true, raises DataContextChangedState, then raises mysqlport.
                if (finishedInitialization)
                { 
                    _dataContextChanged = value;
                    // Raised on every accepted write, even when the flag already held the same
                    // value, so listeners can receive repeated notifications of true.
                    OnPropertyChanged("DataContextChangedState");
                }
            }
        }

        #endregion EXTENDED ==============================

        String _Name;
        /// <summary>
        /// Excluded from mapping, yet its setter still marks the record changed, just like the
        /// mapped settings below.
        /// </summary>
        [NotMapped]
        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("Name");
            }
        }

        int _apacheport;
        /// <summary>
        /// Ports are stored exactly as given, with no range check. Zero, negative values and values
        /// above 65535 are all accepted here.
        /// </summary>
        public int apacheport
        {
            get { return _apacheport; }
            set
            {
                this._apacheport = value;
                // The dirty flag is set before this property's own notification. A listener
                // reacting to DataContextChangedState therefore already sees the new port value
                // stored.
                this.DataContextChangedState = true;
                OnPropertyChanged("apacheport");
            }
        }

        int _mysqlport;
        public int mysqlport
        {
            get { return _mysqlport; }
            set
            {
                this._mysqlport = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("mysqlport");
            }
        }

        int _sslport;
        public int sslport
        {
            get { return _sslport; }
            set
            {
                this._sslport = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("sslport");
            }
        }

        int _smtpRelayPort;
        public int smtpRelayPort
        {
            get { return _smtpRelayPort; }
            set
            {
                this._smtpRelayPort = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("smtpRelayPort");
            }
        }

        String _DocumentRoot;
        /// <summary>
        /// Stored as given, including null or empty paths. InvalidDocumentRoot is a separate flag,
        /// and this setter does not update it.
        /// </summary>
        public String DocumentRoot
        {
            get { return _DocumentRoot; }
            set
            {
                this._DocumentRoot = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("DocumentRoot");
            }
        }

        bool _SystemStartApacheMySQL;
        /// <summary>
        /// The Boolean settings from here on follow the same order: store, mark, notify. Assigning
        /// the current value again still marks the record changed and raises the event.
        /// </summary>
        public bool SystemStartApacheMySQL
        {
            get { return _SystemStartApacheMySQL; }
            set
            {
                this._SystemStartApacheMySQL = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("SystemStartApacheMySQL");
            }
        }

        bool _StartWhenMAMPStart;
        public bool StartWhenMAMPStart
        {
            get { return _StartWhenMAMPStart; }
            set
            {
                this._StartWhenMAMPStart = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("StartWhenMAMPStart");
            }
        }

        bool _StopWhenMAMPStop;
        public bool StopWhenMAMPStop
        {
            get { return _StopWhenMAMPStop; }
            set
            {
                this._StopWhenMAMPStop = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("StopWhenMAMPStop");
            }
        }

        bool _OpenStartPageOnMAMPStart;
        public bool OpenStartPageOnMAMPStart
        {
            get { return _OpenStartPageOnMAMPStart; }
            set
            {
                this._OpenStartPageOnMAMPStart = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("OpenStartPageOnMAMPStart");
            }
        }

        bool _ClearLogsOnStartup;
        public bool ClearLogsOnStartup
        {
            get { return _ClearLogsOnStartup; }
            set
            {
                this._ClearLogsOnStartup = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("ClearLogsOnStartup");
            }
        }

        bool _TrayStartOnSystemStart;
        public bool TrayStartOnSystemStart
        {
            get { return _TrayStartOnSystemStart; }
            set
            {
                this._TrayStartOnSystemStart = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("TrayStartOnSystemStart");
            }
        }

        String _logfilesdir;
        /// <summary>
        /// Paths such as this one are plain strings. Nothing here checks that the directory exists
        /// or normalizes separators.
        /// </summary>
        public String logfilesdir
        {
            get { return _logfilesdir; }
            set
            {
                _logfilesdir = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("logfilesdir");
            }
        }

        String _StartPageForMAMP;
        public String StartPageForMAMP
        {
            get { return _StartPageForMAMP; }
            set
            {
                _StartPageForMAMP = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("StartPageForMAMP");
            }
        }

        String _dyndnsusername;
        public String DynDNSUserName
        {
            get { return _dyndnsusername; }
            set
            {
                _dyndnsusername = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("DynDNSUserName");
            }
        }

        String _dyndnspassword;
        /// <summary>
        /// Held as a plain string in memory. Only the property name, never the value, reaches the
        /// log through OnPropertyChanged.
        /// </summary>
        public String DynDnsPassword
        {
            get { return _dyndnspassword; }
            set
            {
                _dyndnspassword = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("DynDnsPassword");
            }
        }

        String _easydnsusername;
        public String EasyDynDnsUsername
        {
            get { return _easydnsusername; }
            set
            {
                _easydnsusername = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("EasyDynDnsUsername");
            }
        }

        String _easydyndnspassword;
        public String EasyDynDnsPassword
        {
            get { return _easydyndnspassword; }
            set
            {
                _easydyndnspassword = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("EasyDynDnsPassword");
            }
        }

        String _noipusername;
        public String NoIpUsername
        {
            get { return _noipusername; }
            set
            {
                _noipusername = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("NoIpUsername");
            }
        }

        String _noippassword;
        public String NoIpPassword
        {
            get { return _noippassword; }
            set
            {
                _noippassword = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("NoIpPassword");
            }
        }

        String _DnsOMaticUsername;
        public String DnsOMaticUsername
        {
            get { return _DnsOMaticUsername; }
            set
            {
                _DnsOMaticUsername = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("DnsOMaticUsername");
            }
        }

        String _DnsOMaticPassword;
        public String DnsOMaticPassword
        {
            get { return _DnsOMaticPassword; }
            set
            {
                _DnsOMaticPassword = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("DnsOMaticPassword");
            }
        }

        String _serveradmin;
        public String serveradmin
        {
            get { return _serveradmin; }
            set
            {
                _serveradmin = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("serveradmin");
            }
        }

        String _servername;
        public String servername
        {
            get { return _servername; }
            set
            {
                _servername = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("servername");
            }
        }

        int _phpCacheSelected;
        /// <summary>
        /// Kept independently of PhpCacheSelectedText. Setting one does not update the other, so
        /// callers must keep both in step.
        /// </summary>
        public int PhpCacheSelected
        {
            get { return _phpCacheSelected; }
            set
            {
                _phpCacheSelected = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PhpCacheSelected");
            }
        }

        int _phpVersionSelected;
        /// <summary>
        /// Paired with PhpVersionSelectedText in the same loose way as PhpCacheSelected: the int
        /// and the text are never synchronized by this class.
        /// </summary>
        public int PhpVersionSelected
        {
            get { return _phpVersionSelected; }
            set
            {
                _phpVersionSelected = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PhpVersionSelected");
            }
        }

        bool _phpErrorLog_startuperrors;
        public bool PhpErrorLog_startuperrors
        {
            get { return _phpErrorLog_startuperrors; }
            set
            {
                _phpErrorLog_startuperrors = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PhpErrorLog_startuperrors");
            }
        }

        bool _phpAllErrorsAndWarnings;
        /// <summary>
        /// Stored independently of the individual PHPDispaly flags. Setting it leaves them
        /// unchanged, and they do not change it either.
        /// </summary>
        public bool PHPAllErrorsAndWarnings
        {
            get { return _phpAllErrorsAndWarnings; }
            set
            {
                _phpAllErrorsAndWarnings = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PHPAllErrorsAndWarnings");
            }
        }

        bool _PHPDispalyErrors;
        public bool PHPDispalyErrors
        {
            get { return _PHPDispalyErrors; }
            set
            {
                _PHPDispalyErrors = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyErrors");
            }
        }

        bool _PHPDispalyWarnings;
        public bool PHPDispalyWarnings
        {
            get { return _PHPDispalyWarnings; }
            set
            {
                _PHPDispalyWarnings = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyWarnings");
            }
        }

        bool _PHPDispalyNoticies;
        public bool PHPDispalyNoticies
        {
            get { return _PHPDispalyNoticies; }
            set
            {
                _PHPDispalyNoticies = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyNoticies");
            }
        }

        bool _PHPDispalyOther;
        public bool PHPDispalyOther
        {
            get { return _PHPDispalyOther; }
            set
            {
                _PHPDispalyOther = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyOther");
            }
        }

        String _PHPEnterOther;
        /// <summary>
        /// Free text kept separate from PHPDispalyOther. The setter does not check that flag, so
        /// text can be stored while the flag is false.
        /// </summary>
        public String PHPEnterOther
        {
            get { return _PHPEnterOther; }
            set
            {
                _PHPEnterOther = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PHPEnterOther");
            }
        }

        bool _PHPDisplayTo;
        /// <summary>
        /// PHPDisplayTo and PHPLogTo can both be true at once, since nothing here makes them
        /// exclusive.
        /// </summary>
        public bool PHPDisplayTo
        {
            get { return _PHPDisplayTo; }
            set
            {
                _PHPDisplayTo = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PHPDisplayTo");
            }
        }

        bool _PHPLogTo;
        public bool PHPLogTo 
        {
            get { return _PHPLogTo; }
            set
            {
                _PHPLogTo = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PHPLogTo");
            }
        }

        String _logfilesPHP;
        public String logfilesPHP
        {
            get { return _logfilesPHP; }
            set
            {
                _logfilesPHP = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("logfilesPHP");
            }
        }

        /// <summary>
        /// Setting this also copies the value to EnableFCGIMode, whose setter runs first. For
        /// example, assigning true raises EnableFCGIMode, then IsFCGIModeEnabled, and after
        /// initialization DataContextChangedState is raised twice. Setting EnableFCGIMode directly
        /// leaves this property unchanged.
        /// </summary>
        public bool IsFCGIModeEnabled
        {
            get { return _isFCGIModeEnabled; }
            set
            {
                _isFCGIModeEnabled = value;
                this.EnableFCGIMode = _isFCGIModeEnabled;
                this.DataContextChangedState = true;
                OnPropertyChanged("IsFCGIModeEnabled");
            }
        }
        /// <summary>
        /// Public backing field. Writing it directly bypasses the notification, the dirty flag and
        /// the copy to EnableFCGIMode.
        /// </summary>
        public bool _isFCGIModeEnabled = false;

        public bool EnableFCGIMode
        {
            get { return _enableFCGIMode; }
            set
            {
                _enableFCGIMode = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("EnableFCGIMode");
            }
        }
        public bool _enableFCGIMode = false;

        public bool localmysqlonly
        {
            get { return _localmysqlonly; }
            set
            {
                _localmysqlonly = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("localmysqlonly");
            }
        }
        /// <summary>
        /// Also public. Direct writes to these underscore fields skip DataContextChangedState and
        /// PropertyChanged, so bound views keep showing the old value.
        /// </summary>
        public bool _localmysqlonly;

        String _mysqlerrorloglocation;
        public String mysqlerrorloglocation
        {
            get { return _mysqlerrorloglocation; }
            set
            {
                _mysqlerrorloglocation = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("mysqlerrorloglocation");
            }
        }

        String _dnsservicelogfile;
        public String dnsservicelogfile
        {
            get { return _dnsservicelogfile; }
            set
            {
                _dnsservicelogfile = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("dnsservicelogfile");
            }
        }

        /// <summary>
        /// An int stored as given. No set of allowed values is enforced here.
        /// </summary>
        public int DnsStartType
        {
            get { return _DnsStartType; }
            set
            {
                this._DnsStartType = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("DnsStartType");
            }
        }
        public int _DnsStartType;

        /// <summary>
        /// Zero and negative intervals are accepted unchanged.
        /// </summary>
        public int DnsUpdateInterval
        {
            get { return _DnsUpdateInterval; }
            set
            {
                _DnsUpdateInterval = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("DnsUpdateInterval");
            }
        }
        public int _DnsUpdateInterval;

        String _smtpdomain;
        public String smtpdomain
        {
            get { return _smtpdomain; }
            set
            {
                _smtpdomain = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("smtpdomain");
            }
        }

        String _smtpport;
        /// <summary>
        /// Unlike apacheport, mysqlport, sslport and smtpRelayPort, this port is a string, so empty
        /// or non-numeric text is accepted as is.
        /// </summary>
        public String smtpport
        {
            get { return _smtpport; }
            set
            {
                _smtpport = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("smtpport");
            }
        }

        bool _authenticationsmtp;
        /// <summary>
        /// Independent of usernamesmtp and passwordsmtp. Turning authentication off leaves the
        /// stored credentials in place.
        /// </summary>
        public bool authenticationsmtp
        {
            get { return _authenticationsmtp; }
            set
            {
                _authenticationsmtp = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("authenticationsmtp");
            }
        }

        String _usernamesmtp;
        public String usernamesmtp
        {
            get { return _usernamesmtp; }
            set
            {
                _usernamesmtp = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("usernamesmtp");
            }
        }

        String _passwordsmtp;
        public String passwordsmtp
        {
            get { return _passwordsmtp; }
            set
            {
                _passwordsmtp = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("passwordsmtp");
            }
        }

        bool _sslsmtp;
        public bool sslsmtp
        {
            get { return _sslsmtp; }
            set
            {
                _sslsmtp = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("sslsmtp");
            }
        }

        String _smtplogfile;
        public String smtplogfile
        {
            get { return _smtplogfile; }
            set
            {
                _smtplogfile = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("smtplogfile");
            }
        }

        public bool AskToUpdate
        {
            get { return _AskToUpdate; }
            set
            {
                _AskToUpdate = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("AskToUpdate");
            }
        }
        public bool _AskToUpdate;

        bool _IsXDebugEnabled;
        public bool IsXDebugEnabled
        {
            get { return _IsXDebugEnabled; }
            set
            {
                _IsXDebugEnabled = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("IsXDebugEnabled");
            }
        }

        

        /// <summary>
        /// Validation state still goes through the marking setter. After initialization, flagging a
        /// field as invalid, or clearing that flag, also marks the record changed.
        /// </summary>
        public bool InvalidDocumentRoot
        {
            get { return _InvalidDocumentRoot; }
            set
            {
                _InvalidDocumentRoot = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("InvalidDocumentRoot");
            }
        }
        public bool _InvalidDocumentRoot;

        public bool InvalidIPAddress
        {
            get { return _InvalidIPAddress; }
            set
            {
                _InvalidIPAddress = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("InvalidIPAddress");
            }
        }
        public bool _InvalidIPAddress;

        Boolean _IgnoreMAMPServers;
        /// <summary>
        /// Same store, mark, notify pattern, though declared with the Boolean alias.
        /// </summary>
        public Boolean IgnoreMAMPServers
        {
            get { return _IgnoreMAMPServers; }
            set { _IgnoreMAMPServers = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("IgnoreMAMPServers");
            }
        }

        

        String _PhpCacheSelectedText;
        public String PhpCacheSelectedText
        {
            get { return _PhpCacheSelectedText; }
            set
            {
                _PhpCacheSelectedText = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PhpCacheSelectedText");
            }
        }

        String _PhpVersionSelectedText;
        public String PhpVersionSelectedText
        {
            get { return _PhpVersionSelectedText; }
            set
            {
                _PhpVersionSelectedText = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("PhpVersionSelectedText");
            }
        }

        ObservableCollection<ValidationError> _MyErrors;
        /// <summary>
        /// The getter creates the list lazily. Because its CollectionChanged handler is attached at
        /// creation, every add, remove or clear raises MyErrors, and bindings on this property
        /// re-read the collection.
        /// </summary>
        public ObservableCollection<ValidationError> MyErrors
        {
            get
            {
                // Setup an handle change of status in errors:
                if(_MyErrors == null)
                {
                    _MyErrors = new ObservableCollection<ValidationError>();
                    _MyErrors.CollectionChanged += delegate
                    {
                        OnPropertyChanged("MyErrors");
                    };
                }
                return _MyErrors; 
            }
            set
            {
                // A collection assigned here gets no CollectionChanged subscription, so later
                // edits to it raise nothing. Only the lazily created list notifies on edits. Error
                // changes never mark the record changed, whether by assignment or by edit.
                _MyErrors = value;
                OnPropertyChanged("MyErrors");
            }
        }

        Boolean _WarningTemplateEdit;

        /// <summary>
        /// Has no NotMapped attribute, so it is treated like the other unmarked settings, and it
        /// marks the record changed.
        /// </summary>
        public Boolean WarningTemplateEdit
        {
            get { return _WarningTemplateEdit; }
            set
            {
                _WarningTemplateEdit = value;
                this.DataContextChangedState = true;
                OnPropertyChanged("WarningTemplateEdit");
            }
        }

        #region Mamp Extras

        String _MAMP_EXTRA_SITE_NAME;

        /// <summary>
        /// Every Mamp Extras field in this region is NotMapped and notifies without marking the
        /// record changed, so edits here leave DataContextChangedState as it was.
        /// </summary>
        [NotMapped]
        public String MAMP_EXTRA_SITE_NAME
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

        String _MAMP_EXTRA_ADMIN_EMAIL;

        [NotMapped]
        public String MAMP_EXTRA_ADMIN_EMAIL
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

        String _MAMP_EXTRA_DB_HOST;

        [NotMapped]
        public String MAMP_EXTRA_DB_HOST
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

        String _MAMP_EXTRA_DB_USERNAME;

        [NotMapped]
        public String MAMP_EXTRA_DB_USERNAME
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

        String _MAMP_EXTRA_DB_PASSWORD;

        [NotMapped]
        public String MAMP_EXTRA_DB_PASSWORD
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

        String _MAMP_EXTRA_DB_CHARSET;

        [NotMapped]
        public String MAMP_EXTRA_DB_CHARSET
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

        String _MAMP_EXTRA_SITE_START_PAGE;

        [NotMapped]
        public String MAMP_EXTRA_SITE_START_PAGE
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

        String _MAMP_EXTRA_SITE_PATH;

        [NotMapped]
        public String MAMP_EXTRA_SITE_PATH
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

        String _MAMP_EXTRA_SITE_ADMIN_PAGE;

        [NotMapped]
        public String MAMP_EXTRA_SITE_ADMIN_PAGE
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

        String _MAMP_EXTRA_DB_NAME;

        [NotMapped]
        public String MAMP_EXTRA_DB_NAME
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

        String _MAMP_EXTRA_ACCOUNT_USERNAME;

        [NotMapped]
        public String MAMP_EXTRA_ACCOUNT_USERNAME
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

        String _MAMP_EXTRA_ACCOUNT_PASSWORD;

        [NotMapped]
        public String MAMP_EXTRA_ACCOUNT_PASSWORD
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

        String _MAMP_EXTRA_SITE_ADDRESS;

        [NotMapped]
        public String MAMP_EXTRA_SITE_ADDRESS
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
        #endregion


        /// <summary>
        /// Central notifier used by every setter and collection handler in this class.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // Copying the event into a local first means a listener removed between the null check
            // and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // Logging happens only when at least one listener exists, and it records the
                // property name alone, never the value.
                SimpleLogger.Add2LogDirectly("Property changed:" + name);
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region Collection
        /// <summary>
        /// Field initializers have already run, so _isFCGIModeEnabled and _enableFCGIMode are false
        /// here. Property assignments in this body raise PropertyChanged into an event with no
        /// subscribers yet, so nothing is logged or reported.
        /// </summary>
        public ModelTest()
        {

            // Reading HostsCollection creates it lazily. From then on, each add, remove, replace
            // or clear on that instance marks the record changed and raises HostsCollection, while
            // the setter's own event covers replacement of the whole collection.
            HostsCollection.CollectionChanged += delegate
            {
                this.DataContextChangedState = true;
                OnPropertyChanged("HostsCollection");
            };

            // PHPVersionList has no lazy getter, so this null check is what gives it a collection
            // before the handler is attached. Without it, the subscription on the next line would
            // throw NullReferenceException.
            if (PHPVersionList == null)
                PHPVersionList = new ObservableCollection<PHPVersionBundle>();
            // Edits to the two PHP version lists raise notifications but, unlike host edits, do
            // not mark the record changed.
            PHPVersionList.CollectionChanged += delegate
            {
                OnPropertyChanged("PHPVersionList");
            };

            if (PHPVersionListHosts == null)
                PHPVersionListHosts = new ObservableCollection<PHPVersionBundle>();
            PHPVersionListHosts.CollectionChanged += delegate
            {
                OnPropertyChanged("PHPVersionListHosts");
            };

            // Same guard as for the version lists. Browser list edits also notify without marking
            // the record changed.
            if (BrowsersAll == null)
                BrowsersAll = new ObservableCollection<Browser>();
            BrowsersAll.CollectionChanged += delegate
            {
                OnPropertyChanged("BrowsersAll");
            };

        }

        /// <summary>
        /// Its signature matches NotifyCollectionChangedEventHandler, so it can be attached to
        /// ApacheModulesList.CollectionChanged. Sender and arguments are ignored: any change only
        /// marks the record changed, and even that only once finishedInitialization is true.
        /// </summary>
        public void ApacheModulesList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.DataContextChangedState = true;
        }
        #endregion
    }
}
