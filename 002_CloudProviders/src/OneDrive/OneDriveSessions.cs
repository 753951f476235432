using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CloudProviders.OneDrive
{
    public class OneDriveDownloadSession : CloudDownloadSession
    {
        private readonly OneDriveProvider provider;

        public OneDriveDownloadSession(OneDriveProvider provider) : base(provider) { this.provider = provider; }

        protected override async Task Transfer(string remoteFile, Stream target, Action<double> progress, CancellationToken token)
        {
            // Metadata is fetched first only to learn the size for progress; a missing Size counts
            // as zero.
            var item = await provider.Call(c => OneDriveProvider.Item(c, remoteFile).Request().GetAsync());
            long size = item.Size ?? 0, done = 0;
            using (Stream source = await provider.Call(c => OneDriveProvider.Item(c, remoteFile).Content.Request().GetAsync()))
            {
                byte[] buffer = new byte[GlobalCloudConfig.DownloadChunkSize];
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    await target.WriteAsync(buffer, 0, read, token);
                    done += read;
                    // With a missing or zero size every chunk reports 100. Otherwise it reports
                    // the percent of bytes written, e.g. 4096 of 16384 bytes gives 25.
                    progress(size == 0 ? 100 : done * 100.0 / size);
                }
            }
        }
    }

    /// <summary>
    /// Puts the whole file in one request, replacing a remote file of the same name.
    /// </summary>
    public class OneDriveUploadSession : CloudUploadSession
    {
        private readonly OneDriveProvider provider;

        public OneDriveUploadSession(OneDriveProvider provider) : base(provider) { this.provider = provider; }

        protected override async Task Transfer(Stream source, string remoteFile, Action<double> progress, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            // The whole stream goes in one request, so progress jumps straight to 100 and
            // cancellation is checked only before sending.
            await provider.Call(c => OneDriveProvider.Item(c, remoteFile).Content.Request().PutAsync<Microsoft.Graph.DriveItem>(source));
            progress(100);
        }
    }
}
