namespace MAMPCore.Utility
{
    using System;
    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// Lists the modules (DLLs) loaded by the running Apache and MySQL processes, for the log.
    /// </summary>
    public class ProcessModules
    {
        public string AttachToProcessAndGetModules()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string name in new[] { Constants.PROC_APACHE, Constants.PROC_MYSQL })
            {
                foreach (Process process in Process.GetProcessesByName(name))
                {
                    sb.AppendLine(name + " (" + process.Id + "):");
                    try
                    {
                        foreach (ProcessModule module in process.Modules)
                        {
                            sb.AppendLine("  " + module.FileName);
                        }
                    }
                    catch (Exception e)
                    {
                        // Modules of a process of another user or bit width cannot be read.
                        sb.AppendLine("  modules not readable: " + e.Message);
                    }
                }
            }
            return sb.ToString();
        }
    }
}
