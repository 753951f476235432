namespace Logger
{
    using System;
    using MAMPCore.Utility;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// Appends timestamped lines with a level ("I", "E", ...) to one log file. A relative path is
    /// placed in the base folder's logs folder; without a path the file is logs\app.log.
    /// </summary>
    public class LoggerToFile : ILogger
    {
        private readonly string path;

        public LoggerToFile() : this("app.log")
        {
        }

        public LoggerToFile(string path)
        {
            this.path = FileManager.CheckAndCreateRootedPath(path, Settings.GetGeneralMAMPLogsFolder());
        }

        public void AddToLog(string level, string text)
        {
            Add2Log(level, text);
        }

        public string GetPathToLogFile()
        {
            return path;
        }

        /// <summary>
        /// A line that cannot be written is dropped, so logging never stops the caller.
        /// </summary>
        public void Add2Log(string level, string text)
        {
            if (!IsEnabled)
            {
                return;
            }
            try
            {
                FileManager.AppendTextToFile(path, DateTime.Now.ToString() + " [" + level + "] " + text + "\r\n");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One switch for every instance; the main app sets it when started with "logenable".
        /// </summary>
        public static bool IsEnabled { get; set; } = true;
    }
}
