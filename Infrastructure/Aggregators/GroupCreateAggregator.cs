using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Adds a group to the hosts tree.
    /// </summary>
    public class GroupCreateAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
