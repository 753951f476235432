using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Logger;
using MAMPCore.Model;
using Prism.Events;
using Xunit;
using ZENVOFEN.Utility;

namespace Suite.Tests
{
    public class SnapshotOperationsTests
    {
        /// <summary>
        /// A snapshot made from the hosts grid's menu is the host's packed document root, kept in the
        /// user's snapshot folder under the host's name. (Its restore runs on a worker whose code names
        /// WPF's Application, so it cannot run under Mono.)
        /// </summary>
        [Fact]
        public async Task A_snapshot_packs_the_document_root_into_the_snapshot_folder()
        {
            var host = new VirtualHosts { servername = "snap" + Guid.NewGuid().ToString("N").Substring(0, 8), GUID = Guid.NewGuid().ToString() };
            host.documentroot = Path.Combine(Path.GetTempPath(), host.servername);
            Directory.CreateDirectory(Path.Combine(host.documentroot, "css"));
            File.WriteAllText(Path.Combine(host.documentroot, "index.php"), "<?php echo 1;");
            File.WriteAllText(Path.Combine(host.documentroot, "css", "site.css"), "h1{}");
            var closed = new List<string>();
            var snap = new SnapshotOperations(new LoggerToFile(Path.Combine(Path.GetTempPath(), "snapshot-tests.log")), new Infrastructure.Services.Model(), host,
                null, null, null, null, null, new EventAggregator(), null, (h, text) => closed.Add(text));

            await snap.PackFolder(host, 0, null, false);

            Assert.StartsWith(SnapshotOperations.GetSnapshotFolder(host) + host.servername + "_", closed[0]);
            Assert.True(File.Exists(closed[0]));
            Directory.Delete(host.documentroot, true);
        }
    }
}
