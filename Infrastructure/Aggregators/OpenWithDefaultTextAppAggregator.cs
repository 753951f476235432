using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens a file item with the default text program.
    /// </summary>
    public class OpenWithDefaultTextAppAggregator : PubSubEvent<object>
    {
    }
}
