using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens an installed extra's start page in the browser.
    /// </summary>
    public class OpenExtraInBrowserAggregator : PubSubEvent<PackageInstalled>
    {
    }
}
