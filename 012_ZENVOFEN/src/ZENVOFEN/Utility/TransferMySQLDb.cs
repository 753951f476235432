/*
 * Moves MySQL data folders forward and upgrades them in place, along the paths 0 to 1, 1 to 2, or
 * 0 to 2 done as step 1 and then step 2. For each step, DoTransfer picks the source and target
 * folders and waits for the source's pid files to go. It then copies the data, clears pid files in
 * the target and rewrites that version's MySQL config. Next it starts mysqld, waits for its pid
 * file, runs mysql_upgrade and shuts the server down with mysqladmin. It waits for the pid file to
 * vanish and writes a version file into the target. The constructor rejects any other path.
 */
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Settings.Manager;
using MAMPCore.Utility;
using System;
using System.Collections.Generic;

namespace  ZENVOFEN.Utility
{
    public class TransferMySQLDb
    {
        /// <summary>
        /// Levels as the constructor reads them: 0 is the starting data, and 1 and 2 are the
        /// targets named by the comment on targetDbPath.
        /// </summary>
        int TransferFrom;
        int TransferTo;
        /// <summary>
        /// 0 takes the source from the shared settings folders. Any other value takes it from
        /// MAMPDbFolder.
        /// </summary>
        int DbSelection;
        /// <summary>
        /// Supplies mysqlpassword and mysqlport for the upgrade and shutdown commands.
        /// </summary>
        Infrastructure.Services.Model data;
        Logger.LoggerToFile log;

