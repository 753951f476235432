namespace MAMPCore.Model
{
    /// <summary>
    /// A host whose record a dynamic-DNS provider keeps.
    /// </summary>
    public class VirtualHostsDNSProvidersMap
    {
        public int iddnsprovider { get; set; }
        public string virtualhostname { get; set; }
    }
}
