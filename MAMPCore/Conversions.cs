namespace MAMPCore.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.IO.Compression;
    using System.Text;

    /// <summary>
    /// The encoding of the data files the services and the main app exchange and of the stored
    /// passwords: UTF-8 text as Base64; a data file's text is gzip-compressed before that. Every
    /// reader and writer goes through these methods, and each decoder reverses its encoder.
    /// </summary>
    public static class Conversions
    {
        public static string basicconverttoenc(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string basicconverttodec(this string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        public static string basicconverttoencfile(string text)
        {
            using (var packed = new MemoryStream())
            {
                using (var zip = new GZipStream(packed, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    zip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(packed.ToArray());
            }
        }

        /// <summary>
        /// An empty text (a data file that is missing or unreadable) is no encoded file and throws.
        /// </summary>
        public static string basicconverttodecfile(string text)
        {
            var bytes = Convert.FromBase64String(text);
            if (bytes.Length == 0)
            {
                throw new InvalidDataException("No encoded data.");
            }
            using (var zip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The key of the remote scripts (SEAUtilities.AESDecryptFile), which the product hides here.
        /// It is not in the source and nothing stands in for it.
        /// </summary>
        public static string getremotedata()
        {
            return string.Empty;
        }

        public static string EncodeBase64(string text)
        {
            return basicconverttoenc(text);
        }

        /// <summary>
        /// A package's description in the app's language, else in English, else the first one.
        /// </summary>
        public static string GetPackageDescriptionBasedOnLanguage(Dictionary<string, string> info)
        {
            if (info == null || info.Count == 0)
            {
                return string.Empty;
            }
            if (info.TryGetValue(MAMPCore.Settings.Settings.GetCurrentLanguageCode(), out var text) || info.TryGetValue("en", out text))
            {
                return text;
            }
            return info.Values.First();
        }

        /// <summary>
        /// A random string of letters and digits (a private key's password), from the system's
        /// cryptographic random source.
        /// </summary>
        public static string CreateRandomString(int length = 16)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[length];
            using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            var text = new StringBuilder(length);
            foreach (var b in bytes)
            {
                text.Append(chars[b % chars.Length]);
            }
            return text.ToString();
        }
    }
}
