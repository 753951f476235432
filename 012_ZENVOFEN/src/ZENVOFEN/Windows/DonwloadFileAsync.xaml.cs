/*
 * Downloads a zip archive to a given local path while showing progress, verifies it against an
 * expected hash, unpacks it beside itself, and offers a restart. OnContentRendered starts the
 * async StartDownload with a fresh CancellationTokenSource. DownloadArchiveAsync streams the file
 * through WebClient, while the Closing handler can cancel it through that source. IsDownloadDone
 * is set once the transfer ends either way. CheckFileMd5 hashes the file with openssl dgst -sha256
 * and compares the text after ")= " with the md5 argument. On success UnzipFile extracts into a
 * folder named after the file minus ".zip"; on failure the downloaded file is deleted.
 */
using Infrastructure.Services;
using Logger;
using MAMPCore.Utility;
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for DonwloadFileAsync.xaml
    /// </summary>
    public partial class DonwloadFileAsync : WindowBase
    {
        private string urlFile { get; set; }
        private string filename { get; set; }
        private CancellationTokenSource cts { get; set; }
        private MAMPCore.Utility.ServiceHelper.HandleRequest handlerAfterUnzip;
        private IModel data { get; set; }
        /// <summary>
        /// Becomes true after DownloadArchiveAsync finishes, whether it failed or not, so the
        /// window can then close without the abort prompt.
        /// </summary>
        private bool IsDownloadDone { get; set; }
        private string md5 { get; set; }

        public DonwloadFileAsync(IModel data, string urlFile, string filename, string md5, MAMPCore.Utility.ServiceHelper.HandleRequest handlerAfterUnzip)
        {
            InitializeComponent();
            this.data = data;
            this.urlFile = urlFile;
            this.filename = filename;
            this.IsDownloadDone = false;
            this.handlerAfterUnzip = handlerAfterUnzip;
            this.md5 = md5;
            DataContext = this.data;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Starting here rather than in the constructor means the window is already shown
            // before progress updates arrive.
            cts = new CancellationTokenSource();
            try
            {
                // StartDownload is async void, so this catch sees only exceptions thrown before
                // its first await.
                StartDownload(urlFile, filename, md5, cts);
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in start download.");
                log.Add2Log("E", MAMPCore.Utility.FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Prompts only while a transfer is running; once IsDownloadDone is set or the token is
            // already cancelled, closing proceeds.
            if (cts != null && !cts.IsCancellationRequested && !IsDownloadDone)
            {
                if (MessageBox.Show("Download in progress. Are you sure you want to abort download?", "Abort download", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    log.Add2Log("I", "Download in progress, stopping download.");
                    // Cancellation reaches WebClient.CancelAsync through the registration in
                    // DownloadArchiveAsync. The awaited download then throws and returns false, so
                    // StartDownload deletes the partial file.
                    cts.Cancel();
                }
                else
                {
                    // Cancelling the close keeps the download running.
                    e.Cancel = true;
                }
            }
        }
        public async void StartDownload(string fileUrl, string filename, string md5, CancellationTokenSource cts)
        {
            if (await DownloadArchiveAsync(fileUrl, filename, md5, cts.Token))
            {
                log.Add2Log("I", "Download was ok:" + fileUrl);
                statusLabel.Dispatcher.BeginInvoke(new Action(() => statusLabel.Text = "Copying files..."));
                // Example: C:\tmp\php.zip is unpacked into C:\tmp\php.
                var dirpath = filename.Replace(".zip", string.Empty);
                if (await UnzipFile(filename, dirpath))
                {
                    statusLabel.Dispatcher.BeginInvoke(new Action(() => statusLabel.Text = "PHP version added."));
                    // Only a Yes answer returns early after invoking the handler, which skips
                    // Close. A No answer or a failed unzip falls through to Close.
                    if (MessageBox.Show("For changes to take into effect you need to restart MAMP PRO. Would you like to restart MAMP PRO now?", "Restart MAMP PRO", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (this.handlerAfterUnzip != null)
                        {
                            this.handlerAfterUnzip();
                        }
                        return;
                    }
                }
            }
            else
            {
                log.Add2Log("E", "Error in downloading, aborting process.");
                // Only a failed download or hash check reaches this cleanup; a failed unzip leaves
                // the archive in place.
                if (FileManager.FileExists(filename))
                {
                    log.Add2Log("I", "Removing downloaded file: " + filename);
                    if (!FileManager.DeleteFile(filename))
                    {
                        log.Add2Log("E", "Error in deleting downloaded file: " + filename);
                    }
                }
            }
            this.Close();
        }
        private async Task<bool> UnzipFile(string filenamePHP, string path)
        {
            return await Task.Factory.StartNew(() =>
            {
                if (!FileManager.DoesDirectoryExists(path))
                {
                    // A failure to create the directory is only logged; ZipDecompress is still
                    // attempted and alone decides the result.
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception ex)
                    {
                        log.Add2Log("E", "Error in creating directory.");
                        log.Add2Log("E", MAMPCore.Utility.FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                    }
                }
                try
                {
                    FileManager.ZipDecompress(filenamePHP, path);
                }
                catch (Exception ex)
                {
                    log.Add2Log("E", "Error in unzipping files from php version zip file.");
                    log.Add2Log("E", MAMPCore.Utility.FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                    return false;
                }
                return true;
            });
        }
        private async Task<bool> DownloadArchiveAsync(string fileUrl, string filename, string md5, CancellationToken ct)
        {
            Uri url = new Uri(fileUrl);
            var filenameLocal = filename;

            DownloadProgressChangedEventHandler handler =
                (s, e) =>
                {
                    // Both controls are updated through their Dispatcher. Example: 5,242,880 of
                    // 10,485,760 bytes shows "5.00 MB / 10.00 MB".
                    this.progressBar.Dispatcher.BeginInvoke(new Action(() =>
                    this.progressBar.Value = e.ProgressPercentage));
                    string downloadProgress = string.Format("{0} MB / {1} MB",
                            (e.BytesReceived / 1024d / 1024d).ToString("0.00"),
                            (e.TotalBytesToReceive / 1024d / 1024d).ToString("0.00"));
                    this.statusLabel.Dispatcher.BeginInvoke(new Action(() => this.statusLabel.Text = "Downloading " + downloadProgress + " ..."));
                };
            try
            {
                using (var webClient = new System.Net.WebClient())
                {
                    // Ties the token to the client so that cts.Cancel in the Closing handler
                    // aborts the transfer.
                    ct.Register(webClient.CancelAsync);
                    webClient.DownloadProgressChanged += handler;
                    await webClient.DownloadFileTaskAsync(url, filenameLocal);
                }
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "There was an error in downloading file.");
                log.Add2Log("E", MAMPCore.Utility.FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                // IsDownloadDone is set on every exit path so the Closing handler stops prompting.
                IsDownloadDone = true;
                return false;
            }

            if(!CheckFileMd5(filename, md5))
            {
                log.Add2Log("E", "There was an error in downloaded file md5 checksum.");
                IsDownloadDone = true;
                return false;
            }
            IsDownloadDone = true;
            return true;
        }
        private bool CheckFileMd5(string filename, string md5)
        {
            /*
             run openssl.exe -sha256 [filename]
             */
            var args = " dgst -sha256 \"" + filename + "\"";
            // Runs openssl.exe from bin\apache\bin under the base install path and returns its
            // output text.
            var output = MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(MAMPCore.Settings.Settings.GetBaseMampPath(), "bin\\apache\\bin\\openssl.exe", args);
            if (!string.IsNullOrEmpty(output))
            {
                var md5hash = GetMD5FromProvidedData(output);
                // This is an exact, case-sensitive comparison, so a null from the regex or any
                // difference in case or trailing characters fails the check.
                if (md5hash == md5)
                {
                    return true;
                }
            }
            return false;
        }
        private string GetMD5FromProvidedData(string openssloutput)
        {
            // The lookbehind takes everything after ")= " up to the end of the line; e.g.
            // "X(file.zip)= ab12" yields "ab12". With no match the result is null.
            Match match = Regex.Match(openssloutput, @"(?<=\)= ).*");
            if (match.Success)
            {
                return match.Value;
            }
            return null;

        }
    }
}
