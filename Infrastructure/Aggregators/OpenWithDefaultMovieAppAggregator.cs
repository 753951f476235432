using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens a file item with the default movie program.
    /// </summary>
    public class OpenWithDefaultMovieAppAggregator : PubSubEvent<object>
    {
    }
}
