// Stand-in for the Dropbox.Api client library, which no registry here serves. Only the members the
// suite calls. The account's files live in a local folder: $DROPBOX_STANDIN_ROOT/files (default
// <temp>/dropbox-standin/files); its quota is $DROPBOX_STANDIN_QUOTA bytes (default 2 GiB). An
// entry's id stays with it when it is moved (<root>/ids).
// Sign-in is a plain stand-in: the authorize page approves at once and sends the browser on to
// the redirect address with a code; a code gives an access token, which every call checks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Dropbox.Api.Files;
using Dropbox.Api.Users;

namespace Dropbox.Api
{
    public class DropboxException : Exception
    {
        public DropboxException(string message) : base(message) { }
    }

    public class AuthException : DropboxException
    {
        public AuthException(string message) : base(message) { }
    }

    public enum OAuthResponseType { Code }

    public class OAuth2Response
    {
        public string AccessToken { get; internal set; }
    }

    public static class DropboxOAuth2Helper
    {
        /// <summary>
        /// The stand-in's authorize page approves at once: the address given back is the redirect
        /// address with a new code, and it is also requested once, as the user's browser would.
        /// </summary>
        public static Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, string redirectUri, string state)
        {
            if (string.IsNullOrEmpty(clientId)) throw new ArgumentNullException(nameof(clientId));
            string code = Account.Issue("code");
            var uri = new Uri(redirectUri + (redirectUri.Contains("?") ? "&" : "?") + "code=" + code + "&state=" + Uri.EscapeDataString(state ?? ""));
            // Dropbox.Api only builds the authorize address on dropbox.com and sends no request.
            // This stub returns the redirect address with a code and requests it itself.
            Task.Run(async () =>
            {
                await Task.Delay(300);
                try { using (var http = new HttpClient()) await http.GetAsync(uri); } catch { }
            });
            return uri;
        }

