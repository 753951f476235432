using CloudProviders.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CloudProviders
{
    /// <summary>
    /// What every provider's download session shares: its state, its events and cancelling. A
    /// provider writes only Transfer, which reports the bytes done through the progress callback.
    /// </summary>
    public abstract class CloudDownloadSession : IMAMPDownloadSession
    {
        public event CloudProviderDownloadStartedHandler OnDownloadStarted;
        public event CloudProviderDownloadCompletedHandler OnDownloadCompleted;
        public event CloudProviderDownloadCancelledHandler OnDownloadCancelled;
        public event CloudProviderDownloadProgressUpdatedHandler OnDownloadProgressed;
        public event CloudProviderDownloadErrorHandler OnDownloadFailed;

        private CancellationTokenSource cancel;

        protected CloudDownloadSession(IMAMPCloudProvider provider) { Provider = provider; }

        public Guid SessionID { get; } = Guid.NewGuid();
        public IMAMPCloudProvider Provider { get; }
        public bool IsDownloading { get; private set; }
        public double DownloadProgress { get; private set; }

        /// <summary>
        /// Transfer reports a percentage from 0 to 100. The base class sets 100 itself once
        /// Transfer returns.
        /// </summary>
        protected abstract Task Transfer(string remoteFile, Stream target, Action<double> progress, CancellationToken token);

        /// <summary>
        /// A destination ending in a slash, or an existing folder, gets the remote file's name.
        /// </summary>
        public Task<bool> Download(string remoteOrigin, string localDestionation)
        {
            // Returns false without starting anything while a download is running or when no
            // destination is given; each session runs one transfer at a time.
            if (IsDownloading || string.IsNullOrEmpty(localDestionation)) return Task.FromResult(false);
            string remote = remoteOrigin.FormatRemotePath();
            string local = localDestionation;
            // Example: destination "dl/" with remote "/backup/site.zip" becomes "dl/site.zip".
            if (local.EndsWith("\\") || local.EndsWith("/")) local += remote.GetRemoteFilename();
            else if (Directory.Exists(local)) local = Path.Combine(local, remote.GetRemoteFilename());

            // The flag is set before Task.Run, so a second call made right after this one already
            // sees IsDownloading.
            IsDownloading = true;
            DownloadProgress = 0;
            cancel = new CancellationTokenSource();
            var token = cancel.Token;
            // The work is not awaited. The true returned below means "started", and the outcome
            // arrives only through the events.
            Task.Run(async () =>
            {
                try
                {
                    OnDownloadStarted?.Invoke(this, remote, local);
                    using (var target = File.Create(local))
                        await Transfer(remote, target, p => { DownloadProgress = p; OnDownloadProgressed?.Invoke(this, p); }, token);
                    DownloadProgress = 100;
                    OnDownloadCompleted?.Invoke(this, local);
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e);
                    // The partial file is removed on both failure and cancel. A failed delete is
                    // ignored so that the matching event still fires.
                    try { File.Delete(local); } catch { }
                    if (e is OperationCanceledException) OnDownloadCancelled?.Invoke(this);
                    else OnDownloadFailed?.Invoke(this, e);
                }
                finally { IsDownloading = false; }
            });
            return Task.FromResult(true);
        }

        public Task CancelDownload()
        {
            // Before the first Download, cancel is null and this does nothing. Cancelling surfaces
            // as OperationCanceledException, which raises OnDownloadCancelled.
            cancel?.Cancel();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The upload counterpart of CloudDownloadSession.
    /// </summary>
    public abstract class CloudUploadSession : IMAMPUploadSession
    {
        public event CloudProviderUploadStartedHandler OnUploadStarted;
        public event CloudProviderUploadCompletedHandler OnUploadCompleted;
        public event CloudProviderUploadCancelledHandler OnUploadCancelled;
        public event CloudProviderUploadProgressUpdatedHandler OnUploadProgressed;
        public event CloudProviderUploadErrorHandler OnUploadFailed;

        private CancellationTokenSource cancel;

        protected CloudUploadSession(IMAMPCloudProvider provider) { Provider = provider; }

        public Guid SessionID { get; } = Guid.NewGuid();
        public IMAMPCloudProvider Provider { get; }
        public bool IsUploading { get; private set; }
        public double UploadProgress { get; private set; }

        protected abstract Task Transfer(Stream source, string remoteFile, Action<double> progress, CancellationToken token);

        /// <summary>
        /// The remote name is the local file's name; the local path may use either slash.
        /// </summary>
        public Task<bool> Upload(string localOrigin, string remoteDestination)
        {
            // Only an existing local file can be uploaded; otherwise nothing starts and the result
            // is false.
            if (IsUploading || !File.Exists(localOrigin)) return Task.FromResult(false);
            // Both slash kinds are mapped to the platform separator so GetFileName works on paths
            // written for either system; "C:\a\b.zip" gives "b.zip".
            string name = Path.GetFileName(localOrigin.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
            // remoteDestination names a folder and the file name is appended to it: "/backup"
            // gives "/backup/b.zip".
            string remote = remoteDestination.FormatRemotePath() + "/" + name;

            IsUploading = true;
            UploadProgress = 0;
            cancel = new CancellationTokenSource();
            var token = cancel.Token;
            Task.Run(async () =>
            {
                try
                {
                    OnUploadStarted?.Invoke(this, localOrigin, remote);
                    using (var source = File.OpenRead(localOrigin))
                        await Transfer(source, remote, p => { UploadProgress = p; OnUploadProgressed?.Invoke(this, p); }, token);
                    UploadProgress = 100;
                    OnUploadCompleted?.Invoke(this, remote);
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e);
                    if (e is OperationCanceledException) OnUploadCancelled?.Invoke(this);
                    else OnUploadFailed?.Invoke(this, e);
                }
                finally { IsUploading = false; }
            });
            return Task.FromResult(true);
        }

        public Task CancelUpload()
        {
            cancel?.Cancel();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Lists the remote folder (with subfolders) every interval through the provider and reports
    /// the files that are new or whose hash or size changed since the poll before.
    /// </summary>
    public class ChangePollingSession : IMAMPChangePollingSession
    {
        public event CloudProviderChangesHandler OnChanges;

        private CancellationTokenSource cancel;

        public ChangePollingSession(IMAMPCloudProvider provider) { Provider = provider; }

        public Guid SessionID { get; } = Guid.NewGuid();
        public IMAMPCloudProvider Provider { get; }
        public bool IsPolling { get; private set; }

        public Task<bool> StartPolling(string remoteDirectory, TimeSpan interval)
        {
            // Each session runs at most one poll loop.
            if (IsPolling) return Task.FromResult(false);
            IsPolling = true;
            cancel = new CancellationTokenSource();
            var token = cancel.Token;
            Task.Run(async () =>
            {
                // The first listing is only a baseline and reports nothing; known stays null until
                // it is taken.
                Dictionary<string, string> known = null;
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        var files = await Provider.ListFiles(remoteDirectory, true);
                        // A file counts as changed when either the hash or the size differs, for
                        // example "abc|1024".
                        var now = files.ToDictionary(f => f.Path, f => f.FileHash + "|" + f.Size);
                        if (known != null)
                        {
                            // Only files in the current listing are examined, so removals never
                            // appear in changed.
                            var changed = files.Where(f => !known.TryGetValue(f.Path, out string old) || old != now[f.Path]).ToList();
                            if (changed.Count > 0) OnChanges?.Invoke(this, changed);
                        }
                        known = now;
                        // The delay watches the token, so StopPolling ends the wait at once. The
                        // resulting OperationCanceledException is caught below and ends the loop.
                        await Task.Delay(interval, token);
                    }
                }
                catch (OperationCanceledException) { }
                finally { IsPolling = false; }
            });
            return Task.FromResult(true);
        }

        public Task StopPolling()
        {
            cancel?.Cancel();
            return Task.CompletedTask;
        }
    }
}
