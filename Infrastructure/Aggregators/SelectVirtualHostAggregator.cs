using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Selects a host on the hosts page.
    /// </summary>
    public class SelectVirtualHostAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
