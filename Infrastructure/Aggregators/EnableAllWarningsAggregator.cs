using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Resets the "Don't ask again" warnings.
    /// </summary>
    public class EnableAllWarningsAggregator : PubSubEvent
    {
    }
}
