using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the user for a host's document root folder.
    /// </summary>
    public class ChooseDocumentRootAgreggator : PubSubEvent<VirtualHosts>
    {
    }
}
