namespace MAMPCore.Utility
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Starts the stack's programs: path + filename with arguments, in the program's folder unless
    /// a working directory is given.
    /// </summary>
    public static class ProcessStartHelper
    {
        private static Process Start(string path, string filename, string arguments, string workingDirectory = null, bool redirect = false)
        {
            var file = FileManager.ClearExcessBackSlashes(path + filename);
            var folder = workingDirectory ?? FileManager.ClearExcessBackSlashes(path);
            var startInfo = new ProcessStartInfo(file, arguments ?? string.Empty)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = redirect,
                RedirectStandardError = redirect,
                // A working directory is not mapped by MONO_IOMAP, so it takes this system's separator.
                WorkingDirectory = folder.Replace('\\', Path.DirectorySeparatorChar),
            };
            return Process.Start(startInfo);
        }

        /// <summary>
        /// Starts the program and returns its process id at once.
        /// </summary>
        public static int DoShellExecuteCommandProcessIDBlockUI(string path, string filename, string arguments, string workingDirectory = null)
        {
            return Start(path, filename, arguments, workingDirectory).Id;
        }

        /// <summary>
        /// Starts the program on a background thread; the process id goes to result, a failure to
        /// start goes to error.
        /// </summary>
        public static void DoShellExecuteCommandProcessIDErrorResultHandler(string path, string filename, string arguments,
            ServiceHelper.HandleRequestWithProcessID result, ServiceHelper.HandleErrorRequest error)
        {
            new Thread(() =>
            {
                int id;
                try
                {
                    id = Start(path, filename, arguments).Id;
                }
                catch (Exception e)
                {
                    error?.Invoke(e);
                    return;
                }
                result?.Invoke(id);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs the program to its end: exit code 0 calls request, anything else (or a failure to
        /// start) calls error.
        /// </summary>
        public static void DoShellExecuteCommandWithErrorHandler(string path, string filename, string arguments,
            ServiceHelper.HandleRequest request, ServiceHelper.HandleRequest error)
        {
            bool succeeded;
            try
            {
                using (var process = Start(path, filename, arguments))
                {
                    process.WaitForExit();
                    succeeded = process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Add2LogDirectly("Could not run " + filename + ": " + e.Message);
                succeeded = false;
            }
            if (succeeded)
            {
                request?.Invoke();
            }
            else
            {
                error?.Invoke();
            }
        }

        /// <summary>
        /// DoShellExecuteCommandWithErrorHandler on a background thread (openssl's steps of a
        /// certificate).
        /// </summary>
        public static void DoShellExecuteCommandWithErrorHandlerOkHandler(string path, string filename, string arguments,
            ServiceHelper.HandleRequest ok, ServiceHelper.HandleRequest error)
        {
            new Thread(() => DoShellExecuteCommandWithErrorHandler(path, filename, arguments, ok, error)).Start();
        }

        /// <summary>
        /// Runs the program to its end on the calling thread and returns what it printed; a failure
        /// to start is logged and gives an empty string.
        /// </summary>
        public static string DoShellExecuteCommandWithResultNonThread(string path, string filename, string arguments)
        {
            try
            {
                using (var process = Start(path, filename, arguments, null, true))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output + error.Result;
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Add2LogDirectly("Could not run " + filename + ": " + e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs the program to its end on a background thread; what it printed goes to result, a
        /// failure to start goes to error.
        /// </summary>
        public static void DoShellExecuteCommandErrorResultHandler(string path, string filename, string arguments,
            ServiceHelper.HandleRequestWithResult result, ServiceHelper.HandleErrorRequest error)
        {
            new Thread(() =>
            {
                string output;
                try
                {
                    using (var process = Start(path, filename, arguments, null, true))
                    {
                        var errorText = process.StandardError.ReadToEndAsync();
                        output = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        output += errorText.Result;
                    }
                }
                catch (Exception e)
                {
                    error?.Invoke(e);
                    return;
                }
                result?.Invoke(output);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs the program to its end on the calling thread: each line it prints goes to output,
        /// all of it to result at the end, a failure to start to error. Returns the process id
        /// (0 when it did not start).
        /// </summary>
        public static int DoShellExecuteCommandErrorResultEventOutputBlockUI(string path, string filename, string arguments,
            ServiceHelper.HandleRequestWithResult result = null, ServiceHelper.HandleErrorRequest error = null, ServiceHelper.HandleRequestWithResult output = null)
        {
            try
            {
                using (var process = Start(path, filename, arguments, null, true))
                {
                    var all = new System.Text.StringBuilder();
                    DataReceivedEventHandler onLine = (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            return;
                        }
                        lock (all)
                        {
                            all.AppendLine(e.Data);
                        }
                        output?.Invoke(e.Data);
                    };
                    process.OutputDataReceived += onLine;
                    process.ErrorDataReceived += onLine;
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    result?.Invoke(all.ToString());
                    return process.Id;
                }
            }
            catch (Exception e)
            {
                error?.Invoke(e);
                return 0;
            }
        }

        /// <summary>
        /// DoShellExecuteCommandErrorResultEventOutputBlockUI on a background thread, each printed
        /// line raised through output.
        /// </summary>
        public static void DoShellExecuteCommandErrorResultEventOutput(string path, string filename, string arguments,
            ServiceHelper.HandleRequestWithResult result, ServiceHelper.HandleErrorRequest error, EventHandler<ProcessEventArgs> output)
        {
            new Thread(() => DoShellExecuteCommandErrorResultEventOutputBlockUI(path, filename, arguments, result, error,
                line => output?.Invoke(null, new ProcessEventArgs(line)))) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Starts the program and returns its process id without waiting; the caller waits on the id.
        /// </summary>
        public static int DoShellExecuteCommandErrorResultEventOutputBlockUIForSimpleNoWait(string path, string filename, string arguments)
        {
            return Start(path, filename, arguments).Id;
        }

        /// <summary>
        /// Starts a program with its window shown (through the shell) from a background thread;
        /// started goes to ok, a failure to error.
        /// </summary>
        public static void DoStartProcessShowWindowFromBackground(string path, string filename, string arguments,
            ServiceHelper.HandleRequest ok, ServiceHelper.HandleErrorRequest error)
        {
            new Thread(() =>
            {
                try
                {
                    Process.Start(new ProcessStartInfo(path + filename, arguments ?? string.Empty) { UseShellExecute = true });
                }
                catch (Exception e)
                {
                    error?.Invoke(e);
                    return;
                }
                ok?.Invoke();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs a program of the base folder (filename relative to it) on a background thread and
        /// waits for it; two seconds later (so that a service it installs or removes has settled)
        /// request follows. A failure to start is logged and request is not called.
        /// </summary>
        public static void DoShellExecuteCommandWithHandlerExt(string filename, string arguments, ServiceHelper.HandleRequest request)
        {
            new Thread(() =>
            {
                try
                {
                    SimpleLogger.Add2LogDirectly("ShellExecute: " + filename + " " + arguments);
                    using (var process = Start(Settings.Settings.GetBaseMampPath() + "\\", filename, arguments))
                    {
                        process.WaitForExit();
                    }
                    Thread.Sleep(2000);
                }
                catch (Exception e)
                {
                    SimpleLogger.Add2LogDirectly("Error starting process " + filename + ": " + e.Message);
                    return;
                }
                request?.Invoke();
            }).Start();
        }

        /// <summary>
        /// Runs a system command (found on the PATH) to its end on the calling thread and returns
        /// what it printed; empty when it cannot be started.
        /// </summary>
        public static string DoShellExecuteSystemCommandWaitForOutputUIBlocking(string command, string arguments)
        {
            return DoShellExecuteCommandWithResultNonThread(string.Empty, command, arguments);
        }
    }
}
