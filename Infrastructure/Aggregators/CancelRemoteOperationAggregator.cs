using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Cancels the running remote operation.
    /// </summary>
    public class CancelRemoteOperationAggregator : PubSubEvent
    {
    }
}
