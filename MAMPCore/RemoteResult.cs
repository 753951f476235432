namespace MAMPCore.Utility
{
    /// <summary>
    /// The outcome of a remote operation (publish, import, check validity) for its post-operation
    /// handler: the message to show, its detail, the operation type and whether it was cancelled.
    /// </summary>
    public class RemoteResult
    {
        public string Message { get; set; }
        public string MessageDetail { get; set; }
        /// <summary>0 publish, 1 import, 2 check validity.</summary>
        public int typeRemote { get; set; }
        public bool IsCanceled { get; set; }
    }
}

namespace MAMPCore.Utility
{
    using System;

    /// <summary>
    /// What the remote scripts are prepared for: fetching the site (import), sending it
    /// (publish) or only checking the server's requirements.
    /// </summary>
    public enum EnumRemoteType
    {
        Download,
        Upload,
        Check
    }

    /// <summary>
    /// A host's protocolType, in the order the protocol list shows them: 0 plain FTP, then FTP with
    /// implicit SSL, FTP with explicit TLS, SFTP with password.
    /// </summary>
    public enum EnumRemoteProtocolType
    {
        Ftp_with_ssl = 1,
        Ftp_with_tls = 2,
        Secure_ftp = 3
    }

    /// <summary>
    /// A failed remote step: a short info text, the detail message and the error code shown to the user.
    /// </summary>
    public class ExceptionRemote : Exception
    {
        public string info { get; }
        public string message { get; }
        public int errcode { get; }

        public ExceptionRemote(string info, string message, int errcode) : base(message)
        {
            this.info = info;
            this.message = message;
            this.errcode = errcode;
        }
    }

    /// <summary>
    /// The public folder search's state: done (result) and the folder found, null on a timeout.
    /// </summary>
    public class ResultCheckPublicRemoteFolder
    {
        public bool result { get; set; }
        public string folder { get; set; }
    }
}
