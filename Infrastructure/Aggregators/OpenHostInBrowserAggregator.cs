using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to open the host's site in the browser.
    /// </summary>
    public class OpenHostInBrowserAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
