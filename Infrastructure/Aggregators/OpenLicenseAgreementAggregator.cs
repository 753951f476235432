using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens the licence agreement.
    /// </summary>
    public class OpenLicenseAgreementAggregator : PubSubEvent
    {
    }
}
