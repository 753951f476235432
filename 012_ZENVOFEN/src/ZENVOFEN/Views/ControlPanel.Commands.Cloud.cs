/*
 * Moves a virtual host's packed data to and from Dropbox for the control panel window. A download
 * first checks which cloud file exists, plain or encrypted, and compares that with the local
 * encryption setting and key. Only then does it run a chain of log-in, prepare, download, extract
 * and import continuations. An upload packs the host on a worker task and hands the archive to an
 * upload call. Both paths build a CloudOperations object wired to callbacks defined here, which
 * marshal progress, messages and metadata onto the UI thread through the Dispatcher, and most
 * outcomes end with CloudLayerChangeState(false).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dropbox.Api;
using Dropbox.Api.Files;
using Infrastructure.Services;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using ZENVOFEN.Utility;
using ZENVOFEN.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Events;

namespace ZENVOFEN.Views {
    public partial class ControlPanel : WindowBase {
        #region RDN
        #region Download
        /// <summary>
        /// Download from cloud
        /// </summary>
        private void DownloadFromCloud(VirtualHosts host, bool saveDesktop = false) {
            // Set by the two existence checks below. Both lambdas capture these locals, so the
            // nested second check can still read the cloudnormal value set by the first.
            bool cloudnormal = false;
            bool cloudencrypted = false;
            // The confirmation is skipped when saveDesktop is true. Answering No returns before
            // the cloud layer is switched on or a cancellation source is created, so nothing has
            // to be reset.
            if (!saveDesktop && MessageBox.Show(Application.Current.MainWindow, "Do you really want to replace hosts data with the data from the cloud?\n\nThis can not be undone!\n\nTo be on the safe side, you should have a current backup or you could do a 'Save to desktop' before loading data from the cloud.", "Restore host from Cloud", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) {
                log.Add2Log("I", "Aborting restoring data from the cloud.");
                return;
            }
            this.SetCloudInitOperations();
            // A fresh cancellation source is stored on the selected host and passed to
            // CloudOperations, so a cancel raised through that host reaches this operation.
            this.data.SelectedVirtualHost.CancelTokenSource = new CancellationTokenSource();
            // Unlike the delete path, this passes SaveMetaData and MessageCloudChanges, so the
            // operation can record file metadata and report cloud changes back to this window.
            CloudOperations dropbox = new CloudOperations(log, data,
                data.SelectedVirtualHost,
                CloudLayerChangeState, CloudLayerSetMessage, PostProgressInit, PostProgressChange, PostMessageHandler, SaveMetaData, this.MessageCloudChanges, this.eventAggregator, null, this.data.SelectedVirtualHost.CancelTokenSource);

            // test if exists and if in future normal or encrypted normal
            dropbox.DoesFileExists("/" + dropbox.GetCloudFileNameNormal(host)).ContinueWith((Task<Metadata> contNormal) => {
                // A failed existence check is logged, a message is shown and the cloud layer is
                // cleared.
                if (contNormal.Status != TaskStatus.RanToCompletion || contNormal.Exception != null) {
                    // do exception
                    log.Add2Log("E", "Error in Dropbox operations.");
                    log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(contNormal.Exception));
                    ShowMainWindowMessageBoxNonBlocking("There was an error in downloading data from cloud. Check your local preferences, dropbox account and try again.", ZENVOFEN.Properties.Resources.ControlPanel_CloudFileEncryptedErrorTitle, MessageBoxImage.Warning);
                    CloudLayerChangeState(false);
                }
                else {
                    // A non-null Metadata result means the plain file exists. A null result means
                    // it was not found, which is not treated as an error.
                    if (contNormal.Exception == null && contNormal.Result != null) {
                        cloudnormal = true;
                    }

                    // The encrypted check is nested inside the first continuation, so both flags
                    // are known before the decision below. These continuations run on the thread
                    // pool, which is why every UI step below goes through the Dispatcher.
                    dropbox.DoesFileExists("/" + dropbox.GetCloudFileNameEncrypted(host)).ContinueWith((Task<Metadata> contx) => {
                        if (contx.Status != TaskStatus.RanToCompletion || contx.Exception != null) {
                            // do exception
                            log.Add2Log("E", "Error in Dropbox operations.");
                            log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(contx.Exception));
                            ShowMainWindowMessageBoxNonBlocking("There was an error in downloading data from cloud. Check your local preferences, dropbox account and try again.", ZENVOFEN.Properties.Resources.ControlPanel_CloudFileEncryptedErrorTitle, MessageBoxImage.Warning);
                            CloudLayerChangeState(false);
                        }
                        else {
                            if (contx.Exception == null && contx.Result != null) {
                                cloudencrypted = true;
                            }

                            // The && operators bind tighter than ||, so this reads: plain file
                            // with encryption off, or encrypted file with encryption on and a
                            // non-empty key. Example: only a plain file exists and encryption is
                            // on; none of the first four branches match, so the catch-all error
                            // message is shown.
                            if (cloudnormal && !this.data.IsCloudEncrypted || cloudencrypted && this.data.IsCloudEncrypted && !String.IsNullOrEmpty(this.data.CloudEncryptionKey)) {
                                #region Cloud update, download
                                // The download chain is built on the UI thread because
                                // DoCloudDownloadAfterChecks calls
                                // TaskScheduler.FromCurrentSynchronizationContext. That call
                                // throws InvalidOperationException on a pool thread, which has no
                                // synchronization context.
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                    try {
                                        this.DoCloudDownloadAfterChecks(dropbox, host, saveDesktop);
                                    }
                                    catch (Exception) {
                                        // If the chain cannot be set up, the host's working and
                                        // progress flags are reset and the layer is switched off,
                                        // so the host does not stay marked as busy.
                                        this.data.SelectedVirtualHost.IsCloudWorking = false;
                                        this.data.SelectedVirtualHost.IsCloudProgress = false;
                                        CloudLayerChangeState(false);
                                    }
                                }));
                                #endregion Cloud update, download
                            }
                            else if (!cloudnormal && !cloudencrypted) {
                                // do message no cloud data
                                log.Add2Log("E", "No data available on the Cloud.");

                                // Neither variant exists. The dialog is modal and owned by this
                                // window, and the layer is switched off only after the user closes
                                // it.
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                    Window msgBoxConfirmation = new MessageBoxIconCloud(true, ZENVOFEN.Properties.Resources.ControlPanel_CloudNoData, string.Empty, ZENVOFEN.Properties.Resources.ControlPanel_CloudNoDataTitle, this.eventAggregator);
                                    msgBoxConfirmation.Owner = this;
                                    msgBoxConfirmation.ShowDialog();

                                    CloudLayerChangeState(false);
                                }));
                            }
                            else if (cloudencrypted && !this.data.IsCloudEncrypted) {
                                // Reached only when the encrypted file exists alone and local
                                // encryption is off. If a plain file also existed, the first
                                // condition would already have matched and downloaded it.
                                log.Add2Log("E", "Data is encrypted in cloud, encryption is not enabled in MAMP.");

                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                    // Shows the same empty-key resources as the next branch,
                                    // although the cause here is that encryption is disabled.
                                    Window msgBoxConfirmation = new MessageBoxIconCloud(true, ZENVOFEN.Properties.Resources.ControlPanel_EmptyEncryptionKey, string.Empty, ZENVOFEN.Properties.Resources.ControlPanel_EmptyEncryptionKeyTitle, this.eventAggregator);
                                    msgBoxConfirmation.Owner = this;
                                    msgBoxConfirmation.ShowDialog();

                                    CloudLayerChangeState(false);
                                }));
                            }
                            else if (cloudencrypted && !cloudnormal && this.data.IsCloudEncrypted && String.IsNullOrEmpty(this.data.CloudEncryptionKey)) {
                                // Example: only the encrypted file exists, encryption is on, and
                                // the key is null or "". The download is refused until a key is
                                // entered.
                                log.Add2Log("E", "Data is encrypted in cloud, encryption is enabled in MAMP but no encryption key provided.");

                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                    Window msgBoxConfirmation = new MessageBoxIconCloud(true, ZENVOFEN.Properties.Resources.ControlPanel_EmptyEncryptionKey, string.Empty, ZENVOFEN.Properties.Resources.ControlPanel_EmptyEncryptionKeyTitle, this.eventAggregator);
                                    msgBoxConfirmation.Owner = this;
                                    msgBoxConfirmation.ShowDialog();

                                    CloudLayerChangeState(false);
                                }));
                            }
                            else {
                                // do message catch all
                                log.Add2Log("E", "There was an error in downloading data from cloud.");
                                // Remaining combinations land here, for example a plain file alone
                                // while encryption is enabled.
                                ShowMainWindowMessageBoxNonBlocking("There was an error in downloading data from cloud. Check your local preferences, dropbox account and try again.", ZENVOFEN.Properties.Resources.ControlPanel_CloudFileEncryptedErrorTitle, MessageBoxImage.Warning);
                                CloudLayerChangeState(false);
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Runs the download as a chain of continuations. Each stage checks the previous task's
        /// Exception, logs it, and rethrows, so a fault passes down the chain as nested
        /// AggregateExceptions until the final stage logs it and switches the layer off. The later
        /// stages take the client, pack folder, file name and metadata from properties on the same
        /// CloudOperations object, not from the previous task's result.
        /// </summary>
        private void DoCloudDownloadAfterChecks(CloudOperations dropbox, VirtualHosts host, bool saveDesktop) {
            // This try only catches errors raised while the chain is being attached. Faults inside
            // the stages are handled by the continuations themselves.
            try {
                dropbox.LogInBeforeDownload().ContinueWith((Task<DropboxClient> contLogIn) => {
                    if (contLogIn.Exception != null) {
                        log.Add2Log("E", "Error in downloading or processing file from cloud.");
                        log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(contLogIn.Exception));
                        // Rethrowing faults this continuation, so the next stage sees the error in
                        // its own Exception and skips its work.
                        throw contLogIn.Exception;
                    }

                    DropboxClient dropboxClient = contLogIn.Result;
                    // Whatever PrepareForDownload returns becomes the Result of this stage. The
                    // next stage looks only at its Exception.
                    return dropbox.PrepareForDownload(host, data.mysqlport, data.mysqlpassword, saveDesktop, dropboxClient);
                }).ContinueWith((Task<bool> contPreDownload) => {
                    if (contPreDownload.Exception != null) {
                        log.Add2Log("E", "Error in downloading or processing file from cloud.");
                        log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(contPreDownload.Exception));
                        throw contPreDownload.Exception;
                    }

                    // Wait blocks this pool thread until the download finishes, so the extract
                    // stage starts only once the file is on disk. A failed download surfaces here
                    // as an AggregateException and faults this stage.
                    dropbox.DownloadFileFromCloudAsync(dropbox.DownloadOperationDropboxClient, host, data.mysqlport, data.mysqlpassword, saveDesktop, dropbox.DownloadOperationHostPackFolder, dropbox.DownloadOperationHostFileName).Wait();
                    // The true here is fixed. The extract stage reads only the Exception of this
                    // task.
                    return true;
                }).ContinueWith((Task<bool> contPostDownload) => {
                    if (contPostDownload.Exception != null) {
                        log.Add2Log("E", "Error in downloading or processing file from cloud.");
                        log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(contPostDownload.Exception));
                        throw contPostDownload.Exception;
                    }

                    // The bool from ExtractAfterDownload becomes contExtract.Result in the import
                    // stage.
                    try {
                        // extract
                        return dropbox.ExtractAfterDownload(host, data.mysqlport, data.mysqlpassword, saveDesktop, dropbox.DownloadOperationDropboxClient, dropbox.DownloadOperationMetadata);
                    }
                    catch (Exception ex) {
                        throw ex;
                    }
                }).ContinueWith((Task<bool> contExtract) => {
                    if (contExtract.Exception != null) {
                        log.Add2Log("E", "Error in Dropbox operations.");
                        log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(contExtract.Exception));
                        // Flatten unwraps the nested AggregateExceptions produced by the rethrows,
                        // so a message starting with "PKZIPError-" is found whichever stage raised
                        // it. Each matching inner exception opens its own dialog.
                        foreach (var ex in contExtract.Exception.Flatten().InnerExceptions) {
                            if (ex.Message != null && ex.Message.StartsWith("PKZIPError-")) {
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                    Window msgBoxConfirmation = new MessageBoxIconCloud(false, ZENVOFEN.Properties.Resources.ControlPanel_OpenLog, string.Empty, ZENVOFEN.Properties.Resources.MAMP_OK, this.eventAggregator);
                                    msgBoxConfirmation.Owner = this;
                                    msgBoxConfirmation.ShowDialog();

                                    CloudLayerChangeState(false);
                                }));
                            }
                        }
                        log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(contExtract.Exception));
                    }


                    // If the extract stage faulted, reading Result here rethrows its exception.
                    // The import is then skipped and the final stage logs the error. A plain false
                    // result is only logged, and the import still runs.
                    if (contExtract.Result == false) {
                        log.Add2Log("E", "Result after extract is false.");
                    }

                    // The import runs on the UI thread, because this continuation is scheduled
                    // with the synchronization context captured when the chain was built.
                    dropbox.ImportDataAfterExtracting(host, dropbox.DownloadOperationMetadata);
                    return;
                }, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith((Task contImport) => {
                    // This final stage always switches the layer off, whether the chain succeeded
                    // or failed.
                    if (contImport.Exception != null) {
                        log.Add2Log("E", "Error in downloading or processing file from cloud.");
                        log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(contImport.Exception));
                    }
                    else {
                        log.Add2Log("I", "File downloaded from cloud.");
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                            // Clearing CloudHostNotified means MessageCloudChanges no longer skips
                            // this host, because that method skips a host only when both notified
                            // and renamed are set.
                            host.CloudHostNotified = false;
                            ShowRemoteAccount();
                        }));
                    }

                    CloudLayerChangeState(false);
                });
            }
            catch (Exception error) {
                // Only synchronous setup errors reach this catch. Asynchronous faults are logged
                // by the chain.
                log.Add2Log("E", "Error in Dropbox operations.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(error));
            }
        }
        #endregion Download

        #region Infrastructure
        /// <summary>
        /// Builds one message that lists the changed host names and marks each listed host on the
        /// UI thread. The message is then shown unless cloud use is off or the user has disabled
        /// it. An empty list returns at once.
        /// </summary>
        private void MessageCloudChanges(List<HostCloudChange> hosts) {
            if (hosts.Count == 0) {
                return;
            }

            StringBuilder sb = new StringBuilder();
            int iNumberChanges = 0;

            sb.AppendLine("MAMP PRO has detected changes on the Cloud for the following hosts:");
            sb.AppendLine("");
            foreach (HostCloudChange hostSingle in hosts) {
                // A host is skipped only when both flags are already set. Example:
                // CloudHostNotified true and CloudNameChange false means the host is listed again.
                if (hostSingle.host.CloudHostNotified && hostSingle.host.CloudNameChange) {
                    continue;
                }

                sb.AppendLine(hostSingle.host.servername);
                // Invoke is synchronous, so the flags are set before the next host is examined.
                // They are set even if the dialog is later suppressed.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    if (hostSingle.change) {
                        hostSingle.host.CloudHostNotified = true;
                    }
                    if (hostSingle.rename) {
                        hostSingle.host.CloudNameChange = true;
                    }
                }));

                iNumberChanges++;
            }

            // If every host was skipped, no dialog is shown.
            if (iNumberChanges == 0) {
                return;
            }
            sb.AppendLine("");
            sb.AppendLine("Please update virtual hosts where changes have been detected.");

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                // The settings are read on the UI thread at display time.
                if (!data.ActivateCloud || data.DisableCloudNewWarning) {
                    return;
                }
                MessageBoxWithCheckBox msgBoxCloudChange = new MessageBoxWithCheckBox(this.data, "Detected changes on the Cloud", sb.ToString(), "Cloud", "Do not show this message again", false, false, true);
                msgBoxCloudChange.Owner = this;
                msgBoxCloudChange.ShowDialog();
                // Only a checked box writes the setting. Leaving it unchecked never turns the
                // warning back on.
                if (msgBoxCloudChange.OptionChecked) {
                    this.data.DisableCloudNewWarning = msgBoxCloudChange.OptionChecked;
                }
            }));
        }

        private bool IsCloudOperationAborted() {
            // Shared abort flag checked by the callbacks below before they persist anything.
            return this.data.CloudCancelOperation;
        }

        /// <summary>
        /// Copies revision, content hash, id and size from the returned file metadata onto the
        /// host. typeOfOperation 0 also stamps the save time and 1 stamps the load time. Any other
        /// value stamps neither but still copies the metadata. Nothing is written when the
        /// operation was aborted.
        /// </summary>
        private void SaveMetaData(VirtualHosts host, Metadata result, int typeOfOperation = 0) {
            if (this.IsCloudOperationAborted()) {
                return;
            }

            if (host != null) {
                log.Add2Log("I", "Saving file meta data.");
                if (typeOfOperation == 0) {
                    host.cloudLastSaveDateTime = DateTime.Now;
                }
                else if (typeOfOperation == 1) {
                    host.cloudLastLoadDateTime = DateTime.Now;
                }
                host.cloudFileRev = result.AsFile.Rev;
                host.ContentHash = result.AsFile.ContentHash;
                host.cloudFileId = result.AsFile.Id;
                // Size is an unsigned 64-bit count, and Convert.ToInt32 throws OverflowException
                // for values above 2,147,483,647 bytes.
                host.cloudFileSizeExt = Convert.ToInt32(result.AsFile.Size);
                log.Add2Log("I", "Save all data, do not restart servers.");
                this.ApplyChangesAndRestartServers(null);
            }
            else {
                log.Add2Log("E", "Host for saving meta data is null.");
            }
        }

        /// <summary>
        /// Function is called after a snapshot restore was done
        /// The meta data of the host were not changed and are the new values,
        /// so only the data has to be saved to the file name
        /// </summary>
        private void SaveAndRestartAfterSnapshotRestore() {
            // Skips saving when the cloud operation was aborted.
            if (this.IsCloudOperationAborted()) {
                return;
            }

            log.Add2Log("I", "Save all data, do not restart servers.");
            this.ApplyChangesAndRestartServers(null);
        }

        private void PostMessageHandler() {
        }

        /// <param name="num">Progressbar Current Value</param>
        /// <param name="host">Current Host Object for UI Binding</param>
        private void PostProgressChange(int num, VirtualHosts host) {
            // Progress is hidden only when the value equals the maximum exactly. Example: with max
            // 100, passing 100 hides the bar, while 99 or 101 leaves it visible.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                if (host != null) {
                    host.CloudProgress = num;
                    if (host.CloudProgressMax == num) {
                        host.IsCloudProgress = false;
                    }
                }
            }));
        }

        /// <param name="num">Progressbar Max Value</param>
        /// <param name="host">Current Host Object for UI Binding</param>
        private void PostProgressInit(int num, VirtualHosts host) {
            // Must run before PostProgressChange for the same host, because the change callback
            // compares against the maximum set here.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                if (host != null) {
                    host.CloudProgressMax = num;
                    host.IsCloudProgress = true;
                }
            }));
        }

        /// <param name="host">Current Host Object for UI Binding</param>
        private void CloudLayerSetMessage(string message, VirtualHosts host) {
            // Unlike the progress callbacks, this has no null check, so host must not be null.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                host.CloudWorkingMessage = message;
            }));
        }

        /// <summary>
        /// Switches the layer on, then deletes the host's cloud file. The file name comes from
        /// GetCloudFileName with the current settings.
        /// </summary>
        private void DeleteHostFileFromCloud(VirtualHosts host) {
            string filename;

            this.CloudLayerChangeState(true);
            // No metadata or change callbacks and no cancellation source are passed, so a delete
            // neither updates host metadata nor reports cloud changes.
            CloudOperations dropbox = new CloudOperations(log, data,
                this.data.SelectedVirtualHost,
                this.CloudLayerChangeState, this.CloudLayerSetMessage, this.PostProgressInit, this.PostProgressChange, this.PostMessageHandler, null, null, this.eventAggregator);
            try {
                filename = dropbox.GetCloudFileName(data, host);
                // The leading slash makes the path relative to the root of the Dropbox app folder.
                dropbox.DeleteFileFromCloud("/" + filename).ContinueWith((Task<bool> cont) => {
                    if (cont.Exception != null) {
                        // catch exceptions
                        log.Add2Log("E", "Error id deleting file from cloud: " + filename);
                        log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(cont.Exception));
                    }
                    else {
                        log.Add2Log("I", "File deleted from cloud: " + filename);
                    }
                    // Runs whether the delete succeeded or failed.
                    CloudLayerChangeState(false);
                });
            }
            catch (Exception error) {
                // Only synchronous errors from building the file name or starting the delete are
                // caught here.
                log.Add2Log("E", "Error in Dropbox operations.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(error));
            }
        }
        #endregion
        #endregion RDN



        #region Upload
        private void TestDropDown_Click(object sender, RoutedEventArgs e) {

        }
        /// <summary>
        /// The layer is switched on before packing. Cloud operations write to a separate file
        /// logger, while this method's own messages go to the main log.
        /// </summary>
        private void UploadToCloud(VirtualHosts host, bool saveDesktop = false) {
            CloudLayerChangeState(true);
            Logger.LoggerToFile cloudLog = new Logger.LoggerToFile(data.CloudLogFile);
            this.data.SelectedVirtualHost.CancelTokenSource = new CancellationTokenSource();
            CloudOperations dropbox = new CloudOperations(cloudLog, data,
                this.data.SelectedVirtualHost,
                CloudLayerChangeState, CloudLayerSetMessage, PostProgressInit, PostProgressChange, PostMessageHandler, SaveMetaData, this.MessageCloudChanges, this.eventAggregator, null, this.data.SelectedVirtualHost.CancelTokenSource);

            this.SetCloudInitOperations();
            // Example: servername "site.test" gives "site.test.zip", or "site.test.encryptedzip"
            // when cloud encryption is enabled.
            string filename = host.servername + ".zip";
            if (this.data.IsCloudEncrypted) {
                filename = host.servername + ".encryptedzip";
            }

            // Packing runs on the thread pool and returns the archive path. UploadToCloud must be
            // called on the UI thread, because FromCurrentSynchronizationContext below needs a
            // current synchronization context.
            Task.Factory.StartNew((() => {
                return dropbox.PackFolder(host, this.data.mysqlport, this.data.mysqlpassword, this.data.IsCloudEncrypted, saveDesktop);
            })).ContinueWith((Task<string> cont) => {
                // A packing failure resets the host's working and progress flags, switches the
                // layer off and tells the user.
                if (cont.Exception != null) {
                    log.Add2Log("E", "Exception in cloud pack working: " + FileManager.GetAllMessagesFromExceptionAndInnerException(cont.Exception));
                    data.SelectedVirtualHost.IsCloudWorking = false;
                    data.SelectedVirtualHost.IsCloudProgress = false;
                    CloudLayerChangeState(false);
                    ShowMainWindowMessageBoxNonBlocking(

                        $"MAMP PRO upload to cloud was aborted. Please check log for more details.",
                        "Cloud upload",
                        MessageBoxImage.Warning);
                }
                else {
                    // With saveDesktop set, nothing is uploaded here. PackFolder has already
                    // received the same flag.
                    if (saveDesktop) {
                        log.Add2Log("I", "Saved on desktop.");
                    }
                    else {
                        if (cont.Exception != null) {
                            log.Add2Log("E", "Error in Dropbox operations");
                        }
                        else if (cont.Result == null) {
                            // With a null archive path, the failure is only logged and no upload
                            // starts.
                            log.Add2Log("E", "Error in Dropbox operations, filepath is null");
                        }
                        else {
                            string filepath = cont.Result;

                            if (saveDesktop) {
                                FileManager.CopyFile(filepath, Settings.GetCurrentUserDesktopFolder(), true);
                                log.Add2Log("I", "Saved on desktop.");
                            }
                            else {
                                // Any exception thrown inside this continuation faults only its
                                // own task, and nothing awaits that task. So the upload error is
                                // logged here, and saveTask below never sees it.
                                dropbox.LogAndSave(filename, filepath, host.servername).ContinueWith((Task<bool> contAw) => {
                                    // A cancelled task counts as a failure as well as a faulted
                                    // one. The layer is switched off before logging.
                                    if (contAw.Exception != null || contAw.Status == TaskStatus.Canceled || contAw.Status == TaskStatus.Faulted) {
                                        this.CloudLayerChangeState(false);
                                        log.Add2Log("E", "Error in PreUpload Dropbox operation");
                                        log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(contAw.Exception));
                                        if (contAw.Exception != null) {
                                            throw contAw.Exception;
                                        }
                                        throw new Exception("Upload operation has not completed.");
                                    }
                                });
                            }
                        }
                    }
                }
                // The chain result is always false. saveTask checks only for a fault, never for this
                // value.
                return false;
            }, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith((Task<bool> saveTask) => {
                // saveTask faults only when the pack-result continuation itself throws.
                if (saveTask.Exception != null) { 
                    this.CloudLayerChangeState(false);
                    log.Add2Log("E", "Error in packing, preUpload section afterdpl Dropbox operation");
                    log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(saveTask.Exception));
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void ShowMainWindowMessageBoxNonBlocking(string message, string title, MessageBoxImage imageType) {
            // Invoke waits for the delegate, and MessageBox.Show returns only when the box is
            // closed. The calling thread, including a worker thread, therefore waits until the
            // user dismisses it.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                MessageBox.Show(Application.Current.MainWindow,
                        message,
                        title,
                        MessageBoxButton.OK,
                        imageType);
            }));
        }

        /// <summary>
        /// Test code for POC
        /// </summary>
        private void TestCode_Click(object sender, RoutedEventArgs e) {
            throw new Exception("Not this way!");
        }

        private void TestJsonSave() {
            string json = FileManager.LoadTextFromFile("d:\\dataPHPversions.json");
            this.data.PHPRepository = JsonConvert.DeserializeObject<ObservableCollection<PHPVersionRepository>>(json);

            json = JsonConvert.SerializeObject(this.data.PHPRepository, Newtonsoft.Json.Formatting.Indented);

            FileManager.SaveTextToFile("d:\\dataPHPversions.json", json);
        }

        /// <summary>
        /// Steps serverstate of the first seven ActiveServers entries through 0, 1, 2 and back to
        /// 0. Example: 2 becomes 0. Any other value is left unchanged. The list must hold at least
        /// seven entries, or indexing throws ArgumentOutOfRangeException.
        /// </summary>
        private void ChangeButtonValue() {
            if (this.data.ActiveServers[0].serverstate == 0) {
                this.data.ActiveServers[0].serverstate = 1;
            }
            else if (this.data.ActiveServers[0].serverstate == 1) {
                this.data.ActiveServers[0].serverstate = 2;
            }
            else if (this.data.ActiveServers[0].serverstate == 2) {
                this.data.ActiveServers[0].serverstate = 0;
            }

            if (this.data.ActiveServers[1].serverstate == 0) {
                this.data.ActiveServers[1].serverstate = 1;
            }
            else if (this.data.ActiveServers[1].serverstate == 1) {
                this.data.ActiveServers[1].serverstate = 2;
            }
            else if (this.data.ActiveServers[1].serverstate == 2) {
                this.data.ActiveServers[1].serverstate = 0;
            }

            if (this.data.ActiveServers[2].serverstate == 0) {
                this.data.ActiveServers[2].serverstate = 1;
            }
            else if (this.data.ActiveServers[2].serverstate == 1) {
                this.data.ActiveServers[2].serverstate = 2;
            }
            else if (this.data.ActiveServers[2].serverstate == 2) {
                this.data.ActiveServers[2].serverstate = 0;
            }

            if (this.data.ActiveServers[3].serverstate == 0) {
                this.data.ActiveServers[3].serverstate = 1;
            }
            else if (this.data.ActiveServers[3].serverstate == 1) {
                this.data.ActiveServers[3].serverstate = 2;
            }
            else if (this.data.ActiveServers[3].serverstate == 2) {
                this.data.ActiveServers[3].serverstate = 0;
            }

            if (this.data.ActiveServers[4].serverstate == 0) {
                this.data.ActiveServers[4].serverstate = 1;
            }
            else if (this.data.ActiveServers[4].serverstate == 1) {
                this.data.ActiveServers[4].serverstate = 2;
            }
            else if (this.data.ActiveServers[4].serverstate == 2) {
                this.data.ActiveServers[4].serverstate = 0;
            }

            if (this.data.ActiveServers[5].serverstate == 0) {
                this.data.ActiveServers[5].serverstate = 1;
            }
            else if (this.data.ActiveServers[5].serverstate == 1) {
                this.data.ActiveServers[5].serverstate = 2;
            }
            else if (this.data.ActiveServers[5].serverstate == 2) {
                this.data.ActiveServers[5].serverstate = 0;
            }

            if (this.data.ActiveServers[6].serverstate == 0) {
                this.data.ActiveServers[6].serverstate = 1;
            }
            else if (this.data.ActiveServers[6].serverstate == 1) {
                this.data.ActiveServers[6].serverstate = 2;
            }
            else if (this.data.ActiveServers[6].serverstate == 2) {
                this.data.ActiveServers[6].serverstate = 0;
            }
        }

        private void StartServiceTest() {
            try {
                // Starts the service named by the constant. A failure is logged and not rethrown.
                ServiceHelper.ServiceRun(MAMPCore.Constants.servicenamenginx, null);
            }
            catch (Exception error) {
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(error));
            }
        }

        #endregion Upload
    }
}
