using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens a host's document root in the editor page.
    /// </summary>
    public class OpenHostInEditorAgreggator : PubSubEvent<VirtualHosts>
    {
    }
}
