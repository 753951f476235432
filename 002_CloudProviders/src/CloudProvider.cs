/*
 * Models remote items and metadata, sorts path strings into Windows-style local paths and
 * slash-separated remote paths, converts between the two forms, and defines the exception types
 * for auth, upload, download, cancel and storage failures. CloudPath keeps a raw string and works
 * out its Type again every time that string is set, using private copies of the path helpers that
 * CloudProviderExtensions also offers as string extensions. Remote paths are normalised by
 * FormatRemotePath to one leading slash and no trailing slash, and the filename, directory and
 * conversion helpers all pass through it. GlobalCloudConfig is process-wide static state that
 * clamps chunk sizes to a minimum.
 */
using CloudProviders.Interfaces;
using CloudProviders.OneDrive;
using CloudProviders.Dropbox;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace CloudProviders
{
    using CloudProviders = CloudProvider;

    /// <summary>
    /// Entry type returned by the provider listing calls; Size is nullable so an item can be
    /// reported without a known length.
    /// </summary>
    public class CloudItem
    {
        public string Path { get; set; }
        public ulong? Size { get; set; }
        public bool IsFile { get; set; }
        public string FileHash { get; set; }
    }

    public struct CloudMeta
    {
        public string ID { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }
        public string Hash { get; set; }
        public ulong? Size { get; set; }
    }

    /// <summary>
    /// Wraps a path string and tracks whether it looks local or remote; Type has a private setter
    /// and is recalculated whenever RawPath is assigned.
    /// </summary>
    public class CloudPath
    {
        private string rawPath = "";

        /// <summary>
        /// The type argument is stored first, but the RawPath setter then runs ValidateType. It
        /// survives only for a non-blank path that is neither detected as local nor remote, such as
        /// a nonexistent relative "docs\\a.txt". A blank path always ends up Unknown.
        /// </summary>
        public CloudPath(string path = null, PathType type = PathType.Unknown)
        {
            Type = type;
            RawPath = path ?? "";
        }

        public PathType Type { get; private set; }

        public string RawPath {
            get { return rawPath; }

            set
            {
                // Null is turned into an empty string so rawPath is never null, which the helpers
                // rely on because they call string methods on it.
                rawPath = value ?? "";
                ValidateType();
            }
        }

        /// <summary>
        /// The checks run in order. An existing file or folder, or any drive-rooted path matching
        /// the regex (for example "C:\\Temp\\x", even if it is absent), counts as Local. Otherwise
        /// IsRemotePath decides, so "music/a.mp3" becomes Remote. If neither test matches, the
        /// previous Type is kept.
        /// </summary>
        private PathType ValidateType(string input = null)
        {
            input = input ?? rawPath;
            if (!string.IsNullOrWhiteSpace(input))
                if (Directory.Exists(input) || File.Exists(input) || Regex.IsMatch(input, @"^[a-zA-Z]:\\(((?![<>:""/\\|?*]).)*[^ ]\\)*((?![<>:""/\\|?*]).)*[^ ]\\?$"))
                    Type = PathType.Local;
                else if (IsRemotePath(input))
                    Type = PathType.Remote;
                else {}
            else Type = PathType.Unknown;

            return Type;
        }

        /// <summary>
        /// After normalisation every non-empty path starts with "/", so the split yields at least
        /// two parts. For example, "music/a.mp3/" becomes "/music/a.mp3", splits into ["", "music",
        /// "a.mp3"] and returns "a.mp3". The root "/" normalises to "" and returns "".
        /// </summary>
        private string GetRemoteFilename(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            path = FormatRemotePath(path);
            string[] array = path.Split('/');
            if (array.Length >= 2)
            {
                string result = array[^1];
                return result;
            }

            return path;
        }

        private string GetLastRemoteFolder(string path)
        {
            return GetRemoteFilename(path);
        }

        private string GetLeadingRemoteDirectories(string path)
        {
            return GetDirectoryFromRemoteFilepath(path);
        }

        /// <summary>
        /// Empty input counts as remote, meaning the root. A drive prefix such as "C:" or any
        /// backslash makes a path local, so "a\\b" is false and "a/b" is true.
        /// </summary>
        private bool IsRemotePath(string path)
        {
            path = path ?? "";
            if (string.IsNullOrEmpty(path))
                return true;
            if (Regex.Match(path, @"^[a-zA-Z]:").Success || path.Contains("\\"))
                return false;
            if (path.StartsWith("\\")) return false;
            return true;
        }

        /// <summary>
        /// Lowercases everything, removes every occurrence of root (compared case-insensitively),
        /// strips a drive prefix and turns backslashes into slashes. For example,
        /// "C:\\Data\\Music\\A.mp3" with root "C:\\Data" becomes "/music/a.mp3", so the original
        /// letter case is lost.
        /// </summary>
        private string LocalToRemote(string path, string root = "")
        {
            path = path.ToLower();
            if (root != "") path = path.Replace(root.ToLower(), "");

            path = Regex.Replace(path, @"^[a-zA-Z]:", "");
            path = path.Replace("\\", "/");
            path = path.ToLower();
            path = FormatRemotePath(path);
            return path;
        }

        /// <summary>
        /// Root is prepended with no separator added, so it must end with a backslash. For example,
        /// "music/a.mp3" becomes "C:\\music\\a.mp3", and an empty path becomes "C:\\".
        /// </summary>
        private string RemoteToLocal(string path, string root = @"C:\")
        {
            if (string.IsNullOrEmpty(path)) path = "/";
            path = FormatRemotePath(path);
            if (path.StartsWith("/")) path = path.Substring(1, path.Length - 1);
            path = path.Replace("/", "\\");
            path = root + path;
            return path;
        }

        /// <summary>
        /// Returns "" for an empty or all-slash path, otherwise adds one leading slash if absent
        /// and removes one trailing slash, e.g. "music/" becomes "/music".
        /// </summary>
        private string FormatRemotePath(string path)
        {
            if (path.Replace("/", "") == "") 
                return "";
            if (!path.StartsWith("/")) path = "/" + path;
            if (path.EndsWith("/")) path = path.Substring(0, path.Length - 1);

            return path;
        }

        /// <summary>
        /// Drops the last segment: "/music/a.mp3" gives "/music", while a root-level "/a.mp3"
        /// splits into ["", "a.mp3"] and gives "", meaning the root.
        /// </summary>
        private string GetDirectoryFromRemoteFilepath(string remoteFile)
        {
            remoteFile = FormatRemotePath(remoteFile);
            string[] array = remoteFile.Split('/');
            if (array.Length >= 2)
                remoteFile = string.Join("/", array, 0, array.Length - 1);
            else
                remoteFile = array[0];

            remoteFile = FormatRemotePath(remoteFile);
            return remoteFile;
        }

        /// <summary>
        /// Returns a converted string without changing rawPath. A Remote target always returns
        /// early, either converted from a local path or just normalised. A Local target returns
        /// early only for remote-looking input.
        /// </summary>
        public string TranslateTo(PathType newType)
        {
            if (newType == PathType.Unknown) return rawPath;
            switch (newType)
            {
                case PathType.Local:
                    if (IsRemotePath(rawPath))
                        return RemoteToLocal(rawPath);
                    break;
                case PathType.Remote:
                    if (!IsRemotePath(rawPath))
                        return LocalToRemote(rawPath);
                    else return FormatRemotePath(rawPath);
            }
            // Reached only when Local is requested for a path that is already local. ValidateType
            // runs right after and may replace the type just set.
            Type = newType;
            ValidateType();
            return rawPath;
        }

        /// <summary>
        /// Picks the filename rule by the detected Type: the .NET path rules for Local, the last
        /// slash segment for Remote, and "" for Unknown.
        /// </summary>
        public string GetFilename()
        {
            switch(Type) 
            {
                case PathType.Local:
                    return Path.GetFileName(RawPath);
                case PathType.Remote:
                    return GetRemoteFilename(RawPath);
            }

            return "";
        }
    }

    /// <summary>
    /// Each failure kind has its own exception type so callers can catch them separately; each
    /// carries only a message.
    /// </summary>
    public class CloudAuthException : Exception
    {
        public CloudAuthException(string message) : base(message) { }
    }

    public class CloudUploadException : Exception
    {
        public CloudUploadException(string message) : base(message) { }
    }

    public class CloudDownloadException : Exception
    {
        public CloudDownloadException(string message) : base(message) { }
    }

    public class CloudCancelException : Exception
    {
        public CloudCancelException(string message) : base(message) { }
    }

    public class CloudStorageException : Exception
    {
        public CloudStorageException(string message) : base(message) { }
    }

    /// <summary>
    /// Public string-extension versions of CloudPath's private path helpers, with the same
    /// behaviour; the zip extensions use GetRemoteFilename and GetLeadingRemoteDirectories.
    /// </summary>
    public static class CloudProviderExtensions
    {
        /// <summary>
        /// The index is the number of times the value was divided by 1024.
        /// </summary>
        static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB"};

        /// <summary>
        /// Divides by 1024 while the rounded value is at least 1000, so the number shown stays
        /// under 1000 of its unit. For example, 1,500,000 gives 1464.84, then 1.43, printed as
        /// "1.43 MB" with culture-specific group separators.
        /// </summary>
        public static string FormatToSize(this long value, int decimalPlaces = 2) 
        {
            if (value < 0) { return "-" + FormatToSize(-value, decimalPlaces); }
            int i = 0;
            decimal num = (decimal)value;

            // Rounding before the comparison means 999.996 counts as 1000.00 at two places and is
            // divided once more, rather than printing as "1,000.00".
            while (Math.Round(num, decimalPlaces) >= 1000)
            {
                num /= 1024;
                i++;
            }
            return string.Format("{0:n" + decimalPlaces + "} {1}", num, SizeSuffixes[i]);
        }

        public static string GetRemoteFilename(this string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            path = FormatRemotePath(path);
            string[] array = path.Split('/');
            if (array.Length >= 2)
            {
                string result = array[^1];
                return result;
            }

            return path;
        }

        public static string GetLastRemoteFolder(this string path)
        {
            return GetRemoteFilename(path);
        }

        /// <summary>
        /// Returns the parent folder of a remote path; ZippedUpload uses it as the upload target.
        /// </summary>
        public static string GetLeadingRemoteDirectories(this string path)
        {
            return GetDirectoryFromRemoteFilepath(path);
        }

        public static bool IsRemotePath(this string path)
        {
            path = path ?? "";
            if (string.IsNullOrEmpty(path))
                return true;
            if (Regex.Match(path, @"^[a-zA-Z]:").Success || path.Contains("\\"))
                return false;
            if (path.StartsWith("\\")) return false;
            return true;
        }

        public static string LocalToRemote(this string path, string root = "")
        {
            path = path.ToLower();
            if (root != "") path = path.Replace(root.ToLower(), "");

            path = Regex.Replace(path, @"^[a-zA-Z]:", "");
            path = path.Replace("\\", "/");
            path = path.ToLower();
            path = FormatRemotePath(path);
            return path;
        }

        public static string RemoteToLocal(this string path, string root = @"C:\")
        {
            if (string.IsNullOrEmpty(path)) path = "/";
            path = FormatRemotePath(path);
            if (path.StartsWith("/")) path = path.Substring(1, path.Length - 1);
            path = path.Replace("/", "\\");
            path = root + path;
            return path;
        }

        public static string FormatRemotePath(this string path)
        {
            if (path.Replace("/", "") == "") 
                return "";
            if (!path.StartsWith("/")) path = "/" + path;
            if (path.EndsWith("/")) path = path.Substring(0, path.Length - 1);

            return path;
        }

        public static string GetDirectoryFromRemoteFilepath(this string remoteFile)
        {
            remoteFile = FormatRemotePath(remoteFile);
            string[] array = remoteFile.Split('/');
            if (array.Length >= 2)
                remoteFile = string.Join("/", array, 0, array.Length - 1);
            else
                remoteFile = array[0];

            remoteFile = FormatRemotePath(remoteFile);
            return remoteFile;
        }
    }

    /// <summary>
    /// Takes its argument through the CloudProviders alias, so it accepts the same values as
    /// MAMPCloudProviderFactory. An unmatched value returns null, and the configuration is assigned
    /// only when an instance was created.
    /// </summary>
    public class CloudProviderFactory
    {
        public static IMAMPCloudProvider Create(CloudProviders provider, IMAMPCloudProviderConfig configuration = null)
        {
            IMAMPCloudProvider cloudProvider = null;
            switch (provider)
            {
                case CloudProviders.Dropbox:
                    cloudProvider = new DropboxProvider();
                    break;
                case CloudProviders.OneDrive:
                    cloudProvider = new OneDriveProvider();
                    break;

                default: break;
            }

            if (cloudProvider != null) cloudProvider.Config = configuration;

            return cloudProvider;
        }
    }

    public class CloudProviderInfo
    {
        public string DisplayName { get; set; }
        public string EMail { get; set; }
        public ulong? StorageUsed { get; set; }
        public ulong? StorageTotal { get; set; }

        /// <summary>
        /// Nullable storage values print as empty text when they have no value; sizes are raw byte
        /// counts, not passed through FormatToSize.
        /// </summary>
        public override string ToString()
        {
            string result = "[ --- Cloud Provider Info --- ]\n";
            result += "Display Name: " + DisplayName;
            result += "\n";
            result += "Email: " + EMail;
            result += "\n";
            result += "Used Storage: " + StorageUsed.ToString();
            result += "\n";
            result += "Total Storage: " + StorageTotal.ToString();
            result += "\n";

            return result;
        }
    }

    public static class GlobalCloudConfig
    {
        /// <summary>
        /// Both chunk sizes default to 327,680 bytes.
        /// </summary>
        private static int uploadChunkSize = 4096 * 80;
        private static int downloadChunkSize = 4096 * 80;

        public static string AppName { get; set; } = "MAMP";

        /// <summary>
        /// The setter clamps to at least 4096, so assigning 1000 stores 4096.
        /// </summary>
        public static int UploadChunkSize { get => uploadChunkSize; set => uploadChunkSize = Math.Max(value, 4096); }
        public static int DownloadChunkSize { get => downloadChunkSize; set => downloadChunkSize = Math.Max(value, 4096); }

        public static string CacheContainer { get; set; } = null;
    }

    internal static class Helpers
    {
        /// <summary>
        /// Encodes to UTF-8 bytes, converts them to UTF-16LE bytes and decodes those; null or
        /// whitespace-only input returns "".
        /// </summary>
        public static string Utf8ToUtf16(this string utf8string)
        {
            if (string.IsNullOrWhiteSpace(utf8string)) return "";
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(utf8string);
            byte[] utf16Bytes = Encoding.Convert(Encoding.UTF8, Encoding.Unicode, utf8Bytes);
            return Encoding.Unicode.GetString(utf16Bytes);
        }

        /// <summary>
        /// Splits on backslashes and keeps the first segment as it is, so a drive like "C:"
        /// survives even though ':' is an invalid filename character. Each invalid filename
        /// character in later segments becomes "_", e.g. "C:\\a?b\\c" becomes "C:\\a_b\\c".
        /// </summary>
        public static string FixPath(this string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return "";
            string[] parts = path.Split('\\');
            string fixed_path = "";
            for (int i = 0; i < parts.Length; i++)
            {
                if(i > 0) fixed_path += string.Join("_", parts[i].Split(Path.GetInvalidFileNameChars()));
                else fixed_path += parts[i];

                if (i != (parts.Length - 1)) fixed_path += "\\";
            }

            return fixed_path;
        }

        /// <summary>
        /// Removes repeated leading copies, e.g. "abab.x" with "ab" gives ".x". An empty trimString
        /// returns early because every string starts with "", which would otherwise loop forever.
        /// </summary>
        public static string TrimStart(this string target, string trimString)
        {
            if (string.IsNullOrEmpty(trimString)) return target;

            string result = target;
            while (result.StartsWith(trimString))
                result = result.Substring(trimString.Length);

            return result;
        }

        /// <summary>
        /// Removes repeated trailing copies, e.g. "a.zip.zip" with ".zip" gives "a"; an empty
        /// trimString returns early for the same reason as TrimStart.
        /// </summary>
        public static string TrimEnd(this string target, string trimString)
        {
            if (string.IsNullOrEmpty(trimString)) return target;

            string result = target;
            while (result.EndsWith(trimString))
                result = result.Substring(0, result.Length - trimString.Length);

            return result;
        }

        /// <summary>
        /// Produces the hash as 32 lowercase hex characters.
        /// </summary>
        public static string ToMD5(this byte[] data)
        {
            var hash = System.Security.Cryptography.MD5.Create().ComputeHash(data);
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The string is hashed as its UTF-8 bytes.
        /// </summary>
        public static string ToMD5(this string str)
        {
            var hash = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(str));
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }
    }
}
