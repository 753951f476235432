using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the user for a host's editor root folder.
    /// </summary>
    public class ChooseEditorRootAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
