using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using MAMPCore.Model;
using Xunit;

namespace Suite.Tests
{
    public class MainAppModelTests
    {
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N"));

        public MainAppModelTests()
        {
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir + "/");
        }

        private static void Initialize()
        {
            using (var model = new Model())
            {
                model.Database.Initialize(true);
            }
        }

        [Fact]
        public void A_new_database_holds_the_hosts_with_their_aliases_and_the_cache_data()
        {
            Initialize();
            using (var model = new Model())
            {
                var host = new VirtualHosts { id = 1, servername = "localhost", documentroot = "/srv/www", EditorDocumentRootSelected = true };
                host.VirtualHostServerAliases.Add(new VirtualHostServerAlias { id = 1, serveralias = "www.localhost" });
                model.VirtualHosts.Add(host);
                model.phpcachesdataelva.Add(new phpcachesdataelva { id = 1 });
                model.SaveChanges();
            }
            using (var model = new Model())
            {
                Assert.Equal("www.localhost", model.VirtualHostServerAlias.Single(a => a.hostid == 1).serveralias);
                Assert.Equal(1, model.phpcachesdataelva.Count());
                // The start (CheckAndFixDbIncosistency) queries the hosts by their stored editor root choice.
                Assert.Equal(1, model.VirtualHosts.Count(h => h.EditorDocumentRootSelected));
            }
        }

        [Fact]
        public void An_existing_database_gets_the_new_tables_and_columns()
        {
            Directory.CreateDirectory(dataDir + "/db");
            using (var c = new SQLiteConnection(Model.GetConnectionString()))
            {
                c.Open();
                new SQLiteCommand("CREATE TABLE AppSettings (id int PRIMARY KEY, apacheport int); INSERT INTO AppSettings VALUES (1, 8888)", c).ExecuteNonQuery();
            }
            Initialize();
            using (var model = new Model())
            {
                Assert.Equal(8888, model.AppSettingsData.Single().apacheport);
                Assert.Equal(0, model.AppSettingsData.Single().NginxPort);
                Assert.Empty(model.PHPVersion);
            }
        }

        [Fact]
        public void The_local_host_is_the_host_with_id_1()
        {
            // The miss is logged to logs\debug.log below the base folder, as in an install.
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs"));
            var hosts = new[] { new VirtualHosts { id = 2, documentroot = "/b" }, new VirtualHosts { id = 1, documentroot = "/a" } };
            Assert.Equal("/a", VirtualHostController.GetLocalHostDocumentRoot(hosts));
            Assert.Null(VirtualHostController.GetLocalHostDocumentRoot(hosts.Take(1)));
        }
    }
}
