using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dropbox.Api;
using Dropbox.Api.Files;
using Infrastructure.Aggregators;
using Logger;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Prism.Events;

namespace Infrastructure.Services
{
    /// <summary>
    /// A host's copy on Dropbox: one archive per host at the root of the app's folder,
    /// "servername.zip", or "servername.encryptedzip" when cloud encryption is on. The archive
    /// holds the document root (under documentroot/), the host's settings (settings.json), the
    /// version that wrote it (version.json) and a dump of the host's databases (databases.sql).
    /// Progress and messages go to the views through the handlers given.
    /// </summary>
    public class CloudOperations
    {
        public delegate void HandleSaveMetaData(VirtualHosts host, Metadata result, int typeOfOperation);
        public delegate void HandleShowChanges(List<HostCloudChange> hosts);
        public delegate void HandleAfterCloudNameChange(string GUID, bool operationok);

        private const string DocumentRootEntry = "documentroot/";
        /// <summary>How often live tracking looks at the cloud folder.</summary>
        public static TimeSpan PollInterval = TimeSpan.FromSeconds(60);

        private readonly ILogger log;
        private readonly IModel data;
        private readonly VirtualHosts host;
        private readonly NetworkHelper.HandleCloudLayerChangeState layerChangeState;
        private readonly NetworkHelper.HandleCloudLayerSetMessage layerSetMessage;
        private readonly NetworkHelper.HandleCloudProgress progressInit;
        private readonly NetworkHelper.HandleCloudProgress progressChange;
        private readonly NetworkHelper.HandleRequest postMessage;
        private readonly HandleSaveMetaData saveMetaData;
        private readonly HandleShowChanges showChanges;
        private readonly IEventAggregator eventAggregator;
        private readonly NetworkHelper.HandleCloudLayerChangeState changeActivateCloud;
        private readonly CancellationToken token;
        private readonly SynchronizationContext uiContext = SynchronizationContext.Current;

        private int downloadMySQLPort;
        private string downloadMySQLPassword;
        private bool downloadSaveDesktop;
        private string extractFolder;

        public HandleAfterCloudNameChange handlerAfterCloudNameChange { get; set; }
        public NetworkHelper.HandleRequestInHostString hanlderUpdateVirtualHostProperty { get; set; }

        public DropboxClient DownloadOperationDropboxClient { get; private set; }
        public string DownloadOperationHostPackFolder { get; private set; }
        public string DownloadOperationHostFileName { get; private set; }
        public Metadata DownloadOperationMetadata { get; private set; }

        public CloudOperations(ILogger log, IModel data, VirtualHosts host,
            NetworkHelper.HandleCloudLayerChangeState layerChangeState, NetworkHelper.HandleCloudLayerSetMessage layerSetMessage,
            NetworkHelper.HandleCloudProgress progressInit, NetworkHelper.HandleCloudProgress progressChange,
            NetworkHelper.HandleRequest postMessage, HandleSaveMetaData saveMetaData, HandleShowChanges showChanges,
            IEventAggregator eventAggregator, NetworkHelper.HandleCloudLayerChangeState changeActivateCloud = null,
            CancellationTokenSource cancelTokenSource = null)
        {
            this.log = log;
            this.data = data;
            this.host = host;
            this.layerChangeState = layerChangeState;
            this.layerSetMessage = layerSetMessage;
            this.progressInit = progressInit;
            this.progressChange = progressChange;
            this.postMessage = postMessage;
            this.saveMetaData = saveMetaData;
            this.showChanges = showChanges;
            this.eventAggregator = eventAggregator;
            this.changeActivateCloud = changeActivateCloud;
            token = cancelTokenSource?.Token ?? CancellationToken.None;
        }

        public static void ClearAccessToken()
        {
            CloudStorageHelper.ClearAccessToken();
        }

        public string GetCloudFileNameNormal(VirtualHosts host)
        {
            return host.servername + CloudStorageHelper.ExtensionNormal;
        }

        public string GetCloudFileNameEncrypted(VirtualHosts host)
        {
            return host.servername + CloudStorageHelper.ExtensionEncrypted;
        }

