using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Infrastructure.Aggregators;
using Infrastructure.Services;
using MAMPCore.Model;
using Prism.Events;
using Xunit;
using Model = MAMPCore.Model.Model;

namespace Suite.Tests
{
    public class MainAppModelTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty database
        /// folder.
        /// </summary>
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N"));

        public MainAppModelTests()
        {
            // The model's database is resolved through DataDirectory, which points it at this
            // test's folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir + "/");
        }

        private static void Initialize()
        {
            using (var model = new Model())
            {
                // true forces the initializer to run even if it already ran in this AppDomain for
                // another folder.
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
            // SQLite creates the database file but not its folder, so the folder must exist first.
            Directory.CreateDirectory(dataDir + "/db");
            using (var c = new SQLiteConnection(Model.GetConnectionString()))
            {
                c.Open();
                // An older schema with only two columns and one row: initialization must add the
                // missing columns and tables and keep the row.
                new SQLiteCommand("CREATE TABLE AppSettings (id int PRIMARY KEY, apacheport int); INSERT INTO AppSettings VALUES (1, 8888)", c).ExecuteNonQuery();
            }
            Initialize();
            using (var model = new Model())
            {
                Assert.Equal(8888, model.AppSettingsData.Single().apacheport);
                // A column added to an existing row reads as 0.
                Assert.Equal(0, model.AppSettingsData.Single().NginxPort);
                Assert.Empty(model.PHPVersion);
            }
        }

        [Fact]
        public void The_window_model_takes_the_active_configurations_settings_row()
        {
            using (var model = new Model())
            {
                // Only the row with the active configuration's id may be read; the row with id 99
                // would give port 1.
                model.AppSettingsData.Add(new AppSettings { id = MAMPCore.Settings.Settings.GetActiveConfigurationId(), apacheport = 8888, mysqlport = 8889,
                    mysqlpassword = "c2VjcmV0", ActivateApache = true, ActivateMySQL = true, smtpusername = "relay" });
                model.AppSettingsData.Add(new AppSettings { id = 99, apacheport = 1 });
                model.SaveChanges();
            }
            var data = new Infrastructure.Services.Model();
            ModelRepository.InitilizeData(data);

            Assert.Equal(8888, data.apacheport);
            Assert.Equal(8889, data.mysqlport);
            Assert.Equal("c2VjcmV0", data.mysqlpassword);
            Assert.True(data.ActivateApache && data.ActivateMySQL);
            // The stored smtpusername reaches the window model as usernamesmtp.
            Assert.Equal("relay", data.usernamesmtp);
        }

        [Fact]
        public void The_window_models_hosts_hold_their_aliases_and_groups_and_a_removed_database_leaves_its_list()
        {
            using (var model = new Model())
            {
                model.VirtualHosts.Add(new VirtualHosts { id = 1, servername = "site.test", GUID = "h1" });
                // A host whose parent is the trash GUID is listed under the trash node, not at the
                // top level.
                model.VirtualHosts.Add(new VirtualHosts { id = 2, servername = "old.test", GUID = "h2", ParentGUID = MAMPCore.Constants.GUIDTrashHosts });
                model.VirtualHostServerAlias.Add(new VirtualHostServerAlias { hostid = 1, serveralias = "www.site.test" });
                model.Databases.Add(new Databases { id = 1, name = "shop", GUID = "d1", virtualhostid = 1 });
                model.SaveChanges();
            }
            var data = new Infrastructure.Services.Model();
            ModelRepository.InitilizeData(data);
            // A Save deletes the stored aliases that the model's host lacks; the trash takes moved hosts.
            Assert.Equal("www.site.test", data.HostsCollection.Single(h => h.GUID == "h1").VirtualHostServerAliases.Single().serveralias);
            Assert.Equal("old.test", data.HostsCollection.Single(h => h.GUID == MAMPCore.Constants.GUIDTrashHosts).Children.Single().servername);
            // The window's DatabaseRemove, and the steps of ExecutedRemovingDatabaseMappings after the DROP.
            var events = new EventAggregator();
            events.GetEvent<DatabaseRemoveAggregator>().Subscribe(db => data.DatabasesCollection.Remove(db));
            var host = data.HostsCollection.Single(h => h.GUID == "h1");
            // ToList copies the matches first, because removing from the collection while
            // enumerating it would throw.
            foreach (var db in host.VirtualHostDatabases.Where(x => x.GUID == "d1").ToList())
            {
                host.VirtualHostDatabases.Remove(db);
                events.GetEvent<DatabaseRemoveAggregator>().Publish(db);
            }

            Assert.Empty(data.DatabasesCollection);
        }

        [Fact]
        public void The_local_host_is_the_host_with_id_1()
        {
            // The miss is logged to logs\debug.log below the base folder, as in an install.
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs"));
            var hosts = new[] { new VirtualHosts { id = 2, documentroot = "/b" }, new VirtualHosts { id = 1, documentroot = "/a" } };
            Assert.Equal("/a", VirtualHostController.GetLocalHostDocumentRoot(hosts));
            // With only id 2 left there is no local host, so null is returned.
            Assert.Null(VirtualHostController.GetLocalHostDocumentRoot(hosts.Take(1)));
        }
    }
}
