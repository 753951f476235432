namespace MAMPCore.Model
{
    /// <summary>
    /// One of the stack's servers as the status list of the main window shows it.
    /// </summary>
    public class Server
    {
        public enum ServerState { stopped, started }

        public string servername { get; set; }
        public string servericon { get; set; }
        public ServerState serverstate { get; set; }
    }
}
