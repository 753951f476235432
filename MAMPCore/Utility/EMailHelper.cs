namespace MAMPCore.Utility
{
    using System;
    using System.Net.Mail;

    public static class EMailHelper
    {
        /// <summary>Whether the text is one plain e-mail address (name@domain).</summary>
        public static bool IsEmailAddressValid(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }
            try
            {
                var parsed = new MailAddress(address);
                return parsed.Address == address.Trim() && parsed.Host.Contains(".");
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
