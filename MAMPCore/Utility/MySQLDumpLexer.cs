namespace MAMPCore.Utility
{
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Moves a site's SQL dump (as mysqldump writes it) from one address to another: every
    /// occurrence of the old address becomes the new one, and a PHP-serialized string that holds
    /// it (s:N:\"...\"; inside the dump's quoted values) gets its byte length N recounted, so
    /// that the site can still unserialize it.
    /// </summary>
    public class MySQLDumpLexer
    {
        private static readonly Regex SerializedString = new Regex(@"s:(\d+):\\""", RegexOptions.Compiled);

        private readonly string dump;
        private readonly string oldUrl;
        private readonly string newUrl;

        public MySQLDumpLexer(string dump, string oldUrl, string newUrl)
        {
            this.dump = dump;
            this.oldUrl = oldUrl;
            this.newUrl = newUrl ?? string.Empty;
        }

        /// <summary>
        /// The dump with the address replaced; the dump as it is when there is no old address.
        /// </summary>
        public string GenerateNewDump()
        {
            if (string.IsNullOrEmpty(dump) || string.IsNullOrEmpty(oldUrl) || oldUrl == newUrl)
            {
                return dump;
            }
            var result = new StringBuilder(dump.Length);
            int pos = 0;
            foreach (Match m in SerializedString.Matches(dump))
            {
                int length;
                if (m.Index < pos || !int.TryParse(m.Groups[1].Value, out length))
                {
                    continue;
                }
                int start = m.Index + m.Length;
                int end = FindEnd(start, length);
                if (end < 0)
                {
                    continue;
                }
                string content = dump.Substring(start, end - start);
                if (!content.Contains(oldUrl))
                {
                    continue;
                }
                string replaced = content.Replace(oldUrl, newUrl);
                length += Encoding.UTF8.GetByteCount(replaced) - Encoding.UTF8.GetByteCount(content);
                result.Append(dump.Substring(pos, m.Index - pos).Replace(oldUrl, newUrl));
                result.Append("s:").Append(length).Append(":\\\"").Append(replaced);
                pos = end;
            }
            result.Append(dump.Substring(pos).Replace(oldUrl, newUrl));
            return result.ToString();
        }

        /// <summary>
        /// The index of the \" that closes a serialized string of the given byte length that
        /// begins at start, reading the dump's backslash escapes as one byte each; -1 when the
        /// text there is no such string.
        /// </summary>
        private int FindEnd(int start, int length)
        {
            int bytes = 0;
            int i = start;
            while (bytes < length && i < dump.Length)
            {
                char c = dump[i];
                if (c == '\\')
                {
                    bytes++;
                    i += 2;
                }
                else if (char.IsHighSurrogate(c))
                {
                    bytes += 4;
                    i += 2;
                }
                else
                {
                    bytes += Encoding.UTF8.GetByteCount(new[] { c });
                    i++;
                }
            }
            if (bytes != length || i + 1 >= dump.Length || dump[i] != '\\' || dump[i + 1] != '"')
            {
                return -1;
            }
            return i;
        }
    }
}
