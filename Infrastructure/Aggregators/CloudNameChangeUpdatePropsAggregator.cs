using MAMPCore.Utility;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// The cloud holds a host's file under another name: the host takes the name as its pending
    /// cloud rename.
    /// </summary>
    public class CloudNameChangeUpdatePropsAggregator : PubSubEvent<CloudChangeData>
    {
    }
}
