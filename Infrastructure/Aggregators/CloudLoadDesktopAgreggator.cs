using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to download the host's cloud file to the desktop.
    /// </summary>
    public class CloudLoadDesktopAgreggator : PubSubEvent<VirtualHosts>
    {
    }
}
