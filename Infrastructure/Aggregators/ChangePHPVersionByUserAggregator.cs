using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// The user chose another PHP version; its warning is shown once.
    /// </summary>
    public class ChangePHPVersionByUserAggregator : PubSubEvent
    {
    }
}
