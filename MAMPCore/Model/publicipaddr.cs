namespace MAMPCore.Model
{
    using System;

    /// <summary>
    /// The public address last sent to the DNS providers, as the public-IP data file
    /// (Constants.servicesbindataPublicIp) stores it.
    /// </summary>
    public class publicipaddr
    {
        public string publicip { get; set; }
        public DateTime datetime { get; set; }
    }
}
