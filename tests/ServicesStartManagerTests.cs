using System;
using System.Threading;
using MAMPCore.Utility;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// The start that the tray and servprocManagment ask of the core. Mono has no service control
    /// manager, so the first service's start fails, as a missing service does on Windows.
    /// </summary>
    public class ServicesStartManagerTests
    {
        [Fact]
        public void FailedStartEndsTheChainInTheExceptionHandler()
        {
            Exception failure = null;
            var finished = false;
            var done = new ManualResetEventSlim();
            ServicesStartManager.exceptionHandler = e => { failure = e; done.Set(); };

            new ServicesStartManager(() => { finished = true; done.Set(); }, true).StartServices();

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.False(finished);
            Assert.Equal("ServiceStartFailed:<MAMPApache>", failure.Message);
        }
    }
}
