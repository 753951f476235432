using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to look up the host's cloud file.
    /// </summary>
    public class AddCloudMetadataForHostAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
