/*
 * Runs four kinds of remote job for one virtual host over FTP or SFTP: importing a remote site
 * into the local host, validating the remote server, detecting which remote folder is served at
 * the public URL, and publishing the local site to the server. DownloadCurrentVersionRemoteScripts
 * starts an asynchronous download of an encrypted script bundle. CompletedScriptsDownload decrypts
 * and extracts it, then picks one operation method by the stored opsType and turns any failure
 * into a RemoteResult for handlerPostOperations. Most operations clear ".mp-" folders under the
 * remote path, create a fresh ".mp-<guid>" folder, upload PHP scripts built from embedded
 * templates, and drive them with HTTP requests to the host's public URL, reading JSON replies.
 * Paths, counters and archive lists are kept in fields, so each operation sets or resets the ones
 * it needs before use. Cancellation is checked only at HandleCancelRequest calls.
 */
using Infrastructure.Services;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Interfaces;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using Logger;

using Newtonsoft.Json;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace ZENVOFEN.Utility
{
    /// <summary>
    /// One instance serves one virtual host and one set of UI callbacks. Constructing it already
    /// deletes and recreates that host's local remote folder, so creating a second instance for the
    /// same host wipes the first one's staging data.
    /// </summary>
    public class RemoteOperations
    {

        /// <summary>
        /// Numbers the batch archives as mamparchive_&lt;countEntry&gt;.zip.
        /// MakeBackupDataAndMetaData resets it to 0 and SaveArchiveFileAndMetadata increments it
        /// after taking a name, so names run mamparchive_0.zip, mamparchive_1.zip and so on within
        /// one publish.
        /// </summary>
        private int countEntry = 0;
        /// <summary>
        /// Cleared at the start of CheckRequirementsScript and set by ParseOutput when the HTML
        /// response contains a token field, so it only holds the token from the most recent
        /// requirements check.
        /// </summary>
        private string AdminerToken;
        /// <summary>
        /// The application model: it supplies server states, local MySQL port and password, web
        /// server ports, and the database, mapper and table collections that decide which databases
        /// belong to mainHost.
        /// </summary>
        private IModel data { get; set; }
        private LoggerToFile log { get; set; }

        /// <summary>
        /// Built as remote folder + servername + backslash. This is the same folder the operations
        /// later call tmpFolderScripts, only with a trailing separator.
        /// </summary>
        private string hostremotefolder { get; set; }

        private string databasessqlfile { get; set; }
        private string databasessqlZippedfile { get; set; }
        private string settingsJson { get; set; }
        private string versionJson { get; set; }

        private string tempDocumentRoot { get; set; }

        /// <summary>
        /// Set by SaveScriptsToLocalFolder and SaveScriptsToLocalFolderOld to &lt;remote
        /// folder&gt;\&lt;servername&gt;\scripts. UploadScriptFilesToRemote reads local files from
        /// here, so one of those methods must run before every upload.
        /// </summary>
        private string destinationfolderRemoteScripts { get; set; }

        /// <summary>
        /// Download target for the encrypted script bundle. Appending ".zip" gives the path of the
        /// decrypted copy. Both are computed at field initialization from the remote folder current
        /// at construction.
        /// </summary>
        private string localzip = FileManager.ClearExcessBackSlashes(Settings.GetCurrentRemoteFolder() + "\\scripts-win.encryptedzip");
        /// <summary>
        /// Extraction folder for the decrypted bundle. SaveScriptsToLocalFolder also uses this path
        /// plus ".zip" as a scratch file for the embedded script archive.
        /// </summary>
        private string localZipFolder = FileManager.ClearExcessBackSlashes(Settings.GetCurrentRemoteFolder() + "\\remotescripts");
        /// <summary>
        /// Total number of script files, used as the maximum for upload progress. It is set by
        /// SaveScriptsToLocalFolder, or directly by the import caller when the fixed file list is
        /// used.
        /// </summary>
        private int countUploadFilesToRemote;
        /// <summary>
        /// Running count of uploaded script files across all recursion levels of
        /// UploadScriptFilesToRemote. It is separate from the per-level counter that method
        /// returns, so progress keeps rising through subfolders.
        /// </summary>
        private int counterUploadFiles;

        /// <summary>
        /// The host whose remote settings drive every operation: server, credentials, protocol,
        /// remote path, public URL, remote MySQL settings, plus the local document root and
        /// installed packages.
        /// </summary>
        private VirtualHosts mainHost { get; set; }

        /// <summary>
        /// Local &lt;remote folder&gt;&lt;servername&gt;\backup. Each operation sets it before use.
        /// Publish fills it with batch archives, large files and archives.json; import downloads
        /// the remote backup files into it.
        /// </summary>
        private string backupFolder { get; set; }

        /// <summary>
        /// Local staging copy of a document root. Relative paths inside archives are produced by
        /// stripping this prefix from full paths, so it must be set before any archiving or
        /// extraction.
        /// </summary>
        private string tempDocumentRootFullPath { get; set; }

        private int CountFilesTempDocument = 0;
        /// <summary>
        /// Bytes already counted into the current archive batch. SaveArchiveFileAndMetadata resets
        /// it to 0 each time an archive is written.
        /// </summary>
        private long singleSizeSum = 0;
        /// <summary>
        /// Example: with 800,000,000 bytes already in the batch, a 300,000,000-byte file would make
        /// 1,100,000,000, which is over the cap. The current batch is then written and a new one
        /// started. A single file over the cap is stored on its own instead.
        /// </summary>
        private long maxArchiveSize = 1000000000;//1 gigabyte

        /// <summary>
        /// Ordered pairs that become archives.json. A batch archive name maps to the top folder it
        /// was cut at, or to an empty string; a GUID file name maps to the original name of a file
        /// too large for any archive. A list is used, so entries keep the order they were added.
        /// </summary>
        private List<KeyValuePair<string, string>> itemsAll = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// currentItems holds the files counted into the current batch. rootItems holds the
        /// root-level files and directories that the next archive will actually contain.
        /// </summary>
        private List<string> currentItems = new List<string>();
        private List<string> rootItems = new List<string>();

        /// <summary>
        /// Probe page for public-folder detection. A folder counts as public only when the text
        /// downloaded from the public URL equals this string exactly.
        /// </summary>
        private const string htmlTestContents = "<!DOCTYPE html><html><body><h1>Test page</h1><p>Test paragraph.</p></body></html>";

        /// <summary>
        /// When no CancellationTokenSource is passed, ctsToken stays default(CancellationToken).
        /// That token can never be cancelled, so every HandleCancelRequest call becomes a no-op.
        /// </summary>
        private CancellationTokenSource cts { get; set; }
        private CancellationToken ctsToken { get; set; }

        //Add database handler
        private NetworkHelper.HandleParamString addDatabaseHandler { get; set; }
        //Post run events handler
        private NetworkHelper.HandleRequestRemoteOperationResult handlerPostOperations { get; set; }
        /// <summary>
        /// Receives the text of every message passed to HandleRemoteMessage, both info and error,
        /// without the type prefix.
        /// </summary>
        private NetworkHelper.HandleParamString handlerRemoteDetailsMessage { get; set; }
        private NetworkHelper.HandleOpenWebPage handleOpenWebPage { get; set; }
        /// <summary>
        /// Both progress delegates are optional. ProgressBarLayerInit and ProgressBarChange check
        /// them for null before calling.
        /// </summary>
        private NetworkHelper.HandleProgressInitOperation ProgressInitOperation { get; set; }
        private NetworkHelper.HandleProgressChange ProgressChange { get; set; }
        /// <summary>
        /// Called with the host and the detected folder path at the end of
        /// DoRemoteDetectOperations. It is invoked without a null check, so detection requires it.
        /// </summary>
        private NetworkHelper.HandleRequestInHostString requestUpdatePublicUrl { get; set; }

        /// <summary>
        /// When true, operations skip ClearRemoteAndLocalTempFolders and leave the ".mp-" folder on
        /// the server and the local staging data in place.
        /// </summary>
        private bool preserveTempFolders { get; set; }

        /// <summary>
        /// Per-file progress counter for CopyAllFilesFromSourceToDestination callbacks. It is reset
        /// to 0 before each copy so the bar restarts from zero.
        /// </summary>
        private int filecounter { get; set; }

        /// <summary>
        /// Stores the model, log, host and callbacks, builds the per-host paths, then clears the
        /// host's local remote folder. cts may be null, which disables cancellation.
        /// </summary>
        public RemoteOperations(IModel dataIn, LoggerToFile logIn, VirtualHosts host, NetworkHelper.HandleParamString addDatabaseHandler, NetworkHelper.HandleRequestRemoteOperationResult handlerPostOperations, NetworkHelper.HandleParamString handlerRemoteDetailsMessage, CancellationTokenSource cts, NetworkHelper.HandleOpenWebPage handleOpenWebPageIn, NetworkHelper.HandleProgressInitOperation ProgressInitOperation, NetworkHelper.HandleProgressChange ProgressChange, bool preserveTempFolders, NetworkHelper.HandleRequestInHostString requestUpdatePublicUrl)
        {

            data = dataIn;
            log = logIn;

            mainHost = host;

            this.addDatabaseHandler = addDatabaseHandler;
            this.handlerPostOperations = handlerPostOperations;
            this.handlerRemoteDetailsMessage = handlerRemoteDetailsMessage;
            handleOpenWebPage = handleOpenWebPageIn;
            this.ProgressInitOperation = ProgressInitOperation;
            this.ProgressChange = ProgressChange;
            this.preserveTempFolders = preserveTempFolders;
            this.requestUpdatePublicUrl = requestUpdatePublicUrl;

            //Destination folder for local files
            hostremotefolder = Settings.GetCurrentRemoteFolder() + host.servername + "\\";

            //Databases sql file at publishing time
            databasessqlfile = Settings.GetCurrentRemoteFolder() + host.servername + "\\" + Constants.CloudDatabasesFile;
            databasessqlZippedfile = Settings.GetCurrentRemoteFolder() + host.servername + "\\" + Constants.CloudDatabasesZipFile;
            settingsJson = Settings.GetCurrentRemoteFolder() + host.servername + "\\" + Constants.CloudSettingsFile;
            versionJson = Settings.GetCurrentRemoteFolder() + host.servername + "\\" + Constants.CloudVersionFile;

            //Source - where the documentroot will be saved before upload to cloud
            tempDocumentRoot = Settings.GetCurrentUserCloudPackDocumentRootFolder();

            // This message is sent before cts is stored. That works only because log and
            // handlerRemoteDetailsMessage, the two members HandleRemoteMessage uses, are already
            // assigned above.
            HandleRemoteMessage("I", "Deleting temporary files.");

            // Deleting and then recreating gives each instance an empty per-host folder, so files
            // left by an earlier run for this host cannot leak into this one.
            FileManager.DeleteDirectory(hostremotefolder);
            FileManager.CheckAndCreateDirectory(hostremotefolder, false, null);

            // The token is copied once. Cancelling cts later is still seen through this copy,
            // because tokens from one source share its state.
            this.cts = cts;
            if (this.cts != null)
                this.ctsToken = this.cts.Token;

        }

        /// <summary>
        /// Throws OperationCanceledException once cancellation has been requested. The calls to
        /// this method are the only cancellation points, so work between two calls always runs to
        /// the end.
        /// </summary>
        private void HandleCancelRequest()
        {
            ctsToken.ThrowIfCancellationRequested();
        }

        #region Helpers

        public bool CheckIfRemoteParamsIsOk()
        {
            return true;
        }

        public bool DoPreOperations()
        {
            return true;
        }

        #endregion Helpers

        /// <summary>
        /// 1 means import, 2 validate, 3 detect public folder, and any other value publish. It is
        /// stored in a field because CompletedScriptsDownload, which does the dispatch, runs later
        /// as a download callback.
        /// </summary>
        int opsType { get; set; }
        #region Remote Operations Methods

        /// <summary>
        /// Entry point for every operation. It resets the progress bar to indeterminate and hidden,
        /// removes any earlier script bundle, and starts the download. It returns null at once; the
        /// rest of the work runs in CompletedScriptsDownload when the download finishes.
        /// </summary>
        public string DownloadCurrentVersionRemoteScripts(int opsType)
        {
            ProgressBarLayerInit(0, 0, 0, true, false);
            FileDownloader downloader = new FileDownloader();

            this.opsType = opsType;

            string localzipdec = this.localzip + ".zip";

            // The extracted folder and both archive copies are removed first, so each run decrypts
            // and extracts a freshly downloaded bundle.
            FileManager.DeleteDirectory(localZipFolder);
            FileManager.DeleteFile(localzip);
            FileManager.DeleteFile(localzipdec);

            // The URL is the format constant with the executing assembly's file version filled in,
            // so the bundle fetched matches the running build.
            string url = string.Format(Constants.urlRemoteScriptsEncrypted, FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly()));

            // DoDownload receives the completion and progress callbacks. DownloadProgress only
            // posts a status line for each progress event.
            downloader.DoDownload(url, localzip, CompletedScriptsDownload, DownloadProgress);

            return null;
        }

        private void DownloadProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            HandleRemoteMessage("I", "Downloading Remote scripts ...");
        }

        /// <summary>
        /// Runs when the bundle download completes. It checks cancellation, decrypts and extracts
        /// the bundle, then calls one operation method by opsType. A failed decryption or
        /// extraction is reported but does not stop the dispatch below. Exceptions from the
        /// operation become a RemoteResult sent to handlerPostOperations with success false.
        /// </summary>
        private void CompletedScriptsDownload(object sender, AsyncCompletedEventArgs e)
        {

            HandleRemoteMessage("I", "Remote scripts downloaded.");
            // If cancellation was requested during the download, a result with IsCanceled set is
            // reported and nothing is decrypted or run.
            if (ctsToken.IsCancellationRequested)
            {
                log.Add2Log("I", "Remote operation was canceled.");
                RemoteResult canceledResult = new RemoteResult();
                canceledResult.Message = "Remote operation was canceled.";
                canceledResult.typeRemote = opsType;
                canceledResult.IsCanceled = true;
                handlerPostOperations?.Invoke(false, canceledResult);
                return;
            }
            HandleCancelRequest();
            string dirToExtract = this.localZipFolder;
            string finalArchiveDirectory = dirToExtract;
            try
            {

                string localzipdec = this.localzip + ".zip";
                // AESDecryptFile writes the decrypted archive to localzipdec, using as key the
                // UTF-8 bytes of the string from Conversions.getremotedata. A false return is
                // treated as a bad file or key.
                if (SEAUtilities.AESDecryptFile(localzip, localzipdec, Encoding.UTF8.GetBytes(Conversions.getremotedata()), false))
                {
                    HandleCancelRequest();

                    HandleRemoteMessage("I", "File encryption ok for remote scripts ...");
                    FileManager.ZipDecompress(localzipdec, finalArchiveDirectory);
                }
                else
                {
                    HandleCancelRequest();
                    HandleRemoteMessage("E", "Error in file encryption or key for remote scripts.");
                    // This exception is caught by the handler just below, so the user sees the
                    // specific message followed by the combined exception text.
                    throw new Exception("File encryption is not valid. Please use another encryption key and try again.");
                }
            }
            catch (Exception ex)
            {
                // An OperationCanceledException raised inside the try also lands here. Every
                // operation method checks cancellation early, on its first line or in
                // DoPreChecksRemoteFunctionality, so the cancel then surfaces in the general catch
                // below with IsCanceled set.
                HandleRemoteMessage("E", "File encryption of scripts file is not valid.");
                HandleRemoteMessage("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
            }

            try
            {
                // The dispatch value comes from the opsType field set when the download started.
                // Values other than 1, 2 and 3 all run publish.
                if (opsType == 1)
                {
                    HandleRemoteMessage("I", "Import remote operation.");
                    DoRemoteImportOperations();
                }
                else if (opsType == 2)
                {
                    HandleRemoteMessage("I", "Check and validate remote operation.");
                    DoRemoteValidateRequirements();
                }
                else if (opsType == 3)
                {
                    HandleRemoteMessage("I", "Detect public folder remote operation.");
                    DoRemoteDetectOperations();
                }
                else
                {
                    HandleRemoteMessage("I", "Publish remote operation.");
                    DoRemotePublishOperations();
                }
            }
            catch (ExceptionRemote remoteEx)
            {
                // ExceptionRemote carries an info text, a message and an error code. Info becomes
                // the short result message, while the message plus the code becomes the detail
                // text.
                log.Add2Log("E", remoteEx.info + " : " + remoteEx.message);
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(remoteEx));
                string messageInfo = remoteEx.info;
                // For a message starting with this text the short summary is cleared, so only the
                // detail line is shown.
                if (remoteEx.message.StartsWith("Could not detect public folder"))
                    messageInfo = string.Empty;


                RemoteResult result = new RemoteResult();
                result.Message = messageInfo;
                result.MessageDetail = remoteEx.message + "\nError code: " + remoteEx.errcode.ToString();
                result.typeRemote = opsType;
                //don't clear temp folders here, in this step - we need ot evaluate the state to what preserve for next time force continue of operation!!
                handlerPostOperations?.Invoke(false, result);

            }
            catch (Exception generalEx)
            {
                // Every other exception ends here, including OperationCanceledException from
                // HandleCancelRequest. Example: the user cancels during upload,
                // ThrowIfCancellationRequested throws, and the handler receives false with a
                // result whose IsCanceled is true.
                log.Add2Log("E", "General error in remote operation.");
                //UI Thread
                RemoteResult result = new RemoteResult();
                result.Message = "General error in remote operation";

                result.MessageDetail = generalEx.Message != null ? generalEx.Message.ToString() : null;
                result.typeRemote = opsType;
                result.IsCanceled = false;
                if (ctsToken.IsCancellationRequested)
                {

                    log.Add2Log("I", "Remote operation was canceled.");
                    result.IsCanceled = true;
                }
                handlerPostOperations?.Invoke(false, result);
            }
        }

        /// <summary>
        /// Pulls the remote site into the local host. It uploads scripts that dump the remote
        /// database and zip the remote document root into ".mp-&lt;guid&gt;/backup", downloads
        /// those files over HTTP, and extracts them into a local staging folder. It then rewrites
        /// and imports the SQL, adjusts wp-config, copies the staging tree over the local document
        /// root and opens the local URL.
        /// </summary>
        private void DoRemoteImportOperations()
        {

            HandleCancelRequest();

            IFTPServer ftpclient;

            string tmpFolderScripts = Settings.GetCurrentRemoteFolder() + mainHost.servername;
            // A dot-prefixed GUID folder name per run. ClearRemoteServerTempFolder deletes every
            // ".mp-" entry in the remote path, so leftovers from earlier runs are removed before
            // this one is created.
            string remoteTempFolder = ".mp-" + Guid.NewGuid().ToString();
            string scriptdestfolder = "scripts";
            string destinationfolder = mainHost.remotePath;
            string backupfolder = "backup";
            string remoteTmpSqlFile = "databases.sql";
            string tempDocumentRootFolder = "tempDocumentRoot";

            backupFolder = tmpFolderScripts + "\\" + backupfolder;
            tempDocumentRootFullPath = tmpFolderScripts + "\\" + tempDocumentRootFolder;
            //Check if remote params are ok and server is active etc.
            if (!DoPreChecksRemoteFunctionality(mainHost))
            {
                HandleRemoteMessage("E", "PreCheck returns data which is not valid.");
                throw new Exception("Check returned not valid state.");
            }

            ///First delete folder with temporary structure, not the local one
            HandleRemoteMessage("I", "Preparing local folders ...");

            // Clears the same per-host folder the constructor recreated, then rebuilds its
            // scripts, backup and tempDocumentRoot subfolders.
            ClearLocalTempRemoteHostData(tmpFolderScripts);
            FileManager.CheckAndCreateDirectory(tmpFolderScripts + "\\" + scriptdestfolder, false, null);
            FileManager.CheckAndCreateDirectory(backupFolder, false, null);
            FileManager.CheckAndCreateDirectory(tmpFolderScripts + "\\" + tempDocumentRootFolder, false, null);
            // Protocol mapping: Secure_ftp uses SFTP; Ftp_with_tls sets the first flag;
            // Ftp_with_ssl sets the second flag; any other protocol uses plain FTP with both flags
            // false.
            if (mainHost.protocolType != (int)EnumRemoteProtocolType.Secure_ftp)
            {

                bool ssl = false; bool port = false;
                if (mainHost.protocolType == (int)EnumRemoteProtocolType.Ftp_with_tls)
                {
                    ssl = true; port = false;
                }
                else if (mainHost.protocolType == (int)EnumRemoteProtocolType.Ftp_with_ssl)
                {
                    ssl = false; port = true;
                }

                // The stored password goes through Conversions.basicconverttodec before use.
                // FTP_Standard also receives the remote path and the cancellation token.
                ftpclient = new FTP_Standard(mainHost.remoteServer, mainHost.remoteUsername, Conversions.basicconverttodec(mainHost.remotePassword), ssl, port, mainHost.remotePort, log, destinationfolder, ctsToken);

            }
            else
            {
                ftpclient = new SFTP(mainHost.remoteServer, mainHost.remoteUsername, Conversions.basicconverttodec(mainHost.remotePassword), false, false, mainHost.remotePort, log, ctsToken);
            }

            HandleCancelRequest();
            HandleRemoteMessage("I", "Connecting to remote host ...");
            // All later remote paths are relative to this directory, so the ".mp-" cleanup and the
            // new folder both happen inside the configured remote path.
            ftpclient.Connect();
            ftpclient.ChangeDirectory(destinationfolder);

            HandleCancelRequest();
            HandleRemoteMessage("I", "Remote server cleanup ...");
            ClearRemoteServerTempFolder(ftpclient);

            HandleRemoteMessage("I", "Creating new remote folder...");
            // Remote layout after these calls: <remotePath>/.mp-<guid>/ with subfolders scripts,
            // backup and tempDocumentRoot. The current directory ends in scripts, which
            // UploadScriptFilesToRemote expects as its starting point.
            ftpclient.CreateDirectory(remoteTempFolder); //Create a new mp- folder for the operation
            ftpclient.ChangeDirectory(remoteTempFolder);//Change to //mp- folder
            ftpclient.CreateDirectory(scriptdestfolder); //Create the scripts folder inside this new created folder
            HandleRemoteMessage("I", "Creating new database folder...");
            ftpclient.CreateDirectory(backupfolder); //Create backup folder
            ftpclient.CreateDirectory(tempDocumentRootFolder);//Create Document root folder
            HandleRemoteMessage("I", "Changing to scripts folder...");
            ftpclient.ChangeDirectory(scriptdestfolder);

            HandleRemoteMessage("I", "Saving files to local folder...");
            // Writes the fixed list of script templates into the local scripts folder and returns
            // their names for upload.
            var filesForRemote = SaveScriptsToLocalFolderOld(mainHost.servername);

            // The scripts are reached through the public URL. This only works when remotePath is
            // the folder served at publicUrl, so that publicUrl/.mp-<guid>/scripts maps to the
            // folder just created.
            string remoteHostUrl = mainHost.publicUrl + "/" + remoteTempFolder + "/" + scriptdestfolder;
            log.Add2Log("I", "Host url: " + remoteHostUrl);

            HandleCancelRequest();
            HandleRemoteMessage("I", "Update configuration files for backup procedure...");
            // Overwrites the raw includes.php and config.json.php written just above with
            // filled-in values: "download" type, zero disk size, remote database settings and this
            // script URL. It must run after saving and before uploading.
            UpdateIncludesFileOld(mainHost, remoteHostUrl, 0, EnumRemoteType.Download); //For backup operation


            // The upload progress maximum is the number of names in the fixed list.
            countUploadFilesToRemote = filesForRemote.Count();
            HandleRemoteMessage("I", "Uploading all script files for execution on remote server...");
            ProgressBarLayerInit(0, countUploadFilesToRemote, 0, false, true);
            int counter = 0;
            counter = UploadScriptFilesToRemote(ftpclient, destinationfolderRemoteScripts, scriptdestfolder, filesForRemote, counter, 0);
            ProgressBarLayerInit(0, 0, 0, true, false);
            HandleCancelRequest();

            HandleCancelRequest();

            HandleRemoteMessage("I", "Exporting mysql database on remote server...");
            // The remote export script dumps the remote database into the remote backup folder. A
            // failure is only reported, and the import goes on; the SQL step later finds no data.
            var remoteMysqlDumpScript = remoteHostUrl + "/doExportSqlFile.php";
            if (!ExportMySQLDumpRemoteScript(remoteMysqlDumpScript))
            {
                HandleRemoteMessage("E", "Error in executing remote export db script on remote server."); ;
            }

            HandleCancelRequest();

            HandleRemoteMessage("I", "Preparing contents of document root on remote server...");
            var remotePrepareZip = remoteHostUrl + "/prepareZipStructure.php";
            // A prepare failure is only reported. The zip step that follows is the first remote
            // step here that aborts the operation.
            if (!PrepareRemoteScript(remotePrepareZip))
            {
                HandleRemoteMessage("E", "Error in executing prepare script on remote server.");
            }

            HandleRemoteMessage("I", "Zipping contents of document root on remote server...");
            var remoteZipScript = remoteHostUrl + "/doZipArchiveStructure.php";
            if (!ZipRemoteScript(remoteZipScript))
            {
                HandleRemoteMessage("E", "Error in executing remote zip script on remote server.");
                // This ExceptionRemote reaches CompletedScriptsDownload, which reports it with
                // code -3127 and leaves the temp folders in place.
                throw new ExceptionRemote(string.Empty, "Error while archiving files on remote folder...", -3127);
            }

            //Go back to mp , the root folder again
            HandleCancelRequest();
            HandleRemoteMessage("I", "Go from scripts folder back to mp root folder...");
            // Moves from scripts up to .mp-<guid> and then into backup, where the remote scripts
            // left their output.
            ftpclient.ChangeDirectory("..");

            HandleRemoteMessage("I", "Change to backup folder on remote server...");
            ftpclient.ChangeDirectory(backupfolder);

            HandleCancelRequest();
            HandleRemoteMessage("I", "Listing current directory on remote server...");
            // Lists the remote backup folder over FTP. Each file is then fetched over HTTP from
            // the public URL, not over FTP.
            ICollection<string> filenames = ftpclient.ListCurrentDirectory();
            if (filenames.Count < 1)
            {
                HandleRemoteMessage("E", "No files in remote backup folder?");
            }

            //Download now from remote destination - all files from backup
            FileDownloader downloader = new FileDownloader();
            ProgressBarLayerInit(0, filenames.Count, 0, false, true);
            counter = 0;
            foreach (var filename in filenames)
            {
                HandleCancelRequest();
                counter++;
                ProgressBarChange(counter, string.Format("Downloading file {0} / {1} ...", counter, filenames.Count), true);

                var backupurl = mainHost.publicUrl + "/" + remoteTempFolder + "/" + backupfolder + "/" + filename;
                var localSavingFilePath = FileManager.ClearExcessBackSlashes(backupFolder + "\\" + filename);
                // A listed name such as "..\\x" would resolve outside backupFolder. Such names are
                // logged and skipped, so downloads always stay inside the local backup folder.
                if (!IsPathInsideFolder(backupFolder, localSavingFilePath))
                {
                    log.Add2Log("E", "Download not done for file outside backup folder: " + filename);
                    continue;
                }
                // A blocking download. Its progress callback also checks for cancellation, so a
                // cancel can stop a long file mid-transfer.
                downloader.DoDownloadNonThreadWithProgress(backupurl, localSavingFilePath, ProgressBackupFileDownload);
            }
            ProgressBarLayerInit(0, 0, 0, true, false);

            var json = backupFolder + "\\archives.json";
            HandleRemoteMessage("I", "Deserializing metadata ...");
            log.Add2Log("I", "Deserializing json archive file: " + json);
            // archives.json is the list written by MakeBackupDataAndMetaData on the publishing
            // side. If deserialization yields null, the archive and large-file steps below are
            // skipped.
            var objectJson = JsonConvert.DeserializeObject<Dictionary<string, string>>(FileManager.LoadTextFromFile(json));

            // A fresh local "mp-<guid>" folder with a "1" subfolder is created under the staging
            // root. It is deleted again once the files are in place.
            var remoteDocumentRootFolderName = "mp-" + Guid.NewGuid().ToString();
            log.Add2Log("I", "Remote server directory: " + remoteDocumentRootFolderName);

            //if doesnt have folder - create tempdocument 1 folder
            log.Add2Log("I", "Creating local folders for remote import secondary folder...");
            var localTempfolderForRemoteImport = tempDocumentRootFullPath + "\\" + remoteDocumentRootFolderName;
            FileManager.CheckAndCreateDirectory(localTempfolderForRemoteImport, false, null);

            FileManager.CheckAndCreateDirectory(localTempfolderForRemoteImport + "\\1", false, null);

            HandleCancelRequest();

            log.Add2Log("I", "Iterate through all files from backup and unzip into tempdocumentroot...");
            HandleRemoteMessage("I", "Preparing local data for import...");
            if (objectJson is not null)
            {
                // Keys starting with "mamparchive" are batch archives. All other keys are single
                // files stored under GUID names, with their original name as the value.
                var mamparchives = objectJson.Where(x => !string.IsNullOrEmpty(x.Key) && x.Key.StartsWith("mamparchive")).ToList();

                int count = 1;
                foreach (var filedata in mamparchives)
                {
                    HandleCancelRequest();
                    // Archives whose path resolves outside backupFolder are skipped, but the
                    // counter still advances so the numbers in the messages stay in step with the
                    // list.
                    if (!IsPathInsideFolder(backupFolder, backupFolder + "\\" + filedata.Key))
                    {
                        log.Add2Log("E", "Archive not decompressed, outside backup folder: " + filedata.Key);
                        count++;
                        continue;
                    }
                    log.Add2Log("I", "Decompressing archives: " + filedata.Key + " count: " + count.ToString() + " all: " + mamparchives.Count.ToString());
                    string message = string.Format("Decompressing archives {0}/{1} ...", count, mamparchives.Count);
                    // When there is a single archive the message is fixed to 1/1 rather than
                    // formatted.
                    if (mamparchives.Count == 1)
                        message = string.Format("Decompressing archives 1/1 ...");
                    HandleRemoteMessage("I", message);

                    // The progress maximum is the number of entries in this archive.
                    // ZipArchiveDecompress reports progress through OnChangeUploadDownload.
                    int allzipfilescount = ZipSys.GetZipArchiveFilesCount(backupFolder + "\\" + filedata.Key);
                    ProgressBarLayerInit(0, allzipfilescount, 0, false, true);
                    log.Add2Log("I", "File size of " + filedata.Key + ": " + FileManager.GetFileSize(backupFolder + "\\" + filedata.Key));
                    // Every archive is extracted into the staging root. Entries already carry
                    // their paths relative to the document root, so folders are rebuilt in place.
                    ZipSys.ZipArchiveDecompress(backupFolder + "\\" + filedata.Key, tempDocumentRootFullPath, OnChangeUploadDownload);
                    count++;
                }


                //now iterate through all metadata files and store them with real file names
                foreach (var filedata in objectJson)
                {
                    if (string.IsNullOrEmpty(filedata.Key) || !filedata.Key.StartsWith("mamparchive"))
                    {
                        if (!string.IsNullOrEmpty(filedata.Value))
                        {
                            HandleCancelRequest();
                            string sourceFile = FileManager.ClearExcessBackSlashes(backupFolder + "\\" + filedata.Key);
                            string copiedFile = FileManager.ClearExcessBackSlashes(tempDocumentRootFullPath + "\\" + filedata.Key);
                            string renamedFile = FileManager.ClearExcessBackSlashes(tempDocumentRootFullPath + "\\" + filedata.Value);
                            // All three paths must resolve inside their folders. A key or value
                            // that climbs out, for example through "..", skips that entry.
                            if (!IsPathInsideFolder(backupFolder, sourceFile) || !IsPathInsideFolder(tempDocumentRootFullPath, copiedFile) || !IsPathInsideFolder(tempDocumentRootFullPath, renamedFile))
                            {
                                log.Add2Log("E", "Import operation not done for file outside import folders (key): " + filedata.Key);
                                log.Add2Log("E", "(value): " + filedata.Value);
                                continue;
                            }
                            log.Add2Log("I", "Copy file to tempfolder: " + filedata.Value);
                            HandleRemoteMessage("I", "Copying files from archive metadata...");
                            FileManager.CopyFile(sourceFile, copiedFile, true);
                            FileManager.RenameFile(copiedFile, renamedFile);
                        }
                        else
                        {
                            log.Add2Log("E", "Import operation not done for file (key): " + filedata.Key);
                            log.Add2Log("E", "(value): " + filedata.Value);
                        }
                    }

                }
            }
            ProgressBarLayerInit(0, 0, 0, true, false);
            //get sql file for transfering databases - not export from command - it's already exported on remote export
            var sqlfilepath = FileManager.ClearExcessBackSlashes(backupFolder + "\\" + remoteTmpSqlFile);
            string sqlfiledata = FileManager.LoadTextFromFile(sqlfilepath);
            log.Add2Log("I", "Database sql file from remote server: " + sqlfilepath);


            //Update mysql database name with the old mysql name
            string newUrl = string.Empty;
            HandleRemoteMessage("I", "Adjusting database file for import ... ");
            // The local URL of the host, built from the model's web server ports and FCGI mode. It
            // replaces publicUrl inside the dump and is opened when the import finishes.
            newUrl = NetworkHelper.GetWebUrlForSingleVirtualHostClearPortStandard(mainHost, data.IsFCGIModeEnabled,
                                                                          data.apacheport, data.NginxPort, data.sslport, data.NginxSSLport);

            string importedDBname = string.Empty;
            if (String.IsNullOrEmpty(sqlfiledata))
            {
                HandleRemoteMessage("E", "SQL databases data is null or empty");
            }
            else
            {
                //Create new database if not exists for this virtualhost with new databasename
                List<string> databaseToExportLocal = GetHostDatabasesForRemoteWrap();
                // With no local database for the host, one is created and its name used. Otherwise
                // the first existing database is used.
                if (databaseToExportLocal.Count < 1)
                {

                    importedDBname = GetMySQLDatabasenameForImport();
                    log.Add2Log("I", "Local database name: " + importedDBname);
                    // With Multiline and IgnoreCase, every line that starts with USE and contains
                    // the remote database name becomes a USE statement for the local one. Example:
                    // with remote name "shop", the line "USE `shop`;" becomes "USE `database_1`;"
                    // when that is the local name.
                    string regexsearch = @"^USE.*" + mainHost.remoteMySQLDBname + ".*";
                    string replacementtext = @"USE `" + importedDBname + "`;";
                    //add backquotes around database name
                    sqlfiledata = System.Text.RegularExpressions.Regex.Replace(sqlfiledata, regexsearch, replacementtext, RegexOptions.Multiline | RegexOptions.IgnoreCase);
                }
                else
                {
                    //first substitute name of remote imported db, then substitute link with correct one!
                    foreach (var dbname in databaseToExportLocal)
                    {
                        string regexsearch = @"^USE.*" + mainHost.remoteMySQLDBname + ".*";
                        string replacementtext = @"USE `" + dbname + "`;";
                        importedDBname = dbname;
                        sqlfiledata = System.Text.RegularExpressions.Regex.Replace(sqlfiledata, regexsearch, replacementtext, RegexOptions.Multiline | RegexOptions.IgnoreCase);
                        break;
                    }
                }

                log.Add2Log("I", "Matching regex replace strings to update mysql database sql.");
                // Swaps URLs in the dump from the remote public URL to the local one. Publish
                // calls the same lexer with the two URLs in the opposite order.
                sqlfiledata = new MySQLDumpLexer(sqlfiledata, mainHost.publicUrl, newUrl).GenerateNewDump();
            }

            // The file is saved even when empty. The existence check below then still passes, and
            // the import runs on whatever the file holds.
            FileManager.SaveTextToFile(sqlfilepath, sqlfiledata);

            if (FileManager.FileExists(sqlfilepath))
            {

                try
                {
                    HandleCancelRequest();

                    // Imports through the local MySQL server using the model's port and password.
                    // An import error is logged, and the operation still goes on to adjust
                    // configuration and copy files.
                    MySQLDBOperations ops = new MySQLDBOperations(data.mysqlport, Conversions.basicconverttodec(data.mysqlpassword));
                    ops.ImportMySQLDumpDatabases(sqlfilepath);

                    HandleRemoteMessage("I", "Finished database import");
                }
                catch (Exception e)
                {
                    HandleRemoteMessage("I", "Database import error");
                    HandleRemoteMessage("E", "Database import error");
                    log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
                }
            }

            HandleCancelRequest();
            HandleRemoteMessage("I", "Updating imported configuration files...");
            // Rewrites the database settings in the staged wp-config.php files so the copied site
            // uses the local database.
            if (!UpdateImportedWpConfig(mainHost, tempDocumentRootFullPath, importedDBname))
            {
                HandleRemoteMessage("E", "There was an error in updating local wp config file.");
            }

            //remove local zip temp structure
            HandleCancelRequest();

            HandleRemoteMessage("I", "Removing local temporary folders...");
            // Removes only the "mp-<guid>" helper folder created above. The staged site stays
            // until it has been copied.
            if (!FileManager.DeleteDirectory(localTempfolderForRemoteImport))
            {
                HandleRemoteMessage("E", "Could not remove old temp local folder.");
                HandleRemoteMessage("E", "Temp local folder: " + localTempfolderForRemoteImport);
            }

            HandleCancelRequest();

            // The number of files in staging becomes the progress maximum for the copy.
            // progressDataForRequest counts one step per file.
            allFilesToArchive = FileManager.GetAllFilesFromDirectory(tempDocumentRootFullPath);
            ProgressBarLayerInit(0, allFilesToArchive, 0, false, true);
            HandleRemoteMessage("I", "Copying files into document root...");
            filecounter = 0;
            // Copies the staged tree over the host's document root with overwrite set to true, so
            // local files with the same relative paths are replaced.
            FileManager.CopyAllFilesFromSourceToDestination(tempDocumentRootFullPath, mainHost.documentroot, true, progressDataForRequest);

            if (!preserveTempFolders)
            {
                // At this point the FTP directory is .mp-<guid>/backup. The two ".." steps inside
                // the cleanup therefore reach the remote path, where the ".mp-" folders are
                // deleted.
                ClearRemoteAndLocalTempFolders(tmpFolderScripts, ftpclient);
            }

            ftpclient.Disconnect();

            // Success is reported before the browser is opened, so a failure to open the page
            // cannot change the reported result.
            handlerPostOperations?.Invoke(true, null);
            HandleRemoteMessage("I", "Finished import");
            if (handleOpenWebPage != null)
            {
                if (!string.IsNullOrEmpty(newUrl))
                {
                    log.Add2Log("I", "Opening web page after import operation: " + newUrl);
                    handleOpenWebPage(newUrl);
                }
                else
                    log.Add2Log("E", "Web page for import operation is null.");
            }
        }

        /// <summary>
        /// Follows the same import flow, but uses the zipped script bundle and bootstrap.inc.php
        /// template. It also runs the remote requirements check, and aborts if it fails, before
        /// exporting the remote database.
        /// </summary>
        private void DoRemoteImportOperationsV2()
        {

            HandleCancelRequest();

            IFTPServer ftpclient;

            string tmpFolderScripts = Settings.GetCurrentRemoteFolder() + mainHost.servername;
            string remoteTempFolder = ".mp-" + Guid.NewGuid().ToString();
            string scriptdestfolder = "scripts";
            string destinationfolder = mainHost.remotePath;
            string backupfolder = "backup";
            string remoteTmpSqlFile = "databases.sql";
            string tempDocumentRootFolder = "tempDocumentRoot";

            backupFolder = tmpFolderScripts + "\\" + backupfolder;
            tempDocumentRootFullPath = tmpFolderScripts + "\\" + tempDocumentRootFolder;
            //Check if remote params are ok and server is active etc.
            if (!DoPreChecksRemoteFunctionality(mainHost))
            {
                HandleRemoteMessage("E", "PreCheck returns data which is not valid.");
                throw new Exception("Check returned not valid state.");
            }

            ///First delete folder with temporary structure, not the local one
            HandleRemoteMessage("I", "Preparing local folders ...");

            ClearLocalTempRemoteHostData(tmpFolderScripts);
            FileManager.CheckAndCreateDirectory(tmpFolderScripts + "\\" + scriptdestfolder, false, null);
            FileManager.CheckAndCreateDirectory(backupFolder, false, null);
            FileManager.CheckAndCreateDirectory(tmpFolderScripts + "\\" + tempDocumentRootFolder, false, null);
            if (mainHost.protocolType != (int)EnumRemoteProtocolType.Secure_ftp)
            {

                bool ssl = false; bool port = false;
                if (mainHost.protocolType == (int)EnumRemoteProtocolType.Ftp_with_tls)
                {
                    ssl = true; port = false;
                }
                else if (mainHost.protocolType == (int)EnumRemoteProtocolType.Ftp_with_ssl)
                {
                    ssl = false; port = true;
                }

                ftpclient = new FTP_Standard(mainHost.remoteServer, mainHost.remoteUsername, Conversions.basicconverttodec(mainHost.remotePassword), ssl, port, mainHost.remotePort, log, destinationfolder, ctsToken);

            }
            else
            {
                ftpclient = new SFTP(mainHost.remoteServer, mainHost.remoteUsername, Conversions.basicconverttodec(mainHost.remotePassword), false, false, mainHost.remotePort, log, ctsToken);
            }

            HandleCancelRequest();
            HandleRemoteMessage("I", "Connecting to remote host ...");
            ftpclient.Connect();
            ftpclient.ChangeDirectory(destinationfolder);

            HandleCancelRequest();
            HandleRemoteMessage("I", "Remote server cleanup ...");
            ClearRemoteServerTempFolder(ftpclient);

            HandleRemoteMessage("I", "Creating new remote folder...");
            ftpclient.CreateDirectory(remoteTempFolder); //Create a new mp- folder for the operation
            ftpclient.ChangeDirectory(remoteTempFolder);//Change to //mp- folder
            ftpclient.CreateDirectory(scriptdestfolder); //Create the scripts folder inside this new created folder
            HandleRemoteMessage("I", "Creating new database folder...");
            ftpclient.CreateDirectory(backupfolder); //Create backup folder
            ftpclient.CreateDirectory(tempDocumentRootFolder);//Create Document root folder
            HandleRemoteMessage("I", "Changing to scripts folder...");
            ftpclient.ChangeDirectory(scriptdestfolder);

            HandleRemoteMessage("I", "Saving files to local folder...");
            // Extracts the embedded script archive, sets the upload count, and resets
            // counterUploadFiles, so upload progress starts from zero.
            var filesForRemote = SaveScriptsToLocalFolder(mainHost.servername);

            string remoteHostUrl = mainHost.publicUrl + "/" + remoteTempFolder + "/" + scriptdestfolder;
            log.Add2Log("I", "Host url: " + remoteHostUrl);

            HandleCancelRequest();
            HandleRemoteMessage("I", "Update configuration files for backup procedure...");
            // Fills scripts\includes\bootstrap.inc.php and config.json.php for a download job. It
            // must run after extraction, because it writes into the extracted folders.
            UpdateIncludesFile(mainHost, remoteHostUrl, 0, EnumRemoteType.Download); //For backup operation

            HandleRemoteMessage("I", "Uploading all script files for execution on remote server...");
            ProgressBarLayerInit(0, countUploadFilesToRemote, 0, false, true);
            int counter = 0;
            counter = UploadScriptFilesToRemote(ftpclient, destinationfolderRemoteScripts, scriptdestfolder, filesForRemote, counter, 0);
            ProgressBarLayerInit(0, 0, 0, true, false);
            HandleCancelRequest();

            HandleRemoteMessage("I", "Checking Requirements...");

            // A missing Adminer token in the response means the remote login failed. The import
            // stops with the remote-parameters exception text.
            if (!CheckRequirementsScript(remoteHostUrl))
            {
                HandleRemoteMessage("E", "Error in executing check Requirements on remote server."); ;
                throw new Exception(Constants.RemoteParametersException);
            }


            HandleCancelRequest();

            var outMessage = JsonConvert.DeserializeObject<RemoteOperationsStructureDatabase>(File.ReadAllText(@"c:\temp\test.json"));

            HandleRemoteMessage("I", "Exporting mysql database on remote server...");
            var remoteMysqlDumpScript = remoteHostUrl + "/doExportSqlFile.php";
            if (!ExportMySQLDumpRemoteScript(remoteMysqlDumpScript))
            {
                HandleRemoteMessage("E", "Error in executing remote export db script on remote server."); ;
            }

            HandleCancelRequest();

            HandleRemoteMessage("I", "Preparing contents of document root on remote server...");
            var remotePrepareZip = remoteHostUrl + "/prepareZipStructure.php";
            if (!PrepareRemoteScript(remotePrepareZip))
            {
                HandleRemoteMessage("E", "Error in executing prepare script on remote server.");
            }

            HandleRemoteMessage("I", "Zipping contents of document root on remote server...");
            var remoteZipScript = remoteHostUrl + "/doZipArchiveStructure.php";
            if (!ZipRemoteScript(remoteZipScript))
            {
                HandleRemoteMessage("E", "Error in executing remote zip script on remote server.");
                throw new ExceptionRemote(string.Empty, "Error while archiving files on remote folder...", -3127);
            }

            //Go back to mp , the root folder again
            HandleCancelRequest();
            HandleRemoteMessage("I", "Go from scripts folder back to mp root folder...");
            ftpclient.ChangeDirectory("..");

            HandleRemoteMessage("I", "Change to backup folder on remote server...");
            ftpclient.ChangeDirectory(backupfolder);

            HandleCancelRequest();
            HandleRemoteMessage("I", "Listing current directory on remote server...");
            ICollection<string> filenames = ftpclient.ListCurrentDirectory();
            if (filenames.Count < 1)
            {
                HandleRemoteMessage("E", "No files in remote backup folder?");
            }

            //Download now from remote destination - all files from backup
            FileDownloader downloader = new FileDownloader();
            ProgressBarLayerInit(0, filenames.Count, 0, false, true);
            counter = 0;
            foreach (var filename in filenames)
            {
                HandleCancelRequest();
                counter++;
                ProgressBarChange(counter, string.Format("Downloading file {0} / {1} ...", counter, filenames.Count), true);

                var backupurl = mainHost.publicUrl + "/" + remoteTempFolder + "/" + backupfolder + "/" + filename;
                var localSavingFilePath = FileManager.ClearExcessBackSlashes(backupFolder + "\\" + filename);
                if (!IsPathInsideFolder(backupFolder, localSavingFilePath))
                {
                    log.Add2Log("E", "Download not done for file outside backup folder: " + filename);
                    continue;
                }
                downloader.DoDownloadNonThreadWithProgress(backupurl, localSavingFilePath, ProgressBackupFileDownload);
            }
            ProgressBarLayerInit(0, 0, 0, true, false);

            var json = backupFolder + "\\archives.json";
            HandleRemoteMessage("I", "Deserializing metadata ...");
            log.Add2Log("I", "Deserializing json archive file: " + json);
            var objectJson = JsonConvert.DeserializeObject<Dictionary<string, string>>(FileManager.LoadTextFromFile(json));

            var remoteDocumentRootFolderName = "mp-" + Guid.NewGuid().ToString();
            log.Add2Log("I", "Remote server directory: " + remoteDocumentRootFolderName);

            //if doesnt have folder - create tempdocument 1 folder
            log.Add2Log("I", "Creating local folders for remote import secondary folder...");
            var localTempfolderForRemoteImport = tempDocumentRootFullPath + "\\" + remoteDocumentRootFolderName;
            FileManager.CheckAndCreateDirectory(localTempfolderForRemoteImport, false, null);

            FileManager.CheckAndCreateDirectory(localTempfolderForRemoteImport + "\\1", false, null);

            HandleCancelRequest();

            log.Add2Log("I", "Iterate through all files from backup and unzip into tempdocumentroot...");
            HandleRemoteMessage("I", "Preparing local data for import...");
            if (objectJson is not null)
            {
                var mamparchives = objectJson.Where(x => !string.IsNullOrEmpty(x.Key) && x.Key.StartsWith("mamparchive")).ToList();

                int count = 1;
                foreach (var filedata in mamparchives)
                {
                    HandleCancelRequest();
                    if (!IsPathInsideFolder(backupFolder, backupFolder + "\\" + filedata.Key))
                    {
                        log.Add2Log("E", "Archive not decompressed, outside backup folder: " + filedata.Key);
                        count++;
                        continue;
                    }
                    log.Add2Log("I", "Decompressing archives: " + filedata.Key + " count: " + count.ToString() + " all: " + mamparchives.Count.ToString());
                    string message = string.Format("Decompressing archives {0}/{1} ...", count, mamparchives.Count);
                    if (mamparchives.Count == 1)
                        message = string.Format("Decompressing archives 1/1 ...");
                    HandleRemoteMessage("I", message);

                    int allzipfilescount = ZipSys.GetZipArchiveFilesCount(backupFolder + "\\" + filedata.Key);
                    ProgressBarLayerInit(0, allzipfilescount, 0, false, true);
                    log.Add2Log("I", "File size of " + filedata.Key + ": " + FileManager.GetFileSize(backupFolder + "\\" + filedata.Key));
                    ZipSys.ZipArchiveDecompress(backupFolder + "\\" + filedata.Key, tempDocumentRootFullPath, OnChangeUploadDownload);
                    count++;
                }


                //now iterate through all metadata files and store them with real file names
                foreach (var filedata in objectJson)
                {
                    if (string.IsNullOrEmpty(filedata.Key) || !filedata.Key.StartsWith("mamparchive"))
                    {
                        if (!string.IsNullOrEmpty(filedata.Value))
                        {
                            HandleCancelRequest();
                            string sourceFile = FileManager.ClearExcessBackSlashes(backupFolder + "\\" + filedata.Key);
                            string copiedFile = FileManager.ClearExcessBackSlashes(tempDocumentRootFullPath + "\\" + filedata.Key);
                            string renamedFile = FileManager.ClearExcessBackSlashes(tempDocumentRootFullPath + "\\" + filedata.Value);
                            if (!IsPathInsideFolder(backupFolder, sourceFile) || !IsPathInsideFolder(tempDocumentRootFullPath, copiedFile) || !IsPathInsideFolder(tempDocumentRootFullPath, renamedFile))
                            {
                                log.Add2Log("E", "Import operation not done for file outside import folders (key): " + filedata.Key);
                                log.Add2Log("E", "(value): " + filedata.Value);
                                continue;
                            }
                            log.Add2Log("I", "Copy file to tempfolder: " + filedata.Value);
                            HandleRemoteMessage("I", "Copying files from archive metadata...");
                            FileManager.CopyFile(sourceFile, copiedFile, true);
                            FileManager.RenameFile(copiedFile, renamedFile);
                        }
                        else
                        {
                            log.Add2Log("E", "Import operation not done for file (key): " + filedata.Key);
                            log.Add2Log("E", "(value): " + filedata.Value);
                        }
                    }

                }
            }
            ProgressBarLayerInit(0, 0, 0, true, false);
            //get sql file for transfering databases - not export from command - it's already exported on remote export
            var sqlfilepath = FileManager.ClearExcessBackSlashes(backupFolder + "\\" + remoteTmpSqlFile);
            string sqlfiledata = FileManager.LoadTextFromFile(sqlfilepath);
            log.Add2Log("I", "Database sql file from remote server: " + sqlfilepath);


            //Update mysql database name with the old mysql name
            string newUrl = string.Empty;
            HandleRemoteMessage("I", "Adjusting database file for import ... ");
            newUrl = NetworkHelper.GetWebUrlForSingleVirtualHostClearPortStandard(mainHost, data.IsFCGIModeEnabled,
                                                                          data.apacheport, data.NginxPort, data.sslport, data.NginxSSLport);

            string importedDBname = string.Empty;
            if (String.IsNullOrEmpty(sqlfiledata))
            {
                HandleRemoteMessage("E", "SQL databases data is null or empty");
            }
            else
            {
                //Create new database if not exists for this virtualhost with new databasename
                List<string> databaseToExportLocal = GetHostDatabasesForRemoteWrap();
                if (databaseToExportLocal.Count < 1)
                {

                    importedDBname = GetMySQLDatabasenameForImport();
                    log.Add2Log("I", "Local database name: " + importedDBname);
                    string regexsearch = @"^USE.*" + mainHost.remoteMySQLDBname + ".*";
                    string replacementtext = @"USE `" + importedDBname + "`;";
                    //add backquotes around database name
                    sqlfiledata = System.Text.RegularExpressions.Regex.Replace(sqlfiledata, regexsearch, replacementtext, RegexOptions.Multiline | RegexOptions.IgnoreCase);
                }
                else
                {
                    //first substitute name of remote imported db, then substitute link with correct one!
                    foreach (var dbname in databaseToExportLocal)
                    {
                        string regexsearch = @"^USE.*" + mainHost.remoteMySQLDBname + ".*";
                        string replacementtext = @"USE `" + dbname + "`;";
                        importedDBname = dbname;
                        sqlfiledata = System.Text.RegularExpressions.Regex.Replace(sqlfiledata, regexsearch, replacementtext, RegexOptions.Multiline | RegexOptions.IgnoreCase);
                        break;
                    }
                }

                log.Add2Log("I", "Matching regex replace strings to update mysql database sql.");
                sqlfiledata = new MySQLDumpLexer(sqlfiledata, mainHost.publicUrl, newUrl).GenerateNewDump();
            }

            FileManager.SaveTextToFile(sqlfilepath, sqlfiledata);

            if (FileManager.FileExists(sqlfilepath))
            {

                try
                {
                    HandleCancelRequest();

                    MySQLDBOperations ops = new MySQLDBOperations(data.mysqlport, Conversions.basicconverttodec(data.mysqlpassword));
                    ops.ImportMySQLDumpDatabases(sqlfilepath);

                    HandleRemoteMessage("I", "Finished database import");
                }
                catch (Exception e)
                {
                    HandleRemoteMessage("I", "Database import error");
                    HandleRemoteMessage("E", "Database import error");
                    log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
                }
            }

            HandleCancelRequest();
            HandleRemoteMessage("I", "Updating imported configuration files...");
            if (!UpdateImportedWpConfig(mainHost, tempDocumentRootFullPath, importedDBname))
            {
                HandleRemoteMessage("E", "There was an error in updating local wp config file.");
            }

            //remove local zip temp structure
            HandleCancelRequest();

            HandleRemoteMessage("I", "Removing local temporary folders...");
            if (!FileManager.DeleteDirectory(localTempfolderForRemoteImport))
            {
                HandleRemoteMessage("E", "Could not remove old temp local folder.");
                HandleRemoteMessage("E", "Temp local folder: " + localTempfolderForRemoteImport);
            }

            HandleCancelRequest();

            allFilesToArchive = FileManager.GetAllFilesFromDirectory(tempDocumentRootFullPath);
            ProgressBarLayerInit(0, allFilesToArchive, 0, false, true);
            HandleRemoteMessage("I", "Copying files into document root...");
            filecounter = 0;
            FileManager.CopyAllFilesFromSourceToDestination(tempDocumentRootFullPath, mainHost.documentroot, true, progressDataForRequest);

            if (!preserveTempFolders)
            {
                ClearRemoteAndLocalTempFolders(tmpFolderScripts, ftpclient);
            }

            ftpclient.Disconnect();

            handlerPostOperations?.Invoke(true, null);
            HandleRemoteMessage("I", "Finished import");
            if (handleOpenWebPage != null)
            {
                if (!string.IsNullOrEmpty(newUrl))
                {
                    log.Add2Log("I", "Opening web page after import operation: " + newUrl);
                    handleOpenWebPage(newUrl);
                }
                else
                    log.Add2Log("E", "Web page for import operation is null.");
            }
        }

        /// <summary>
        /// Uploads a local folder tree, starting from the current remote directory. Folders are
        /// created and entered, and their contents uploaded by recursion. Example: a folder
        /// "includes" inside scripts is created remotely, entered, filled at depth 1, then left
        /// with ".." so the caller is back in scripts. It returns the number of entries handled at
        /// this level only.
        /// </summary>
        private int UploadScriptFilesToRemote(IFTPServer ftpclient, string tempfolder, string scriptsRemoteFolder, ICollection<string> filesForRemote, int i, int baseFolderNumber)
        {
            foreach (var filename in filesForRemote)
            {
                HandleCancelRequest();
                i++;
                string localfile = tempfolder + "\\" + filename;

                // Directories are detected on the local side. The remote folder is created without
                // checking whether it exists, so CreateDirectory must tolerate existing folders.
                if (FileManager.IsDirectory(localfile))
                {

                    List<string> filesFromNewDir = FileManager.GetAllFileAndDirectoryNamesFromDirectory(localfile);

                    //Create newfolder if doesn't exist
                    ftpclient.CreateDirectory(filename);
                    ftpclient.ChangeDirectory(filename);

                    // The nested call's return value is ignored. Overall progress comes from
                    // counterUploadFiles, which counts files at every depth.
                    UploadScriptFilesToRemote(ftpclient, localfile, filename, filesFromNewDir, 0, baseFolderNumber + 1);
                }
                else
                {
                    counterUploadFiles++;
                    // Progress shows the running file count against the total taken when the
                    // scripts were saved.
                    ProgressBarChange(counterUploadFiles, string.Format("Uploading file {0} / {1} ...", counterUploadFiles, countUploadFilesToRemote), true);

                    string localfileadjusted = tempfolder + "\\" + filename;
                    ftpclient.UploadFile(filename, localfileadjusted);
                }
            }

            // Only nested calls step back up. The top call, at depth 0, leaves the FTP client in
            // the directory where it started.
            if (baseFolderNumber > 0)
            {
                // One step back on remote FTP
                ftpclient.ChangeDirectory("..");
            }

            return i;
        }

        /// <summary>
        /// Deletes the local host staging folder and every ".mp-" folder in the remote path, unless
        /// a marker file exists under the base path. It assumes the FTP client is two levels below
        /// the remote path, inside .mp-&lt;guid&gt;/&lt;subfolder&gt;, which holds at each call
        /// site.
        /// </summary>
        private void ClearRemoteAndLocalTempFolders(string tempfolder, IFTPServer ftpclient)
        {
            if (!FileManager.FileExists(Settings.GetBaseMampPath() + Constants.filePreserveRemoteTempFolders))
            {

                log.Add2Log("I", "Clearing local temp folder.");
                ClearLocalTempRemoteHostData(tempfolder);

                //Clear also at remote location directories with mp-

                //go 2 time back
                ftpclient.ChangeDirectory("..");
                ftpclient.ChangeDirectory("..");
                log.Add2Log("I", "Clearing remote .mp temp folder.");
                ClearRemoteServerTempFolder(ftpclient);
            }
        }

        /// <summary>
        /// Lists the current remote directory and deletes every entry whose name starts with
        /// ".mp-". It must be called while the client is in the remote path, or it cleans the wrong
        /// directory.
        /// </summary>
        private void ClearRemoteServerTempFolder(IFTPServer ftpclient)
        {
            HandleRemoteMessage("I", "Getting all folders with mp name on remote server...");
            ICollection<string> colFoldersRemote = ftpclient.ListCurrentDirectory();

            HandleRemoteMessage("I", "Cleaning up remote server directories...");
            foreach (string foldername in colFoldersRemote)
            {
                if (foldername.StartsWith(".mp-"))
                {
                    //give remove dir also for dirs with files ...
                    ftpclient.DeleteDirectory(foldername);
                }
            }
        }

        /// <summary>
        /// Normalizes both paths and gives the base exactly one trailing separator. The candidate
        /// must then be strictly longer and start with the base, ignoring case. Examples with base
        /// C:\a\backup: C:\a\backup\x passes, C:\a\backup\..\x resolves to C:\a\x and fails,
        /// C:\a\backupX\f fails because of the separator, and the base itself fails the length
        /// test.
        /// </summary>
        private static bool IsPathInsideFolder(string baseFolder, string candidatePath)
        {
            try
            {
                string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(candidatePath);
                return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any exception from path normalization, such as illegal characters, counts as
                // outside.
                return false;
            }
        }

        /// <summary>
        /// Checks for cancellation first, then removes the folder only if it exists, so calling it
        /// for a missing folder does nothing.
        /// </summary>
        private void ClearLocalTempRemoteHostData(string tempfolder)
        {
            HandleCancelRequest();
            if (FileManager.DoesDirectoryExists(tempfolder))
            {
                FileManager.RemoveDirectory(tempfolder);
            }
        }

        private string GetMySQLDatabasenameForImport()
        {
            //Create database if not exists
            var localdblist = GetHostDatabasesForRemoteWrap().ToList();
            if (localdblist.Count < 1)
            {
                string newDBname = GetLocalDatabaseName();
                log.AddToLog("I", "Creating database:" + newDBname);
                string localmysqlpw = Conversions.basicconverttodec(data.mysqlpassword);
                MySQLDBConnection mysqlinstance = new MySQLDBConnection("127.0.0.1", "mysql", "root", localmysqlpw, data.mysqlport);
                try
                {
                    if (mysqlinstance.TestConnection())
                    {
                        // IF NOT EXISTS keeps the statement from failing when a database with the
                        // generated name already exists.
                        mysqlinstance.ExecuteSQLOnPHPInline("CREATE DATABASE IF NOT EXISTS " + newDBname);
                    }
                    else
                    {
                        throw new Exception("Could not connect to MySQL. Database was not created.");
                    }
                }
                catch (Exception ex)
                {
                    // On failure the connection is closed and a generic exception thrown. The
                    // original error text goes only to the log.
                    mysqlinstance.CloseConnection();
                    log.AddToLog("E", "There was an error in executing create database. Please check log for more information.");
                    log.AddToLog("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                    throw new Exception("There was an error in executing create database. Please check log for more information.");
                }
                mysqlinstance.CloseConnection();
                // This check comes after the CREATE, so when the handler is missing the database
                // already exists in MySQL but is not recorded by the caller.
                if (addDatabaseHandler is null)
                    throw new Exception("MySQL create database for remote import must not be null!");

                addDatabaseHandler?.Invoke(newDBname);

                return newDBname;
            }
            else
            {
                //only the first database is used
                return localdblist.ElementAt(0);
            }
        }

        /// <summary>
        /// Gets an unused database name from MySQLDBOperations, passing "database" as the base
        /// name.
        /// </summary>
        private string GetLocalDatabaseName()
        {
            MySQLDBOperations ops = new MySQLDBOperations(data.mysqlport, Conversions.basicconverttodec(data.mysqlpassword));
            return ops.GenerateNewDatabaseName("database");
        }

        #endregion Remote Operations Methods

        #region Backup methods

        /// <summary>
        /// Sends the local site to the server. It dumps and rewrites the local database, stages the
        /// document root, adjusts wp-config in the staging copy, and splits it into archives of at
        /// most 1 GB. It then uploads scripts, SQL and archives, and has the remote scripts import
        /// the SQL, unzip and move the files into place.
        /// </summary>
        public void DoRemotePublishOperations()
        {

            //init
            IFTPServer ftpclient = null;

            string tmpFolderScripts = Settings.GetCurrentRemoteFolder() + mainHost.servername;
            string remoteTempFolder = ".mp-" + Guid.NewGuid().ToString();
            string scriptdestfolder = "scripts";
            string destinationfolder = mainHost.remotePath;
            string backupfolder = "backup";
            string remoteTmpSqlFile = "databases.sql";
            string tempDocumentRootFolder = "tempDocumentRoot";

            HandleRemoteMessage("I", "Set basic properties used by processing folders.");
            backupFolder = tmpFolderScripts + "\\" + backupfolder;
            tempDocumentRootFullPath = tmpFolderScripts + "\\" + tempDocumentRootFolder;

            if (!DoPreChecksRemoteFunctionality(mainHost))
            {
                HandleRemoteMessage("E", "PreCheck returns data which is not valid.");
                throw new Exception("Check returned not valid state.");
            }

            HandleRemoteMessage("I", "Removing temp local folder...");
            // The progress bar is shown as indeterminate while the local folders are removed and
            // rebuilt.
            ProgressBarLayerInit(0, 0, 0, true, true);
            if (FileManager.DoesDirectoryExists(tmpFolderScripts))
            {
                // Removes the whole host folder, including any earlier dump, scripts, archives and
                // staging copy.
                FileManager.RemoveDirectory(tmpFolderScripts);
            }
            FileManager.CheckAndCreateDirectory(tmpFolderScripts + "\\" + scriptdestfolder, false, null);
            FileManager.CheckAndCreateDirectory(backupFolder, false, null);
            FileManager.CheckAndCreateDirectory(tmpFolderScripts + "\\" + tempDocumentRootFolder, false, null);
            ProgressBarLayerInit(0, 0, 0, true, false);
            if (mainHost.protocolType != (int)EnumRemoteProtocolType.Secure_ftp)
            {
                bool ssl = false; bool port = false;
                if (mainHost.protocolType == (int)EnumRemoteProtocolType.Ftp_with_tls)
                {
                    ssl = true; port = false;
                }
                else if (mainHost.protocolType == (int)EnumRemoteProtocolType.Ftp_with_ssl)
                {
                    ssl = false; port = true;
                }

                ftpclient = new FTP_Standard(mainHost.remoteServer, mainHost.remoteUsername, Conversions.basicconverttodec(mainHost.remotePassword), ssl, port, mainHost.remotePort, log, destinationfolder, ctsToken);

            }
            else
            {
                ftpclient = new SFTP(mainHost.remoteServer, mainHost.remoteUsername, Conversions.basicconverttodec(mainHost.remotePassword), false, false, mainHost.remotePort, log, ctsToken);
            }

            HandleRemoteMessage("I", "Connecting to remote host...");
            ftpclient.Connect();
            ftpclient.ChangeDirectory(destinationfolder);

            //Clear remotely all mp- folders

            ClearRemoteServerTempFolder(ftpclient);

            ProgressBarLayerInit(0, 0, 0, true, false);
            HandleRemoteMessage("I", "Create new .mp folders...");
            ftpclient.CreateDirectory(remoteTempFolder); //Create a new mp- folder for the operation
            ftpclient.ChangeDirectory(remoteTempFolder);//Change to //mp- folder
            ftpclient.CreateDirectory(scriptdestfolder); //Create the scripts folder inside this new created folder
            ftpclient.CreateDirectory(backupfolder);
            ftpclient.CreateDirectory(tempDocumentRootFolder);
            ftpclient.ChangeDirectory(scriptdestfolder);

            HandleCancelRequest();
            HandleRemoteMessage("I", "Saving files to local folder...");
            // Extracts the embedded script archive into the local scripts folder and sets the
            // upload count used further down.
            var filesForRemote = SaveScriptsToLocalFolder(mainHost.servername);

            string remoteHostUrl = mainHost.publicUrl + "/" + remoteTempFolder + "/" + scriptdestfolder;


            HandleCancelRequest();
            HandleRemoteMessage("I", "Exporting sql from mysql...");

            // Throws when more than one database is linked to the host, and returns an empty
            // string when none is.
            string sqldatabases = GetMySQLDump(data, mainHost);
            //just for checks
            FileManager.SaveTextToFile(tmpFolderScripts + "\\bck-" + remoteTmpSqlFile, sqldatabases);

            HandleRemoteMessage("I", "Modifying sql file...");
            if (HasDatabases())
            {
                // An empty dump means the host has no database. No databases.sql is written, so
                // the SQL upload and remote import below are skipped.
                if (String.IsNullOrEmpty(sqldatabases))
                {
                    HandleRemoteMessage("E", "Log is null or empty");
                }
                else
                {
                    var dbstoexport = GetHostDatabasesForRemoteWrap();
                    foreach (var dbname in dbstoexport)
                    {
                        // The reverse of the import rewrite. Every USE line naming a local
                        // database is pointed at the remote database. Example: "USE `database_1`;"
                        // becomes "USE `remotedb`;" when remoteMySQLDBname is "remotedb".
                        string regexsearch = @"^USE.*" + dbname + ".*";
                        string replacementtext = @"USE `" + mainHost.remoteMySQLDBname + "`;";
                        sqldatabases = Regex.Replace(sqldatabases, regexsearch, replacementtext, RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    }



                    string newUrl = NetworkHelper.GetWebUrlForSingleVirtualHostClearPortStandard(mainHost, data.IsFCGIModeEnabled,
                                                                                                 data.apacheport, data.NginxPort, data.sslport, data.NginxSSLport);
                    log.Add2Log("I", "Matching regex replace strings to update mysql database sql.");
                    string mysqldumpbck = sqldatabases;
                    // Replaces the local URL with the public URL inside the dump. If the lexer
                    // returns nothing, the dump from before this step is used instead.
                    sqldatabases = new MySQLDumpLexer(sqldatabases, newUrl, mainHost.publicUrl).GenerateNewDump();
                    if (string.IsNullOrEmpty(sqldatabases))
                    {
                        log.Add2Log("E", "SQl file is empty after updating database names?");
                        if (!string.IsNullOrEmpty(mysqldumpbck))
                        {
                            sqldatabases = mysqldumpbck;
                            log.Add2Log("I", "Using old database sql data.");
                        }
                    }

                    HandleRemoteMessage("I", "Save modified file locally...");

                    FileManager.SaveTextToFile(tmpFolderScripts + "\\" + remoteTmpSqlFile, sqldatabases);
                }
            }

            //Copy standard document root into temporary folder, not modify files here ...
            HandleCancelRequest();
            // The document root is copied to staging first, so the wp-config changes and the
            // deletion of oversized files during archiving touch only the copy.
            allFilesToArchive = FileManager.GetAllFilesFromDirectory(mainHost.documentroot);
            ProgressBarLayerInit(0, allFilesToArchive, 0, false, true);
            filecounter = 0;

            HandleRemoteMessage("I", "Copy all files from local document root to temp folder...");
            FileManager.CopyAllFilesFromSourceToDestination(mainHost.documentroot, tmpFolderScripts + "\\" + tempDocumentRootFolder, true, progressDataForRequest);
            ProgressBarLayerInit(0, 0, 0, true, false);
            // Disk space needed = size of databases.sql, if present, plus the size of the staged
            // document root. The total is written into bootstrap.inc.php for the remote
            // requirement check.
            long sumOfSizesLocal = 0;
            if (FileManager.FileExists(tmpFolderScripts + "\\" + remoteTmpSqlFile))
                sumOfSizesLocal = FileManager.GetFileSize(tmpFolderScripts + "\\" + remoteTmpSqlFile);

            sumOfSizesLocal += FileManager.GetDirectorySize(tmpFolderScripts + "\\" + tempDocumentRootFolder);
            log.Add2Log("I", "Size of mysql dump: " + sumOfSizesLocal.ToString());


            ProgressBarLayerInit(0, 0, 0, true, false);
            HandleCancelRequest();
            HandleRemoteMessage("I", "Preparing for backup procedure...");
            log.Add2Log("I", "Updating includes php file ...");
            // Writes scripts\includes\bootstrap.inc.php and config.json.php. It must run after
            // SaveScriptsToLocalFolder, which creates those folders, and before the scripts are
            // uploaded.
            UpdateIncludesFile(mainHost, remoteHostUrl, sumOfSizesLocal, EnumRemoteType.Upload);//Upload all files to remote loc
            ProgressBarLayerInit(0, 0, 0, true, false);
            HandleCancelRequest();
            HandleRemoteMessage("I", "Modifing document root files...");
            // Points the staged wp-config.php files at the remote database settings.
            UpdateWpConfig(mainHost, tmpFolderScripts + "\\" + tempDocumentRootFolder);

            HandleRemoteMessage("I", "Zipping document root, make mamp archives ready for upload...");
            // Fills backupFolder with batch archives, oversized single files and archives.json,
            // all built from the staged document root.
            MakeBackupDataAndMetaData();
            ProgressBarLayerInit(0, 0, 0, true, false);

            HandleRemoteMessage("I", "Uploading all script files...");
            ProgressBarLayerInit(0, countUploadFilesToRemote, 0, false, true); //Upload all the scripts at the location of destination
            int counter = 0;
            counter = UploadScriptFilesToRemote(ftpclient, destinationfolderRemoteScripts, scriptdestfolder, filesForRemote, counter, 0);
            ProgressBarLayerInit(0, 0, 0, true, false);

            HandleRemoteMessage("I", "Checking Requirements on remote server...");
            // Logs into Adminer on the server with the remote database credentials. No token in
            // the reply aborts the publish before any site data is uploaded.
            if (!CheckRequirementsScript(remoteHostUrl))
            {
                HandleRemoteMessage("E", "Error in executing check Requirements on remote server.");
                throw new Exception(Constants.RemoteParametersException);
            }


            HandleCancelRequest();
            //Pop back to reach ftpclient folder ...
            HandleRemoteMessage("I", "Go from scripts folder back to mp root folder...");
            // The SQL file is uploaded into .mp-<guid>, beside scripts, not into backup.
            ftpclient.ChangeDirectory("..");

            //At first upload zip archive for document root and then sql Databass
            if (FileManager.FileExists(tmpFolderScripts + "\\" + remoteTmpSqlFile))
            {
                ProgressBarLayerInit(0, 100, 0, false, true);
                HandleRemoteMessage("I", "Uploading sql file: " + remoteTmpSqlFile);
                ftpclient.UploadFile(remoteTmpSqlFile, tmpFolderScripts + "\\" + remoteTmpSqlFile, OnChangeUploadDownload);
                // A single request starts the remote import at offset 0, with ";" (URL-encoded as
                // %3B) as statement delimiter. A failure is only reported.
                var remoteMysqlImportScript = remoteHostUrl + "/doImportSqlFile.php?start=1&foffset=0&delimiter=%3B";

                HandleRemoteMessage("I", "Importing sql file on remote server...");
                if (!ImportMySQLDumpRemoteScript(remoteMysqlImportScript))
                {
                    HandleRemoteMessage("E", "Error in executing mysql import operation on remote server.");
                }
            }
            ProgressBarLayerInit(0, 0, 0, true, false);

            HandleRemoteMessage("I", "Change to backup folder with mamparchives...");
            // Each local backup file is uploaded into .mp-<guid>/backup. The progress bar is reset
            // to 0–100 for every file and fed by OnChangeUploadDownload.
            ftpclient.ChangeDirectory(backupfolder);

            HandleRemoteMessage("I", "GetAllFiles on remote server...");
            foreach (var backupFilename in FileManager.GetAllFileAndDirectoryNamesFromDirectory(backupFolder))
            {
                ProgressBarLayerInit(0, 100, 0, false, true);
                HandleCancelRequest();
                HandleRemoteMessage("I", "Uploading files and metadata ...");
                log.Add2Log("I", "Uploading files : " + backupFilename);
                ftpclient.UploadFile(backupFilename, backupFolder + "\\" + backupFilename, OnChangeUploadDownload);
            }
            ProgressBarLayerInit(0, 0, 0, true, false);

            HandleCancelRequest();
            HandleRemoteMessage("I", "Unzipping remote document root ...");
            var remoteUnzipScript = remoteHostUrl + "/doUnzipArchiveStructure.php";
            // The unzip and move scripts are polled until they report completion. Either one
            // failing aborts with an ExceptionRemote code, -3023 or -3024, which leaves the temp
            // folders in place.
            if (!UnzipRemoteScript(remoteUnzipScript))
            {
                HandleRemoteMessage("E", "Error in executing unzip operation on remote server.");
                throw new ExceptionRemote(string.Empty, "Error while unzipping files on remote server.", -3023);
            }

            HandleCancelRequest();
            HandleRemoteMessage("I", "Moving temporary data to main folder ...");
            var remoteMoveScript = remoteHostUrl + "/doMoveContentsOfDirToDir.php";
            if (!MoveRemoteScript(remoteMoveScript))
            {
                HandleRemoteMessage("E", "Error in executing moving operation on remote server.");
                throw new ExceptionRemote(string.Empty, "Error in executing moving operation on remote server.", -3024);
            }


            if (!preserveTempFolders)
            {
                // The FTP directory is .mp-<guid>/backup here, so the cleanup's two ".." steps
                // reach the remote path.
                ClearRemoteAndLocalTempFolders(tmpFolderScripts, ftpclient);
            }

            ftpclient.Disconnect();

            handlerPostOperations?.Invoke(true, null);

            HandleRemoteMessage("I", "Finished Publish operations.");
            if (handleOpenWebPage != null)
            {
                log.Add2Log("I", "Opening web page after publishing operation: " + mainHost.publicUrl);
                handleOpenWebPage(mainHost.publicUrl);
            }
        }


        /// <summary>
        /// Builds the Adminer URL under the remote scripts folder, with server, username and
        /// database in the query string, and sends the Adminer login fields, including the remote
        /// password. It blocks on the task; a failed request surfaces as an AggregateException to
        /// the caller. Success depends only on ParseOutput finding a token.
        /// </summary>
        private bool CheckRequirementsScript(string remoteReqScript)
        {
            AdminerToken = null;
            string finalUrlRemote = remoteReqScript + "/adminer/index.php?server=" + mainHost.remoteMySQLDBhost + "&username=" + mainHost.remoteMySqlUsername + "&db=" + mainHost.remoteMySQLDBname;
            Dictionary<string, string> dataToPost = new Dictionary<string, string>();

            dataToPost.Add("auth[driver]", "server");
            dataToPost.Add("auth[db]", mainHost.remoteMySQLDBname);
            dataToPost.Add("auth[username]", mainHost.remoteMySqlUsername);
            dataToPost.Add("auth[server]", mainHost.remoteMySQLDBhost);
            dataToPost.Add("auth[password]", Conversions.basicconverttodec(mainHost.remoteMySqlPassword));

            Task<string> asyncTask = HttpUtility.ExecuteHttp(finalUrlRemote, dataToPost);

            asyncTask.Wait();

            string responseData = asyncTask.Result;

            if (ParseOutput(responseData))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the first line mentioning "token" in double or single quotes. On that line, it
        /// takes the text after value=" or value=' up to the last quote. Example: &lt;input
        /// type='hidden' name='token' value='12345:678'&gt; stores 12345:678. Null input or no
        /// match returns false and leaves AdminerToken null.
        /// </summary>
        private bool ParseOutput(string final)
        {
            if (final != null)
            {
                Match m = Regex.Match(final, "^.*[\"|']token[\"|'].*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                if (m.Success)
                {
                    Match m2 = Regex.Match(m.Value, @"(?<=value=[""|'])(.*)(?=[""|'])", RegexOptions.IgnoreCase);
                    if (m2.Success)
                    {
                        AdminerToken = m2.Value;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads a JSON error result. A nonzero result code throws an ExceptionRemote built from
        /// the first error description. A null response throws with code -3114.
        /// </summary>
        private bool CheckingRequirementsForRemoteServer(string dataReq)
        {
            if (dataReq != null)
            {
                RemoteErrorResult minforeq = JsonConvert.DeserializeObject<RemoteErrorResult>(dataReq);
                if (minforeq.result != 0)
                {
                    foreach (var keyvalue in minforeq.errorDescription)
                    {
                        throw new ExceptionRemote("ftpclient", keyvalue.Value, minforeq.result);
                    }
                }

                return true;
            }
            else
            {
                string textmess = "Remote operation can not execute code on remote server. Please check if remote server has all services started and try again.";
                throw new ExceptionRemote(null, textmess, -3114);
            }
        }

        //Scripts on remote tmp folder should be similar to main script version on local installation
        private bool MoveRemoteScript(string remoteScript)
        {
            try
            {
                ResultDataFromMetadata result = new ResultDataFromMetadata();
                result.exists = true;
                int mainres = 0;
                int progress = 0;
                while (mainres == 0 && progress < 1)
                {
                    string message = "Downloading metadata " + DateTime.Now.ToString() + " : " + remoteScript;
                    log.AddToLog("I", message);

                    string completedData = this.ExecuteRemoteScript(remoteScript);

                    result = GetFromResultData(completedData, "result");

                    // A null or empty reply leaves both values as they were, so polling goes on;
                    // the cancel check at the end of each pass then decides whether the loop
                    // stops.
                    if (result.exists)
                        int.TryParse(result.result, out mainres);

                    result = GetFromResultData(completedData, "progress");
                    if (result.exists)
                        int.TryParse(result.result, out progress);

                    log.Add2Log("I", "Move remote result: " + completedData);
                    HandleCancelRequest();
                }
                if (mainres == 0 && progress == 1) { return true; }
                return false;
            }
            catch (Exception e)
            {
                log.Add2Log("E", "Error in executing remote script.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
            }
            return false;
        }

        //Scripts on remote tmp folder should be similar to main script version on local installation
        private bool ZipRemoteScript(string remoteZipScript)
        {
            try
            {
                int mainres = 0;
                while (mainres == 0)
                {
                    HandleCancelRequest();
                    string completedData = this.ExecuteRemoteScript(remoteZipScript);

                    mainres = CheckResultAndProgress(completedData);
                    if (mainres == 0 && GetFromResultData(completedData, "result").result != "0")
                        mainres = -1;

                    log.Add2Log("I", "Zip remote document root result: " + completedData);
                }

                if (mainres < 0)
                    return false;
                return true;
            }
            catch (Exception e)
            {
                HandleRemoteMessage("E", "Error in executing remote zip create.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
            }
            return false;
        }

        /// <summary>
        /// Calls the prepare script once. The validity check's return value is ignored, so only an
        /// exception, such as an unparsable reply, leads to false.
        /// </summary>
        private bool PrepareRemoteScript(string urlScript)
        {
            try
            {
                string completedData = this.ExecuteRemoteScript(urlScript);
                HandleRemoteMessage("I", "Prepare remote document root result: " + completedData);
                CheckIfResultIsValid(completedData);
                return true;
            }
            catch (Exception e)
            {
                HandleRemoteMessage("E", "Error in executing remote prepare script.");
                HandleRemoteMessage("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
            }
            return false;
        }

        //Scripts on remote tmp folder should be similar to main script version on local installation
        private bool UnzipRemoteScript(string remoteUnzipScript)
        {
            try
            {
                int mainres = 0;
                while (mainres == 0)
                {
                    HandleCancelRequest();
                    string completedData = this.ExecuteRemoteScript(remoteUnzipScript);

                    mainres = CheckResultAndProgress(completedData);
                    if (mainres == 0 && GetFromResultData(completedData, "result").result != "0")
                        mainres = -1;

                    log.Add2Log("I", "Zip remote document root result: " + completedData);
                }

                if (mainres < 0)
                    return false;
                return true;
            }
            catch (Exception e)
            {
                HandleRemoteMessage("E", "Error in executing remote zip create.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
            }
            return false;
        }

        /// <summary>
        /// Calls the export script once. As with PrepareRemoteScript, only an exception while
        /// fetching or parsing returns false.
        /// </summary>
        private bool ExportMySQLDumpRemoteScript(string remotePath)
        {
            try
            {
                string completedData = this.ExecuteRemoteScript(remotePath);
                HandleRemoteMessage("I", "Export mysql result: " + completedData);
                CheckIfResultIsValid(completedData);
                return true;
            }
            catch (Exception e)
            {
                HandleRemoteMessage("E", "Error in executing remote mysql export.");
                HandleRemoteMessage("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
            }
            return false;
        }

        /// <summary>
        /// Calls the import script once, with the same pass and fail rules as the export call.
        /// </summary>
        private bool ImportMySQLDumpRemoteScript(string remotePath)
        {
            try
            {
                string completedData = this.ExecuteRemoteScript(remotePath);
                HandleRemoteMessage("I", "Import mysql result: " + completedData);
                CheckIfResultIsValid(completedData);
                return true;
            }
            catch (Exception e)
            {
                HandleRemoteMessage("E", "Error in executing remote mysql import.");
                HandleRemoteMessage("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
            }
            return false;
        }

        /// <summary>
        /// Fetches the URL as a string through FileDownloader, passing 20 as the second argument.
        /// Any exception is reported and turned into a null return, which the callers treat as an
        /// empty reply.
        /// </summary>
        private string ExecuteRemoteScript(string url)
        {
            FileDownloader downloader = new FileDownloader();
            try
            {
                string responseText = downloader.DownloadAsStringNonThread(url, 20);
                HandleRemoteMessage("I", "Please wait...");
                log.Add2Log("I", "Downloaded data from remote url");
                return responseText;
            }
            catch (Exception)
            {
                HandleRemoteMessage("E", "Error in executing remote script.");
            }
            return null;
        }

        /// <summary>
        /// Reads one integer field, "result" or "progress", from a script reply and returns it as
        /// text. An empty reply or any other property name returns an object with exists false.
        /// Invalid JSON throws to the caller's try block.
        /// </summary>
        private ResultDataFromMetadata GetFromResultData(string dataIn, string property)
        {
            ResultDataFromMetadata retValObj = new ResultDataFromMetadata();
            if (String.IsNullOrEmpty(dataIn))
                return retValObj;

            RemoteScriptNumericResult result = JsonConvert.DeserializeObject<RemoteScriptNumericResult>(dataIn);

            if (property == "result")
            {
                retValObj.exists = true;
                retValObj.property = property;
                retValObj.result = result.result.ToString();
            }
            else if (property == "progress")
            {
                retValObj.exists = true;
                retValObj.property = property;
                retValObj.result = result.progress.ToString();
            }

            return retValObj;
        }
        /// <summary>
        /// Returns false for an empty reply and true when the reply parses as a flat JSON object. A
        /// reply that does not parse that way throws, and the callers depend on that throw to fail.
        /// </summary>
        private bool CheckIfResultIsValid(string dataIn)
        {
            if (string.IsNullOrEmpty(dataIn))
                return false;

            JsonConvert.DeserializeObject<Dictionary<string, string>>(dataIn);
            return true;
        }

        /// <summary>
        /// Returns -1 for an empty reply, 1 when "progress" parses as a number equal to 1, and 0
        /// otherwise. Example: "1.0" gives 1, while "0.99" or a missing key gives 0.
        /// </summary>
        private int CheckResultAndProgress(string dataIn)
        {
            log.Add2Log("I", "ResultData: " + dataIn);
            if (string.IsNullOrEmpty(dataIn))
                return -1;
            Dictionary<string, string> dataMet = JsonConvert.DeserializeObject<Dictionary<string, string>>(dataIn);

            if (dataMet.ContainsKey("progress"))
            {
                // ContainsKey has just confirmed the key, so SingleOrDefault finds exactly that
                // entry.
                KeyValuePair<string, string> kv = dataMet.SingleOrDefault(x => x.Key == "progress");
                double progress = 0;
                if (double.TryParse(kv.Value, out progress))
                {
                    if (progress == 1)
                    {
                        return 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Updates wp-config.php for each installed package whose name contains "wordpress",
        /// ignoring case, under its site path in the staging folder. An error while selecting
        /// packages is logged and treated as no packages. With no packages, a wp-config.php
        /// directly in the staging root is updated if present.
        /// </summary>
        private void UpdateWpConfig(VirtualHosts host, string tempFolderPath)
        {
            List<PackageInstalled> wordpressPackages = new List<PackageInstalled>();
            try
            {
                wordpressPackages = host.installedPackages.Where(x => x.packagename.ToLower().Contains("wordpress")).ToList();
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "There was an error in selecting wordpress extras package.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
            }

            if (wordpressPackages.Count > 0)
            {
                foreach (PackageInstalled package in wordpressPackages)
                {
                    WordPressHelper.SingleWpConfigUpdate(FileManager.ClearExcessBackSlashes(tempFolderPath + "\\" + package.sitepath + "\\wp-config.php"), host, null, null);
                }
            }
            else
            {
                if (SearchForWpConfigInRootFolder(tempFolderPath))
                {
                    WordPressHelper.SingleWpConfigUpdate(FileManager.ClearExcessBackSlashes(tempFolderPath + "\\wp-config.php"), host, null, null);
                }
                else
                {
                    log.Add2Log("E", "Missing wp-config file, could not detect Wordpress installation in host folder?");
                }
            }
        }

        /// <summary>
        /// Compares only the top-level names of the folder, with exact case, against
        /// "wp-config.php".
        /// </summary>
        private bool SearchForWpConfigInRootFolder(string path)
        {
            if (FileManager.GetAllFileAndDirectoryNamesFromDirectory(path).Contains("wp-config.php"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each WordPress package, writes that package's database name into its wp-config.php.
        /// Without packages, it writes the given name into the root wp-config.php. Unlike
        /// UpdateWpConfig, an error while selecting packages propagates to the caller.
        /// </summary>
        private bool UpdateImportedWpConfig(VirtualHosts host, string tempFolderPath, string databaseName)
        {
            List<PackageInstalled> wordpressPackages = host.installedPackages.Where(x => x.packagename.ToLower().Contains("wordpress")).ToList();

            if (wordpressPackages.Count > 0)
            {
                foreach (PackageInstalled package in wordpressPackages)
                {
                    string wpConfigPath = FileManager.ClearExcessBackSlashes(tempFolderPath + "\\" + package.sitepath + "\\wp-config.php");
                    ImportedWpConfigUpdate(wpConfigPath, package.dbname);
                }
            }
            else if (SearchForWpConfigInImportedRootFolder(tempDocumentRootFullPath))
            {
                string wpConfigPath = FileManager.ClearExcessBackSlashes(tempDocumentRootFullPath + "\\wp-config.php");
                ImportedWpConfigUpdate(wpConfigPath, databaseName);
            }
            return true;
        }

        private bool SearchForWpConfigInImportedRootFolder(string pathImported)
        {
            if (FileManager.GetAllFileAndDirectoryNamesFromDirectory(pathImported).Contains("wp-config.php"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rewrites the database host to localhost, the user to root, the name to the given
        /// database and the password to the local MySQL password. It then saves the file in place.
        /// </summary>
        private bool ImportedWpConfigUpdate(string path, string dbname)
        {
            string configText = FileManager.LoadTextFromFile(path);
            configText = WordPressHelper.UpdateWordpressConfigText(configText, @"define\((.*)'DB_HOST', '(.*)", "define('DB_HOST', 'localhost');");
            configText = WordPressHelper.UpdateWordpressConfigText(configText, @"define\((.*)'DB_NAME', '(.*)", "define('DB_NAME', '" + dbname + "');");
            configText = WordPressHelper.UpdateWordpressConfigText(configText, @"define\((.*)'DB_USER', '(.*)", "define('DB_USER', 'root');");
            configText = WordPressHelper.UpdateWordpressConfigText(configText, @"define\((.*)'DB_PASSWORD', '(.*)", "define('DB_PASSWORD', '" + Conversions.basicconverttodec(data.mysqlpassword) + "');");
            FileManager.SaveTextToFile(path, configText);
            return false;
        }
        #endregion Backup methods


        #region Helpers
        /// <summary>
        /// Set to -3101 when the Apache check fails.
        /// </summary>
        private int LastError { get; set; }
        private bool DoPreChecksRemoteFunctionality(VirtualHosts host)
        {
            HandleCancelRequest();

            if (data.ActiveServers[(int)ZENVOFEN.Views.ActiveServerIndex.ApacheServer].serverstate != (int)EnumServerState.Running)
            {
                LastError = -3101;
                return false;
            }


            if (host.publicUrl.StartsWith("http://") || host.publicUrl.StartsWith("https://"))
            {
                HandleRemoteMessage("I", "Checks were valid.");
            }
            else
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Produces the SQL dump for the host's single database. Two or more linked databases
        /// throw, none returns an empty string, and one is dumped through MakeDumpSQLFileForRemote.
        /// </summary>
        private string GetMySQLDump(IModel data, VirtualHosts host)
        {
            MySQLDBOperations ops;
            string sqldatabases;
            List<string> databaseToExport = GetHostDatabasesForRemote(data, host, out ops, out sqldatabases);

            if (databaseToExport.Count > 1)
            {
                throw new Exception("Only one database export allowed");
            }
            if (databaseToExport.Count > 0)
            {
                //added so mysqldump could start with " databasename"
                foreach (string dbname in databaseToExport)
                {
                    sqldatabases += dbname + " ";
                }
            }
            else
            {
                return string.Empty;
            }

            return MakeDumpSQLFileForRemote(data, host, databaseToExport, ops);
        }

        /// <summary>
        /// Returns the host's databases and discards the helper and text outputs.
        /// </summary>
        private List<string> GetHostDatabasesForRemoteWrap()
        {
            MySQLDBOperations ops;
            string sqldatabases;
            return GetHostDatabasesForRemote(data, mainHost, out ops, out sqldatabases);
        }

        /// <summary>
        /// Collects databases linked to the host directly by virtualhostguid and through mapper
        /// entries, keeping only those that exist in MySQL. Missing ones are reported. Distinct
        /// removes a database linked both ways. SingleOrDefault throws if two model databases share
        /// a GUID.
        /// </summary>
        private List<string> GetHostDatabasesForRemote(IModel data, VirtualHosts host, out MySQLDBOperations dboperations, out string sqldatabases)
        {
            List<string> retVal = new List<string>();
            dboperations = new MySQLDBOperations(data.mysqlport, Conversions.basicconverttodec(data.mysqlpassword));

            //This are local databases for the host
            IEnumerable<Databases> localDbForVirtualhost = data.DatabasesCollection.Where(x => (x.virtualhostguid == host.GUID));
            sqldatabases = string.Empty;

            //The export is dumped on remote server directly
            foreach (var dbLocal in localDbForVirtualhost)
            {
                if (dboperations.DoesDatabaseExistsOnMySQL(dbLocal.name))
                {
                    retVal.Add(dbLocal.name);
                }
                else
                {
                    HandleRemoteMessage("E", "Database is in data but does not exist on virtual host: " + dbLocal.name);
                }
            }

            //Databases connected with virtualhosts from json 
            IEnumerable<DatabasesMapper> multipleDb = data.DatabasesMapperCollection.Where(x => x.guid_virtualhost == host.GUID);
            foreach (DatabasesMapper mapper in multipleDb)
            {
                Databases db = data.DatabasesCollection.SingleOrDefault<Databases>(x => x.GUID == mapper.guid_database);
                if (db is not null)
                {
                    if (dboperations.DoesDatabaseExistsOnMySQL(db.name))
                    {
                        retVal.Add(db.name);
                    }
                    else
                    {
                        HandleRemoteMessage("E", "Database is in data but does not exist on virtual host: " + db.name);
                    }
                }
                else
                {
                    HandleRemoteMessage("E", "Database does not exist on virtual host: " + mapper.guid_database);
                }
            }

            // ... Get distinct elements and put them in a new list.

            return retVal.Distinct().ToList();
        }

        /// <summary>
        /// Dumps each named database by passing mysqldump-style arguments to DoMySQLDump and
        /// concatenating the outputs. Example: database "shop" with tables orders and users checked
        /// for this host gives " shop  orders users". With no checked tables, only the database
        /// name is passed and the whole database is dumped.
        /// </summary>
        private string MakeDumpSQLFileForRemote(IModel data, VirtualHosts host, List<string> exportDatabases, MySQLDBOperations dboperations)
        {
            string retVal = null;

            foreach (string database in exportDatabases)
            {
                var databases = data.DatabasesCollection.Where(x => x.name == database).ToList();

                foreach (Databases db in databases)
                {
                    List<Tables> tables = data.TablesCollection.Where(q => q.databaseGUID == db.GUID
                                                                                && q.hostGUID == host.GUID
                                                                                && q.IsChecked == true).ToList();

                    string tablelist = " " + db.name + " ";
                    if (tables.Count > 0)
                    {
                        foreach (var table in tables)
                        {
                            tablelist += " " + table.name;
                        }
                    }

                    string dumpstring = dboperations.DoMySQLDump(tablelist);
                    string fileoutsql = string.Empty;
                    fileoutsql += dumpstring;

                    // Appending to a null string is allowed in C#, so the first dump starts the
                    // result. With no matching model entries the method returns null.
                    retVal += fileoutsql;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Loads bootstrap.inc.php from the embedded templates, fills its placeholders, and writes
        /// it to scripts\includes, then writes config.json.php. Download jobs get type "download",
        /// and every other job "upload". Check jobs get a fixed disk value of "100", others the
        /// given size. "Has database" is always "yes".
        /// </summary>
        private void UpdateIncludesFile(VirtualHosts host, string remotehosturl, long filesizeOfBackup, EnumRemoteType remoteOpType)
        {

            var fileres = "bootstrap.inc.php";
            var textFileRemote = ResourceManager.GetResourceText("MAMPCore.Resources.Templates.RemoteScripts." + fileres);
            var fileincludes = Settings.GetCurrentRemoteFolder() + host.servername + "\\scripts\\includes\\" + fileres;

            if (remoteOpType == EnumRemoteType.Download)
            {
                textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_TYPE, "download");
            }
            else if (remoteOpType == EnumRemoteType.Upload)
            {
                textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_TYPE, "upload");
            }
            else
            {
                textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_TYPE, "upload");
            }


            if (remoteOpType == EnumRemoteType.Check)
            {
                textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_DISK_NEDDED_UPLOAD, "100");
            }
            else
            {
                textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_DISK_NEDDED_UPLOAD, filesizeOfBackup.ToString());
            }
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_HAS_DATABASE, "yes");
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_LOCAL_SERVER_TYPE, host.nginxserver == true ? "nginx" : "apache");
            // The PHP version is the host's own version or the default, and is used both as the
            // minimum remote PHP version here and in config.json.php.
            string phpversion = ModelRepository.GetPHPVersionDefaultOrVirtualHost(data, host);
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_MIN_PHP_VERSION, phpversion);
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_DB_SERVERNAME, host.remoteMySQLDBhost);
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_DB_NAME, host.remoteMySQLDBname);
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_DB_USERNAME, host.remoteMySqlUsername);
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_DB_PASSWORD, Conversions.basicconverttodec(host.remoteMySqlPassword));

            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REMOTE_SCRIPT_DIR_URL, remotehosturl);

            FileManager.SaveTextToFile(fileincludes, textFileRemote);

            //config.json
            CreateConfigJson(host, phpversion);
        }

        /// <summary>
        /// Same placeholder filling, but using the includes.php template from RemoteScriptsv2. It
        /// writes the file directly into scripts and then calls CreateConfigJsonOld.
        /// </summary>
        private void UpdateIncludesFileOld(VirtualHosts host, string remotehosturl, long filesizeOfBackup, EnumRemoteType remoteOpType)
        {
            var fileres = "includes.php";
            var textFileRemote = ResourceManager.GetResourceText("MAMPCore.Resources.Templates.RemoteScriptsv2." + fileres);
            var fileincludes = Settings.GetCurrentRemoteFolder() + host.servername + "\\scripts\\" + fileres;

            if (remoteOpType == EnumRemoteType.Download)
            {
                textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_TYPE, "download");
            }
            else if (remoteOpType == EnumRemoteType.Upload)
            {
                textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_TYPE, "upload");
            }
            else
            {
                textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_TYPE, "upload");
            }

            if (remoteOpType == EnumRemoteType.Check)
            {
                textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_DISK_NEDDED_UPLOAD, "100");
            }
            else
            {
                textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_DISK_NEDDED_UPLOAD, filesizeOfBackup.ToString());
            }
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_HAS_DATABASE, "yes");
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_LOCAL_SERVER_TYPE, host.nginxserver == true ? "nginx" : "apache");
            string phpversion = ModelRepository.GetPHPVersionDefaultOrVirtualHost(data, host);
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REQUIREMENT_MIN_PHP_VERSION, phpversion);
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_DB_SERVERNAME, host.remoteMySQLDBhost);
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_DB_NAME, host.remoteMySQLDBname);
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_DB_USERNAME, host.remoteMySqlUsername);
            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_DB_PASSWORD, Conversions.basicconverttodec(host.remoteMySqlPassword));

            textFileRemote = textFileRemote.Replace(Constants.remoteKEY_REMOTE_SCRIPT_DIR_URL, remotehosturl);

            FileManager.SaveTextToFile(fileincludes, textFileRemote);

            //config.json
            CreateConfigJsonOld(host, phpversion);
        }

        /// <summary>
        /// Writes config.json.php as a PHP exit line followed by indented JSON with server type,
        /// minimum PHP version and remote database settings. When the file is requested through
        /// PHP, execution stops at exit(0), so the JSON part is not sent to the browser.
        /// </summary>
        private void CreateConfigJson(VirtualHosts host, string phpversion)
        {
            string file = "config.json.php";
            string pathtojson = Settings.GetCurrentRemoteFolder() + host.servername + "\\scripts\\" + file;

            StringBuilder datafile = new StringBuilder();

            datafile.AppendLine("<?php exit(0);?>");

            RemoteConfigJson rjson = new RemoteConfigJson();
            rjson.serverType = host.nginxserver == true ? "nginx" : "apache";
            rjson.min_php_version = phpversion;
            rjson.db_server = host.remoteMySQLDBhost;
            rjson.db_name = host.remoteMySQLDBname;
            rjson.db_username = host.remoteMySqlUsername;
            rjson.db_password = Conversions.basicconverttodec(host.remoteMySqlPassword);

            string fileout = JsonConvert.SerializeObject(rjson, Formatting.Indented);

            datafile.Append(fileout);

            string saveOut = datafile.ToString();

            FileManager.SaveTextToFile(pathtojson, saveOut);
        }

        /// <summary>
        /// Same as CreateConfigJson, but the object written has no minimum PHP version field.
        /// </summary>
        private void CreateConfigJsonOld(VirtualHosts host, string phpversion)
        {
            string file = "config.json.php";
            string pathtojson = Settings.GetCurrentRemoteFolder() + host.servername + "\\scripts\\" + file;

            StringBuilder datafile = new StringBuilder();

            datafile.AppendLine("<?php exit(0);?>");

            RemoteConfigJsonOld rjson = new RemoteConfigJsonOld();
            rjson.serverType = host.nginxserver == true ? "nginx" : "apache";
            rjson.db_server = host.remoteMySQLDBhost;
            rjson.db_name = host.remoteMySQLDBname;
            rjson.db_username = host.remoteMySqlUsername;
            rjson.db_password = Conversions.basicconverttodec(host.remoteMySqlPassword);

            string fileout = JsonConvert.SerializeObject(rjson, Formatting.Indented);

            datafile.Append(fileout);

            string saveOut = datafile.ToString();

            FileManager.SaveTextToFile(pathtojson, saveOut);
        }

        /// <summary>
        /// Writes the embedded RemoteScripts.zip to a scratch file, extracts it into &lt;remote
        /// folder&gt;\&lt;servername&gt;\scripts, and deletes the scratch file. It sets the upload
        /// total and resets the running upload counter. It returns only top-level names;
        /// UploadScriptFilesToRemote descends into subfolders itself.
        /// </summary>
        private ICollection<string> SaveScriptsToLocalFolder(string servername)
        {
            var zipname = "RemoteScripts.zip";
            var filescompressed = this.localZipFolder + ".zip";

            destinationfolderRemoteScripts = FileManager.ClearExcessBackSlashes((Settings.GetCurrentRemoteFolder()) + "\\" + servername + "\\scripts");
            ResourceManager.SaveResourceBinary("MAMPCore.Resources.Templates.RemoteScripts." + zipname, filescompressed);
            ZipSys.ZipArchiveDecompress(filescompressed, destinationfolderRemoteScripts);
            countUploadFilesToRemote = FileManager.GetAllFilesFromDirectory(destinationfolderRemoteScripts);
            counterUploadFiles = 0;

            List<string> namesForRemote = FileManager.GetAllFileAndDirectoryNamesFromDirectory(destinationfolderRemoteScripts);

            // Drops the archive's own name from the upload list in case it appears among the
            // extracted names.
            namesForRemote.Remove(zipname);

            FileManager.DeleteFile(filescompressed);
            return namesForRemote;
        }

        /// <summary>
        /// Writes 23 fixed script templates from RemoteScriptsv2 into the scripts folder and
        /// returns the same names as the upload list. includes.php and config.json.php are written
        /// raw here and are overwritten by UpdateIncludesFileOld before upload.
        /// </summary>
        private ICollection<string> SaveScriptsToLocalFolderOld(string servername)
        {
            destinationfolderRemoteScripts = FileManager.ClearExcessBackSlashes((Settings.GetCurrentRemoteFolder()) + "\\" + servername + "\\scripts");

            List<string> files = new List<string>();
            files.Add("checkRequirements.php");
            files.Add("cleanupMysqlTables.php");
            files.Add("default.htm");
            files.Add("default.html");
            files.Add("doExportSqlFile.php");
            files.Add("doImportSqlFile.php");
            files.Add("doMoveContentsOfDirToDir.php");
            files.Add("doMysqlDump.php");
            files.Add("doUnzipArchiveStructure.php");
            files.Add("doZipArchiveStructure.php");
            files.Add("includes.php");
            files.Add("index.htm");
            files.Add("index.html");
            files.Add("lib.adminer.php");
            files.Add("lib.pclzip.php");
            files.Add("maintenance.php");
            files.Add("prepareMysqlImport.php");
            files.Add("prepareZipStructure.php");
            files.Add("restoreMysqlTables.php");
            files.Add("utilities.inc.php");
            files.Add("checkRequirements.min.php");
            files.Add("checkRequirements.inc.php");
            files.Add("config.json.php");

            foreach (string file in files)
            {
                string textFileRemote = string.Empty;

                textFileRemote = ResourceManager.GetResourceText("MAMPCore.Resources.Templates.RemoteScriptsv2." + file);

                FileManager.SaveTextToFile(Settings.GetCurrentRemoteFolder() + servername + "\\scripts\\" + file, textFileRemote);
            }



            return files;
        }

        #endregion Helpers
        /// <summary>
        /// Runs the host database lookup, whose visible effect here is the error messages for
        /// databases missing from MySQL, and returns true.
        /// </summary>
        private bool HasDatabases()
        {
            MySQLDBOperations ops;
            string sqldatabases;
            var databases = GetHostDatabasesForRemote(data, mainHost, out ops, out sqldatabases);
            return true;
        }

        #region BackupFolderToCloud

        /// <summary>
        /// Running count of files added to archives, used for progress across all batches of one
        /// publish.
        /// </summary>
        private int countFilesArchive { get; set; }

        /// <summary>
        /// Progress maximum: the file count of the staging folder. Import and publish also reuse it
        /// as the maximum for their copy steps.
        /// </summary>
        private int allFilesToArchive { get; set; }

        /// <summary>
        /// Rebuilds the publish backup set. It resets counters and lists, empties backupFolder
        /// without removing it, and walks the staging tree to cut it into archives of at most
        /// maxArchiveSize bytes. It then writes the last batch and archives.json. backupFolder and
        /// tempDocumentRootFullPath must already be set by the caller.
        /// </summary>
        public void MakeBackupDataAndMetaData()
        {

            HandleCancelRequest();
            countEntry = 0;
            CountFilesTempDocument = 0;


            currentItems.Clear();
            itemsAll.Clear();
            rootItems.Clear();
            countFilesArchive = 0;

            allFilesToArchive = 0;

            if (!FileManager.DoesDirectoryExists(backupFolder))
            {
                FileManager.CheckAndCreateDirectory(backupFolder, false, null);
            }
            else
            {
                //Removed backup foldeer - for each new action
                foreach (string foldername in FileManager.GetAllFileAndDirectoryNamesFromDirectory(backupFolder))
                {
                    string foldernamepath = backupFolder + "\\" + foldername;

                    if (FileManager.IsDirectory(foldernamepath))
                    {
                        FileManager.DeleteDirectory(foldernamepath);
                    }
                    else
                    {
                        FileManager.DeleteFile(foldernamepath);
                    }
                }
            }

            allFilesToArchive = FileManager.GetAllFilesFromDirectory(tempDocumentRootFullPath);
            ProgressBarLayerInit(0, allFilesToArchive, 0, false, true);

            SearchDirectoryTree(tempDocumentRootFullPath, true);

            // Writes whatever the walk left in the current batch, recorded with an empty folder
            // value.
            if (currentItems.Count > 0)
            {
                SaveArchiveFileAndMetadata(true, string.Empty);
            }

            if (itemsAll.Count > 0)
            {
                // The list is written as archives.json, which the import side reads back with
                // JsonConvert into a name-to-value dictionary.
                string jsonfile = backupFolder + "\\archives.json";
                if (FileManager.FileExists(jsonfile))
                {
                    FileManager.DeleteFile(jsonfile);
                }

                FileManager.SaveTextToFile(jsonfile, CreateJsonFromItemsData());
            }
        }

        /// <summary>
        /// Builds the JSON text by plain concatenation, then trims the final comma. Example: two
        /// items give {"mamparchive_0.zip":"","3f2a…":"big.iso"}. Names and values are written as
        /// they are, without escaping.
        /// </summary>
        private string CreateJsonFromItemsData()
        {
            string retval = "{";

            foreach (var fields in itemsAll)
            {
                retval += "\"" + fields.Key + "\":" + "\"" + fields.Value + "\",";
            }

            retval = retval.TrimEnd(',');

            retval += "}";

            return retval;
        }

        /// <summary>
        /// Parses the same flat shape by trimming the braces, splitting on commas and then on
        /// colons, and stripping quotes. Example: "a":"b" gives (a, b). A piece without a colon
        /// throws. Only the first two colon-separated parts are kept, so "k":"C:\x" yields the
        /// value C.
        /// </summary>
        private List<KeyValuePair<string, string>> CreateListFromArchivesJson(string jsonText)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();

            jsonText = jsonText.TrimStart().TrimEnd();
            jsonText = jsonText.TrimStart('{').TrimEnd('}');
            foreach (var item in jsonText.Split(','))
            {
                var itemar = item.Split(':');

                if (itemar.Length < 2)
                {
                    throw new Exception("Json is not properly structurated.");
                }

                string key = itemar[0].Trim().TrimStart('"').TrimEnd('"');
                string val = itemar[1].Trim().TrimStart('"').TrimEnd('"');

                KeyValuePair<string, string> pair = new KeyValuePair<string, string>(key, val);
                list.Add(pair);
            }

            return list;
        }

        private List<KeyValuePair<string, string>> ExtractDataFromJson(string text)
        { 
            return null;
        }
        /// <summary>
        /// Depth-first walk: files first, then each subfolder entry followed by its contents. Only
        /// entries directly under the root are marked isroot. An unreadable entry or a cancel
        /// request ends the whole walk with its exception, so no archive leaves files out.
        /// </summary>
        public void SearchDirectoryTree(string dir, bool isroot)
        {
            HandleCancelRequest();
            try
            {
                foreach (string file in Directory.GetFiles(dir))
                {
                    HandleCancelRequest();
                    // The path is rebuilt from dir and the file name, so it keeps the same prefix
                    // as tempDocumentRootFullPath, which GetLocationTop strips to get the relative
                    // path.
                    GetLocationTop(dir + "\\" + Path.GetFileName(file), isroot);
                }
                foreach (string dirInner in Directory.GetDirectories(dir))
                {
                    HandleCancelRequest();
                    // A directory entry is recorded before its contents are visited. At the root
                    // this adds the whole directory to rootItems; deeper directories record
                    // nothing.
                    GetLocationTop(dir + "\\" + Path.GetFileName(dirInner), isroot);

                    SearchDirectoryTree(dirInner, false);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sorts one entry into the current batch. A file that fits under the cap is added. A file
        /// that would overflow it writes the batch and starts a new one with this file. A file
        /// larger than the cap is copied alone to backup under a GUID name and deleted from
        /// staging. Directories count only at the root.
        /// </summary>
        private void GetLocationTop(string location, bool isroot)
        {
            HandleCancelRequest();
            location = FileManager.ClearExcessBackSlashes(location);

            string relativePath = location.Replace(tempDocumentRootFullPath, string.Empty);

            if (!FileManager.IsDirectory(location))
            {
                long filesize = FileManager.GetFileSize(location);

                if (singleSizeSum + filesize <= maxArchiveSize)
                {
                    singleSizeSum += filesize;
                    // currentItems only tracks the size and whether a final write is needed. What
                    // goes into an archive is decided by rootItems.
                    currentItems.Add(location);
                    if (isroot)
                        rootItems.Add(location);
                }
                else
                {
                    //Is not directory, but size is too big for the current archive

                    if (filesize <= maxArchiveSize)
                    {
                        string currlocalname = relativePath.TrimStart();
                        currlocalname = currlocalname.TrimStart('\\');
                        Match m = Regex.Match(currlocalname, @"^.*?(?=\\)");
                        if (m.Success)
                        {
                            currlocalname = m.Value;
                        }
                        else
                            currlocalname = string.Empty;
                        SaveArchiveFileAndMetadata(isroot, currlocalname);
                        currentItems.Clear();
                        rootItems.Clear();
                        currentItems.Add(location);

                        if (isroot)
                            rootItems.Add(location);
                    }
                    else
                    {
                        //File bigger than an archive - copy it separately with a new name
                        string newfilename = Guid.NewGuid().ToString();
                        string newlocationdest = FileManager.ClearExcessBackSlashes(backupFolder + "\\" + newfilename);

                        FileManager.CopyFile(location, newlocationdest, true);

                        string namereplacement = FileManager.GetFileNameFromPath(location);

                        KeyValuePair<string, string> itemArchiveDataMetadata = new KeyValuePair<string, string>(newfilename, namereplacement);

                        itemsAll.Add(itemArchiveDataMetadata);

                        // The file is removed from staging so the directory archive appended later
                        // cannot contain it. Import restores it from backup under its original
                        // name.
                        FileManager.DeleteFile(location);

                    }
                }
            }
            else
            {
                // Only root-level directories are recorded. Deeper folders go into an archive as
                // part of their root directory.
                if (isroot)
                    rootItems.Add(location);
            }
        }

        /// <summary>
        /// Writes the next mamparchive_&lt;n&gt;.zip from rootItems and resets the size sum. Root
        /// directories are appended with their full contents under "\&lt;name&gt;". Root files go
        /// under their folder relative to staging. The archive name and the given folder value are
        /// then recorded in itemsAll.
        /// </summary>
        private void SaveArchiveFileAndMetadata(bool isroot, string relativePath)
        {
            //save mamparchive files in configuration
            string newname = "mamparchive_" + countEntry.ToString() + ".zip";
            string archivesave = backupFolder + "\\" + newname;

            countEntry++;
            singleSizeSum = 0;

            if (FileManager.FileExists(archivesave))
                FileManager.DeleteFile(archivesave);

            FileManagerForCloud zipper = new FileManagerForCloud(ctsToken);

            foreach (var rootItem in rootItems)
            {
                // The folder of the item plus a trailing backslash. For a root file this strips to
                // "\", and for the root directory wp-content, newroot becomes wp-content.
                string patha = FileManager.GetFullPathFromFilePath(rootItem);
                patha += "\\";
                patha = FileManager.ClearExcessBackSlashes(patha);

                string newlocation = patha.Replace(tempDocumentRootFullPath, string.Empty);

                if (FileManager.IsDirectory(rootItem))
                {
                    string newroot = rootItem.Replace(patha, string.Empty);

                    zipper.ZipAppendDirectoryWithCancelTokenProgressHandler(archivesave, rootItem, NotifyZipProgressChange, "\\" + newroot);
                }
                else
                {
                    zipper.ZipAppendFileWithCancelToken(archivesave, rootItem, newlocation);
                    NotifyZipProgressChange();
                }
            }

            KeyValuePair<string, string> itemArchiveDataMetadata = new KeyValuePair<string, string>(newname, relativePath);

            itemsAll.Add(itemArchiveDataMetadata);
        }

        /// <summary>
        /// Called once per file added to an archive. It advances the shared count and shows it
        /// against allFilesToArchive.
        /// </summary>
        private void NotifyZipProgressChange()
        {
            countFilesArchive++;
            ProgressBarChange(countFilesArchive, string.Format("Adding files to archive: {0}/{1}", countFilesArchive, allFilesToArchive), true);
        }


        #endregion BackupFolderToCloud

        #region ValidateActionMethods
        /// <summary>
        /// Checks whether the server can run the scripts without moving any data. It connects,
        /// replaces the ".mp-" folder, uploads the scripts configured as a check job, and logs into
        /// Adminer with the remote database credentials. The client ends in scripts, so the
        /// cleanup's two ".." steps reach the remote path.
        /// </summary>
        public void DoRemoteValidateRequirements()
        {
            //init
            IFTPServer ftpclient;

            string tmpFolderScripts = Settings.GetCurrentRemoteFolder() + mainHost.servername;
            string remoteTempFolder = ".mp-" + Guid.NewGuid().ToString();
            string scriptdestfolder = "scripts";
            string destinationfolder = mainHost.remotePath;
            string backupfolder = "backup";
            string tempDocumentRootFolder = "tempDocumentRoot";

            backupFolder = tmpFolderScripts + "\\" + backupfolder;
            tempDocumentRootFullPath = tmpFolderScripts + "\\" + tempDocumentRootFolder;

            if (!DoPreChecksRemoteFunctionality(mainHost))
            {
                HandleRemoteMessage("E", "PreCheck returns data which is not valid.");
                throw new Exception("Check returned not valid state.");
            }

            HandleRemoteMessage("I", "Remove temp local folder.");
            ClearLocalTempRemoteHostData(tmpFolderScripts);
            FileManager.CheckAndCreateDirectory(tmpFolderScripts + "\\" + scriptdestfolder, false, null);
            FileManager.CheckAndCreateDirectory(backupFolder, false, null);
            FileManager.CheckAndCreateDirectory(tmpFolderScripts + "\\" + tempDocumentRootFolder, false, null);

            if (mainHost.protocolType != (int)EnumRemoteProtocolType.Secure_ftp)
            {
                bool ssl = false; bool port = false;
                if (mainHost.protocolType == (int)EnumRemoteProtocolType.Ftp_with_tls)
                {
                    ssl = true; port = false;
                }
                else if (mainHost.protocolType == (int)EnumRemoteProtocolType.Ftp_with_ssl)
                {
                    ssl = false; port = true;
                }
                ftpclient = new FTP_Standard(mainHost.remoteServer, mainHost.remoteUsername, Conversions.basicconverttodec(mainHost.remotePassword), ssl, port, mainHost.remotePort, log, destinationfolder, ctsToken);

            }
            else
            {
                ftpclient = new SFTP(mainHost.remoteServer, mainHost.remoteUsername, Conversions.basicconverttodec(mainHost.remotePassword), false, false, mainHost.remotePort, log, ctsToken);
            }

            HandleRemoteMessage("I", "Connecting to remote host...");
            ftpclient.Connect();
            ftpclient.ChangeDirectory(destinationfolder);
            HandleRemoteMessage("I", "Getting all folders with mp name on remote server...");
            ClearRemoteServerTempFolder(ftpclient);
            HandleRemoteMessage("I", "Create new .mp folder...");
            ftpclient.CreateDirectory(remoteTempFolder); //Create a new mp- folder for the operation
            ftpclient.ChangeDirectory(remoteTempFolder);//Change to //mp- folder
            ftpclient.CreateDirectory(scriptdestfolder); //Create the scripts folder inside this new created folder

            HandleRemoteMessage("I", "Creating new database folder...");
            ftpclient.CreateDirectory(backupfolder); //Create the backup folder
            ftpclient.CreateDirectory(tempDocumentRootFolder); //Create the document root folder
            HandleRemoteMessage("I", "Changing to scripts folder...");
            ftpclient.ChangeDirectory(scriptdestfolder);

            HandleRemoteMessage("I", "Saving files to local folder...");
            var filesForRemote = SaveScriptsToLocalFolder(mainHost.servername);
            string remoteHostUrl = mainHost.publicUrl + "/" + remoteTempFolder + "/" + scriptdestfolder;
            HandleRemoteMessage("I", "Uploading..." + remoteHostUrl);

            // A check job writes type "upload" and a fixed disk requirement of "100" into the
            // scripts configuration.
            UpdateIncludesFile(mainHost, remoteHostUrl, 0, EnumRemoteType.Check);

            HandleRemoteMessage("I", "Uploading all script files for execution on remote server.");
            ProgressBarLayerInit(0, countUploadFilesToRemote, 0, false, true);
            int counter = 0;
            counter = UploadScriptFilesToRemote(ftpclient, destinationfolderRemoteScripts, scriptdestfolder, filesForRemote, counter, 0);

            HandleRemoteMessage("I", "Checking Requirements...");

            if (!CheckRequirementsScript(remoteHostUrl))
            {
                HandleRemoteMessage("E", "Error in executing check Requirements on remote server."); ;
                throw new Exception(Constants.RemoteParametersException);
            }

            if (!preserveTempFolders)
            {
                ClearRemoteAndLocalTempFolders(tmpFolderScripts, ftpclient);
            }

            ftpclient.Disconnect();

            //close after all is copied and stuff, and remove tmp scripts
            handlerPostOperations?.Invoke(true, null); //we dont use this result here, null
            HandleRemoteMessage("I", "Finished Validation operations.");
        }
        #endregion

        #region HostDetection
        /// <summary>
        /// Set to true when a public folder is found and to false when the search times out.
        /// </summary>
        private bool bresUploaded { get; set; }

        private ResultCheckPublicRemoteFolder CheckFTPFolderPubliclyVisible(IFTPServer ftpclient, VirtualHosts checkHost, string pathAtRemote, string publicurl, string tempfile, string tempfolder,
                                                                            ResultCheckPublicRemoteFolder resultCheck, Stack<string> remotePathsStack)
        {
            if (UploadAtLocationAndTryToOpen(ftpclient, pathAtRemote, tempfile, tempfolder, htmlTestContents, checkHost.publicUrl, remotePathsStack))
            {
                bresUploaded = true;
                resultCheck.result = true;
                resultCheck.folder = pathAtRemote;

                return resultCheck;
            }
            else
            {
                log.Add2Log("W", "Upload is not public for path: " + pathAtRemote);
                log.Add2Log("W", "Public URL path: " + mainHost.publicUrl);

                // Once the timer flag is set, the search stops with result true and a null folder.
                // DoRemoteDetectOperations treats that as a timeout.
                if (boolChangeTimer)
                {
                    bresUploaded = false;
                    log.Add2Log("E", "Timeout for detection of remote public folder.");
                    resultCheck.result = true;
                    resultCheck.folder = null;
                    return resultCheck;
                }

                //check all folders if don't exist not folder can be public then try overriden
                List<string> allfolders = new List<string>();
                foreach (string foldname in ftpclient.GetAllFoldersInCurrentFolder())
                { allfolders.Add(foldname); }

                allfolders.Sort();

                if (allfolders.Count == 0)
                {
                    ftpclient.ChangeDirectory("..");
                    remotePathsStack.Pop();
                    return resultCheck;
                }

                //folders are ok - iterate through folders - cd 1 and check
                foreach (string foldname in allfolders)
                {
                    pathAtRemote = foldname;
                    ftpclient.ChangeDirectory(pathAtRemote);

                    remotePathsStack.Push(pathAtRemote);
                    resultCheck = CheckFTPFolderPubliclyVisible(ftpclient, mainHost, pathAtRemote, mainHost.publicUrl, tempfile, tempfolder, resultCheck, remotePathsStack);

                    // The first match ends the whole search. The stack then holds the path from
                    // the starting directory down to the public folder.
                    if (resultCheck.result == true)
                    {
                        //at first occurence - check values
                        return resultCheck;
                    }
                }

                ftpclient.ChangeDirectory("..");
                if (remotePathsStack.Count > 0)
                {
                    remotePathsStack.Pop();
                }
            }
            return resultCheck;
        }



        /// <summary>
        /// Timer for detection. It sleeps in one-second steps for up to 180 seconds, leaving early
        /// when the flag is already set, then sets the flag. Example: when the folder is found
        /// after 40 seconds, the detector sets the flag and this thread ends within about a second.
        /// </summary>
        public void RemoteDetectTimerThread()
        {
            int timeoutsecs = 180;

            for (int i = 0; i < timeoutsecs; i++)
            {
                Thread.Sleep(1000);
                if (boolChangeTimer == true)
                {
                    i = timeoutsecs;
                }
            }

            boolChangeTimer = true;
        }

        /// <summary>
        /// Shared between the search and the timer thread. It tells the search the time is up, and
        /// tells the timer the search has finished.
        /// </summary>
        private bool boolChangeTimer { get; set; } = false;
        /// <summary>
        /// Finds which remote folder is served at the public URL, starting from the directory the
        /// FTP login lands in, and reports its path through requestUpdatePublicUrl. Unlike the
        /// other operations it creates no ".mp-" folder and uploads no scripts.
        /// </summary>
        private void DoRemoteDetectOperations()
        {
            HandleCancelRequest();
            //init
            IFTPServer ftpclient;

            string tmpFolderScripts = Settings.GetCurrentRemoteFolder() + mainHost.servername;
            string scriptdestfolder = "scripts";
            string destinationfolder = mainHost.remotePath;
            string backupfolder = "backup";
            string tempDocumentRootFolder = "tempDocumentRoot";

            backupFolder = tmpFolderScripts + "\\" + backupfolder;
            tempDocumentRootFullPath = tmpFolderScripts + "\\" + tempDocumentRootFolder;

            if (!DoPreChecksRemoteFunctionality(mainHost))
            {
                HandleRemoteMessage("E", "PreCheck returns data which is not valid.");
                throw new Exception("Check returned not valid state.");
            }

            HandleRemoteMessage("I", "Preparing local folders ...");
            ClearLocalTempRemoteHostData(tmpFolderScripts);
            FileManager.CheckAndCreateDirectory(tmpFolderScripts + "\\" + scriptdestfolder, false, null);
            FileManager.CheckAndCreateDirectory(backupFolder, false, null);
            FileManager.CheckAndCreateDirectory(tmpFolderScripts + "\\" + tempDocumentRootFolder, false, null);

            bool ssl = false; bool port = false;
            if (mainHost.protocolType != (int)EnumRemoteProtocolType.Secure_ftp)
            {
                if (mainHost.protocolType == (int)EnumRemoteProtocolType.Ftp_with_tls)
                {
                    ssl = true; port = false;
                }
                else if (mainHost.protocolType == (int)EnumRemoteProtocolType.Ftp_with_ssl)
                {
                    ssl = false; port = true;
                }
                ftpclient = new FTP_Standard(mainHost.remoteServer, mainHost.remoteUsername, Conversions.basicconverttodec(mainHost.remotePassword), ssl, port, mainHost.remotePort, log, destinationfolder, ctsToken);

            }
            else
            {
                ftpclient = new SFTP(mainHost.remoteServer, mainHost.remoteUsername, Conversions.basicconverttodec(mainHost.remotePassword), false, false, mainHost.remotePort, log, ctsToken);
            }

            HandleCancelRequest();
            HandleRemoteMessage("I", "Connecting to remote host ...");
            ftpclient.Connect();

            HandleRemoteMessage("I", "Checking public folders ...");

            //upload part
            string tempfile = Guid.NewGuid().ToString() + ".html";
            string contents = htmlTestContents;
            string localfile = tmpFolderScripts + "\\" + tempfile;

            // The probe page is written locally first, because each check uploads this file from
            // the per-host folder.
            if (!FileManager.SaveTextToFile(localfile, contents))
            {
                log.Add2Log("E", "Could not create temp file: " + localfile);
                throw new Exception("Could not create file for upload.");
            }

            string pathPreset = string.Empty;

            log.Add2Log("I", "Changing path: " + pathPreset);
            this.boolChangeTimer = false;
            Thread detectorThread = new Thread(RemoteDetectTimerThread);
            detectorThread.Start();

            ResultCheckPublicRemoteFolder resultRemoteFolder = new ResultCheckPublicRemoteFolder();
            Stack<string> pathsPassed = new Stack<string>();
            // The search starts with an empty stack and an empty path name at the login directory.
            ResultCheckPublicRemoteFolder resultResultCheckPublicRemoteFolder = CheckFTPFolderPubliclyVisible(ftpclient, mainHost, string.Empty, mainHost.publicUrl, tempfile, tmpFolderScripts, resultRemoteFolder, pathsPassed);
            if (resultResultCheckPublicRemoteFolder.result == false || (resultResultCheckPublicRemoteFolder.result == true && (resultResultCheckPublicRemoteFolder.folder is null || resultResultCheckPublicRemoteFolder.folder == string.Empty)))
            {
                if (boolChangeTimer == true)
                {
                    HandleRemoteMessage("E", "Timeout, failed to detect remote public.");
                    throw new Exception("Timeout occured when detecting public folder for the remote host.");
                }

                // The flag is set on failure too, so the timer thread ends instead of sleeping out
                // its remaining seconds.
                boolChangeTimer = true;
                HandleRemoteMessage("E", "Failed to detect remote public.");
                throw new Exception("Could not detect public folder for the remote host: " + mainHost.publicUrl);
            }

            boolChangeTimer = true;
            string publicFolder = string.Empty;
            // LINQ Reverse on a stack gives the names in the order they were pushed. Example:
            // pushes of "domains", "example", "public_html" give "domains/example/public_html/".
            foreach (string foldname in pathsPassed.Reverse().ToList())
            {
                publicFolder = publicFolder + foldname + "/";
            }

            HandleRemoteMessage("I", "Public folder detected");
            this.requestUpdatePublicUrl.Invoke(mainHost, publicFolder);

            ftpclient.Disconnect();

            //close after all is copied and stuff, and remove tmp scripts
            handlerPostOperations?.Invoke(true, null); //we dont use this result here, null
            HandleRemoteMessage("I", "Finished remote detect operations.");
        }

        /// <summary>
        /// Uploads the probe file into the current FTP directory and fetches it from the public
        /// URL. It returns true only when the response equals the expected content exactly. The
        /// remote probe is deleted in every case where the client is not null.
        /// </summary>
        private bool UploadAtLocationAndTryToOpen(IFTPServer ftpclient, string pathAtRemote, string tempfile, string tempfolder, string contents, string publicUrl, Stack<string> remotePathsStack)
        {
            if (ftpclient is not null)
            {
                string localfile = tempfolder + "\\" + tempfile;

                //the requested url should be always new
                int id = new Random().Next(1, 9999);

                string urlToCheck = publicUrl + "/" + tempfile + "?id=" + id.ToString();
                if (ftpclient.UploadFile(tempfile, localfile))
                {
                    log.Add2Log("I", "Uploaded to: " + urlToCheck);
                    // The FTP connection is re-established before the HTTP check, and the search
                    // continues over the new connection.
                    ftpclient.ReconnectFTP();

                    try
                    {
                        FileDownloader downloader = new FileDownloader();
                        log.Add2Log("I", "Downloading from: " + urlToCheck);
                        string responseText = downloader.DownloadAsStringNonThread(urlToCheck, 20);

                        log.Add2Log("I", "Downloaded data from remote url: " + urlToCheck);

                        if (responseText == contents)
                        {
                            log.Add2Log("I", "Downloaded data is visible on public URL.");
                            ftpclient.DeleteFile(tempfile);
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                        // Any download error, such as a 404, counts as not public rather than
                        // ending the search.
                        log.Add2Log("E", "Url is not public: " + urlToCheck);
                    }
                }
                else
                {
                    log.Add2Log("E", "Path is not available for upload: " + pathAtRemote);
                }
                //cleanup all in case not possible
                ftpclient.DeleteFile(tempfile);
            }
            else
            {
                log.Add2Log("E", "Ftp client is null.");
            }


            return false;
        }
        #endregion





        /// <summary>
        /// Every status message goes to the log with its type, and its text alone goes to the UI
        /// handler when one is set.
        /// </summary>
        private void HandleRemoteMessage(string typeMsg, string textMessage)
        {
            log.Add2Log(typeMsg, textMessage);
            if (handlerRemoteDetailsMessage != null)
            {
                handlerRemoteDetailsMessage(textMessage);
            }
        }

        /// <summary>
        /// Runs for each progress event of a backup download, so a cancel request can stop the
        /// download between events.
        /// </summary>
        private void ProgressBackupFileDownload(object sender, DownloadProgressChangedEventArgs e)
        {
            HandleCancelRequest();
            HandleRemoteMessage("I", "Downloading backup file...");
        }

        private void ProgressBarLayerInit(int min, int max, int current, bool isindeterminate, bool show)
        {
            if (ProgressInitOperation != null)
            {
                ProgressInitOperation(min, max, current, isindeterminate, show);
            }
        }

        private void ProgressBarChange(int change, string message, bool show)
        {
            if (ProgressChange != null)
            {
                ProgressChange(change, message, show);
            }
        }

        /// <summary>
        /// Passes the transfer progress value from uploads, downloads and unzipping to the progress
        /// bar, with no message.
        /// </summary>
        private void OnChangeUploadDownload(int progress)
        {
            ProgressBarChange(progress, null, true);
        }

        /// <summary>
        /// Advances the per-file copy counter by one for each file copied and shows the new count.
        /// </summary>
        private void progressDataForRequest()
        {
            filecounter++;
            ProgressBarChange(filecounter, null, true);
        }

        /// <summary>
        /// Result of GetFromResultData. exists is false when the reply was empty or the property
        /// was not one of the two known names.
        /// </summary>
        internal class ResultDataFromMetadata
        {
            public string property { get; set; }

            public string result { get; set; }

            public Dictionary<string, string> debug { get; set; }
            public bool exists { get; set; }
        }

        /// <summary>
        /// Deserialization target for script replies. result and progress are read as integers.
        /// </summary>
        internal class RemoteScriptNumericResult
        {
            public int progress { get; set; }

            public int result { get; set; }

            public Dictionary<string, string> debug { get; set; }
        }
    }
}
