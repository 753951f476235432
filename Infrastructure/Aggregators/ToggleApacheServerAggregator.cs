using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Starts (true) or stops (false or null) the Apache server by hand.
    /// </summary>
    public class ToggleApacheServerAggregator : PubSubEvent<bool?>
    {
    }
}
