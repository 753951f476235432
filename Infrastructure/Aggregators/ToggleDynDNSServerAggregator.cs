using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Starts (true) or stops (false or null) the DynDNS server by hand.
    /// </summary>
    public class ToggleDynDNSServerAggregator : PubSubEvent<bool?>
    {
    }
}
