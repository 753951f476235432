/*
 * Watches one directory and, while the entry at index 2 of the model's active servers is started
 * and monitoring is enabled, turns each create, rename, delete or change event into a timestamp in
 * a concurrent queue. The first event that arrives while no worker is running sets IsWorking under
 * a write lock and starts the update callback on a background task. That task receives this
 * watcher, so the callback can read GetCount or ShouldICheck. Later events only add timestamps
 * until setWorking(false) clears the queue and resets IsWorking.
 */
using System.Collections.Concurrent;
using System.Threading;
using MAMPCore.Model;
using Infrastructure.Services;
using System;
using System.Threading.Tasks;
using Logger;
using System.IO;

namespace ZENVOFEN.Utility
{

    /// <summary>
    /// Monitors changes in directory.
    /// </summary>
    public class MySQLDatabaseQueueWatcher
    {

        private FileSystemWatcher fileSystemWatcher { get; set; }

        private string path { get; set; }

        private IModel data { get; set; }

        private AppHelper.HandleRequestMySQLDatabaseQueueWatcher updateDatabase { get; set; }

        private LoggerToFile log { get; set; }

        /// <summary>
        /// Holds one timestamp per accepted file event; this class reads only its count and empties
        /// it when the worker stops.
        /// </summary>
        private ConcurrentQueue<DateTime> FileEvents = new ConcurrentQueue<DateTime>();

        /// <summary>
        /// Serializes setWorking so that two events arriving together cannot both see IsWorking as
        /// false and start two update tasks.
        /// </summary>
        private ReaderWriterLockSlim cacheLock = new ReaderWriterLockSlim();

        public bool IsWorking { get; set; } = false;

        /// <summary>
        /// Gates only the event handlers; the FileSystemWatcher keeps raising events while this is
        /// false, and they are ignored.
        /// </summary>
        private bool enabledMonitoring { get; set; } = false;

        /// <summary>
        /// Init fields.
        /// </summary>
        /// <param name="data">The app data.</param>
        /// <param name="path">The path.</param>
        /// <param name="log">The log.</param>
        /// <param name="updateDatabase">The action.</param>
        public MySQLDatabaseQueueWatcher(IModel data, string path, LoggerToFile log, AppHelper.HandleRequestMySQLDatabaseQueueWatcher updateDatabase)
        {
            this.path = path;
            this.data = data;
            this.log = log;
            this.updateDatabase = updateDatabase;
            enabledMonitoring = true;

            // A null model is logged, but construction still continues.
            if (this.data == null)
            {
                log.Add2Log("E", "Critical error - no app data is available.");
            }

            // Runs last because events can start arriving at once, and the handlers read data, log
            // and enabledMonitoring, which must already be set.
            MonitorDirectory(path);
        }

