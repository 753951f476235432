using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Adds an asset: 0 (or anything else) a folder, 1 files.
    /// </summary>
    public class AddAssetAggregator : PubSubEvent<object>
    {
    }
}
