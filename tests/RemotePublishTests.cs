using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Logger;
using MAMPCore.Utility;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// The remote publish client against the local FTP server that .ci/run starts (FTP_TEST_* variables).
    /// </summary>
    public class RemotePublishTests
    {
        /// <summary>
        /// Only an unset variable falls back; a variable set to an empty string is used as it is.
        /// </summary>
        private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

        /// <summary>
        /// The host is always loopback. FTP_TEST_PORT must parse as an int, or int.Parse throws
        /// before any test starts.
        /// </summary>
        private static FTP_Standard Client(string password) =>
            new FTP_Standard("127.0.0.1", Env("FTP_TEST_USER", "mampftptest"), password, false, false, int.Parse(Env("FTP_TEST_PORT", "2121")),
                new LoggerToFile(Path.Combine(Path.GetTempPath(), "remote-tests.log")), "", CancellationToken.None);

        /// <summary>
        /// A site folder goes up as the publish does it (create, enter, upload, step back), lists with its
        /// ".mp-" folder, and the cleanup deletes that folder with what is in it.
        /// </summary>
        [Fact]
        public void Uploads_a_site_folder_lists_and_deletes_it()
        {
            var site = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(site, "css"));
            File.WriteAllText(Path.Combine(site, "index.html"), "<h1>site</h1>");
            File.WriteAllText(Path.Combine(site, "css", "site.css"), "h1{}");
            var folder = ".mp-" + Guid.NewGuid();
            var progress = new List<int>();
            var ftp = Client(Env("FTP_TEST_PASSWORD", "ftptest"));
            ftp.Connect();
            ftp.CreateDirectory(folder);
            ftp.ChangeDirectory(folder);
            Assert.True(ftp.UploadFile("index.html", Path.Combine(site, "index.html"), p => progress.Add(p)));
            ftp.CreateDirectory("css");
            ftp.ChangeDirectory("css");
            Assert.True(ftp.UploadFile("site.css", Path.Combine(site, "css", "site.css")));
            ftp.ChangeDirectory("..");
            // A path through a folder that does not exist on the server gives false here, not an
            // exception.
            Assert.False(ftp.UploadFile("missing/site.css", Path.Combine(site, "css", "site.css")));

            // The SortedSet removes any dependence on the order the server lists entries in.
            Assert.Equal(new[] { "css", "index.html" }, new SortedSet<string>(ftp.ListCurrentDirectory()));
            Assert.Equal(new[] { "css" }, ftp.GetAllFoldersInCurrentFolder());
            Assert.Contains(100, progress);
            // Reads the server's own disk to prove the bytes arrived. With FTP_TEST_ROOT unset,
            // the "/nonexistent" fallback makes this fail instead of reading some other folder.
            Assert.Equal("h1{}", File.ReadAllText(Path.Combine(Env("FTP_TEST_ROOT", "/nonexistent"), folder, "css", "site.css")));

            ftp.ReconnectFTP();
            ftp.ChangeDirectory("..");
            Assert.Contains(folder, ftp.ListCurrentDirectory());
            // The folder still holds index.html and css/site.css, so this must delete recursively.
            ftp.DeleteDirectory(folder);
            Assert.DoesNotContain(folder, ftp.ListCurrentDirectory());
            ftp.Disconnect();
            Directory.Delete(site, true);
        }

        [Fact]
        public void A_wrong_password_is_refused_at_connect()
        {
            // The refusal must surface at Connect as FluentFTP's authentication exception, not at
            // a later call.
            Assert.Throws<FluentFTP.Exceptions.FtpAuthenticationException>(() => Client("wrong-password").Connect());
        }
    }
}
