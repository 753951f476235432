namespace MAMPCore.Utility
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Windows Defender's exclusions for the folders an extra's installer writes (a host's
    /// document root, a PHP folder), set and taken off through PowerShell's MpPreference commands.
    /// </summary>
    public class AVManageExclusionsWD
    {
        public int AddExclusionGetExitCode(string path)
        {
            return RunPowerShell("Add-MpPreference -ExclusionPath '" + path.Replace("'", "''") + "'");
        }

        public int RemoveExclusionGetExitCode(string path)
        {
            return RunPowerShell("Remove-MpPreference -ExclusionPath '" + path.Replace("'", "''") + "'");
        }

        /// <summary>
        /// PowerShell's exit code; -1 when it cannot be started.
        /// </summary>
        private static int RunPowerShell(string command)
        {
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -Command \"" + command + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                }))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Add2LogDirectly("Could not run PowerShell for the Defender exclusion: " + e.Message);
                return -1;
            }
        }
    }
}
