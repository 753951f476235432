namespace MAMPCore.Utility
{
    using System.Collections.Generic;

    /// <summary>
    /// The access rights of a user on a list of folders.
    /// </summary>
    public class PermissionPathData
    {
        public string computeruser { get; set; }
        public List<PermissionData> allpaths { get; set; }
    }
}
