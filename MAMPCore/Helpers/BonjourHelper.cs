namespace MAMPCore.Helpers
{
    using System.Net;

    public static class BonjourHelper
    {
        /// <summary>
        /// The name this computer answers to on the local network through Bonjour (NAME.local):
        /// its host name without a domain.
        /// </summary>
        public static string GetDnsName()
        {
            return Dns.GetHostName().Split('.')[0];
        }
    }
}
