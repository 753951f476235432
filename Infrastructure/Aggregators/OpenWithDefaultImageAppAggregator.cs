using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens a file item with the default image program.
    /// </summary>
    public class OpenWithDefaultImageAppAggregator : PubSubEvent<object>
    {
    }
}
