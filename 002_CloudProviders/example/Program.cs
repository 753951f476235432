using CloudProviders;
using CloudProviders.Dropbox;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace CloudProvidersExample
{
    /// <summary>
    /// A caller of the cloud library: signs in to Dropbox, uploads a folder as an encrypted zip,
    /// lists it, downloads and unpacks it, checks the files, then renames and deletes.
    /// </summary>
    internal class Program
    {
        private static async Task<int> Main(string[] args)
        {
            // Each run gets its own temp folder, so two runs never share files; the last step
            // deletes it with everything under it.
            string work = Path.Combine(Path.GetTempPath(), "cloud-example-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string site = Path.Combine(work, "site");
            Directory.CreateDirectory(Path.Combine(site, "css"));
            File.WriteAllText(Path.Combine(site, "index.php"), "<?php echo 'hello'; ?>\n");
            File.WriteAllText(Path.Combine(site, "css", "site.css"), "body { margin: 0; }\n");
            Directory.CreateDirectory(Path.Combine(work, "pack"));
            MAMPCloudZipperExtensions.PackFolder = Path.Combine(work, "pack") + "/";

            // 1. The provider, through the factory.
            IMAMPCloudProvider provider = MAMPCloudProviderFactory.Create(CloudProvider.Dropbox, new DropboxProviderConfig { AppKey = "example-app-key" });
            // The handlers are attached before Auth so that they fire during the sign-in below.
            provider.OnAuthCompleted += p => Console.WriteLine("Signed in to " + p.Type + ".");
            provider.OnAuthFailed += (p, e) => Console.WriteLine("Sign-in failed: " + e.Message);

            // 2. Sign in.
            if (!await provider.Auth()) return 1;
            Console.Write(await provider.GetCloudInfo());

            // 3. A folder.
            Exception error = await provider.CreateFolder("/example");
            Console.WriteLine("CreateFolder /example: " + (error?.Message ?? "ok"));

            // 4. The zipped, encrypted upload.
            MAMPCloudZipperExtensions.EncryptionFunc = Encrypt;
            MAMPCloudZipperExtensions.DecryptionFunc = Decrypt;
            IMAMPUploadSession upload = provider.CreateUploadSession();
            upload.OnUploadProgressed += (s, p) => Console.WriteLine($"  uploaded {p:0}%");
            upload.OnUploadCompleted += (s, remote) => Console.WriteLine("  upload completed: " + remote);
            upload.OnUploadFailed += (s, e) => Console.WriteLine("  upload failed: " + e.Message);
            error = await upload.ZippedUpload(site, "/example/site" + MAMPCloudZipperExtensions.EncryptionSuffix, "secret", () => Console.WriteLine("  zipped and encrypted"));
            while (upload.IsUploading) Thread.Sleep(100);
            Console.WriteLine("ZippedUpload: " + (error?.Message ?? "ok"));

            // 5. The listing.
            foreach (CloudItem item in await provider.ListFiles("/example"))
                Console.WriteLine($"  {item.Path}  {((long)(item.Size ?? 0)).FormatToSize()}");

            // 6. The zipped download, decrypted and unpacked, compared with the folder uploaded.
            string restored = Path.Combine(work, "restored");
            IMAMPDownloadSession download = provider.CreateDownloadSession();
            download.OnDownloadCompleted += (s, local) => Console.WriteLine("  download completed: " + local);
            error = await download.ZippedDownload("/example/site" + MAMPCloudZipperExtensions.EncryptionSuffix, restored, "secret");
            Console.WriteLine("ZippedDownload: " + (error?.Message ?? "ok"));
            // Every original file must exist in the restored folder with identical bytes; extra
            // files in the restored folder do not change the result.
            bool same = Directory.EnumerateFiles(site, "*", SearchOption.AllDirectories).All(f =>
            {
                string copy = Path.Combine(restored, Path.GetRelativePath(site, f));
                return File.Exists(copy) && File.ReadAllBytes(copy).SequenceEqual(File.ReadAllBytes(f));
            });
            Console.WriteLine("Restored files match: " + same);

            // 7. Rename, then delete.
            error = await provider.RenameFile("/example/site" + MAMPCloudZipperExtensions.EncryptionSuffix, "site-old" + MAMPCloudZipperExtensions.EncryptionSuffix);
            Console.WriteLine("RenameFile: " + (error?.Message ?? "ok"));
            foreach (CloudItem item in await provider.ListFiles("/example"))
                Console.WriteLine("  " + item.Path);
            error = await provider.DeleteOnCloud("/example");
            Console.WriteLine("DeleteOnCloud /example: " + (error?.Message ?? "ok"));
            // Folder paths from ListFolders end in a slash, which is why the comparison is against
            // "/example/".
            Console.WriteLine("/example still exists: " + (await provider.ListFolders("")).Any(f => f.Path == "/example/"));

            await provider.Disconnect();
            Directory.Delete(work, true);
            // Only the file comparison sets the exit code; errors returned by the other steps are
            // printed but do not change it.
            return same ? 0 : 1;
        }

        // The encryption hooks: AES with a key derived from the password; salt and IV lead the file.
        private static bool Encrypt(string source, string destination, string password)
        {
            // A fresh 16-byte salt for each file, so the same password gives a different key every
            // time.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            using Aes aes = Aes.Create();
            // PBKDF2 with SHA-256 and 100000 iterations gives 32 bytes, an AES-256 key. Decrypt
            // must use exactly the same parameters.
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
            using FileStream output = File.Create(destination);
            // File layout: 16 bytes of salt, then the 16-byte IV that Aes.Create generated, then
            // the ciphertext.
            output.Write(salt);
            output.Write(aes.IV);
            using CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write);
            using FileStream input = File.OpenRead(source);
            // The using declarations are disposed in reverse order: input first, then crypto,
            // which writes the final padded block into output, and then output.
            input.CopyTo(crypto);
            return true;
        }

        /// <summary>
        /// A CryptographicException, such as a padding error after a wrong password or a damaged
        /// file, gives false. Other errors propagate, for example an EndOfStreamException when the
        /// file is shorter than 32 bytes.
        /// </summary>
        private static bool Decrypt(string source, string destination, string password)
        {
            try
            {
                using FileStream input = File.OpenRead(source);
                // Both lengths match the header that Encrypt writes.
                byte[] salt = new byte[16], iv = new byte[16];
                input.ReadExactly(salt);
                input.ReadExactly(iv);
                using Aes aes = Aes.Create();
                aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
                aes.IV = iv;
                using CryptoStream crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read);
                using FileStream output = File.Create(destination);
                crypto.CopyTo(output);
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
