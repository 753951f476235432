using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// The hosts overview asks to open a host in the editor.
    /// </summary>
    public class OverviewOpenHostInEditorAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
