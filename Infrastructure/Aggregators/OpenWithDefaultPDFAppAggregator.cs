using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens a file item with the default PDF program.
    /// </summary>
    public class OpenWithDefaultPDFAppAggregator : PubSubEvent<object>
    {
    }
}
