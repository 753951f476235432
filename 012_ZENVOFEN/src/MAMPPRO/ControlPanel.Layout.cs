/*
 * Builds the control panel window's whole interface in code rather than markup.
 * InitializeComponent creates every control, keeps each one in an internal field, subscribes
 * handlers defined in other parts of the partial class, and nests the controls into stacks, tab
 * pages and a docked root. The small factory helpers at the end keep that wiring to one line per
 * control. Until InitializeComponent has run, every field here is null, so other parts of the
 * class can use these controls only after it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MampCore;
using System.ServiceProcess;
using System.Security.Principal;
using Microsoft.Win32;
using System.Security.Cryptography;
using ConsoleApplication1;
using System.Security.AccessControl;
using Logger;
using System.Windows.Input;
using System.ServiceModel;
using System.Drawing;
using System.Windows.Controls.Primitives;
 namespace MAMPPRO
{
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Set to the window itself at the start of InitializeComponent, so this name and this
        /// refer to the same instance.
        /// </summary>
        internal ControlPanel ControlPanelWin;

        /// <summary>
        /// Only these menu items are kept in fields. The other menu entries are created inline in
        /// InitializeComponent and can be reached only through mainMenu.Items.
        /// </summary>
        internal Menu mainMenu;
        internal MenuItem apacheConf;
        internal MenuItem apacheConfSSL;
        internal MenuItem MenuPHPVersions;
        internal MenuItem mysqlconf;
        internal MenuItem menubackup;
        internal MenuItem menurestore;
        internal MenuItem menuexport;
        internal MenuItem menuimport;
        internal MenuItem menuExtras;
        internal MenuItem menuMySQLVerify;
        internal MenuItem menuMySQLRepair;
        internal MenuItem menuMySQLUpgrade;

        /// <summary>
        /// Header controls. webstart and startstop are not placed in the header stack; they become
        /// the content of btnWebStart and btnStartStop.
        /// </summary>
        internal System.Windows.Controls.Image image1;
        internal System.Windows.Controls.Image imageTextLogo;
        internal Button btnBugBase;
        internal System.Windows.Controls.Image webstart1;
        internal Label lblStatusWeb1;
        internal Button btnWebStart;
        internal System.Windows.Controls.Image webstart;
        internal Label lblStatusWeb;
        internal Button btnStartStop;
        internal System.Windows.Controls.Image startstop;
        internal Label lblStatusStart;
        internal System.Windows.Controls.Image img1Apache;
        internal System.Windows.Controls.Image img2Apache;
        internal Label lblApacheServer;
        internal System.Windows.Controls.Image img1MySQL;
        internal System.Windows.Controls.Image img2MySQL;
        internal Label lblMySQLServer;
        internal System.Windows.Controls.Image img1DynDNS;
        internal System.Windows.Controls.Image img2DynDNS;
        internal Label lblDynDNS;
        internal System.Windows.Controls.Image img1SMTP;
        internal System.Windows.Controls.Image img2SMTP;
        internal Label lblSMTPServer;
        internal ProgressBar imgProgessStartStop;

        /// <summary>
        /// Seven toggle buttons built by CreateTabButton, all sharing one Click handler.
        /// </summary>
        internal ToggleButton tab1;
        internal ToggleButton tab2;
        internal ToggleButton tab3;
        internal ToggleButton tab4;
        internal ToggleButton tab5;
        internal ToggleButton tab6;
        internal ToggleButton tab7;
        internal Button DNSData;
        internal Button restartforce;
        /// <summary>
        /// Shares its handler with a command binding and a menu entry, so the same apply logic runs
        /// from all three.
        /// </summary>
        internal Button btnApplyChanges;

        /// <summary>
        /// Outer page host. Its eight pages are added in this order: ports, hosts, packages,
        /// modules, PHP, MySQL, dynamic DNS, SMTP.
        /// </summary>
        internal TabControl tabControl;

        internal Grid gridPortsPanel;
        internal TextBox apacheport;
        internal TextBox sslport;
        internal TextBox mysqlport;
        internal Button butSetDefaultPorts;
        internal Button butSetMAMPDefaultPorts;
        internal ComboBox ServicesAccount;
        internal CheckBox SystemStartApacheMySQL;
        internal CheckBox SystemStartApacheMySQLDummy;
        internal CheckBox StartWhenMAMPStart;
        internal CheckBox StopWhenMAMPStop;
        internal CheckBox OpenStartPageOnMAMPStart;
        internal TextBox logfilesdir;
        internal Button ApacheLogChooseDir;
        internal Button ApacheLogOpen;

        /// <summary>
        /// Hosts page. It holds the host grid above tabSetHosts, whose four pages are, in order,
        /// general, aliases, extended options and SSL.
        /// </summary>
        internal TabItem Tab_Hosts;
        internal StackPanel stackDummyHosts;
        internal DataGrid dgDummyHosts;
        internal DataGrid dgHosts;
        internal Button addSite;
        internal Button removeSite;
        internal TabControl tabSetHosts;
        internal TabItem tabVHGeneral;
        internal TextBox servernamehost;
        internal Xceed.Wpf.Toolkit.SplitButton _splitButtonBrowsers;
        /// <summary>
        /// Shown as the split button's drop-down. Each generated item gets the
        /// PreviewMouseLeftButtonDown handler through its container style, so that handler runs on
        /// the tunneling pass before the item processes the click.
        /// </summary>
        internal ListView listBrowsers;
        internal ComboBox ipportserverchoose;
        internal Xceed.Wpf.Toolkit.WatermarkTextBox portvhost;
        internal ComboBox dummyphpversionhost;
        internal ComboBox choosephpversionSingle;
        internal Button phpinfocall;
        internal ComboBox dynamicdnsserverchoose;
        internal CheckBox localnameresolution;
        internal CheckBox bonjourcheck;
        internal CheckBox xipioforthisnetwork;
        internal TextBox xipioaddress;
        internal Button browseropenxipio;
        internal Button openxipio;
        internal Button showlocation;
        internal Button chooseserverdisklocation;
        internal TextBlock serverdisklocation;

        internal Grid AliasPanel;
        internal StackPanel stackDummyAliases;
        internal DataGrid dgDummyAliases;
        internal DataGrid lstAliases;
        internal Button addalias;
        internal Button removeAlias;

        internal Grid grdExtendedHostOptions;
        internal Button Apachealloptions;
        internal CheckBox apacheoptionsindexes;
        internal CheckBox apacheoptionsincludes;
        internal CheckBox apacheoptionsfollowsymlinks;
        internal CheckBox apacheoptionssymlinksifownermatch;
        internal CheckBox apacheoptionsexeccgi;
        internal CheckBox apacheoptionsmultiviwes;
        internal MAMPPRO.Controls.RadioButtonExtended AllowOverrideAll;
        internal MAMPPRO.Controls.RadioButtonExtended AllowOverrideCustom;
        internal TextBox AllowOverrideCustomText;
        internal MAMPPRO.Controls.RadioButtonExtended ApacheDirectoryOrderGroupAllowDeny;
        internal MAMPPRO.Controls.RadioButtonExtended ApacheDirectoryOrderGroupAllowDenyCustom;
        internal TextBox ApacheDirectoryOrderGroupAllowDenyCustomText;
        internal MAMPPRO.Controls.RadioButtonExtended ApacheDirectoryAllowAll;
        internal MAMPPRO.Controls.RadioButtonExtended ApacheDirectoryAllowCustom;
        internal TextBox ApacheDirectoryAllowCustomText;
        internal TextBox hostdirectorysettingstext;
        internal Xceed.Wpf.Toolkit.WatermarkTextBox DirectoryIndexText;
        internal TextBox hostgeneralsettingstext;
        internal Xceed.Wpf.Toolkit.WatermarkTextBox ServerAdminText;

        internal CheckBox sslchoose;
        internal TextBox certificatefilename;
        internal Button selectcertificatefile;
        internal TextBox certificatekeyfilename;
        internal Button selectcertificatekeyfile;
        internal Button createselfsignedkeycertificate;

        internal Grid extrasPackagesInstalled;
        internal Button addNewPackage;
        internal Button removeInstalledPackage;
        internal ListBox lstInstalledPackages;
        internal TextBlock lblEmptyInstalledPackagesMessage;

        /// <summary>
        /// Its GridView has three columns whose headers share one click handler. The first column
        /// stamps out a checkbox per row from a factory template.
        /// </summary>
        internal ListView lstApacheModules;
        internal GridViewColumnHeader modulesApacheEnabledCheck;
        internal GridViewColumnHeader modulesApacheModuleName;
        internal GridViewColumnHeader modulesApacheModuleDescription;

        internal ComboBox cmbPhpVers;
        internal CheckBox chkSysPath;
        internal CheckBox chkSysPathDummy;
        internal ComboBox cmbCache;
        internal CheckBox chkDebugger;
        internal Button openXdc;
        internal CheckBox PhpErrorLog_startuperrors;
        internal CheckBox PHPAllErrorsAndWarnings;
        internal CheckBox PHPDispalyErrors;
        internal CheckBox PHPDispalyWarnings;
        internal CheckBox PHPDispalyNoticies;
        internal CheckBox PHPDispalyOther;
        internal TextBox PHPEnterOther;
        internal CheckBox PHPDisplayTo;
        internal CheckBox PHPLogTo;
        internal TextBox logfilesPHP;
        internal Button PHPLogChooseDir;
        internal Button PHPLogOpen;

        internal Button ChangeMySQLPassword;
        internal CheckBox localmysqlonly;
        internal TextBox mysqlerrorloglocation;
        internal Button MYSQLLogChooseDir;
        internal Button MYSQLLogOpen;
        internal Button btnWPMA;

        /// <summary>
        /// Holds four credential pages, each with a username box and a password box; the first two
        /// pages also add a hyperlink.
        /// </summary>
        internal TabControl tabControlDNS;
        internal TextBox dnsomaticusername;
        internal PasswordBox dnsomaticpassword;
        internal TextBox noipusername;
        internal PasswordBox noippassword;
        internal TextBox dyndnsusername;
        internal PasswordBox dyndnspassword;
        internal TextBox easydnsusername;
        internal PasswordBox easydyndnspassword;
        internal RadioButton dnsstartoff;
        internal RadioButton dnsstartonmamp;
        internal RadioButton dnsstartonsystem;
        internal TextBox dnsservicelogfile;
        internal Button dnsservicelogChooseDir;
        internal Button dnsservicelogOpen;

        internal CheckBox chkUseSMTP;
        internal TextBox smtpRelayPort;
        internal TextBox domainoutgoingemail;
        internal TextBox smtpport;
        internal CheckBox smtpauthentication;
        internal TextBox smtpusername;
        internal PasswordBox smtppassword;
        internal ComboBox smtpssl;
        internal TextBox emailrelaylogfilesdir;
        internal Button EMailRelayLogChooseDir;
        internal Button EMailRelayLogOpen;

        /// <summary>
        /// Creates every control and wires its handlers, then assembles the tree bottom-up:
        /// children first, then their stacks and pages, and finally the DockPanel root, which is
        /// assigned to Content last. The package template resource is added first so later lookups
        /// by its key find it. Each element goes into exactly one parent, because WPF throws when
        /// an element that already has a parent is added again. In the root, the menu and header
        /// dock top in that order and the page buttons dock left. tabControl is added last, so it
        /// fills the remaining space through DockPanel's default last-child fill.
        /// </summary>
        private void InitializeComponent()
        {
            ControlPanelWin = this;

            Resources.Add("InstalledPackageNavigation", CreateInstalledPackageNavigationTemplate());

            CommandBindings.Add(CreateCommandBinding(OpenApacheLogBinding_Executed));
            CommandBindings.Add(CreateCommandBinding(OpenMySQLLogBinding_Executed));
            CommandBindings.Add(CreateCommandBinding(OpenPHPLogBinding_Executed));
            CommandBindings.Add(CreateCommandBinding(OpenDNSLogBinding_Executed));
            CommandBindings.Add(CreateCommandBinding(ApplyCheckForChangesInSettings));
            CommandBindings.Add(CreateCommandBinding(SwitchQuitApp));

            // Main menu
            mainMenu = new Menu();
            apacheConf = CreateMenuItem(MenuItem_Template_Click);
            apacheConfSSL = CreateMenuItem(MenuItem_Template_Click);
            MenuPHPVersions = new MenuItem();
            mysqlconf = CreateMenuItem(MenuItem_Template_Click);
            menubackup = CreateMenuItem(menubackup_Click_1);
            menurestore = CreateMenuItem(menurestore_Click_1);
            menuexport = CreateMenuItem(menuexport_Click_1);
            menuimport = CreateMenuItem(menuimport_Click_1);
            menuExtras = CreateMenuItem(MenuItem_Click_Extras);
            menuMySQLVerify = CreateMenuItem(MenuItem_Click_MySQLVerify);
            menuMySQLRepair = CreateMenuItem(MenuItem_Click_MySQLRepair);
            menuMySQLUpgrade = CreateMenuItem(MenuItem_Click_MySQLUpgrade);

            mainMenu.Items.Add(apacheConf);
            mainMenu.Items.Add(apacheConfSSL);
            mainMenu.Items.Add(MenuPHPVersions);
            mainMenu.Items.Add(mysqlconf);
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Develeopment_Settings));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Live_Settings));
            mainMenu.Items.Add(menubackup);
            mainMenu.Items.Add(menurestore);
            mainMenu.Items.Add(CreateMenuItem(Button_Click_7));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_7));
            mainMenu.Items.Add(menuexport);
            mainMenu.Items.Add(menuimport);
            mainMenu.Items.Add(CreateMenuItem(ApplyCheckForChangesInSettings));
            mainMenu.Items.Add(CreateMenuItem(Button_Click_7));
            mainMenu.Items.Add(CreateMenuItem(SwitchQuitApp));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_3));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_4));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_5));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_6));
            mainMenu.Items.Add(menuExtras);
            mainMenu.Items.Add(menuMySQLVerify);
            mainMenu.Items.Add(menuMySQLRepair);
            mainMenu.Items.Add(menuMySQLUpgrade);
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_Tools));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_1));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_8));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_10));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_12));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_13));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_11));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_2));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click_9));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Summary));
            mainMenu.Items.Add(CreateMenuItem(MenuItem_Click));

            // Header and server status
            image1 = new System.Windows.Controls.Image();
            imageTextLogo = new System.Windows.Controls.Image();
            btnBugBase = CreateButton(btnBugBase_Click);
            webstart1 = new System.Windows.Controls.Image();
            lblStatusWeb1 = new Label();
            webstart = new System.Windows.Controls.Image();
            btnWebStart = CreateButton(Button_Click_3);
            btnWebStart.Content = webstart;
            lblStatusWeb = new Label();
            startstop = new System.Windows.Controls.Image();
            btnStartStop = CreateButton(Button_Click_1);
            btnStartStop.Content = startstop;
            lblStatusStart = new Label();
            img1Apache = new System.Windows.Controls.Image();
            img2Apache = new System.Windows.Controls.Image();
            lblApacheServer = new Label();
            img1MySQL = new System.Windows.Controls.Image();
            img2MySQL = new System.Windows.Controls.Image();
            lblMySQLServer = new Label();
            img1DynDNS = new System.Windows.Controls.Image();
            img2DynDNS = new System.Windows.Controls.Image();
            lblDynDNS = new Label();
            img1SMTP = new System.Windows.Controls.Image();
            img2SMTP = new System.Windows.Controls.Image();
            lblSMTPServer = new Label();
            imgProgessStartStop = new ProgressBar();

            // Page switches and actions
            tab1 = CreateTabButton();
            tab2 = CreateTabButton();
            tab3 = CreateTabButton();
            tab4 = CreateTabButton();
            tab5 = CreateTabButton();
            tab6 = CreateTabButton();
            tab7 = CreateTabButton();
            DNSData = CreateButton(DNSData_Click);
            restartforce = CreateButton(restartforce_Click);
            btnApplyChanges = CreateButton(ApplyCheckForChangesInSettings);

            tabControl = new TabControl();
            Validation.AddErrorHandler(tabControl, tabHosts_Validation_Error);

            // Ports and general server settings
            gridPortsPanel = new Grid();
            gridPortsPanel.Loaded += gridPortsPanel_Loaded;
            apacheport = new TextBox();
            sslport = new TextBox();
            mysqlport = new TextBox();
            butSetDefaultPorts = CreateButton(butSetDefaultPorts_Click);
            butSetMAMPDefaultPorts = CreateButton(butSetMAMPDefaultPorts_Click_1);
            ServicesAccount = new ComboBox();
            SystemStartApacheMySQL = new CheckBox();
            SystemStartApacheMySQLDummy = new CheckBox();
            StartWhenMAMPStart = new CheckBox();
            StopWhenMAMPStop = new CheckBox();
            OpenStartPageOnMAMPStart = new CheckBox();
            logfilesdir = new TextBox();
            ApacheLogChooseDir = CreateButton(ApacheLogChooseDir_Click);
            ApacheLogOpen = CreateButton(ApacheLogOpen_Click);
            gridPortsPanel.Children.Add(CreateStack(apacheport, sslport, mysqlport, butSetDefaultPorts, butSetMAMPDefaultPorts,
                ServicesAccount, SystemStartApacheMySQL, SystemStartApacheMySQLDummy, StartWhenMAMPStart, StopWhenMAMPStop,
                OpenStartPageOnMAMPStart, logfilesdir, ApacheLogChooseDir, ApacheLogOpen));

            // Hosts
            Tab_Hosts = new TabItem();
            dgDummyHosts = new DataGrid();
            stackDummyHosts = CreateStack(dgDummyHosts);
            dgHosts = new DataGrid();
            dgHosts.SelectionChanged += DataGrid_SelectionChanged;
            addSite = CreateButton(addSite_Click);
            removeSite = CreateButton(removeSite_Click);
            tabSetHosts = new TabControl();

            tabVHGeneral = new TabItem();
            servernamehost = new TextBox();
            listBrowsers = new ListView();
            listBrowsers.SelectionChanged += browserList_SelectionChanged_1;
            var browserItemStyle = new Style(typeof(ListViewItem));
            browserItemStyle.Setters.Add(new EventSetter(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ListViewBrowsers_PreviewMouseLeftButtonDown)));
            listBrowsers.ItemContainerStyle = browserItemStyle;
            _splitButtonBrowsers = new Xceed.Wpf.Toolkit.SplitButton();
            _splitButtonBrowsers.DropDownContent = listBrowsers;
            _splitButtonBrowsers.Click += _splitButtonBrowsers_Click_1;
            ipportserverchoose = new ComboBox();
            portvhost = new Xceed.Wpf.Toolkit.WatermarkTextBox();
            dummyphpversionhost = new ComboBox();
            choosephpversionSingle = new ComboBox();
            phpinfocall = CreateButton(phpinfocall_Click_1);
            dynamicdnsserverchoose = new ComboBox();
            localnameresolution = new CheckBox();
            bonjourcheck = new CheckBox();
            xipioforthisnetwork = new CheckBox();
            xipioforthisnetwork.Click += xipioforthisnetwork_Click;
            xipioaddress = new TextBox();
            browseropenxipio = CreateButton(browseropenxipio_Click);
            openxipio = CreateButton(openxipio_Click);
            showlocation = CreateButton(showlocation_Click);
            chooseserverdisklocation = CreateButton(chooseserverdisklocation_Click);
            serverdisklocation = new TextBlock();
            tabVHGeneral.Content = CreateStack(servernamehost, _splitButtonBrowsers, ipportserverchoose, portvhost,
                dummyphpversionhost, choosephpversionSingle, phpinfocall, dynamicdnsserverchoose, localnameresolution,
                bonjourcheck, xipioforthisnetwork, xipioaddress, browseropenxipio, openxipio, showlocation,
                chooseserverdisklocation, serverdisklocation);

            AliasPanel = new Grid();
            dgDummyAliases = new DataGrid();
            stackDummyAliases = CreateStack(dgDummyAliases);
            lstAliases = new DataGrid();
            lstAliases.SelectionChanged += lstAliases_SelectionChanged;
            addalias = CreateButton(addalias_Click_1);
            removeAlias = CreateButton(removeAlias_Click_1);
            AliasPanel.Children.Add(CreateStack(stackDummyAliases, lstAliases, addalias, removeAlias));

            grdExtendedHostOptions = new Grid();
            Apachealloptions = CreateButton(Apachealloptions_Click);
            apacheoptionsindexes = new CheckBox();
            apacheoptionsincludes = new CheckBox();
            apacheoptionsfollowsymlinks = new CheckBox();
            apacheoptionssymlinksifownermatch = new CheckBox();
            apacheoptionsexeccgi = new CheckBox();
            apacheoptionsmultiviwes = new CheckBox();
            AllowOverrideAll = new MAMPPRO.Controls.RadioButtonExtended();
            AllowOverrideCustom = new MAMPPRO.Controls.RadioButtonExtended();
            AllowOverrideCustomText = new TextBox();
            ApacheDirectoryOrderGroupAllowDeny = new MAMPPRO.Controls.RadioButtonExtended();
            ApacheDirectoryOrderGroupAllowDenyCustom = new MAMPPRO.Controls.RadioButtonExtended();
            ApacheDirectoryOrderGroupAllowDenyCustomText = new TextBox();
            ApacheDirectoryAllowAll = new MAMPPRO.Controls.RadioButtonExtended();
            ApacheDirectoryAllowCustom = new MAMPPRO.Controls.RadioButtonExtended();
            ApacheDirectoryAllowCustomText = new TextBox();
            hostdirectorysettingstext = new TextBox();
            DirectoryIndexText = new Xceed.Wpf.Toolkit.WatermarkTextBox();
            hostgeneralsettingstext = new TextBox();
            ServerAdminText = new Xceed.Wpf.Toolkit.WatermarkTextBox();
            grdExtendedHostOptions.Children.Add(CreateStack(Apachealloptions, apacheoptionsindexes, apacheoptionsincludes,
                apacheoptionsfollowsymlinks, apacheoptionssymlinksifownermatch, apacheoptionsexeccgi, apacheoptionsmultiviwes,
                AllowOverrideAll, AllowOverrideCustom, AllowOverrideCustomText, ApacheDirectoryOrderGroupAllowDeny,
                ApacheDirectoryOrderGroupAllowDenyCustom, ApacheDirectoryOrderGroupAllowDenyCustomText, ApacheDirectoryAllowAll,
                ApacheDirectoryAllowCustom, ApacheDirectoryAllowCustomText, hostdirectorysettingstext, DirectoryIndexText,
                hostgeneralsettingstext, ServerAdminText));

            sslchoose = new CheckBox();
            certificatefilename = new TextBox();
            selectcertificatefile = CreateButton(selectcertificatefile_Click);
            certificatekeyfilename = new TextBox();
            selectcertificatekeyfile = CreateButton(selectcertificatekeyfile_Click);
            createselfsignedkeycertificate = CreateButton(createselfsignedkeycertificate_Click);

            tabSetHosts.Items.Add(tabVHGeneral);
            tabSetHosts.Items.Add(CreatePage(AliasPanel));
            tabSetHosts.Items.Add(CreatePage(grdExtendedHostOptions));
            tabSetHosts.Items.Add(CreatePage(CreateStack(sslchoose, certificatefilename, selectcertificatefile,
                certificatekeyfilename, selectcertificatekeyfile, createselfsignedkeycertificate)));
            Tab_Hosts.Content = CreateStack(stackDummyHosts, dgHosts, addSite, removeSite, tabSetHosts);

            // Extras packages
            extrasPackagesInstalled = new Grid();
            addNewPackage = CreateButton(addNewPackage_Click);
            removeInstalledPackage = CreateButton(removeInstalledPackage_Click);
            lstInstalledPackages = new ListBox();
            lstInstalledPackages.SelectionChanged += lstInstalledPackages_SelectionChanged;
            lstInstalledPackages.MouseDoubleClick += lstInstalledPackages_MouseDoubleClick;
            lblEmptyInstalledPackagesMessage = new TextBlock();
            extrasPackagesInstalled.Children.Add(CreateStack(addNewPackage, removeInstalledPackage, lstInstalledPackages, lblEmptyInstalledPackagesMessage));

            // Apache modules
            lstApacheModules = new ListView();
            lstApacheModules.SelectionChanged += lstApacheModules_SelectionChanged;
            modulesApacheEnabledCheck = new GridViewColumnHeader();
            modulesApacheEnabledCheck.Click += ApacheModulesGridViewHeader_Click;
            modulesApacheModuleName = new GridViewColumnHeader();
            modulesApacheModuleName.Click += ApacheModulesGridViewHeader_Click;
            modulesApacheModuleDescription = new GridViewColumnHeader();
            modulesApacheModuleDescription.Click += ApacheModulesGridViewHeader_Click;
            var enabledCheckBox = new FrameworkElementFactory(typeof(CheckBox));
            enabledCheckBox.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(cbCheckBoxHosts_Click));
            var modulesView = new GridView();
            modulesView.Columns.Add(new GridViewColumn { Header = modulesApacheEnabledCheck, CellTemplate = new DataTemplate { VisualTree = enabledCheckBox } });
            modulesView.Columns.Add(new GridViewColumn { Header = modulesApacheModuleName });
            modulesView.Columns.Add(new GridViewColumn { Header = modulesApacheModuleDescription });
            lstApacheModules.View = modulesView;

            // PHP
            cmbPhpVers = new ComboBox();
            chkSysPath = new CheckBox();
            chkSysPathDummy = new CheckBox();
            cmbCache = new ComboBox();
            chkDebugger = new CheckBox();
            openXdc = CreateButton(openXdc_Click_1);
            PhpErrorLog_startuperrors = new CheckBox();
            PHPAllErrorsAndWarnings = new CheckBox();
            PHPDispalyErrors = new CheckBox();
            PHPDispalyWarnings = new CheckBox();
            PHPDispalyNoticies = new CheckBox();
            PHPDispalyOther = new CheckBox();
            PHPEnterOther = new TextBox();
            PHPDisplayTo = new CheckBox();
            PHPLogTo = new CheckBox();
            logfilesPHP = new TextBox();
            PHPLogChooseDir = CreateButton(PHPLogChooseDir_Click);
            PHPLogOpen = CreateButton(PHPLogOpen_Click);

            // MySQL
            this.ChangeMySQLPassword = CreateButton(ChangeMySQLPassword_Click_1);
            localmysqlonly = new CheckBox();
            mysqlerrorloglocation = new TextBox();
            MYSQLLogChooseDir = CreateButton(MYSQLLogChooseDir_Click);
            MYSQLLogOpen = CreateButton(MySQLLogOpen_Click);
            btnWPMA = CreateButton(btnPMA_Click);

            // Dynamic DNS
            tabControlDNS = new TabControl();
            dnsomaticusername = new TextBox();
            dnsomaticpassword = new PasswordBox();
            var dnsomaticLink = new Hyperlink();
            dnsomaticLink.RequestNavigate += Hyperlink_RequestNavigate_4;
            noipusername = new TextBox();
            noippassword = new PasswordBox();
            var noipLink = new Hyperlink();
            noipLink.RequestNavigate += Hyperlink_RequestNavigate_3;
            dyndnsusername = new TextBox();
            dyndnspassword = new PasswordBox();
            easydnsusername = new TextBox();
            easydyndnspassword = new PasswordBox();
            tabControlDNS.Items.Add(CreatePage(CreateStack(dnsomaticusername, dnsomaticpassword, new TextBlock(dnsomaticLink))));
            tabControlDNS.Items.Add(CreatePage(CreateStack(noipusername, noippassword, new TextBlock(noipLink))));
            tabControlDNS.Items.Add(CreatePage(CreateStack(dyndnsusername, dyndnspassword)));
            tabControlDNS.Items.Add(CreatePage(CreateStack(easydnsusername, easydyndnspassword)));
            dnsstartoff = new RadioButton();
            dnsstartoff.Click += phpVersion_Check;
            dnsstartonmamp = new RadioButton();
            dnsstartonsystem = new RadioButton();
            dnsservicelogfile = new TextBox();
            dnsservicelogChooseDir = CreateButton(dnsservicelogChooseDir_Click);
            dnsservicelogOpen = CreateButton(dnsservicelogOpen_Click);

            // SMTP relay
            chkUseSMTP = new CheckBox();
            smtpRelayPort = new TextBox();
            domainoutgoingemail = new TextBox();
            smtpport = new TextBox();
            smtpauthentication = new CheckBox();
            smtpusername = new TextBox();
            smtppassword = new PasswordBox();
            smtpssl = new ComboBox();
            emailrelaylogfilesdir = new TextBox();
            EMailRelayLogChooseDir = CreateButton(EMailRelayLogChooseDir_Click);
            EMailRelayLogOpen = CreateButton(EMailRelayLogOpen_Click);

            tabControl.Items.Add(CreatePage(gridPortsPanel));
            tabControl.Items.Add(Tab_Hosts);
            tabControl.Items.Add(CreatePage(extrasPackagesInstalled));
            tabControl.Items.Add(CreatePage(lstApacheModules));
            tabControl.Items.Add(CreatePage(CreateStack(cmbPhpVers, chkSysPath, chkSysPathDummy, cmbCache, chkDebugger, openXdc,
                PhpErrorLog_startuperrors, PHPAllErrorsAndWarnings, PHPDispalyErrors, PHPDispalyWarnings, PHPDispalyNoticies,
                PHPDispalyOther, PHPEnterOther, PHPDisplayTo, PHPLogTo, logfilesPHP, PHPLogChooseDir, PHPLogOpen)));
            tabControl.Items.Add(CreatePage(CreateStack(this.ChangeMySQLPassword, localmysqlonly, mysqlerrorloglocation,
                MYSQLLogChooseDir, MYSQLLogOpen, btnWPMA)));
            tabControl.Items.Add(CreatePage(CreateStack(tabControlDNS, dnsstartoff, dnsstartonmamp, dnsstartonsystem,
                dnsservicelogfile, dnsservicelogChooseDir, dnsservicelogOpen)));
            tabControl.Items.Add(CreatePage(CreateStack(chkUseSMTP, smtpRelayPort, domainoutgoingemail, smtpport,
                smtpauthentication, smtpusername, smtppassword, smtpssl, emailrelaylogfilesdir, EMailRelayLogChooseDir,
                EMailRelayLogOpen)));

            var root = new DockPanel();
            DockPanel.SetDock(mainMenu, Dock.Top);
            root.Children.Add(mainMenu);

            var header = CreateStack(image1, imageTextLogo, btnBugBase, webstart1, lblStatusWeb1, btnWebStart, lblStatusWeb,
                btnStartStop, lblStatusStart, img1Apache, img2Apache, lblApacheServer, img1MySQL, img2MySQL, lblMySQLServer,
                img1DynDNS, img2DynDNS, lblDynDNS, img1SMTP, img2SMTP, lblSMTPServer, imgProgessStartStop);
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);

            var pageButtons = CreateStack(tab1, tab2, tab3, tab4, tab5, tab6, tab7, DNSData, restartforce, btnApplyChanges,
                CreateButton(Button_Click_7), CreateButton(SwitchQuitApp));
            DockPanel.SetDock(pageButtons, Dock.Left);
            root.Children.Add(pageButtons);

            root.Children.Add(tabControl);
            Content = root;
        }

        /// <summary>
        /// Builds the template that is stored in Resources under "InstalledPackageNavigation": two
        /// buttons laid out horizontally, left then right. Because it is a factory-based template,
        /// every item that uses it gets its own pair of buttons. Each handler receives the clicked
        /// button as sender, and that button's DataContext is the item it was generated for.
        /// </summary>
        private DataTemplate CreateInstalledPackageNavigationTemplate()
        {
            var buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            var leftButton = new FrameworkElementFactory(typeof(Button));
            leftButton.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Click_Left_Installed));
            buttons.AppendChild(leftButton);

            var rightButton = new FrameworkElementFactory(typeof(Button));
            rightButton.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Click_Right_Installed));
            buttons.AppendChild(rightButton);

            return new DataTemplate { VisualTree = buttons };
        }

        /// <summary>
        /// Returns a binding that carries only an Executed handler; no Command or CanExecute
        /// handler is set here.
        /// </summary>
        private static CommandBinding CreateCommandBinding(ExecutedRoutedEventHandler executed)
        {
            var binding = new CommandBinding();
            binding.Executed += executed;
            return binding;
        }

        /// <summary>
        /// Creates an item whose Click is subscribed to the given handler; its header is left
        /// unset.
        /// </summary>
        private static MenuItem CreateMenuItem(RoutedEventHandler click)
        {
            var item = new MenuItem();
            item.Click += click;
            return item;
        }

        /// <summary>
        /// Content is left unset here; btnWebStart and btnStartStop are given image content
        /// afterwards.
        /// </summary>
        private static Button CreateButton(RoutedEventHandler click)
        {
            var button = new Button();
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Every tab button gets the same handler, so only the sender tells their clicks apart.
        /// </summary>
        private ToggleButton CreateTabButton()
        {
            var button = new ToggleButton();
            button.Click += TabControl_ControlPanel_Click;
            return button;
        }

        /// <summary>
        /// The header is left unset; only the content is placed.
        /// </summary>
        private static TabItem CreatePage(UIElement content)
        {
            return new TabItem { Content = content };
        }

        /// <summary>
        /// Adds children in argument order, which is also their top-to-bottom order, because a
        /// StackPanel is vertical by default. Called with no arguments, it returns an empty panel.
        /// </summary>
        private static StackPanel CreateStack(params UIElement[] children)
        {
            var panel = new StackPanel();
            foreach (UIElement child in children)
            {
                panel.Children.Add(child);
            }
            return panel;
        }
    }
}
