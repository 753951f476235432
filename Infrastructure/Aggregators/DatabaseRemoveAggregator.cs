using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// A database was removed from the local MySQL server.
    /// </summary>
    public class DatabaseRemoveAggregator : PubSubEvent<Databases>
    {
    }
}
