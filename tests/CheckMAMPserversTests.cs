using System;
using System.IO;
using MAMPCore;
using Xunit;

namespace Suite.Tests
{
    public class CheckMAMPserversTests
    {
        private const string NginxConfig = "<configuration><appSettings><add key=\"WebServer\" value=\"nginx\" /></appSettings></configuration>";

        [Fact]
        public void The_exit_code_is_2_while_apache_runs_by_its_pid_file_and_0_when_nothing_runs()
        {
            using (var b = new InstallBase())
            {
                Assert.Equal(0, b.Run("checkMAMPservers.exe", "").code);

                var apache = b.StartNamed("httpd");
                // The trailing newline shows that a pid file ending in a line break still counts.
                b.Write(Constants.apacheprocesspidpath, apache.Id + "\n");
                var (code, output) = b.Run("checkMAMPservers.exe", "");
                // Killed before the asserts, so a failing assert does not leave the process
                // running.
                apache.Kill();

                Assert.Equal(2, code);
                Assert.Contains("Runnig result:2", output);
            }
        }

        [Fact]
        public void Services_adds_nothing_under_mono_where_the_service_status_throws()
        {
            using (var b = new InstallBase())
            {
                // Under Mono the service status call throws, so the services count stays 0 and the
                // exit code stays 0.
                var (code, output) = b.Run("checkMAMPservers.exe", "services");
                Assert.Equal(0, code);
                Assert.Contains("MAMP PRO Services running result:0", output);
            }
        }

        [Fact]
        public void Mysqld_counts_by_the_machine_pid_file_in_the_data_dir_of_my_ini()
        {
            using (var b = new InstallBase())
            {
                var mysqld = b.StartNamed("mysqld");
                // The datadir value is quoted and ends in a slash, and the pid file is looked up
                // inside it.
                b.Write(@"conf\mysql\my.ini", "[mysqld]\nport\t\t= 3307\ndatadir = \"" + b.PathOf("data") + "/\"\n");
                // A pid file with any other name in the data dir is not counted; only
                // <MachineName>.pid is.
                b.Write(@"data\other.pid", mysqld.Id.ToString());
                Assert.Equal(0, b.Run("checkMAMPservers.exe", "").code);

                b.Write(@"data\" + Environment.MachineName + ".pid", mysqld.Id.ToString());
                var code = b.Run("checkMAMPservers.exe", "").code;
                mysqld.Kill();
                Assert.Equal(2, code);
            }
        }

        [Fact]
        public void The_WebServer_key_chooses_which_server_is_checked()
        {
            using (var b = new InstallBase())
            {
                var apache = b.StartNamed("httpd");
                var nginx = b.StartNamed("nginx");
                var phpcgi = b.StartNamed("php-cgi");
                try
                {
                    b.Write(Constants.apacheprocesspidpath, apache.Id.ToString());
                    b.Write("MAMP.exe.config", NginxConfig);
                    // nginx chosen: a running Apache is not looked at, and nginx needs its pid file.
                    Assert.Equal(0, b.Run("checkMAMPservers.exe", "").code);

                    b.Write(Constants.NginxProcessPidPath, nginx.Id.ToString());
                    Assert.Equal(2, b.Run("checkMAMPservers.exe", "").code);

                    // Any other value, or none, chooses Apache, which has no pid file now.
                    File.Delete(b.PathOf(Constants.apacheprocesspidpath));
                    b.Write("MAMP.exe.config", NginxConfig.Replace("nginx", "apache"));
                    Assert.Equal(0, b.Run("checkMAMPservers.exe", "").code);
                }
                finally
                {
                    apache.Kill();
                    nginx.Kill();
                    phpcgi.Kill();
                }
            }
        }
    }
}
