using MAMPCore.Utility;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// A new host's file was found on the cloud: the host takes the file's id.
    /// </summary>
    public class CloudNewHostMetadataUpdateAggregator : PubSubEvent<CloudChangeData>
    {
    }
}
