using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens the window that adds a new host.
    /// </summary>
    public class AddNewHostAggregator : PubSubEvent
    {
    }
}
