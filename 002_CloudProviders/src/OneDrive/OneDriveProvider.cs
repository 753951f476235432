using CloudProviders.Interfaces;
using CloudProviders.OneDrive.Core;
using CloudProviders.OneDrive.Misc;
using CloudProviders.Translations.Errors;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace CloudProviders.OneDrive
{
    public class OneDriveAuthConfig
    {
        /// <summary>The application (client) ID from the Azure dashboard.</summary>
        public string AppID { get; set; }
        public string RedirectUrl { get; set; } = "http://127.0.0.1:4442";
        public string[] Scopes { get; set; } = { "Files.ReadWrite", "User.Read" };
        /// <summary>
        /// "consumers" limits sign-in to personal Microsoft accounts.
        /// </summary>
        public string Tenant { get; set; } = "consumers";
        /// <summary>Optional pages shown in the browser after sign-in or a denial.</summary>
        public string SuccessHtmlPath { get; set; }
        public string FailureHtmlPath { get; set; }
    }

    public class OneDriveProviderConfig : IMAMPCloudProviderConfig
    {
        public OneDriveAuthConfig AuthConfig { get; set; }
    }

    public class OneDriveProvider : IMAMPCloudProvider
    {
        public event CloudProviderAuthHandler OnAuthStarted;
        public event CloudProviderAuthHandler OnAuthCompleted;
        public event CloudProviderAuthErrorHandler OnAuthFailed;
        public event CloudProviderAuthCancelHandler OnAuthCancelled;
        public event CloudProviderDisconnectHandler OnDisconnected;

        private OneDriveAuth auth = null;
        private GraphServiceClient graph = null;

        public CloudProvider Type => CloudProvider.OneDrive;
        public IMAMPCloudProviderConfig Config { get; set; }
        public List<IMAMPUploadSession> UploadSessions { get; } = new List<IMAMPUploadSession>();
        public List<IMAMPDownloadSession> DownloadSessions { get; } = new List<IMAMPDownloadSession>();
        public List<IMAMPChangePollingSession> PollingSessions { get; } = new List<IMAMPChangePollingSession>();
        public bool AuthOnError { get; set; } = false;

        /// <summary>
        /// Signs in through OneDriveAuth: from the token cache, else in the browser.
        /// </summary>
        public async Task<bool> Auth()
        {
            OnAuthStarted?.Invoke(this);
            try
            {
                // Replacing Config with a different object creates a new OneDriveAuth and Graph
                // client.
                if (auth == null || auth.Config != Config)
                {
                    auth = new OneDriveAuth(Config);
                    graph = new GraphServiceClient(auth);
                }
                await auth.Authorize();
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
            // Logout and the cache clearing run only while signed in; the rest runs every time.
            if (auth != null)
            {
                await auth.LogOutUser();
                TokenCacheHelper.Clear();
                OneDriveDeltaLinkCache.Clear();
            }
            auth = null;
            graph = null;
            OnDisconnected?.Invoke(this);
        }

        public Task<bool> IsLoggedIn()
        {
            // No network call is made here, unlike the Dropbox provider.
            return Task.FromResult(auth != null && auth.IsValidToken());
        }

        /// <summary>
        /// Runs a Graph call. With AuthOnError, a missing sign-in or a 401 leads to one Auth and
        /// one more try.
        /// </summary>
        internal async Task<T> Call<T>(Func<GraphServiceClient, Task<T>> call)
        {
            // Only a ServiceException with status 401 leads to the retry; other statuses
            // propagate.
            if (graph == null && AuthOnError) await Auth();
            if (graph == null) throw new CloudAuthException(Errors.Error_NewAuth);
            try
            {
                return await call(graph);
            }
            catch (ServiceException e) when (AuthOnError && e.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (!await Auth()) throw;
                return await call(graph);
            }
        }

        internal static DriveItemRequestBuilder Item(GraphServiceClient client, string remotePath)
        {
            remotePath = remotePath.FormatRemotePath();
            // An empty path means the drive root, which is addressed without ItemWithPath.
            return remotePath == "" ? client.Me.Drive.Root : client.Me.Drive.Root.ItemWithPath(remotePath);
        }

        public IMAMPDownloadSession CreateDownloadSession()
        {
            var session = new OneDriveDownloadSession(this);
            DownloadSessions.Add(session);
            return session;
        }

        public IMAMPUploadSession CreateUploadSession()
        {
            var session = new OneDriveUploadSession(this);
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
        /// One request per folder, with a folder always listed before its contents. Errors
        /// propagate to ListFolders and ListFiles, which catch them.
        /// </summary>
        private async Task<List<CloudItem>> List(string remoteDestination, bool recursive)
        {
            var items = new List<CloudItem>();
            string folder = remoteDestination.FormatRemotePath();
            var children = await Call(c => Item(c, folder).Children.Request().GetAsync());
            foreach (DriveItem child in children)
            {
                // Example: folder "/a" and child "b.txt" give "/a/b.txt".
                string path = folder + "/" + child.Name;
                if (child.Folder != null)
                {
                    // Folders get a trailing slash as in the Dropbox provider, while the recursion
                    // uses the path without it.
                    items.Add(new CloudItem { Path = path + "/", IsFile = false });
                    if (recursive) items.AddRange(await List(path, true));
                }
                else
                    items.Add(new CloudItem { Path = path, IsFile = true, Size = (ulong?)child.Size, FileHash = child.File?.Hashes?.GetFirstValidHash() });
            }
            return items;
        }

        public async Task<List<CloudItem>> ListFolders(string remoteDestination, bool recursive = false)
        {
            // Any error gives an empty list, the same as an empty folder.
            try { return (await List(remoteDestination, recursive)).Where(i => !i.IsFile).ToList(); }
            catch (Exception e) { Debug.WriteLine(e); }
            return new List<CloudItem>();
        }

        public async Task<List<CloudItem>> ListFiles(string remoteDestination, bool recursive = false)
        {
            try { return (await List(remoteDestination, recursive)).Where(i => i.IsFile).ToList(); }
            catch (Exception e) { Debug.WriteLine(e); }
            return new List<CloudItem>();
        }

        public async Task<Exception> CreateFolder(string remoteDestination)
        {
            try
            {
                string folder = remoteDestination.FormatRemotePath();
                // "/a/b" creates "b" inside "/a", and the parent has to exist already.
                var item = new DriveItem { Name = folder.GetRemoteFilename(), Folder = new Folder() };
                await Call(c => Item(c, folder.GetLeadingRemoteDirectories()).Children.Request().AddAsync(item));
            }
            catch (Exception e) { return e; }
            return null;
        }

        public async Task<Exception> DeleteOnCloud(string remotePath)
        {
            try { await Call(async c => { await Item(c, remotePath).Request().DeleteAsync(); return true; }); }
            catch (Exception e) { return e; }
            return null;
        }

        public async Task<bool> IsSameFile(string localFile, string remoteFile)
        {
            try
            {
                var item = await Call(c => Item(c, remoteFile).Request().GetAsync());
                // False when the remote item has no file hashes, as with a folder, or on any
                // error.
                return item.File?.Hashes != null && OneDriveHash.IsSameFile(localFile, item.File.Hashes);
            }
            catch (Exception e) { Debug.WriteLine(e); }
            return false;
        }

        public async Task<Exception> RenameFile(string remoteFilePath, string newName)
        {
            try
            {
                if (string.IsNullOrEmpty(newName) || newName.Contains("/") || newName.Contains("\\"))
                    throw new ArgumentException("The new name must be a plain name, without directories: '" + newName + "'.");
                // Only Name changes, so the item stays in its folder.
                await Call(c => Item(c, remoteFilePath).Request().UpdateAsync(new DriveItem { Name = newName }));
            }
            catch (Exception e) { return e; }
            return null;
        }

        public async Task<bool> FileExistRemote(string remoteFile)
        {
            // A folder has no File facet, so the result is false for it.
            try { return (await Call(c => Item(c, remoteFile).Request().GetAsync())).File != null; }
            catch (Exception e) { Debug.WriteLine(e); }
            return false;
        }

        public async Task<CloudProviderInfo> GetCloudInfo()
        {
            try
            {
                var user = await Call(c => c.Me.Request().GetAsync());
                var drive = await Call(c => c.Me.Drive.Request().GetAsync());
                return new CloudProviderInfo
                {
                    DisplayName = user.DisplayName,
                    EMail = user.Mail ?? user.UserPrincipalName,
                    StorageUsed = (ulong?)drive.Quota?.Used,
                    StorageTotal = (ulong?)drive.Quota?.Total
                };
            }
            catch (Exception e) { Debug.WriteLine(e); }
            return null;
        }
    }
}
