using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// The database user chosen for a new host changed.
    /// </summary>
    public class ChangeNewDatabaseAggregator : PubSubEvent
    {
    }
}
