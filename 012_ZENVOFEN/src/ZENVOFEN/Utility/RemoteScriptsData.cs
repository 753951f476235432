using System.Collections.Generic;

namespace ZENVOFEN.Utility
{
    /// <summary>
    /// The remote scripts' config.json.php: the web server type, the lowest PHP version and the
    /// remote database account.
    /// </summary>
    public class RemoteConfigJson
    {
        public string serverType { get; set; }
        public string min_php_version { get; set; }
        public string db_server { get; set; }
        public string db_name { get; set; }
        public string db_username { get; set; }
        public string db_password { get; set; }
    }

    /// <summary>
    /// config.json.php of the older script set, which has no PHP version.
    /// </summary>
    public class RemoteConfigJsonOld
    {
        public string serverType { get; set; }
        public string db_server { get; set; }
        public string db_name { get; set; }
        public string db_username { get; set; }
        public string db_password { get; set; }
    }

    /// <summary>
    /// A remote script's answer: result 0 for success, else an error code with its descriptions.
    /// </summary>
    public class RemoteErrorResult
    {
        public int result { get; set; }
        public Dictionary<string, string> errorDescription { get; set; }
    }

    /// <summary>
    /// The remote database structure file that the import reads before the export.
    /// </summary>
    public class RemoteOperationsStructureDatabase
    {
    }

    /// <summary>
    /// A server's state as ActiveServers holds it (serverstate).
    /// </summary>
    public enum EnumServerState
    {
        Running = MAMPCore.Model.Server.ServerState.started
    }
}
