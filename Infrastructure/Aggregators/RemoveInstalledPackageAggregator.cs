using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Removes an installed extra from its host.
    /// </summary>
    public class RemoveInstalledPackageAggregator : PubSubEvent<PackageInstalled>
    {
    }
}
