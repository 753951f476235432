using System;
using System.Threading.Tasks;

namespace CloudProviders.Interfaces
{
    /// <summary>
    /// Polls a remote folder and reports the files that were added or changed since the last poll.
    /// </summary>
    public interface IMAMPChangePollingSession
    {
        event CloudProviderChangesHandler OnChanges;

        Guid SessionID { get; }
        IMAMPCloudProvider Provider { get; }
        bool IsPolling { get; }

        /// <summary>
        /// Starts polling the remote folder every interval.
        /// </summary>
        /// <returns>true if polling starts.</returns>
        Task<bool> StartPolling(string remoteDirectory, TimeSpan interval);

        Task StopPolling();
    }
}
