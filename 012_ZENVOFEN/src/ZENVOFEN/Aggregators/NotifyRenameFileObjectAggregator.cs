using Prism.Events;

namespace ZENVOFEN.Aggregators
{
    /// <summary>
    /// A file or folder of the file manager was renamed on disk.
    /// </summary>
    public class NotifyRenameFileObjectAggregator : PubSubEvent<NotifyFileObjectRename>
    {
    }

    public class NotifyFileObjectRename
    {
        public string OldFullPath { get; set; }
        public string OldName { get; set; }
        public string FullPath { get; set; }
        public string Name { get; set; }
    }
}
