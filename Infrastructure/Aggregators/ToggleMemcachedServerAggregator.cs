using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Starts (true) or stops (false or null) the Memcached server by hand.
    /// </summary>
    public class ToggleMemcachedServerAggregator : PubSubEvent<bool?>
    {
    }
}
