/*
 * Upgrades the MySQL data in the all-users database folder and closes itself when done. Only the
 * path from 0 to 1 is accepted. DoTransfer starts as soon as the window is rendered, and again on
 * a Transfer click. On a background task it waits for a .pid file in the target folder, runs
 * mysql_upgrade.exe and waits for it to exit, then writes a version file. Progress text reaches
 * the bound model through DispatchOnMainThread, and a continuation on the UI thread reports any
 * failure and closes the window.
 */
using Logger;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using MAMPPRO.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MAMPPRO.Windows
{
    /// <summary>
    /// Interaction logic for MySQLTransferDatabasesSimple.xaml
    /// </summary>
    public partial class MySQLTransferDatabasesSimple : WindowBase
    {
        #region fields
        private ICollection<string> allfilesCP;
        private ICollection<string> allfoldersCP;
        private int TransferFrom;
        private int TransferTo;
        private int DbSelection;
        private Model.Model data;
        private LoggerToFile log;
        private string sourceDbPath;
        /// <summary>
        /// Target codes to process. The constructor puts exactly one entry, 1, in it.
        /// </summary>
        private List<int> targetDbPath;
        private string MAMPDbFolder;
        #endregion

        private event EventHandler<ProcessEventArgs> SendChunckOfData;

        public MySQLTransferDatabasesSimple(int TransferFrom, int TransferTo, int DbSelection, Model.Model data, LoggerToFile log, string MAMPDbFolder)
        {
            InitializeComponent();

            // from which path to which path database should copied
            this.TransferFrom = TransferFrom;
            this.TransferTo = TransferTo;

            this.DbSelection = DbSelection;

            this.data = data;
            this.log = log;
            // List of all targed db foders
            targetDbPath = new List<int>();

            this.MAMPDbFolder = MAMPDbFolder;

            this.DataContext = this.data;

            // Only TransferFrom 0 with TransferTo 1 is accepted. Any other pair logs and throws
            // from the constructor, so the window is never shown.
            if (TransferFrom == 0 && TransferTo == 1)
            {
                // target db folder only newer mysql support
                targetDbPath.Add(1);
            }
            else
            {
                log.Add2Log(LoggerTypes.ERROR.ToString(), "Selected not allowed db upgrade paths.");
                throw new Exception("Selected not allowed db upgrade paths.");
            }
            // Output messages from this event only go to the log, as INFO entries.
            SendChunckOfData += (object source, ProcessEventArgs args) =>
            {
                log.Add2Log(LoggerTypes.INFO.ToString(), args.message);
            };
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // The transfer starts by itself once the window is first rendered, without a click.
            this.DoTransfer();
        }

        private void Transfer_Click(object sender, RoutedEventArgs e)
        {
            // Starts another background run through the same steps.
            this.DoTransfer();
        }

        public void DispatchOnMainThread(String text)
        {
            // Invoke blocks the worker until the UI thread has set TransferMessages, so messages
            // reach the binding in the order they were sent.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.data.TransferMessages = text;
            }));
        }

        public void DispatchOnMainThread(int dbversion)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.data.MySQLDBVersion = dbversion;
            }));
        }

        public void DoTransfer()
        {
            // The work runs on a thread-pool task. Any exception thrown inside faults the task and
            // is read by the continuation below.
            Task t = Task.Factory.StartNew(() => {

                // Inside the loop, targetDbPath is the int element and hides the list field of the
                // same name.
                foreach (int targetDbPath in this.targetDbPath)
                {
                    string cpTo = string.Empty;
                    string mysqlFolder = string.Empty;
                    string binSourcePath;
                    string binTargetPath;

                    DispatchOnMainThread("Initializing database conversion...");

                    if (targetDbPath == 1)
                    {
                        cpTo = Settings.GetAllUsersDBFolder();
                    }
                    else
                    {
                        // Any target other than 1 faults the task here.
                        throw new Exception("Only allowed to 1 type db.");
                    }

                    binSourcePath = Settings.GetAllUsersDBFolder();
                    mysqlFolder = MAMPCore.Constants.APP_MYSQL;
                    if (targetDbPath == 1)
                    {
                        Settings.GetPathMySQLBinFolder(MAMPCore.Constants.APP_MYSQL);
                    }
                    // Backslashes make cpTo a Windows path for the *.pid search.
                    binTargetPath = FileManager.ChangeSlashToBackSlash(cpTo);
                    // new datadir file name (oldname-newuuid.pid)
                    List<string> patternResultFileList = null;
                    DateTime pidWaitStart = DateTime.Now;
                    // The loop repeats until the target folder holds at least one .pid file, which
                    // shows that the server is using that data folder, or gives up after a minute.
                    do
                    {
                        // After 60 seconds without a .pid file the task faults, which ends in the
                        // error message box.
                        if ((DateTime.Now - pidWaitStart).TotalSeconds > 60)
                        {
                            throw new Exception("No MySQL pid file found in destination db folder.");
                        }
                        patternResultFileList = FileManager.GetAllFileNamesFromDirectoryWithFileMask(binTargetPath, "*.pid");
                    }
                    while (patternResultFileList.Count < 1);
                    string newpidfilename = string.Empty;
                    // Several pid files are logged as an error, but the run continues.
                    if (patternResultFileList.Count > 1) { log.Add2Log("E", "More than one MySQL pid file in destination db folder?"); }
                    // After this loop newpidfilename holds the last name in the list, so with
                    // a.pid and b.pid returned in that order it is b.pid.
                    foreach (string file in patternResultFileList)
                    {
                        newpidfilename = file;
                        log.Add2Log("I", "MySQL PID file location is: " + newpidfilename);
                    }

                    string mysqlpassword64dec = MAMPCore.Utility.Conversions.basicconverttodec(data.mysqlpassword);
                    DispatchOnMainThread("Upgrading to new database version started.");
                    log.Add2Log("I", "Starting upgrade process.");
                    // This is the same upgrade format as the check window: decoded password, then
                    // port, with a leading space.
                    string parameter = " " + string.Format(MAMPCore.Constants.mysqlCmdUpgradeMysqlCommand, mysqlpassword64dec, this.data.mysqlport.ToString());
                    // This helper returns the started process id without waiting. No callbacks or
                    // output event are passed, so the tool's output is not captured.
                    int ProcessId = ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutputBlockUIForSimpleNoWait(Settings.GetBaseMampPath(),
                                                              "bin\\" + mysqlFolder + "\\bin\\mysql_upgrade.exe",
                                                              parameter, null, null, null);
                    // wait until process runs
                    do { } while (ProccessHelper.IsProcessActive(ProcessId));

                    // Reached only once IsProcessActive no longer reports the process. The wait
                    // loop above spins without pausing.
                    log.Add2Log("I", "Finished upgrade, Checking if mysqlupgrade is still active.");

                    // record new db version in dir
                    DispatchOnMainThread("Writing MySQL version metadata...");
                    log.Add2Log("I", "Writing MySQL version metadata...");

                    if (targetDbPath == 1)
                    {
                        // The file name is appended to cpTo directly, so cpTo must end with a
                        // separator for the file to land inside the folder. The content written is
                        // the MySQLVersion56 constant.
                        FileManager.SaveTextToFile(cpTo + MAMPCore.Constants.MySQLDBVersionFileNameSimple,
                                                     MAMPCore.Constants.MySQLVersion56, null);
                    }
                    log.Add2Log("I", "Finished saving MySQL db version file.");
                }
                // Reached only after every target has finished without an exception.
                DispatchOnMainThread("Finished.");
                log.Add2Log("I", "Finished complete mySQL upgrade process.");
            });

            // FromCurrentSynchronizationContext captures the context of the thread calling
            // DoTransfer. Both callers run on the UI thread, so MessageBox and Close are safe to
            // call here. The continuation runs whether the task succeeded or faulted, so the
            // window always closes. On failure it shows a message and logs every message in the
            // exception chain.
            t.ContinueWith((continuation) =>
            {
                if (continuation.Exception != null)
                {
                    MessageBox.Show("There was an error in database upgrade. Please check log files.", "Upgrade stopped", MessageBoxButton.OK, MessageBoxImage.Error);
                    log.Add2Log("E", "There was an error in database upgrade. Please check log files.");
                    log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(continuation.Exception));
                }

                Close();

            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private bool CopyDbFiles(string SourceDbPath, string TargetDbPath)
        {
            return false;
        }

        private void LoginAndConvert()
        {
        }
    }
}
