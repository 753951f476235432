using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Suite.Tests
{
    public class StopProcessesTests
    {
        /// <summary>
        /// Where Mono's emulated registry keeps the machine environment, as an XML file below
        /// MONO_REGISTRY_PATH.
        /// </summary>
        private const string EnvironmentKey = "LocalMachine/system/currentcontrolset/control/session manager/environment/values.xml";

        /// <summary>
        /// Runs "stopProcesses.exe syspath" with Mono's emulated registry in a folder of its own
        /// (MONO_REGISTRY_PATH), the machine PATH set to the given value (B stands for the base
        /// folder); returns the PATH afterwards and whether the program wrote it.
        /// </summary>
        private static (string path, bool written) RunSyspath(InstallBase b, string path)
        {
            var values = b.PathOf("registry/" + EnvironmentKey);
            Directory.CreateDirectory(Path.GetDirectoryName(values));
            // The "expand" type keeps %SystemRoot% unexpanded, which is why it comes back
            // literally.
            var seeded = new XElement("values", new XElement("value", new XAttribute("name", "Path"), new XAttribute("type", "expand"),
                path.Replace("B", b.Dir + "\\")));
            File.WriteAllText(values, seeded.ToString());
            // An old timestamp lets any write by the program show up as a year after 2000.
            File.SetLastWriteTimeUtc(values, new DateTime(2000, 1, 1));

            // The child process inherits this variable. It is cleared in finally so later runs use
            // the normal registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", b.PathOf("registry"));
            try
            {
                Assert.Equal(0, b.Run("stopProcesses.exe", "syspath").code);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
            }
            // Turns the base folder back into B, so expectations are written the same way as
            // inputs.
            var after = XElement.Load(values).Element("value").Value.Replace(b.Dir + "\\", "B");
            return (after, File.GetLastWriteTimeUtc(values).Year > 2000);
        }

        [Fact]
        public void Syspath_deletes_each_php_versions_php_ini_and_the_base_folders_path_entries()
        {
            using (var b = new InstallBase())
            {
                b.Write(@"bin\php\php7.4.33\php.ini", "x");
                b.Write(@"bin\php\php8.1.2\php.ini", "y");
                // Only files named exactly php.ini are deleted; this one must survive.
                b.Write(@"bin\php\php8.1.2\php.ini-development", "z");

                // The base-folder entry in the middle goes; the other entries keep their order.
                var (path, _) = RunSyspath(b, @"C:\Windows;Bbin\php\php7.4.33;%SystemRoot%\system32");

                Assert.Equal(@"C:\Windows;%SystemRoot%\system32", path);
                Assert.False(File.Exists(b.PathOf(@"bin\php\php7.4.33\php.ini")));
                Assert.False(File.Exists(b.PathOf(@"bin\php\php8.1.2\php.ini")));
                Assert.True(File.Exists(b.PathOf(@"bin\php\php8.1.2\php.ini-development")));
            }
        }

        /// <summary>
        /// Base-folder entries at both ends are removed, and the PATH is written only when
        /// something changed.
        /// </summary>
        [Theory]
        [InlineData(@"Bbin\apache\bin;C:\Windows;Bbin\mysql\bin", @"C:\Windows", true)]
        [InlineData(@"Bbin", @"Bbin", false)]                        // a lone entry has no ';' and stays
        public void Syspath_keeps_the_path_entries_that_are_not_the_base_folders(string before, string after, bool written)
        {
            using (var b = new InstallBase())
            {
                Assert.Equal((after, written), RunSyspath(b, before));
            }
        }

        [Fact]
        public void Stop_ends_the_stack_through_the_core()
        {
            using (var b = new InstallBase())
            {
                b.Write(@"bin\mysql\bin\mysqladmin.exe", "#!/bin/sh\necho \"$*\" > \"" + b.PathOf("mysqladmin.args") + "\"\n", true);
                b.Write(@"bin\nginx\nginx.exe", "#!/bin/sh\n", true);
                var apache = b.StartNamed("httpd");
                b.Write(MAMPCore.Constants.apacheprocesspidpath, apache.Id + "\n");
                var phpcgi = b.StartNamed("php-cgi");

                Assert.Equal(0, b.Run("stopProcesses.exe", "stop").code);

                Assert.True(apache.WaitForExit(5000));
                Assert.True(phpcgi.WaitForExit(5000));
                // With no my.ini the port falls back to 3306.
                Assert.Equal("--user=root --password=root --port=3306 shutdown", b.Read("mysqladmin.args").Trim());
            }
        }

        [Fact]
        public void Without_an_argument_only_the_start_and_finish_lines_are_logged()
        {
            using (var b = new InstallBase())
            {
                b.Run("stopProcesses.exe", "");
                var lines = b.Read(@"logs\debug.log").Trim().Split('\n');
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("stopProcess process is finished.", lines[1].TrimEnd());
            }
        }
    }
}
