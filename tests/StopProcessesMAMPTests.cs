using MAMPCore;
using stopProcessesMAMP;
using Xunit;

namespace Suite.Tests
{
    public class StopProcessesMAMPTests
    {
        [Fact]
        public void Stop_ends_the_stack_and_shuts_mysql_down_on_the_configured_port()
        {
            using (var b = new InstallBase())
            {
                // The port line needs two tabs before "=" to be read (see the theory below), so
                // 3307 is picked up.
                b.Write(@"conf\mysql\my.ini", "[mysqld]\nport\t\t= 3307\n");
                b.Write(@"bin\mysql\bin\mysqladmin.exe", "#!/bin/sh\necho \"$*\" > \"" + b.PathOf("mysqladmin.args") + "\"\n", true);
                // Without nginx.exe the stop throws there, and the program's catch ends it early.
                b.Write(@"bin\nginx\nginx.exe", "#!/bin/sh\n", true);
                var apache = b.StartNamed("httpd");
                // Only this httpd is named in the pid file; the second httpd below must end as
                // well.
                b.Write(Constants.apacheprocesspidpath, apache.Id + "\n");
                var others = new[] { b.StartNamed("httpd"), b.StartNamed("php-cgi"), b.StartNamed("mysqld") };

                var (code, _) = b.Run("stopProcessesMAMP.exe", "stop");

                Assert.Equal(0, code);
                foreach (var p in others)
                {
                    // The debug log is the failure message, so a timeout shows how far the stop
                    // got.
                    Assert.True(p.WaitForExit(5000), b.Read(@"logs\debug.log"));
                }
                Assert.True(apache.WaitForExit(5000), "apache");
                // root/root is sent every time; only the port comes from my.ini.
                Assert.Equal("--user=root --password=root --port=3307 shutdown", b.Read("mysqladmin.args").Trim());
                var log = b.Read(@"logs\debug.log");
                Assert.Contains("stopProcess argument is stop.", log);
                Assert.Contains("stopprocess - Stopping PHP CGI instances.", log);
            }
        }

        [Fact]
        public void Without_stop_only_the_start_and_finish_lines_are_logged()
        {
            using (var b = new InstallBase())
            {
                var apache = b.StartNamed("httpd");
                // With no "stop" nothing is ended. The test kills apache itself so it doesn't
                // outlive the test.
                b.Run("stopProcessesMAMP.exe", "");
                var lines = b.Read(@"logs\debug.log").Trim().Split('\n');
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("stopProcess process is started.", lines[0].TrimEnd());
                Assert.EndsWith("stopProcess process is finished.", lines[1].TrimEnd());
                Assert.False(apache.HasExited);
                apache.Kill();
            }
        }

        [Theory]
        [InlineData("[mysqld]\nport\t\t= 3310\nsocket=x\n", "3310")]
        [InlineData("[mysqld]\nport = 3310\n", "")]          // a match needs two tabs before "="
        [InlineData("[mysqld]\nport\t\t= 99999999999\n", "")] // too long for an int
        public void The_mysql_port_is_read_from_my_ini_or_left_empty_for_the_default(string ini, string port)
        {
            // An empty result means the default port; 99999999999 exceeds int.MaxValue
            // (2147483647), so it is dropped.
            Assert.Equal(port, Stopper.GetMySQLPortFromConf(ini));
        }
    }
}
