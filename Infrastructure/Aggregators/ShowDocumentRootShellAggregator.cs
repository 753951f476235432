using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Shows a host's document root in the system's file browser.
    /// </summary>
    public class ShowDocumentRootShellAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
