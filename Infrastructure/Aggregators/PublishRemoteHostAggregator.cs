using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Publishes a host to its remote server.
    /// </summary>
    public class PublishRemoteHostAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
