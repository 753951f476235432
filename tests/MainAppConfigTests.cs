using System.Collections.Generic;
using System.IO;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Utility;
using Xunit;
using Settings = MAMPCore.Settings.Settings;

namespace Suite.Tests
{
    /// <summary>
    /// The main app's configuration writers, read back as the stack's programs and the core's parser read them.
    /// </summary>
    public class MainAppConfigTests : System.IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test and calls Dispose after each one, so every test
        /// starts without this folder.
        /// </summary>
        private readonly string conf = Settings.GetBaseMampPath() + Constants.mainconfPath;

        private static ConfiguratorFour Configurator(bool hidePHPErrors, AppSettings settings, params VirtualHosts[] hosts)
        {
            return new ConfiguratorFour(@"C:\Public\MAMPPRO", false, 0, hidePHPErrors, false, null, null) { AppSettings = settings, Hosts = new List<VirtualHosts>(hosts) };
        }

        public void Dispose()
        {
            // Slashes replace backslashes so the delete finds the folder on this file system.
            Directory.Delete(conf.Replace('\\', '/'), true);
        }

        [Fact]
        public void Apache_vhosts_and_my_ini_are_what_the_parser_reads()
        {
            var ssl = new VirtualHosts { servername = "ssl.test", documentroot = @"C:\sites\ssl", sslenabled = true, certificatefilename = @"C:\c\ssl.crt" };
            ssl.VirtualHostServerAliases.Add(new VirtualHostServerAlias { serveralias = "www.ssl.test" });
            var configurator = Configurator(false, new AppSettings { apacheport = 8888, sslport = 8890, phpversion = "8.2.0", mysqlport = 3307 },
                new VirtualHosts { servername = "site.test", documentroot = @"C:\sites\site" }, ssl, new VirtualHosts { servername = "nginx.test", nginxserver = true });
            configurator.WriteApacheConfiguration();
            configurator.UpdateMySQLConfigFileForSingleMySQLVersion(Constants.APP_MYSQL, Constants.APP_MYSQL);

            var parser = new ParserMAMPConfFiles(conf + @"apache\httpd.conf", conf + @"mysql\my.ini");
            Assert.Equal("8888", parser.getApachePortFromConf());
            Assert.Equal("php8.2.0", parser.GetPHPversion());
            Assert.Equal("C:/Public/MAMPPRO/db/mysql/", parser.GetMySQLDataDirFromConf());
            string httpd = File.ReadAllText(conf + @"apache\httpd.conf");
            // Written with \r\n and converted to Environment.NewLine so the expected text matches
            // the line endings on this platform.
            Assert.Contains("<VirtualHost *:8888>\r\n    ServerName site.test\r\n    DocumentRoot \"C:/sites/site\"".Replace("\r\n", System.Environment.NewLine), httpd);
            Assert.Contains("Listen 8890", httpd);
            Assert.Contains("<VirtualHost *:8890>" + System.Environment.NewLine + "    ServerName ssl.test" + System.Environment.NewLine + "    ServerAlias www.ssl.test", httpd);
            Assert.Contains("SSLCertificateFile \"C:/c/ssl.crt\"", httpd);
            // A host marked nginxserver gets no Apache VirtualHost, and no MAMPPRO_ text is left
            // in the output.
            Assert.DoesNotContain("nginx.test", httpd);
            Assert.DoesNotContain("MAMPPRO_", httpd);
        }

        [Fact]
        public void Nginx_conf_passes_each_host_to_its_php_versions_port()
        {
            Configurator(false, new AppSettings { phpversion = "8.2.0", NginxPort = 8080 },
                new VirtualHosts { id = 1, servername = "localhost", documentroot = @"C:\htdocs" },
                new VirtualHosts { id = 2, servername = "old.test", documentroot = @"C:\old", phpversion = "7.4.33", nginxserver = true },
                new VirtualHosts { id = 3, servername = "apache.test", phpversion = "5.6.40" }).WriteNginxConfiguration();

            // The parser gets empty paths yet still reads the port 8080 set in AppSettings, so it
            // finds nginx.conf by itself.
            Assert.Equal(8080, new ParserMAMPConfFiles(string.Empty, string.Empty).getNginxListenPort());
            string nginx = File.ReadAllText(conf + @"nginx\nginx.conf");
            // The PHP 8.2.0 default maps to port 9100 and 7.4.33 to 9101. localhost is served
            // without the nginxserver flag, while apache.test is left out.
            Assert.Matches(@"server_name localhost;\s+root ""C:/htdocs"";[^}]+fastcgi_pass 127.0.0.1:9100;", nginx);
            Assert.Matches(@"server_name old.test;[^}]+fastcgi_pass 127.0.0.1:9101;", nginx);
            Assert.DoesNotContain("apache.test", nginx);
            Assert.DoesNotContain("MAMPPRO_", nginx);
        }

        [Fact]
        public void Httpd_conf_read_from_the_settings_database_has_no_VirtualHost_for_a_group()
        {
            // Points the Model's database at a fresh folder, so the configurator reads only the
            // two rows added here.
            System.AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Path.GetTempPath(), "groups-" + System.Guid.NewGuid().ToString("N")) + "/");
            using (var model = new Model())
            {
                model.VirtualHosts.Add(new VirtualHosts { id = 1, servername = "site.test", documentroot = @"C:\sites\site" });
                model.VirtualHosts.Add(new VirtualHosts { id = 2, servername = "work-group", GroupType = (int)GroupType.Group });
                model.SaveChanges();
            }
            new ConfiguratorFour(@"C:\Public\MAMPPRO", true).WriteApacheConfiguration();

            string httpd = File.ReadAllText(conf + @"apache\httpd.conf");
            Assert.Contains("ServerName site.test", httpd);
            Assert.DoesNotContain("work-group", httpd);
        }

        [Fact]
        public void Php_ini_takes_the_error_options_and_hides_errors_when_asked()
        {
            var settings = new AppSettings { PHPDisplayTo = true, PHPDispalyWarnings = true };
            Configurator(false, settings).UpdatePHPConfigFileForSinglePHPVersion(Constants.APP_PHP, "7.4.33", default(KeyValuePair<double, string>), "7.4.33");
            string ini = File.ReadAllText(conf + @"php7.4.33\php.ini");
            Assert.Contains("error_reporting = E_ERROR | E_WARNING", ini);
            Assert.Contains("display_errors = On", ini);

            // With hidePHPErrors set, display_errors is Off even though the settings ask to show
            // errors.
            Configurator(true, settings).UpdatePHPConfigFileForSinglePHPVersion(Constants.APP_PHP, "8.2.0", default(KeyValuePair<double, string>), "8.2.0");
            Assert.Contains("display_errors = Off", File.ReadAllText(conf + @"php8.2.0\php.ini"));
        }
    }
}
