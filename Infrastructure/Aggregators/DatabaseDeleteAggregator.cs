using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// A database of the selected host was dropped: its mapping goes too.
    /// </summary>
    public class DatabaseDeleteAggregator : PubSubEvent<Databases>
    {
    }
}
