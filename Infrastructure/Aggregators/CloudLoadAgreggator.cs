using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to restore the host from the cloud.
    /// </summary>
    public class CloudLoadAgreggator : PubSubEvent<VirtualHosts>
    {
    }
}
