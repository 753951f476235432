/*
 * Backs up or restores the MySQL data folder and each virtual host's document root while a
 * progress window is shown. After the window renders, a BackgroundWorker stops the services off
 * the UI thread and records whether Apache or MySQL had been running. It then either packs
 * archives under backupDirectory or unpacks them from it, posting progress text to the labels
 * through PostDataOnUIThread and Dispatcher.Invoke. Back on the UI thread, the completion handler
 * shows the outcome and sets operationSuccess. It invokes the caller's request delegate only if
 * services had been running, then closes the window so the caller can read operationSuccess.
 */
using MAMPCore.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MAMPPRO.Windows
{
    public partial class BackupRestoreWindow : WindowBase
    {
        /// <summary>
        /// Only backup and restore select work in the worker; any other value still stops the
        /// services, does no file work, gets the restore title and, on success, the restore
        /// message.
        /// </summary>
        public enum BackupRestoreType { backup, restore, export, import }

        #region properties

        BackgroundWorker workerInitilizeUIData;
        private BackupRestoreType type { get; set; }
        private string backupDirectory { get; set; }
        /// <summary>
        /// Set by the worker before services are stopped and read by the completion handler, which
        /// runs only after DoWork has returned.
        /// </summary>
        private bool servicesrunning { get; set; }

        private Model.Model data { get; set; }
        public MAMPCore.Utility.ServiceHelper.HandleRequest handleRequestAfterCreating;
        public MAMPCore.Utility.ServiceHelper.HandleRequest handleError;
        private MAMPCore.Utility.ServiceHelper.HandleRequest request { get; set; }

        /// <summary>
        /// Stays false unless the worker ends without an exception; BackupWindow closes itself only
        /// when this is true.
        /// </summary>
        public bool operationSuccess { get; set; }

        private bool backupdb { get; set; }
        private bool backuphosts { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// backupFileName becomes backupDirectory. Backup appends its sub-paths straight onto it,
        /// while restore adds a backslash and the contents folder name first. backuphosts and
        /// backupdb are read only by the backup branch.
        /// </summary>
        public BackupRestoreWindow(Model.Model context, MAMPCore.Utility.ServiceHelper.HandleRequest request, string backupFileName, bool backuphosts, bool backupdb, BackupRestoreType type = BackupRestoreType.backup)
        {
            InitializeComponent();
            data = context;
            this.DataContext = data;
            this.request = request;

            this.operationSuccess = false;

            this.backupdb = backupdb;
            this.backuphosts = backuphosts;

            backupDirectory = backupFileName;
            this.type = type;
        }
        #endregion

        #region methods
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // A new worker is wired up after the content is shown, so the window is visible before
            // the blocking service stop begins.
            workerInitilizeUIData = new BackgroundWorker();
            workerInitilizeUIData.DoWork += new DoWorkEventHandler(workerInitilizeUIData_DoWork);
            workerInitilizeUIData.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerInitilizeUIData_RunWorkerCompleted);

            if (type == BackupRestoreType.backup) Title = Properties.Resources.BackupRestore_Backup;
            else Title = Properties.Resources.BackupRestore_Restore;

            workerInitilizeUIData.RunWorkerAsync(type);
        }

        void workerInitilizeUIData_DoWork(object sender, DoWorkEventArgs e)
        {
            BackupRestoreType type = (BackupRestoreType)e.Argument;

            //Stops services
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    ActionDescription.Content = Properties.Resources.BackupRestore_Servicesstopping;
                }));

            // Sampled before the stop call, because afterwards both would read as inactive and the
            // completion handler could not tell whether to call request.
            if (MAMPCore.Utility.ServiceHelper.IsServiceActive(MAMPCore.Constants.apacheservicename) ||
                     MAMPCore.Utility.ServiceHelper.IsServiceActive(MAMPCore.Constants.mysqlservicename))
            {
                servicesrunning = true;
            }
            else
            {
                servicesrunning = false;
            }

            // The branches below start only after this call returns.
            MAMPCore.Utility.ServicesStartManager.StopAllServicesBlockUI();

            if (type == BackupRestoreType.backup)
            {
                this.FinishedStoppingServices();
            }
            else if (type == BackupRestoreType.restore)
            {
                this.FinishedStoppingServicesForRestore();

            }

        }

        //Starts backup
        private void FinishedStoppingServices()
        {
            // Archive paths below are built by plain concatenation, so their layout depends on
            // backupDirectory ending in a separator.
            if (!System.IO.Directory.Exists(backupDirectory)) System.IO.Directory.CreateDirectory(backupDirectory);

            //Lets pack the database
            if (backupdb)
            {
                PostDataOnUIThread(ActionDescription, Properties.Resources.BackupRestore_Backingupdatabase);
                string sourcePath, destinationPath;
                sourcePath = MAMPCore.Settings.Settings.GetAllUsersDBFolder();
                destinationPath = backupDirectory + MAMPCore.Constants.resourcesmysqlpath;

                if (!System.IO.Directory.Exists(destinationPath)) System.IO.Directory.CreateDirectory(destinationPath);
                string archivePath = destinationPath + MAMPCore.Constants.resourcesArchiveFileName;
                // An archive from an earlier backup at the same path is removed, so this run
                // writes a fresh one.
                if (System.IO.File.Exists(archivePath)) System.IO.File.Delete(archivePath);

                // ShowZipFileNames is the progress callback, so each file name appears in
                // FileDescription while the data folder is packed.
                MAMPCore.Utility.ZipBasicManager.CompressDirectory(sourcePath, archivePath, ShowZipFileNames);

               
            }

            //Lets pack all hosts
            if (backuphosts && this.data.HostsCollection.Count > 0)
            {
                PostDataOnUIThread(ActionDescription, Properties.Resources.BackupRestore_Backingupfiles);
                string filesbackuppath = backupDirectory + MAMPCore.Constants.resourcesvhpath;
                if (!System.IO.Directory.Exists(filesbackuppath)) System.IO.Directory.CreateDirectory(filesbackuppath);

                foreach (var vh in this.data.HostsCollection)
                {
                    // Each host gets a folder named after its servername, and restore finds
                    // archives by that same servername.
                    string archivepathdirectory = filesbackuppath + vh.servername;
                    if (!System.IO.Directory.Exists(archivepathdirectory)) System.IO.Directory.CreateDirectory(archivepathdirectory);

                    string archivepath = FileManager.ClearExcessBackSlashes(archivepathdirectory + "\\" + MAMPCore.Constants.resourcesArchiveFileName);
                    // Any older archive is deleted before ZipAppendDirectory writes to this path.
                    if (System.IO.File.Exists(archivepath)) System.IO.File.Delete(archivepath);

                    FileManager.ZipAppendDirectory(archivepath, vh.documentroot, new FileManager.MessageRequest(ShowZipFileNames));
                }



                //save host config file
                string jsonobjectHosts = JsonConvert.SerializeObject(this.data.HostsCollection, Formatting.Indented);
                FileManager.SaveTextToFile(filesbackuppath + MAMPCore.Constants.resourcesVHSettingsFile, jsonobjectHosts);

            }
        }

        private delegate void ProgressDelegate(string sMessage);
        /// <summary>
        /// Writes every file under sInDir, recursively, into one GZip stream as consecutive records
        /// built by CompressFile, passing each relative path to progress when it is not null.
        /// </summary>
        private static void CompressDirectory(string sInDir, string sOutFile, ProgressDelegate progress)
        {
            string[] sFiles = System.IO.Directory.GetFiles(sInDir, "*.*", System.IO.SearchOption.AllDirectories);
            // Prefix length to strip, separator included: for C:\db (5 chars) it is 6, and for
            // C:\db\ also 6, so C:\db\a\b.ibd becomes a\b.ibd either way.
            int iDirLen = sInDir[sInDir.Length - 1] == System.IO.Path.DirectorySeparatorChar ? sInDir.Length : sInDir.Length + 1;

            using (System.IO.FileStream outFile = new System.IO.FileStream(sOutFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
            using (System.IO.Compression.GZipStream str = new System.IO.Compression.GZipStream(outFile, System.IO.Compression.CompressionMode.Compress))
                foreach (string sFilePath in sFiles)
                {
                    string sRelativePath = sFilePath.Substring(iDirLen);

                    if (progress != null)
                        progress(sRelativePath);
                    CompressFile(sInDir, sRelativePath, str);
                }
        }
        /// <summary>
        /// Record layout: an Int32 character count, each char as two bytes, an Int32 byte count,
        /// then the raw bytes, all in the machine's byte order. For example, a.txt holding 3 bytes
        /// takes 4 + 10 + 4 + 3 = 21 bytes before compression.
        /// </summary>
        private static void CompressFile(string sDir, string sRelativePath, System.IO.Compression.GZipStream zipStream)
        {
            //Compress file name
            char[] chars = sRelativePath.ToCharArray();
            zipStream.Write(BitConverter.GetBytes(chars.Length), 0, sizeof(int));
            foreach (char c in chars)
                zipStream.Write(BitConverter.GetBytes(c), 0, sizeof(char));

            //Compress file content
            byte[] bytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(sDir, sRelativePath));
            zipStream.Write(BitConverter.GetBytes(bytes.Length), 0, sizeof(int));
            zipStream.Write(bytes, 0, bytes.Length);
        }
        private void ShowZipFileNames(string message)
        {
            PostDataOnUIThread(FileDescription, message);
        }

        private void StartedAllServices()
        {

        }

        //Starts backup restore
        private void FinishedStoppingServicesForRestore()
        {
            //Lets unpack the database
            string dbpath = FileManager.ClearExcessBackSlashes(backupDirectory + "\\" + MAMPCore.Constants.resourcescontents + MAMPCore.Constants.resourcesmysqlpath + MAMPCore.Constants.resourcesArchiveFileName);
            string fileshostspath = FileManager.ClearExcessBackSlashes(backupDirectory + "\\" + MAMPCore.Constants.resourcescontents + MAMPCore.Constants.resourcesvhpath);
            string filesconfigpath = FileManager.ClearExcessBackSlashes(fileshostspath + MAMPCore.Constants.resourcesVHSettingsFile);

            // The database is restored whenever its archive exists, regardless of backupdb.
            if (System.IO.File.Exists(dbpath))
            {
                PostDataOnUIThread(ActionDescription, Properties.Resources.BackupRestore_Restoringdatabase);
                MAMPCore.Utility.ZipBasicManager.DecompressToDirectory(dbpath, MAMPCore.Settings.Settings.GetAllUsersDBFolder(), ShowZipFileNames);
            }

            // Without the settings file no host archive is extracted, since host names and target
            // paths come only from that JSON.
            if (System.IO.File.Exists(filesconfigpath))
            {
                ICollection<MAMPCore.Model.VirtualHosts> hostscol;
                string json = FileManager.LoadTextFromFile(filesconfigpath);
                hostscol = JsonConvert.DeserializeObject<ICollection<MAMPCore.Model.VirtualHosts>>(json);

                foreach (MAMPCore.Model.VirtualHosts host in hostscol)
                {
                    string hostspath = FileManager.ClearExcessBackSlashes(fileshostspath + "\\" + host.servername + "\\" + MAMPCore.Constants.resourcesArchiveFileName);
                    PostDataOnUIThread(ActionDescription, Properties.Resources.BackupRestore_Restoringfiles);
                    // Extraction goes to the documentroot saved in the backup, not to the current
                    // host's path.
                    MAMPCore.Utility.FileManager.ZipExtract(hostspath, host.documentroot, ShowZipFileNames);

                    // SingleOrDefault gives null for an unknown id and throws if two current hosts
                    // share an id; that exception ends the worker as an error.
                    var apphostdata = data.HostsCollection.SingleOrDefault(apphost => apphost.id == host.id);
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        if (apphostdata != null)
                        {
                            AutoMapper.Mapper.CreateMap<MAMPCore.Model.VirtualHosts, MAMPCore.Model.VirtualHosts>();
                            // Replacing at the found index keeps the host's position; hosts with
                            // new ids are appended.
                            int index = data.HostsCollection.IndexOf(apphostdata);
                            data.HostsCollection[index] = host;
                        }
                        else
                        {
                            data.HostsCollection.Add(host);

                        }
                    }));
                }
            }
        }

        //Refreshes UI and ends with restart services.
        void workerInitilizeUIData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any exception from DoWork arrives here; operationSuccess stays false, request is not
            // called, and restores also get the backup caption.
            if (e.Error != null)
            {
                System.Windows.MessageBox.Show(Properties.Resources.BackupRestore_Errorcreatingbackup, Properties.Resources.BackupRestore_Backup, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            else
            {
                if (type == BackupRestoreType.backup)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.BackupRestore_Backupsuccess, Properties.Resources.BackupRestore_Backupdone,
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
                else
                {
                    System.Windows.MessageBox.Show(Properties.Resources.BackupRestore_Restoresuccess, Properties.Resources.BackupRestore_Restoredone,
                      System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
                this.operationSuccess = true;
                // request runs only after success and only if Apache or MySQL was active before
                // the stop.
                if (this.request != null && servicesrunning) request();
            }
            this.Close();

        }
        #endregion

    }
}
