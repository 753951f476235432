using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Utility;
using Newtonsoft.Json;
using Xunit;

namespace Suite.Tests
{
    public class MAMPDNSServiceTests
    {
        /// <summary>
        /// An install base with the settings, hosts and providers files, and the stand-in of the
        /// address page and the providers' update endpoints on a free port.
        /// </summary>
        private sealed class DnsBase : IDisposable
        {
            public readonly InstallBase B = new InstallBase();
            private readonly Process standIn;
            private readonly int port;

            /// <summary>
            /// easyPassword lets a test give easyDNS a password that does not match the "easy-pw"
            /// in accounts.txt.
            /// </summary>
            public DnsBase(int interval, string hostsJson, string easyPassword = "easy-pw")
            {
                // The settings file is JSON encoded with basicconverttoencfile. Each password is
                // encoded again on its own with basicconverttoenc.
                B.Write(Constants.servicesbindataAppSettings, Conversions.basicconverttoencfile(JsonConvert.SerializeObject(new AppSettings
                {
                    dnsservicelogfile = "dns.log",
                    DnsUpdateInterval = interval,
                    DynDNSUserName = "dyn-user", DynDnsPassword = "dyn-pw".basicconverttoenc(),
                    EasyDynDnsUsername = "easy-user", EasyDynDnsPassword = easyPassword.basicconverttoenc(),
                    NoIpUsername = "noip-user", NoIpPassword = "noip-pw".basicconverttoenc(),
                    DnsOMaticUsername = "omatic-user", DnsOMaticPassword = "omatic-pw".basicconverttoenc(),
                })));
                B.Write(Constants.servicesbindataHostsCollection, Conversions.basicconverttoencfile(hostsJson));
                B.Write(Constants.servicesbindataDNSProviders, Conversions.basicconverttoencfile(
                    "[{\"id\":1,\"name\":\"DynDNS\"},{\"id\":2,\"name\":\"easyDNS\"},{\"id\":3,\"name\":\"No-IP\"},{\"id\":4,\"name\":\"DNS-O-Matic\"}]"));
                // One account per line: host, user, password. A request with any other credentials
                // is refused.
                B.Write(@"standin\accounts.txt",
                    "members.dyndns.org dyn-user dyn-pw\napi.cp.easydns.com easy-user easy-pw\n" +
                    "dynupdate.no-ip.com noip-user noip-pw\nupdates.dnsomatic.com omatic-user omatic-pw\n");
                standIn = Process.Start(new ProcessStartInfo("mono", "\"" + B.PathOf("DnsStandIn.exe") + "\" 0 \"" + B.PathOf("standin") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                });
                // Expects the first output line to be "listening on " followed by the port. The
                // proxy setting below depends on that port.
                port = int.Parse(standIn.StandardOutput.ReadLine().Replace("listening on ", string.Empty));
            }

            public void StorePublicIp(string ip)
            {
                B.Write(Constants.servicesbindataPublicIp, Conversions.basicconverttoencfile(JsonConvert.SerializeObject(new publicipaddr { publicip = ip, datetime = DateTime.Now })));
            }

            /// <summary>
            /// Undoes StorePublicIp's steps in reverse order: decode the file, then parse the JSON.
            /// </summary>
            public string StoredPublicIp => JsonConvert.DeserializeObject<publicipaddr>(Conversions.basicconverttodecfile(B.Read(Constants.servicesbindataPublicIp))).publicip;

            public string Log => B.Read(@"logs\dns.log");

            public string Requests => B.Read(@"standin\requests.log");

            public string Records => B.Read(@"standin\records.txt");

            /// <summary>Runs the service under mono-service until its log shows the text, then stops it.</summary>
            public void RunService(string until)
            {
                // -l names the lock file that holds the service's process id, read later to stop
                // it. -d sets the base as its working folder.
                var info = new ProcessStartInfo("mono-service", "-l:" + B.PathOf("lock") + " -d:" + B.Dir + " " + B.PathOf("MAMPDNSService.exe")) { UseShellExecute = false };
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                // Routes the service's HTTP requests to the local program. The no_proxy variables
                // are removed so no host bypasses it.
                info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
                info.EnvironmentVariables.Remove("no_proxy");
                info.EnvironmentVariables.Remove("NO_PROXY");
                Process.Start(info).WaitForExit();
                // Waits up to 100 × 200 ms = 20 s for the text.
                for (int i = 0; i < 100 && !Log.Contains(until); i++)
                {
                    Thread.Sleep(200);
                }
                Process.Start("kill", B.Read("lock").Trim()).WaitForExit();
                // Waits up to 5 s for the lock file to disappear, which marks the service as
                // stopped.
                for (int i = 0; i < 50 && File.Exists(B.PathOf("lock")); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Contains(until, Log);
            }

            public void Dispose()
            {
                try { standIn.Kill(); } catch (Exception) { }
                B.Dispose();
            }
        }