        /// <summary>
        /// appKey, appSecret and redirectUri are ignored here. Dropbox.Api sends them with the code
        /// to the Dropbox token endpoint.
        /// </summary>
        public static Task<OAuth2Response> ProcessCodeFlowAsync(string code, string appKey, string appSecret, string redirectUri)
        {
            if (!Account.Take("code", code)) throw new DropboxException("invalid_grant");
            return Task.FromResult(new OAuth2Response { AccessToken = Account.Issue("token") });
        }
    }

    public class DropboxClient : IDisposable
    {
        internal readonly string Token;

        public DropboxClient(string oauth2AccessToken)
        {
            Token = oauth2AccessToken;
            Files = new FilesUserRoutes(this);
            Users = new UsersUserRoutes(this);
            Auth = new AuthUserRoutes(this);
        }

        public FilesUserRoutes Files { get; }
        public UsersUserRoutes Users { get; }
        public AuthUserRoutes Auth { get; }

        internal void Check()
        {
            if (!Account.Has("token", Token)) throw new AuthException("invalid_access_token");
        }

        /// <summary>
        /// Does nothing in this stub; the real DropboxClient disposes its HTTP client.
        /// </summary>
        public void Dispose() { }
    }

    public class AuthUserRoutes
    {
        private readonly DropboxClient client;
        internal AuthUserRoutes(DropboxClient client) { this.client = client; }

        public Task TokenRevokeAsync()
        {
            client.Check();
            Account.Take("token", client.Token);
            return Task.CompletedTask;
        }
    }

    /// <summary>The local folder that holds the stand-in account.</summary>
    internal static class Account
    {
        private static readonly object Lock = new object();

        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("DROPBOX_STANDIN_ROOT");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "dropbox-standin");
                Directory.CreateDirectory(Path.Combine(root, "files"));
                return root;
            }
        }

        public static string FilesRoot => Path.Combine(Root, "files");
        public static string Uid => Environment.UserName;

        public static ulong Quota
        {
            get
            {
                ulong quota;
                return ulong.TryParse(Environment.GetEnvironmentVariable("DROPBOX_STANDIN_QUOTA"), out quota) ? quota : 2UL * 1024 * 1024 * 1024;
            }
        }

        // Codes and tokens are kept one a line in <root>/<kind>s.
        public static string Issue(string kind)
        {
            string value = Guid.NewGuid().ToString("N");
            lock (Lock) File.AppendAllLines(Path.Combine(Root, kind + "s"), new[] { value });
            return value;
        }

        public static bool Has(string kind, string value)
        {
            string file = Path.Combine(Root, kind + "s");
            lock (Lock) return !string.IsNullOrEmpty(value) && File.Exists(file) && File.ReadAllLines(file).Contains(value);
        }

        public static bool Take(string kind, string value)
        {
            lock (Lock)
            {
                if (!Has(kind, value)) return false;
                string file = Path.Combine(Root, kind + "s");
                File.WriteAllLines(file, File.ReadAllLines(file).Where(l => l != value));
                return true;
            }
        }

        /// <summary>"" or "/a/b" to the local path; other forms are a malformed path.</summary>
        public static string Local(string path)
        {
            path = path ?? "";
            if (path != "" && !path.StartsWith("/") || path.EndsWith("/") || path.Split('/').Any(s => s == ".." || s == "."))
                throw new DropboxException("path/malformed_path/ '" + path + "'");
            return path == "" ? FilesRoot : Path.Combine(FilesRoot, path.Substring(1).Replace('/', Path.DirectorySeparatorChar));
        }

        public static string Remote(string local)
        {
            string rel = local.Substring(FilesRoot.Length).Replace(Path.DirectorySeparatorChar, '/');
            return rel.StartsWith("/") ? rel : "/" + rel;
        }

        public static Metadata Meta(string local)
        {
            string remote = Remote(local);
            if (Directory.Exists(local))
                return new FolderMetadata { Name = Path.GetFileName(local), PathDisplay = remote };
            if (!File.Exists(local)) throw new DropboxException("path/not_found/ '" + remote + "'");
            var info = new FileInfo(local);
            return new FileMetadata
            {
                Name = info.Name, PathDisplay = remote, Id = IdOf(remote), Size = (ulong)info.Length,
                Rev = info.LastWriteTimeUtc.Ticks.ToString("x"), ContentHash = ContentHash(local)
            };
        }

        /// <summary>
        /// An entry's id stays with it across moves, as Dropbox's does: <root>/ids holds "id path" lines.
        /// </summary>
        public static string IdOf(string remote)
        {
            string file = Path.Combine(Root, "ids"), key = remote.ToLowerInvariant();
            lock (Lock)
            {
                string line = File.Exists(file) ? File.ReadAllLines(file).FirstOrDefault(l => l.Substring(l.IndexOf(' ') + 1) == key) : null;
                if (line != null) return line.Substring(0, line.IndexOf(' '));
                string id = "id:" + Guid.NewGuid().ToString("N").Substring(0, 22);
                File.AppendAllLines(file, new[] { id + " " + key });
                return id;
            }
        }

        /// <summary>The ids under a moved path follow it; those under a deleted one (to null) go.</summary>
        public static void Relocate(string from, string to)
        {
            string file = Path.Combine(Root, "ids");
            from = from.ToLowerInvariant();
            lock (Lock)
            {
                if (!File.Exists(file)) return;
                var lines = new List<string>();
                foreach (string l in File.ReadAllLines(file))
                {
                    string path = l.Substring(l.IndexOf(' ') + 1);
                    if (path != from && !path.StartsWith(from + "/")) lines.Add(l);
                    else if (to != null) lines.Add(l.Substring(0, l.IndexOf(' ') + 1) + to.ToLowerInvariant() + path.Substring(from.Length));
                }
                File.WriteAllLines(file, lines);
            }
        }

        /// <summary>SHA-256 of the SHA-256 digests of each 4 MiB block, in lower-case hex.</summary>
        public static string ContentHash(string local)
        {
            using (var stream = File.OpenRead(local))
            using (var sha = SHA256.Create())
            {
                var digests = new MemoryStream();
                var block = new byte[4 * 1024 * 1024];
                int read;
                while ((read = ReadBlock(stream, block)) > 0)
                {
                    var d = SHA256.Create().ComputeHash(block, 0, read);
                    digests.Write(d, 0, d.Length);
                }
                return string.Concat(sha.ComputeHash(digests.ToArray()).Select(b => b.ToString("x2")));
            }
        }

        private static int ReadBlock(Stream stream, byte[] block)
        {
            int total = 0, n;
            while (total < block.Length && (n = stream.Read(block, total, block.Length - total)) > 0) total += n;
            return total;
        }

        public static ulong Used()
        {
            return (ulong)new DirectoryInfo(FilesRoot).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }
    }
}

