using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// A host was clicked in the hosts list; it joins the recent hosts.
    /// </summary>
    public class SelectHostInUIEventAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
