namespace MAMPCore.Model
{
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// A file or folder the user keeps as an asset.
    /// </summary>
    public class Assets
    {
        public int id { get; set; }
        public string Guid { get; set; }
        public bool IsFolder { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// An alias of a host (hostid), with its name resolution and DNS provider.
    /// </summary>
    public class VirtualHostServerAlias
    {
        public int id { get; set; }
        public int hostid { get; set; }
        public int dnsprovider { get; set; }
        public string GUID { get; set; }
        public bool localnameresolution { get; set; }
        public string serveralias { get; set; }
    }

    /// <summary>
    /// A recently selected host (by GUID); Sort orders the list. Name, the host's name that the
    /// list shows, is not stored: it is taken from the host as the list is loaded or the host added.
    /// </summary>
    public class RecentVirtualHost
    {
        public string Guid { get; set; }
        public int Sort { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string Name { get; set; }
    }

    /// <summary>
    /// A web browser installed on the system.
    /// </summary>
    public class Browser
    {
        public string Name { get; set; }

        /// <summary>The browser's program.</summary>
        public string ExePath { get; set; }

        /// <summary>The file that holds the browser's icon.</summary>
        public string IconPath { get; set; }
    }

    /// <summary>
    /// A Redis log level the settings offer.
    /// </summary>
    public class RedisLogInfo
    {
        public int id { get; set; }
        public string logtype { get; set; }
    }

    /// <summary>
    /// A port of one of the stack's programs that is taken, and the free one offered instead.
    /// </summary>
    public class PortsUsed
    {
        public int port { get; set; }
        public int portNew { get; set; }
        public int typeApp { get; set; }
    }

    /// <summary>
    /// A process of the stack the app watches.
    /// </summary>
    public class AppProcessData
    {

    }

    /// <summary>
    /// A predefined default of the app settings.
    /// </summary>
    public class AppPredefinedDefault
    {

    }

    /// <summary>
    /// A row of the cache data table.
    /// </summary>
    public class phpcachesdatael
    {
        public int id { get; set; }
        public string text { get; set; }
    }

    /// <summary>
    /// A row of the cache data table.
    /// </summary>
    public class phpcachesdataelva
    {
        public int id { get; set; }
        public string text { get; set; }
    }
}
