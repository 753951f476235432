namespace MAMPCore
{
    using Apps = MAMPCore.Settings.Settings.MAMPApplications;

    /// <summary>
    /// The name shown to the user for an application type (Settings.MAMPApplications as int).
    /// </summary>
    public static class GetNameBasedOnAppType
    {
        public static string GetName(int typeApp)
        {
            switch ((Apps)typeApp)
            {
                case Apps.apache:
                    return "Apache";
                case Apps.apachessl:
                    return "Apache SSL";
                case Apps.mysql:
                    return "MySQL";
                case Apps.smtp:
                    return "SMTP";
                default:
                    return ((Apps)typeApp).ToString();
            }
        }
    }
}
