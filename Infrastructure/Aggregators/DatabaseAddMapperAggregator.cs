using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// A database to be mapped to a host as well; the main window adds it to the host's database map.
    /// </summary>
    public class DatabaseAddMapperAggregator : PubSubEvent<Databases>
    {
    }
}
