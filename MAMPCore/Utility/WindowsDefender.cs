namespace MAMPCore.Utility
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Checks for the antivirus that can hold up an Extras install: Windows Defender.
    /// </summary>
    public class AVTests
    {
        /// <summary>Whether the Windows Defender service (WinDefend) runs.</summary>
        public bool IsWindowsDefenderRunning()
        {
            return ServiceHelper.IsServiceActive("WinDefend");
        }
    }

    /// <summary>
    /// Adds and removes Windows Defender exclusions for a folder through PowerShell's
    /// Add-MpPreference / Remove-MpPreference; each call answers PowerShell's exit code, -1 when it
    /// could not be started.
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

        private static int RunPowerShell(string command)
        {
            try
            {
                var info = new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -Command \"" + command + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(info))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
