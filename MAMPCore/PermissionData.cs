namespace MAMPCore.Utility
{
    public class PermissionData
    {
        public bool success { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        /// <summary>
        /// FileSystemRights is a flags enum, so several rights combine in one value.
        /// </summary>
        public System.Security.AccessControl.FileSystemRights rights { get; set; }
    }
}
