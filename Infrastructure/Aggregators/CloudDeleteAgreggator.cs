using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to delete the host's file on the cloud.
    /// </summary>
    public class CloudDeleteAgreggator : PubSubEvent<VirtualHosts>
    {
    }
}
