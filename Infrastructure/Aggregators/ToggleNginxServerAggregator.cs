using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Starts (true) or stops (false or null) the Nginx server by hand.
    /// </summary>
    public class ToggleNginxServerAggregator : PubSubEvent<bool?>
    {
    }
}
