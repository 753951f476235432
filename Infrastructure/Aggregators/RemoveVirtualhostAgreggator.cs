using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Removes a host.
    /// </summary>
    public class RemoveVirtualhostAgreggator : PubSubEvent<VirtualHosts>
    {
    }
}
