using CloudProviders.Interfaces;
using CloudProviders.Translations.Errors;
using Dropbox.Api;
using Dropbox.Api.Files;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace CloudProviders.Dropbox
{
    /// <summary>
    /// Settings that Auth reads when the provider is Dropbox.
    /// </summary>
    public class DropboxProviderConfig : IMAMPCloudProviderConfig
    {
        /// <summary>
        /// The app key from the Dropbox app console.
        /// </summary>
        public string AppKey { get; set; }
        /// <summary>
        /// The address the sign-in page sends the browser back to; the provider listens on it.
        /// </summary>
        public string RedirectUrl { get; set; } = "http://127.0.0.1:4442/";
    }

    /// <summary>
    /// Holds one DropboxClient after sign-in; while it is null, calls count as signed out.
    /// </summary>
    public class DropboxProvider : IMAMPCloudProvider
    {
        public event CloudProviderAuthHandler OnAuthStarted;
        public event CloudProviderAuthHandler OnAuthCompleted;
        public event CloudProviderAuthErrorHandler OnAuthFailed;
        public event CloudProviderAuthCancelHandler OnAuthCancelled;
        public event CloudProviderDisconnectHandler OnDisconnected;

        private DropboxClient client = null;

        public CloudProvider Type => CloudProvider.Dropbox;
        public IMAMPCloudProviderConfig Config { get; set; }
        public List<IMAMPUploadSession> UploadSessions { get; } = new List<IMAMPUploadSession>();
        public List<IMAMPDownloadSession> DownloadSessions { get; } = new List<IMAMPDownloadSession>();
        public List<IMAMPChangePollingSession> PollingSessions { get; } = new List<IMAMPChangePollingSession>();
        /// <summary>
        /// When true, Call signs in again on a missing client or an AuthException, which opens the
        /// browser again.
        /// </summary>
        public bool AuthOnError { get; set; } = false;

        /// <summary>
        /// Opens the sign-in page in the browser and waits up to 3 minutes for it to send the
        /// browser back to the redirect address with a code, which is traded for a token.
        /// </summary>
        public async Task<bool> Auth()
        {
            OnAuthStarted?.Invoke(this);
            try
            {
                // A config of the wrong type is reported through OnAuthFailed, not as a cancel.
                if (!(Config is DropboxProviderConfig config)) throw new CloudAuthException("Invalid Configuration. Dropbox does only accept a DropboxProviderConfig.");
                if (string.IsNullOrEmpty(config.AppKey)) throw new ArgumentNullException("The AppKey has to be defined to use the Dropbox Provider.");

                // A random state value travels through the sign-in page; the code is accepted only
                // when the same state comes back.
                string state = Guid.NewGuid().ToString("N");
                string code = null;
                using (HttpListener listener = new HttpListener())
                {
                    listener.Prefixes.Add(config.RedirectUrl);
                    listener.Start();

                    Uri authorizeUri = DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Code, config.AppKey, config.RedirectUrl, state);
                    // If the browser fails to open, the error is only logged; the 3-minute wait
                    // below still runs.
                    try { Process.Start(new ProcessStartInfo(authorizeUri.ToString()) { UseShellExecute = true }); }
                    catch (Exception e) { Debug.WriteLine(e); }

                    var contextTask = listener.GetContextAsync();
                    // On timeout the exception leaves the using block, which disposes the listener
                    // and ends the pending GetContextAsync.
                    if (await Task.WhenAny(contextTask, Task.Delay(TimeSpan.FromMinutes(3))) != contextTask)
                        throw new CloudAuthException(Errors.Error_Auth);

                    // Only the first request is handled. If its state does not match, code stays
                    // null and the check below fails with Error_Auth.
                    HttpListenerContext context = contextTask.Result;
                    bool denied = context.Request.QueryString["error"] == "access_denied";
                    if (context.Request.QueryString["state"] == state) code = context.Request.QueryString["code"];

                    // The page is sent before any throw, so the browser always gets an answer.
                    string html = denied ? "<html><h1>You have decided not to use Dropbox, you may close this window now.</h1></html>"
                                         : "<html><h1>You may close this window now.</h1></html>";
                    byte[] page = Encoding.UTF8.GetBytes(html);
                    context.Response.AddHeader("Content-Type", "text/html; charset=UTF-8");
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.OutputStream.Close();

                    // This is thrown only after the response is closed. It is caught as a cancel,
                    // raising OnAuthCancelled and returning false.
                    if (denied) throw new CloudCancelException(Errors.Error_Cancel);
                }

                if (string.IsNullOrEmpty(code)) throw new CloudAuthException(Errors.Error_Auth);
                // The app secret is passed as null.
                var response = await DropboxOAuth2Helper.ProcessCodeFlowAsync(code, config.AppKey, null, config.RedirectUrl);
                client = new DropboxClient(response.AccessToken);

                OnAuthCompleted?.Invoke(this);
                return true;
            }
            catch (CloudCancelException)
            {
                OnAuthCancelled?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
                OnAuthFailed?.Invoke(this, e);
            }

            return false;
        }

        public async Task Disconnect()
        {
            if (client != null)
            {
                // A failed revoke is only logged. The client is dropped locally anyway, and
                // OnDisconnected is always raised.
                try { await client.Auth.TokenRevokeAsync(); }
                catch (Exception e) { Debug.WriteLine(e); }
                client.Dispose();
                client = null;
            }
            OnDisconnected?.Invoke(this);
        }

        /// <summary>
        /// This makes a network call; any error counts as signed out.
        /// </summary>
        public async Task<bool> IsLoggedIn()
        {
            if (client == null) return false;
            try
            {
                await client.Users.GetCurrentAccountAsync();
                return true;
            }
            catch (Exception e) { Debug.WriteLine(e); }
            return false;
        }

        /// <summary>
        /// Runs a call on the signed-in client. With AuthOnError, a missing or refused sign-in
        /// leads to one Auth and one more try.
        /// </summary>
        internal async Task<T> Call<T>(Func<DropboxClient, Task<T>> call)
        {
            // If this Auth fails, client stays null and the next line throws.
            if (client == null && AuthOnError) await Auth();
            if (client == null) throw new CloudAuthException(Errors.Error_NewAuth);
            try
            {
                return await call(client);
            }
            catch (AuthException) when (AuthOnError)
            {
                // Only one retry. If Auth fails, the original AuthException is rethrown; a second
                // AuthException from the retried call propagates.
                if (!await Auth()) throw;
                return await call(client);
            }
        }

        public IMAMPDownloadSession CreateDownloadSession()
        {
            var session = new DropboxDownloadSession(this);
            DownloadSessions.Add(session);
            return session;
        }

        public IMAMPUploadSession CreateUploadSession()
        {
            var session = new DropboxUploadSession(this);
            UploadSessions.Add(session);
            return session;
        }

        public IMAMPChangePollingSession CreatePollingSession()
        {
            var session = new ChangePollingSession(this);
            PollingSessions.Add(session);
            return session;
        }

        /// <summary>
        /// Errors are swallowed here, so an empty list means either an empty folder or a failed
        /// listing.
        /// </summary>
        private async Task<List<Metadata>> List(string remoteDestination, bool recursive)
        {
            try
            {
                var result = await Call(c => c.Files.ListFolderAsync(remoteDestination.FormatRemotePath(), recursive));
                return result.Entries.ToList();
            }
            catch (Exception e) { Debug.WriteLine(e); }
            return new List<Metadata>();
        }

        public async Task<List<CloudItem>> ListFolders(string remoteDestination, bool recursive = false)
        {
            // Folder paths get a trailing slash and file paths do not, which is how the two are
            // told apart by Path alone.
            return (await List(remoteDestination, recursive)).Where(m => m.IsFolder)
                .Select(m => new CloudItem { Path = m.PathDisplay + "/", IsFile = false }).ToList();
        }

        public async Task<List<CloudItem>> ListFiles(string remoteDestination, bool recursive = false)
        {
            return (await List(remoteDestination, recursive)).Where(m => m.IsFile)
                .Select(m => new CloudItem { Path = m.PathDisplay, IsFile = true, Size = m.AsFile.Size, FileHash = m.AsFile.ContentHash }).ToList();
        }

        public async Task<Exception> CreateFolder(string remoteDestination)
        {
            // Errors are returned, not thrown; null means success.
            try { await Call(c => c.Files.CreateFolderV2Async(remoteDestination.FormatRemotePath())); }
            catch (Exception e) { return e; }
            return null;
        }

        public async Task<Exception> DeleteOnCloud(string remotePath)
        {
            try { await Call(c => c.Files.DeleteV2Async(remotePath.FormatRemotePath())); }
            catch (Exception e) { return e; }
            return null;
        }

        /// <summary>
        /// Compares Dropbox's content hash of the local file with the remote file's.
        /// </summary>
        public async Task<bool> IsSameFile(string localFile, string remoteFile)
        {
            if (!File.Exists(localFile)) return false;
            try
            {
                var meta = await Call(c => c.Files.GetMetadataAsync(remoteFile.FormatRemotePath()));
                // False for a missing local file, a remote folder, or any error.
                return meta.IsFile && meta.AsFile.ContentHash == ContentHash(localFile);
            }
            catch (Exception e) { Debug.WriteLine(e); }
            return false;
        }

        public async Task<Exception> RenameFile(string remoteFilePath, string newName)
        {
            try
            {
                // Only a plain name is accepted, so the file stays in its folder: "/a/x.zip" with
                // "y.zip" moves to "/a/y.zip".
                if (string.IsNullOrEmpty(newName) || newName.Contains("/") || newName.Contains("\\"))
                    throw new ArgumentException("The new name must be a plain name, without directories: '" + newName + "'.");
                string from = remoteFilePath.FormatRemotePath();
                await Call(c => c.Files.MoveV2Async(from, from.GetLeadingRemoteDirectories() + "/" + newName));
            }
            catch (Exception e) { return e; }
            return null;
        }

        public async Task<bool> FileExistRemote(string remoteFile)
        {
            try { return (await Call(c => c.Files.GetMetadataAsync(remoteFile.FormatRemotePath()))).IsFile; }
            catch (Exception e) { Debug.WriteLine(e); }
            return false;
        }

        public async Task<CloudProviderInfo> GetCloudInfo()
        {
            try
            {
                var account = await Call(c => c.Users.GetCurrentAccountAsync());
                var usage = await Call(c => c.Users.GetSpaceUsageAsync());
                return new CloudProviderInfo
                {
                    DisplayName = account.Name.DisplayName,
                    EMail = account.Email,
                    StorageUsed = usage.Used,
                    StorageTotal = usage.Allocation.IsIndividual ? usage.Allocation.AsIndividual.Allocated : (ulong?)null
                };
            }
            catch (Exception e) { Debug.WriteLine(e); }
            return null;
        }

        /// <summary>
        /// Dropbox's content hash: SHA-256 over the SHA-256 digests of each 4 MiB block, lower-case hex.
        /// </summary>
        internal static string ContentHash(string localFile)
        {
            using (var stream = File.OpenRead(localFile))
            using (var digests = new MemoryStream())
            {
                // 4 MiB is 4,194,304 bytes. ReadAtLeast fills every block except the last, so the
                // blocks line up with Dropbox's: a 10 MiB file gives three digests (4, 4 and 2
                // MiB), and 96 bytes get hashed at the end.
                byte[] block = new byte[4 * 1024 * 1024];
                int read;
                while ((read = stream.ReadAtLeast(block, block.Length, false)) > 0)
                    digests.Write(SHA256.HashData(block.AsSpan(0, read)));
                // 64 lower-case hex characters, the same form as ContentHash in the remote
                // metadata, so a plain string comparison works.
                return string.Concat(SHA256.HashData(digests.ToArray()).Select(b => b.ToString("x2")));
            }
        }
    }
}
