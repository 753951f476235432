namespace MAMPCore.Model
{
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// A MySQL database the app keeps, with the host it belongs to (extras: made by an installed package).
    /// </summary>
    public class Databases
    {
        public int id { get; set; }
        public bool extras { get; set; }
        public string GUID { get; set; }
        [NotMapped]
        public bool IsNewHost { get; set; }
        public string name { get; set; }
        public string virtualhostguid { get; set; }
        public int virtualhostid { get; set; }
        [NotMapped]
        public System.Collections.Generic.List<VirtualHostTables> Tables { get; set; } = new System.Collections.Generic.List<VirtualHostTables>();
    }

    /// <summary>
    /// A table name of a database as the server lists it, with the GUID it was read under.
    /// </summary>
    public class VirtualHostTables
    {
        public VirtualHostTables(string tableName, string guid)
        {
            TableName = tableName;
            GUID = guid;
        }

        public string TableName { get; set; }
        public string GUID { get; set; }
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

    /// <summary>
    /// A table of a database, and whether it is checked in the views.
    /// </summary>
    public class Tables
    {
        public int id { get; set; }
        public string databaseGUID { get; set; }
        public string hostGUID { get; set; }
        public bool IsChecked { get; set; }
        public string name { get; set; }
    }
}
