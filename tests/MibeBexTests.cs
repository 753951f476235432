using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MAMPCore.Model;
using MibeBex;
using Xunit;
using Settings = MAMPCore.Settings.Settings;

namespace Suite.Tests
{
    public class MibeBexTests : IDisposable
    {
        // The tray's base folder here is the tests' own output folder (where MAMPCore.dll lies).
        private readonly string baseDir = Settings.GetBaseMampPath().TrimEnd('\\');
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "tray-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Restored in Dispose so a change of working directory during one test does not reach
        /// later tests.
        /// </summary>
        private readonly string cwd = Environment.CurrentDirectory;

        public MibeBexTests()
        {
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir + "/");
            using (var model = new Model())
            {
                model.Database.Initialize(true);
            }
        }

        /// <summary>
        /// Exposes the protected members of SysTrayBase to the tests.
        /// </summary>
        private class Tray : SysTrayBase
        {
            public int Port => apacheport;
            public string ApacheLog => logfilesdir;
            public string PhpLog => logfilesPHP;
            public bool OpenLog(string file) => Open_Log(file);
            public void StartOrStop() => StartOrStopServers();
            public void Stop() => TerminateActiveServers(null);
        }

        private static void AddConfigurations(params AppSettings[] rows)
        {
            using (var model = new Model())
            {
                model.AppSettingsData.AddRange(rows);
                model.SaveChanges();
            }
        }

        private string Script(string relative, string record)
        {
            var path = Path.Combine(baseDir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each run appends one line to a shared file, so the test sees every run and its
            // arguments in order.
            File.WriteAllText(path, "#!/bin/sh\necho \"" + record + "\" >> \"" + dataDir + "/started\"\n");
            // The chmod makes the fake ".exe" executable, so it runs as a shell script.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        private string Started(int lines)
        {
            var file = Path.Combine(dataDir, "started");
            // Polls up to 100 × 100 ms = 10 s for the wanted line count, then returns whatever is
            // there, or an empty string if nothing ran.
            for (int i = 0; i < 100 && (!File.Exists(file) || File.ReadAllLines(file).Length < lines); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        [Fact]
        public void The_tray_takes_the_port_and_log_paths_of_the_last_settings_row()
        {
            // Two rows: the later one, with port 8888, is the one the tray must use.
            AddConfigurations(
                new AppSettings { id = 1, apacheport = 80, logfilesdir = "/dev/null/dev.log" },
                new AppSettings { id = 2, apacheport = 8888, logfilesdir = "/dev/null/public.log" });

            var tray = new Tray();

            Assert.Equal(8888, tray.Port);
            Assert.Equal("/dev/null/public.log", tray.ApacheLog);
        }

        [Fact]
        public void A_relative_log_path_opens_below_the_base_folder()
        {
            AddConfigurations(new AppSettings { id = 1, logfilesPHP = @"logs\tray-test-php.log" });
            var log = Script("logs/tray-test-php.log", "$0");

            var tray = new Tray();

            // The script records $0, so the line read below shows that opening the log ran the
            // file found below the base folder.
            Assert.True(tray.OpenLog(tray.PhpLog));

            Assert.Equal(log, Started(1).Trim());
        }

        [Fact]
        public void Start_runs_the_service_manager_without_argument_and_stop_with_stop()
        {
            Script("servprocManagment.exe", "[$#] $*");
            var tray = new Tray();

            tray.StartOrStop();
            // Waiting for the start line keeps the start and stop records in that order.
            Started(1);
            tray.Stop();

            // "[0] " means no arguments for the start, and "[1] stop" a single "stop" argument.
            Assert.Equal("[0] \n[1] stop\n", Started(2));
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = cwd;
            File.Delete(Path.Combine(baseDir, "servprocManagment.exe"));
            File.Delete(Path.Combine(baseDir, "logs/tray-test-php.log"));
            try { Directory.Delete(dataDir, true); } catch (Exception) { }
        }
    }
}
