using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Verifies a host's remote server credentials.
    /// </summary>
    public class ValidateRemoteCredentialsAggregator : PubSubEvent<VirtualHosts>
    {
    }
}
