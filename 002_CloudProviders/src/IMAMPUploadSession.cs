using System;
using System.Threading.Tasks;

namespace CloudProviders
{
    public interface IMAMPUploadSession
    {
        event CloudProviderUploadStartedHandler OnUploadStarted;
        event CloudProviderUploadCompletedHandler OnUploadCompleted;
        event CloudProviderUploadCancelledHandler OnUploadCancelled;
        event CloudProviderUploadProgressUpdatedHandler OnUploadProgressed;
        event CloudProviderUploadErrorHandler OnUploadFailed;

        /// <summary>
        /// The session ID of the upload session.
        /// </summary>
        Guid SessionID { get; }
        /// <summary>
        /// The cloud provider used for this upload session.
        /// </summary>
        IMAMPCloudProvider Provider { get; }
        /// <summary>
        /// Returns true as long as the session is uploading.
        /// </summary>
        bool IsUploading { get; }
        /// <summary>
        /// The progress in percent of the current uploaded file.
        /// </summary>
        double UploadProgress { get; }

        /// <summary>
        /// Starts uploading the local file into the remote folder, under the local file's name.
        /// All remote directories use Unix slashes: '/'.
        /// </summary>
        /// <param name="localOrigin">The local file e.g. 'C:\myfolder\myfile.txt'</param>
        /// <param name="remoteDestination">The remote folder e.g. '/myfolder'</param>
        /// <returns>true if the uploading process starts.</returns>
        Task<bool> Upload(string localOrigin, string remoteDestination);

        /// <summary>
        /// Cancels the upload if started.
        /// </summary>
        Task CancelUpload();
    }
}
