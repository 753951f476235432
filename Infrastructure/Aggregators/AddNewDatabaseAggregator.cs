using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens the window that adds a database to the selected host.
    /// </summary>
    public class AddNewDatabaseAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
