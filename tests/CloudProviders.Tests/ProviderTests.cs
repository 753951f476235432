using CloudProviders;
using CloudProviders.Dropbox;
using CloudProviders.OneDrive;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudProviders.Tests
{
    /// <summary>
    /// The provider calls through the Dropbox provider, against the stand-in account in a temp folder.
    /// </summary>
    public class ProviderTests
    {
        /// <summary>
        /// Runs once before any test here, so every provider in this class shares one fresh account
        /// root per run. Tests run one at a time (assembly attribute), so the process-wide
        /// environment variables set below are never read by two tests at once.
        /// </summary>
        static ProviderTests()
        {
            Environment.SetEnvironmentVariable("DROPBOX_STANDIN_ROOT", Path.Combine(Path.GetTempPath(), "cloudtests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Each call makes a new empty local folder, so no test sees another's files. The folders
        /// are left in place afterwards.
        /// </summary>
        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cloudtests-local-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Fails the test at once if Auth returns false, so later asserts never run against a
        /// signed-out provider.
        /// </summary>
        private static async Task<IMAMPCloudProvider> SignedIn()
        {
            var provider = MAMPCloudProviderFactory.Create(CloudProvider.Dropbox, new DropboxProviderConfig { AppKey = "tests", RedirectUrl = "http://127.0.0.1:4452/" });
            Assert.True(await provider.Auth());
            return provider;
        }

        /// <summary>
        /// Polls at most 100 times, 100 ms apart, then returns silently after about 10 s. The
        /// asserts that follow are what report a transfer that never ended.
        /// </summary>
        private static void Wait(Func<bool> busy)
        {
            for (int i = 0; i < 100 && busy(); i++) Thread.Sleep(100);
        }

        [Fact]
        public void BothFactoriesCreateEachProviderWithItsConfig()
        {
            var config = new DropboxProviderConfig();
            Assert.IsType<DropboxProvider>(MAMPCloudProviderFactory.Create(CloudProvider.Dropbox, config));
            Assert.Same(config, MAMPCloudProviderFactory.Create(CloudProvider.Dropbox, config).Config);
            Assert.IsType<OneDriveProvider>(MAMPCloudProviderFactory.Create(CloudProvider.OneDrive));
            Assert.IsType<DropboxProvider>(CloudProviderFactory.Create(CloudProvider.Dropbox));
            Assert.Equal(CloudProvider.OneDrive, CloudProviderFactory.Create(CloudProvider.OneDrive).Type);
            // An unknown enum value yields null from the factory, not an exception.
            Assert.Null(MAMPCloudProviderFactory.Create((CloudProvider)99));
        }

        [Fact]
        public async Task AuthSignsInAndDisconnectSignsOut()
        {
            var provider = MAMPCloudProviderFactory.Create(CloudProvider.Dropbox, new DropboxProviderConfig { AppKey = "tests", RedirectUrl = "http://127.0.0.1:4452/" });
            int completed = 0, disconnected = 0;
            provider.OnAuthCompleted += p => completed++;
            provider.OnDisconnected += p => disconnected++;
            Assert.False(await provider.IsLoggedIn());

            Assert.True(await provider.Auth());
            Assert.True(await provider.IsLoggedIn());
            await provider.Disconnect();

            Assert.False(await provider.IsLoggedIn());
            Assert.Equal(1, completed);
            Assert.Equal(1, disconnected);
            // After Disconnect, calls hand back the failure as a CloudAuthException value rather
            // than throwing it.
            Assert.IsType<CloudAuthException>(await provider.CreateFolder("/after-disconnect"));
        }

        [Fact]
        public async Task AuthFailsWithoutAValidConfig()
        {
            Exception failure = null;
            // No config is passed, so Auth is expected to return false and report the reason
            // through OnAuthFailed.
            var dropbox = MAMPCloudProviderFactory.Create(CloudProvider.Dropbox);
            dropbox.OnAuthFailed += (p, e) => failure = e;
            Assert.False(await dropbox.Auth());
            Assert.NotNull(failure);

            // OneDriveAuth refuses a config without an AppID before any sign-in is tried.
            failure = null;
            var oneDrive = MAMPCloudProviderFactory.Create(CloudProvider.OneDrive, new OneDriveProviderConfig { AuthConfig = new OneDriveAuthConfig() });
            oneDrive.OnAuthFailed += (p, e) => failure = e;
            Assert.False(await oneDrive.Auth());
            Assert.IsType<ArgumentNullException>(failure);
            // A provider that never signed in lists an empty result, not null and not an
            // exception.
            Assert.Empty(await oneDrive.ListFiles("/"));
        }

        [Fact]
        public async Task FolderAndFileCallsWorkOnTheAccount()
        {
            var provider = await SignedIn();
            string local = Path.Combine(TempDir(), "a.txt");
            File.WriteAllText(local, "one");

            // These calls return null on success and an exception object on failure. A trailing
            // slash is accepted, and creating "/work" a second time fails.
            Assert.Null(await provider.CreateFolder("/work/"));
            Assert.NotNull(await provider.CreateFolder("/work"));
            Assert.Null(await provider.CreateFolder("/work/sub"));
            var upload = provider.CreateUploadSession();
            Assert.True(await upload.Upload(local, "/work"));
            // Upload returns once the transfer is under way. The listing below needs the file, so
            // this waits until IsUploading clears.
            Wait(() => upload.IsUploading);

            // Folder paths come back with a trailing slash and file paths without one. "work/",
            // with no leading slash, lists the same folder.
            Assert.Equal(new[] { "/work/sub/" }, (await provider.ListFolders("/work")).Select(i => i.Path));
            Assert.Equal(new[] { "/work/a.txt" }, (await provider.ListFiles("work/")).Select(i => i.Path));
            Assert.Equal(3UL, (await provider.ListFiles("/work")).Single().Size);
            Assert.True(await provider.FileExistRemote("/work/a.txt"));
            Assert.False(await provider.FileExistRemote("/work/sub"));
            // "one" and "two" are both 3 bytes, so a false result here shows the comparison looks
            // past the size.
            Assert.True(await provider.IsSameFile(local, "/work/a.txt"));
            File.WriteAllText(local, "two");
            Assert.False(await provider.IsSameFile(local, "/work/a.txt"));

            // The new name is taken relative to the file's folder. A name with a folder part is
            // refused, and the file stays at b.txt.
            Assert.Null(await provider.RenameFile("/work/a.txt", "b.txt"));
            Assert.NotNull(await provider.RenameFile("/work/b.txt", "sub/c.txt"));
            Assert.False(await provider.FileExistRemote("/work/a.txt"));
            Assert.True(await provider.FileExistRemote("/work/b.txt"));

            // Deleting a folder removes its contents too, and deleting the same path again fails.
            Assert.Null(await provider.DeleteOnCloud("/work"));
            Assert.Empty(await provider.ListFolders("/"));
            Assert.NotNull(await provider.DeleteOnCloud("/work"));
        }

        [Fact]
        public async Task CloudInfoAndFitsOnCloudFollowTheQuota()
        {
            var provider = await SignedIn();
            // Sets the reported total for as long as it is set. It is cleared in finally so later
            // tests see no limit.
            Environment.SetEnvironmentVariable("DROPBOX_STANDIN_QUOTA", "1000");
            try
            {
                var info = await provider.GetCloudInfo();
                Assert.Equal(1000UL, info.StorageTotal);
                // FitsOnCloud is true up to exactly the free space. With 1000 total and, for
                // example, 3 used, 997 fits and 998 does not.
                Assert.True(await provider.FitsOnCloud(1000 - info.StorageUsed.Value));
                Assert.False(await provider.FitsOnCloud(1001 - info.StorageUsed.Value));
                await provider.Disconnect();
                // Once signed out, not even one byte fits.
                Assert.False(await provider.FitsOnCloud(1));
            }
            finally { Environment.SetEnvironmentVariable("DROPBOX_STANDIN_QUOTA", null); }
        }

        [Fact]
        public async Task SessionsTransferInChunksWithTheirEvents()
        {
            var provider = await SignedIn();
            string dir = TempDir();
            // 20000 bytes in 4096-byte chunks is 4 full chunks (16384) plus one of 3616, hence the
            // 5 progress events expected below.
            byte[] data = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "big.bin"), data);
            // The chunk sizes are global. They are set back to 4096 * 80 = 327680 in finally so
            // later tests use the large size.
            GlobalCloudConfig.UploadChunkSize = 4096;
            GlobalCloudConfig.DownloadChunkSize = 4096;
            try
            {
                var upload = provider.CreateUploadSession();
                int progressed = 0; string uploaded = null;
                upload.OnUploadProgressed += (s, p) => progressed++;
                upload.OnUploadCompleted += (s, remote) => uploaded = remote;
                Assert.True(await upload.Upload(Path.Combine(dir, "big.bin"), "/"));
                Wait(() => upload.IsUploading);
                Assert.Equal("/big.bin", uploaded);
                Assert.Equal(5, progressed);
                Assert.Contains(upload, provider.UploadSessions);

                var download = provider.CreateDownloadSession();
                string downloaded = null;
                download.OnDownloadCompleted += (s, local) => downloaded = local;
                // Given a full file path, the download keeps that name, and the completion event
                // reports the same path.
                Assert.True(await download.Download("/big.bin", dir + "/copy.bin"));
                Wait(() => download.IsDownloading);
                Assert.Equal(dir + "/copy.bin", downloaded);
                Assert.Equal(data, File.ReadAllBytes(downloaded));
                Assert.Equal(100, download.DownloadProgress);

                Exception failed = null;
                download.OnDownloadFailed += (s, e) => failed = e;
                // Download still returns true for a missing remote file. The failure arrives
                // through OnDownloadFailed, and no file of that name is left behind.
                Assert.True(await download.Download("/missing.bin", dir + "/"));
                Wait(() => download.IsDownloading);
                Assert.NotNull(failed);
                Assert.False(File.Exists(dir + "/missing.bin"));
            }
            finally
            {
                GlobalCloudConfig.UploadChunkSize = 4096 * 80;
                GlobalCloudConfig.DownloadChunkSize = 4096 * 80;
                await provider.DeleteOnCloud("/big.bin");
            }
        }

        /// <summary>
        /// XOR with the key's characters repeated cyclically, so running it twice with the same key
        /// restores the input. That is why it serves as both hooks.
        /// </summary>
        private static bool Xor(string source, string destination, string key)
        {
            byte[] data = File.ReadAllBytes(source);
            for (int i = 0; i < data.Length; i++) data[i] ^= (byte)key[i % key.Length];
            File.WriteAllBytes(destination, data);
            return true;
        }

        [Fact]
        public async Task ZippedUploadAndDownloadRoundTripThroughTheEncryptionHooks()
        {
            var provider = await SignedIn();
            string dir = TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "site", "css"));
            File.WriteAllText(Path.Combine(dir, "site", "index.php"), "<?php ?>");
            File.WriteAllText(Path.Combine(dir, "site", "css", "a.css"), "a{}");
            Directory.CreateDirectory(Path.Combine(dir, "pack"));
            MAMPCloudZipperExtensions.PackFolder = Path.Combine(dir, "pack") + "/";
            MAMPCloudZipperExtensions.EncryptionFunc = Xor;
            string key = null;
            // Wraps the decryption hook to record the key ZippedDownload passes, so the test can
            // check that the upload's key arrives unchanged.
            MAMPCloudZipperExtensions.DecryptionFunc = (s, d, k) => { key = k; return Xor(s, d, k); };
            try
            {
                var upload = provider.CreateUploadSession();
                // Returns null on success and an exception value otherwise. With a key and an
                // .encryptedzip name, the archive goes through EncryptionFunc.
                Assert.Null(await upload.ZippedUpload(Path.Combine(dir, "site"), "/backup/site.encryptedzip", "k3y"));
                Wait(() => upload.IsUploading);
                Assert.True(await provider.FileExistRemote("/backup/site.encryptedzip"));

                var download = provider.CreateDownloadSession();
                // The restored files are read with no Wait, so ZippedDownload has finished
                // unpacking by the time it returns. Subfolders are kept.
                Assert.Null(await download.ZippedDownload("/backup/site.encryptedzip", Path.Combine(dir, "restored"), "k3y"));
                Assert.Equal("k3y", key);
                Assert.Equal("<?php ?>", File.ReadAllText(Path.Combine(dir, "restored", "index.php")));
                Assert.Equal("a{}", File.ReadAllText(Path.Combine(dir, "restored", "css", "a.css")));
            }
            finally
            {
                MAMPCloudZipperExtensions.PackFolder = null;
                await provider.DeleteOnCloud("/backup");
            }
        }

        [Fact]
        public async Task ZippedTransfersRefuseWhatTheyCannotDo()
        {
            var provider = await SignedIn();
            string dir = TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "site"));
            File.WriteAllBytes(Path.Combine(dir, "site", "noise.bin"), Enumerable.Range(0, 5000).Select(i => (byte)(i * 31 % 251)).ToArray());
            Directory.CreateDirectory(Path.Combine(dir, "pack"));
            MAMPCloudZipperExtensions.PackFolder = Path.Combine(dir, "pack") + "/";
            MAMPCloudZipperExtensions.EncryptionFunc = Xor;
            MAMPCloudZipperExtensions.DecryptionFunc = (s, d, k) => false;
            var download = provider.CreateDownloadSession();
            var upload = provider.CreateUploadSession();
            try
            {
                // Each unusable request comes back as an exception value rather than being thrown.
                Assert.IsType<CloudDownloadException>(await download.ZippedDownload("/x.txt", Path.Combine(dir, "out")));
                Assert.IsType<CloudDownloadException>(await download.ZippedDownload("/x.encryptedzip", Path.Combine(dir, "out")));
                Assert.IsType<CloudDownloadException>(await download.ZippedDownload("/missing.zip", Path.Combine(dir, "out")));
                Assert.IsType<CloudUploadException>(await upload.ZippedUpload(Path.Combine(dir, "nothere"), "/x.zip"));

                Assert.Null(await upload.ZippedUpload(Path.Combine(dir, "site"), "/enc/site.encryptedzip", "k"));
                Wait(() => upload.IsUploading);
                // A decryption hook that fails gives a CloudDownloadException, not an unpacked folder.
                Assert.IsType<CloudDownloadException>(await download.ZippedDownload("/enc/site.encryptedzip", Path.Combine(dir, "out"), "wrong"));
                Assert.False(File.Exists(Path.Combine(dir, "out", "noise.bin")));
                // An encryption hook that fails gives a CloudUploadException, and nothing is uploaded.
                MAMPCloudZipperExtensions.EncryptionFunc = (s, d, k) => false;
                var refused = await upload.ZippedUpload(Path.Combine(dir, "site"), "/enc/refused.encryptedzip", "k");
                // The failure may come wrapped in an AggregateException, so its inner exception is
                // the one checked.
                Assert.IsType<CloudUploadException>(refused is AggregateException r ? r.InnerException : refused);
                Assert.False(await provider.FileExistRemote("/enc/refused.encryptedzip"));

                // A quota of 100 leaves no room for the archive, so the upload fails with a
                // CloudStorageException.
                Environment.SetEnvironmentVariable("DROPBOX_STANDIN_QUOTA", "100");
                var error = await upload.ZippedUpload(Path.Combine(dir, "site"), "/site.zip");
                Assert.IsType<CloudStorageException>(error is AggregateException a ? a.InnerException : error);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DROPBOX_STANDIN_QUOTA", null);
                MAMPCloudZipperExtensions.PackFolder = null;
                await provider.DeleteOnCloud("/enc");
            }
        }
    }
}
