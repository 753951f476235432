using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to show the host's cloud rename window.
    /// </summary>
    public class ShowCloudChangeNameAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
