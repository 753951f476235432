using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens an installed extra's admin page in the browser.
    /// </summary>
    public class OpenExtraAdminInBrowserAggregator : PubSubEvent<PackageInstalled>
    {
    }
}