        string sourceDbPath; 
        /// <summary>
        /// 1 is 5.6 and 2 is 5.7
        /// </summary>
        List<int> targetDbPath;
        /// <summary>
        /// The source folder when DbSelection is not 0, except in step 2 of a 0 to 2 run.
        /// </summary>
        string MAMPDbFolder;
        public TransferMySQLDb(int TransferFrom, int TransferTo, int DbSelection, Infrastructure.Services.Model data, Logger.LoggerToFile log,string MAMPDbFolder)
        {
            this.TransferFrom = TransferFrom;
            this.TransferTo = TransferTo;
            this.DbSelection = DbSelection;
            this.data = data;
            this.log = log;

            targetDbPath = new List<int>();
            this.MAMPDbFolder = MAMPDbFolder;

            // Only the pairs (0,2), (0,1) and (1,2) are accepted. Any other pair, including a
            // downgrade or a same-level pair, is logged and throws here.
            if (TransferFrom == 0 && TransferTo == 2)
            {
                // The order matters here: step 2 reads from the 5.6 folder that step 1 has just
                // filled.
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

            // Each message sent through SendChunckOfData is written to the log as an info entry.
            this.SendChunckOfData += (sender, args) =>
            {
                log.Add2Log("I", args.message);
            };
        }
        public void DoTransfer()
        {
            // Steps run in list order, and any exception ends the run. In a 0 to 2 run, a failure
            // in step 1 means step 2 never starts.
            foreach (int target in targetDbPath)
            {
                string sourcePath = string.Empty;            
                string targetPath = string.Empty;            
                string mysqlversionTohandle=string.Empty;

                if (target == 1)
                {
                    targetPath = Settings.GetAllUsersDB56Folder();
                }
                else if (target == 2)
                {
                    targetPath = Settings.GetAllUsersDB57Folder();
                }
                else
                {
                    throw new Exception("Only allowed to 1 and 2 type db.");
                }

                // With DbSelection 0 the source is the shared db folder for step 1 and the 5.6
                // folder for step 2. Any other value copies from MAMPDbFolder, except step 2 of a
                // 0 to 2 run, which copies the 5.6 folder that step 1 has just filled.
                switch (DbSelection)
                {
                    case 0:
                        if (target == 1)
                        {
                            sourcePath = Settings.GetAllUsersDBFolder();

                        }
                        else if (target == 2)
                        {
                            sourcePath = Settings.GetAllUsersDB56Folder();
                        }
                        break;
                    default:
                        sourcePath = target == 2 && TransferFrom == 0 ? Settings.GetAllUsersDB56Folder() : MAMPDbFolder;
                        break;
                }
                /// db folder
                DateTime sourceWaitStart = DateTime.Now;
                // A server that still holds the source after a minute stops the step with an error.
                while (FileManager.GetAllFileNamesFromDirectoryWithFileMask(sourcePath, "*.pid").Count > 0)
                {
                    log.Add2Log("I", "PID file still exists in:"+sourcePath);
                    if ((DateTime.Now - sourceWaitStart).TotalSeconds > 60)
                    {
                        throw new Exception("MySQL server still runs on: " + sourcePath);
                    }
                    // Polls every 500 ms, which gives about 120 checks before the timeout.
                    System.Threading.Thread.Sleep(500);
                }

                /// db folder
                FileManager.CopyAllFilesFromSourceToDestination(sourcePath, targetPath, false);

                // Clearing pid files before the server starts means the pid-file wait below only
                // succeeds on a file written after this point.
                foreach (var x in FileManager.GetAllFileNamesFromDirectoryWithFileMask(targetPath, "*.pid"))
                {
                    log.Add2Log("I", "Clearing pid file:" + x);
                    FileManager.DeleteFile(targetPath + x);
                }
                log.Add2Log("I", "Copying finished ok for:" + target.ToString());
                /// conf file
                string mysqlSourcefolder = null;
                if(target==1)
                {
                    mysqlSourcefolder = Settings.GetPathMySQLBinFolder(Constants.APP_MYSQL56);
                }
                else if (target == 2)
                {
                    mysqlSourcefolder = Settings.GetPathMySQLBinFolder(Constants.APP_MYSQL57);
                }
                
                // The bin and data paths are passed with forward slashes.
                ConfiguratorFour confc = new ConfiguratorFour(Settings.GetAllUsersMAMPFolder(), true, 0, false, true, FileManager.ChangeBackSlashToSlash( mysqlSourcefolder),
                    FileManager.ChangeBackSlashToSlash(targetPath));
                string mysqlconffilename = string.Empty;
                if (target == 1)
                {
                    confc.UpdateMySQLConfigFileForSingleMySQLVersion(Constants.APP_MYSQL, Constants.APP_MYSQL56);
                    mysqlversionTohandle = Constants.APP_MYSQL56;
                    mysqlconffilename = ConfManager.GetConfSavePathForApp(Constants.APP_MYSQL56, null, null);
                }
                else if (target == 2)
                {
                    confc.UpdateMySQLConfigFileForSingleMySQLVersion(Constants.APP_MYSQL, Constants.APP_MYSQL57);
                    mysqlversionTohandle = Constants.APP_MYSQL57;
                    mysqlconffilename = ConfManager.GetConfSavePathForApp(Constants.APP_MYSQL57, null, null);
                }
                /// start mysql
                if (!ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, Settings.GetAllUsersDBFolder()))
                {
                    ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(),
                    FileManager.ClearExcessBackSlashes(@"\bin\" + mysqlversionTohandle + @"\bin\mysqld.exe"), " --defaults-file=\"" + mysqlconffilename + "\"", Settings.GetBaseMampPath() + @"\bin\" + mysqlversionTohandle + @"\bin\");
                }
                else
                {
                    log.Add2Log("E","MySQL process is still active during reconfiguration.");
                }
                var pidfilelocationtarget = FileManager.ChangeSlashToBackSlash(targetPath);
                List<string> pidfiles = null;
                DateTime pidWaitStart = DateTime.Now;
                // The step polls until the new server writes at least one pid file into the
                // target, and stops with an error when none appears within a minute. This is the
                // only readiness check made before the upgrade runs.
                do
                {
                    pidfiles = FileManager.GetAllFileNamesFromDirectoryWithFileMask(pidfilelocationtarget, "*.pid");
                    if (pidfiles.Count < 1)
                    {
                        if ((DateTime.Now - pidWaitStart).TotalSeconds > 60)
                        {
                            log.Add2Log("E", "No MySQL pid file found in db folder: " + pidfilelocationtarget);
                            throw new Exception("MySQL server is not running.");
                        }
                        System.Threading.Thread.Sleep(500);
                    }
               } while (pidfiles.Count < 1);
                string pidfilelocation = string.Empty;
                // Extra pid files are only logged. The loop below leaves pidfilelocation set to
                // the last one listed.
                if (pidfiles.Count > 1)
                {
                    log.Add2Log("E", "More than one MySQL pid file in destination db folder?");

                }
                foreach (var x in pidfiles)
                {
                    pidfilelocation = x;
                    log.Add2Log("I","MySQL PID file location is: "+pidfilelocation);
                }
                // The stored password is converted with basicconverttodec before it is placed on
                // the upgrade and shutdown command lines.
                string passtodec = MAMPCore.Utility.Conversions.basicconverttodec(data.mysqlpassword);
                /// login and convert.

                log.Add2Log("I", "Selected upgrade command.");
                /// upgrade
                string upgradecmd = " " + string.Format(Constants.mysqlCmdUpgradeMysqlCommand,passtodec,data.mysqlport.ToString());
                int processid = ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutputBlockUI(Settings.GetBaseMampPath(), @"bin\" + mysqlversionTohandle + @"\bin\mysql_upgrade.exe", 
                    upgradecmd,
                    null,
                null,
                null);
                // Spins with no sleep and no timeout until mysql_upgrade exits, holding the
                // calling thread.
                while (ProccessHelper.IsProcessActive(processid))
                {
                    Console.WriteLine("Process still active.");
                }
                /// shutdown 
                var shutdowncmd = string.Format(@" --user=root --password={0} --port={1} shutdown",passtodec,data.mysqlport.ToString());
                processid = ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutputBlockUI(Settings.GetBaseMampPath(), @"bin\" + mysqlversionTohandle + @"\bin\mysqladmin.exe",
                    shutdowncmd,
                null,
                    null,
                    null);

                while (ProccessHelper.IsProcessActive(processid))
                {
                    Console.WriteLine("Process still active."+processid.ToString());
                    log.Add2Log("I","Process still active." + processid.ToString());
                }
                // Waits with no timeout for the stopped server to remove its pid file, so the next
                // step and the caller start with no server on this folder.
                while(FileManager.FileExists(pidfilelocation))
                {
                    Console.WriteLine("Waiting until pid file is gone.");
                    log.Add2Log("I","Waiting until pid file is gone: "+pidfilelocation);
                }

                /// write version control file.
                if(target == 1)
                {
                    MAMPCore.Utility.FileManager.SaveTextToFile(targetPath + Constants.MySQLDBVersionFileName, Constants.MySQLVersion56, null);
                }
                else if(target == 2)
                {
                    MAMPCore.Utility.FileManager.SaveTextToFile(targetPath + Constants.MySQLDBVersionFileName, Constants.MySQLVersion57, null);
                }
            }
        }

        /// <summary>
        /// Private. Its only handler here is the one the constructor adds, which logs each message.
        /// </summary>
        event EventHandler<ProcessEventArgs> SendChunckOfData;

    }
}
