namespace MAMPCore.Utility
{
    using System;
    using System.Net.Mail;

    /// <summary>
    /// Checks of e-mail addresses the user types (certificates, extras' admin accounts).
    /// </summary>
    public static class EMailHelper
    {
        /// <summary>
        /// True when the whole text is one plain address such as name@example.test.
        /// </summary>
        public static bool IsEmailAddressValid(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }
            try
            {
                return new MailAddress(address).Address == address;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
