using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Imports a host from its remote server.
    /// </summary>
    public class ImportRemoteHostAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
