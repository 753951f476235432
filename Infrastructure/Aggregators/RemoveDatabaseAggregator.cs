using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Deletes a database of the selected host.
    /// </summary>
    public class RemoveDatabaseAggregator : PubSubEvent<Databases>
    {
    }
}
