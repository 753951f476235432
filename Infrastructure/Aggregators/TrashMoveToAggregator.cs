using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Moves a host to the trash group.
    /// </summary>
    public class TrashMoveToAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
