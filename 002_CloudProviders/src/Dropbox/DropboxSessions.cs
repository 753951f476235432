using Dropbox.Api.Files;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CloudProviders.Dropbox
{
    public class DropboxDownloadSession : CloudDownloadSession
    {
        private readonly DropboxProvider provider;

        public DropboxDownloadSession(DropboxProvider provider) : base(provider) { this.provider = provider; }

        protected override async Task Transfer(string remoteFile, Stream target, Action<double> progress, CancellationToken token)
        {
            // Disposing the response releases the HTTP content stream.
            using (var response = await provider.Call(c => c.Files.DownloadAsync(remoteFile)))
            {
                ulong size = response.Response.Size, done = 0;
                Stream source = await response.GetContentAsStreamAsync();
                byte[] buffer = new byte[GlobalCloudConfig.DownloadChunkSize];
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    await target.WriteAsync(buffer, 0, read, token);
                    done += (ulong)read;
                    // Size zero reports 100 to avoid dividing by zero. Example: 2 MiB done of 8
                    // MiB gives 25.
                    progress(size == 0 ? 100 : done * 100.0 / size);
                }
            }
        }
    }

    /// <summary>
    /// Uploads in chunks of GlobalCloudConfig.UploadChunkSize through a Dropbox upload session; an
    /// existing remote file of the same name is overwritten.
    /// </summary>
    public class DropboxUploadSession : CloudUploadSession
    {
        private readonly DropboxProvider provider;

        public DropboxUploadSession(DropboxProvider provider) : base(provider) { this.provider = provider; }

        protected override async Task Transfer(Stream source, string remoteFile, Action<double> progress, CancellationToken token)
        {
            long size = source.Length;
            // The session starts and ends with empty bodies; all data goes through the appends.
            // For an empty file the loop never runs, no progress is reported, and finish commits
            // zero bytes.
            var start = await provider.Call(c => c.Files.UploadSessionStartAsync(new MemoryStream()));
            byte[] buffer = new byte[GlobalCloudConfig.UploadChunkSize];
            ulong offset = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
            {
                token.ThrowIfCancellationRequested();
                // The cursor offset is the number of bytes already appended in this session.
                var cursor = new UploadSessionCursor(start.SessionId, offset);
                // The append is awaited before the next read refills the buffer.
                await provider.Call(async c => { await c.Files.UploadSessionAppendV2Async(cursor, new MemoryStream(buffer, 0, read)); return true; });
                offset += (ulong)read;
                progress(size == 0 ? 100 : offset * 100.0 / size);
            }
            // Overwrite replaces an existing file at the same path.
            var commit = new CommitInfo(remoteFile, WriteMode.Overwrite);
            await provider.Call(c => c.Files.UploadSessionFinishAsync(new UploadSessionCursor(start.SessionId, offset), commit, new MemoryStream()));
        }
    }
}
