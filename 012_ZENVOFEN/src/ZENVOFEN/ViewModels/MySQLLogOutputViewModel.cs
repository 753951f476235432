/*
 * Shows the tail of the MySQL error log in a tool pane and reports new lines as the file changes.
 * The constructor takes the log path from the model, starts a FileSystemWatcher and seeds
 * LogTextOld with the last lines of the file. Each Changed event for the exact log path rereads
 * the tail on a background task and keeps only the lines not already in LogTextOld. It adds those
 * lines to LogTextOld under a lock and publishes them as LogText. So LogTextOld grows with every
 * distinct line seen, while LogText holds only the latest batch.
 */
using MAMPCore.Utility;
using ZENVOFEN.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;

namespace ZENVOFEN.ViewModels
{
    public class MySQLLogOutputViewModel : ToolViewModel
    {
        // Fields
        private static ImageSourceConverter ISC = new ImageSourceConverter();

        public MySQLLogOutputViewModel(Infrastructure.Services.IModel modeldata)
            : base("MySQL Log Output")
        {

            // Identifies this tool pane by a fixed id rather than by a file path.
            ContentId = ToolContentId;
            // Must be set before InitilizeFileSystemWatcher, which derives the watched directory
            // and the seed read from it.
            LogFileName = modeldata.mysqlerrorloglocation ;

            InitilizeFileSystemWatcher();
            IconSource = ISC.ConvertFromInvariantString("pack://application:,,,/Images/logfile.png") as ImageSource;
        }

        FileSystemWatcher watcher;

        /// <summary>
        /// Guards LogTextOld between background tasks that overlapping change events can start at
        /// the same time.
        /// </summary>
        private readonly object _logTextOldLock = new object();


