using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// The databases list was refreshed; the chosen database user is cleared.
    /// </summary>
    public class CheckListDbAggregator : PubSubEvent
    {
    }
}
