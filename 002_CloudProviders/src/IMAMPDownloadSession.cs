using System;
using System.Threading.Tasks;
using CloudProviders;

namespace CloudProviders
{
    public interface IMAMPDownloadSession
    {
        event CloudProviderDownloadStartedHandler OnDownloadStarted;
        event CloudProviderDownloadCompletedHandler OnDownloadCompleted;
        event CloudProviderDownloadCancelledHandler OnDownloadCancelled;
        event CloudProviderDownloadProgressUpdatedHandler OnDownloadProgressed;
        event CloudProviderDownloadErrorHandler OnDownloadFailed;

        /// <summary>
        /// The session ID of the download session.
        /// </summary>
        Guid SessionID { get; }
        /// <summary>
        /// The cloud provider used for this download session.
        /// </summary>
        IMAMPCloudProvider Provider { get; }
        /// <summary>
        /// Returns true as long a the session is downloading.
        /// </summary>
        bool IsDownloading { get; }
        /// <summary>
        /// The progress in percent of the current downloaded file. Not the whole Session!
        /// </summary>
        double DownloadProgress { get; }

        /// <summary>
        /// Starts downloading from remote path to local path.
        /// Remote source is always assumed as root and has always start with a slash '/'.
        /// All directories use Unix slashes: '/'.
        /// </summary>
        /// <param name="remoteOrigin">The source directory e.g '/myfolder/myfile.txt'</param>
        /// <param name="localDestionation">The destination directory e.g 'C:\myfolder\myfile.txt'</param>
        /// <returns>true if the downloading process starts.</returns>
        Task<bool> Download(string remoteOrigin, string localDestionation);

        /// <summary>
        /// Cancels the download if started.
        /// </summary>
        Task CancelDownload();

        /// <summary>
        /// Starts downloading from remote path to local path.
        /// Remote source is always assumed as root and has always start with a slash '/'.
        /// All directories use Unix slashes: '/'.
        /// </summary>
        /// <param name="remoteItem">The source CloudItem to download.</param>
        /// <param name="localDestination">The destination directory e.g 'C:\myfolder\myfile.txt'</param>
        /// <returns>true if the downloading process starts.</returns>
        async Task<bool> Download(CloudItem remoteItem, string localDestination)
        {
            // Uses only the item's Path; the item's other fields are ignored.
            return await Download(remoteItem.Path, localDestination);
        }
    }
}
