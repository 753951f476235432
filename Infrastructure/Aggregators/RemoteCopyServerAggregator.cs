using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Copies the remote server settings of a host onto the selected host.
    /// </summary>
    public class RemoteCopyServerAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
