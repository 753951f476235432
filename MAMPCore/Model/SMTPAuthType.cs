namespace MAMPCore.Model
{
    /// <summary>
    /// A security choice of the SMTP relay (SSL or plain text), as its list shows it.
    /// </summary>
    public class SMTPAuthType
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
