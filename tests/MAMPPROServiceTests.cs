using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using MAMPCore;
using MAMPCore.Utility;
using Xunit;

namespace Suite.Tests
{
    public class MAMPPROServiceTests
    {
        [Fact]
        public void The_service_starts_logs_mirrors_events_publishes_hosts_and_checks_folders()
        {
            using (var b = new InstallBase())
            {
                // Only apacheport is set. The Bonjour record below carries it as the port.
                b.Write(Constants.servicesbindataAppSettings, Conversions.basicconverttoencfile("{\"apacheport\": 8888}"));
                b.Write(Constants.servicesbindataHostsCollection, Conversions.basicconverttoencfile(
                    "[{\"servername\":\"one.test\",\"documentroot\":\"" + b.PathOf("sites/one") + "\",\"bonjour\":true}," +
                    "{\"servername\":\"two.test\",\"documentroot\":\"" + b.PathOf("sites/two") + "\",\"bonjour\":false}]"));
                Directory.CreateDirectory(b.PathOf("sites/one"));
                Directory.CreateDirectory(b.PathOf(@"db\mysql"));
                var info = new ProcessStartInfo("mono-service", "-l:" + b.PathOf("lock") + " -d:" + b.Dir + " " + b.PathOf("MAMPPROService.exe")) { UseShellExecute = false };
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                // Keeps the event log in files under the base, so the test can write to the same
                // log the service reads.
                info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + b.PathOf("eventlog");
                Process.Start(info).WaitForExit();
                string log = WaitFor(b, "Finished checking permissions.");

                // The test process must use the same event log location as the service for its
                // entries to reach it.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + b.PathOf("eventlog"));
                EventLog.CreateEventSource("MySQL", "Application");
                EventLog.CreateEventSource("Other", "Application");
                // Written before the MySQL entry. Only entries from the MySQL source are expected
                // in the service log.
                EventLog.WriteEntry("Other", "not mirrored");
                EventLog.WriteEntry("MySQL", "mysqld started");
                log = WaitFor(b, "Message:mysqld started");
                // Stops the service through the process id held in the lock file.
                Process.Start("kill", b.Read("lock").Trim()).WaitForExit();
                log = WaitFor(b, "Stopping MAMP service.");

                Assert.Contains("Starting MAMP PRO service.", log);
                Assert.DoesNotContain("not mirrored", log);
                Assert.Contains("Checking permissions for : " + b.PathOf("sites/one") , log);
                // sites/two was never created, so its check fails and is logged while the service
                // carries on.
                Assert.Contains("Could not access control list for directory: " + b.PathOf("sites/two"), log);
                Assert.Contains("Checking Write : True", log);
                Assert.Contains("Bonjour initilized ok.", b.Read(@"logs\debug.log"));
                Assert.StartsWith("one.test\t_http._tcp\tlocal.\t8888\t", b.Read("bonjour-registrations.txt"));
                Assert.DoesNotContain("two.test", b.Read("bonjour-registrations.txt"));
            }
        }

        /// <summary>
        /// Polls the service log for up to 20 s, fails if the text never appears, and returns the
        /// whole log.
        /// </summary>
        private static string WaitFor(InstallBase b, string text)
        {
            for (int i = 0; i < 100 && !b.Read(@"logs\mampservice.log").Contains(text); i++)
            {
                Thread.Sleep(200);
            }
            Assert.Contains(text, b.Read(@"logs\mampservice.log"));
            return b.Read(@"logs\mampservice.log");
        }

        [Fact]
        public void Data_files_and_passwords_decode_to_what_was_encoded_and_no_data_is_refused()
        {
            var text = "[{\"servername\":\"gr\u00fc\u00df.test\"}]";
            Assert.Equal(text, Conversions.basicconverttodecfile(Conversions.basicconverttoencfile(text)));
            Assert.Equal("p\u00e4ss", "p\u00e4ss".basicconverttoenc().basicconverttodec());
            // Decoding what LoadTextFromFile returns for a missing file throws
            // InvalidDataException instead of yielding empty data.
            Assert.Throws<InvalidDataException>(() => Conversions.basicconverttodecfile(FileManager.LoadTextFromFile("/no/such/file")));
        }

        [Fact]
        public void Folder_rights_tell_a_readable_from_an_unreadable_and_a_missing_folder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "perm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir + "/open");
            Directory.CreateDirectory(dir + "/shut");
            // A folder with mode 000 must still report success, but with no read or write data
            // rights. Only a missing folder reports failure.
            Process.Start("chmod", "000 " + dir + "/shut").WaitForExit();
            try
            {
                var open = FileManager.DirectoryHasPermission(dir + "/open");
                var shut = FileManager.DirectoryHasPermission(dir + "/shut");
                Assert.True(open.success && open.rights.HasFlag(FileSystemRights.Read) && open.rights.HasFlag(FileSystemRights.Write));
                Assert.True(shut.success);
                Assert.False(shut.rights.HasFlag(FileSystemRights.ReadData) || shut.rights.HasFlag(FileSystemRights.WriteData));
                Assert.False(FileManager.DirectoryHasPermission(dir + "/gone").success);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
