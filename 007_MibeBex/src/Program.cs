/*
 * Entry point of the tray process. It configures WinForms rendering, points the data directory at
 * the current user's folder and opens a log file under the base path. It quits if another process
 * with the same name is running; otherwise it shows the tray icon, runs a formless message loop
 * until the application exits, and then disposes the icon.
 */
using Logger;

using MAMPCore;
using MAMPCore.Settings;
using MAMPCore.Utility;

using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace MibeBex
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {                        
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // This sets the AppDomain value that a |DataDirectory| placeholder in a connection
            // string resolves to. It must precede creating the tray icon, whose constructors open
            // database contexts.
            AppDomain.CurrentDomain.SetData("DataDirectory", Settings.GetCurrentUserMAMPFolder());
            LoggerToFile log = new LoggerToFile(FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + @"logs\" + @"systray.log"));
            var thisprocessname = Process.GetCurrentProcess().ProcessName;
            log.Add2Log("I", "MAMPPRO Sys Tray ProcessName: " + thisprocessname);
            // The count includes this process, so more than one means another instance is already
            // running; for example, a count of 2 makes this copy return early.
            if (Process.GetProcesses().Count(p => p.ProcessName == thisprocessname) > 1)
            {
                log.Add2Log("I", "Shutting down, multiple instances of MAMPPRO Sys Tray are not allowed.");
                return;
            }
            using (BRIDATIASysTrayIcon i = new BRIDATIASysTrayIcon(log))
            {
                i.Display();
                // Runs without a main form, so the loop lasts until Application.Exit is called.
                // Only then does the using block dispose the tray icon.
                Application.Run();
            }
        }
    }
}
