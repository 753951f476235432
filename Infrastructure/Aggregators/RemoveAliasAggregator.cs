using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Removes a server alias from the selected host.
    /// </summary>
    public class RemoveAliasAggregator : PubSubEvent<VirtualHostServerAlias>
    {
    }
}
