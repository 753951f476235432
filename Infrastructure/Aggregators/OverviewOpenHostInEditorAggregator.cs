using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// The hosts overview asks the shell to open the host in the editor.
    /// </summary>
    public class OverviewOpenHostInEditorAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
