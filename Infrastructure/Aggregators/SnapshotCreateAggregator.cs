using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Makes a snapshot of the selected host.
    /// </summary>
    public class SnapshotCreateAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
