namespace MAMPCore.Utility.MySQLModel
{
    /// <summary>A row of SHOW DATABASES.</summary>
    public class MySQLDatabase
    {
        public string Database { get; set; }
    }
}
