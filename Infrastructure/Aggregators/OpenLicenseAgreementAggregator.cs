using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks for the licence agreement to be shown.
    /// </summary>
    public class OpenLicenseAgreementAggregator : PubSubEvent
    {
    }
}
