namespace MAMPCore.Model
{
    /// <summary>
    /// One of the stack's servers as the status list of the main window shows it; serverstate
    /// holds the state as the views set and compare it: 0 stopped, 1 between, 2 started.
    /// </summary>
    public class Server
    {
        public static class ServerState { public const int stopped = 0; public const int started = 2; }

        public string servername { get; set; }
        public string servericon { get; set; }
        public int serverstate { get; set; }
    }
}
