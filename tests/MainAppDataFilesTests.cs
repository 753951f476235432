using System.Collections.Generic;
using System.IO;
using System.Linq;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Utility;
using Newtonsoft.Json;
using Xunit;
using Settings = MAMPCore.Settings.Settings;

namespace Suite.Tests
{
    public class MainAppDataFilesTests
    {
        /// <summary>
        /// The settings and hosts files, written as the main app writes them (JSON, basicconverttoencfile,
        /// SaveTextToFile), are what the nginx service decodes and starts its PHP versions from.
        /// </summary>
        [Fact]
        public void What_the_main_app_writes_the_services_decode()
        {
            // Json.NET throws on a reference loop by default; Ignore skips the back-reference
            // instead, so models that point back at their parent still serialize.
            var json = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
            var settingsFile = Settings.GetBaseMampPath() + Constants.servicesbindataAppSettings;
            var hostsFile = Settings.GetBaseMampPath() + Constants.servicesbindataHostsCollection;
            FileManager.CheckAndCreateDirectory(FileManager.GetDirectoryPathFromFileNamePath(settingsFile));
            FileManager.CheckAndCreateDirectory(Settings.GetGeneralMAMPLogsFolder());
            try
            {
                // The non-ASCII "ü" checks that text survives basicconverttoencfile and the
                // service's decoding unchanged.
                FileManager.SaveTextToFile(settingsFile, Conversions.basicconverttoencfile(JsonConvert.SerializeObject(
                    new AppSettings { phpversion = "8.2.0", dnsservicelogfile = "dns-ü.log", DnsUpdateInterval = 15 }, Formatting.Indented, json)), null);
                FileManager.SaveTextToFile(hostsFile, Conversions.basicconverttoencfile(JsonConvert.SerializeObject(new List<VirtualHosts>
                {
                    new VirtualHosts { servername = "site.test", documentroot = @"C:\sites\site", phpversion = "7.4.33" },
                    new VirtualHosts { servername = "other.test" },
                }, Formatting.Indented, json)), null);

                // Constructing and disposing the service is enough for it to read both files and
                // log the decoded settings that the lines below check.
                using (new MAMPNGINX.NginxService())
                {
                }
                var log = File.ReadAllText(Settings.GetGeneralMAMPLogsFolder() + Constants.nginxServiceLogFile);
                Assert.Contains("appDataSettings.dnsservicelogfile: dns-ü.log", log);
                Assert.Contains("appDataSettings.DnsUpdateInterval: 15", log);
                // An "is null" line in the log would mean a setting failed to decode.
                Assert.DoesNotContain("is null", log);

                var hosts = new VirtualHostController(true);
                Assert.Equal(new[] { "site.test", "other.test" }, hosts.virtualHosts.Select(h => h.servername));
                Assert.Equal(@"C:\sites\site", hosts.virtualHosts[0].documentroot);
                var ports = PHPSettings.GetNginxPortConfigurations(9100, hosts, JsonConvert.DeserializeObject<AppSettings>(
                    Conversions.basicconverttodecfile(FileManager.LoadTextFromFile(settingsFile))));
                // other.test has no version of its own, so it runs on the settings' 8.2.0, and the
                // default version takes the first port; site.test's 7.4.33 follows.
                Assert.Equal(new[] { "8.2.0", "7.4.33" }, ports.Values.SelectMany(v => v.Keys));
            }
            finally
            {
                // This runs even when an assert fails, so later tests never find these files.
                FileManager.DeleteFile(settingsFile);
                FileManager.DeleteFile(hostsFile);
            }
        }
    }
}
