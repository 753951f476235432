using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Aggregators
{
    /// <summary>
    /// Opens a folder in the system's file browser.
    /// </summary>
    public class WindowsExplorerOpenFolderAggregator : PubSubEvent<string>
    {
    }
}
