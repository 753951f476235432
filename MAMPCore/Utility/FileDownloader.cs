namespace MAMPCore.Utility
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Downloads over http(s) with WebClient: files and text, in the background with callbacks, or
    /// waiting for the answer.
    /// </summary>
    public class FileDownloader
    {
        public delegate void Completedfile(object sender, AsyncCompletedEventArgs e);
        public delegate void NotCompleted(object sender);
        public delegate void Progress(object sender, DownloadProgressChangedEventArgs e);
        public delegate void FileSizeCompletedWithExtrasFile(long bytesTotal, string file, string url);
        public delegate void FileSizeNotCompleted();

        private WebClient client;

        /// <summary>A WebClient whose requests give up after the given seconds.</summary>
        private class TimeoutWebClient : WebClient
        {
            private readonly int seconds;

            public TimeoutWebClient(int seconds)
            {
                this.seconds = seconds;
                Encoding = Encoding.UTF8;
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                if (seconds > 0)
                {
                    request.Timeout = seconds * 1000;
                }
                return request;
            }
        }

        /// <summary>
        /// The text at url; completed gets it as its sender, notCompleted is called when the
        /// request fails or is cancelled.
        /// </summary>
        public void DownloadAsString(string url, Completedfile completed, NotCompleted notCompleted)
        {
            client = new TimeoutWebClient(0);
            client.DownloadStringCompleted += (s, e) =>
            {
                if (e.Error != null || e.Cancelled)
                {
                    SimpleLogger.Add2LogDirectly("Download of " + url + " failed: " + (e.Error != null ? e.Error.Message : "cancelled"));
                    notCompleted?.Invoke(this);
                    return;
                }
                completed?.Invoke(e.Result, e);
            };
            client.DownloadStringAsync(new Uri(url));
        }

        /// <summary>The text at url, waiting at most timeoutSeconds; errors are thrown.</summary>
        public string DownloadAsStringNonThread(string url, int timeoutSeconds)
        {
            using (var web = new TimeoutWebClient(timeoutSeconds))
            {
                return web.DownloadString(url);
            }
        }

        /// <summary>
        /// Downloads url to file (its folder is made) in the background. A download that fails
        /// leaves no file behind; completed is called in every case.
        /// </summary>
        public void DoDownload(string url, string file, Completedfile completed, Progress progress)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            client = new TimeoutWebClient(0);
            if (progress != null)
            {
                client.DownloadProgressChanged += (s, e) => progress(s, e);
            }
            client.DownloadFileCompleted += (s, e) =>
            {
                if (e.Error != null || e.Cancelled)
                {
                    SimpleLogger.Add2LogDirectly("Download of " + url + " failed: " + (e.Error != null ? e.Error.Message : "cancelled"));
                    FileManager.DeleteFile(file);
                }
                completed?.Invoke(s, e);
            };
            client.DownloadFileAsync(new Uri(url), file);
        }

        /// <summary>Downloads url to file and returns when it is there; errors are thrown.</summary>
        public void DoDownloadNonThreadWithProgress(string url, string file, Progress progress)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            // Off the caller's synchronization context, so that the progress events of the wait
            // below are not queued behind it.
            Task.Run(() =>
            {
                using (var web = new TimeoutWebClient(0))
                {
                    if (progress != null)
                    {
                        web.DownloadProgressChanged += (s, e) => progress(s, e);
                    }
                    web.DownloadFileTaskAsync(new Uri(url), file).GetAwaiter().GetResult();
                }
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Asks for the size of url (a HEAD request) in the background; completed gets it with the
        /// file and url it was given, notCompleted is called when the server gives no size.
        /// </summary>
        public void GetFileSizeAsync(string url, string file, FileSizeCompletedWithExtrasFile completed, FileSizeNotCompleted notCompleted)
        {
            Task.Run(() =>
            {
                long size = -1;
                try
                {
                    var request = WebRequest.Create(url);
                    request.Method = "HEAD";
                    using (var response = request.GetResponse())
                    {
                        size = response.ContentLength;
                    }
                }
                catch (Exception e)
                {
                    SimpleLogger.Add2LogDirectly("Size of " + url + " unknown: " + e.Message);
                }
                if (size < 0)
                {
                    notCompleted?.Invoke();
                    return;
                }
                completed?.Invoke(size, file, url);
            });
        }

        public void CancelDownload()
        {
            client?.CancelAsync();
        }

        /// <summary>The last part of the address's path, e.g. "a/b/wordpress.zip?x=1" gives "wordpress.zip".</summary>
        public static string GetFileNameFromURL(string url)
        {
            string path = url.Split('?', '#')[0];
            return path.Substring(path.LastIndexOf('/') + 1);
        }
    }
}
