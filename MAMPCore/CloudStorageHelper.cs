using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dropbox.Api;
using Dropbox.Api.Files;

namespace MAMPCore.Utility
{
    /// <summary>
    /// The app's Dropbox account: the access token kept in Constants.servicestokendropbox, the
    /// sign-in through the browser, transfers in upload-session chunks, and the encryption of a
    /// host's archive (".encryptedzip") with the user's cloud key.
    /// </summary>
    public static class CloudStorageHelper
    {
        public const string ExtensionNormal = ".zip";
        public const string ExtensionEncrypted = ".encryptedzip";
        private const int ChunkSize = 4 * 1024 * 1024;

        /// <summary>The Dropbox app's key, from the app's .config (DropboxAppKey).</summary>
        public static string AppKey = ConfigurationManager.AppSettings["DropboxAppKey"];

        /// <summary>The address the sign-in page sends the browser back to; the app listens on it.</summary>
        public static string RedirectUrl = "http://127.0.0.1:4442/";

        private static string accessToken;

        private static string TokenFile => Settings.Settings.GetBaseMampPath() + Constants.servicestokendropbox;

        public static string GetAccessToken()
        {
            if (accessToken == null && File.Exists(TokenFile))
            {
                accessToken = Conversions.basicconverttodecfile(File.ReadAllText(TokenFile));
            }
            return accessToken;
        }

        public static void SaveAccessToken(string token)
        {
            accessToken = token;
            FileManager.CheckAndCreateDirectory(TokenFile.Substring(0, TokenFile.LastIndexOf('\\') + 1));
            FileManager.SaveTextToFile(TokenFile, Conversions.basicconverttoencfile(token));
        }

        /// <summary>Forgets the token in memory; the caller deletes the token file.</summary>
        public static void ClearAccessToken()
        {
            accessToken = null;
        }

        /// <summary>
        /// Opens Dropbox's sign-in page in the browser and waits up to 3 minutes for it to send the
        /// browser back to RedirectUrl with a code, which buys the token; the token is stored. Null
        /// when no code came back.
        /// </summary>
        public static async Task<string> SignIn()
        {
            if (string.IsNullOrEmpty(AppKey))
            {
                throw new Exception("No Dropbox app key is set (DropboxAppKey in the app's .config).");
            }

            string state = Guid.NewGuid().ToString("N");
            string code = null;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(RedirectUrl);
                listener.Start();
                Uri authorizeUri = DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Code, AppKey, RedirectUrl, state);
                try { Process.Start(authorizeUri.ToString()); }
                catch (Exception) { }

                var contextTask = listener.GetContextAsync();
                if (await Task.WhenAny(contextTask, Task.Delay(TimeSpan.FromMinutes(3))) != contextTask)
                {
                    return null;
                }
                HttpListenerContext context = contextTask.Result;
                if (context.Request.QueryString["state"] == state)
                {
                    code = context.Request.QueryString["code"];
                }
                byte[] page = Encoding.UTF8.GetBytes("<html><h1>You may close this window now.</h1></html>");
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.OutputStream.Close();
            }

            if (string.IsNullOrEmpty(code))
            {
                return null;
            }
            OAuth2Response response = await DropboxOAuth2Helper.ProcessCodeFlowAsync(code, AppKey, null, RedirectUrl);
            SaveAccessToken(response.AccessToken);
            return response.AccessToken;
        }

        /// <summary>The client of the stored token; with none, the user signs in first.</summary>
        public static async Task<DropboxClient> GetClient()
        {
            string token = GetAccessToken() ?? await SignIn();
            if (token == null)
            {
                throw new Exception("Not signed in to Dropbox.");
            }
            return new DropboxClient(token);
        }

        /// <summary>The entry's metadata, or null when nothing is at the path.</summary>
        public static async Task<Metadata> GetMetadata(DropboxClient client, string path)
        {
            try
            {
                return await client.Files.GetMetadataAsync(path);
            }
            catch (DropboxException e) when (e.Message.Contains("not_found"))
            {
                return null;
            }
        }

        /// <summary>Uploads the file in chunks through an upload session, replacing one of the same path.</summary>
        public static async Task<FileMetadata> Upload(DropboxClient client, string localFile, string remotePath, Action<int> progress, CancellationToken token)
        {
            using (FileStream source = File.OpenRead(localFile))
            {
                var start = await client.Files.UploadSessionStartAsync(new MemoryStream());
                byte[] buffer = new byte[ChunkSize];
                ulong offset = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    await client.Files.UploadSessionAppendV2Async(new UploadSessionCursor(start.SessionId, offset), new MemoryStream(buffer, 0, read));
                    offset += (ulong)read;
                    progress?.Invoke((int)(offset * 100 / (ulong)source.Length));
                }
                return await client.Files.UploadSessionFinishAsync(new UploadSessionCursor(start.SessionId, offset), new CommitInfo(remotePath, WriteMode.Overwrite), new MemoryStream());
            }
        }

        public static async Task<FileMetadata> Download(DropboxClient client, string remotePath, string localFile, Action<int> progress, CancellationToken token)
        {
            using (var response = await client.Files.DownloadAsync(remotePath))
            using (FileStream target = File.Create(localFile))
            {
                ulong size = response.Response.Size, done = 0;
                Stream source = await response.GetContentAsStreamAsync();
                byte[] buffer = new byte[ChunkSize];
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    await target.WriteAsync(buffer, 0, read, token);
                    done += (ulong)read;
                    progress?.Invoke((int)(done * 100 / size));
                }
                return response.Response;
            }
        }

        /// <summary>
        /// AES-256 (CBC) with a key derived from the cloud key (PBKDF2, 10000 rounds, random salt);
        /// the file holds the salt, the IV, then the cipher text.
        /// </summary>
        public static void Encrypt(string source, string destination, string key)
        {
            byte[] salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            using (Aes aes = Aes.Create())
            using (FileStream output = File.Create(destination))
            {
                aes.Key = new Rfc2898DeriveBytes(key, salt, 10000).GetBytes(32);
                aes.GenerateIV();
                output.Write(salt, 0, salt.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (FileStream input = File.OpenRead(source))
                {
                    input.CopyTo(crypto);
                }
            }
        }

        /// <summary>Reverses Encrypt; a wrong key ends in a CryptographicException or in a file that is no zip.</summary>
        public static void Decrypt(string source, string destination, string key)
        {
            using (FileStream input = File.OpenRead(source))
            using (Aes aes = Aes.Create())
            {
                byte[] salt = new byte[16], iv = new byte[16];
                if (input.Read(salt, 0, 16) != 16 || input.Read(iv, 0, 16) != 16)
                {
                    throw new CryptographicException("The file is no encrypted archive.");
                }
                aes.Key = new Rfc2898DeriveBytes(key, salt, 10000).GetBytes(32);
                aes.IV = iv;
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (FileStream output = File.Create(destination))
                {
                    crypto.CopyTo(output);
                }
            }
        }
    }
}
