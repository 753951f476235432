using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// The cloud encryption was switched on or off.
    /// </summary>
    public class CloudEncryptionCloudChangedAggregator : PubSubEvent
    {
    }
}
