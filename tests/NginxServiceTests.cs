/*
 * These tests check the nginx service end to end and check its PHP port mapping on its own. The
 * end-to-end test builds a throwaway install tree, starts the service under mono-service, fetches
 * a PHP page from each of two hosts, stops the service and checks that nginx and both php-cgi
 * ports are gone. nginx.exe and each php-cgi.exe are written as shell scripts: one runs the system
 * nginx with the tree as its prefix, and the others start a shared copy of the system php-cgi. The
 * helpers either poll with 200 ms sleeps or probe a loopback port, because the service starts and
 * stops its processes asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Utility;
using Xunit;

namespace Suite.Tests
{
    public class NginxServiceTests
    {
        [Fact]
        public void The_service_serves_each_hosts_php_through_its_versions_php_cgi_and_stops_them()
        {
            using (var b = new InstallBase())
            {
                // The operating system picks the two host ports. The PHP ports 9100 and 9101 are
                // the ones the service assigns to the first and second PHP version.
                int portOne = FreePort(), portTwo = FreePort();
                // The script runs nginx with its own folder as the -p prefix, so the relative
                // logs/ and temp/ paths in nginx.conf resolve inside bin\nginx. That is why both
                // folders must exist before the service starts.
                b.Write(@"bin\nginx\nginx.exe", "#!/bin/sh\nd=$(cd \"$(dirname \"$0\")\" && pwd)\nexec /usr/sbin/nginx -p \"$d/\" -e logs/error.log \"$@\"\n", true);
                Directory.CreateDirectory(b.PathOf(@"bin\nginx\logs"));
                Directory.CreateDirectory(b.PathOf(@"bin\nginx\temp"));
                foreach (var version in new[] { "7.4.33", "8.2.0" })
                {
                    // Each version's php-cgi.exe passes the service's arguments to the shared
                    // ../php-cgi and starts it in the background with its output discarded, so the
                    // script returns at once.
                    b.Write(@"bin\php\php" + version + @"\php-cgi.exe", "#!/bin/sh\n\"$(dirname \"$0\")/../php-cgi\" \"$@\" </dev/null >/dev/null 2>&1 &\n", true);
                    b.Write(@"conf\php" + version + @"\php.ini", "error_reporting = E_ALL\n");
                }
                File.Copy("/usr/bin/php-cgi", b.PathOf(@"bin\php\php-cgi"));
                // Waiting for chmod makes sure the copy is executable before any script runs it.
                Process.Start("chmod", "+x " + b.PathOf(@"bin\php\php-cgi")).WaitForExit();
                // Host one sends .php requests to 9100 and host two sends them to 9101, to match
                // the ports the service is expected to give 7.4.33 and 8.2.0.
                b.Write(@"conf\nginx\nginx.conf", "pid logs/nginx.pid;\nerror_log logs/error.log;\nevents { }\nhttp {\n" +
                    "access_log logs/access.log;\nclient_body_temp_path temp/body;\nproxy_temp_path temp/proxy;\nfastcgi_temp_path temp/fastcgi;\nuwsgi_temp_path temp/uwsgi;\nscgi_temp_path temp/scgi;\n" +
                    Server(b, "one", portOne, 9100) + Server(b, "two", portTwo, 9101) + "}\n");
                b.Write(@"sites\one\index.php", "<?php echo 'one: ', 6 * 7, ' ', php_ini_loaded_file();");
                b.Write(@"sites\two\index.php", "<?php echo 'two: ', 6 * 7, ' ', php_ini_loaded_file();");
                // Host one has an empty phpversion, so it falls back to this default of 7.4.33 and
                // lands on 9100. Host two asks for 8.2.0 and lands on 9101.
                b.Write(Constants.servicesbindataAppSettings, Conversions.basicconverttoencfile("{\"phpversion\": \"7.4.33\"}"));
                b.Write(Constants.servicesbindataHostsCollection, Conversions.basicconverttoencfile(
                    "[{\"id\":1,\"servername\":\"one.test\",\"documentroot\":\"" + b.PathOf("sites/one") + "\",\"phpversion\":\"\"}," +
                    "{\"id\":2,\"servername\":\"two.test\",\"documentroot\":\"" + b.PathOf("sites/two") + "\",\"phpversion\":\"8.2.0\"}]"));

                // mono-service writes its pid to the lock file, and the kill below reads that pid
                // to stop the service. MONO_IOMAP=all lets the service's backslash paths resolve
                // on Unix.
                var info = new ProcessStartInfo("mono-service", "-l:" + b.PathOf("lock") + " -d:" + b.Dir + " " + b.PathOf("MAMPNGINX.exe")) { UseShellExecute = false };
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                Process.Start(info).WaitForExit();
                WaitFor(b, "onStart Nginx Finished.");
                // The loop waits at most 25 × 200 ms = 5 s for both hosts and both PHP ports to
                // accept connections.
                for (int i = 0; i < 25 && !(Listens(portOne) && Listens(portTwo) && Listens(9100) && Listens(9101)); i++)
                {
                    Thread.Sleep(200);
                }
                // Both pages are fetched before the stop, so the asserts can run after cleanup.
                string one = Get(portOne), two = Get(portTwo);
                Process.Start("kill", b.Read("lock").Trim()).WaitForExit();
                WaitFor(b, "OnStop Nginx Finished.");
                // The loop waits up to 5 s for nginx to remove its pid file and for both php-cgi
                // processes to close their ports.
                for (int i = 0; i < 25 && (File.Exists(b.PathOf(@"bin\nginx\logs\nginx.pid")) || Listens(9100) || Listens(9101)); i++)
                {
                    Thread.Sleep(200);
                }

                // The loaded php.ini shows which version's php-cgi served each host.
                Assert.Equal("one: 42 " + b.PathOf("conf/php7.4.33/php.ini"), one);
                Assert.Equal("two: 42 " + b.PathOf("conf/php8.2.0/php.ini"), two);
                Assert.False(File.Exists(b.PathOf(@"bin\nginx\logs\nginx.pid")));
                Assert.False(Listens(9100) || Listens(9101) || Listens(portOne));
            }
        }

        [Fact]
        public void Each_php_version_gets_its_own_port_from_9100_and_hosts_on_one_version_share_it()
        {
            var hosts = new VirtualHostController(false)
            {
                virtualHosts = new List<VirtualHosts>
                {
                    new VirtualHosts { servername = "a", phpversion = "8.2.0" },
                    new VirtualHosts { servername = "b", phpversion = "" },
                    new VirtualHosts { servername = "c", phpversion = "8.2.0" },
                    new VirtualHosts { servername = "d", phpversion = "7.4.33" },
                },
            };

            // Host b has no version, so it takes the default 7.4.33 and joins d on 9100. Hosts a
            // and c share 8.2.0 on 9101, and each group keeps the hosts' list order.
            var map = PHPSettings.GetNginxPortConfigurations(9100, hosts, new AppSettings { phpversion = "7.4.33" });

            Assert.Equal(new[] { 9100, 9101 }, map.Keys.ToArray());
            Assert.Equal("7.4.33", map[9100].Single().Key);
            Assert.Equal(new[] { "b", "d" }, map[9100]["7.4.33"].Select(h => h.servername));
            Assert.Equal("8.2.0", map[9101].Single().Key);
            Assert.Equal(new[] { "a", "c" }, map[9101]["8.2.0"].Select(h => h.servername));
        }

        private static string Server(InstallBase b, string name, int port, int phpPort)
        {
            return "server {\nlisten 127.0.0.1:" + port + ";\nroot " + b.PathOf("sites/" + name) + ";\n" +
                "location ~ \\.php$ {\ninclude /etc/nginx/fastcgi_params;\nfastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;\n" +
                "fastcgi_pass 127.0.0.1:" + phpPort + ";\n}\n}\n";
        }

        private static int FreePort()
        {
            // Port 0 makes the operating system choose a free port. Stopping the listener releases
            // it for the test to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A connection that succeeds means something accepts on the port. A refused connection
        /// throws SocketException and reads as not listening.
        /// </summary>
        private static bool Listens(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static string Get(int port)
        {
            // Setting the proxy to null sends the request straight to loopback.
            using (var client = new WebClient { Proxy = null })
            {
                return client.DownloadString("http://127.0.0.1:" + port + "/index.php");
            }
        }

        [Fact]
        public void A_stop_that_cannot_run_nginx_reaches_the_caller()
        {
            // The tests' own folder is the base here, and it holds no bin\nginx\nginx.exe.
            var server = new MAMPCore.Servers.NginxWebServer("127.0.0.1", 8080, 9100, "php8.2.0", "php.ini");
            // The stop may throw any exception type, but its message must mention nginx.
            Assert.Contains("nginx", Assert.ThrowsAny<Exception>(() => server.StopProcesses()).Message);
        }

        private static void WaitFor(InstallBase b, string text)
        {
            // The loop polls the service log for up to 100 × 200 ms = 20 s. The assert after it
            // makes a timeout fail with the expected text.
            for (int i = 0; i < 100 && !b.Read(@"logs\" + Constants.nginxServiceLogFile).Contains(text); i++)
            {
                Thread.Sleep(200);
            }
            Assert.Contains(text, b.Read(@"logs\" + Constants.nginxServiceLogFile));
        }
    }
}
