using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Long work started (true) or ended (false); the server monitor pauses meanwhile.
    /// </summary>
    public class GeneralWorkingStateAggregator : PubSubEvent<bool>
    {
    }
}
