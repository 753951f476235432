namespace MAMPCore.Utility
{
    /// <summary>
    /// The binding context of the self-signed certificate window; the window reads its fields
    /// from its text boxes and hands them to the certificate request (WindowBase.CreateSSLRequestWithV3Data).
    /// </summary>
    public class SSLCreationParameters
    {
    }
}
