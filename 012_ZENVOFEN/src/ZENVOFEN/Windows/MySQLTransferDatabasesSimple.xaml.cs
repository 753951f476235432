/*
 * Upgrades the base database folder in place, with no copy between folders; the constructor
 * accepts only the 1-to-2 path. DoTransfer runs on a background task. It first copies the base
 * folder into a new backup folder. It then waits for a running server's pid file in the base
 * folder, runs mysql_upgrade against it and writes the simple version file there. Nothing in this
 * file starts or stops the server, so one must already be running on the base folder. A UI-thread
 * continuation reports any failure and closes the window in every case.
 */
using Logger;
using Prism.Ioc;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MAMPCore;
using Infrastructure.Services;
using MAMPCore.Utility;
using System.Threading.Tasks;
using System.Collections.Generic;
using ProcessHelper = MAMPCore.Utility.ProcessStartHelper;
using MAMPCore.Model;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using MAMPCore.Settings;

namespace ZENVOFEN.Windows
{
    public partial class MySQLTransferDatabasesSimple : WindowBase
    {
	    /// <summary>
	    /// The handler attached in the constructor logs each message raised on this event as an
	    /// info entry.
	    /// </summary>
	    private event EventHandler<ProcessEventArgs> SendChunckOfData;

        ICollection<string> allfilesCP;
        ICollection<string> allfoldersCP;

        int TransferFrom;
        int TransferTo;
        int DbSelection;
        IModel data;
        LoggerToFile log;
        string sourceDbPath;
        /// <summary>
        /// Holds step numbers rather than paths; for this window it is only ever [2].
        /// </summary>
        List<int> targetDbPath;
        string MAMPDbFolder;

        public MySQLTransferDatabasesSimple(int TransferFrom, int TransferTo, int DbSelection, IModel data, LoggerToFile log, string MAMPDbFolder)
        {
            InitializeComponent();
            this.TransferFrom = TransferFrom;
            this.TransferTo = TransferTo;
            this.DbSelection = DbSelection;
            this.data = data;
            this.log = log;
            targetDbPath = new List<int>();
            this.MAMPDbFolder = MAMPDbFolder;


            // Bindings read TransferMessages and MySQLDBVersion from this model, which is how
            // DispatchOnMainThread updates reach the screen.
            DataContext = data;

			// Any pair other than TransferFrom 1 and TransferTo 2 throws here, so the window is
			// never returned to the caller.
			if (TransferFrom == 1 && TransferTo == 2)
			{
				targetDbPath.Add(2);
                log.Add2Log("I", "Selected MySQL upgrade from 5.6 to 5.7.");
            }
			else
			{
				log.Add2Log("E", "Selected not allowed db upgrade paths.");
				throw new Exception("Selected not allowed db upgrade paths.");
			}

            SendChunckOfData += (source, args) =>
			{
				log.Add2Log("I", args.message);
			};
		}

