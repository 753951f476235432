using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Starts (true) or stops (false or null) the Redis server by hand.
    /// </summary>
    public class ToggleRedisServerAggregator : PubSubEvent<bool?>
    {
    }
}
