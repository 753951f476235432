using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens the selected host in the browser chosen for it.
    /// </summary>
    public class OpenHostInBrowserAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
