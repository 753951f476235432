using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Starts (true) or stops (false or null) the MySQL server by hand.
    /// </summary>
    public class ToggleMySQLServerAggregator : PubSubEvent<bool?>
    {
    }
}
