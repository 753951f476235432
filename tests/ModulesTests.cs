using System.Net.Sockets;
using Infrastructure.Aggregators;
using Infrastructure.Services;
using ModuleMemcached;
using ModuleMemcached.ViewModels;
using Prism.Events;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// The memcached module against Debian's memcached, started on 127.0.0.1 for these tests. Under
    /// Mono a method that names a WPF type cannot be compiled (no PresentationFramework), so the
    /// view model's command methods (they end in a MessageBox) and the modules' OnInitialized (it
    /// names the view) do not run here: the tests take the same steps those methods take.
    /// </summary>
    public class ModulesTests : IClassFixture<ModulesTests.Memcached>
    {
        private const int MemcachedPort = 11311;

        /// <summary>A memcached for these tests only: 001 counts any running memcached as the stack's.</summary>
        public sealed class Memcached : System.IDisposable
        {
            private readonly System.Diagnostics.Process server = System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo("memcached", "-u root -l 127.0.0.1 -p " + MemcachedPort + " -U 0") { UseShellExecute = false });

            public Memcached() { System.Threading.Thread.Sleep(300); }

            public void Dispose() { server.Kill(); server.WaitForExit(); }
        }

        [Fact]
        public void StatsAnswerReachesTheViewModelThroughTheViewerEvent()
        {
            var events = new EventAggregator();
            var vm = new ViewMemcachedViewModel(new Model { memcachePort = MemcachedPort }, events);

            var stats = new TelnetClient("localhost", vm.data.memcachePort).SendCommand("stats\n");
            events.GetEvent<ShowTextInViewerAgreggator>().Publish(stats);

            Assert.Contains("STAT pid ", vm.TelnetResponseText);
            Assert.EndsWith("END\r\n", vm.TelnetResponseText);
        }

        [Fact]
        public void FlushAllEmptiesTheCache()
        {
            var client = new TelnetClient("localhost", MemcachedPort);
            Assert.Equal("STORED\r\n", client.SendCommand("set flushtestkey 0 0 5\r\nhello\r\n"));

            Assert.Contains("OK", client.SendCommand("flush_all\n"));

            Assert.Equal("END\r\n", client.SendCommand("get flushtestkey\r\n"));
        }

        [Fact]
        public void NoServerOnThePortThrows()
        {
            var free = new TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            var port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            Assert.ThrowsAny<SocketException>(() => new TelnetClient("127.0.0.1", port).SendCommand("stats\n"));
        }
    }
}
