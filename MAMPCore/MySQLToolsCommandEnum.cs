namespace MAMPCore.Model
{
    /// <summary>The MySQL tools the main app runs: check and repair (mysqlcheck), upgrade (mysql_upgrade).</summary>
    public enum MySQLToolsCommandEnum
    {
        Check,
        Repair,
        Upgrade,
    }
}
