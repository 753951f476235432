/*
 * Starts a program elevated and hidden through the shell, logs its command line to a text file
 * under C:\temp, waits for it to exit, then pauses and runs at most one callback. Any exception is
 * added to the same log and rethrown to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ServiceManager
{
    public class ServiceManager
    {
        public delegate void HandleRequest();
        public delegate void HandleRequestSingleServiceInstall(bool b, HandleRequest r, int appversion);

        /// <summary>
        /// The program path is pathMamp and filename joined as is, so pathMamp must end in a
        /// separator when filename is not empty.
        /// </summary>
        public static void DoWithShellExecuteCommandExceptionRaiseBlockUI(
                string pathMamp,
                string filename, 
                string arguments,
                HandleRequest request,
                HandleRequestSingleServiceInstall singleRequest = null,
                HandleRequest relayMethod = null,
                int MySQLVersion = 0)
        {
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = pathMamp + filename;
                processStartInfo.Arguments = arguments;
                processStartInfo.CreateNoWindow = true;
                // Shell execution must be on for the "runas" verb to request elevation.
                processStartInfo.UseShellExecute = true;
                processStartInfo.Verb = "runas";
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Each call appends the command line and arguments to the log, one per line; the
                // folder is created first if it is missing.
                Directory.CreateDirectory(@"C:\temp");
                File.AppendAllText(@"C:\temp\outexec.txt", pathMamp + filename);
                File.AppendAllText(@"C:\temp\outexec.txt", "\n");
                File.AppendAllText(@"C:\temp\outexec.txt", arguments);
                File.AppendAllText(@"C:\temp\outexec.txt", "\n");
                Process process = Process.Start(processStartInfo);
                // Blocks with no timeout until the process ends.
                process.WaitForExit();

                File.AppendAllText(@"C:\temp\outexec.txt", "WaitForExit");
                File.AppendAllText(@"C:\temp\outexec.txt", "\n");

                // HasExited is already true after WaitForExit; if the loop ran, each sleep would
                // be 500 ms longer than the last, and it throws after the 10500 ms sleep.
                int total = 0;
                while (!process.HasExited)
                {
                    total += 500;
                    Thread.Sleep(total);
                    if (total > 10000)
                        throw new Exception("Could not stop service in requested time");
                }


                
                Thread.Sleep(5000);

                // request takes priority; singleRequest runs only when request is null.
                if (request != null)
                    request();
                else if( singleRequest != null)
                {
                    // The flag tells singleRequest whether relayMethod was given; relayMethod is
                    // passed either way, null in the else branch.
                    if( relayMethod != null)
                    {
                        singleRequest(true, relayMethod, MySQLVersion);
                    }
                    else
                    {
                        singleRequest(false, relayMethod, MySQLVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is written without a trailing newline.
                File.AppendAllText(@"C:\temp\outexec.txt", ex.Message.ToString());
                throw ex;
            }
        }
    }
}
