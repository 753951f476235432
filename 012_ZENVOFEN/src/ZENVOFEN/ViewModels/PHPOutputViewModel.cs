/*
 * Shows the tail of a PHP error log in a tool pane and reports only lines it has not seen before.
 * The constructor takes the log path from the model, starts a file watcher on the log's directory,
 * and seeds LogTextOld with the last lines read by ReadEndTokens. Each change event for that exact
 * path rereads the tail on a background task. Under a lock, it keeps the lines missing from
 * LogTextOld and adds them to it, and the continuation sets LogText to just those lines.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;

using MAMPCore.Utility;
using Infrastructure.Services;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace ZENVOFEN.ViewModels
{
    public class PHPOutputViewModel : Base.ToolViewModel
    {
        /// <summary>
        /// One shared converter turns the pack URI into the pane's icon for every instance.
        /// </summary>
        private static ImageSourceConverter ISC = new ImageSourceConverter();
        private FileSystemWatcher watcher;
        /// <summary>
        /// Guards LogTextOld, because rapid change events can start overlapping background reads.
        /// </summary>
        private readonly object _logTextOldLock = new object();

        public PHPOutputViewModel(IModel modeldata)
            : base("PHP Output")
        {
            ContentId = ToolContentId;
            IconSource = ISC.ConvertFromInvariantString(@"pack://application:,,,/Images/logfile.png") as ImageSource;
            LogFileName = modeldata.logfilesPHP;
            // LogFileName must be set before this call, since both the watcher and the first read
            // depend on it.
            InitilizeFileSystemWatcher();
        }

        private void InitilizeFileSystemWatcher()
        {
            string p = FileManager.GetDirectoryPath(LogFileName, null);
            watcher = new FileSystemWatcher();
            watcher.Changed += new FileSystemEventHandler(this.watcher_Changed);
            watcher.Path = Path.GetDirectoryName(p);
            watcher.IncludeSubdirectories = true;
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
            watcher.EnableRaisingEvents = true;

            try
            {
                // If this read fails, for example because the file is missing, the error is logged
                // and LogTextOld stays empty, so the first change event can show up to 100 lines.
                string alllines = ReadEndTokens(LogFileName, 100, Encoding.UTF8, "\n");
                using (StringReader reader = new StringReader(alllines))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        LogTextOld.Add(line);
                    }
                }
            }
            catch (Exception)
            {
                SimpleLogger.Add2LogDirectly("Error - in opening read file for php error log.");
            }
        }
                
        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // The event's full path must equal LogFileName as a string, so writes to other files
            // in the watched tree are ignored.
            if (e.ChangeType == WatcherChangeTypes.Changed && e.FullPath == LogFileName)
            {
                try
                {
                    // The read runs on a task, so errors raised inside it do not reach this catch;
                    // the continuation skips faulted results instead.
                    ReadFileFromBack(e.FullPath, 100, Encoding.UTF8, "\n");
                }
                catch (Exception)
                {
                    SimpleLogger.Add2LogDirectly("Error - in opening read file for php error log.");
                }
            }
        }

        // -------------- [ ↓ LogText ↓]--------------
        private string _logText;
        public string LogText
        {
            get
            {
                return _logText;
            }
            set
            {
                if (_logText != value)
                {
                    _logText = value;
                    RaisePropertyChanged("LogText");
                }
            }
        }

        private List<string> _logTextOld;
        public List<string> LogTextOld
        {
            get
            {
                if (_logTextOld == null)
                    _logTextOld = new List<string>();
                return _logTextOld;
            }
            set
            {
                if (_logTextOld != value)
                {
                    _logTextOld = value;
                    RaisePropertyChanged("LogTextOld");
                }
            }
        }

        // -------------- [ ↓ LogFileName ↓] -------------- 
        private string _logFileName;
        public string LogFileName
        {
            get
            {
                return _logFileName;
            }
            set
            {
                if (_logFileName != value)
                {
                    _logFileName = value;
                    RaisePropertyChanged("LogFileName");
                }
            }
        }

        private void ReadFileFromBack(string path, long numberOfTokens, Encoding encoding, string tokenSeparator)
        {
            Task.Factory.StartNew(() =>
            {
                string alllines = ReadEndTokens(path, 100, Encoding.UTF8, "\n");

                // read file to list
                List<string> oblines = new List<string>();
                using (StringReader reader = new StringReader(alllines))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        oblines.Add(line);
                    }
                }

                // only show new lines
                // -> calculate new lines and only show the new parts
                StringBuilder builder = new StringBuilder();
                lock (_logTextOldLock)
                {
                    // Except yields tail lines absent from LogTextOld, deduplicated and in order.
                    // For example, old [a,b] with tail [b,c,c] gives [c], so a repeated message
                    // identical to an earlier line is never shown again.
                    List<string> different = GetListDifference(LogTextOld, oblines).ToList();
                    foreach (string str in different)
                    {
                        builder.AppendLine(str);
                        LogTextOld.Add(str);
                    }
                }
                return builder.ToString();
            }).ContinueWith((obj) =>
            {
                // On a fault, LogText keeps its previous value.
                if (obj.Exception == null)
                {
                    // LogText holds only the latest batch, not the full log, and becomes empty
                    // when nothing new was found.
                    LogText = obj.Result;
                }
            });
        }

        /// <summary>
        /// Walks backwards from the end one character width at a time, counting separators. When
        /// the Nth separator from the end is found, it returns everything after it. A trailing "\n"
        /// counts as one, so asking for 100 yields 99 full lines plus an empty last line.
        /// </summary>
        public static string ReadEndTokens(string path, long numberOfTokens, Encoding encoding, string tokenSeparator)
        {
            // The stride is the byte width of "\n", which is 1 in UTF-8. Stepping byte by byte
            // works there because the newline byte never occurs inside a multibyte sequence.
            int sizeOfChar = encoding.GetByteCount("\n");
            byte[] buffer = encoding.GetBytes(tokenSeparator);

            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Int64 tokenCount = 0;
                // The loop stops before reaching the first character, so a separator at offset 0
                // is never counted.
                Int64 endPosition = fs.Length / sizeOfChar;

                for (Int64 position = sizeOfChar; position < endPosition; position += sizeOfChar)
                {
                    // The first pass reads the last character, at position sizeOfChar from the
                    // end.
                    fs.Seek(-position, SeekOrigin.End);
                    fs.Read(buffer, 0, buffer.Length);

                    if (encoding.GetString(buffer) == tokenSeparator)
                    {
                        tokenCount++;
                        if (tokenCount == numberOfTokens)
                        {
                            // After the read, Position sits just past the separator, so the
                            // remaining bytes are the tail.
                            byte[] returnBuffer = new byte[fs.Length - fs.Position];
                            fs.Read(returnBuffer, 0, returnBuffer.Length);
                            return encoding.GetString(returnBuffer);
                        }
                    }
                }

                // handle case where number of tokens in file is less than numberOfTokens
                fs.Seek(0, SeekOrigin.Begin);
                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                return encoding.GetString(buffer);
            }
        }

        private IEnumerable<string> GetListDifference(List<string> a1, List<string> a2)
        {
            return a2.Except(a1);
        }

        private List<string> GetStringsDifference(string s1, string s2)
        {
            // Splits both strings into distinct lines and returns those in the larger set that are
            // missing from the smaller. For example, "a\nb" and "a\nb\nc" give ["c"].
            IEnumerable<string> ar1 = s1.Split('\n').Distinct();
            IEnumerable<string> ar2 = s2.Split('\n').Distinct();
            List<string> newlines;
            if (ar2.Count() > ar1.Count())
                newlines = ar2.Except(ar1).ToList();
            else
                newlines = ar1.Except(ar2).ToList();
            return newlines;
        }

        /// <summary>
        /// Used as ContentId to identify this pane.
        /// </summary>
        public const string ToolContentId = "PHPOutputTool";
    }
}
