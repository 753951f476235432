namespace MAMPCore.Helpers
{
    using System;
    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// The modules (libraries) that the running Apache and MySQL servers have loaded, for the
    /// debug log and the summary.
    /// </summary>
    public class ProcessModules
    {
        /// <summary>
        /// One block per running httpd or mysqld process: its name and id, then one line per
        /// module with its path. A process whose modules cannot be read gets the reason instead.
        /// </summary>
        public string AttachToProcessAndGetModules()
        {
            var sb = new StringBuilder();
            foreach (var name in new[] { Constants.PROC_APACHE, Constants.PROC_MYSQL })
            {
                foreach (var process in Process.GetProcessesByName(name))
                {
                    sb.AppendLine(process.ProcessName + " (" + process.Id + ")");
                    try
                    {
                        foreach (ProcessModule module in process.Modules)
                        {
                            sb.AppendLine("    " + module.FileName);
                        }
                    }
                    catch (Exception exc)
                    {
                        sb.AppendLine("    " + exc.Message);
                    }
                }
            }
            return sb.ToString();
        }
    }
}
