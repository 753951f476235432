namespace MAMPCore.Model
{
    using System;

    /// <summary>
    /// The stored public address and when it was stored.
    /// </summary>
    public class PublicIPModel
    {
        public string publicip { get; set; }
        public DateTime datetime { get; set; }
    }
}
