using MAMPCore.Model;

namespace MAMPCore.Utility
{
    /// <summary>What the cloud found for a host: the id of its file, or the file's new name.</summary>
    public class CloudChangeData
    {
        public VirtualHosts host { get; set; }
        public string cloudFileId { get; set; }
        public string newName { get; set; }
    }

    /// <summary>A host whose file on the cloud changed (change) or was renamed there (rename).</summary>
    public class HostCloudChange
    {
        public VirtualHosts host { get; set; }
        public bool change { get; set; }
        public bool rename { get; set; }
    }

    /// <summary>A host renamed locally, whose cloud file (by id) still has the old name.</summary>
    public class CloudOldNameNewName
    {
        public string cloudFileId { get; set; }
        public string oldName { get; set; }
        public string newName { get; set; }
        public string GUID { get; set; }
    }
}
