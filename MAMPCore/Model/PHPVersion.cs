namespace MAMPCore.Model
{
    /// <summary>
    /// A PHP version the stack has under bin\php\php&lt;version&gt; (a row of Model.PHPVersion).
    /// </summary>
    public class PHPVersion
    {
        public int id { get; set; }
    }

    /// <summary>
    /// A PHP version as the version lists of the views and the repository window show it.
    /// </summary>
    public class PHPVersionBundle
    {
        public string phpversion { get; set; }
    }

    /// <summary>
    /// A PHP cache module the settings can choose (a row of Model.PHPCacheVersions).
    /// </summary>
    public class PHPCacheVersions
    {
        public int id { get; set; }
    }

    /// <summary>
    /// A PHP version the download repository offers, with its archive's MD5.
    /// </summary>
    public class PHPVersionRepository
    {
        public string md5 { get; set; }
        public string phpversion { get; set; }
    }

    /// <summary>
    /// An Apache module of the modules list.
    /// </summary>
    public class ApacheModule
    {
        /// <summary>The module's row in the settings database (Model.ApacheModule24).</summary>
        public int id { get; set; }
    }

    /// <summary>A memory size choice of memcached (a row of Model.memcacheMemoryTypes).</summary>
    public class memcacheMemoryType
    {
        public int id { get; set; }
    }

    /// <summary>A log level choice of memcached (a row of Model.memcacheLogTypes).</summary>
    public class memcacheLogType
    {
        public int id { get; set; }
    }
}
