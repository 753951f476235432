using System.Collections.Generic;

namespace ZENVOFEN.Model
{
    /// <summary>
    /// A MySQL version that an application's data can come from or go to.
    /// </summary>
    public class MySQLVersionForAppSource
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// An application and the MySQL versions its databases can have, for moving databases between
    /// MySQL versions.
    /// </summary>
    public class MySQLAppSource
    {
        public string appname { get; set; }
        public List<MySQLVersionForAppSource> versions { get; set; } = new List<MySQLVersionForAppSource>();
    }
}
