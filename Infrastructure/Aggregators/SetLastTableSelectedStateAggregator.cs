using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Keeps the last checked state of the tables list.
    /// </summary>
    public class SetLastTableSelectedStateAggregator : PubSubEvent<bool>
    {
    }
}
