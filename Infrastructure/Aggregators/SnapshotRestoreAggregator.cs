using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Restores a host from a snapshot.
    /// </summary>
    public class SnapshotRestoreAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