        public string GetCloudFileName(IModel data, VirtualHosts host)
        {
            return data.IsCloudEncrypted ? GetCloudFileNameEncrypted(host) : GetCloudFileNameNormal(host);
        }

        private static string GetPackFolder(VirtualHosts host)
        {
            return Settings.GetCurrentUserCloudPackDocumentRootFolder() + host.servername + "\\";
        }

        /// <summary>
        /// The stored token when Dropbox still takes it, else the one a new sign-in gives; null
        /// when the sign-in gives none.
        /// </summary>
        public async Task<string> LogToDropBox()
        {
            string accessToken = CloudStorageHelper.GetAccessToken();
            if (accessToken != null)
            {
                try
                {
                    await new DropboxClient(accessToken).Users.GetCurrentAccountAsync();
                    return accessToken;
                }
                catch (AuthException)
                {
                    log.Add2Log("W", "The stored Dropbox token was refused, signing in again.");
                    FileManager.DeleteFile(Settings.GetBaseMampPath() + Constants.servicestokendropbox);
                    CloudStorageHelper.ClearAccessToken();
                }
            }
            accessToken = await CloudStorageHelper.SignIn();
            if (accessToken == null)
            {
                log.Add2Log("E", "Dropbox sign-in gave no token.");
            }
            return accessToken;
        }

        /// <summary>The file's metadata, or null when the cloud has no such file.</summary>
        public async Task<Metadata> DoesFileExists(string path)
        {
            return await CloudStorageHelper.GetMetadata(await CloudStorageHelper.GetClient(), path);
        }

        public async Task<bool> DeleteFileFromCloud(string path)
        {
            await (await CloudStorageHelper.GetClient()).Files.DeleteV2Async(path);
            return true;
        }

        #region Upload
        /// <summary>
        /// Packs the host into its archive in the pack folder, encrypted with the cloud key when
        /// asked; with saveDesktop the archive is copied to the desktop and the layer closes.
        /// Returns the archive's path.
        /// </summary>
        public string PackFolder(VirtualHosts host, int mysqlport, string mysqlpassword, bool encrypted, bool saveDesktop = false)
        {
            string packFolder = GetPackFolder(host);
            FileManager.CheckAndCreateDirectory(packFolder, true, log);
            string archive = packFolder + GetCloudFileNameNormal(host);
            string root = host.documentroot.TrimEnd('\\', '/');
            string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);

            log.Add2Log("I", "Packing host " + host.servername + ": " + files.Length + " files.");
            layerSetMessage?.Invoke("Packing files ...", host);
            progressInit?.Invoke(files.Length, host);
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                for (int i = 0; i < files.Length; i++)
                {
                    token.ThrowIfCancellationRequested();
                    zip.CreateEntryFromFile(files[i], DocumentRootEntry + files[i].Substring(root.Length + 1).Replace('\\', '/'));
                    progressChange?.Invoke(i + 1, host);
                }
                AddText(zip, Constants.CloudSettingsFile, JsonConvert.SerializeObject(host, Formatting.Indented, HostSettings));
                AddText(zip, Constants.CloudVersionFile, JsonConvert.SerializeObject(new { version = FileManager.GetMAMPFileVersion(Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()) }));
                List<string> databases = GetHostDatabases(host);
                if (databases.Count > 0)
                {
                    layerSetMessage?.Invoke("Exporting databases ...", host);
                    var operations = new MySQLDBOperations(mysqlport, Conversions.basicconverttodec(mysqlpassword));
                    AddText(zip, Constants.CloudDatabasesFile, operations.DoMySQLDump(" --databases " + string.Join(" ", databases)));
                }
            }

            if (encrypted)
            {
                string encryptedArchive = packFolder + GetCloudFileNameEncrypted(host);
                CloudStorageHelper.Encrypt(archive, encryptedArchive, Conversions.basicconverttodec(data.CloudEncryptionKey));
                File.Delete(archive);
                archive = encryptedArchive;
            }

