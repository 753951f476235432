using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to open one of the stack's log files.
    /// </summary>
    public class OpenLogAggregator : PubSubEvent<Infrastructure.Model.LogOpenType>
    {
    }
}
