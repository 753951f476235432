using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the main window to delete the host's copy from the cloud.
    /// </summary>
    public class CloudDeleteAgreggator : PubSubEvent<VirtualHosts>
    {
    }
}
