namespace ZENVOFEN.Views
{
    /// <summary>
    /// The MySQL version the database folder was last upgraded to (mysql_upgrade_info or
    /// dbversion.txt), as the start reads it: FiveFour is 5.5 or older, FiveFive 5.6, FiveSix 5.7
    /// (the bundled server's) and FiveSeven a text that names none of them.
    /// </summary>
    public enum MySQLVersion
    {
        FiveFour,
        FiveFive,
        FiveSix,
        FiveSeven
    }

    /// <summary>
    /// One MySQL installation a database transfer reads from or writes to.
    /// </summary>
    public class MySQLVersionData
    {
    }

    /// <summary>
    /// One version of a MySQL installation a database transfer moves between.
    /// </summary>
    public class MySQLSingleVersion
    {
    }
}