        private const string TwoHosts = "[{\"servername\":\"one.example.org\",\"dnsprovider\":1},{\"servername\":\"two.example.org\",\"dnsprovider\":3}]";

        [Fact]
        public void An_update_run_sends_each_host_the_public_address_and_stores_it()
        {
            using (var d = new DnsBase(5, TwoHosts))
            {
                d.RunService("Finished working on dns update.");

                // An interval of 5 is expected to log as 5 × 60000 = 300000 ms.
                Assert.Contains("Current DNS Updater interval is: 300000 ms.", d.Log);
                Assert.Contains("First app start, performing IP Address update.", d.Log);
                Assert.Contains("Update performed succesfully for DynDNS host: one.example.org with IP Address: 127.0.0.1", d.Log);
                Assert.Contains("Update performed succesfully for NoIP host: two.example.org with IP Address: 127.0.0.1", d.Log);
                Assert.Contains("members.dyndns.org one.example.org 127.0.0.1", d.Records);
                Assert.Contains("dynupdate.no-ip.com two.example.org 127.0.0.1", d.Records);
                Assert.Equal("127.0.0.1", d.StoredPublicIp);
            }
        }

        [Fact]
        public void The_providers_are_called_only_when_the_public_address_differs_from_the_stored_one()
        {
            using (var d = new DnsBase(0, TwoHosts))
            {
                d.StorePublicIp("127.0.0.1");
                d.RunService("Finished working on dns update.");
                Assert.Contains("No need to update, IP Address did not changed.", d.Log);
                // A request line contains " update " only when a provider was called, so this
                // proves none was.
                Assert.DoesNotContain(" update ", d.Requests);
                // An interval of 0 is expected to log as 1800000 ms (30 × 60000).
                Assert.Contains("Current DNS Updater interval is: 1800000 ms.", d.Log);

                d.StorePublicIp("127.0.0.2");
                // This run ends by storing the address, so it waits for that step rather than the
                // finished message.
                d.RunService("Saving current public IP Address.");
                Assert.Contains("members.dyndns.org update one.example.org 127.0.0.1 dyn-user good", d.Requests);
                Assert.Contains("dynupdate.no-ip.com update two.example.org 127.0.0.1 noip-user good", d.Requests);
                Assert.Equal("127.0.0.1", d.StoredPublicIp);
            }
        }

        [Fact]
        public void Each_provider_id_reaches_its_provider_and_a_refusal_leaves_the_others_updated()
        {
            var hosts = "[{\"servername\":\"a.example.org\",\"dnsprovider\":1},{\"servername\":\"b.example.org\",\"dnsprovider\":2}," +
                        "{\"servername\":\"c.example.org\",\"dnsprovider\":3},{\"servername\":\"d.example.org\",\"dnsprovider\":4}," +
                        "{\"servername\":\"local.test\",\"dnsprovider\":0}]";
            using (var d = new DnsBase(5, hosts, easyPassword: "wrong"))
            {
                d.RunService("Finished working on dns update.");

                Assert.Contains("members.dyndns.org a.example.org 127.0.0.1", d.Records);
                Assert.Contains("dynupdate.no-ip.com c.example.org 127.0.0.1", d.Records);
                Assert.Contains("updates.dnsomatic.com d.example.org 127.0.0.1", d.Records);
                Assert.Contains("api.cp.easydns.com update b.example.org 127.0.0.1 easy-user NOACCESS", d.Requests);
                Assert.DoesNotContain("b.example.org", d.Records);
                Assert.DoesNotContain("local.test", d.Requests);
                Assert.Contains("Update was not successful for EasyDNS host: b.example.org", d.Log);
                Assert.Contains("Update performed succesfully for DnsOMatic host: d.example.org", d.Log);
                // One provider's refusal does not stop the address from being stored.
                Assert.Equal("127.0.0.1", d.StoredPublicIp);
            }
        }

        [Fact]
        public void Without_hosts_on_dynamic_DNS_the_service_stops_itself()
        {
            using (var d = new DnsBase(5, "[{\"servername\":\"local.test\",\"dnsprovider\":0}]"))
            {
                d.RunService("Stopping DNS Updater service.");

                Assert.Contains("Stopping DNS services as there are no hosts to be updated.", d.Log);
                Assert.DoesNotContain("Starting DNS services.", d.Log);
                Assert.Equal(string.Empty, d.Requests);
            }
        }
    }
}
