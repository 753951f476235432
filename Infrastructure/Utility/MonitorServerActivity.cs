namespace Infrastructure.Utility
{
    using System;
    using System.Threading;
    using Infrastructure.Services;

    /// <summary>
    /// Polls the servers' states: every given number of seconds it calls the update, except while
    /// the app is busy (PushAction(true)) with starting, stopping or saving.
    /// </summary>
    public class MonitorServerActivity
    {
        private readonly Action update;
        private readonly Timer timer;
        private volatile bool working;

        public MonitorServerActivity(IModel data, int seconds, Action update)
        {
            this.update = update;
            timer = new Timer(state => Poll(), null, 0, seconds * 1000);
        }

        /// <summary>True while the app works on the servers: polling waits; false polls at once again.</summary>
        public void PushAction(bool working)
        {
            this.working = working;
            if (!working)
            {
                Poll();
            }
        }

        private void Poll()
        {
            if (!working)
            {
                update();
            }
        }
    }
}
