using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to save the host to the cloud.
    /// </summary>
    public class CloudSaveAgreggator : PubSubEvent<VirtualHosts>
    {
    }
}
