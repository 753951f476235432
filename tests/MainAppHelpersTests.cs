/*
 * Exercises the main app's helpers against in-memory host trees, temporary files and a loopback
 * HTTP server. The helpers covered are the virtual-host tree, the recent-hosts list, the
 * installer's PHP configuration, the rewrite of a wp-config file, the reading of the version text,
 * the name checks and file downloads. Tests build their hosts with Host and read, then delete,
 * each temporary file before asserting. The download test serves its files from an HttpListener
 * whose Serve callback answers one request and rearms itself for the next.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Utility;
using Xunit;

namespace Suite.Tests
{
    public class MainAppHelpersTests
    {
        /// <summary>
        /// Every call gets a fresh GUID, so hosts are told apart by GUID rather than by name; the
        /// tests pass type 1 for the folders that hold children.
        /// </summary>
        static VirtualHosts Host(string name, int type = 0, params VirtualHosts[] children) =>
            new VirtualHosts { servername = name, GUID = Guid.NewGuid().ToString(), GroupType = type, Children = new ObservableCollection<VirtualHosts>(children) };

        [Fact]
        public void The_hosts_tree_is_flattened_searched_and_pruned()
        {
            var nested = Host("b.test");
            var group = Host("group-1", 1, nested);
            // The tree is a.test at the top, with b.test one level down inside group-1.
            var hosts = new ObservableCollection<VirtualHosts> { Host("a.test"), group };

            // With true, the flat list holds the two hosts from both levels but not the group
            // itself.
            Assert.Equal(new[] { "a.test", "b.test" }, VirtualHostsHelper.GetFlatVirtualHostList(hosts, true).Select(x => x.servername));
            // Because group-1 is taken, the next folder name is group-2.
            Assert.Equal("group-2", VirtualHostsHelper.NewFolderName(hosts));
            Assert.True(VirtualHostsHelper.CheckHostPresentInCollection(hosts, nested.GUID));

            // Removal reaches into the group, so the group's own Children empties.
            VirtualHostsHelper.RemoveHostHostsTree(hosts, nested);
            Assert.Empty(group.Children);
            Assert.False(VirtualHostsHelper.CheckHostPresentInCollection(hosts, nested.GUID));
        }

        [Fact]
        public void Recent_hosts_keep_the_last_selected_on_top_drop_removed_hosts_and_show_the_hosts_names()
        {
            var a = Host("a.test");
            var b = Host("b.test");
            var recent = new ObservableCollection<RecentVirtualHost>();
            RecentHostsManager.AddToRecent(recent, a);
            RecentHostsManager.AddToRecent(recent, b);
            // Re-adding a gives it the highest Sort, so it ranks first ahead of b, which was added
            // later.
            RecentHostsManager.AddToRecent(recent, a);
            Assert.Equal(a.GUID, recent.OrderByDescending(x => x.Sort).First().Guid);

            b.servername = "b-renamed.test";
            // The reload is given a tree holding only b, inside a group, so a is dropped, and b's
            // entry takes the name it has now.
            RecentHostsManager.LoadFromFileClearOld(recent, new[] { Host("group-1", 1, b) });
            Assert.Equal(new[] { b.GUID }, recent.Select(x => x.Guid));
            Assert.Equal(new[] { "b-renamed.test" }, recent.Select(x => x.Name));
            RecentHostsManager.RemoveFromRecent(recent, b);
            Assert.Empty(recent);
        }

        [Fact]
        public void The_installer_configuration_is_php_with_the_fields_and_the_server()
        {
            var conf = Path.GetTempFileName();
            // The two extra fields become PHP variables of the same name, next to the fields
            // filled from the other arguments.
            MAMPInstaller.CreateConfigForMAMPInstaller("http://site.test", @"C:\MAMP\", @"C:\MAMP\htdocs\site", conf, "site.test",
                new Dictionary<string, string> { { "MAMP_EXTRA_SITE_NAME", "Bob's blog" }, { "MAMP_EXTRA_DB_PORT", "3307" } }, "127.0.0.1", "pw", "3306");
            var text = File.ReadAllText(conf);
            File.Delete(conf);

            Assert.StartsWith("<?php", text);
            // A quote inside a PHP single-quoted string is escaped with a backslash, so Bob's blog
            // is written as 'Bob\'s blog'.
            Assert.Contains("$MAMP_EXTRA_SITE_NAME = 'Bob\\'s blog';", text);
            Assert.Contains("$MAMP_EXTRA_DB_PORT = '3307';", text);
            // Each backslash of the document root is doubled.
            Assert.Contains(@"$MAMP_EXTRA_DOCUMENT_ROOT = 'C:\\MAMP\\htdocs\\site';", text);
            Assert.Contains("$MAMP_EXTRA_DB_PASSWORD = 'pw';", text);
        }

        [Fact]
        public void Wp_config_is_pointed_at_the_local_server()
        {
            var path = Path.GetTempFileName();
            // The spacing varies between lines, as in define( 'DB_USER', 'u' ), so the rewrite
            // must match either form.
            File.WriteAllText(path, "<?php\ndefine('DB_NAME', 'old');\ndefine( 'DB_USER', 'u' );\ndefine('DB_PASSWORD', 'x');\ndefine('DB_HOST', 'remote');\n$table_prefix = 'wp_';\n");
            WordPressHelper.SingleWpConfigUpdate(path, new VirtualHosts(),
                new ServerUpdateMetaData { host = "localhost", dbname = "site", dbuser = "root", dbpassword = "p$1'", dbport = 3307 });
            var text = File.ReadAllText(path);
            File.Delete(path);

            // All four defines come out with one spacing; the port is joined to the host as
            // localhost:3307; the password p$1' keeps its $ and has its quote escaped; the table
            // prefix line is left as it was.
            Assert.Equal("<?php\ndefine('DB_NAME', 'site');\ndefine('DB_USER', 'root');\ndefine('DB_PASSWORD', 'p$1\\'');\ndefine('DB_HOST', 'localhost:3307');\n$table_prefix = 'wp_';\n", text);
        }

        [Fact]
        public void The_data_folders_version_text_is_read_as_the_start_checks_it()
        {
            // The start asks for the old release on FiveFour, offers the 5.6 to 5.7 upgrade on
            // FiveFive and goes on with the bundled 5.7 on FiveSix.
            Assert.Equal(ZENVOFEN.Views.MySQLVersion.FiveFour, ZENVOFEN.Utility.MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText("5.5.62"));
            Assert.Equal(ZENVOFEN.Views.MySQLVersion.FiveFive, ZENVOFEN.Utility.MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText("5.6.34"));
            // A trailing newline in the text still reads as FiveSix.
            Assert.Equal(ZENVOFEN.Views.MySQLVersion.FiveSix, ZENVOFEN.Utility.MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText("5.7.24\n"));
        }

        [Fact]
        public void Database_names_are_checked_before_they_reach_the_server()
        {
            // Letters, digits and underscores pass; a hyphen fails, and so does a name made only
            // of digits.
            Assert.True(DBHelper.IsMySQLDatabaseNameValid("wp_site1"));
            Assert.False(DBHelper.IsMySQLDatabaseNameValid("my-site"));
            Assert.False(DBHelper.IsMySQLDatabaseNameValid("2024"));
            Assert.False(DBHelper.IsTableDatabaseNameValid("wp-"));
        }

        [Fact]
        public void A_download_lands_in_its_file_and_a_failed_one_leaves_none()
        {
            FileManager.CheckAndCreateDirectory(MAMPCore.Settings.Settings.GetGeneralMAMPLogsFolder());
            var listener = new HttpListener();
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // Port 0 lets the system pick a free port, which is released at once so the
            // HttpListener can take it.
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(Serve, listener);
            // The folder is not made here: the pkg.zip download has to create it, and the finally
            // block deletes it.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                // The name is the URL path's last segment, with the query dropped.
                Assert.Equal("pkg.zip", FileDownloader.GetFileNameFromURL("http://127.0.0.1/a/pkg.zip?x=1"));
                foreach (var name in new[] { "pkg.zip", "missing.zip" })
                {
                    var done = new ManualResetEventSlim();
                    // The callback must fire for the 404 too, or the ten-second wait fails the
                    // test.
                    new FileDownloader().DoDownload("http://127.0.0.1:" + port + "/" + name, Path.Combine(dir, name), (s, e) => done.Set(), null);
                    Assert.True(done.Wait(10000));
                }
                Assert.Equal("zip", File.ReadAllText(Path.Combine(dir, "pkg.zip")));
                // The 404 response carries a body, yet no file is left behind.
                Assert.False(File.Exists(Path.Combine(dir, "missing.zip")));
            }
            finally
            {
                listener.Stop();
                Directory.Delete(dir, true);
            }
        }

        static void Serve(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            // After Stop a pending callback can still arrive, and it returns here instead of
            // calling EndGetContext.
            if (!listener.IsListening) return;
            var context = listener.EndGetContext(result);
            // Rearming before answering lets the second download's request be accepted.
            listener.BeginGetContext(Serve, listener);
            var body = System.Text.Encoding.UTF8.GetBytes("zip");
            // Only /pkg.zip gets 200; any other path gets 404 with the same body.
            context.Response.StatusCode = context.Request.Url.AbsolutePath == "/pkg.zip" ? 200 : 404;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
