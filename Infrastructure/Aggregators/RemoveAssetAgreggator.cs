using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Removes an asset.
    /// </summary>
    public class RemoveAssetAgreggator : PubSubEvent<Assets>
    {
    }
}
