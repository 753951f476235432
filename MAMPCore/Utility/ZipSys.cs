namespace MAMPCore.Utility
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    /// <summary>
    /// Zip archives of the remote operations: counting and unpacking them, with the number of
    /// entries done so far reported as progress.
    /// </summary>
    public static class ZipSys
    {
        /// <summary>The number of files (entries that are no folder) in the archive.</summary>
        public static int GetZipArchiveFilesCount(string zipfile)
        {
            using (var archive = ZipFile.OpenRead(zipfile))
            {
                return archive.Entries.Count(e => !string.IsNullOrEmpty(e.Name));
            }
        }

        /// <summary>
        /// Extracts the archive into the folder, replacing files that are there; entry names may use
        /// either slash. An entry that would land outside the folder is skipped. progress gets the
        /// number of files extracted so far.
        /// </summary>
        public static void ZipArchiveDecompress(string zipfile, string destination, NetworkHelper.HandleRequestInIntOutVoid progress = null)
        {
            var root = Path.GetFullPath(destination).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            int done = 0;
            using (var archive = ZipFile.OpenRead(zipfile))
            {
                foreach (var entry in archive.Entries)
                {
                    var name = entry.FullName.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
                    var target = Path.GetFullPath(Path.Combine(root, name));
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (name.Length == 0 || name.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                    progress?.Invoke(++done);
                }
            }
        }
    }
}
