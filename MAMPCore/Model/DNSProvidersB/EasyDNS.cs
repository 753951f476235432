namespace MAMPCore.Model.DNSProvidersB
{
    /// <summary>
    /// easyDNS's update: "NOERROR" when the record holds the address; "NOACCESS" and others refuse.
    /// </summary>
    public class EasyDNS : DNSProviderBase
    {
        public EasyDNS(string user, string password, string ip, string host) : base(user, password, ip, host)
        {
        }

        protected override string UpdateAddress => "http://api.cp.easydns.com/dyn/generic.php?hostname={0}&myip={1}";

        protected override string[] SuccessAnswers => new[] { "NOERROR" };
    }
}
