using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Infrastructure.Services;
using Logger;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Utility;
using Prism.Events;
using Settings = MAMPCore.Settings.Settings;

namespace ZENVOFEN.Utility
{
    /// <summary>
    /// Snapshots of a host: its document root and databases packed as the cloud packs them, kept
    /// in the current user's snapshot folder under the host's name, and restored from there. The
    /// work runs on a worker task; the close handler runs when it ends, with the snapshot's path
    /// or an empty text.
    /// </summary>
    public class SnapshotOperations
    {
        private readonly ILogger log;
        private readonly IModel data;
        private readonly NetworkHelper.HandleCloudLayerChangeState layerChangeState;
        private readonly NetworkHelper.HandleCloudLayerSetMessage layerSetMessage;
        private readonly NetworkHelper.HandleCloudProgress progressInit;
        private readonly NetworkHelper.HandleCloudProgress progressChange;
        private readonly NetworkHelper.HandleRequest afterRestore;
        private readonly IEventAggregator eventAggregator;
        private readonly CancellationTokenSource cancelTokenSource;
        private readonly NetworkHelper.HandleRequestInHostString close;

        public SnapshotOperations(ILogger log, IModel data, VirtualHosts host,
            NetworkHelper.HandleCloudLayerChangeState layerChangeState, NetworkHelper.HandleCloudLayerSetMessage layerSetMessage,
            NetworkHelper.HandleCloudProgress progressInit, NetworkHelper.HandleCloudProgress progressChange,
            NetworkHelper.HandleRequest afterRestore, IEventAggregator eventAggregator, CancellationTokenSource cancelTokenSource,
            NetworkHelper.HandleRequestInHostString close)
        {
            this.log = log;
            this.data = data;
            this.layerChangeState = layerChangeState;
            this.layerSetMessage = layerSetMessage;
            this.progressInit = progressInit;
            this.progressChange = progressChange;
            this.afterRestore = afterRestore;
            this.eventAggregator = eventAggregator;
            this.cancelTokenSource = cancelTokenSource;
            this.close = close;
        }

        /// <summary>
        /// The user folder is joined without a separator, so it has to end with one. The result
        /// ends with a backslash, and callers append file names straight to it.
        /// </summary>
        public static string GetSnapshotFolder(VirtualHosts host)
        {
            return Settings.GetCurrentUserSnapshotFolder() + host.servername + "\\";
        }

        /// <summary>
        /// Packs the host into a new snapshot, named after the host and the time it was made.
        /// </summary>
        public Task PackFolder(VirtualHosts host, int mysqlport, string mysqlpassword, bool encrypted)
        {
            // Everything below runs on a worker task. The returned task completes even on failure,
            // because exceptions are caught and only logged.
            return Task.Factory.StartNew(() =>
            {
                string snapshot = string.Empty;
                try
                {
                    // The layer is shown before any work, and the finally always hides it again.
                    layerChangeState?.Invoke(true);
                    var packer = new CloudOperations(log, data, host, layerChangeState, layerSetMessage, progressInit, progressChange, null, null, null, eventAggregator, null, cancelTokenSource);
                    string archive = packer.PackFolder(host, mysqlport, mysqlpassword, encrypted);
                    // A host's snapshots share one folder named after the host, and this folder is
                    // created on first use.
                    string folder = GetSnapshotFolder(host);
                    FileManager.CheckAndCreateDirectory(folder, false, log);
                    // The name keeps the archive's extension and adds the local time to the
                    // second. Host dev.local and a .zip archive give dev.local_yyyyMMdd_HHmmss.zip
                    // with the time filled in. Two snapshots of one host within a second get the
                    // same name, and File.Move then throws into the catch.
                    snapshot = folder + host.servername + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(archive);
                    File.Move(archive, snapshot);
                    log.Add2Log("I", "Snapshot of " + host.servername + " made: " + snapshot);
                }
                catch (Exception e)
                {
                    log.Add2Log("E", "Snapshot of " + host.servername + " failed.");
                    log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
                    // Cleared again because a failing move happens after the name was set, and the
                    // close handler must then get an empty text.
                    snapshot = string.Empty;
                }
                finally
                {
                    layerChangeState?.Invoke(false);
                    // Called on every outcome, after the layer is hidden: with the snapshot's path
                    // on success, empty otherwise.
                    close?.Invoke(host, snapshot);
                }
            });
        }

        /// <summary>
        /// Replaces the host's document root and databases with those of the snapshot, then runs
        /// the after-restore handler on the UI thread (it saves the settings).
        /// </summary>
        public Task UnpackSnapshot(VirtualHosts host, string file, int mysqlport, string mysqlpassword)
        {
            return Task.Factory.StartNew(() =>
            {
                // A per-host scratch folder, deleted in the finally whatever the outcome.
                string extract = Settings.GetCurrentUserCloudPackDocumentRootFolder() + host.servername + "\\snapshot\\";
                bool restored = false;
                try
                {
                    layerChangeState?.Invoke(true);
                    layerSetMessage?.Invoke("Unpacking snapshot ...", host);
                    FileManager.CheckAndCreateDirectory(extract, true, log);
                    using (ZipArchive zip = ZipFile.OpenRead(file))
                    {
                        // Entries with an empty Name are directory entries; folders come from the
                        // files' own paths instead.
                        foreach (ZipArchiveEntry entry in zip.Entries.Where(x => x.Name != string.Empty))
                        {
                            // Cancelling ends in the catch like any failure, so it is logged as a
                            // failed restore and the scratch folder is removed.
                            cancelTokenSource?.Token.ThrowIfCancellationRequested();
                            string target = extract + entry.FullName;
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            entry.ExtractToFile(target, true);
                        }
                    }

                    string documentRoot = extract + "documentroot\\";
                    // The root is emptied even when the snapshot holds no documentroot folder; the
                    // host is then left with an empty root. Files are replaced before the
                    // databases, and a failing import does not bring the old files back.
                    FileManager.DeleteAllFilesAndFoldersInDirectory(host.documentroot);
                    if (Directory.Exists(documentRoot))
                    {
                        FileManager.CopyAllFilesFromSourceToDestination(documentRoot, host.documentroot);
                    }

                    string databases = extract + Constants.CloudDatabasesFile;
                    // A snapshot without the databases file restores only files. An import that
                    // returns false is turned into an exception, so it is logged and reported like
                    // any other failure.
                    if (File.Exists(databases) && !new MySQLDBOperations(mysqlport, Conversions.basicconverttodec(mysqlpassword)).ImportMySQLDumpDatabases(databases))
                    {
                        throw new Exception("The databases of the snapshot could not be imported.");
                    }
                    log.Add2Log("I", "Snapshot " + file + " restored to " + host.servername);
                    restored = true;
                }
                catch (Exception e)
                {
                    log.Add2Log("E", "Restoring snapshot " + file + " failed.");
                    log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
                }
                finally
                {
                    FileManager.DeleteDirectory(extract);
                    layerChangeState?.Invoke(false);
                    // On success the close handler gets the snapshot file's path, not the host's.
                    close?.Invoke(host, restored ? file : string.Empty);
                }

                // The settings are saved on the UI thread, which owns the bound model.
                if (restored && afterRestore != null)
                {
                    // Runs only after a successful restore, after close. Invoke blocks this worker
                    // until the handler has finished on the UI thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => afterRestore());
                }
            });
        }
    }
}
