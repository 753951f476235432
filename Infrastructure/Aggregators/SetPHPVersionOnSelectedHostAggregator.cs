using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Sets a PHP version on the selected host.
    /// </summary>
    public class SetPHPVersionOnSelectedHostAggregator : PubSubEvent<PHPVersionBundle>
    {
    }
}
