// Stand-in for the few Microsoft.Graph types the cloud library uses (the served Graph packages do
// not restore with their dependencies here). The signed-in user's drive lives in a local folder:
// $ONEDRIVE_STANDIN_ROOT (default <temp>/onedrive-standin). Every request is first handed to the
// IAuthenticationProvider, as Graph does; one that comes back without an Authorization header is
// refused with 401. Tokens are not checked further: Microsoft's sign-in cannot be had here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class ServiceException : Exception
    {
        public ServiceException(HttpStatusCode statusCode, string message) : base(message) { StatusCode = statusCode; }
        public HttpStatusCode StatusCode { get; }
    }

    public class Hashes
    {
        public string Sha1Hash { get; set; }
        public string Crc32Hash { get; set; }
        public string Sha256Hash { get; set; }
        public string QuickXorHash { get; set; }
    }

    public class File
    {
        public Hashes Hashes { get; set; }
    }

    public class Folder
    {
    }

    public class DriveItem
    {
        public string Name { get; set; }
        public long? Size { get; set; }
        public Folder Folder { get; set; }
        public File File { get; set; }
    }

    public class Quota
    {
        public long? Used { get; set; }
        public long? Total { get; set; }
    }

    public class Drive
    {
        public Quota Quota { get; set; }
    }

    public class User
    {
        public string DisplayName { get; set; }
        public string Mail { get; set; }
        public string UserPrincipalName { get; set; }
    }

    public interface IDriveItemChildrenCollectionPage : IList<DriveItem> { }

    internal class DriveItemChildrenCollectionPage : List<DriveItem>, IDriveItemChildrenCollectionPage
    {
        public DriveItemChildrenCollectionPage(IEnumerable<DriveItem> items) : base(items) { }
    }

    public class GraphServiceClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            Me = new UserRequestBuilder(new Store(authenticationProvider));
        }

        public UserRequestBuilder Me { get; }
    }

    /// <summary>The local folder behind the drive, and the authentication every request passes.</summary>
    internal class Store
    {
        private readonly IAuthenticationProvider auth;
        public Store(IAuthenticationProvider auth) { this.auth = auth; }

        public string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("ONEDRIVE_STANDIN_ROOT");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "onedrive-standin");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public static long Quota => long.TryParse(Environment.GetEnvironmentVariable("ONEDRIVE_STANDIN_QUOTA"), out long q) ? q : 5L * 1024 * 1024 * 1024;

        public async Task Authorize(HttpMethod method, string path)
        {
            var request = new HttpRequestMessage(method, "https://graph.microsoft.com/v1.0/me/drive/root:" + Uri.EscapeDataString(path));
            await auth.AuthenticateRequestAsync(request);
            if (request.Headers.Authorization == null) throw new ServiceException(HttpStatusCode.Unauthorized, "InvalidAuthenticationToken");
        }

        public string Local(string path)
        {
            if (path.Split('/').Any(s => s == ".." || s == ".")) throw new ServiceException(HttpStatusCode.BadRequest, "invalidRequest");
            return path == "" ? Root : Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
        }

        public DriveItem Item(string path)
        {
            string local = Local(path);
            var item = new DriveItem { Name = Path.GetFileName(local) };
            if (Directory.Exists(local))
            {
                item.Folder = new Folder();
                item.Size = new DirectoryInfo(local).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            }
            else if (System.IO.File.Exists(local))
            {
                byte[] data = System.IO.File.ReadAllBytes(local);
                item.Size = data.Length;
                item.File = new File { Hashes = new Hashes { Sha1Hash = Convert.ToHexString(SHA1.HashData(data)), Sha256Hash = Convert.ToHexString(SHA256.HashData(data)) } };
            }
            else throw new ServiceException(HttpStatusCode.NotFound, "itemNotFound: " + path);
            return item;
        }
    }

    public class UserRequestBuilder
    {
        private readonly Store store;
        internal UserRequestBuilder(Store store) { this.store = store; }
        public DriveRequestBuilder Drive => new DriveRequestBuilder(store);
        public UserRequest Request() => new UserRequest(store);
    }

    public class UserRequest
    {
        private readonly Store store;
        internal UserRequest(Store store) { this.store = store; }

        public async Task<User> GetAsync()
        {
            await store.Authorize(HttpMethod.Get, "");
            return new User { DisplayName = Environment.UserName, Mail = Environment.UserName + "@localhost", UserPrincipalName = Environment.UserName + "@localhost" };
        }
    }

    public class DriveRequestBuilder
    {
        private readonly Store store;
        internal DriveRequestBuilder(Store store) { this.store = store; }
        public DriveItemRequestBuilder Root => new DriveItemRequestBuilder(store, "");
        public DriveRequest Request() => new DriveRequest(store);
    }

    public class DriveRequest
    {
        private readonly Store store;
        internal DriveRequest(Store store) { this.store = store; }

        public async Task<Drive> GetAsync()
        {
            await store.Authorize(HttpMethod.Get, "");
            long used = new DirectoryInfo(store.Root).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            return new Drive { Quota = new Quota { Used = used, Total = Store.Quota } };
        }
    }

    public class DriveItemRequestBuilder
    {
        private readonly Store store;
        private readonly string path;
        internal DriveItemRequestBuilder(Store store, string path) { this.store = store; this.path = path; }

        public DriveItemRequestBuilder ItemWithPath(string path)
        {
            string joined = (this.path + "/" + path).Trim('/');
            return new DriveItemRequestBuilder(store, joined);
        }

        public DriveItemChildrenCollectionRequestBuilder Children => new DriveItemChildrenCollectionRequestBuilder(store, path);
        public DriveItemContentRequestBuilder Content => new DriveItemContentRequestBuilder(store, path);
        public DriveItemRequest Request() => new DriveItemRequest(store, path);
    }

    public class DriveItemRequest
    {
        private readonly Store store;
        private readonly string path;
        internal DriveItemRequest(Store store, string path) { this.store = store; this.path = path; }

        public async Task<DriveItem> GetAsync()
        {
            await store.Authorize(HttpMethod.Get, path);
            return store.Item(path);
        }

        public async Task DeleteAsync()
        {
            await store.Authorize(HttpMethod.Delete, path);
            var item = store.Item(path);
            if (path == "") throw new ServiceException(HttpStatusCode.BadRequest, "invalidRequest: the root cannot be deleted");
            // Deletion is permanent in this stub. Graph moves a deleted drive item to the recycle
            // bin.
            if (item.Folder != null) Directory.Delete(store.Local(path), true);
            else System.IO.File.Delete(store.Local(path));
        }

        /// <summary>Only a new Name is applied (a rename in the same folder).</summary>
        public async Task<DriveItem> UpdateAsync(DriveItem driveItem)
        {
            await store.Authorize(HttpMethod.Patch, path);
            var item = store.Item(path);
            if (string.IsNullOrEmpty(driveItem.Name) || driveItem.Name.Contains("/")) throw new ServiceException(HttpStatusCode.BadRequest, "invalidRequest: name");
            string target = (path.Contains("/") ? path.Substring(0, path.LastIndexOf('/') + 1) : "") + driveItem.Name;
            string from = store.Local(path), to = store.Local(target);
            if (Directory.Exists(to) || System.IO.File.Exists(to)) throw new ServiceException(HttpStatusCode.Conflict, "nameAlreadyExists");
            if (item.Folder != null) Directory.Move(from, to); else System.IO.File.Move(from, to);
            return store.Item(target);
        }
    }

    public class DriveItemChildrenCollectionRequestBuilder
    {
        private readonly Store store;
        private readonly string path;
        internal DriveItemChildrenCollectionRequestBuilder(Store store, string path) { this.store = store; this.path = path; }
        public DriveItemChildrenCollectionRequest Request() => new DriveItemChildrenCollectionRequest(store, path);
    }

    public class DriveItemChildrenCollectionRequest
    {
        private readonly Store store;
        private readonly string path;
        internal DriveItemChildrenCollectionRequest(Store store, string path) { this.store = store; this.path = path; }

        public async Task<IDriveItemChildrenCollectionPage> GetAsync()
        {
            await store.Authorize(HttpMethod.Get, path);
            if (store.Item(path).Folder == null) throw new ServiceException(HttpStatusCode.BadRequest, "notAFolder: " + path);
            var names = Directory.EnumerateFileSystemEntries(store.Local(path)).Select(Path.GetFileName).OrderBy(n => n);
            // All children come back in one page, sorted by name. Graph splits large folders into
            // pages with a next-page request, which this stub lacks.
            return new DriveItemChildrenCollectionPage(names.Select(n => store.Item((path + "/" + n).Trim('/'))));
        }

        /// <summary>Creates a folder item; the parent must exist.</summary>
        public async Task<DriveItem> AddAsync(DriveItem driveItem)
        {
            await store.Authorize(HttpMethod.Post, path);
            if (store.Item(path).Folder == null || driveItem.Folder == null) throw new ServiceException(HttpStatusCode.BadRequest, "invalidRequest");
            string child = (path + "/" + driveItem.Name).Trim('/');
            if (Directory.Exists(store.Local(child)) || System.IO.File.Exists(store.Local(child))) throw new ServiceException(HttpStatusCode.Conflict, "nameAlreadyExists");
            Directory.CreateDirectory(store.Local(child));
            return store.Item(child);
        }
    }

    public class DriveItemContentRequestBuilder
    {
        private readonly Store store;
        private readonly string path;
        internal DriveItemContentRequestBuilder(Store store, string path) { this.store = store; this.path = path; }
        public DriveItemContentRequest Request() => new DriveItemContentRequest(store, path);
    }

    public class DriveItemContentRequest
    {
        private readonly Store store;
        private readonly string path;
        internal DriveItemContentRequest(Store store, string path) { this.store = store; this.path = path; }

        public async Task<Stream> GetAsync()
        {
            await store.Authorize(HttpMethod.Get, path);
            if (store.Item(path).File == null) throw new ServiceException(HttpStatusCode.BadRequest, "notAFile: " + path);
            return System.IO.File.OpenRead(store.Local(path));
        }

        /// <summary>Writes the file (replacing one of that name); its folder must exist.</summary>
        public async Task<T> PutAsync<T>(Stream content) where T : DriveItem
        {
            await store.Authorize(HttpMethod.Put, path);
            string local = store.Local(path);
            if (!Directory.Exists(Path.GetDirectoryName(local)) || Directory.Exists(local)) throw new ServiceException(HttpStatusCode.Conflict, "invalidRequest: " + path);
            using (var file = System.IO.File.Create(local)) await content.CopyToAsync(file);
            return (T)store.Item(path);
        }
    }
}
