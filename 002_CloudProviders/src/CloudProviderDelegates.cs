using System;
using System.Collections.Generic;
using CloudProviders.Interfaces;

namespace CloudProviders
{
    /// <summary>
    /// Every handler below is raised from a background task, not from the thread that started the
    /// operation.
    /// </summary>
    public delegate void CloudProviderAuthHandler(IMAMPCloudProvider provider);
    public delegate void CloudProviderAuthErrorHandler(IMAMPCloudProvider provider, Exception error);
    public delegate void CloudProviderAuthCancelHandler(IMAMPCloudProvider provider);
    public delegate void CloudProviderDisconnectHandler(IMAMPCloudProvider provider);

    public delegate void CloudProviderDownloadStartedHandler(IMAMPDownloadSession session, string remoteOrigin, string localDestination);
    public delegate void CloudProviderDownloadCompletedHandler(IMAMPDownloadSession session, string localFile);
    public delegate void CloudProviderDownloadCancelledHandler(IMAMPDownloadSession session);
    /// <summary>
    /// Progress is a percentage from 0 to 100, not a byte count.
    /// </summary>
    public delegate void CloudProviderDownloadProgressUpdatedHandler(IMAMPDownloadSession session, double progress);
    public delegate void CloudProviderDownloadErrorHandler(IMAMPDownloadSession session, Exception error);

    public delegate void CloudProviderUploadStartedHandler(IMAMPUploadSession session, string localOrigin, string remoteDestination);
    public delegate void CloudProviderUploadCompletedHandler(IMAMPUploadSession session, string remoteFile);
    public delegate void CloudProviderUploadCancelledHandler(IMAMPUploadSession session);
    public delegate void CloudProviderUploadProgressUpdatedHandler(IMAMPUploadSession session, double progress);
    public delegate void CloudProviderUploadErrorHandler(IMAMPUploadSession session, Exception error);

    /// <summary>
    /// changedItems holds only files that are new or changed and is never empty; deleted files are
    /// not reported.
    /// </summary>
    public delegate void CloudProviderChangesHandler(IMAMPChangePollingSession session, List<CloudItem> changedItems);
}
