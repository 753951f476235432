using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dropbox.Api.Files;
using Infrastructure.Aggregators;
using Infrastructure.Services;
using Logger;
using MAMPCore.Model;
using MAMPCore.Utility;
using Prism.Events;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// A host's cloud copy through CloudOperations, against the Dropbox stand-in's folder
    /// ($DROPBOX_STANDIN_ROOT), signed in through the stand-in's plain sign-in.
    /// </summary>
    public class CloudOperationsTests
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "dropbox-tests");
        readonly Infrastructure.Services.Model data = new Infrastructure.Services.Model();
        /// <summary>
        /// xUnit builds a new instance per test and all tests share Root, so a random server name
        /// keeps their cloud files apart.
        /// </summary>
        readonly VirtualHosts host = new VirtualHosts { servername = "site" + Guid.NewGuid().ToString("N").Substring(0, 8), GUID = Guid.NewGuid().ToString(), phpversion = "8.1" };
        readonly List<int> saved = new List<int>();
        readonly List<HostCloudChange> changes = new List<HostCloudChange>();
        readonly EventAggregator events = new EventAggregator();
        readonly CloudOperations cloud;

        public CloudOperationsTests()
        {
            Environment.SetEnvironmentVariable("DROPBOX_STANDIN_ROOT", Root);
            CloudStorageHelper.AppKey = "test-app";
            CloudStorageHelper.RedirectUrl = "http://127.0.0.1:4457/";
            host.documentroot = Path.Combine(Path.GetTempPath(), host.servername);
            Directory.CreateDirectory(Path.Combine(host.documentroot, "css"));
            File.WriteAllText(Path.Combine(host.documentroot, "index.php"), "<?php echo 1;");
            File.WriteAllText(Path.Combine(host.documentroot, "css", "site.css"), "h1{}");
            // As the control panel's SaveMetaData records a file's metadata on the host.
            cloud = new CloudOperations(new LoggerToFile(Path.Combine(Path.GetTempPath(), "cloud-tests.log")), data, host,
                null, null, null, null, null, (h, meta, type) => { h.cloudFileId = meta.AsFile.Id; h.cloudFileRev = meta.AsFile.Rev; saved.Add(type); },
                list => changes.AddRange(list), events);
        }

        string CloudFile(string name) => Path.Combine(Root, "files", name);

        async Task Upload()
        {
            // Sign-in must succeed before the name is asked for or anything is sent.
            Assert.NotNull(await cloud.LogToDropBox());
            string name = cloud.GetCloudFileName(data, host);
            // The last PackFolder argument picks the cloud name: .zip when unencrypted,
            // .encryptedzip when encrypted.
            Assert.True(await cloud.LogAndSave(name, cloud.PackFolder(host, 0, null, data.IsCloudEncrypted), host.servername));
            Assert.True(File.Exists(CloudFile(name)));
        }

        /// <summary>
        /// The steps must run in this order: each one reads the DownloadOperation* values that an
        /// earlier step set.
        /// </summary>
        async Task Download(bool saveDesktop = false)
        {
            var client = await cloud.LogInBeforeDownload();
            cloud.PrepareForDownload(host, 0, null, saveDesktop, client);
            await cloud.DownloadFileFromCloudAsync(client, host, 0, null, saveDesktop, cloud.DownloadOperationHostPackFolder, cloud.DownloadOperationHostFileName);
            cloud.ExtractAfterDownload(host, 0, null, saveDesktop, client, cloud.DownloadOperationMetadata);
            cloud.ImportDataAfterExtracting(host, cloud.DownloadOperationMetadata);
        }

        // The user's desktop, as an install has it.
        static string Desktop()
        {
            string desktop = MAMPCore.Settings.Settings.GetCurrentUserDesktopFolder();
            Directory.CreateDirectory(desktop);
            return desktop;
        }

        [Fact]
        public async Task A_host_goes_up_and_comes_back_over_local_changes()
        {
            await Upload();
            Assert.NotNull(await cloud.DoesFileExists("/" + host.servername + ".zip"));
            Assert.Null(await cloud.DoesFileExists("/" + host.servername + ".encryptedzip"));

            File.Delete(Path.Combine(host.documentroot, "css", "site.css"));
            File.WriteAllText(Path.Combine(host.documentroot, "local.txt"), "only here");
            host.phpversion = "7.4";
            await Download();

            Assert.Equal("h1{}", File.ReadAllText(Path.Combine(host.documentroot, "css", "site.css")));
            // The download replaces the document root, so a file that exists only locally is gone.
            Assert.False(File.Exists(Path.Combine(host.documentroot, "local.txt")));
            // The host's settings come back from the cloud copy: 7.4 reverts to the uploaded 8.1.
            Assert.Equal("8.1", host.phpversion);
            Assert.Equal(new[] { 0, 1 }, saved);
        }

        [Fact]
        public async Task A_rename_on_the_cloud_is_reported_and_a_file_renamed_and_deleted()
        {
            await Upload();
            await cloud.CheckForSpecificHostChanges(host);
            // Right after an upload the host's file id and rev match the cloud, so no change is
            // reported.
            Assert.Empty(changes);

            var renamed = new List<string>();
            events.GetEvent<CloudNameChangeUpdatePropsAggregator>().Subscribe(c => renamed.Add(c.newName));
            var outcome = new List<bool>();
            cloud.handlerAfterCloudNameChange = (guid, ok) => outcome.Add(ok && guid == host.GUID);
            // The new name is given without an extension and ".zip" is added, as the renamed event
            // shows.
            await cloud.ChangeFileOnCloud("other" + host.servername, host.servername + ".zip", host.GUID);
            await cloud.CheckForSpecificHostChanges(host);
            Assert.Equal(new[] { true }, outcome);
            Assert.Equal(new[] { "other" + host.servername + ".zip" }, renamed);
            // A rename is reported as a rename and not as a change of content.
            Assert.True(changes[0].rename && !changes[0].change);

            // Renaming a file that does not exist reports false to the handler rather than
            // throwing.
            await cloud.ChangeFileOnCloud("x", "missing", host.GUID);
            Assert.Equal(new[] { true, false }, outcome);

            Assert.True(await cloud.DeleteFileFromCloud("/other" + host.servername + ".zip"));
            Assert.Null(await cloud.DoesFileExists("/other" + host.servername + ".zip"));
        }

        /// <summary>Save to desktop: the packed host goes to the desktop, not to the cloud, and the cloud layer closes.</summary>
        [Fact]
        public void A_host_is_saved_to_the_desktop()
        {
            var layer = new List<bool>();
            var desktop = Desktop();
            // The fourth argument receives the cloud layer's state; false means it closed.
            var op = new CloudOperations(new LoggerToFile(Path.Combine(Path.GetTempPath(), "cloud-tests.log")), data, host, layer.Add, null, null, null, null, null, null, events);
            // The fifth argument, true, sends the pack to the desktop and not to the cloud.
            op.PackFolder(host, 0, null, false, true);
            Assert.True(File.Exists(Path.Combine(desktop, host.servername + ".zip")));
            Assert.False(File.Exists(CloudFile(host.servername + ".zip")));
            Assert.Equal(new[] { false }, layer);
            // The desktop is shared between runs, so the zip is removed here.
            File.Delete(Path.Combine(desktop, host.servername + ".zip"));
        }

        /// <summary>Load to desktop: the cloud copy is unpacked into a folder on the desktop; the host keeps its files.</summary>
        [Fact]
        public async Task A_cloud_copy_is_loaded_to_the_desktop_and_the_host_stays()
        {
            await Upload();
            File.WriteAllText(Path.Combine(host.documentroot, "local.txt"), "only here");
            await Download(true);
            // A load to the desktop unpacks into <desktop>/<servername>/documentroot/.
            Assert.Equal("h1{}", File.ReadAllText(Path.Combine(Desktop(), host.servername, "documentroot", "css", "site.css")));
            Assert.True(File.Exists(Path.Combine(host.documentroot, "local.txt")));
            Assert.Equal(new[] { 0 }, saved);
            Directory.Delete(Path.Combine(Desktop(), host.servername), true);
        }

        /// <summary>A host added under the name of a cloud copy gets that file's id through the new-host event.</summary>
        [Fact]
        public async Task A_new_host_finds_its_cloud_file()
        {
            await Upload();
            var ids = new List<string>();
            events.GetEvent<CloudNewHostMetadataUpdateAggregator>().Subscribe(c => ids.Add(c.cloudFileId));
            // Only a name that has a cloud copy raises the event, so one id is expected.
            await cloud.CloudCheckForSpecificHostMetaData(new VirtualHosts { servername = host.servername }, true);
            await cloud.CloudCheckForSpecificHostMetaData(new VirtualHosts { servername = "none" + host.servername }, true);
            Assert.Equal(new[] { host.cloudFileId }, ids);
        }

        /// <summary>The cancel of a cloud operation cancels its token: packing stops.</summary>
        [Fact]
        public void A_cancelled_operation_packs_nothing()
        {
            var cancel = new CancellationTokenSource();
            // Cancelling before PackFolder must make it throw at once and not pack anything.
            var op = new CloudOperations(new LoggerToFile(Path.Combine(Path.GetTempPath(), "cloud-tests.log")), data, host, null, null, null, null, null, null, null, events, null, cancel);
            cancel.Cancel();
            Assert.Throws<OperationCanceledException>(() => op.PackFolder(host, 0, null, false));
        }

        [Fact]
        public async Task An_encrypted_copy_needs_its_key()
        {
            data.IsCloudEncrypted = true;
            data.CloudEncryptionKey = "0123456789abcdef".basicconverttoenc();
            await Upload();
            // 0x04034b50 is the little-endian zip local-header signature "PK\x03\x04".
            Assert.NotEqual(0x04034b50, BitConverter.ToInt32(File.ReadAllBytes(CloudFile(host.servername + ".encryptedzip")), 0)); // no zip header

            File.Delete(Path.Combine(host.documentroot, "index.php"));
            await Download();
            Assert.True(File.Exists(Path.Combine(host.documentroot, "index.php")));

            data.CloudEncryptionKey = "fedcba9876543210".basicconverttoenc();
            // ThrowsAsync<Exception> matches that exact type only, so a subclass thrown for a
            // wrong key would fail this test.
            var error = await Assert.ThrowsAsync<Exception>(() => Download());
            Assert.StartsWith("PKZIPError-", error.Message);
        }
    }
}
