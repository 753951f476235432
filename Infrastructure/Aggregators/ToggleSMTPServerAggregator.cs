using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Starts (true) or stops (false or null) the SMTP server by hand.
    /// </summary>
    public class ToggleSMTPServerAggregator : PubSubEvent<bool?>
    {
    }
}
