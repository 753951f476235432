/*
 * Fills the About window's labels once it has rendered: file and build versions, a beta caption,
 * registration text, and whether the Apache executable is 64-bit. MessageForSerialBox is shown as
 * a demo expiry date if it parses as one, and as a serial number otherwise.
 */
#region

using System;
using System.Windows;
using System.Windows.Navigation;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Settings;
using MAMPCore.Utility;

#endregion

namespace MAMPPRO
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : WindowBase
    {
        public About()
        {
            InitializeComponent();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            ct.Add2Log("I", "Cheking version number.");
            lblVersion.Content = FileManager.GetMAMPFileVersion(System.Reflection.Assembly.GetExecutingAssembly());
            betaVersion.Content = MAMPCore.Settings.Settings.GetPROBetaVersionWithCaption();
            DateTime dateTimeValidUntil;

            // A fixed en-US culture makes parsing independent of the user's regional date order.
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US");

            // A value that parses as a date is treated as the demo's end date. It is rewritten in
            // the current culture's short date form, and tbRegType gets the demo caption. Any
            // other value is shown unchanged, and tbRegType keeps its text.
            if (DateTime.TryParse(MessageForSerialBox, provider, System.Globalization.DateTimeStyles.None, out dateTimeValidUntil)) {
                MessageForSerialBox = dateTimeValidUntil.ToShortDateString();
                tbRegType.Text = MAMPPRO.Properties.Resources.Splash_DemoActivUntil;
                ct.Add2Log("I", "This is demo version.");
                ct.Add2Log("I", "Valid until:"+ MessageForSerialBox);
            } else {
                ct.Add2Log("I", "This is full version.");
                ct.Add2Log("I", "Serial number:" + MessageForSerialBox);
            }
            appsnumber.Text = MessageForSerialBox;
            buildNumber.Text = FileManager.GetMAMPBuildVersion(System.Reflection.Assembly.GetExecutingAssembly());


            // The Apache path is the base path plus a constant suffix. Its bitness decides whether
            // the x64 caption is visible or collapsed.
            String mampApachePath = MAMPCore.Settings.Settings.GetBaseMampPath() + Constants.ApacheExePath;

            bool is64bit =  SytemInformation.CheckIfExeIs64bit(mampApachePath);
            if (is64bit)
            {
                lblX64Caption.Visibility = Visibility.Visible;
            }
            else
            {
                lblX64Caption.Visibility = Visibility.Collapsed;
            }


        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's URI is passed as a string to OpenDocumentOnSystem.
            OpenDocumentOnSystem(e.Uri.ToString());
        }
    }
}
