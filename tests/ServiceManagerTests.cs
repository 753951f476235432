using System.IO;
using Xunit;

namespace Suite.Tests
{
    public class ServiceManagerTests
    {
        [Fact]
        public void It_runs_the_program_with_command_and_bits_and_returns_zero()
        {
            using (var b = new InstallBase())
            {
                // The program logs to C:\temp\outexec.txt, which Mono maps below the working folder.
                Directory.CreateDirectory(b.PathOf("C:/temp"));
                // touch gets the command and the bits as its own arguments, so both "made" and a
                // file named "64" must appear in the base folder.
                var (code, output) = b.Run("ServiceManager.exe", "/usr/bin/touch " + b.PathOf("made") + " 64");
                Assert.Equal(0, code);
                Assert.True(File.Exists(b.PathOf("made")));
                Assert.True(File.Exists(b.PathOf("64")));
                Assert.Contains("Finished Service Manager.", output);
            }
        }

        [Fact]
        public void A_program_that_does_not_start_gives_minus_two()
        {
            using (var b = new InstallBase())
            {
                // Needed here too: the log is written before the program tries the missing
                // executable.
                Directory.CreateDirectory(b.PathOf("C:/temp"));
                var (code, output) = b.Run("ServiceManager.exe", b.PathOf("missing") + " start 64");
                Assert.Equal(254, code); // -2 as a process exit code
                Assert.Contains("Finished Service Manager.", output);
            }
        }

        [Fact]
        public void Any_other_number_of_arguments_is_refused()
        {
            using (var b = new InstallBase())
            {
                // Two arguments instead of three; nothing is run.
                var (code, output) = b.Run("ServiceManager.exe", "one two");
                Assert.Equal(255, code); // -1 as a process exit code
                Assert.Contains("Must have 3 arguments provided.", output);
            }
        }
    }
}
