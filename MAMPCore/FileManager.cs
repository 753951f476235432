namespace MAMPCore.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// File and path helpers. Paths use backslashes as the rest of the suite does.
    /// </summary>
    public static class FileManager
    {
        public static bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        public static bool FileExistsInMampFolder(string filename)
        {
            return File.Exists(Settings.GetBaseMampPath() + filename);
        }

        /// <summary>
        /// Reads the first line of the file as an integer, as a pid file holds it.
        /// </summary>
        public static bool ReadFileAndConvertToInt(string filename, out int value)
        {
            value = 0;
            try
            {
                return int.TryParse(File.ReadAllText(filename).Trim(), out value);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The file's text, or an empty string when it cannot be read.
        /// </summary>
        public static string LoadTextFromFile(string filename)
        {
            try
            {
                return File.ReadAllText(filename);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static void AppendTextToFile(string filename, string text)
        {
            File.AppendAllText(filename, text);
        }

        public static string ChangeSlashToBackSlash(string path)
        {
            return path.Replace('/', '\\');
        }

        public static string ChangeBackSlashToSlash(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>The current local time as a file or folder name: 20240131_235959.</summary>
        public static string GetCurrentDateTimeStringFileName()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Collapses runs of backslashes into one.
        /// </summary>
        public static string ClearExcessBackSlashes(string path)
        {
            while (path.Contains(@"\\"))
            {
                path = path.Replace(@"\\", @"\");
            }
            return path;
        }

        /// <summary>
        /// A relative filename is placed under basePath.
        /// </summary>
        public static string CheckAndCreateRootedPath(string filename, string basePath)
        {
            if (Path.IsPathRooted(filename))
            {
                return filename;
            }
            return ClearExcessBackSlashes(basePath + filename);
        }

        /// <summary>
        /// Names (without folder) of the files in the directory that fit the mask; none when the
        /// directory is missing.
        /// </summary>
        public static List<string> GetAllFileNamesFromDirectoryWithFileMask(string directory, string mask)
        {
            var names = new List<string>();
            if (Directory.Exists(directory))
            {
                foreach (var file in Directory.GetFiles(directory, mask))
                {
                    names.Add(Path.GetFileName(file));
                }
            }
            return names;
        }

        /// <summary>
        /// The PHP versions installed as bin\php\php{version} folders, keyed by their numeric order
        /// ("7.4.33" sorts as 7.004033), with the "php" prefix taken off.
        /// </summary>
        public static Dictionary<double, string> GetPHPVersionsFromDirectoryNoPhpPrefix()
        {
            var versions = new Dictionary<double, string>();
            var phpFolder = Settings.GetBaseMampPath() + @"bin\php\";
            if (!Directory.Exists(phpFolder))
            {
                return versions;
            }
            foreach (var dir in Directory.GetDirectories(phpFolder, "php*"))
            {
                var version = Path.GetFileName(dir).Substring(3);
                double key = 0, scale = 1;
                foreach (var part in version.Split('.'))
                {
                    if (!int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
                    {
                        break;
                    }
                    key += number * scale;
                    scale /= 1000;
                }
                if (key > 0 && !versions.ContainsKey(key))
                {
                    versions.Add(key, version);
                }
            }
            return versions;
        }

        /// <summary>
        /// The value of an appSettings key in a program's .exe.config (MAMP.exe.config in the base
        /// folder when no path is given); empty when the file or the key is missing.
        /// </summary>
        public static string GetValueFromMAMPAppConfFile(string key, string path = null)
        {
            try
            {
                var doc = System.Xml.Linq.XDocument.Parse(LoadTextFromFile(path ?? Settings.GetBaseMampPath() + "MAMP.exe.config"));
                foreach (var add in doc.Root.Element("appSettings").Elements("add"))
                {
                    if ((string)add.Attribute("key") == key)
                    {
                        return (string)add.Attribute("value") ?? string.Empty;
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Deletes the file if it is there; false when it could not be deleted.
        /// </summary>
        public static bool DeleteFile(string filename)
        {
            try
            {
                File.Delete(filename);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Joins a folder (relative ones are placed under basePath) and a file name into one path;
        /// with relativeToBase the base folder is taken off the front again. Null when the parts
        /// cannot be joined.
        /// </summary>
        public static string CreateFullPath(string folder, string filename, string basePath, bool relativeToBase)
        {
            try
            {
                var full = CheckAndCreateRootedPath(folder, basePath);
                if (!string.IsNullOrEmpty(filename))
                {
                    full = ClearExcessBackSlashes(full + "\\" + filename);
                }
                if (relativeToBase && full.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    full = full.Substring(basePath.Length);
                }
                return full;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The access rights the current user holds on a folder. success is false when the folder
        /// or its access list cannot be read. Where Windows access lists are not (Mono on Unix),
        /// the rights come from the folder's owner, group and other permission bits.
        /// </summary>
        public static PermissionData DirectoryHasPermission(string path)
        {
            var data = new PermissionData { name = path, path = path };
            try
            {
                if (!Directory.Exists(path))
                {
                    return data;
                }
#if MONO_POSIX
                var info = new Mono.Unix.UnixDirectoryInfo("/" + ChangeBackSlashToSlash(path).Trim('/'));
                uint user = Mono.Unix.Native.Syscall.geteuid();
                var groups = new uint[Mono.Unix.Native.Syscall.getgroups(0, new uint[0])];
                Mono.Unix.Native.Syscall.getgroups(groups);
                // The owner's, the group's or the others' rwx bits, whichever apply to this user.
                Func<Mono.Unix.UnixFileSystemInfo, int> bitsOf = f =>
                    f.OwnerUserId == user ? (int)f.FileAccessPermissions >> 6
                    : f.OwnerGroupId == Mono.Unix.Native.Syscall.getegid() || Array.IndexOf(groups, (uint)f.OwnerGroupId) >= 0 ? ((int)f.FileAccessPermissions >> 3) & 7
                    : (int)f.FileAccessPermissions & 7;
                int bits = bitsOf(info);
                System.Security.AccessControl.FileSystemRights rights = 0;
                if ((bits & 4) != 0) rights |= System.Security.AccessControl.FileSystemRights.Read;
                if ((bits & 2) != 0) rights |= System.Security.AccessControl.FileSystemRights.Write;
                if ((bits & 1) != 0) rights |= System.Security.AccessControl.FileSystemRights.ExecuteFile;
                if ((bits & 3) == 3) rights |= System.Security.AccessControl.FileSystemRights.DeleteSubdirectoriesAndFiles;
                // A folder is deleted through its parent, which takes write and search rights there.
                if (info.Parent != null && (bitsOf(info.Parent) & 3) == 3) rights |= System.Security.AccessControl.FileSystemRights.Delete;
                if (info.OwnerUserId == user) rights |= System.Security.AccessControl.FileSystemRights.ChangePermissions;
                data.rights = rights;
#else
                var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                var rules = new DirectoryInfo(path).GetAccessControl(System.Security.AccessControl.AccessControlSections.Access).GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
                System.Security.AccessControl.FileSystemRights allow = 0, deny = 0;
                foreach (System.Security.AccessControl.FileSystemAccessRule rule in rules)
                {
                    if (rule.IdentityReference.Equals(identity.User) || identity.Groups.Contains(rule.IdentityReference))
                    {
                        if (rule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow) allow |= rule.FileSystemRights; else deny |= rule.FileSystemRights;
                    }
                }
                data.rights = allow & ~deny;
#endif
                data.success = true;
            }
            catch (Exception)
            {
                data.success = false;
            }
            return data;
        }

        /// <summary>
        /// The message and stack trace of an exception and of its inner exception, one per line.
        /// </summary>
        public static string GetAllMessagesFromExceptionAndInnerException(Exception e)
        {
            var text = new System.Text.StringBuilder();
            if (e != null)
            {
                text.AppendLine("Main Exception:");
                text.AppendLine(e.Message);
                text.AppendLine(e.StackTrace);
                if (e.InnerException != null)
                {
                    text.AppendLine("InnerException Exception:");
                    text.AppendLine(e.InnerException.Message);
                    text.AppendLine(e.InnerException.StackTrace);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Opens the text file with the program the system's shell gives it.
        /// </summary>
        public static void ShellOpenTextFile(string filename)
        {
            Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });
        }

        /// <summary>
        /// Writes the text as the file's whole content; false when the file cannot be written.
        /// </summary>
        public static bool SaveTextToFile(string filename, string text, Encoding encoding = null)
        {
            try
            {
                if (encoding == null)
                {
                    File.WriteAllText(filename, text);
                }
                else
                {
                    File.WriteAllText(filename, text, encoding);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A generated configuration text with each run of blank lines left as one blank line.
        /// </summary>
        public static string CleanConfigFileTextFromExccess(string text)
        {
            return System.Text.RegularExpressions.Regex.Replace(text, @"\r?\n([ \t]*\r?\n){2,}", Environment.NewLine + Environment.NewLine);
        }

        public static bool IsPathAbsolute(string path)
        {
            return Path.IsPathRooted(path);
        }

        public static string ClearExcessSlashes(string path)
        {
            while (path.Contains("//"))
            {
                path = path.Replace("//", "/");
            }
            return path;
        }

        public static string AppendBackSlashOnEndPath(string path)
        {
            return path.EndsWith(@"\") ? path : path + @"\";
        }

        /// <summary>
        /// A folder path with its trailing backslash; null or empty stays as it is.
        /// </summary>
        public static string FixPathIfNotFinishedWithSlash(string path)
        {
            return string.IsNullOrEmpty(path) ? path : AppendBackSlashOnEndPath(path);
        }

        public static bool DoesDirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static bool IsDirectory(string path)
        {
            return Directory.Exists(path);
        }

        public static bool IsFile(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Creates the folder when it is missing; with clear, an existing folder is emptied first.
        /// A failure is logged when a log is given and otherwise passed on.
        /// </summary>
        public static void CheckAndCreateDirectory(string path, bool clear = false, Logger.ILogger log = null)
        {
            try
            {
                if (clear && Directory.Exists(path))
                {
                    DeleteAllFilesAndFoldersInDirectory(path);
                }
                Directory.CreateDirectory(path);
            }
            catch (Exception e) when (log != null)
            {
                log.Add2Log("E", "Cannot create folder " + path + ": " + e.Message);
            }
        }

        /// <summary>
        /// Deletes the folder with all it holds; true when it is gone.
        /// </summary>
        public static bool DeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool RemoveDirectory(string path)
        {
            return DeleteDirectory(path);
        }

        /// <summary>
        /// Empties the folder and keeps it; false when something could not be deleted.
        /// </summary>
        public static bool DeleteAllFilesAndFoldersInDirectory(string path)
        {
            try
            {
                var dir = new DirectoryInfo(path);
                foreach (var file in dir.GetFiles())
                {
                    file.Delete();
                }
                foreach (var sub in dir.GetDirectories())
                {
                    sub.Delete(true);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool DoesDirectoryContainFiles(string path)
        {
            return Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// Copies the folder's files and subfolders into the destination, which is created;
        /// fileCopied, when given, is called after each file.
        /// </summary>
        public static void CopyAllFilesFromSourceToDestination(string source, string destination, bool overwrite = true, NetworkHelper.HandleRequest fileCopied = null)
        {
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), overwrite);
                fileCopied?.Invoke();
            }
            foreach (var dir in Directory.GetDirectories(source))
            {
                CopyAllFilesFromSourceToDestination(dir, Path.Combine(destination, Path.GetFileName(dir)), overwrite, fileCopied);
            }
        }

        /// <summary>
        /// Copies a file; a destination that is a folder gets the file under its own name.
        /// </summary>
        public static void CopyFile(string source, string destination, bool overwrite)
        {
            if (Directory.Exists(destination))
            {
                destination = Path.Combine(destination, Path.GetFileName(source));
            }
            File.Copy(source, destination, overwrite);
        }

        public static void RenameFile(string source, string destination)
        {
            File.Move(source, destination);
        }

        public static void RenameDirectory(string source, string destination)
        {
            Directory.Move(source, destination);
        }

        /// <summary>
        /// Full paths of the files and folders directly in the folder.
        /// </summary>
        public static List<string> GetAllFileAndDirectoryNamesFromDirectory(string path)
        {
            return Directory.GetFileSystemEntries(path).ToList();
        }

        /// <summary>
        /// The folders, then the files, directly in a folder, as entries of the editor's file tree.
        /// </summary>
        public static ICollection<MAMPCore.Model.FileDir> GetFilesDirsWrapped(string path)
        {
            var entries = Directory.GetDirectories(path).OrderBy(d => d).Select(d => new MAMPCore.Model.FileDir(Path.GetFileName(d), d, true)).ToList();
            entries.AddRange(Directory.GetFiles(path).OrderBy(f => f).Select(f => new MAMPCore.Model.FileDir(Path.GetFileName(f), f, false)));
            return entries;
        }

        /// <summary>
        /// The number of files in the folder and its subfolders.
        /// </summary>
        public static int GetAllFilesFromDirectory(string path)
        {
            return Directory.GetFiles(path, "*", SearchOption.AllDirectories).Length;
        }

        public static long GetFileSize(string filename)
        {
            return new FileInfo(filename).Length;
        }

        /// <summary>
        /// Bytes of every file in the folder and its subfolders.
        /// </summary>
        public static long GetDirectorySize(string path)
        {
            return Directory.GetFiles(path, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
        }

        public static string GetFileNameFromPath(string path)
        {
            return Path.GetFileName(path);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// The extension without its dot, in lower case.
        /// </summary>
        public static string GetFileNameExtension(string path)
        {
            return Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
        }

        /// <summary>
        /// The last folder name of a folder path (a trailing backslash is allowed).
        /// </summary>
        public static string GetDirectoryNameFromPath(string path)
        {
            return Path.GetFileName(path.TrimEnd('\\', '/'));
        }

        /// <summary>
        /// The folder that holds a file, with a trailing backslash.
        /// </summary>
        public static string GetDirectoryPathFromFileNamePath(string path)
        {
            return AppendBackSlashOnEndPath(Path.GetDirectoryName(path));
        }

        /// <summary>
        /// The parent of a folder, with a trailing backslash.
        /// </summary>
        public static string GetDirectoryParent(string path)
        {
            return AppendBackSlashOnEndPath(Path.GetDirectoryName(path.TrimEnd('\\', '/')));
        }

        /// <summary>
        /// The folder of a file path; a relative one is placed under basePath (the base folder
        /// when none is given).
        /// </summary>
        public static string GetDirectoryPath(string filename, string basePath = null)
        {
            return GetDirectoryPathFromFileNamePath(CheckAndCreateRootedPath(filename, basePath ?? Settings.GetBaseMampPath()));
        }

        /// <summary>
        /// The full path of the folder that holds the file or folder.
        /// </summary>
        public static string GetFullPathFromFilePath(string path)
        {
            return Path.GetDirectoryName(Path.GetFullPath(path));
        }

        /// <summary>
        /// Extracts a zip archive into the folder, replacing files that are there.
        /// </summary>
        public static void ZipDecompress(string zipfile, string destination)
        {
            using (var archive = ZipFile.OpenRead(zipfile))
            {
                foreach (var entry in archive.Entries)
                {
                    var target = Path.Combine(destination, entry.FullName);
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }

        /// <summary>
        /// The file version of the assembly as major.minor.
        /// </summary>
        public static string GetMAMPFileVersion(Assembly assembly)
        {
            var version = FileVersionInfo.GetVersionInfo(assembly.Location);
            return version.FileMajorPart + "." + version.FileMinorPart;
        }

        public static string GetMAMPBuildVersion(Assembly assembly)
        {
            return FileVersionInfo.GetVersionInfo(assembly.Location).FileBuildPart.ToString();
        }

        public static string GetMAMPPROMajorFileVersion(Assembly assembly)
        {
            return FileVersionInfo.GetVersionInfo(assembly.Location).FileMajorPart.ToString();
        }

        public static double GetMAMPFileVersionAsDouble(Assembly assembly)
        {
            return GetDoubleFromFileVersion(GetMAMPFileVersion(assembly));
        }

        /// <summary>
        /// "major.minor[.more]" as the number major.minor; 0 when it does not parse.
        /// </summary>
        public static double GetDoubleFromFileVersion(string version)
        {
            var parts = (version ?? string.Empty).Split('.');
            double.TryParse(parts.Length > 1 ? parts[0] + "." + parts[1] : parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var result);
            return result;
        }

        /// <summary>
        /// Extensions the editor opens as another one it highlights (template and config files).
        /// </summary>
        public static string FixWellKnowApplicationExtensions(string extension)
        {
            switch (extension)
            {
                case "phtml":
                case "inc":
                    return "php";
                case "htm":
                case "tpl":
                    return "html";
                case "conf":
                case "ini":
                case "htaccess":
                    return "txt";
                default:
                    return extension;
            }
        }

        /// <summary>
        /// The programs registered to open files of an extension (".txt"): the extension's
        /// OpenWithList under HKEY_CLASSES_ROOT and the user's, each resolved through
        /// Applications\NAME\shell\open\command to its executable and icon. Names that resolve to
        /// no existing executable are left out.
        /// </summary>
        public static List<MAMPCore.Model.RegisteredApplication> RegistryGetRegisteredApplicationExtended(string extension)
        {
            var result = new List<MAMPCore.Model.RegisteredApplication>();
            var names = new List<string>();
            using (var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension + "\\OpenWithList"))
            {
                if (key != null) names.AddRange(key.GetSubKeyNames());
            }
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\" + extension + "\\OpenWithList"))
            {
                if (key != null) names.AddRange(key.GetValueNames().Where(v => v != "MRUList").Select(v => key.GetValue(v) as string));
            }
            foreach (var name in names.Where(n => !string.IsNullOrEmpty(n)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                using (var command = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("Applications\\" + name + "\\shell\\open\\command"))
                {
                    var line = command?.GetValue(null) as string;
                    if (string.IsNullOrEmpty(line)) continue;
                    var exe = line.StartsWith("\"") ? line.Substring(1, line.IndexOf('"', 1) - 1) : line.Split(' ')[0];
                    exe = Environment.ExpandEnvironmentVariables(exe);
                    if (!File.Exists(exe)) continue;
                    System.Windows.Media.ImageSource icon = null;
                    using (var ico = System.Drawing.Icon.ExtractAssociatedIcon(exe))
                    {
                        icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(ico.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                    result.Add(new MAMPCore.Model.RegisteredApplication
                    {
                        Name = FileVersionInfo.GetVersionInfo(exe).FileDescription is string d && d.Length > 0 ? d : Path.GetFileNameWithoutExtension(exe),
                        Path = exe,
                        IconBitmapImage = icon,
                        AppDerivedName = name
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// The editor's highlighting name for an extension; anything not known gets "PHP".
        /// </summary>
        public static string ReturnApplicationHiglightForExtension(string extension)
        {
            switch (extension)
            {
                case "html":
                    return "HTML";
                case "js":

                    return "JavaScript";
                case "css":
                    return "CSS";
                case "xml":
                    return "XML";
                case "sql":
                    return "TSQL";
                case "txt":
                    return "Text";
                default:
                    return "PHP";
            }
        }

        /// <summary>
        /// True for a UNC path (\\server\share) or a path on a mapped network drive.
        /// </summary>
        public static bool IsNetworkPath(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (path.StartsWith(@"\\") || path.StartsWith("//"))
            {
                return true;
            }
            try
            {
                var root = Path.GetPathRoot(path);
                return !string.IsNullOrEmpty(root) && new DriveInfo(root).DriveType == DriveType.Network;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Version, beta caption and build of the assembly in one line: "4.2 Beta 3 (build 17)".
        /// </summary>
        public static string GetMAMPBuildSummary(this Assembly assembly)
        {
            var beta = Settings.GetPROBetaVersionWithCaption();
            return GetMAMPFileVersion(assembly) + (string.IsNullOrEmpty(beta) ? string.Empty : " " + beta) + " (build " + GetMAMPBuildVersion(assembly) + ")";
        }

        /// <summary>
        /// A log file setting as a full path: a relative one lies under basePath; with
        /// relativeToBase the base folder is cut off again.
        /// </summary>
        public static string CreateLogFilePathFromFilePath(string basePath, string filePath, bool relativeToBase)
        {
            return CreateFullPath(filePath, null, basePath, relativeToBase);
        }

        /// <summary>
        /// The end of a file after its last numberOfTokens separators (a trailing newline counts
        /// as one), read backwards while another program may still write it; the whole file when
        /// it holds fewer.
        /// </summary>
        public static string ReadEndTokens(string path, long numberOfTokens, Encoding encoding, string tokenSeparator = "\n")
        {
            int sizeOfChar = encoding.GetByteCount("\n");
            byte[] buffer = encoding.GetBytes(tokenSeparator);
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                long tokenCount = 0;
                long endPosition = fs.Length / sizeOfChar;
                for (long position = sizeOfChar; position < endPosition; position += sizeOfChar)
                {
                    fs.Seek(-position, SeekOrigin.End);
                    fs.Read(buffer, 0, buffer.Length);
                    if (encoding.GetString(buffer) == tokenSeparator && ++tokenCount == numberOfTokens)
                    {
                        var rest = new byte[fs.Length - fs.Position];
                        fs.Read(rest, 0, rest.Length);
                        return encoding.GetString(rest);
                    }
                }
                fs.Seek(0, SeekOrigin.Begin);
                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                return encoding.GetString(buffer);
            }
        }

        /// <summary>
        /// Whether the folder is a drive root or one of the system's special folders (Windows,
        /// Program Files, the user's profile and its known folders, ...), whose files must not be
        /// deleted with a host.
        /// </summary>
        public static bool IsThisSystemOrSpecialFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            var full = Path.GetFullPath(path).TrimEnd('\\', '/');
            if (full.Length == 0 || string.Equals(full, Path.GetPathRoot(full).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            foreach (Environment.SpecialFolder folder in Enum.GetValues(typeof(Environment.SpecialFolder)))
            {
                var special = Environment.GetFolderPath(folder);
                if (!string.IsNullOrEmpty(special) && string.Equals(full, Path.GetFullPath(special).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The SHA-256 digest of a file as lower-case hex, the form the Extras catalogue's
        /// packageHash is compared with (as the PHP downloads' openssl digest is).
        /// </summary>
        public static string CalculateExtrasFileHash(string filename)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            using (var stream = File.OpenRead(filename))
            {
                return string.Concat(sha.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// True when path is the folder parent or lies anywhere below it; both are compared as
        /// full paths, case-insensitively, whatever slashes they use.
        /// </summary>
        public static bool IsPathInPath(string parent, string path)
        {
            if (string.IsNullOrEmpty(parent) || string.IsNullOrEmpty(path))
            {
                return false;
            }
            string full = AppendBackSlashOnEndPath(ChangeSlashToBackSlash(Path.GetFullPath(path)));
            string fullParent = AppendBackSlashOnEndPath(ChangeSlashToBackSlash(Path.GetFullPath(parent)));
            return full.StartsWith(fullParent, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shows a file or folder in the system's file browser (Explorer), the file selected.
        /// </summary>
        public static void OpenFileInExplorerWinShell(string path)
        {
            string args = File.Exists(path) ? "/select,\"" + path + "\"" : "\"" + path + "\"";
            Process.Start(new ProcessStartInfo("explorer.exe", args) { UseShellExecute = true });
        }

        /// <summary>The kinds of text that AssocQueryString gives for a file extension.</summary>
        public enum AssocStr { Command = 1, Executable = 2, FriendlyDocName = 3, FriendlyAppName = 4 }

        [System.Runtime.InteropServices.DllImport("Shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint AssocQueryString(uint flags, AssocStr str, string pszAssoc, string pszExtra, StringBuilder pszOut, ref uint pcchOut);

        /// <summary>
        /// What the system associates with a file extension (e.g. ".txt"): the program's name,
        /// its executable or its open command. Throws where the shell's association API is
        /// missing.
        /// </summary>
        public static string AssocQueryString(AssocStr association, string extension)
        {
            uint length = 0;
            AssocQueryString(0, association, extension, null, null, ref length);
            var text = new StringBuilder((int)length);
            uint result = AssocQueryString(0, association, extension, null, text, ref length);
            if (result != 0)
            {
                throw new InvalidOperationException("No association for " + extension + " (" + result + ").");
            }
            return text.ToString();
        }

        /// <summary>
        /// The executable of a shell open command as the registry keeps it, e.g.
        /// "C:\Program Files\app.exe" "%1" gives C:\Program Files\app.exe.
        /// </summary>
        public static string GetExecutablePathFromShellRegistryOpenPath(string openCommand)
        {
            return SplitCommandLine(openCommand)[0];
        }

        /// <summary>
        /// A command line split into its program (quoted or up to the first space) and the rest.
        /// </summary>
        public static string[] SplitCommandLine(string commandLine)
        {
            string line = commandLine.Trim();
            int end = line.StartsWith("\"") ? line.IndexOf('"', 1) : line.IndexOf(' ');
            if (end < 0)
            {
                return new[] { line.Trim('"'), string.Empty };
            }
            return new[] { line.Substring(0, end + 1).Trim('"', ' '), line.Substring(end + 1).Trim() };
        }

        /// <summary>
        /// Whether the path is the Windows folder or inside it.
        /// </summary>
        public static bool CheckIfPathIsInWindowsInstallFolder(string path)
        {
            return IsInsideFolder(path, Environment.GetFolderPath(Environment.SpecialFolder.Windows));
        }

        /// <summary>
        /// Whether the path is inside a folder that the system protects for its users (the
        /// program folders, the Windows folder), where a service account needs the right to
        /// read.
        /// </summary>
        public static bool CheckIfPathIsInsideSystemOrSpecialFolder(string path)
        {
            return new[] { Environment.SpecialFolder.Windows, Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 }
                .Any(f => IsInsideFolder(path, Environment.GetFolderPath(f)));
        }

        private static bool IsInsideFolder(string path, string folder)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(folder))
            {
                return false;
            }
            string full = path.TrimEnd('\\', '/') + "\\";
            return full.StartsWith(folder.TrimEnd('\\', '/') + "\\", StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// The version a template states in its comment header ("# template version: 3", with
        /// # or ;); -1 when it states none.
        /// </summary>
        public static int GetTemplateVersionNumberFromString(string text)
        {
            var match = System.Text.RegularExpressions.Regex.Match(text ?? string.Empty, @"^\s*[#;]+.*?template\s+version\s*[:=]?\s*(\d+)",
                System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return match.Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : -1;
        }
    }
}