        private void InitilizeFileSystemWatcher()
        {
            string dirPath = FileManager.GetDirectoryPath(LogFileName); // Get Directory Path of the File.

              watcher = new FileSystemWatcher();
            watcher.Changed += watcher_Changed;

            watcher.Path = Path.GetDirectoryName(dirPath);

            // Subdirectories are watched too; watcher_Changed keeps only events whose full path
            // equals LogFileName.
            watcher.IncludeSubdirectories = true;
          
            watcher.NotifyFilter = NotifyFilters.LastAccess
                | NotifyFilters.LastWrite
                | NotifyFilters.FileName
                | NotifyFilters.DirectoryName;

            watcher.EnableRaisingEvents = true;

            try
            {
                // The seed read runs synchronously in the constructor. If it fails, for example on
                // a missing file, the error is logged and LogTextOld stays empty while the watcher
                // keeps running.
                using (StringReader reader = new StringReader(ReadEndTokens(LogFileName, 100, Encoding.UTF8, "\n")))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        LogTextOld.Add(line);
                    }
                }

            }
            catch (Exception ex)
            {
                
                    SimpleLogger.Add2LogDirectly($"Error - in opening read file for mysql log.");
     

            }

        }

        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread. The path check is an exact string
        /// comparison, so it needs the same casing and separators as LogFileName.
        /// </summary>
        private void watcher_Changed(Object sender, FileSystemEventArgs e)
        {
                //  test if it's the LogFileName too.
                if (e.ChangeType == WatcherChangeTypes.Changed
                    && e.FullPath == LogFileName)
                {


                // Only failures to start the task are caught here. Errors inside the task surface
                // in the continuation, which then leaves LogText unchanged.
                try
                {


                    // get updated info of file
                    ReadFileFromBack(e.FullPath, 100, Encoding.UTF8, "\n"
                    );


                }
                catch (Exception ex)
                {
                        SimpleLogger.Add2LogDirectly($"Error - in opening read file for mysql log.");
                }
            }

        }

        public const string ToolContentId = "MySQLLogOutputTool";

    

        string _logText;
        public string LogText
        {
            get { return _logText; }
            set
            {
                if (_logText != value)
                {
                    _logText = value;
                    this.RaisePropertyChanged("LogText");
                }
            }
        }


        List<string> _logTextOld;
        public  List<string> LogTextOld
        {
            get {

                if(_logTextOld == null)
                {
                    _logTextOld = new List<string>();
                }
            
                return _logTextOld; }
            set
            {
                if (_logTextOld != value)
                {
                    _logTextOld = value;
                    this.RaisePropertyChanged("LogTextOld");
                }
            }
        }


        string _logFileName;
        public string LogFileName
        {
            get { return _logFileName; }
            set
            {
                if (_logFileName != value)
                {
                    _logFileName = value;
                    this.RaisePropertyChanged("LogFileName");
                }
            }
        }

        private void ReadFileFromBack(String path, long numberOfTokens, Encoding encoding, String tokenSeparator)
        {
            Task<string> taskA = Task.Factory.StartNew<string>(() =>
            {


                string outcome = ReadEndTokens(path, 100, Encoding.UTF8, "\n");

                List<string> NewData = new List<string>();
                using (StringReader reader = new StringReader(outcome))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        NewData.Add(line);
                    }

                }

                // Comparing and adding inside one lock keeps two overlapping events from both
                // reporting the same new lines.
                lock (_logTextOldLock)
                {
                // For example, with old lines {a, b} and a new tail {b, c, c}, the difference is
                // {c}. It is appended once, and later "c" lines are never reported again.
                IEnumerable<string> difference = this.GetListDifference(LogTextOld, NewData);

                StringBuilder sb = new StringBuilder();
                foreach (string lines in difference)
                {

                    sb.AppendLine(lines);

                    LogTextOld.Add(lines);

                }

                return sb.ToString();
                }

            });

            // The continuation runs after the task finishes; on an exception, LogText keeps its
            // previous value.
            taskA.ContinueWith(obj =>
            {
                if (obj.Exception == null)
                {
                    LogText = obj.Result;
                    


                }
            });
        }

        /// <summary>
        /// Walks backward from the end of the file one separator width at a time, counting
        /// separators, and returns the text after the numberOfTokens-th one. With fewer separators
        /// it returns the whole file. FileShare.ReadWrite lets it read a log another process still
        /// has open for writing. For "a\nb\nc\n" and 2 tokens, the trailing newline counts as the
        /// first, so it returns "c\n".
        /// </summary>
        public static string ReadEndTokens(String path, Int64 numberOfTokens, Encoding encoding, String tokenSeparator)
        {

            // The step size in bytes, which is 1 for "\n" in UTF-8.
            int sizeOfChar = encoding.GetByteCount("\n");
            byte[] buffer = encoding.GetBytes(tokenSeparator);

            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Int64 tokenCount = 0;
                Int64 endPosition = fs.Length / sizeOfChar;

                for (Int64 position = sizeOfChar; position < endPosition; position += sizeOfChar)
                {
                    fs.Seek(-position, SeekOrigin.End);
                    fs.Read(buffer, 0, buffer.Length);

                    if (encoding.GetString(buffer) == tokenSeparator)
                    {
                        tokenCount++;
                        if (tokenCount == numberOfTokens)
                        {

                            // After the Read, the stream sits just past the separator that was
                            // found, so this buffer holds exactly the text that follows it.
                            byte[] returnBuffer = new byte[fs.Length - fs.Position];
                            fs.Read(returnBuffer, 0, returnBuffer.Length);
                            return encoding.GetString(returnBuffer);
                        }
                    }

                }

                // handle case where number of tokens in file is less than numberOfTokens

                fs.Seek(0, SeekOrigin.Begin);
                // Reached when the file has fewer separators than requested; the whole file is
                // returned.
                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                return encoding.GetString(buffer);
            }
        }



        /// <summary>
        /// Returns the distinct items of a2 that are not in a1. The query is deferred and runs when
        /// the caller enumerates it.
        /// </summary>
        IEnumerable<string> GetListDifference(List<string> a1, List<string> a2)
        {
            var query = a2.Except(a1);
            return query;
        }

        /// <summary>
        /// Splits both strings on "\n" and removes duplicate lines, then returns the lines of the
        /// side with more distinct lines that are missing from the other side. On a tie it returns
        /// the s1 lines missing from s2; for example, "a\nb" and "b\nc" give ["a"].
        /// </summary>
        List<String> GetStringsDifference(String s1, String s2)
        {
            //  generate the lists
            List<String> difference;

            IEnumerable<String> detailGroup1 = s1.Split('\n').Distinct<String>();
            IEnumerable<String> detailGroup2 = s2.Split('\n').Distinct<String>();
            // get the count and the loop based on its size count

            // Looks in s2 that are not inside s1.

            if (detailGroup2.Count() > detailGroup1.Count())
            {
                difference = detailGroup2.Except(detailGroup1).ToList<string>();
            }
            else
            {
                difference = detailGroup1.Except(detailGroup2).ToList<string>();
            }
            return difference;
        }

    }
}