		/// <summary>
		/// Starts the transfer as soon as the window shows its content.
		/// </summary>
		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);
			DoTransfer();
		}

        private void Transfer_Click(object sender, RoutedEventArgs e)
        {
			DoTransfer();
		}

		public void DispatchOnMainThread(string text)
		{
			// Blocks the background task until the UI thread has set the text, which keeps the
			// status messages in order.
			Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { this.data.TransferMessages = text; }));
		}

		public void DispatchOnMainThread(int dbversion)
		{
			Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { this.data.MySQLDBVersion = dbversion; }));
		}

		/// <summary>
		/// Any exception in the loop ends the run and is reported by the continuation.
		/// </summary>
		public void DoTransfer()
        {
            Task.Factory.StartNew(() =>
            {
				foreach (int currentDb in targetDbPath)
                {
                    string SourceDbPath = String.Empty;
                    string TargetDbPath = String.Empty;
                    string selectedDb = String.Empty;
                    DispatchOnMainThread("Initializing database conversion...");
                    if (currentDb==2)
                    {
                        // The source and the upgrade target are the same base folder, so the
                        // upgrade changes the live data.
                        SourceDbPath = Settings.GetAllUsersDBFolder();
                    }
                    else
                    {
                        throw new Exception("Only allowed to 2 type db.");
                    }

                    string origname = Settings.GetAllUsersDBFolder();
                    // The backup folder is the backup root plus a date-time string, so each run
                    // writes to a folder of its own.
                    string sourceDBBackup = Settings.GetAllUsersDBBackupFolder() + FileManager.GetCurrentDateTimeStringFileName();
                    log.Add2Log("I", "Creating backup folder: " + sourceDBBackup);
                    if (!FileManager.DoesDirectoryExists(sourceDBBackup))
                    {
                        FileManager.CheckAndCreateDirectory(sourceDBBackup);
                    }

                    log.Add2Log("I", "Backing up databases folder: " + sourceDBBackup);
                    // The backup is taken before the upgrade touches the base folder.
                    FileManager.CopyAllFilesFromSourceToDestination(origname, sourceDBBackup);
                    log.Add2Log("I", "Backed up databases.");

                    // selectedDb picks the bin\<APP_MYSQL>\bin folder that mysql_upgrade.exe is
                    // run from below.
                    selectedDb = Constants.APP_MYSQL;
                    if (currentDb==2)
                    {
                        Settings.GetPathMySQLBinFolder(Constants.APP_MYSQL);
                    }

                    // Here a pid file means the server is already running, and the upgrade needs
                    // that because this window never starts one.
                    string folderPath = FileManager.ChangeSlashToBackSlash(SourceDbPath);
                    List<string> allFilesCheck = null;
                    DateTime pidWaitStart = DateTime.Now;
                    // Waits for a pid file that shows the server is running; stops with an error
                    // when none appears within a minute.
                    while (true)
                    {
                        allFilesCheck = FileManager.GetAllFileNamesFromDirectoryWithFileMask(folderPath, "*.pid");
                        if (allFilesCheck.Count > 0)
                        {
                            break;
                        }
                        if ((DateTime.Now - pidWaitStart).TotalSeconds > 60)
                        {
                            log.Add2Log("E", "No MySQL pid file found in db folder: " + folderPath);
                            throw new Exception("MySQL server is not running.");
                        }
                        System.Threading.Thread.Sleep(500);
                    }

                    string pidlocation = string.Empty;
                    // More than one pid file is only logged; the loop below keeps the last name
                    // listed.
                    if (allFilesCheck.Count > 1)
                    {
                        log.Add2Log("E", "More than one MySQL pid file in destination db folder?");
                    }

                    foreach (var allFile in allFilesCheck)
                    {
                        pidlocation = allFile;
                        log.Add2Log("I", "MySQL PID file location is: " + pidlocation);
                    }

                    // The stored password goes through Conversions.basicconverttodec before it is
                    // used in the upgrade command.
                    string passwordMySQL = Conversions.basicconverttodec(data.mysqlpassword);
                    
                    DispatchOnMainThread("Upgrading to new database version started.");
                    log.Add2Log("I", "Starting upgrade process.");
                    string CMDRepairCommand = " " + String.Format(Constants.mysqlCmdUpgradeMysqlCommand, passwordMySQL, data.mysqlport.ToString());
                    // This helper returns without waiting; the empty loop below spins until the
                    // process ID is no longer active.
                    int procID = ProcessHelper.DoShellExecuteCommandErrorResultEventOutputBlockUIForSimpleNoWait(
                        Settings.GetBaseMampPath(),
                        "bin\\" + selectedDb + "\\bin\\mysql_upgrade.exe",
                        CMDRepairCommand);
                    do
                    {
                    } while (ProccessHelper.IsProcessActive(procID));

                    log.Add2Log("I", "Finished upgrade, Checking if mysqlupgrade is still active.");


                    DispatchOnMainThread("Writing MySQL version metadata...");
                    log.Add2Log("I", "Writing MySQL version metadata...");

                    // writing db version meta file simple for simple upgrade
                    if (currentDb==2)
                    {
                        // The version file sits in the base folder under
                        // MySQLDBVersionFileNameSimple, a separate name from the one used by the
                        // full transfer window.
                        FileManager.SaveTextToFile(SourceDbPath + Constants.MySQLDBVersionFileNameSimple, Constants.MySQLVersion57);
                    }

                    log.Add2Log("I", "Finished saving MySQL db version file.");
                }

                DispatchOnMainThread("Finished.");
				log.Add2Log("I", "Finished complete mySQL upgrade process.");
			})
				.ContinueWith(continuation =>
				{
					// The continuation runs on the UI context captured when DoTransfer was called.
					// The window closes whether or not the task failed.
					if (continuation.Exception != null)
					{
						MessageBox.Show("There was an error in database upgrade. Please check log files.", "Upgrade stopped", MessageBoxButton.OK, MessageBoxImage.Error);
					}
					Close();
				}, TaskScheduler.FromCurrentSynchronizationContext()); ;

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
