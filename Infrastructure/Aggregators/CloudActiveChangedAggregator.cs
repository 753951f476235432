using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// The cloud was switched on or off.
    /// </summary>
    public class CloudActiveChangedAggregator : PubSubEvent
    {
    }
}
