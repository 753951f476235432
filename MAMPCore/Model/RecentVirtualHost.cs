namespace MAMPCore.Model
{
    /// <summary>A recently selected host: its GUID, and its place in the list (highest Sort first).</summary>
    public class RecentVirtualHost
    {
        public string Guid { get; set; }
        public int Sort { get; set; }
    }
}
