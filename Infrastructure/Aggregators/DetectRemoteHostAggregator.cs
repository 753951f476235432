using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Detects the public folder of a host's remote server.
    /// </summary>
    public class DetectRemoteHostAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
