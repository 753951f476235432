namespace MAMPCore.Utility
{
    using System.IO;
    using System.IO.Compression;
    using System.Threading;

    /// <summary>
    /// Adds files and folders to a zip archive (created when missing) for the remote publish,
    /// stopping with an OperationCanceledException when the operation's token is cancelled.
    /// Entry names use "/" and are given relative to the archive's root.
    /// </summary>
    public class FileManagerForCloud
    {
        private CancellationToken token;

        public FileManagerForCloud(CancellationToken token)
        {
            this.token = token;
        }

        /// <summary>
        /// Adds the folder with everything below it under the entry folder; progress is called
        /// after each file.
        /// </summary>
        public void ZipAppendDirectoryWithCancelTokenProgressHandler(string archivefile, string directory, NetworkHelper.HandleRequest progress, string entryFolder)
        {
            using (var archive = Open(archivefile))
            {
                AppendDirectory(archive, directory, EntryName(entryFolder), progress);
            }
        }

        /// <summary>Adds one file under the entry folder, with its own name.</summary>
        public void ZipAppendFileWithCancelToken(string archivefile, string file, string entryFolder)
        {
            token.ThrowIfCancellationRequested();
            using (var archive = Open(archivefile))
            {
                archive.CreateEntryFromFile(file, Combine(EntryName(entryFolder), Path.GetFileName(file)));
            }
        }

        private void AppendDirectory(ZipArchive archive, string directory, string entryFolder, NetworkHelper.HandleRequest progress)
        {
            token.ThrowIfCancellationRequested();
            if (entryFolder.Length > 0)
            {
                archive.CreateEntry(entryFolder + "/");
            }
            foreach (var file in Directory.GetFiles(directory))
            {
                token.ThrowIfCancellationRequested();
                archive.CreateEntryFromFile(file, Combine(entryFolder, Path.GetFileName(file)));
                progress?.Invoke();
            }
            foreach (var dir in Directory.GetDirectories(directory))
            {
                AppendDirectory(archive, dir, Combine(entryFolder, Path.GetFileName(dir)), progress);
            }
        }

        private static ZipArchive Open(string archivefile)
        {
            return ZipFile.Open(archivefile, File.Exists(archivefile) ? ZipArchiveMode.Update : ZipArchiveMode.Create);
        }

        private static string EntryName(string path)
        {
            return (path ?? string.Empty).Replace('\\', '/').Trim('/');
        }

        private static string Combine(string folder, string name)
        {
            return folder.Length == 0 ? name : folder + "/" + name;
        }
    }
}
