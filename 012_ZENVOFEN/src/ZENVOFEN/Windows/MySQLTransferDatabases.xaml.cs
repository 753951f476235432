/*
 * Runs a one- or two-step upgrade of database data folders as a background task, while the window
 * shows its progress. The constructor turns the (TransferFrom, TransferTo) pair into an ordered
 * list of target steps. DoTransfer then works through each step in turn: it waits until the source
 * folder has no pid file, copies it into the step's target folder and clears the copied pid files.
 * It then rewrites the server config, starts mysqld on the copy, waits for its pid file, runs
 * mysql_upgrade, shuts the server down with mysqladmin and writes a version file. Steps run
 * strictly in order because a 0-to-2 run's second step reads the folder the first step produced.
 * Progress text reaches the bound model through DispatchOnMainThread, and a UI-thread continuation
 * reports any failure and then closes the window in every case.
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
using MAMPCore.Settings;
using MAMPCore.Settings.Manager;

namespace ZENVOFEN.Windows
{
    public partial class MySQLTransferDatabases : WindowBase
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
        /// Holds step numbers, not paths: 1 targets the DB56 folder and 2 the DB57 folder, in the
        /// order DoTransfer runs them.
        /// </summary>
        List<int> targetDbPath;
        /// <summary>
        /// Source folder for every step when DbSelection is not 0, except the second step of a
        /// 0-to-2 run.
        /// </summary>
        string MAMPDbFolder;

        /// <summary>
        /// Throws for any pair of TransferFrom and TransferTo other than 0-1, 0-2 or 1-2, so a
        /// window for an unsupported path is never returned to the caller.
        /// </summary>
        public MySQLTransferDatabases(int TransferFrom, int TransferTo, int DbSelection, IModel data, LoggerToFile log, string MAMPDbFolder)
        {
            InitializeComponent();
            this.TransferFrom = TransferFrom;
            this.TransferTo = TransferTo;
            this.DbSelection = DbSelection;
            this.data = data;
            this.log = log;
            targetDbPath = new List<int>();
            this.MAMPDbFolder = MAMPDbFolder;


            // Bindings read TransferMessages and MySQLDBVersion from this model, which is how the
            // DispatchOnMainThread updates appear on screen.
            DataContext = data;

			// For example, TransferFrom 0 and TransferTo 2 gives targetDbPath [1, 2], so the DB56
			// folder is built first and the DB57 folder is built from it.
			if (TransferFrom == 0 && TransferTo == 2)
			{
				targetDbPath.Add(1);
				targetDbPath.Add(2);
			}
			else if (TransferFrom == 0 && TransferTo == 1)
			{
				targetDbPath.Add(1);
			}
			else if (TransferFrom == 1 && TransferTo == 2)
			{
				targetDbPath.Add(2);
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
		/// Starts the transfer as soon as the window shows its content, so the user does not need
		/// to click.
		/// </summary>
		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);
			DoTransfer();
		}

        private void Transfer_Click(object sender, RoutedEventArgs e)
        {
			// Each call to DoTransfer starts its own background task over the same targetDbPath
			// list.
			DoTransfer();
		}

		public void DispatchOnMainThread(string text)
		{
			// Dispatcher.Invoke blocks the background task until the UI thread has set the value,
			// so status texts appear in the order they were sent.
			Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { this.data.TransferMessages = text; }));
		}

		public void DispatchOnMainThread(int dbversion)
		{
			Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { this.data.MySQLDBVersion = dbversion; }));
		}

        /// <summary>
        /// Only the continuation touches the window itself. An exception thrown anywhere in the
        /// loop ends the remaining steps and surfaces as continuation.Exception.
        /// </summary>
        public void DoTransfer()
        {
            Task.Factory.StartNew(() =>
            {
				foreach (int currentDb in targetDbPath)
                {
                    // These are reset for each step, so one step's paths never carry into the
                    // next.
                    string SourceDbPath = String.Empty;
                    string TargetDbPath = String.Empty;
                    string selectedDb = String.Empty;
                    DispatchOnMainThread("Initializing database conversion...");
                    if (currentDb==1)
                    {
                        TargetDbPath = Settings.GetAllUsersDB56Folder();
                    }
                    else if(currentDb==2)
                    {
                        TargetDbPath = Settings.GetAllUsersDB57Folder();
                    }
                    else
                    {
                        // Cannot be reached through the constructor, which only ever adds 1 or 2.
                        throw new Exception("Only allowed to 1 and 2 type db.");
                    }
                    
                    // With DbSelection 0 each pass reads from the previous version's folder:
                    // target 1 copies from the base folder, target 2 from the 5.6 folder. Any
                    // other value reads MAMPDbFolder, except the second pass of a 0 to 2 run,
                    // which reads the 5.6 folder the first pass has just filled.
                    if (DbSelection==0)
                    {
                        if (currentDb == 1)
                        {
                            SourceDbPath = Settings.GetAllUsersDBFolder();
                        }
                        else if (currentDb == 2)
                        {
                            SourceDbPath = Settings.GetAllUsersDB56Folder();
                        }
                    }
                    else
                    {
                        SourceDbPath = currentDb == 2 && TransferFrom == 0 ? Settings.GetAllUsersDB56Folder() : MAMPDbFolder;
                    }
                    
                    log.Add2Log("I", "Checking for pid files in source folder: " + SourceDbPath);
                    // The start time for the one-minute limit on the wait below.
                    DateTime sourceWaitStart = DateTime.Now;
                    // Waits until the source has no pid file, since copying while a server still
                    // holds the files would copy them mid-write; stops with an error when a server
                    // still holds them after a minute.
                    while (FileManager.GetAllFileNamesFromDirectoryWithFileMask(SourceDbPath, "*.pid").Count > 0)
                    {
                        log.Add2Log("I", "PID file still exists in:" + SourceDbPath);
                        if ((DateTime.Now - sourceWaitStart).TotalSeconds > 60)
                        {
                            throw new Exception("MySQL server still runs on: " + SourceDbPath);
                        }
                        System.Threading.Thread.Sleep(500);
                    }

                    DispatchOnMainThread("Copying database files...");
                    log.Add2Log("I", "Copying database files: " + SourceDbPath + " to " + TargetDbPath);
                    // The target folder has to be free of a running server here, because the
                    // server for this step is only started further down.
                    FileManager.CopyAllFilesFromSourceToDestination(SourceDbPath, TargetDbPath, false);
                    DispatchOnMainThread("Finished copying database files...");
                    log.Add2Log("I", "Finished copying database files: " + SourceDbPath + " to " + TargetDbPath);

                    // This mask is "*.pid", the same as the masks used
                    // elsewhere.
                    var allFilesInDb = FileManager.GetAllFileNamesFromDirectoryWithFileMask(TargetDbPath, "*.pid");
                    // Removing the copied pid files lets the later wait for a pid file succeed
                    // only once the newly started server has written its own.
                    foreach (var pidfile in allFilesInDb)
                    {
                        log.Add2Log("I", "Clearing pid file:" + pidfile);
                        FileManager.DeleteFile(TargetDbPath + pidfile);
                    }

                    log.Add2Log("I", "Copying finished ok for:" + currentDb.ToString());

                    string sBinLocation = null;
                    if (currentDb==1)
                    {
                        sBinLocation = Settings.GetPathMySQLBinFolder(Constants.APP_MYSQL56);
                    }
                    else if(currentDb==2)
                    {
                        sBinLocation = Settings.GetPathMySQLBinFolder(Constants.APP_MYSQL57);
                    }

                    // Paths go to the configurator with forward slashes. The bin folder matches
                    // the step: the 5.6 binaries for step 1 and the 5.7 binaries for step 2.
                    ConfiguratorFour conf = new ConfiguratorFour(Settings.GetAllUsersMAMPFolder(), true, 0, false, true,
                        FileManager.ChangeBackSlashToSlash(sBinLocation),
                        FileManager.ChangeBackSlashToSlash(TargetDbPath));

                    string testfile = string.Empty;
                    if (currentDb == 1)
                    {
                        conf.UpdateMySQLConfigFileForSingleMySQLVersion(Constants.APP_MYSQL, Constants.APP_MYSQL56);
                        selectedDb = Constants.APP_MYSQL56;
                        // testfile is the saved config path that is passed to mysqld as
                        // --defaults-file below.
                        testfile = ConfManager.GetConfSavePathForApp(Constants.APP_MYSQL56, null, null);
                    }
                    else if (currentDb == 2)
                    {
                        conf.UpdateMySQLConfigFileForSingleMySQLVersion(Constants.APP_MYSQL, Constants.APP_MYSQL57);
                        selectedDb = Constants.APP_MYSQL57;
                        testfile = ConfManager.GetConfSavePathForApp(Constants.APP_MYSQL57, null, null);
                    }
                    // mysqld is started only when IsProcessActiveByName, given the base DB folder,
                    // reports no server process. Otherwise the step logs an error and carries on
                    // to the pid wait.
                    if (!ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, Settings.GetAllUsersDBFolder()))
                    {
                        // Launches bin\<selectedDb>\bin\mysqld.exe under the base path, with that
                        // folder as the working directory and the config path in quotes.
                        ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(
                        Settings.GetBaseMampPath(),
                        FileManager.ClearExcessBackSlashes("\\bin\\" + selectedDb + "\\bin\\mysqld.exe"),
                        String.Concat(" --defaults-file=", "\"", testfile, "\""),
                        Settings.GetBaseMampPath() + "\\bin\\" + selectedDb + "\\bin\\");
                    }
                    else
                    {
                        log.Add2Log("E", "MySQL process is still active during reconfiguration.");
                    }

                    string folderPath = FileManager.ChangeSlashToBackSlash(TargetDbPath);
                    List<string> allFilesCheck = null;
                    DateTime pidWaitStart = DateTime.Now;
                    // Waits for the started server to write its pid file, taken here as the sign
                    // it is up; stops with an error when none appears within a minute.
                    while (true)
                    {
                        var al = FileManager.GetAllFileNamesFromDirectoryWithFileMask(folderPath, "*.pid");
                        allFilesCheck = al;
                        if (al.Count > 0)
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
                    // More than one pid file is only logged. The loop below keeps the last name
                    // listed.
                    if (allFilesCheck.Count > 1)
                    {
                        log.Add2Log("E", "More than one MySQL pid file in destination db folder?");
                    }

                    // After this loop pidlocation holds the last file found, which is the file
                    // watched while the server shuts down.
                    foreach (var allFile in allFilesCheck)
                    {
                        pidlocation = allFile;
                        log.Add2Log("I", "MySQL PID file location is: " + pidlocation);
                    }

                    // The stored password goes through Conversions.basicconverttodec before it is
                    // used in the command lines below.
                    string passwordMySQL = Conversions.basicconverttodec(data.mysqlpassword);

                    DispatchOnMainThread("Upgrading to new version started.");
                    log.Add2Log("I", "Starting upgrade process.");
                    // The command line comes from the mysqlCmdUpgradeMysqlCommand format with the
                    // password and port filled in, behind a leading space.
                    string CMDRepairCommand = " " + String.Format(Constants.mysqlCmdUpgradeMysqlCommand, passwordMySQL, data.mysqlport.ToString());
                    int procID = ProcessHelper.DoShellExecuteCommandErrorResultEventOutputBlockUI(
                        Settings.GetBaseMampPath(),
                        "bin\\" + selectedDb + "\\bin\\mysql_upgrade.exe",
                        CMDRepairCommand);

                    log.Add2Log("I", "Finished upgrade, Checking if mysqlupgrade is still active.");
                    // Spins until the upgrade process has exited, so the shutdown never overlaps
                    // with it.
                    while (ProccessHelper.IsProcessActive(procID))
                    {
                        Console.WriteLine("Process still active.");
                    }


                    DispatchOnMainThread("Stopping current version...");
                    
                    log.Add2Log("I", "Now stopping mysql with mysqladmin.");
                    // Shuts the server down as root, with the same password and port that the
                    // upgrade used.
                    string arguments = String.Format(" --user=root --password={0} --port={1} shutdown", passwordMySQL, data.mysqlport.ToString());
                    procID = ProcessHelper.DoShellExecuteCommandErrorResultEventOutputBlockUI(
                        Settings.GetBaseMampPath(),
                        "bin\\" + selectedDb + "\\bin\\mysqladmin.exe",
                        arguments);

                    log.Add2Log("I", "Checking if mysql is closed down.");

                    while (ProccessHelper.IsProcessActive(procID)) ;

                    // db pid must also be removed
                    while (FileManager.FileExists(pidlocation)) ;

                    // Reached only after the mysqladmin process has exited and the pid file has
                    // disappeared, so the version file is written to a stopped data folder.
                    log.Add2Log("I", "Msql has stopped.");

                    log.Add2Log("I", "Write mysql version text file.");
                    // The version text matches the step: the 5.6 value in the DB56 folder and the
                    // 5.7 value in the DB57 folder.
                    if (currentDb==1)
                    {
                        FileManager.SaveTextToFile(TargetDbPath + Constants.MySQLDBVersionFileName, Constants.MySQLVersion56);
                    }
                    else if(currentDb==2)
                    {
                        FileManager.SaveTextToFile(TargetDbPath + Constants.MySQLDBVersionFileName, Constants.MySQLVersion57);
                    }
                    log.Add2Log("I", "Finished saving MySQL file.");
                }

                DispatchOnMainThread("Finished.");
				log.Add2Log("I", "Finished complete mySQL upgrade process.");
			})
				.ContinueWith(continuation =>
				{
					// TaskScheduler.FromCurrentSynchronizationContext is taken when DoTransfer is
					// called from the UI thread, so the message box and Close run on that thread.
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
