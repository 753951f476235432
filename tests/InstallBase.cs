using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Suite.Tests
{
    /// <summary>
    /// A fresh install base in a temporary folder: the programs built into out/ are copied in, and
    /// run there under Mono, as the README starts them.
    /// </summary>
    public sealed class InstallBase : IDisposable
    {
        /// <summary>
        /// Found once by walking up from the test binaries to the folder that holds suite.sln. If
        /// none does, GetDirectoryName reaches null at the root and Path.Combine throws.
        /// </summary>
        public static readonly string Out = Path.Combine(FindRoot(), "out");
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "suite-" + Guid.NewGuid().ToString("N"));
        private readonly System.Collections.Generic.List<Process> started = new System.Collections.Generic.List<Process>();

        public InstallBase()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "logs"));
            // Only .exe, .dll and .config files are copied. Nothing else in out/ reaches the base.
            foreach (var file in Directory.GetFiles(Out).Where(f => f.EndsWith(".exe") || f.EndsWith(".dll") || f.EndsWith(".config")))
            {
                File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            }
        }

        private static string FindRoot()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "suite.sln")))
            {
                // Trimming the trailing slash stops GetDirectoryName from returning the same
                // folder, which would loop forever.
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        /// <summary>
        /// Backslashes become slashes so the Windows-style relative paths used by the tests and by
        /// Constants resolve on this file system.
        /// </summary>
        public string PathOf(string relative) => Path.Combine(Dir, relative.Replace('\\', '/'));

        public void Write(string relative, string text, bool executable = false)
        {
            var path = PathOf(relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            if (executable)
            {
                Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            }
        }

        /// <summary>
        /// A missing file reads as empty, so callers can poll with Contains before the file exists.
        /// </summary>
        public string Read(string relative) => File.Exists(PathOf(relative)) ? File.ReadAllText(PathOf(relative)) : string.Empty;

        /// <summary>Starts a long sleep under the given process name, as a stand-in for that program.</summary>
        public Process StartNamed(string name)
        {
            // A copy of sleep is made under the wanted name so the process runs under that name.
            // One copy per name is reused.
            var copy = PathOf("fake/" + name);
            if (!File.Exists(copy))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy("/bin/sleep", copy);
                Process.Start("chmod", "+x \"" + copy + "\"").WaitForExit();
            }
            var process = Process.Start(new ProcessStartInfo(copy, "300") { UseShellExecute = false });
            started.Add(process);
            return process;
        }

        /// <summary>Runs a program of the base folder under Mono and returns its exit code and output.</summary>
        public (int code, string output) Run(string exe, string arguments, string workingDirectory = null)
        {
            var info = new ProcessStartInfo("mono", "\"" + PathOf(exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workingDirectory ?? Dir,
            };
            // MONO_IOMAP=all lets the program's backslash and mixed-case paths resolve under Mono.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit. Otherwise a full pipe would block
                // the child, and both would wait forever.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>
        /// Kills every started process before deleting the folder. Errors are ignored because a
        /// process may already have exited.
        /// </summary>
        public void Dispose()
        {
            foreach (var process in started)
            {
                try { process.Kill(); } catch (Exception) { }
            }
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }
    }
}
