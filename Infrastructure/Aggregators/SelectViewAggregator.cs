using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Asks the shell to show one of its pages.
    /// </summary>
    public class SelectViewAggregator : PubSubEvent<Infrastructure.Model.SelectViewType>
    {
    }
}
