using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens an address in the default browser.
    /// </summary>
    public class OpenUrlDefaultBrowserAggregator : PubSubEvent<string>
    {
    }
}
