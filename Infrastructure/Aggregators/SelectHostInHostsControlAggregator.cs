using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// A host was moved in the hosts tree; it is selected again.
    /// </summary>
    public class SelectHostInHostsControlAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
