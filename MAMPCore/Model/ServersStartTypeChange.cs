namespace MAMPCore.Model
{
    /// <summary>
    /// How the servers run, the values of the settings' ServiceProcessType: as Windows services
    /// or as processes that the app starts.
    /// </summary>
    public static class EnumServerType
    {
        public const int service = 0;
        public const int process = 1;
    }

    /// <summary>
    /// A change of ServiceProcessType, from one way of running the servers to the other.
    /// </summary>
    public class ServersStartTypeChange
    {
        public int from { get; set; }
        public int to { get; set; }
    }

    /// <summary>
    /// The GroupType of an entry of the hosts tree: a host, a group made by the user, and the two
    /// groups the app makes itself (not stored), Inactive and Trash.
    /// </summary>
    public enum GroupType { Host = 0, Group = 1, InactiveGroup = 2, TrashGroup = 3 }

    /// <summary>
    /// The dynamic-DNS provider of a server alias, an id of the DNS providers; off (0, shown as
    /// "-") updates none.
    /// </summary>
    public static class EnumAliasDNSProvider
    {
        public const int off = 0;
    }
}
