/*
 * Appends text lines to log files, gated by one static switch that every instance and static
 * method shares. The instance methods write raw text to a file the caller chooses. The static
 * Add2LogDirectly overloads add a timestamp and a line break. The text-only overload writes
 * debug.log in the general logs folder and rotates it to debug.log.old once it grows past
 * MAX_LOG_SIZE bytes. The three-argument overload ignores the switch and writes whenever its flag
 * is true.
 */
namespace MAMPCore.Utility
{
    using System;
    using System.IO;
    using Settings = MAMPCore.Settings.Settings;

    public class SimpleLogger
    {
        /// <summary>
        /// Target file of the one-argument Add2Log; the constructor sets it once.
        /// </summary>
        private string filename;

        static private bool logmessages;
        /// <summary>
        /// Rotation threshold of 10,000,000 bytes, compared against debug.log's length in bytes.
        /// </summary>
        private static long MAX_LOG_SIZE = 10000000;

        /// <summary>
        /// Runs once before first use and starts with logging enabled. After that, only the
        /// IsEnabled setter can change the switch.
        /// </summary>
        static SimpleLogger()
        {
            logmessages = true;
            if (FileManager.FileExistsInMampFolder(Constants.fileUseDirectLog))
            {
                logmessages = true;
            }

            if (Settings.DoesCommandLineContains(Constants.commandLineDebug))
            {
                logmessages = true;
            }
        }

        public SimpleLogger(string filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Writes the text as given, adding no timestamp or line break; callers supply their own.
        /// </summary>
        public void Add2Log(string text)
        {
            if (logmessages)
            {
                FileManager.AppendTextToFile(this.filename, text);
            }
        }

        public void Add2Log(string filename, string text)
        {
            if (logmessages)
            {
                FileManager.AppendTextToFile(filename, text);
            }
        }

        public static void Add2LogDirectly(string filename, string text)
        {
            if (logmessages)
            {
                // The file name goes through FileManager.CheckAndCreateRootedPath together with
                // the install base before the line is written.
                filename = FileManager.CheckAndCreateRootedPath(filename, Settings.GetBaseMampPath());
                FileManager.AppendTextToFile(filename, DateTime.Now.ToString() + ":::" + text + "\r\n");
            }
        }

        public static void Add2LogDirectly(string text)
        {
            if (logmessages)
            {
                string filename = Settings.GetGeneralMAMPLogsFolder() + "debug.log";
                try
                {
                    FileInfo filiinfo = new FileInfo(filename);
                    if (filiinfo.Exists)
                    {
                        // Example: at 10,000,001 bytes the file is copied over any earlier .old
                        // copy. When the lengths match, the original is deleted, so this call's
                        // text starts a new debug.log.
                        if (filiinfo.Length > MAX_LOG_SIZE)
                        {
                            string filenameOld = filename + ".old";
                            // copies the debug file and overwrites the old one
                            File.Copy(filename, filenameOld, true);

                            // Check lenght of copied file:
                            FileInfo fileInfoSource = new FileInfo(filename);
                            FileInfo fileInfoCopy = new FileInfo(filenameOld);
                            long lenuse = fileInfoSource.Length;
                            long lenCopy = fileInfoCopy.Length;

                            // When copied and original debug have the same length -> delete original
                            if (lenuse == lenCopy)
                            {
                                File.Delete(filename);
                            }
                        }
                    }
                }
                catch (Exception exceptionLogger)
                {
                    // A failure during rotation is noted in the same file, and the text is still
                    // appended below.
                    FileManager.AppendTextToFile(filename, DateTime.Now.ToString() + ":::There was an error in renaming old debug file" + "\r\n");
                    if (exceptionLogger.Message != null)
                    {
                        FileManager.AppendTextToFile(filename, DateTime.Now.ToString() + ":::Exception:" + exceptionLogger.Message.ToString() + "\r\n");
                    }
                }
                FileManager.AppendTextToFile(filename, DateTime.Now.ToString() + ":::" + text + "\r\n");
            }
        }

        public static void Add2LogDirectlyException(Exception exc)
        {
            if (SimpleLogger.logmessages)
            {
                string filename = Settings.GetGeneralMAMPLogsFolder() + "directlog.log";

                // Each part becomes its own timestamped line in debug.log through Add2LogDirectly.
                // For the inner exception, only its message is written, not its stack trace.
                Add2LogDirectly(DateTime.Now.ToString());
                Add2LogDirectly("\n----Exception------\n");
                if (exc.Message != null)
                {
                    Add2LogDirectly(exc.Message.ToString());
                }
                Add2LogDirectly("\n----InnerException------\n");
                if (exc.InnerException != null)
                {
                    Add2LogDirectly(exc.InnerException.Message.ToString());
                }
                Add2LogDirectly("\n----StackTrace------\n");
                if (exc.StackTrace != null)
                {
                    Add2LogDirectly(exc.StackTrace.ToString());
                }
            }
        }

        public static void Add2LogDirectly(string filename, string text, Boolean global)
        {
            // Bypasses the shared switch: it writes even when IsEnabled is false, and only when
            // global is true.
            if (global == true)
            {
                filename = FileManager.CheckAndCreateRootedPath(filename, Settings.GetBaseMampPath());
                FileManager.AppendTextToFile(filename, DateTime.Now.ToString() + ":::" + text + "\r\n");
            }
        }

        /// <summary>
        /// The shared switch; the main app sets it when started with "logenable".
        /// </summary>
        public static bool IsEnabled
        {
            get { return logmessages; }
            set { logmessages = value; }
        }
    }
}
