namespace ZENVOFEN.Views
{
    /// <summary>
    /// The MySQL version the database folder was last upgraded to (mysql_upgrade_info or
    /// dbversion.txt): 5.4, 5.5, 5.6 or 5.7.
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
