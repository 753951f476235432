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
