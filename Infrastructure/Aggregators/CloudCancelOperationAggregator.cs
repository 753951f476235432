using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to cancel the running cloud operation.
    /// </summary>
    public class CloudCancelOperationAggregator : PubSubEvent
    {
    }
}
