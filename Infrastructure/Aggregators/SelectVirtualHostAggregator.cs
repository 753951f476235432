using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to show the host on the hosts page.
    /// </summary>
    public class SelectVirtualHostAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