namespace Dropbox.Api.Files
{
    public abstract class Metadata
    {
        public string Name { get; internal set; }
        public string PathDisplay { get; internal set; }
        public bool IsFile => this is FileMetadata;
        public bool IsFolder => this is FolderMetadata;
        public FileMetadata AsFile => this as FileMetadata;
    }

    public class FileMetadata : Metadata
    {
        public string Id { get; internal set; }
        public string Rev { get; internal set; }
        public ulong Size { get; internal set; }
        public string ContentHash { get; internal set; }
    }

    public class FolderMetadata : Metadata
    {
    }

    public class ListFolderResult
    {
        public IList<Metadata> Entries { get; internal set; }
    }

    public class CreateFolderResult { }
    public class DeleteResult { }
    public class RelocationResult { }
    public class UploadSessionStartResult { public string SessionId { get; internal set; } }

    public class UploadSessionCursor
    {
        public UploadSessionCursor(string sessionId, ulong offset) { SessionId = sessionId; Offset = offset; }
        public string SessionId { get; }
        public ulong Offset { get; }
    }

    public enum WriteMode { Overwrite }

    public class CommitInfo
    {
        public CommitInfo(string path, WriteMode mode) { Path = path; }
        public string Path { get; }
    }

    public interface IDownloadResponse<T> : IDisposable
    {
        T Response { get; }
        Task<Stream> GetContentAsStreamAsync();
    }

    internal class DownloadResponse : IDownloadResponse<FileMetadata>
    {
        private Stream stream;
        public DownloadResponse(FileMetadata meta, string local) { Response = meta; stream = File.OpenRead(local); }
        public FileMetadata Response { get; }
        public Task<Stream> GetContentAsStreamAsync() => Task.FromResult(stream);
        public void Dispose() { stream?.Dispose(); stream = null; }
    }

    public class FilesUserRoutes
    {
        private readonly DropboxClient client;
        internal FilesUserRoutes(DropboxClient client) { this.client = client; }

