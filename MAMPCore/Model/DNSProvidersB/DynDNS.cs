namespace MAMPCore.Model.DNSProvidersB
{
    /// <summary>
    /// DynDNS's update: the dyndns2 protocol: "good" for a new address, "nochg" when the record already
    /// holds it; "badauth", "nohost" and others refuse.
    /// </summary>
    public class DynDNS : DNSProviderBase
    {
        public DynDNS(string user, string password, string ip, string host) : base(user, password, ip, host)
        {
        }

        protected override string UpdateAddress => "http://members.dyndns.org/nic/update?hostname={0}&myip={1}";

        protected override string[] SuccessAnswers => new[] { "good", "nochg" };
    }
}
