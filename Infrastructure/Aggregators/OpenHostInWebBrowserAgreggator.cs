using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens a host in the web browser.
    /// </summary>
    public class OpenHostInWebBrowserAgreggator : PubSubEvent<VirtualHosts>
    {
    }
}
