/*
 * Decides whether a local file matches a OneDrive item by hashing the file's bytes and comparing
 * them with the hashes Graph reports. It also picks the first hash Graph supplied.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace CloudProviders.OneDrive.Misc
{
    public static class OneDriveHash
    {
        /// <summary>
        /// SHA-1, CRC32 and SHA-256 are rendered as lowercase hex; QuickXor is rendered as Base64.
        /// </summary>
        private static string Sha1(byte[] data) => string.Concat(SHA1.Create().ComputeHash(data).Select(b => b.ToString("x2")));
        private static string Crc32(byte[] data)
        {
            Crc32 crc32hash = new Crc32();
            return string.Concat(crc32hash.ComputeHash(data).Select(b => b.ToString("x2")));
        }
        private static string Sha256(byte[] data) => string.Concat(SHA256.Create().ComputeHash(data).Select(b => b.ToString("x2")));
        private static string QuickXoR(byte[] data)
        {
            QuickXorHash quickXorHash = new QuickXorHash();
            return Convert.ToBase64String(quickXorHash.ComputeHash(data));
        }

        public static bool IsSameFile(string file, Microsoft.Graph.Hashes hashes)
        {
            if (!File.Exists(file)) return false;
            // The whole file is read into memory once and reused for every algorithm.
            byte[] fileData = File.ReadAllBytes(file);

            // Checks run in the order SHA-1, CRC32, SHA-256, QuickXor and stop at the first match.
            // Absent hashes are skipped, and both sides are lowercased before comparing.
            if (!string.IsNullOrEmpty(hashes.Sha1Hash))
                if (Sha1(fileData).ToLower() == hashes.Sha1Hash.ToLower()) return true;

            if (!string.IsNullOrEmpty(hashes.Crc32Hash))
                if (Crc32(fileData).ToLower() == hashes.Crc32Hash.ToLower()) return true;

            if (!string.IsNullOrEmpty(hashes.Sha256Hash))
                if (Sha256(fileData).ToLower() == hashes.Sha256Hash.ToLower()) return true;

            if (!string.IsNullOrEmpty(hashes.QuickXorHash))
                if (QuickXoR(fileData).ToLower() == hashes.QuickXorHash.ToLower()) return true;

            return false;
        }

        public static string GetFirstValidHash(this Microsoft.Graph.Hashes hashes)
        {
            if (hashes == null) throw new NullReferenceException("'hashes' cannot be Null!");

            // Uses the same order as IsSameFile and skips blank values; an empty string means no
            // hash was present.
            if (!string.IsNullOrWhiteSpace(hashes.Sha1Hash)) return hashes.Sha1Hash;
            if (!string.IsNullOrWhiteSpace(hashes.Crc32Hash)) return hashes.Crc32Hash;
            if (!string.IsNullOrWhiteSpace(hashes.Sha256Hash)) return hashes.Sha256Hash;
            if (!string.IsNullOrWhiteSpace(hashes.QuickXorHash)) return hashes.QuickXorHash;
            return "";
        }
    }
}
