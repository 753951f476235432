using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Adds a server alias to a host.
    /// </summary>
    public class AddAliasAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
