using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens the extras installer for a host.
    /// </summary>
    public class AddExtraAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
