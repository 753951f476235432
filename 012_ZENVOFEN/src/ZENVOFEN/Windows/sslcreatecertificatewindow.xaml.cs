/*
 * Collects certificate subject fields for one virtual host and starts creating a certificate and
 * key named after the host's server name, in a folder the user picks. The click handler checks the
 * country and e-mail, asks before overwriting existing files, then passes the paths and two
 * callbacks to CreateSSLRequestWithV3Data. ResultOk stores the paths on the host, while ResultExc
 * clears the WindowBase SSL paths. Both run their UI work through the dispatcher and hide the wait
 * overlay. The output folder, password and shared paths are held in WindowBase members rather than
 * in this window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZENVOFEN.Properties;
using MAMPCore.Utility;
using System.Windows.Forms;
using MAMPCore.Model;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Button = System.Windows.Controls.Button;
using CommonResources = ZENVOFEN.Properties.Resources;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for SSLCreateCertificateWindow.xaml
    /// </summary>
    public partial class SSLCreateCertificateWindow : WindowBase
    {
        /// <summary>
        /// The host being edited; ResultOk writes the new file paths back to it.
        /// </summary>
        private VirtualHosts host;
        private SSLCreationParameters modelData { get; set; }
        private string certificatepath { get; set; }
        private string keypath { get; set; }

        public SSLCreateCertificateWindow(VirtualHosts host)
        {
            InitializeComponent();
            this.host = host;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // The form binds to a new SSLCreationParameters that is created after rendering rather
            // than in the constructor.
            this.modelData = new SSLCreationParameters();
            this.DataContext = modelData;
        }

       
        private void confirmchange_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait overlay is cleared by the early returns, the catch, ResultOk and ResultExc.
                // Only the return that closes the window leaves it visible.
                this.PleaseWaitLayer.Visibility = Visibility.Visible;

                // An empty country code shows a message and stops creation.
                if (String.IsNullOrEmpty(countrycodetext.Text))
                {
                    MessageBox.Show(CommonResources.ExtrasIntall_addressnotvalid, "Missing parameters", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.PleaseWaitLayer.Visibility = Visibility.Collapsed;
                    return;
                }

                // The e-mail is checked before any folder dialog appears; this failure and the
                // empty country code show the same address-not-valid text.
                if (!EMailHelper.IsEmailAddressValid(emailssltext.Text))
                {
                    MessageBox.Show(CommonResources.ExtrasIntall_addressnotvalid, CommonResources.ExtrasIntall_addressnotvalidTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    this.PleaseWaitLayer.Visibility = Visibility.Collapsed;
                    return;
                }

                // Cancelling the folder dialog throws from OpenFolderBrowser, which reaches the
                // catch below and shows the could-not-create message. The chosen folder gets a
                // trailing separator so file names can be appended directly.
                WindowBase.pathtosslcert = FileManager.FixPathIfNotFinishedWithSlash(OpenFolderBrowser());
                // A new random password is generated on every attempt, before the existing files
                // are checked.
                sslpassword = Conversions.CreateRandomString();
                // The shared certificate and key paths are cleared at the start of each attempt,
                // and this method fills only the window's own certificatepath and keypath.
                WindowBase.pathToSSLCertificate = String.Empty;
                WindowBase.pathToSSLKey = String.Empty;
                string servername = String.Empty;
                if (this.host != null)
                {
                    WindowBase.log.Add2Log("I", "Host server name: " + this.host.servername);
                    servername = this.host.servername;
                }
                else WindowBase.log.Add2Log("E", "Server name is not valid.");

                // Example: folder C:\certs\ and server name dev.local give C:\certs\dev.local.crt
                // and C:\certs\dev.local.key.
                certificatepath = WindowBase.pathtosslcert + host.servername + ".crt";
                keypath = WindowBase.pathtosslcert + host.servername + ".key";

                // Declining to overwrite the certificate hides the overlay and keeps the window
                // open for another try.
                if (FileManager.FileExists(certificatepath))
                {
                    MessageBoxResult messageresult = MessageBox.Show("Certificate file already exists for " + host.servername + " Would you like to overwrite?", "Certificate file", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (messageresult == MessageBoxResult.No)
                    {
                        this.PleaseWaitLayer.Visibility = Visibility.Collapsed;
                        return;
                    }
                }

                if (FileManager.FileExists(keypath))
                {
                    // Declining to overwrite the key closes the whole window instead.
                    MessageBoxResult messageresult = MessageBox.Show("Key file already exists for " + host.servername + " Would you like to overwrite?", "Key file", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (messageresult == MessageBoxResult.No)
                    {
                        this.Close();
                        return;
                    }
                }

                log.Add2Log("I", "Creating SSL request on path:" + WindowBase.pathtosslcert);
                // ResultOk and ResultExc are passed as completion callbacks. Both go through
                // Dispatcher.Invoke, so they work whether they are called on the UI thread or
                // another thread.
                CreateSSLRequestWithV3Data(host,
                        this.countrycodetext.Text,
                        this.statetext.Text,
                        this.cityssltext.Text,
                        this.organisationtext.Text,
                        this.emailssltext.Text,
                        this.host.servername,
                        certificatepath,
                        keypath,
                        ResultOk, ResultExc
                        );

                ssloutdir = WindowBase.pathtosslcert;

            }
            catch (Exception exc)
            {
                exc.Message.ToString();
                // Any exception, including a cancelled folder dialog, resets the shared paths,
                // shows the generic failure and hides the overlay.
                WindowBase.pathToSSLCertificate = String.Empty;
                WindowBase.pathToSSLKey = String.Empty;
                MessageBox.Show(CommonResources.SSLCreate_CouldNotCreate, CommonResources.SSLCreate_CouldNotCreateCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                this.PleaseWaitLayer.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// On the dispatcher, this saves both paths on the host, logs success, hides the overlay
        /// and closes the window.
        /// </summary>
        private void ResultOk()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal,
                     (Action)(() =>
                     {
                         host.certificatefilename = certificatepath;
                         host.certificatekeyfilename = keypath;

                         WindowBase.log.Add2Log("I", "Finished creating certificate ok.");
                         this.PleaseWaitLayer.Visibility = Visibility.Collapsed;
                         Close();
                     }
                 ));
        }

        /// <summary>
        /// Clears the shared paths and hides the overlay on the dispatcher, then shows the failure
        /// message on the calling thread after Invoke returns.
        /// </summary>
        private void ResultExc()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    WindowBase.pathToSSLCertificate = String.Empty;
                    WindowBase.pathToSSLKey = String.Empty;
                    WindowBase.log.Add2Log("E", "Creating certificate failed.");
                    this.PleaseWaitLayer.Visibility = Visibility.Collapsed;
                }
            ));
            MessageBox.Show(CommonResources.SSL_CreateFailed, CommonResources.SSLCreate_WindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
        }


        private void cancelchange_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns the selected folder, or throws with the could-not-create-folder text when the
        /// dialog is cancelled, and the caller relies on that throw to stop.
        /// </summary>
        private string OpenFolderBrowser()
        {
            var dlgfolder = new System.Windows.Forms.FolderBrowserDialog();
            if (dlgfolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dlgfolder.SelectedPath;
            }
            else
            {
                throw new Exception(CommonResources.SSLCreate_CouldNotCreateFolder);
            }
        }
    }
}