            if (saveDesktop)
            {
                FileManager.CopyFile(archive, Settings.GetCurrentUserDesktopFolder(), true);
                layerChangeState?.Invoke(false);
            }
            return archive;
        }

        /// <summary>Uploads the packed archive as the host's cloud file and records its metadata.</summary>
        public async Task<bool> LogAndSave(string filename, string filepath, string servername)
        {
            DropboxClient client = await CloudStorageHelper.GetClient();
            layerSetMessage?.Invoke("Uploading ...", host);
            progressInit?.Invoke(100, host);
            FileMetadata result = await CloudStorageHelper.Upload(client, filepath, "/" + filename, percent => progressChange?.Invoke(percent, host), token);
            log.Add2Log("I", "Uploaded " + servername + " to the cloud as " + result.PathDisplay + ".");
            File.Delete(filepath);
            saveMetaData?.Invoke(host, result, 0);
            layerChangeState?.Invoke(false);
            return true;
        }
        #endregion Upload

        #region Download
        public async Task<DropboxClient> LogInBeforeDownload()
        {
            return await CloudStorageHelper.GetClient();
        }

        /// <summary>Runs on a worker thread of the download chain: the names, an empty pack folder and the file's metadata.</summary>
        public bool PrepareForDownload(VirtualHosts host, int mysqlport, string mysqlpassword, bool saveDesktop, DropboxClient client)
        {
            downloadMySQLPort = mysqlport;
            downloadMySQLPassword = mysqlpassword;
            downloadSaveDesktop = saveDesktop;
            DownloadOperationDropboxClient = client;
            DownloadOperationHostFileName = GetCloudFileName(data, host);
            DownloadOperationHostPackFolder = GetPackFolder(host);
            FileManager.CheckAndCreateDirectory(DownloadOperationHostPackFolder, true, log);
            DownloadOperationMetadata = client.Files.GetMetadataAsync("/" + DownloadOperationHostFileName).Result;
            return true;
        }

        public async Task DownloadFileFromCloudAsync(DropboxClient client, VirtualHosts host, int mysqlport, string mysqlpassword, bool saveDesktop, string packFolder, string fileName)
        {
            layerSetMessage?.Invoke("Downloading ...", host);
            progressInit?.Invoke(100, host);
            await CloudStorageHelper.Download(client, "/" + fileName, packFolder + fileName, percent => progressChange?.Invoke(percent, host), token);
        }

        /// <summary>
        /// Decrypts the downloaded archive when it is encrypted and unpacks it: into the pack
        /// folder, or with saveDesktop into a folder of the host's name on the desktop. An archive
        /// that cannot be decrypted or read throws a "PKZIPError-" message.
        /// </summary>
        public bool ExtractAfterDownload(VirtualHosts host, int mysqlport, string mysqlpassword, bool saveDesktop, DropboxClient client, Metadata metadata)
        {
            string archive = DownloadOperationHostPackFolder + DownloadOperationHostFileName;
            layerSetMessage?.Invoke("Unpacking ...", host);
            try
            {
                if (archive.EndsWith(CloudStorageHelper.ExtensionEncrypted))
                {
                    string plain = DownloadOperationHostPackFolder + GetCloudFileNameNormal(host);
                    CloudStorageHelper.Decrypt(archive, plain, Conversions.basicconverttodec(data.CloudEncryptionKey));
                    archive = plain;
                }

                extractFolder = saveDesktop ? Settings.GetCurrentUserDesktopFolder() + host.servername + "\\" : DownloadOperationHostPackFolder + "extract\\";
                using (ZipArchive zip = ZipFile.OpenRead(archive))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries.Where(x => x.Name != string.Empty))
                    {
                        string target = extractFolder + entry.FullName;
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                }
            }
            catch (Exception e) when (e is CryptographicException || e is InvalidDataException)
            {
                throw new Exception("PKZIPError-" + DownloadOperationHostFileName + " cannot be read: " + e.Message, e);
            }
            return true;
        }

        /// <summary>
        /// Replaces the host's document root, settings and databases with the unpacked ones and
        /// records the file's metadata. Nothing to do for a copy saved to the desktop.
        /// </summary>
        public void ImportDataAfterExtracting(VirtualHosts host, Metadata metadata)
        {
            if (downloadSaveDesktop)
            {
                log.Add2Log("I", "Cloud data of " + host.servername + " saved to " + extractFolder);
                return;
            }
            token.ThrowIfCancellationRequested();

            string documentRoot = extractFolder + DocumentRootEntry;
            FileManager.DeleteAllFilesAndFoldersInDirectory(host.documentroot);
            if (Directory.Exists(documentRoot))
            {
                FileManager.CopyAllFilesFromSourceToDestination(documentRoot, host.documentroot);
            }

            string settings = extractFolder + Constants.CloudSettingsFile;
            if (File.Exists(settings))
            {
                // The host stays this computer's host: its id, GUID, name and document root stay.
                int id = host.id;
                string guid = host.GUID, servername = host.servername, documentroot = host.documentroot;
                JsonConvert.PopulateObject(File.ReadAllText(settings), host, HostSettings);
                host.id = id;
                host.GUID = guid;
                host.servername = servername;
                host.documentroot = documentroot;
            }

            string databases = extractFolder + Constants.CloudDatabasesFile;
            if (File.Exists(databases))
            {
                var operations = new MySQLDBOperations(downloadMySQLPort, Conversions.basicconverttodec(downloadMySQLPassword));
                if (!operations.ImportMySQLDumpDatabases(databases))
                {
                    throw new Exception("The databases of " + host.servername + " could not be imported.");
                }
            }

            saveMetaData?.Invoke(host, metadata, 1);
        }
        #endregion Download

        #region Changes
        public Task CheckForSpecificHostChanges(VirtualHosts host)
        {
            return CheckHostsForChanges(new[] { host });
        }

        public Task CheckChangesOnce()
        {
            return CheckHostsForChanges(data.HostsCollection.ToList());
        }

        /// <summary>
        /// Compares each synced host (one with a cloud file id) with its file on the cloud: a file
        /// of another name was renamed there, one of another revision changed. The changes go to
        /// the show-changes handler; a new name also goes to the host (the name-change handler,
        /// or else CloudNameChangeUpdatePropsAggregator).
        /// </summary>
        private async Task CheckHostsForChanges(IEnumerable<VirtualHosts> hosts)
        {
            ListFolderResult list = await (await CloudStorageHelper.GetClient()).Files.ListFolderAsync(string.Empty);
            List<FileMetadata> files = list.Entries.Where(x => x.IsFile).Select(x => x.AsFile).ToList();
            var changes = new List<HostCloudChange>();
            foreach (VirtualHosts synced in hosts.Where(x => !string.IsNullOrEmpty(x.cloudFileId)))
            {
                FileMetadata file = files.FirstOrDefault(x => x.Id == synced.cloudFileId);
                if (file == null)
                {
                    continue;
                }
                bool rename = FileManager.GetFileNameWithoutExtension(file.Name) != synced.servername;
                bool change = file.Rev != synced.cloudFileRev;
                if (rename)
                {
                    if (hanlderUpdateVirtualHostProperty != null)
                    {
                        hanlderUpdateVirtualHostProperty(synced, file.Name);
                    }
                    else
                    {
                        eventAggregator?.GetEvent<CloudNameChangeUpdatePropsAggregator>().Publish(new CloudChangeData { host = synced, cloudFileId = file.Id, newName = file.Name });
                    }
                }
                if (rename || change)
                {
                    changes.Add(new HostCloudChange { host = synced, change = change, rename = rename });
                }
            }
            showChanges?.Invoke(changes);
        }

        /// <summary>
        /// Live tracking: while the cloud is on, the cloud folder is listed every PollInterval;
        /// when it differs from the listing before, the note handler runs (on the thread that made
        /// this object) and the hosts are checked. A refused token switches the cloud off.
        /// </summary>
        public Task CheckChangesOnFolder()
        {
            return Task.Run(async () =>
            {
                string last = null;
                while (data.ActivateCloud)
                {
                    try
                    {
                        ListFolderResult list = await (await CloudStorageHelper.GetClient()).Files.ListFolderAsync(string.Empty);
                        string state = string.Join("|", list.Entries.Where(x => x.IsFile).Select(x => x.AsFile.Id + " " + x.AsFile.Rev + " " + x.Name));
                        if (last != null && state != last)
                        {
                            if (uiContext != null) uiContext.Post(_ => postMessage?.Invoke(), null); else postMessage?.Invoke();
                            await CheckChangesOnce();
                        }
                        last = state;
                    }
                    catch (AuthException e)
                    {
                        log.Add2Log("E", "Cloud tracking stopped: " + e.Message);
                        changeActivateCloud?.Invoke(false);
                        return;
                    }
                    catch (Exception e)
                    {
                        log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
                    }
                    await Task.Delay(PollInterval);
                }
            });
        }

        /// <summary>
        /// Looks up the host's cloud file: its id goes to a new host through
        /// CloudNewHostMetadataUpdateAggregator, else straight to the host.
        /// </summary>
        public async Task CloudCheckForSpecificHostMetaData(VirtualHosts host, bool newHost)
        {
            Metadata meta = await DoesFileExists("/" + GetCloudFileName(data, host));
            if (meta == null || !meta.IsFile)
            {
                return;
            }
            if (newHost)
            {
                eventAggregator?.GetEvent<CloudNewHostMetadataUpdateAggregator>().Publish(new CloudChangeData { host = host, cloudFileId = meta.AsFile.Id });
            }
            else
            {
                host.cloudFileId = meta.AsFile.Id;
            }
        }

        /// <summary>
        /// Renames the cloud file oldName (its extension added when it has none) to newName with
        /// the same extension; the name-change handler gets the host's GUID and the outcome.
        /// </summary>
        public async Task ChangeFileOnCloud(string newName, string oldName, string GUID)
        {
            bool ok = false;
            try
            {
                string extension = "." + FileManager.GetFileNameExtension(oldName);
                if (extension != CloudStorageHelper.ExtensionNormal && extension != CloudStorageHelper.ExtensionEncrypted)
                {
                    extension = data.IsCloudEncrypted ? CloudStorageHelper.ExtensionEncrypted : CloudStorageHelper.ExtensionNormal;
                    oldName += extension;
                }
                await (await CloudStorageHelper.GetClient()).Files.MoveV2Async("/" + oldName, "/" + newName + extension);
                log.Add2Log("I", "Cloud file " + oldName + " renamed to " + newName + extension + ".");
                ok = true;
            }
            catch (Exception e)
            {
                log.Add2Log("E", "Cloud file " + oldName + " not renamed: " + FileManager.GetAllMessagesFromExceptionAndInnerException(e));
            }
            handlerAfterCloudNameChange?.Invoke(GUID, ok);
        }
        #endregion Changes

        /// <summary>The names of the host's databases, its own and those mapped to it.</summary>
        private List<string> GetHostDatabases(VirtualHosts host)
        {
            var mapped = data.DatabasesMapperCollection.Where(x => x.guid_virtualhost == host.GUID).Select(x => x.guid_database).ToList();
            return data.DatabasesCollection.Where(x => x.virtualhostguid == host.GUID || mapped.Contains(x.GUID)).Select(x => x.name).Distinct().ToList();
        }

        private static void AddText(ZipArchive zip, string name, string text)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(text);
            }
        }

        /// <summary>settings.json holds the host's own values (text, numbers, flags, dates), not the views' state.</summary>
        private static readonly JsonSerializerSettings HostSettings = new JsonSerializerSettings { ContractResolver = new HostSettingsResolver() };

        private class HostSettingsResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, memberSerialization)
                    .Where(p => (p.PropertyType.IsPrimitive || p.PropertyType == typeof(string) || p.PropertyType == typeof(DateTime))
                                && !p.AttributeProvider.GetAttributes(true).Any(a => a.GetType().Name == "NotMappedAttribute"))
                    .ToList();
            }
        }
    }
}
