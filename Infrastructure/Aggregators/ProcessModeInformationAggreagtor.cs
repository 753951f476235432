using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// The servers' start type changed (service or process mode).
    /// </summary>
    public class ProcessModeInformationAggreagtor : PubSubEvent<ServersStartTypeChange>
    {
    }
}