        /// <summary>
        /// Set the current state of worker.
        /// </summary>
        /// <param name="working">The boolean.</param>
        private bool setWorking(bool working)
        {
            cacheLock.EnterWriteLock();

            try
            {
                // For example, with three quick events, the first finds IsWorking false, sets it
                // and starts one task. The next two find it true, fall through to the final return
                // false, and have only queued their timestamps.
                if (working && !IsWorking)
                {
                    IsWorking = working;

                    // The task runs outside the lock, so callers of setWorking are not held up
                    // while the callback works.
                    Task.Factory.StartNew(() => DatabaseUpdate(this));

                    return true;
                }
                else if (!working && IsWorking)
                {
                    // Clearing and resetting both happen under the write lock, so no new start can
                    // slip in between them.
                    FileEvents.Clear();
                    IsWorking = working;

                    return false;
                }

                // A request for the state the worker is already in changes nothing; true is
                // returned only when a new task was launched.
                return false;
            }
            finally
            {
                cacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Runs the database update callback.
        /// </summary>
        private void DatabaseUpdate(MySQLDatabaseQueueWatcher obj)
        {
            log.Add2Log("I", "MySQL watch: Database collection update started.");

            if (updateDatabase != null)
            {
                try
                {
                    updateDatabase(obj);
                }
                catch (Exception ex)
                {
                    // On failure, the message is logged and the worker is stopped, which empties
                    // the queue, so the next accepted event starts a fresh run.
                    log.Add2Log("E", "MySQL watch: Database collection update failed: " + ex.Message);
                    setWorking(false);
                }
            }

            // Logged in every case, including after a failure and when no callback was given.
            log.Add2Log("I", "MySQL watch: Database collection update finished.");
        }


        /// <summary>
        /// Add event time to queue.
        /// </summary>
        public void AddToWatcher(DateTime dt)
        {
            // Enqueuing before starting means a newly launched task finds at least one queued
            // timestamp.
            FileEvents.Enqueue(dt);
            setWorking(true);
        }

        /// <summary>
        /// Returns queue count.
        /// </summary>
        public int GetCount()
        {
            return FileEvents.Count;
        }

        /// <summary>
        /// Watch directory
        /// </summary>
        /// <param name="path">The path.</param>
        private void MonitorDirectory(string path)
        {
            // Create a new FileSystemWatcher and set its properties.        

            log.Add2Log("I", "Starting mysql data files watcher.");

            fileSystemWatcher = new FileSystemWatcher();
            fileSystemWatcher.Path = path;
            // Because the filter is this broad, attribute, access-time and security changes also
            // enqueue events, not just content writes.
            fileSystemWatcher.NotifyFilter = NotifyFilters.FileName
                                     | NotifyFilters.DirectoryName
                                     | NotifyFilters.Attributes
                                     | NotifyFilters.Size
                                     | NotifyFilters.LastWrite
                                     | NotifyFilters.LastAccess
                                     | NotifyFilters.CreationTime
                                     | NotifyFilters.Security;

            // Add event handlers.
            fileSystemWatcher.Created += FileSystemWatcher_Created;
            fileSystemWatcher.Renamed += FileSystemWatcher_Renamed;
            fileSystemWatcher.Deleted += FileSystemWatcher_Deleted;
            fileSystemWatcher.Changed += fileSystemWatcher_Changed;

            //Start watching events.
            fileSystemWatcher.EnableRaisingEvents = true;
        }

        private void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Handlers run on watcher threads, so this check and AddToWatcher can run
            // concurrently. Each of the four handlers applies the same condition.
            if (data.ActiveServers[2].serverstate == Server.ServerState.started && this.enabledMonitoring)
            {
                 AddToWatcher(DateTime.Now);
            }
        }

        // Event handler on delete.
        private void FileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            if (data.ActiveServers[2].serverstate == Server.ServerState.started && this.enabledMonitoring)
            {
                 AddToWatcher(DateTime.Now);
            }
        }

        // Event handler on renamed.
        private void FileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (data.ActiveServers[2].serverstate == Server.ServerState.started && this.enabledMonitoring)
            {
                 AddToWatcher(DateTime.Now);
            }
        }

        // Event handler on created.
        private void FileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            if (data.ActiveServers[2].serverstate == Server.ServerState.started && this.enabledMonitoring)
            {
                 AddToWatcher(DateTime.Now);
            }
        }

        /// <summary>
        /// Enables the monitoring.
        /// </summary>
        public void EnableMonitoring()
        {
            log.Add2Log("I", "Enabled monitoring of mysql database folder.");
            // Affects only events that arrive afterwards; queued timestamps and a running task are
            // left as they are.
            enabledMonitoring = true;
        }

        /// <summary>
        /// Disables the monitoring.
        /// </summary>
        public void DisableMonitoring()
        {
            log.Add2Log("I", "Disabled monitoring of mysql database folder.");
            enabledMonitoring = false;
        }


        /// <summary>
        /// Gets a value indicating whether queue is eligible for processing.
        /// </summary>
        public bool ShouldICheck()
        {
            // True whenever at least one timestamp is waiting.
            if (GetCount() > 0)
            {
                return true;
            }

            return false;
        }

    }

    /// <summary>
    /// Clear Concurrent Queue entries class.
    /// </summary>
    static class ConcurrentQueueExtensions
    {
        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            T item;
            // Drains the queue by dequeuing until it reports empty, so items added while the loop
            // runs may be removed too.
            while (queue.TryDequeue(out item)) { }
        }
    }
}
