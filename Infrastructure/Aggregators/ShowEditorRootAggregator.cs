using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Shows a host's editor root in the system's file browser.
    /// </summary>
    public class ShowEditorRootAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
