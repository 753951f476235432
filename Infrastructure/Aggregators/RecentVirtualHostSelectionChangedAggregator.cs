using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// A recent host was chosen; its host is selected.
    /// </summary>
    public class RecentVirtualHostSelectionChangedAggregator : PubSubEvent<RecentVirtualHost>
    {
    }
}
