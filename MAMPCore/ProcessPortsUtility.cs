namespace MAMPCore.Utility
{
    using System;
    using System.Diagnostics;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Finds the program that holds a local TCP port, from the listening sockets netstat lists.
    /// </summary>
    public static class ProcessPortsUtility
    {
        /// <summary>
        /// The process name listening on the port; empty when none is found.
        /// </summary>
        public static string GetProcessNameByUsedPort(int port)
        {
            string netstat = ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(string.Empty, "netstat", "-ano -p TCP");
            foreach (string line in (netstat ?? string.Empty).Split('\n'))
            {
                // "  TCP    0.0.0.0:80    0.0.0.0:0    LISTENING    1234"
                Match m = Regex.Match(line, @"^\s*TCP\s+\S*:(\d+)\s+\S+\s+LISTENING\s+(\d+)", RegexOptions.IgnoreCase);
                if (m.Success && m.Groups[1].Value == port.ToString())
                {
                    try
                    {
                        return Process.GetProcessById(int.Parse(m.Groups[2].Value)).ProcessName;
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
            }
            return string.Empty;
        }
    }
}
