namespace MAMPCore.Model
{
    /// <summary>
    /// A MySQL database the app keeps, with the host it belongs to.
    /// </summary>
    public class Databases
    {
        public int id { get; set; }
        public string GUID { get; set; }
        public string name { get; set; }
        public string virtualhostguid { get; set; }
    }

    /// <summary>
    /// Maps a database (by GUID) to one more host that uses it.
    /// </summary>
    public class DatabasesMapper
    {
        public int id { get; set; }
        public string guid_database { get; set; }
        public string guid_virtualhost { get; set; }
    }
}
