using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the preferences to reset the editor layouts to their defaults.
    /// </summary>
    public class ResetLayoutsAggregator : PubSubEvent
    {
    }
}
