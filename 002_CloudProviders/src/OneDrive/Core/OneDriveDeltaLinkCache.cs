/*
 * Persists a Graph delta link and a list of directory names for each remote OneDrive folder. Each
 * folder maps to one file in the cache directory, named from a fixed prefix, the MD5 of the
 * formatted remote path and a fixed suffix. The link and directories are joined by ';' and
 * encrypted with DPAPI for the current Windows user. Save, Load and Clear hold one lock, while
 * Exist only looks for a matching name. Errors are logged or swallowed, so callers get null, false
 * or no effect rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace CloudProviders.OneDrive.Core
{
    public static class OneDriveDeltaLinkCache
    {
        /// <summary>
        /// Shared by Save, Load and Clear so that, within this process, a file is not read while it
        /// is being rewritten or deleted.
        /// </summary>
        private static readonly object FileLock = new object();

        private const string prefix = ".oddl.";
        private const string suffix = ".bin3";

        /// <summary>
        /// Hashed in place of a remote path that formats to empty, so the root folder still gets
        /// its own cache file name.
        /// </summary>
        private const string directoryPlaceholder = "hEHgvkpIfOe5GQsVc6B6hta0SmQQPjLlnWFmUIRV";

        #region Caching
        /// <summary>
        /// Built from the directory part of the executing assembly's location, or of
        /// GlobalCloudConfig.CacheContainer when set, with a trailing backslash. For example, an
        /// assembly at C:\App\lib.dll gives C:\App\.
        /// </summary>
        public static string CacheFilePath
        {
            get
            {
                string executingLocation = Assembly.GetExecutingAssembly().Location;

                // For Syncing purposes we use a special User-accessible folder.
                if (GlobalCloudConfig.CacheContainer != null) executingLocation = GlobalCloudConfig.CacheContainer;

                // GetDirectoryName is also applied to CacheContainer, so its last segment is
                // dropped unless the value ends in a separator.
                executingLocation = Path.GetDirectoryName(executingLocation);

                // Check if exists
                try
                {
                    // A failure to create the directory is ignored; later file operations then
                    // fail inside their own try blocks.
                    if (!Directory.Exists(executingLocation))
                        Directory.CreateDirectory(executingLocation);
                }
                catch { } // This folder SHOULD exist, unless you build a new OS using this, in which case you should disable this line. >:(

                // Ensure last char is a backslash.
                if (!executingLocation.EndsWith("\\"))
                    executingLocation += "\\";

                return executingLocation;
            }
        }

        #endregion

        public static void Save(string remoteDirectory, string deltaLinkString, List<string> directories)
        {
            lock (FileLock)
            {
                try
                {
                    // The path is formatted and the placeholder applied exactly as in Load, Exist
                    // and Clear, so all four derive the same file name.
                    remoteDirectory = remoteDirectory.FormatRemotePath();
                    if (String.IsNullOrEmpty(remoteDirectory)) remoteDirectory = directoryPlaceholder;

                    string deltafile = prefix;
                    deltafile += Helpers.ToMD5(remoteDirectory);
                    // Example: a path whose hash is H is stored at CacheFilePath followed by
                    // .oddl.H.bin3.
                    deltafile = CacheFilePath + deltafile + suffix;

                    // Check if the file exist. If not, create it!
                    if (!File.Exists(deltafile))
                        File.Create(deltafile).Close();

                    string Data = deltaLinkString;

                    // Example: link L with directories A and B is stored as L;A;B, and with no
                    // directories only L is stored. Load treats every ';' as a separator.
                    foreach (string dir in directories)
                        Data += ";" + dir;

                    // WriteAllBytes replaces any earlier contents, so a folder keeps only its
                    // latest link and directory list.
                    File.WriteAllBytes(deltafile, ProtectedData.Protect(Encoding.UTF8.GetBytes(Data), null, DataProtectionScope.CurrentUser));
                }
                catch (Exception e) { Debug.WriteLine(e); }
            }
        }

        public static Tuple<string, List<string>> Load(string remoteDirectory)
        {
            lock (FileLock)
            {
                try
                {
                    remoteDirectory = remoteDirectory.FormatRemotePath();
                    if (String.IsNullOrEmpty(remoteDirectory)) remoteDirectory = directoryPlaceholder;

                    string path = CacheFilePath;
                    DirectoryInfo directory = new DirectoryInfo(path);
                    FileInfo[] files = directory.GetFiles();
                    // Scans every file in the cache directory. Only a name with the prefix, the
                    // suffix and this path's hash in between is read.
                    foreach (FileInfo fi in files)
                    {
                        if (!fi.Name.StartsWith(prefix)) continue;
                        if (!fi.Name.EndsWith(suffix)) continue;

                        string filename = Helpers.TrimStart(fi.Name, prefix);
                        filename = Helpers.TrimEnd(filename, suffix);
                        string dirhash = Helpers.ToMD5(remoteDirectory);

                        if (filename == dirhash)
                        {
                            try
                            {
                                string Data = Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(fi.FullName), null, DataProtectionScope.CurrentUser));
                                List<string> Ali = Data.Split(';').ToList();
                                List<string> returnable = new List<string>();
                                // The first field is the delta link and the rest are the
                                // directories: L;A;B gives (L, [A, B]), and L alone gives (L, []).
                                if (Ali.Count > 1) returnable = Ali.GetRange(1, Ali.Count - 1);

                                return new Tuple<string, List<string>>(Ali[0], returnable);
                            }
                            catch
                            {
                                // A file that cannot be read or decrypted, such as one encrypted
                                // for another Windows user, is deleted, and null is returned.
                                File.Delete(fi.FullName);
                                return null;
                            }

                        }
                    }
                }
                catch (Exception e) { Debug.WriteLine(e); }
            }
            // Null means either that no file exists for this path or that scanning failed.
            return null;
        }

        /// <summary>
        /// Hashes the argument the way Save and Load do (formatted, the root as the placeholder)
        /// and takes no lock. Any error gives false.
        /// </summary>
        public static bool Exist(string remoteDirectory = "")
        {
            try
            {
                remoteDirectory = remoteDirectory.FormatRemotePath();
                if (String.IsNullOrEmpty(remoteDirectory)) remoteDirectory = directoryPlaceholder;

                string path = CacheFilePath;
                DirectoryInfo directory = new DirectoryInfo(path);
                FileInfo[] files = directory.GetFiles();
                foreach (FileInfo fi in files)
                {
                    if (!fi.Name.StartsWith(prefix)) continue;
                    if (!fi.Name.EndsWith(suffix)) continue;

                    string filename = Helpers.TrimStart(fi.Name, prefix);
                    filename = Helpers.TrimEnd(filename, suffix);
                    string dirhash = Helpers.ToMD5(remoteDirectory);

                    if (filename == dirhash)
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// An empty argument deletes every delta file. Otherwise the argument is hashed as Save
        /// does, and only the first match is deleted. Errors are swallowed.
        /// </summary>
        public static void Clear(string remoteDirectory = "")
        {
            lock (FileLock)
            {
                try
                {
                    string path = CacheFilePath;
                    DirectoryInfo directory = new DirectoryInfo(path);

                    if (String.IsNullOrEmpty(remoteDirectory))
                    {
                        FileInfo[] files = directory.GetFiles();
                        foreach (FileInfo fi in files)
                        {
                            if (fi.Name.StartsWith(prefix) && fi.Name.EndsWith(suffix))
                                File.Delete(fi.FullName);
                        }
                    }
                    else
                    {
                        remoteDirectory = remoteDirectory.FormatRemotePath();
                        // Uses the same normalisation as Save, so a non-empty argument that
                        // formats to empty targets only the root's file, not all files.
                        if (String.IsNullOrEmpty(remoteDirectory)) remoteDirectory = directoryPlaceholder;
                        FileInfo[] files = directory.GetFiles();
                        foreach (FileInfo fi in files)
                        {
                            if (!fi.Name.StartsWith(prefix)) continue;
                            if (!fi.Name.EndsWith(suffix)) continue;

                            string filename = Helpers.TrimStart(fi.Name, prefix);
                            filename = Helpers.TrimEnd(filename, suffix);
                            string dirhash = Helpers.ToMD5(remoteDirectory);

                            if (filename == dirhash)
                            {
                                File.Delete(fi.FullName);
                                break;
                            }
                        }
                    }
                }
                catch { }
            }
        }

    }
}
