using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// A host's cloud operation started or ended.
    /// </summary>
    public class CloudWorkingVirtualHostAggregator : PubSubEvent
    {
    }
}
