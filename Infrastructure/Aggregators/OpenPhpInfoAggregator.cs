using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens the phpinfo page of a host.
    /// </summary>
    public class OpenPhpInfoAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
