using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to pack the host to the desktop.
    /// </summary>
    public class CloudSaveDesktopAgreggator : PubSubEvent<VirtualHosts>
    {
    }
}
