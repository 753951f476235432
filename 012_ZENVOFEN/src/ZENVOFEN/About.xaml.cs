/*
 * Fills an About window, once its content has rendered, with version, build, beta and 64-bit
 * markers, plus either a demo expiry date or a serial number taken from the MessageForSerialBox
 * text. The button closes the window unless T and V are held. In that case it shows debug text
 * produced by the delegate passed to the constructor. Hyperlinks are opened through
 * OpenDocumentOnSystemExt.
 */
using MAMPCore.Settings;
using MAMPCore.Utility;
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using static MAMPCore.Utility.NetworkHelper;

namespace ZENVOFEN
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : WindowBase
    {
        /// <summary>
        /// Supplies the debug text; it may be null, and then the debug box shows only its heading.
        /// </summary>
        HandleCompareString funcCompare { get; set; } 
        
        /// <summary>
        /// Just for testing kellerman softward
        /// </summary>
        public About(HandleCompareString funcCompare)
        {
            InitializeComponent();
            this.funcCompare = funcCompare; 
        }

        /// <summary>
        /// Runs after the content has rendered, so the controls created by InitializeComponent
        /// exist before they are filled.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            log.Add2Log("I", "Cheking version number.");
            this.lblVersion.Content = FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());
            this.betaVersion.Content = Settings.GetPROBetaVersionWithCaption();
            DateTime dt;

            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");

            // Text that parses as an en-US date counts as a demo expiry, and anything else is
            // treated as a serial number.
            if (DateTime.TryParse(MessageForSerialBox, ci, System.Globalization.DateTimeStyles.None, out dt))
            {
                // The expiry text is overwritten with its short date form in the current culture,
                // and that form is what the number field later shows.
                MessageForSerialBox = dt.ToShortDateString();
                tbRegType.Text = ZENVOFEN.Properties.Resources.Splash_DemoActivUntil; ;
                log.Add2Log("I", "This is demo version.");
                log.Add2Log("I", "Valid until:" + MessageForSerialBox);
            }
            else
            {
                log.Add2Log("I", "This is serial version.");
                log.Add2Log("I", "Serial number:" + MessageForSerialBox);
            }

            // When a beta caption exists, the serial or expiry text is cleared instead of being
            // shown beside it.
            if (!string.IsNullOrEmpty(Settings.GetPROBetaVersionWithCaption()))
            {
                this.appsnumber.Text = "";
            }
            else
                this.appsnumber.Text = MessageForSerialBox;
            buildNumber.Text = FileManager.GetMAMPBuildVersion(Assembly.GetExecutingAssembly());

            if (Settings.IsThis64BitBinariesDistro())
            {
                this.lblX64Caption.Visibility = Visibility.Visible;
            }
            else
                this.lblX64Caption.Visibility = Visibility.Collapsed;

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Holding T and V while clicking shows debug information instead of closing the
            // window.
            if (Keyboard.IsKeyDown(Key.T) && Keyboard.IsKeyDown(Key.V))
            {
                var sbx = new StringBuilder();
                sbx.AppendLine("Debug Information");
                // Debug output needs at least one matching assembly in the base folder; otherwise
                // only an error is logged and the window stays open.
                if (FileManager.GetAllFileNamesFromDirectoryWithFileMask(
                    Settings.GetBaseMAMPPROFolder(), "KellermanSoftware.Compare-*.dll")
                    .Where(x => x.StartsWith("KellermanSoftware.Compare-")).ToList().Count > 0)
                {
                    // If the delegate throws, the exception and its inner messages are logged and
                    // no message box appears.
                    try
                    {
                        if (funcCompare != null)
                            sbx.AppendLine(funcCompare.Invoke());
                        MessageBox.Show(sbx.ToString(), "Debug information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        log.Add2Log("E", "Compare object exception:" + FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                    }
                }
                else
                {
                    log.Add2Log("E", "Compare object is not available upon request.");
                }
            }
            else
                Close();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            OpenDocumentOnSystemExt(e.Uri.ToString());
        }
    }
}
