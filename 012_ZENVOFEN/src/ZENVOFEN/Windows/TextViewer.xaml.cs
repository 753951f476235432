/*
 * Shows read-only text in a rich text box in one of three ways: the contents of a file, a string
 * passed in directly, or a generated report of the stored settings, service states, virtual hosts,
 * log tails and network state. All three public paths go through the private constructor, which
 * loads the XAML and hooks the closing log. The summary and string paths write their inlines into
 * the document's first paragraph inside the constructor. Every instance then runs
 * OnContentRendered. It opens the path held in filename on a worker thread, and a continuation on
 * the UI thread uses the fStream field it leaves behind to replace the whole document. The summary
 * also starts a task chain that appends the module list, adapter addresses and connection list
 * after the window is already up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using System.Resources;
using MAMPCore.Settings;
using MAMPCore.Model;
using MAMPCore.Utility;
using ZENVOFEN.Windows;
using System.Text;
using MAMPCore.Helpers;
using Infrastructure.Services;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Globalization;

namespace ZENVOFEN.Windows
{
    public partial class TextViewer : WindowBase
    {
        // The summary shows a stored password as set or not, never in clear.
        const string PasswordMask = "********";

        bool createsummary;
        string text;

        /// <summary>
        /// Set to false by the string and summary constructors. OnContentRendered later overwrites
        /// it with the result of LoadTextDocument: true only when a file stream was opened.
        /// </summary>
        bool? DialogResultForOperation;

        /// <summary>
        /// Kept alongside DataContext so the window holds the same model object it was built from.
        /// </summary>
        IModel dataCtx { get; set; }
        MAMPCore.Model.AppSettings appSettings { get; set; }
        string filename { get; set; }
        bool isstring { get; set; }
        /// <summary>
        /// Hand-off between threads. LoadTextDocument opens the stream on a worker thread, and the
        /// UI continuation in OnContentRendered reads it into the document and closes it. A null
        /// value means there is nothing to load.
        /// </summary>
        FileStream fStream { get; set; }

        /// <summary>
        /// Shared by both public constructors. Each window is therefore initialized, titled and set
        /// to log on closing in the same way before any text is added.
        /// </summary>
        private TextViewer(string Title)
        {
            this.InitializeComponent();
            this.Title = Title;
            // Set on the flow document before any content is added, so every paragraph built below
            // takes this line height unless it sets its own.
            RichTextBoxTextViewer.Document.LineHeight = 1.0;
            this.Closing += this.TextViewer_Closing;
        }

        private void TextViewer_Closing(object sender, CancelEventArgs e)
        {
            log.Add2Log("I", "Closing text viewer.");
        }

        /// <summary>
        /// The second argument plays two roles. It is always kept in filename for OnContentRendered
        /// to open. When isstring is true it is also written into the document at once as literal
        /// text.
        /// </summary>
        public TextViewer(string Title, string filename, bool isstring = false) : this(Title)
        {
            log.Add2Log("I", "Text viewer load file is:" + filename);
            this.filename = filename;
            this.isstring = isstring;
            // Only the string mode builds content here. In file mode the document stays as the
            // XAML defines it until OnContentRendered loads the file.
            if (this.isstring)
            {
                this.DialogResultForOperation = false;
                CreateCommonText(Title, filename);
            }
        }

        /// <summary>
        /// The createsummary argument only selects this overload and is not read. The full summary
        /// is built before the window is shown, except for the task chain at its end. filename
        /// stays null, so the file load in OnContentRendered finds nothing to open and the summary
        /// is kept.
        /// </summary>
        public TextViewer(bool createsummary, string Title, IModel dataApp, AppSettings appDataSettings) : this(Title)
        {
            dataCtx = dataApp;
            // Setting the base DataContext lets XAML bindings in the window resolve against the
            // same model that the summary text is read from.
            base.DataContext = dataApp;
            DialogResultForOperation = false;
            CreateSummaryText(dataApp, appDataSettings);
        }

        /// <summary>
        /// Appends the text between two line breaks at the end of the document's first paragraph.
        /// The XAML document must start with a Paragraph: the loop only reads the first block and
        /// casts it. An empty document leaves p null, and any other kind of first block makes the
        /// cast throw.
        /// </summary>
        private void CreateCommonText(string Title, string text)
        {
            log.Add2Log("I", "Creating common text for: " + Title);
            var listcollection = new List<string>();
            Paragraph p = null;
            foreach (Block b in RichTextBoxTextViewer.Document.Blocks)
            {
                p = (Paragraph)b;
                break;
            }

            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(text);
            p.Inlines.Add(new LineBreak());
        }

        /// <summary>
        /// Runs after the window's content is first drawn, so a large file never delays the window
        /// appearing. The file is opened on a worker thread. The continuation is scheduled on the
        /// UI thread's synchronization context because only that thread may touch the RichTextBox.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            Task.Factory.StartNew(() =>
            {
                    // The continuation below runs whether or not this task faulted. It decides
                    // what to do only from whether fStream was set.
                    DialogResultForOperation =  LoadTextDocument(filename);

            }).ContinueWith(continuation =>
            {
                if (fStream != null)
                {
                    log.Add2Log("I", "Opening fstream log in viewer.");
                    // Loading into a range from ContentStart to ContentEnd replaces everything
                    // already in the document, including any text added by CreateCommonText. The
                    // data is read as plain text.
                    new TextRange(RichTextBoxTextViewer.Document.ContentStart, RichTextBoxTextViewer.Document.ContentEnd).Load(fStream, System.Windows.DataFormats.Text);

                    // Closing the stream here releases the file handle that LoadTextDocument
                    // opened on the worker thread.
                    fStream.Close();
                }
                else
                {
                    log.Add2Log("E", "Fstream for log is null.");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

            
        }

        private void GetCommResult(string s)
        {
        }
        private void GetCommError(Exception ex)
        {
        }

        /// <summary>
        /// Maps a flag to the localized Yes or No resource string. Every boolean row in the summary
        /// uses it, so the report follows the UI language.
        /// </summary>
        string ConvertBoolToString(bool flag)
        {

            if (flag)
            {
                return ZENVOFEN.Properties.Resources.MAMP_Yes;
            }
            return ZENVOFEN.Properties.Resources.MAMP_No;
        }

        /// <summary>
        /// Builds the whole report as inlines of the document's first paragraph, with the same
        /// first-block precondition as CreateCommonText. Each section is a bold heading followed by
        /// rows indented by tab and ended by LineBreaks. Service rows query the service state at
        /// build time, so they are a snapshot taken when the window opens. The last part starts a
        /// task chain that appends the module list, adapter addresses and connection list later,
        /// once that work finishes.
        /// </summary>
        private void CreateSummaryText(IModel data, AppSettings appDataSettings)
        {
            log.Add2Log("I", "Creating summary text.");

            // A local captured by the task chain at the end of this method. A background
            // continuation fills it, and a later UI continuation reads it. The chain order makes
            // sure it is assigned before it is read.
            var NetworkInterfaceIPs = new List<string>();

             Paragraph p = null;
            foreach (Block b in RichTextBoxTextViewer.Document.Blocks)
            {
                p = (Paragraph)b;
                break;
            }

            // Margin 
            string tab = "        ";

            // Headings use the paragraph's font size plus 4 and the virtual hosts heading uses
            // plus 6. For a 12-point paragraph that gives 16 and 18 points.
            double largerSize = p.FontSize + 4;
            double smallerSize = largerSize + 2;

            #region Header Bits

            p.Inlines.Add(new Bold(new Run("BRIDATIA PRO")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(tab + "Version: " + System.Reflection.Assembly.GetExecutingAssembly().GetMAMPBuildSummary());
            p.Inlines.Add(new LineBreak());
            // IsDemoMode must run before MessageForSerialBox is read in either branch below,
            // because on a parsed date it rewrites that field as a short date string.
            if (IsDemoMode())
            {
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.About_Serialnumber + " Not present, still in demo period (until " + MessageForSerialBox + " )");
            }
            else
            {
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.About_Serialnumber + " " + MessageForSerialBox);
            }
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(new Bold(new Run(ZENVOFEN.Properties.Resources.ControlPanel_TabGeneral)) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.Preferences_OpenWebStart + ": " + ConvertBoolToString(data.OpenStartPageOnMAMPStart));
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.Preferences_PathtoWebStart + " " + data.StartPageForMAMP);
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.Preferences_AllowSaving + " " + ZENVOFEN.Properties.Resources.Preferences_Rootinvalid + " " + ConvertBoolToString(data.InvalidDocumentRoot));

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.Preferences_AllowSaving + " " + ZENVOFEN.Properties.Resources.Preferences_IPinvalid + " " + ConvertBoolToString(data.InvalidIPAddress));

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.Preferences_systrayicon + ": " + ConvertBoolToString(data.TrayStartOnSystemStart));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.Preferences_IgnoreMAMPservers + ": " + ConvertBoolToString(data.WarningTemplateEdit));

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.Preferences_Automaticallycheck + ": " + ConvertBoolToString(data.AskToUpdate));

            p.Inlines.Add(new LineBreak());


            // A ServiceProcessType of 1 prints the "as processes" label. Any other value,
            // including 0, prints the "as services" label.
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_ApacheMySQLWorkMode + " " + (data.ServiceProcessType == 1 ? ZENVOFEN.Properties.Resources.ControlPanel_AsProcesses : ZENVOFEN.Properties.Resources.ControlPanel_AsServices));
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(new Bold(new Run("Apache")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabGeneralApacheStandard + " " + data.apacheport);

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabGeneralApacheSSL + " " + data.sslport);

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabGeneralMySQLPort + " " + data.mysqlport);

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabGeneralOnSysStart + ": " + ConvertBoolToString(data.SystemStartApacheMySQL));

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabGeneralMAMPStart + ": " + ConvertBoolToString(data.StartWhenMAMPStart));

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabGeneralMAMPStop + ": " + ConvertBoolToString(data.StopWhenMAMPStop));

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabGeneralClearLogs + ": " + ConvertBoolToString(data.ClearLogsOnStartup));

            p.Inlines.Add(new LineBreak());

            // Each "is running" row asks ServiceHelper about one named service at the moment the
            // summary is built. It does not update if the service later starts or stops.
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_IsAlreadyRunning + " " + ConvertBoolToString(ServiceHelper.IsServiceActive(MAMPCore.Constants.apacheservicename)));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabGeneralApacheLogPath + " " + data.logfilesdir);

            p.Inlines.Add(new LineBreak());
            // The template row reads Yes when the Apache template configuration file exists on
            // disk. Its contents are not checked.
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.Template_UsesTemplate + " " + ConvertBoolToString(FileManager.FileExists(Settings.GetTemplateApacheConfPath())));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(new Bold(new Run("MySQL")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_IsAlreadyRunning + " " + ConvertBoolToString(ServiceHelper.IsServiceActive(MAMPCore.Constants.mysqlservicename)));
            p.Inlines.Add(new LineBreak());
            // Reads Yes when the value basicconverttodec returns for the stored MySQL password is
            // anything other than "root". The password itself is never printed.
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabMySQLPasswordoftherootuser + " " + ConvertBoolToString(("root" != appDataSettings.mysqlpassword.basicconverttodec())));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabMySQLLocalaccess + ": " + ConvertBoolToString(data.localmysqlonly));

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabMySQLLogFile + " " + data.mysqlerrorloglocation);

            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.Template_UsesTemplate + " " + ConvertBoolToString(FileManager.FileExists(Settings.GetTemplateMySQLConfPath())));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(new Bold(new Run("PHP")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());


            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsPHPVersion + " " + appDataSettings.phpversion);

            p.Inlines.Add(new LineBreak());
            // Unlike the other rows, this one has literal English text and a hard-coded indent of
            // the same width as tab.
            p.Inlines.Add("        Added to system path: " + ConvertBoolToString(appDataSettings.IsSysPathEnabled));
            p.Inlines.Add(new LineBreak());
            // Shows the CGI mode label when IsFCGIModeEnabled in the settings is true, and the
            // module mode label otherwise.
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPOperatingmode + " " + (appDataSettings.IsFCGIModeEnabled ? ZENVOFEN.Properties.Resources.ControlPanel_TabPHPEnablePHPCGI : ZENVOFEN.Properties.Resources.ControlPanel_TabPHPEnablePHPModule));

            p.Inlines.Add(new LineBreak());

            // A null cache setting prints "-" rather than an empty value.
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPCacheModule + " " + (appDataSettings.phpcache != null ? appDataSettings.phpcache.ToString() : "-"));

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPDebugger + " " + ConvertBoolToString(data.IsXDebugEnabled));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + "Imagick enabled: " + ConvertBoolToString(data.IsXDebugEnabled));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + "OAuth enabled: " + ConvertBoolToString(data.OAuthEnabled));
            p.Inlines.Add(new LineBreak());

            // The PHP template path depends on the PHP version in the settings, so the row checks
            // the template for that version only.
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.Template_UsesTemplate + " " + ConvertBoolToString(FileManager.FileExists(Settings.GetTemplatePHPConfPath(appDataSettings.phpversion))));
            p.Inlines.Add(new LineBreak());


            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPDisplayStartupErrors + ": " + ConvertBoolToString(appDataSettings.PhpErrorLog_startuperrors));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPAllerrorsandwarnings + ": " + ConvertBoolToString(appDataSettings.PHPAllErrorsAndWarnings));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPErrors + ": " + ConvertBoolToString(appDataSettings.PHPDispalyErrors));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPWarnings + ": " + ConvertBoolToString(appDataSettings.PHPDispalyWarnings));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPNotices + ": " + ConvertBoolToString(appDataSettings.PHPDispalyNoticies));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPOther + ": " + ConvertBoolToString(appDataSettings.PHPDispalyOther));
            p.Inlines.Add(new LineBreak());

            // The free-text "other" value gets its own row only when the "other" flag is on. With
            // the flag off, any stored text is left out.
            if (appDataSettings.PHPDispalyOther)
            {

                p.Inlines.Add(tab + appDataSettings.PHPEnterOther);
                p.Inlines.Add(new LineBreak());

            }

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPDisplay + ": " + ConvertBoolToString(appDataSettings.PHPDisplayTo));

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPLogerrorsto + " " + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPDisplay + " : " + ConvertBoolToString(appDataSettings.PHPDisplayTo));

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPLogerrorsto + " " + ZENVOFEN.Properties.Resources.ControlPanel_TabPHPLogfile + " " + ConvertBoolToString(appDataSettings.PHPLogTo));

            p.Inlines.Add(new LineBreak());

            // The PHP log file path is printed only when logging to a file is turned on.
            if (appDataSettings.PHPLogTo)
            {
                p.Inlines.Add(tab + "Log file: " + appDataSettings.logfilesPHP);
                p.Inlines.Add(new LineBreak());

            }

            #endregion

            #region DNS


            p.Inlines.Add(new Bold(new Run("Dynamic DNS")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_IsAlreadyRunning + " " + ConvertBoolToString(ServiceHelper.IsServiceActive(MAMPCore.Constants.serviceNameMampDNS)));
            p.Inlines.Add(new LineBreak());
            // For each dynamic DNS provider, a null username prints "-". Otherwise the stored
            // value is passed through basicconverttodec before it is shown. Passwords never
            // appear: a stored one shows as PasswordMask and a null one as "-".
            p.Inlines.Add("        DNS-O-Matic " + ZENVOFEN.Properties.Resources.ControlPanel_DynUsername + " " + (appDataSettings.DnsOMaticUsername == null ? "-" : appDataSettings.DnsOMaticUsername.ToString().basicconverttodec()));
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add("        DNS-O-Matic " + ZENVOFEN.Properties.Resources.ControlPanel_Password + " " + (appDataSettings.DnsOMaticPassword == null ? "-" : PasswordMask));
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add("        DynDNS " + ZENVOFEN.Properties.Resources.ControlPanel_DynUsername + " " + (appDataSettings.DynDNSUserName == null ? "-" : appDataSettings.DynDNSUserName.ToString().basicconverttodec()));
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add("        DynDNS " + ZENVOFEN.Properties.Resources.ControlPanel_Password + " " + (appDataSettings.DynDnsPassword == null ? "-" : PasswordMask));
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add("        easyDNS " + ZENVOFEN.Properties.Resources.ControlPanel_DynUsername + " " + (appDataSettings.EasyDynDnsUsername == null ? "-" : appDataSettings.EasyDynDnsUsername.ToString().basicconverttodec()));
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add("        easyDNS " + ZENVOFEN.Properties.Resources.ControlPanel_Password + " " + (appDataSettings.EasyDynDnsPassword == null ? "-" : PasswordMask));
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add("        No-IP " + ZENVOFEN.Properties.Resources.ControlPanel_DynUsername + " " + (appDataSettings.NoIpUsername == null ? "-" : appDataSettings.NoIpUsername.ToString().basicconverttodec()));
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add("        No-IP " + ZENVOFEN.Properties.Resources.ControlPanel_Password + " " + (appDataSettings.NoIpPassword == null ? "-" : PasswordMask));
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabDynDNSlogfile + " " + data.dnsservicelogfile);

            p.Inlines.Add(new LineBreak());
            // DnsStartType is appended through string concatenation, so the row shows its ToString
            // form.
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabDynDNSActivationofdynamic + " " + data.DnsStartType);

            p.Inlines.Add(new LineBreak());

            #endregion

            #region Memcached


            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(new Bold(new Run("Memcached")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_IsAlreadyRunning + " " + ConvertBoolToString(ServiceHelper.IsServiceActive(MAMPCore.Constants.serviceNameMemcached)));
            p.Inlines.Add(new LineBreak());


            #endregion

            #region Redis


            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(new Bold(new Run("Redis")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_IsAlreadyRunning + " " + ConvertBoolToString(ServiceHelper.IsServiceActive(MAMPCore.Constants.serviceNameRedis)));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + "Redis port:" + appDataSettings.RedisPort.ToString());
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + "Redis compress checksum:" + ConvertBoolToString(appDataSettings.RedisCompressChecksumTurnOff));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + "Redis log file:" + appDataSettings.RedisLogFile);

            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(new LineBreak());


            #endregion

            #region SMTP

            p.Inlines.Add(new Bold(new Run("SMTP")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());

            // This row uses a literal eight-space indent, the same width as tab.
            p.Inlines.Add("        " + ZENVOFEN.Properties.Resources.ControlPanel_SMTPRelayUse + ": " + ConvertBoolToString(appDataSettings.IsSMTPEnabled));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_IsAlreadyRunning + " " + ConvertBoolToString(ServiceHelper.IsServiceActive(MAMPCore.Constants.servicenameemailrelay)));
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabSMTPLocalSMTPport + " " + appDataSettings.smtpRelayPort);
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabSMTPDomainOut + " " + appDataSettings.smtpdomain);
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabSMTPport + " " + appDataSettings.smtpport);
            p.Inlines.Add(new LineBreak());

            // Read once from the model and reused, so the Yes/No row and the credential rows below
            // agree on the same value.
            var authsmtp = data.authenticationsmtp;
            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabSMTPUseauthentication + ": " + ConvertBoolToString(authsmtp));

            p.Inlines.Add(new LineBreak());

            if (authsmtp)
            {
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_Username + " " + appDataSettings.smtpusername);
                p.Inlines.Add(new LineBreak());
                // When authentication is on, the password row always shows the mask. Whether a
                // password is actually stored is not checked.
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_Password + " " + PasswordMask);
                p.Inlines.Add(new LineBreak());
                // A true smtpauthentication prints the plain-text label. False prints the SSL
                // label.
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabSMTPAuthentication + ": " + (appDataSettings.smtpauthentication ? ZENVOFEN.Properties.Resources.ControlPanel_SSLAuthenticationTypePlainText : ZENVOFEN.Properties.Resources.ControlPanel_TabHostsSSL));
                p.Inlines.Add(new LineBreak());
            }

            p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabSMTPPathtotheSMTPlogfile + " " + data.smtplogfile);
            p.Inlines.Add(new LineBreak());

            #endregion


            #region Virtual Hosts


            p.Inlines.Add(new LineBreak());

            // The virtual hosts section is built from the flat list returned for the model's host
            // collection. Its heading is added only when that list has at least one entry, so with
            // no hosts the section is missing entirely.
            var staticvirtualhosts = VirtualHostsHelper.GetFlatVirtualHostList(data.HostsCollection, true);

            if (staticvirtualhosts.Count > 0)
            {
                p.Inlines.Add(new LineBreak());
                p.Inlines.Add(new LineBreak());
                p.Inlines.Add(new Bold(new Run(ZENVOFEN.Properties.Resources.BackupWindow_VirtualHosts)) { FontSize = smallerSize, FontWeight = System.Windows.FontWeights.Bold });
            }

            // Each host gets a bold name heading followed by its rows. The XIP path, SSL file
            // rows, extras list and aliases are added only when the matching flag or collection
            // has content.
            foreach (var vHosts in staticvirtualhosts)
            {
                p.Inlines.Add(new LineBreak());
                p.Inlines.Add(new LineBreak());
                p.Inlines.Add(new Bold(new Run(vHosts.servername)) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
                p.Inlines.Add(new LineBreak());
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsNameResolutionCaption + " " + ConvertBoolToString(vHosts.localnameresolution));
                p.Inlines.Add(new LineBreak());
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsXipIO + ": " + ConvertBoolToString(vHosts.xipio));
                p.Inlines.Add(new LineBreak());

                if (vHosts.xipio)
                {
                    p.Inlines.Add(tab + vHosts.XipIoPath);
                    p.Inlines.Add(new LineBreak());

                }

                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsUseSSL + ": " + ConvertBoolToString(vHosts.sslenabled));

                // The certificate rows begin with their own LineBreak because the SSL row above
                // has none. The LineBreak after the block keeps the next row on a new line in both
                // branches.
                if (vHosts.sslenabled)
                {
                    p.Inlines.Add(new LineBreak());
                    p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsCertificatefile + " " + (vHosts.certificatefilename));
                    p.Inlines.Add(new LineBreak());
                    p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsPrivatekeyfile + " " + (vHosts.certificatekeyfilename));
                    p.Inlines.Add(new LineBreak());
                }


                p.Inlines.Add(new LineBreak());
                // An empty or null value prints "*". The same rule applies to the next row.
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_IPAddress + " " + (string.IsNullOrEmpty(vHosts.hostname) ? "*" : vHosts.hostname));
                p.Inlines.Add(new LineBreak());
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsPortNumber + " " + (string.IsNullOrEmpty(vHosts.hostip) ? "*" : vHosts.hostip));
                p.Inlines.Add(new LineBreak());
                // A dnsprovider of 0 prints "-". Any other value prints its numeric value, for
                // example "3" for a provider whose value is 3, not a provider name.
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_CaptionDynamicDNS + " " + (vHosts.dnsprovider != 0 ? ((int)vHosts.dnsprovider).ToString() : "-"));

                p.Inlines.Add(new LineBreak());
                // The host's own PHP version is shown only when IsFCGIModeEnabled on the model is
                // true and the host has a non-empty version. Example: with that flag true, a host
                // version of "8.1" and a global version of "7.4", the row shows 8.1. With the flag
                // false it shows 7.4.
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsPHPVersion + " " + (data.IsFCGIModeEnabled == true ? (string.IsNullOrEmpty(vHosts.phpversion) ? appDataSettings.phpversion : vHosts.phpversion) : appDataSettings.phpversion));
                p.Inlines.Add(new LineBreak());
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsHostDir + " " + vHosts.documentroot);
                p.Inlines.Add(new LineBreak());

                // Comparing to true lets the row work whether IsNetworkPath returns a plain bool
                // or a nullable one. A null result would read as No.
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_IsNetworkPath + ": " + ConvertBoolToString(vHosts.documentroot.IsNetworkPath() == true));

                p.Inlines.Add(new LineBreak());
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsServerAdmin + " " + (!string.IsNullOrEmpty(vHosts.ServerAdmin) ? vHosts.ServerAdmin : "-"));
                p.Inlines.Add(new LineBreak());

                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsDirIndex + " " + (!string.IsNullOrEmpty(vHosts.DirectoryIndex) ? vHosts.DirectoryIndex : "-"));
                p.Inlines.Add(new LineBreak());

                // Each option that is set adds its name padded with spaces. Indexes plus ExecCGI
                // gives " Indexes  ExecCGI ", and with no option set the row holds only the label.
                p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsOptionsDirectory + " " + (vHosts.Indexes ? " Indexes " : string.Empty) + (vHosts.Includes ? " Includes " : string.Empty) + (vHosts.FollowSymLinks ? " FollowSymLinks " : string.Empty) + (vHosts.SymLinksIfOwnerMatch ? " SymLinksIfOwnerMatch " : string.Empty) + (vHosts.ExecCGI ? " ExecCGI " : string.Empty) + (vHosts.MultiViews ? " MultiViews " : string.Empty));
                p.Inlines.Add(new LineBreak());


                // The extras heading and package rows are skipped when the host has no installed
                // packages. Each package row shows name, version and site path.
                if (vHosts.installedPackages.Count > 0)
                {
                    p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsExtras + ":");
                    p.Inlines.Add(new LineBreak());

                    foreach (var package in vHosts.installedPackages)
                    {
                        p.Inlines.Add(tab + package.packagename + " " + package.version + ":  (" + package.sitepath + ")");
                        p.Inlines.Add(new LineBreak());
                    }
                }
                if (vHosts.VirtualHostServerAliases.Count > 0)
                {
                    // Each alias gets three rows: its name, its local name resolution flag and its
                    // dynamic DNS provider number, which uses the same "-" for 0 rule as the host.
                    foreach (var alias in vHosts.VirtualHostServerAliases)
                    {
                        p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsAlias + ": " + alias.serveralias);
                        p.Inlines.Add(new LineBreak());

                        p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_TabHostsNameResolutionCaption + ": " + ConvertBoolToString(alias.localnameresolution));
                        p.Inlines.Add(new LineBreak());

                        p.Inlines.Add(tab + ZENVOFEN.Properties.Resources.ControlPanel_CaptionDynamicDNS + ": " + (alias.dnsprovider != 0 ? ((int)alias.dnsprovider).ToString() : "-"));
                        p.Inlines.Add(new LineBreak());
                    }
                }
            }
            #endregion

            #region Information

            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(new Bold(new Run(ZENVOFEN.Properties.Resources.ControlPanel_SystemInfo)) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());
            // The system information text is split on '\n' only, so any '\r' at a line end stays
            // in the text. Each piece becomes one indented row.
            var rowValues = SytemInformation.SysInfo().Split('\n');
            foreach (var line in rowValues)
            {
                p.Inlines.Add(tab + line);
                p.Inlines.Add(new LineBreak());
            }
            #endregion
            #region LogInfo


            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(new Bold(new Run("Log info")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add("• Apache error log: " + data.logfilesdir);
            p.Inlines.Add(new LineBreak());

            // Each log read has its own try/catch. A missing or locked log is only written to the
            // application log, and the summary goes on to the next section with an empty body for
            // that log.
            try
            {

                // Reads from the Apache log path with a count of 20 and the system default
                // encoding. The other three logs are read as ASCII.
                string logcontentstemp = FileManager.ReadEndTokens(data.logfilesdir, 20, Encoding.Default);

                p.Inlines.Add(logcontentstemp);
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in opening apache log file:" + data.logfilesdir);
                // The message check runs before the exception details are written as a second log
                // entry.
                if (ex.Message != null)
                {
                    log.Add2Log("E", "Exception:" + ex.Message.ToString());
                }
            }
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(new LineBreak());
            p.Inlines.Add("• MySQL error log: " + data.mysqlerrorloglocation);
            p.Inlines.Add(new LineBreak());

            try
            {

                string logcontentstemp = FileManager.ReadEndTokens(data.mysqlerrorloglocation, 20, Encoding.ASCII);

                p.Inlines.Add(logcontentstemp);
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in opening apache log file:" + data.mysqlerrorloglocation);
                if (ex.Message != null)
                {
                    log.Add2Log("E", "Exception:" + ex.Message.ToString());
                }
            }
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(new LineBreak());
            p.Inlines.Add("• PHP error log: " + data.logfilesPHP);
            p.Inlines.Add(new LineBreak());

            try
            {

                string logcontentstemp = FileManager.ReadEndTokens(data.logfilesPHP, 20, Encoding.ASCII);

                p.Inlines.Add(logcontentstemp);
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in opening apache log file:" + data.logfilesPHP);
                if (ex.Message != null)
                {
                    log.Add2Log("E", "Exception:" + ex.Message.ToString());
                }

            }
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(new LineBreak());
            p.Inlines.Add("• DDNS log: " + data.dnsservicelogfile);
            p.Inlines.Add(new LineBreak());

            try
            {

                string logcontentstemp = FileManager.ReadEndTokens(data.dnsservicelogfile, 20, Encoding.ASCII);

                p.Inlines.Add(logcontentstemp);
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in opening apache log file:" + data.dnsservicelogfile);
                if (ex.Message != null)
                {
                    log.Add2Log("E", "Exception:" + ex.Message.ToString());
                }
            }

            #endregion




            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(new LineBreak());
            p.Inlines.Add(new Bold(new Run("Servers process modules list")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
            p.Inlines.Add(new LineBreak());

            p.Inlines.Add(new LineBreak());


            // tasks
            Task<string>.Factory.StartNew(() =>
            {
                var modulesListStr = new ProcessModules().AttachToProcessAndGetModules();

                return modulesListStr;

            }).ContinueWith(continuation =>
            {
                // Result is read only when the task did not fault. Reading Result of a faulted
                // task would throw an AggregateException inside the continuation.
                if (continuation.Exception == null)
                {
                    p.Inlines.Add(continuation.Result);
                    return;
                }
                log.Add2Log("E", "There was an error in generating modules list in Summary window.");
            }, TaskScheduler.FromCurrentSynchronizationContext())
            .ContinueWith(continuation =>
            {
                NetworkInterfaceIPs = NetworkHelper.GetInterNetworkIPAddress();
                return MAMPCore.Utility.ProcessStartHelper.DoShellExecuteSystemCommandWaitForOutputUIBlocking("netstat", " -a -b -n -o ");
            }).ContinueWith(continuation =>
            {
                // If reading the addresses or running netstat threw, both the adapter section and
                // the connection section are skipped and only an error is logged.
                if (continuation.Exception == null)
                {
                    p.Inlines.Add(new LineBreak());

                    p.Inlines.Add(new LineBreak());
                    p.Inlines.Add(new Bold(new Run("Network Adapter Interfaces")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
                    p.Inlines.Add(new LineBreak());
                    p.Inlines.Add(new LineBreak());
                    var networkIps = new StringBuilder();
                    // Null and empty address strings are dropped. The rest are joined one per line
                    // into a single inline.
                    if (NetworkInterfaceIPs != null)
                    {
                        foreach (var ip in NetworkInterfaceIPs)
                        {
                            if (!string.IsNullOrEmpty(ip))
                            {
                                networkIps.AppendLine(ip);
                            }
                        }
                        p.Inlines.Add(networkIps.ToString());
                    }

                    p.Inlines.Add(new LineBreak());

                    p.Inlines.Add(new LineBreak());
                    p.Inlines.Add(new Bold(new Run("Active Connections List")) { FontSize = largerSize, FontWeight = System.Windows.FontWeights.Bold });
                    p.Inlines.Add(new LineBreak());
                    p.Inlines.Add(new LineBreak());
                    p.Inlines.Add(continuation.Result);
                    return;
                }
                log.Add2Log("E", "There was an error in generating listening process list in Summary window.");
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Treats MessageForSerialBox as a demo expiry when it parses as a date under en-US rules.
        /// On success it overwrites the field with the date's short form in the current culture and
        /// returns true. Any text that does not parse, such as a serial number, returns false and
        /// leaves the field unchanged. Because it rewrites the field, a second call parses its own
        /// output, which can fail when the current culture's date format differs from en-US.
        /// </summary>
        bool IsDemoMode()
        {
            var cultureInfo = new CultureInfo("en-US");
            DateTime demoExpires;
            if (DateTime.TryParse(MessageForSerialBox, cultureInfo, DateTimeStyles.None, out demoExpires))
            {
                MessageForSerialBox = demoExpires.ToShortDateString();
                log.Add2Log("I", "This is demo version.");
                log.Add2Log("I", "Valid until:" + MessageForSerialBox);
                return true;
            }
            log.Add2Log("I", "This is serial version.");
            log.Add2Log("I", "Serial number is present.");
            return false;
        }

        /// <summary>
        /// Closing the window also raises Closing, which writes the close entry to the log.
        /// </summary>
        void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Opens the file for reading and leaves the stream in fStream for the UI continuation. It
        /// returns true only when the stream was opened. A missing file, a null path (File.Exists
        /// returns false for null) or any exception while opening sets fStream to null and returns
        /// false.
        /// </summary>
        private bool LoadTextDocument(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    // FileShare.ReadWrite lets the file open even while another process has it
                    // open for writing, which is the case for log files that are still being
                    // written.
                    fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                   return true;
                }
                else
                {
                    fStream = null;
                    log.Add2Log("E", "Filename for stream in text viewer does not exist: " + fileName);
                }
            }
            catch (Exception ex)
            {
                // Clearing fStream on failure keeps the UI continuation from reading a stream left
                // over from before. The full message chain of the exception and its inner
                // exceptions is logged.
                fStream = null;
                log.Add2Log("E", "Filestream excpetion for filename: " + fileName);
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
            }
            return false;
        }
    }
}