        /// <summary>
        /// Dropbox.Api returns entries in pages with a cursor and HasMore. This stub returns every
        /// entry in one result.
        /// </summary>
        public Task<ListFolderResult> ListFolderAsync(string path, bool recursive = false)
        {
            client.Check();
            string local = Account.Local(path);
            if (!Directory.Exists(local)) throw new DropboxException("path/not_found/ '" + path + "'");
            var entries = Directory.EnumerateFileSystemEntries(local, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Where(e => !Path.GetFileName(e).StartsWith(".upload-")).OrderBy(e => e).Select(Account.Meta).ToList();
            return Task.FromResult(new ListFolderResult { Entries = entries });
        }

        public Task<Metadata> GetMetadataAsync(string path)
        {
            client.Check();
            if (path == "") throw new DropboxException("path/malformed_path/ the root folder has no metadata");
            return Task.FromResult(Account.Meta(Account.Local(path)));
        }

        public Task<CreateFolderResult> CreateFolderV2Async(string path)
        {
            client.Check();
            string local = Account.Local(path);
            if (path == "" || Directory.Exists(local) || File.Exists(local)) throw new DropboxException("path/conflict/ '" + path + "'");
            Directory.CreateDirectory(local);
            return Task.FromResult(new CreateFolderResult());
        }

        public Task<DeleteResult> DeleteV2Async(string path)
        {
            client.Check();
            string local = Account.Local(path);
            var meta = Account.Meta(local);
            if (path == "") throw new DropboxException("path/malformed_path/ the root folder cannot be deleted");
            if (meta.IsFolder) Directory.Delete(local, true); else File.Delete(local);
            Account.Relocate(meta.PathDisplay, null);
            return Task.FromResult(new DeleteResult());
        }

        public Task<RelocationResult> MoveV2Async(string fromPath, string toPath)
        {
            client.Check();
            string from = Account.Local(fromPath), to = Account.Local(toPath);
            var meta = Account.Meta(from);
            if (Directory.Exists(to) || File.Exists(to)) throw new DropboxException("to/conflict/ '" + toPath + "'");
            if (!Directory.Exists(Path.GetDirectoryName(to))) throw new DropboxException("to/not_found/ '" + toPath + "'");
            if (meta.IsFolder) Directory.Move(from, to); else File.Move(from, to);
            Account.Relocate(meta.PathDisplay, Account.Remote(to));
            return Task.FromResult(new RelocationResult());
        }

        // An upload session collects its parts in <files>/.upload-<id> until it is finished.
        private static string SessionFile(string id) => Path.Combine(Account.FilesRoot, ".upload-" + id);

        public async Task<UploadSessionStartResult> UploadSessionStartAsync(Stream body)
        {
            client.Check();
            string id = Guid.NewGuid().ToString("N");
            using (var file = File.Create(SessionFile(id))) await body.CopyToAsync(file);
            return new UploadSessionStartResult { SessionId = id };
        }

        public async Task UploadSessionAppendV2Async(UploadSessionCursor cursor, Stream body)
        {
            client.Check();
            string file = SessionFile(cursor.SessionId);
            if (!File.Exists(file)) throw new DropboxException("lookup_failed/not_found/");
            if ((ulong)new FileInfo(file).Length != cursor.Offset) throw new DropboxException("lookup_failed/incorrect_offset/");
            using (var stream = new FileStream(file, FileMode.Append)) await body.CopyToAsync(stream);
        }

        public async Task<FileMetadata> UploadSessionFinishAsync(UploadSessionCursor cursor, CommitInfo commit, Stream body)
        {
            await UploadSessionAppendV2Async(cursor, body);
            string file = SessionFile(cursor.SessionId), target = Account.Local(commit.Path);
            if (Account.Used() > Account.Quota) { File.Delete(file); throw new DropboxException("path/insufficient_space/"); }
            if (Directory.Exists(target)) { File.Delete(file); throw new DropboxException("path/conflict/folder/ '" + commit.Path + "'"); }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (File.Exists(target)) File.Delete(target);
            File.Move(file, target);
            return (FileMetadata)Account.Meta(target);
        }

        public Task<IDownloadResponse<FileMetadata>> DownloadAsync(string path)
        {
            client.Check();
            string local = Account.Local(path);
            var meta = Account.Meta(local);
            if (!meta.IsFile) throw new DropboxException("path/not_file/ '" + path + "'");
            return Task.FromResult<IDownloadResponse<FileMetadata>>(new DownloadResponse(meta.AsFile, local));
        }
    }
}

namespace Dropbox.Api.Users
{
    public class Name { public string DisplayName { get; internal set; } }

    public class FullAccount
    {
        public Name Name { get; internal set; }
        public string Email { get; internal set; }
    }

    public class IndividualSpaceAllocation { public ulong Allocated { get; internal set; } }

    public class SpaceAllocation
    {
        public bool IsIndividual => AsIndividual != null;
        public IndividualSpaceAllocation AsIndividual { get; internal set; }
    }

    public class SpaceUsage
    {
        public ulong Used { get; internal set; }
        public SpaceAllocation Allocation { get; internal set; }
    }

    public class UsersUserRoutes
    {
        private readonly DropboxClient client;
        internal UsersUserRoutes(DropboxClient client) { this.client = client; }

        public Task<FullAccount> GetCurrentAccountAsync()
        {
            client.Check();
            return Task.FromResult(new FullAccount { Name = new Name { DisplayName = Account.Uid }, Email = Account.Uid + "@localhost" });
        }

        public Task<SpaceUsage> GetSpaceUsageAsync()
        {
            client.Check();
            return Task.FromResult(new SpaceUsage { Used = Account.Used(), Allocation = new SpaceAllocation { AsIndividual = new IndividualSpaceAllocation { Allocated = Account.Quota } } });
        }
    }
}
