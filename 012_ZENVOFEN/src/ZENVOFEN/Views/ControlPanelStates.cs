namespace ZENVOFEN.Views
{
    /// <summary>
    /// The position of each server in the data's ActiveServers.
    /// </summary>
    public enum ActiveServerIndex
    {
        ApacheServer = 0,
        NginxServer = 1,
        MySQLServer = 2,
        MampDNSService = 3,
        SMTPService = 4,
        MemcachedServer = 5,
        RedisServer = 6,
    }

    /// <summary>
    /// A server's serverstate: 0 stopped, 1 on the way between, 2 running.
    /// </summary>
    public enum State
    {
        Stopped = 0,
        WaitingToStart = 1,
        WaitingToStop = 1,
        Stopping = 1,
        Running = 2,
    }

    /// <summary>
    /// The serverstate a server has until its first status check.
    /// </summary>
    public enum ServerState
    {
        Undefined = -1,
    }

    /// <summary>
    /// The data's ServiceProcessType: the stack's servers run as services (0) or as processes
    /// of the app (1).
    /// </summary>
    public enum ServiceProcessMode
    {
        ServiceMode = 0,
        ProcessMode = 1,
    }

    /// <summary>
    /// The same setting as the start of the servers sees it: in process mode (1) the app starts
    /// the web servers' programs itself.
    /// </summary>
    public enum ServiceProcess
    {
        NotStartApplication = 0,
        StartApplication = 1,
    }
}
