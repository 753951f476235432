using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// The servers were started or stopped: the views refresh what depends on them.
    /// </summary>
    public class StartOrStopServersAgregator : PubSubEvent
    {
    }
}
