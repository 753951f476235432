/*
 * Shows text in a WPF window in one of two modes. In file mode the constructor only stores a path.
 * Once the window has rendered, the file is opened on a worker thread, and a UI-thread
 * continuation loads it as plain text into the rich text box; fStream carries the open stream
 * between those two steps. In summary mode the constructor fills the document's first paragraph
 * with a formatted report: settings from the model and AppSettings, service states, virtual hosts,
 * system information and excerpts from the server log files. The server module list and netstat
 * output are produced on worker threads and appended later through UI-thread continuations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using MAMPPRO.Model;
using MAMPPRO.Properties;
using static MAMPCore.Utility.FileManager;

namespace MAMPPRO.Windows
{
    /// <summary>
    /// Interaction logic for TextViewer.xaml
    /// </summary>
    public partial class TextViewer
    {
        // The summary shows a stored password as set or not, never in clear.
        private const string PasswordMask = "********";
        /// <summary>
        /// Set only by the summary constructor. In file mode it stays null.
        /// </summary>
        private Model.Model dataCtx { get; set; }
        private bool createsummary = false;
        private string text;
        private Nullable<bool> DialogResultForOperation = null;
        private AppSettings appSettings { get; set; }
        /// <summary>
        /// Set only by the file constructor. In summary mode it stays null, and OnContentRendered
        /// still passes that null to LoadTextDocument.
        /// </summary>
        private string filename { get; set; }
        /// <summary>
        /// Written by LoadTextDocument on a worker thread and read by the UI-thread continuation in
        /// OnContentRendered, which also closes it. The continuation is chained to the loading
        /// task, so it always sees the value that task left behind.
        /// </summary>
        private FileStream fStream { get; set; }
        /// <summary>
        /// Setup shared by both public constructors. The line height is set before either the
        /// loaded file text or the summary is written into the document.
        /// </summary>
        private TextViewer(string Title)
        {
            InitializeComponent();
            this.Title = Title;
            RichTextBoxTextViewer.Document.LineHeight = 1;
            // The handler only writes a log entry. It does not cancel the close or release any
            // resource.
            Closing += TextViewer_Closing;
        }
        private void TextViewer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ct.Add2Log("I", "Closing text viewer.");
        }
        /// <summary>
        /// Nothing is read here. The file is opened only after the window has rendered, so
        /// constructing and showing the viewer never waits on disk access.
        /// </summary>
        public TextViewer(string Title, string filename) :
            this(Title)
        {
            ct.Add2Log("I", "Text viewer load file is:" + filename);
            this.filename = filename;
        }
        /// <summary>
        /// Runs in both modes once the window has first rendered. In summary mode filename is null,
        /// and File.Exists returns false for a null path. The continuation then finds fStream null
        /// and leaves the summary in the document untouched.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Opening the file runs on the thread pool so a slow or locked file cannot freeze the
            // window while it is opened.
            Task task = Task.Factory.StartNew(() =>
            {
                DialogResultForOperation = LoadTextDocument(filename);
            });
            // The continuation is scheduled on the context captured here, which is the window's
            // dispatcher. That matters because the RichTextBox document and TextRange may only be
            // touched on the thread that owns them.
            task.ContinueWith(delegate(Task continuation)
            {
                if (fStream != null)
                {
                    ct.Add2Log("I", "Opening fstream log in viewer.");
                    // The range spans the whole document from ContentStart to ContentEnd. Loading
                    // into it replaces the existing content rather than appending to it.
                    TextRange range = new TextRange(RichTextBoxTextViewer.Document.ContentStart,
                    RichTextBoxTextViewer.Document.ContentEnd);
                    // DataFormats.Text reads the stream as plain text, so any markup in the file
                    // is shown literally and not interpreted.
                    range.Load(fStream, DataFormats.Text);
                    // Closing here releases the file handle that LoadTextDocument opened. After
                    // this, the file is no longer held by the viewer.
                    fStream.Close();
                }
                else
                {
                    ct.Add2Log("E", "Fstream for log is null.");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        /// The whole report is built synchronously inside the constructor, apart from the
        /// asynchronous tail sections. The window therefore shows most of the summary on its first
        /// render.
        /// </summary>
        public TextViewer(bool createsummary, string Title, Model.Model dataApp, AppSettings appDataSettings) :
            this(Title)
        {
            dataCtx = dataApp;
            DataContext = dataApp;
            DialogResultForOperation = false;
            CreateSummaryText(dataApp, appDataSettings);
        }
        private void GetCommResult(string s)
        {

        }
        private void GetCommError(Exception ex)
        {

        }
        /// <summary>
        /// Maps a flag to the localized Yes or No resource string. Every true/false row in the
        /// summary goes through this method, so the report follows the UI language.
        /// </summary>
        private string ConvertBoolToString(bool flag)
        {
            if (flag)
                return Properties.Resources.MAMP_Yes;
            else
                return Properties.Resources.MAMP_No;
        }
        /// <summary>
        /// Appends every section as inlines to one paragraph, using LineBreak elements between rows
        /// rather than separate blocks. Value rows are indented with eight spaces; section titles
        /// are bold runs four points larger than the paragraph font. The network and connection
        /// sections are appended asynchronously after the module list, so they end up last even
        /// though this method returns earlier.
        /// </summary>
        private void CreateSummaryText(Model.Model data, AppSettings appDataSettings)
        {
            ct.Add2Log("I", "Creating summary text.");
            List<string> networkInterfaceIPs = new List<string>();
            Paragraph myParagraph = null;
            string space = "        ";

            // The foreach casts each block to Paragraph and stops after the first one. The
            // document must therefore start with a Paragraph: another block type throws
            // InvalidCastException, and an empty Blocks collection leaves myParagraph null, so the
            // next FontSize read throws.
            foreach (Paragraph paragraph in RichTextBoxTextViewer.Document.Blocks)
            {
                myParagraph = paragraph;
                break;
            }

            // Heading size is derived from the paragraph's own font. For example, a 12-point
            // paragraph gives 16-point section titles.
            double largerSize = myParagraph.FontSize + 4;

            //general part

            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(new Bold(new Run("MAMP PRO"))
            {
                FontSize = largerSize,
                FontWeight = FontWeights.Bold
            });
            myParagraph.Inlines.Add(new LineBreak()); myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + FileManager.GetMAMPBuildVersion(System.Reflection.Assembly.GetExecutingAssembly()));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.About_Serialnumber + MessageForSerialBox);

            myParagraph.Inlines.Add(new LineBreak()); myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(new Bold(new Run(Properties.Resources.ControlPanel_TabGeneral))
            {
                FontSize = largerSize,
                FontWeight = FontWeights.Bold
            });
            myParagraph.Inlines.Add(new LineBreak());


            myParagraph.Inlines.Add(space + Properties.Resources.Preferences_OpenWebStart + " : " + ConvertBoolToString(data.OpenStartPageOnMAMPStart));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.Preferences_PathtoWebStart + data.StartPageForMAMP);
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.Preferences_AllowSaving + Properties.Resources.Preferences_Rootinvalid + ConvertBoolToString(data.InvalidDocumentRoot));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.Preferences_AllowSaving + Properties.Resources.Preferences_IPinvalid + ConvertBoolToString(data.InvalidIPAddress));
            myParagraph.Inlines.Add(new LineBreak());

            myParagraph.Inlines.Add(space + Properties.Resources.Preferences_systrayicon + " : " + ConvertBoolToString(data.TrayStartOnSystemStart));
            myParagraph.Inlines.Add(new LineBreak());

            myParagraph.Inlines.Add(space + Properties.Resources.Preferences_IgnoreMAMPservers + " : " + ConvertBoolToString(data.WarningTemplateEdit));
            myParagraph.Inlines.Add(new LineBreak());

            myParagraph.Inlines.Add(space + Properties.Resources.Preferences_Automaticallycheck + " : " + ConvertBoolToString(data.AskToUpdate));
            myParagraph.Inlines.Add(new LineBreak());

            // Only the value 1 selects the "as processes" label. Any other value, such as 0 or 2,
            // prints the "as services" label.
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_ApacheMySQLWorkMode + (data.ServiceProcessType == 1 ? Properties.Resources.ControlPanel_AsProcesses : Properties.Resources.ControlPanel_AsServices));
            myParagraph.Inlines.Add(new LineBreak());

            //apache
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(new Bold(new Run("Apache"))
            {
                FontSize = largerSize,
                FontWeight = FontWeights.Bold
            });
            myParagraph.Inlines.Add(new LineBreak());

            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabGeneralApacheStandard + data.apacheport);
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabGeneralApacheSSL + data.sslport);
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabGeneralMySQLPort + data.mysqlport);
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabGeneralOnSysStart + " : " + ConvertBoolToString(data.SystemStartApacheMySQL));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabGeneralMAMPStart + " : " + ConvertBoolToString(data.StartWhenMAMPStart));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabGeneralMAMPStop + " : " + ConvertBoolToString(data.StopWhenMAMPStop));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabGeneralClearLogs + " : " + ConvertBoolToString(data.ClearLogsOnStartup));
            myParagraph.Inlines.Add(new LineBreak());
            // IsServiceActive is queried when the summary is built. The row is a snapshot of that
            // moment and is not refreshed while the window stays open.
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_IsAlreadyRunning + ConvertBoolToString(MAMPCore.Utility.ServiceHelper.IsServiceActive(Constants.apacheservicename)));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabGeneralApacheLogPath + data.logfilesdir);
            myParagraph.Inlines.Add(new LineBreak());
            // Shows Yes only when a file exists at the Apache template configuration path. The
            // MySQL and PHP template rows below use the same existence test on their own paths.
            myParagraph.Inlines.Add(space + Properties.Resources.Template_UsesTemplate + ConvertBoolToString(MAMPCore.Utility.FileManager.FileExists(MAMPCore.Settings.Settings.GetTemplateApacheConfPath())));
            myParagraph.Inlines.Add(new LineBreak());

            //MySQL
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(new Bold(new Run("MySQL"))
            {
                FontSize = largerSize,
                FontWeight = FontWeights.Bold
            });
            myParagraph.Inlines.Add(new LineBreak());

            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_IsAlreadyRunning + ConvertBoolToString(MAMPCore.Utility.ServiceHelper.IsServiceActive(Constants.mysqlservicename)));
            myParagraph.Inlines.Add(new LineBreak());
            // The stored root password is decoded with basicconverttodec and compared with the
            // literal "root". The row shows Yes when the decoded value differs, so the password
            // itself never appears in the report.
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabMySQLPasswordoftherootuser + ConvertBoolToString("root" != MAMPCore.Utility.Conversions.basicconverttodec(appDataSettings.mysqlpassword)));

            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabMySQLLocalaccess + " : " + ConvertBoolToString(data.localmysqlonly));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabMySQLLogFile + " : " + data.mysqlerrorloglocation);
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.Template_UsesTemplate + " : " + ConvertBoolToString(MAMPCore.Utility.FileManager.FileExists(MAMPCore.Settings.Settings.GetTemplateMySQLConfPath())));
            myParagraph.Inlines.Add(new LineBreak());

            //php
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(new Bold(new Run("PHP"))
            {
                FontSize = largerSize,
                FontWeight = FontWeights.Bold
            });
            myParagraph.Inlines.Add(new LineBreak());

            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsPHPVersion + appDataSettings.phpversion);
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + "Added to system path: " + ConvertBoolToString(appDataSettings.IsSysPathEnabled));
            myParagraph.Inlines.Add(new LineBreak());
            // A true IsFCGIModeEnabled selects the CGI label; false selects the module label.
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPOperatingmode + (appDataSettings.IsFCGIModeEnabled == true ? Properties.Resources.ControlPanel_TabPHPEnablePHPCGI : Properties.Resources.ControlPanel_TabPHPEnablePHPModule));
            myParagraph.Inlines.Add(new LineBreak());
            // A null cache setting prints "-". Any other value, including an empty string, is
            // printed as it stands.
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPCacheModule + (appDataSettings.phpcache != null ? appDataSettings.phpcache : "-"));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPDebugger + ConvertBoolToString(data.IsXDebugEnabled));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.Template_UsesTemplate + ConvertBoolToString(MAMPCore.Utility.FileManager.FileExists(MAMPCore.Settings.Settings.GetTemplatePHPConfPath(appDataSettings.phpversion))));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPDisplayStartupErrors + " : " + ConvertBoolToString(appDataSettings.PhpErrorLog_startuperrors));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPAllerrorsandwarnings + " : " + ConvertBoolToString(appDataSettings.PHPAllErrorsAndWarnings));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPErrors + " : " + ConvertBoolToString(appDataSettings.PHPDispalyErrors));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPWarnings + " : " + ConvertBoolToString(appDataSettings.PHPDispalyWarnings));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPNotices + " : " + ConvertBoolToString(appDataSettings.PHPDispalyNoticies));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPOther + " : " + ConvertBoolToString(appDataSettings.PHPDispalyOther));
            myParagraph.Inlines.Add(new LineBreak());
            // The free-text "other" entry gets its own row only when that option is switched on.
            // When it is off, nothing follows its Yes/No row.
            if (appDataSettings.PHPDispalyOther)
            {
                myParagraph.Inlines.Add(space + appDataSettings.PHPEnterOther);
                myParagraph.Inlines.Add(new LineBreak());
            }
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPDisplay + " : " + ConvertBoolToString(appDataSettings.PHPDisplayTo));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPLogerrorsto + " " + Properties.Resources.ControlPanel_TabPHPDisplay + "  : " + ConvertBoolToString(appDataSettings.PHPDisplayTo));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabPHPLogerrorsto + " " + Properties.Resources.ControlPanel_TabPHPLogfile + " " + ConvertBoolToString(appDataSettings.PHPLogTo));
            myParagraph.Inlines.Add(new LineBreak());
            // The PHP log file path is listed only when logging to a file is enabled.
            if (appDataSettings.PHPLogTo)
            {
                myParagraph.Inlines.Add(space + appDataSettings.logfilesPHP);
                myParagraph.Inlines.Add(new LineBreak());
            }
            //ddns

            myParagraph.Inlines.Add(new Bold(new Run("Dynamic DNS"))
            {
                FontSize = largerSize,
                FontWeight = FontWeights.Bold
            });
            myParagraph.Inlines.Add(new LineBreak());

            // This section reports whether the dynamic DNS service is running and the stored
            // credentials for each provider.
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_IsAlreadyRunning + ConvertBoolToString(MAMPCore.Utility.ServiceHelper.IsServiceActive(Constants.serviceNameMampDNS)));
            myParagraph.Inlines.Add(new LineBreak());
            // A null stored value prints "-"; a user name is decoded before display and a password
            // is masked. The same rule applies to each provider line below.
            myParagraph.Inlines.Add(space + "DNS-O-Matic " + Properties.Resources.ControlPanel_DynUsername + (appDataSettings.DnsOMaticUsername == null ? "-" : Conversions.basicconverttodec(appDataSettings.DnsOMaticUsername)));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + "DNS-O-Matic " + Properties.Resources.ControlPanel_Password + (appDataSettings.DnsOMaticPassword == null ? "-" : PasswordMask));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + "DynDNS " + Properties.Resources.ControlPanel_DynUsername + (appDataSettings.DynDNSUserName == null ? "-" : Conversions.basicconverttodec(appDataSettings.DynDNSUserName)));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + "DynDNS " + Properties.Resources.ControlPanel_Password + (appDataSettings.DynDnsPassword == null ? "-" : PasswordMask));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + "easyDNS " + Properties.Resources.ControlPanel_DynUsername + (appDataSettings.EasyDynDnsUsername == null ? "-" : Conversions.basicconverttodec(appDataSettings.EasyDynDnsUsername)));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + "easyDNS " + Properties.Resources.ControlPanel_Password + (appDataSettings.EasyDynDnsPassword == null ? "-" : PasswordMask));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + "No-IP " + Properties.Resources.ControlPanel_DynUsername + (appDataSettings.NoIpUsername == null ? "-" : Conversions.basicconverttodec(appDataSettings.NoIpUsername)));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + "No-IP " + Properties.Resources.ControlPanel_Password + (appDataSettings.NoIpPassword == null ? "-" : PasswordMask));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabDynDNSlogfile + data.dnsservicelogfile);
            myParagraph.Inlines.Add(new LineBreak());
            // DnsStartType is printed through its default string conversion, with no label
            // mapping.
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabDynDNSActivationofdynamic + data.DnsStartType);
            myParagraph.Inlines.Add(new LineBreak());

            //smpt

            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(new Bold(new Run("SMTP"))
            {
                FontSize = largerSize,
                FontWeight = FontWeights.Bold
            });
            myParagraph.Inlines.Add(new LineBreak());

            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_SMTPRelayUse + " : " + ConvertBoolToString(appDataSettings.IsSMTPEnabled));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_IsAlreadyRunning + ConvertBoolToString(MAMPCore.Utility.ServiceHelper.IsServiceActive(Constants.servicenameemailrelay)));
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabSMTPLocalSMTPport + appDataSettings.smtpRelayPort);
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabSMTPDomainOut + appDataSettings.smtpdomain);
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabSMTPport + appDataSettings.smtpport);
            myParagraph.Inlines.Add(new LineBreak());
            // The authentication flag comes from the model, while the other SMTP values come from
            // AppSettings. It is read once and reused, so the Yes/No row and the detail block
            // below always agree.
            var smtpAuth = data.authenticationsmtp;
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabSMTPUseauthentication + " : " + ConvertBoolToString(smtpAuth));
            myParagraph.Inlines.Add(new LineBreak());

            // User name, masked password and authentication type appear only when authentication
            // is on. The password row always prints the mask, without checking whether a password
            // is stored.
            if (smtpAuth)
            {
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_Username + appDataSettings.smtpusername);
                myParagraph.Inlines.Add(new LineBreak());
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_Password + PasswordMask);
                myParagraph.Inlines.Add(new LineBreak());
                // A true smtpauthentication selects the plain-text label; false selects the SSL
                // label.
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabSMTPAuthentication + " : " + (appDataSettings.smtpauthentication == true ? Properties.Resources.ControlPanel_SSLAuthenticationTypePlainText : Properties.Resources.ControlPanel_TabHostsSSL));
                myParagraph.Inlines.Add(new LineBreak());
            }
            myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabSMTPPathtotheSMTPlogfile + data.smtplogfile);
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(new LineBreak());

            //vhosts

            foreach (var host in data.HostsCollection)
            {
                // Each virtual host in HostsCollection gets its own bold heading with its server
                // name. An empty collection adds no host sections, and the report continues with
                // system information.
                myParagraph.Inlines.Add(new Bold(new Run(Properties.Resources.BackupWindow_VirtualHosts + " : " + host.servername))
                {
                    FontSize = largerSize,
                    FontWeight = FontWeights.Bold
                });
                myParagraph.Inlines.Add(new LineBreak());
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsNameResolutionCaption + " : " + ConvertBoolToString(host.localnameresolution));
                myParagraph.Inlines.Add(new LineBreak());
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsXipIO + " : " + ConvertBoolToString(host.xipio));
                myParagraph.Inlines.Add(new LineBreak());
                if (host.xipio)
                {
                    myParagraph.Inlines.Add(space + host.XipIoPath);
                    myParagraph.Inlines.Add(new LineBreak());
                }
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsUseSSL + " : " + ConvertBoolToString(host.sslenabled));
                if (host.sslenabled)
                {
                    myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsCertificatefile + " : " + host.certificatefilename);
                    myParagraph.Inlines.Add(new LineBreak());
                    myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsPrivatekeyfile + " : " + host.certificatekeyfilename);
                    myParagraph.Inlines.Add(new LineBreak());
                }
                myParagraph.Inlines.Add(new LineBreak());
                // Empty or null values print "*". The alias rows further down use "-" instead for
                // a missing DNS provider.
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_IPAddress + " : " + (string.IsNullOrEmpty(host.hostname) ? "*" : host.hostname));
                myParagraph.Inlines.Add(new LineBreak());
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsPortNumber + " : " + (string.IsNullOrEmpty(host.hostip) ? "*" : host.hostip));
                myParagraph.Inlines.Add(new LineBreak());
                // Provider 0 prints "-"; any other value prints its number rather than a provider
                // name.
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_CaptionDynamicDNS + " : " + (host.dnsprovider == 0 ? "-" : host.dnsprovider.ToString()));
                myParagraph.Inlines.Add(new LineBreak());
                // The per-host PHP version is used only in FCGI mode and only when the host sets
                // one. For example, with FCGI on, a host set to 8.1 and a global 7.4, the row
                // shows 8.1. The same host with FCGI off, or with an empty host version, shows
                // 7.4.
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsPHPVersion + " : " + (data.IsFCGIModeEnabled == true ? string.IsNullOrEmpty(host.phpversion) == true ? appDataSettings.phpversion : host.phpversion : appDataSettings.phpversion));
                myParagraph.Inlines.Add(new LineBreak());
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsHostDir + " : " + host.documentroot);
                myParagraph.Inlines.Add(new LineBreak());
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_IsNetworkPath + " : " + ConvertBoolToString(MAMPCore.Utility.FileManager.IsNetworkPath(host.documentroot) == true));
                myParagraph.Inlines.Add(new LineBreak());
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsServerAdmin + " : " + (string.IsNullOrEmpty(host.ServerAdmin) ? "-" : host.ServerAdmin));
                myParagraph.Inlines.Add(new LineBreak());
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsDirIndex + " : " + (string.IsNullOrEmpty(host.DirectoryIndex) ? "-" : host.DirectoryIndex));
                myParagraph.Inlines.Add(new LineBreak());
                // Each enabled directory option adds its name padded with a space on both sides.
                // Indexes plus FollowSymLinks gives " Indexes  FollowSymLinks ", and no options
                // gives an empty value after the colon.
                myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsOptionsDirectory + " : " + (host.Indexes == true ? " Indexes " : string.Empty) + (host.Includes == true ? " Includes " : string.Empty) + (host.FollowSymLinks == true ? " FollowSymLinks " : string.Empty) + (host.SymLinksIfOwnerMatch == true ? " SymLinksIfOwnerMatch " : string.Empty) + (host.ExecCGI == true ? " ExecCGI " : string.Empty) + (host.MultiViews == true ? " MultiViews " : string.Empty));
                myParagraph.Inlines.Add(new LineBreak());
                // The extras heading is written only when the host has installed packages. Each
                // package then gets one row with its name, version and site path.
                if (host.installedPackages.Count > 0)
                {
                    myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsExtras);
                    myParagraph.Inlines.Add(new LineBreak());
                    foreach (var extra in host.installedPackages)
                    {
                        myParagraph.Inlines.Add(space + extra.packagename + " " + extra.version + " :  (" + extra.sitepath + ")");
                        myParagraph.Inlines.Add(new LineBreak());
                    }
                }
                // Every server alias gets three rows: its name, its local name resolution flag and
                // its DNS provider, with "-" printed for provider 0.
                if (host.VirtualHostServerAliases.Count > 0)
                {
                    foreach (var item in host.VirtualHostServerAliases)
                    {
                        myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsAlias + " : " + item.serveralias);
                        myParagraph.Inlines.Add(new LineBreak());
                        myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_TabHostsNameResolutionCaption + " : " + ConvertBoolToString(item.localnameresolution));
                        myParagraph.Inlines.Add(new LineBreak());
                        myParagraph.Inlines.Add(space + Properties.Resources.ControlPanel_CaptionDynamicDNS + " : " + (item.dnsprovider == 0 ? "-" : item.dnsprovider.ToString()));
                        myParagraph.Inlines.Add(new LineBreak());
                    }
                }
            }

            // System information is split on '\n' so that each line of the SysInfo text becomes
            // its own indented row.
            myParagraph.Inlines.Add(new LineBreak()); myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(new Bold(new Run(Properties.Resources.ControlPanel_SystemInfo))
            {
                FontSize = largerSize,
                FontWeight = FontWeights.Bold
            });
            myParagraph.Inlines.Add(new LineBreak());

            var sysInfo = SytemInformation.SysInfo();
            foreach (string sysInfoLine in sysInfo.Split('\n'))
            {
                myParagraph.Inlines.Add(space + sysInfoLine);
                myParagraph.Inlines.Add(new LineBreak());
            }

            //logs part

            myParagraph.Inlines.Add(new LineBreak());
            // The log section lists four files: Apache, MySQL, PHP and DDNS. Each gets a bullet
            // header with its path followed by text from ReadEndTokens, which is given a count of
            // 20 and "\n" as separator.
            myParagraph.Inlines.Add(new LineBreak());
            myParagraph.Inlines.Add(new Bold(new Run("Log info"))
            {
                FontSize = largerSize,
                FontWeight = FontWeights.Bold
            });
            myParagraph.Inlines.Add(new LineBreak());

            // apache 
            myParagraph.Inlines.Add("• Apache error log: " + data.logfilesdir);
            myParagraph.Inlines.Add(new LineBreak());
            // Apache's log is read with Encoding.Default, while the other three logs use ASCII. If
            // reading fails, the exception is logged and only the header row stays in the summary,
            // so one missing file does not stop the rest of the report.
            try
            {
                var apacheErrorLog = ReadEndTokens(data.logfilesdir, 20, System.Text.Encoding.Default, "\n");
                myParagraph.Inlines.Add(apacheErrorLog);
            }
            catch (Exception ex)
            {
                ct.Add2Log("E", "Error in opening apache log file:" + data.logfilesdir);
                if (ex.Message != null)
                {
                    ct.Add2Log("E", "Exception:" + ex.Message.ToString());
                }
            }

            myParagraph.Inlines.Add(new LineBreak()); myParagraph.Inlines.Add(new LineBreak());

            // mysql
            myParagraph.Inlines.Add("• MySQL error log: " + data.mysqlerrorloglocation);
            myParagraph.Inlines.Add(new LineBreak());
            // Same pattern as the Apache block, for the MySQL error log path from the model.
            try
            {
                var mysqlErrorLog = ReadEndTokens(data.mysqlerrorloglocation, 20, System.Text.Encoding.ASCII, "\n");
                myParagraph.Inlines.Add(mysqlErrorLog);
            }
            catch (Exception ex)
            {
                ct.Add2Log("E", "Error in opening apache log file:" + data.mysqlerrorloglocation);
                if (ex.Message != null)
                {
                    ct.Add2Log("E", "Exception:" + ex.Message.ToString());
                }
            }

            myParagraph.Inlines.Add(new LineBreak()); myParagraph.Inlines.Add(new LineBreak());

            //php
            myParagraph.Inlines.Add("• PHP error log: " + data.logfilesPHP);
            myParagraph.Inlines.Add(new LineBreak());
            // Same pattern, for the PHP log path from the model.
            try
            {
                var phpErrorLog = ReadEndTokens(data.logfilesPHP, 20, System.Text.Encoding.ASCII, "\n");
                myParagraph.Inlines.Add(phpErrorLog);
            }
            catch (Exception ex)
            {
                ct.Add2Log("E", "Error in opening apache log file:" + data.logfilesPHP);
                if (ex.Message != null)
                {
                    ct.Add2Log("E", "Exception:" + ex.Message.ToString());
                }
            }

            myParagraph.Inlines.Add(new LineBreak()); myParagraph.Inlines.Add(new LineBreak());

            //ddns
            myParagraph.Inlines.Add("• DDNS log: " + data.dnsservicelogfile);
            myParagraph.Inlines.Add(new LineBreak());
            // Same pattern, for the dynamic DNS service log path.
            try
            {
                var ddnsErrorLog = ReadEndTokens(data.dnsservicelogfile, 20, System.Text.Encoding.ASCII, "\n");
                myParagraph.Inlines.Add(ddnsErrorLog);
            }
            catch (Exception ex)
            {
                ct.Add2Log("E", "Error in opening apache log file:" + data.dnsservicelogfile);
                if (ex.Message != null)
                {
                    ct.Add2Log("E", "Exception:" + ex.Message.ToString());
                }
            }

            myParagraph.Inlines.Add(new LineBreak()); myParagraph.Inlines.Add(new LineBreak());

            // The heading is written now, but the module list under it arrives later from
            // loadModuleTask.
            myParagraph.Inlines.Add(new Bold(new Run("Servers process modules list"))
            {
                FontSize = largerSize,
                FontWeight = FontWeights.Bold
            });
            myParagraph.Inlines.Add(new LineBreak());

            myParagraph.Inlines.Add(new LineBreak());
            // Collecting process modules runs on the thread pool, so the constructor and the first
            // render do not wait for it.
            var loadModuleTask = Task<string>.Factory.StartNew(() =>
            {
                ProcessModules pmrab = new ProcessModules();
                return pmrab.AttachToProcessAndGetModules();
            });
            // This continuation runs on the UI context captured by
            // FromCurrentSynchronizationContext, which is required because it adds inlines to the
            // document. A faulted module task is only logged, and its section stays empty.
            var noNetworkAdapterInfoTask = loadModuleTask.ContinueWith(delegate(Task<string> continuation)
            {
                if (continuation.Exception == null)
                {
                    myParagraph.Inlines.Add(continuation.Result);
                }
                else
                {
                    ct.Add2Log("E", "There was an error in generating modules list in Summary window.");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
            // This runs with the default scheduler on a pool thread after the module step, whether
            // or not that step succeeded. It fills the captured networkInterfaceIPs list and
            // blocks that thread until netstat finishes. The flags are: -a all connections and
            // listening ports, -b owning executable, -n numeric addresses, -o owning process ID.
            noNetworkAdapterInfoTask.ContinueWith(delegate(Task continuation)
            {
                networkInterfaceIPs = NetworkHelper.GetInterNetworkIPAddress();
                return ProcessStartHelper.DoShellExecuteSystemCommandWaitForOutputUIBlocking("netstat", " -a -b -n -o ");
            }).ContinueWith(delegate(Task<string> continuation)
            {
                // Back on the UI context, the netstat output is appended only when the previous
                // step did not fault. The IP list written on the pool thread is safe to read here
                // because this continuation starts only after that step has finished.
                if (continuation.Exception == null)
                {
                    // network adapter info
                    myParagraph.Inlines.Add(new LineBreak());
                    myParagraph.Inlines.Add(new LineBreak());
                    myParagraph.Inlines.Add(new Bold(new Run("Network Adapter Interfaces"))
                    {
                        FontSize = largerSize,
                        FontWeight = FontWeights.Bold
                    });
                    myParagraph.Inlines.Add(new LineBreak());
                    myParagraph.Inlines.Add(new LineBreak());

                    // Null or empty addresses are skipped, and each remaining address goes on its
                    // own line. A null list skips the whole block, leaving only the heading.
                    var sb = new StringBuilder();
                    if (networkInterfaceIPs != null)
                    {
                        foreach (var ip in networkInterfaceIPs)
                        {
                            if (!string.IsNullOrEmpty(ip))
                            {
                                sb.AppendLine(ip);
                            }
                        }
                        myParagraph.Inlines.Add(sb.ToString());
                    }

                    myParagraph.Inlines.Add(new LineBreak());
                    myParagraph.Inlines.Add(new LineBreak());

                    myParagraph.Inlines.Add(new Bold(new Run("Active Connections List"))
                    {
                        FontSize = largerSize,
                        FontWeight = FontWeights.Bold
                    });


                    myParagraph.Inlines.Add(new LineBreak());
                    myParagraph.Inlines.Add(new LineBreak());

                    // The raw netstat output is added as one run, keeping its own line breaks and
                    // column layout.
                    myParagraph.Inlines.Add(continuation.Result);
                }
                else
                {
                    // When the netstat step faults, neither the network adapter section nor the
                    // connections section is written.
                    ct.Add2Log("E", "There was an error in generating listening process list in Summary window.");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        /// Closing through this handler raises the same Closing event, so the close is logged here
        /// as well.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Called on a worker thread from OnContentRendered. It returns true only when the stream
        /// was opened; a missing file or any exception leaves fStream null and returns false.
        /// </summary>
        private bool LoadTextDocument(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    // FileShare.ReadWrite lets the file open even while another process has it
                    // open for writing, as a running server does with its log. The viewer itself
                    // only reads.
                    fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    return true;
                }
                else
                {
                    fStream = null;
                    ct.Add2Log("E", "Filename for stream in text viewer does not exist: " + fileName);
                }
            }
            catch (Exception e)
            {
                // Resetting fStream on failure makes sure the UI continuation never loads a stream
                // left over from an earlier call.
                fStream = null;
                ct.Add2Log("E", "Filestream excpetion for filename: " + fileName);
                ct.Add2Log("E", GetAllMessagesFromExceptionAndInnerException(e));
            }
            return false;
        }
    }
}
