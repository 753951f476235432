using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens a mailto address with the system's mail program.
    /// </summary>
    public class OpenEmailUrlOnSystemAggreagtor : PubSubEvent<string>
    {
    }
}
