namespace MAMPCore.Utility
{
    /// <summary>
    /// The system's hosts file, where the virtual hosts' names point at this machine.
    /// </summary>
    public class HostsFileManager
    {
        public string GetPathToHostsFile()
        {
            return System.Environment.SystemDirectory + Constants.hostsfilelocation;
        }
    }
}
