/*
 * Adds zip-based transfers on top of the download and upload sessions. A download fetches a remote
 * archive into a staging folder, optionally decrypts it through a caller-supplied function, then
 * extracts it. An upload zips a local folder into the staging folder, checks the archive against
 * the remaining cloud storage, optionally encrypts it, then uploads it to the remote parent
 * folder. Both methods return the caught exception instead of throwing, with null meaning success.
 */
using CloudProviders;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace CloudProviders
{
    public static class MAMPCloudZipperExtensions
    {
        /// <summary>
        /// A remote name ending in this suffix is treated as encrypted on download, and the suffix
        /// names the encrypted archive on upload.
        /// </summary>
        public static string EncryptionSuffix { get; set; } = ".encryptedzip";
        /// <summary>
        /// Staging folder for archives; when null, the parent directory of the local path is used.
        /// </summary>
        public static string PackFolder { get; set; } = null;
            
        /// <summary>
        /// Both functions take an input file, an output file and a key, and return false on
        /// failure.
        /// </summary>
        public static Func<string, string, string, bool> EncryptionFunc = null;
        public static Func<string, string, string, bool> DecryptionFunc = null;

        /// <summary>
        /// Validation runs in order before anything is written locally: the name must end in ".zip"
        /// or the suffix, an encrypted archive needs a key, and the file must exist remotely.
        /// </summary>
        public static async Task<Exception> ZippedDownload(this IMAMPDownloadSession session, string remoteZipArchiv, string localUnpackDest, string decryptionKey = null, Action OnUnZipped = null)
        {
            try
            {
                bool isEncrypted = remoteZipArchiv.EndsWith(EncryptionSuffix);
                if (remoteZipArchiv.EndsWith(".zip") == false && isEncrypted == false) throw new CloudDownloadException("Cannot Download a non-zipped File.");
                if (isEncrypted && string.IsNullOrEmpty(decryptionKey)) throw new CloudDownloadException("Cannot Download an Enrcypted File without Decryption Key.");
                if (await session.Provider.FileExistRemote(remoteZipArchiv) == false) throw new CloudDownloadException($"The File '{remoteZipArchiv}' does not exist remotely.");  
                
                try
                {
                    if (!Directory.Exists(localUnpackDest)) Directory.CreateDirectory(localUnpackDest);
                }
                catch
                {
                    throw new CloudDownloadException($"Failed to create Directory '{localUnpackDest}'.");
                }

                // With PackFolder null, a destination "C:\\out\\game" stages into "C:\\out".
                string tempFolder = PackFolder ?? Path.GetDirectoryName(localUnpackDest);
                if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);

                string initiallyDownloadedFile = tempFolder;
                if (initiallyDownloadedFile.EndsWith("\\") == false) tempFolder += "\\";
                // The local archive is the staging folder plus the remote filename, e.g.
                // "C:\\out\\" + "save.zip"; any old copy is deleted before the download.
                initiallyDownloadedFile = tempFolder + remoteZipArchiv.GetRemoteFilename();
                if (File.Exists(initiallyDownloadedFile)) File.Delete(initiallyDownloadedFile);

                Exception error = null;
                // A cancellation during the download is recorded in error through this captured
                // variable and thrown after the wait.
                CloudProviderDownloadCancelledHandler cancelCallback = new CloudProviderDownloadCancelledHandler((cancelledSession) =>
                {
                    error = new TaskCanceledException();
                });
                session.OnDownloadCancelled += cancelCallback;

                // False means the download did not start; the staging folder is passed as the
                // destination.
                if (await session.Download(remoteZipArchiv, tempFolder) == false) 
                    error = new CloudDownloadException(Translations.Errors.Errors.Error_Unknown);
                
                // Waits by polling IsDownloading every 100 ms; Thread.Sleep blocks the current
                // thread for that time.
                while (session.IsDownloading == true) { Thread.Sleep(100); }

                string finalFile = null;
                // The handler is detached before any throw, so it doesn't stay attached to the
                // session after this call.
                session.OnDownloadCancelled -= cancelCallback;
                if (error != null) 
                    throw error;

                if (isEncrypted)
                {
                    // "save.encryptedzip" becomes "save.zip" in the same folder.
                    string decryptedFile = initiallyDownloadedFile.TrimEnd(EncryptionSuffix) + ".zip";
                    if (File.Exists(decryptedFile)) File.Delete(decryptedFile);
                    finalFile = decryptedFile;

                    Exception decryptionErrorMessage = new CloudDownloadException(Translations.Errors.Errors.Error_Decrypt);
                    try
                    {
                        if (DecryptionFunc == null) throw new Exception("The 'DecryptionFunc' is not set. Set the DecryptionFunc in the MAMPCloudZipperExtensions (static) class to use the Decryption functionalities.");
                        if (DecryptionFunc(initiallyDownloadedFile, decryptedFile, decryptionKey) == false) throw decryptionErrorMessage;
                    }
                    catch 
                    {
                        // Every failure in the block, including a missing DecryptionFunc, surfaces
                        // as this one decrypt error.
                        throw decryptionErrorMessage;
                    }
                }
                else
                {
                    finalFile = initiallyDownloadedFile;
                }

                if (string.IsNullOrEmpty(finalFile)) throw new CloudDownloadException("Unknown Error: 'finalFile' value was null or empty.");
                
                // Extraction runs on another task and stores any failure in error to rethrow
                // afterwards. OnUnZipped is invoked even when extraction failed.
                await Task.Factory.StartNew(() =>
                {
                    try { ZipFile.ExtractToDirectory(finalFile, localUnpackDest); }
                    catch (Exception ex) { error = ex; }
                    OnUnZipped?.Invoke();
                });

                if (error != null) throw error;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e);
                // The exception is returned rather than rethrown.
                return e;
            }

            return null;
        }

        public static async Task<Exception> ZippedUpload(this IMAMPUploadSession session, string localDirectory, string remoteZippedFile, string encryptionKey = null, Action OnZipped = null)
        {
            try
            {
                if (!Directory.Exists(localDirectory)) throw new CloudUploadException($"The Directory '{localDirectory}' doesn't exist.");

                // With PackFolder null, "C:\\saves\\slot1" stages into "C:\\saves\\"; the archive
                // is created next to the folder, never inside it.
                var directory = PackFolder ?? Path.GetDirectoryName(localDirectory);
                if (!directory.EndsWith("\\")) directory += "\\";
                string fileName = remoteZippedFile.GetRemoteFilename();
                // Strips ".zip" first, then the suffix: "/backups/slot1.zip" and
                // "/backups/slot1.encryptedzip" both give "slot1".
                fileName = fileName.TrimEnd(".zip").TrimEnd(EncryptionSuffix);
                string decryptedArchive = directory + fileName + ".zip";
                if(File.Exists(decryptedArchive)) File.Delete(decryptedArchive);

                //Zips the archive on a new task to prevent lagging
                await Task.Run(() =>
                {
                    //Creates the archive next to localDirectory! NOT INSIDE localDirectory!
                    ZipFile.CreateFromDirectory(localDirectory, decryptedArchive);
                }).ContinueWith((someTask) =>
                {
                    // Rethrows any zipping failure inside the continuation. Because the outer
                    // await waits on the continuation, this and every later throw reaches the
                    // catch below.
                    someTask.GetAwaiter().GetResult();
                    //Check if the zipped archive is too big to fit in the remaining cloud storage

                    if (!session.Provider.FitsOnCloud((ulong)new FileInfo(decryptedArchive).Length).Result)
                        throw new CloudStorageException(Translations.Errors.Errors.Error_Storage);

                    //Check if no pw is given
                    if (string.IsNullOrEmpty(encryptionKey))
                    {
                        //Upload the archive to the leading remote path
                        OnZipped?.Invoke();
                        // The target is the remote parent folder, e.g. "/backups" for
                        // "/backups/slot1.zip", or "" for a root-level file.
                        session.Upload(decryptedArchive, remoteZippedFile.GetLeadingRemoteDirectories()).Wait();
                    }
                    //Encrypt the archive
                    else
                    {
                        // The encrypted copy sits beside the plain archive, e.g.
                        // "C:\\saves\\slot1.encryptedzip".
                        string encryptedArchive = directory + fileName + EncryptionSuffix;
                        if (File.Exists(encryptedArchive)) File.Delete(encryptedArchive);
                        // A missing EncryptionFunc is reported with the same bad-key message as a
                        // failed encryption.
                        if (EncryptionFunc == null) throw new Exception(Translations.Errors.Errors.Error_BadEncryptionKey);
                        // A failed encryption stops before any upload attempt.
                        if (EncryptionFunc(decryptedArchive, encryptedArchive, encryptionKey) == false)
                            throw new CloudUploadException(Translations.Errors.Errors.Error_BadEncryptionKey);
                        //Upload the archive to the leading remote path
                        OnZipped?.Invoke();
                        session.Upload(encryptedArchive, remoteZippedFile.GetLeadingRemoteDirectories()).Wait();
                    }
                });
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e);
                // The exception is returned rather than rethrown.
                return e;
            }

            return null;
        }
    }
}
