using System;
using System.IO;
using System.Net;

namespace ZENVOFEN.Helper
{
    /// <summary>
    /// Fetches an image from a URI, saves it to disk and returns the same bytes in memory.
    /// </summary>
    public static class WebHelper
    {
        /// <summary>
        /// Downloads an image.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="savePath">The save path.</param>
        /// <returns></returns>
        public static Stream DownloadImage(Uri uri, string savePath)
        {
            var req = WebRequest.Create(uri);
            var resp = req.GetResponse();

            using (var stream = resp.GetResponseStream())
            {
                // The buffer size comes from the Content-Length header when the server sends one;
                // otherwise the whole response is read into the buffer first.
                var buffer = resp.ContentLength >= 0 ? new byte[resp.ContentLength] : ReadAll(stream);
                var total = 0;
                int rb;

                do
                {
                    // Read can return fewer bytes than asked for, so the loop continues until a
                    // read returns zero.
                    rb = stream.Read(buffer, total, buffer.Length - total);
                    total += rb;
                } while (rb > 0);

                File.WriteAllBytes(savePath, buffer);
                return new MemoryStream(buffer);
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
