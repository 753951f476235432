using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// A host was added: warns when its web server is not marked for the group start.
    /// </summary>
    public class CheckNewHostServerActiveAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
