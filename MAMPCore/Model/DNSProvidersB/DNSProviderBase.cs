namespace MAMPCore.Model.DNSProvidersB
{
    using System;
    using System.Net;
    using System.Text;

    /// <summary>
    /// One update of a host's record at a dynamic-DNS provider: a GET of the provider's update
    /// address for the host with the new address, signed in with the account by HTTP basic
    /// authentication. The first word of the provider's answer tells whether it took the address.
    /// </summary>
    public abstract class DNSProviderBase
    {
        protected readonly string user;
        protected readonly string password;
        protected readonly string ip;
        protected readonly string host;

        protected DNSProviderBase(string user, string password, string ip, string host)
        {
            this.user = user;
            this.password = password;
            this.ip = ip;
            this.host = host;
        }

        /// <summary>
        /// The provider's update address, {0} standing for the host and {1} for the address.
        /// </summary>
        protected abstract string UpdateAddress { get; }

        /// <summary>
        /// The first words of the answers that mean the record now holds the address.
        /// </summary>
        protected abstract string[] SuccessAnswers { get; }

        /// <summary>
        /// Sends the update; true when the provider answers that the record holds the address.
        /// A failed request throws.
        /// </summary>
        public bool UpdateIP()
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
                client.Headers[HttpRequestHeader.UserAgent] = Constants.mampServiceDNSfullname;
                string answer = client.DownloadString(string.Format(UpdateAddress, Uri.EscapeDataString(host), Uri.EscapeDataString(ip))).Trim();
                string word = answer.Split(' ', '\r', '\n')[0];
                return Array.IndexOf(SuccessAnswers, word) >= 0;
            }
        }
    }
}
