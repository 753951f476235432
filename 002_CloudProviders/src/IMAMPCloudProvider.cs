using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CloudProviders;
using System.Diagnostics;
using CloudProviders.Interfaces;

namespace CloudProviders
{
    public interface IMAMPCloudProvider
    {
        event CloudProviderAuthHandler OnAuthStarted;
        event CloudProviderAuthHandler OnAuthCompleted;
        event CloudProviderAuthErrorHandler OnAuthFailed;
        event CloudProviderAuthCancelHandler OnAuthCancelled;
        event CloudProviderDisconnectHandler OnDisconnected;

        /// <summary>
        /// The type of the given provider.
        /// </summary>
        CloudProvider Type { get; }
        /// <summary>
        /// The Configuration for the provider.
        /// </summary>
        IMAMPCloudProviderConfig Config { get; set; }
        /// <summary>
        /// A list of all upload sessions for the provider.
        /// </summary>
        List<IMAMPUploadSession> UploadSessions { get; }
        /// <summary>
        /// A list of all download sessions for the provider.
        /// </summary>
        List<IMAMPDownloadSession> DownloadSessions { get; }
        /// <summary>
        /// A list of all polling sessions from the provider.
        /// </summary>
        List<IMAMPChangePollingSession> PollingSessions { get; }

        /// <summary>
        /// Opens the browser for user authentication.
        /// If AuthOnError is enabled, this function will always require a user to be logged in to return 'true'.
        /// </summary>
        /// <returns>true if logged in.</returns>
        Task<bool> Auth();
        /// <summary>
        /// Disconnects the provider and deletes auth keys.
        /// </summary>
        Task Disconnect();

        /// <summary>
        /// Silent check if the provider has been properly authentificated by the user and is still logged in.
        /// </summary>
        /// <returns>true if logged in.</returns>
        Task<bool> IsLoggedIn();

        /// <summary>
        /// Enable that Auth is automatically called if a sessions throws a 401 error during upload or download.
        /// Also enables trying to login with experimental refresh token (in OneDrive).
        /// </summary>
        bool AuthOnError { get; set; }

        /// <summary>
        /// Create an instance of a download session.
        /// Multiple sessions enable multiple downloading at once.
        /// </summary>
        /// <returns>An instance of a download session.</returns>
        IMAMPDownloadSession CreateDownloadSession();

        /// <summary>
        /// Create an instance of an upload session.
        /// Multiple sessions enable multiple uploading at once.
        /// </summary>
        /// <returns>An instance of an upload session.</returns>
        IMAMPUploadSession CreateUploadSession();

        /// <summary>
        /// Create an instance of a polling session.
        /// Polls remote to check continuously for changes and send callbacks.
        /// </summary>
        /// <returns>An instance of a polling session.</returns>
        IMAMPChangePollingSession CreatePollingSession();

        /// <summary>
        /// Lists all folders (ending with slash: '/') in the given directory.
        /// All directories use Unix slashes: '/'.
        /// Source directory is always assumed as root and the result starts always with a slash '/'.
        /// The functions lists every item in the folder. If required, they need to be separated into folders and files.
        /// The 'recursive' parameter allows to automatically request sub directories recursively.
        /// </summary>
        /// <param name="remoteDestination">The directory e.g. '/myfolder/'.</param>
        /// <param name="recursive">true if subdirectories should be also listed.</param>
        /// <returns>list of all existing folders in the given remote path.</returns>
        Task<List<CloudItem>> ListFolders(string remoteDestination, bool recursive = false);

        /// <summary>
        /// Lists all files (not ending with slash: '/') in the given directory.
        /// All directories use Unix slashes: '/'.
        /// Source directory is always assumed as root and the result starts always with a slash '/'.
        /// The functions lists every item in the folder. If required, they need to be separated into folders and files.
        /// The 'recursive' parameter allows to automatically request sub directories recursively.
        /// </summary>
        /// <param name="remoteDestination">The directory e.g. '/myfolder/'.</param>
        /// <param name="recursive">true if subdirectories should be also listed.</param>
        /// <returns>list of all existing files in the given remote path.</returns>
        Task<List<CloudItem>> ListFiles(string remoteDestination, bool recursive = false);
 
        /// <summary>
        /// Create a directory/folder on the given remote path.
        /// All folders need to be separated into own calls. Multiple folders in a path would result in error.
        /// </summary>
        /// <param name="remoteDestination">The directory to create e.g. '/myfolder/mysubfolder/'.</param>
        /// <returns>The excpetion that occured on failure or null on success.</returns>
        Task<Exception> CreateFolder(string remoteDestination);
        
        /// <summary>
        /// Delete a file or directory (including all contents) on the given path.
        /// </summary>
        /// <param name="remotePath">The file or directory to delete.</param>
        /// <returns>The excpetion that occured on failure or null on success.</returns>
        Task<Exception> DeleteOnCloud(string remotePath);

        /// <summary>
        /// Compares the MD5 hash of the local file with the remote file to return if both files are equal.
        /// </summary>
        /// <param name="localFile">The local file</param>
        /// <param name="remoteFile">The remote file</param>
        /// <returns>true if the files are the same else false.</returns>
        Task<bool> IsSameFile(string localFile, string remoteFile);

        /// <summary>
        /// Renames a file or directory (including all contents) on the given remote path.
        /// The new name can only be the plain new name! It must not include partial or full directories or paths!
        /// </summary>
        /// <param name="remoteFilePath">The remote file path to be renamed.</param>
        /// <param name="newName">The new plain name of the file or directory. Do not pass path or directories!</param>
        /// <returns>The excpetion that occured on failure or null on success.</returns>
        Task<Exception> RenameFile(string remoteFilePath, string newName);

        /// <summary>
        /// Checks if the given remote file exists.
        /// </summary>
        /// <param name="remoteFile">The file to check.</param>
        /// <returns>true if the given file exists otherwise false.</returns>
        Task<bool> FileExistRemote(string remoteFile);

        /// <summary>
        /// Retrieves cloud information.
        /// </summary>
        /// <returns>returns info on success else null.</returns>
        Task<CloudProviderInfo> GetCloudInfo();

        /// <summary>
        /// Check if the given file would fit in the cloud.
        /// Attention: It's only a indicator which works if the given parameter contains all bytes to be uploaded.
        /// </summary>
        /// <param name="bytes">The amount of bytes to be uploaded.</param>
        /// <returns>true if it fits.</returns>
        async Task<bool> FitsOnCloud(ulong bytes)
        {
            // Any exception, or a null info, counts as "does not fit", so a failed query blocks
            // the upload.
            try
            {
                var cloudInfo = await GetCloudInfo();
                if (cloudInfo == null) 
                    return false;

                // With both figures known, this checks used + bytes against total. Example: 9 GB
                // used, 10 GB total and 2 GB requested does not fit.
                if (cloudInfo.StorageUsed != null && cloudInfo.StorageTotal != null)
                {
                    if ((cloudInfo.StorageUsed + bytes) > cloudInfo.StorageTotal)
                        return false;
                }
                else if (cloudInfo.StorageUsed == null && cloudInfo.StorageTotal != null)
                {
                    if (bytes > cloudInfo.StorageTotal)
                        return false;
                }

                return true;
            }
            catch(Exception ex)
            {
                Debug.WriteLine(ex);
            }

            return false;
        }
    }
}
