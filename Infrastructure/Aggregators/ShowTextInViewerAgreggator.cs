using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Carries a text to the views that show it, such as a server's answer.
    /// </summary>
    public class ShowTextInViewerAgreggator : PubSubEvent<string>
    {
    }
}
