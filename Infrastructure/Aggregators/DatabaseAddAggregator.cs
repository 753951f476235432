using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// A database was added to a host (an installed extra's or an imported one); the main window lists it.
    /// </summary>
    public class DatabaseAddAggregator : PubSubEvent<Databases>
    {
    }
}
