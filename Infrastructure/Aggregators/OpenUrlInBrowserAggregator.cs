using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to open the published address in a browser.
    /// </summary>
    public class OpenUrlInBrowserAggregator : PubSubEvent<string>
    {
    }
}
