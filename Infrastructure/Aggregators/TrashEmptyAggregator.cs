using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Removes the hosts of the trash group.
    /// </summary>
    public class TrashEmptyAggregator : PubSubEvent
    {
    }
}
