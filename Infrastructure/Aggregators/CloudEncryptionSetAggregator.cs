using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to set the cloud encryption keys.
    /// </summary>
    public class CloudEncryptionSetAggregator : PubSubEvent
    {
    }
}
