using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to rename the host's file on the cloud.
    /// </summary>
    public class ChangeFileNameOnCloudAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
