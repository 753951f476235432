using CloudProviders;
using CloudProviders.OneDrive.Core;
using CloudProviders.OneDrive.Misc;
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace CloudProviders.Tests
{
    public class PathAndHashTests
    {
        [Fact]
        public void CloudPathClassifiesAndTranslates()
        {
            var remote = new CloudPath("/docs/a.txt");
            Assert.Equal(PathType.Remote, remote.Type);
            Assert.Equal("a.txt", remote.GetFilename());
            // A remote path is mapped under C:\ with its slashes turned into backslashes.
            Assert.Equal(@"C:\docs\a.txt", remote.TranslateTo(PathType.Local));

            var local = new CloudPath(@"C:\Data\A.txt");
            Assert.Equal(PathType.Local, local.Type);
            // Local to remote drops the drive and lowercases the path.
            Assert.Equal("/data/a.txt", local.TranslateTo(PathType.Remote));

            // A path of only whitespace is Unknown even when Remote is asked for.
            Assert.Equal(PathType.Unknown, new CloudPath("  ", PathType.Remote).Type);
            Assert.Equal("", new CloudPath().GetFilename());
        }

        [Fact]
        public void RemotePathHelpersFollowTheirRules()
        {
            Assert.Equal("/docs", "docs/".FormatRemotePath());
            // A leading slash is added and trailing slashes are dropped, so "///" becomes empty.
            Assert.Equal("", "///".FormatRemotePath());
            Assert.Equal("/a/b", "/a/b/c.txt".GetDirectoryFromRemoteFilepath());
            Assert.Equal("", "/c.txt".GetLeadingRemoteDirectories());
            // With a trailing slash, the last segment ("b") is the file name.
            Assert.Equal("b", "/a/b/".GetRemoteFilename());
            // The base folder is matched without regard to case.
            Assert.Equal("/a.txt", @"C:\Data\A.txt".LocalToRemote(@"c:\data"));
            Assert.Equal(@"D:\x\docs\a.txt", "docs/a.txt".RemoteToLocal(@"D:\x\"));
            // Empty counts as remote; a backslash or a drive colon makes a path not remote.
            Assert.True("".IsRemotePath());
            Assert.False(@"a\b".IsRemotePath());
            Assert.False("C:x".IsRemotePath());
        }

        [Fact]
        public void FormatToSizeStepsUpAtOneThousand()
        {
            // The invariant culture fixes "." as the decimal separator.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("999.00 bytes", 999L.FormatToSize());
            // The unit steps up at 1000 but divides by 1024, so 1000 gives 1000/1024 = 0.9766,
            // shown as 0.98 KB.
            Assert.Equal("0.98 KB", 1000L.FormatToSize());
            Assert.Equal("-2.0 KB", (-2048L).FormatToSize(1));
        }

        private static string TempFile(string text)
        {
            string file = Path.Combine(Path.GetTempPath(), "cloudtests-hash-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void IsSameFileMatchesOnAnyGivenHash()
        {
            string file = TempFile("123456789");
            string sha1 = Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes("123456789")));
            string sha256 = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes("123456789")));

            Assert.True(OneDriveHash.IsSameFile(file, new Microsoft.Graph.Hashes { Sha1Hash = sha1 }));
            // The SHA-1 here is wrong, yet the lowercase SHA-256 matches: any one matching hash is
            // enough, whatever its case.
            Assert.True(OneDriveHash.IsSameFile(file, new Microsoft.Graph.Hashes { Sha1Hash = "00", Sha256Hash = sha256.ToLower() }));
            // CBF43926 is the standard CRC-32 check value for "123456789".
            Assert.True(OneDriveHash.IsSameFile(file, new Microsoft.Graph.Hashes { Crc32Hash = "CBF43926" }));
            Assert.False(OneDriveHash.IsSameFile(file, new Microsoft.Graph.Hashes { Sha1Hash = "00", Crc32Hash = "00" }));
            // No hash at all gives false, and so does a missing file.
            Assert.False(OneDriveHash.IsSameFile(file, new Microsoft.Graph.Hashes()));
            Assert.False(OneDriveHash.IsSameFile(file + ".missing", new Microsoft.Graph.Hashes { Sha1Hash = sha1 }));

            // QuickXor, as the service gives it in Base64: "ab" puts 'a' at bit 0 and 'b' at bit 11
            // (bytes 61 10 03); the length 2 goes into byte 12.
            Assert.True(OneDriveHash.IsSameFile(TempFile("ab"), new Microsoft.Graph.Hashes { QuickXorHash = "YRADAAAAAAAAAAAAAgAAAAAAAAA=" }));
        }

        [Fact]
        public void GetFirstValidHashPrefersSha1ThenCrc32()
        {
            // A blank SHA-1 is skipped, and CRC-32 wins over SHA-256.
            Assert.Equal("c", new Microsoft.Graph.Hashes { Sha1Hash = " ", Crc32Hash = "c", Sha256Hash = "s" }.GetFirstValidHash());
            Assert.Equal("q", new Microsoft.Graph.Hashes { QuickXorHash = "q" }.GetFirstValidHash());
            Assert.Equal("", new Microsoft.Graph.Hashes().GetFirstValidHash());
        }

        [Fact]
        public void DeltaLinkCacheExistAndClearFindTheFileSaveNames()
        {
            GlobalCloudConfig.CacheContainer = Path.Combine(Path.GetTempPath(), "cloudtests-cache-" + Guid.NewGuid().ToString("N"), "container");
            // CacheContainer is global, so the finally resets it for the tests that follow.
            try
            {
                string cache = OneDriveDeltaLinkCache.CacheFilePath;
                Directory.CreateDirectory(cache);
                string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("/docs"))).ToLower();
                // The cache file name is ".oddl." + the lowercase hex MD5 of the normalised path
                // ("/docs") + ".bin3".
                File.WriteAllText(Path.Combine(cache, ".oddl." + hash + ".bin3"), "");

                // "docs/" normalises to "/docs" and so finds the same file.
                Assert.True(OneDriveDeltaLinkCache.Exist("docs/"));
                Assert.False(OneDriveDeltaLinkCache.Exist("/other"));
                OneDriveDeltaLinkCache.Clear("/docs/");
                Assert.False(OneDriveDeltaLinkCache.Exist("/docs"));
            }
            finally { GlobalCloudConfig.CacheContainer = null; }
        }
    }
}
