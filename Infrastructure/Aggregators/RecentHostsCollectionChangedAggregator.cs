using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// The recent hosts changed; their view is refreshed.
    /// </summary>
    public class RecentHostsCollectionChangedAggregator : PubSubEvent
    {
    }
}
