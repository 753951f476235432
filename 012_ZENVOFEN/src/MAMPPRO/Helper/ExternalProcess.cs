/*
 * Brings another process's main window to the foreground through the Win32 SetForegroundWindow
 * call, after checking that the process still exists.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MAMPPRO.Helper
{
    public class ExternalProcess
    {
        [DllImport("User32.dll")]
        private static extern Boolean SetForegroundWindow(IntPtr handle);

        public static bool SetExternalWindowToForeground(Process prc)
        {
            Process externalProcess;
            try
            {
                // Looking the process up again by Id throws ArgumentException once it has exited;
                // that case leaves externalProcess null so the window call is skipped.
                externalProcess = Process.GetProcessById(prc.Id);
            }
            catch (ArgumentException)
            {
                externalProcess = null;
            }
            if (externalProcess != null)
            {
                SetForegroundWindow(externalProcess.MainWindowHandle);
            }
            // Returns true whether or not the process was found.
            return true;
        }
    }
}
