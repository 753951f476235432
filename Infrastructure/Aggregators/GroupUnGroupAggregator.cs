using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Dissolves a group; its hosts move to the top level.
    /// </summary>
    public class GroupUnGroupAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
