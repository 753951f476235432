namespace MAMPCore.Model
{
    /// <summary>
    /// An extra (package) installed into a host, as the installer saved it.
    /// </summary>
    public class PackageInstalled
    {
        public int id { get; set; }
        public int virtualhostid { get; set; }
        public bool active { get; set; }
        public string adminUrlString { get; set; }
        public int apiVersion_A { get; set; }
        public string dbname { get; set; }
        public string description { get; set; }
        public bool enabled { get; set; }
        public string GUID { get; set; }
        public string logoImage { get; set; }
        public string logourl { get; set; }
        public string manifestUrlString { get; set; }
        public bool multi_A { get; set; }
        public string openInBrowserUrlString { get; set; }
        public string packagename { get; set; }
        public int requiredPort { get; set; }
        public string sitename { get; set; }
        public string sitepath { get; set; }
        public string sitepathadmin { get; set; }
        public bool SSLRequired { get; set; }
        public string startpage { get; set; }
        public string tablePrefix_A { get; set; }
        public string unistallPaths { get; set; }
        public string version { get; set; }
    }

    /// <summary>
    /// A host and one of its installed packages, queued for removal.
    /// </summary>
    public class HostPackagesBundle
    {
        public VirtualHosts host { get; set; }
        public PackageInstalled package { get; set; }
    }

    /// <summary>
    /// Data of the running extras installer, carried by the model.
    /// </summary>
    public class MAMPInstallerData
    {

    }
}
