using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens the downloads page.
    /// </summary>
    public class OpenMampViewerStoresPagesAggregator : PubSubEvent
    {
    }
}
