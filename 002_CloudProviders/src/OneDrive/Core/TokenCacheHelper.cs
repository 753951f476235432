/*
 * Persists MSAL's user token cache in one file encrypted with DPAPI for the current Windows user.
 * EnableSerialization registers two handlers. Before each cache access, the file is read,
 * decrypted and loaded into MSAL. After an access that changed the cache, the cache is serialised,
 * encrypted and written back. A file that cannot be read or written is deleted. Reads, writes and
 * deletes, including Clear, share one lock.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Identity.Client;

namespace CloudProviders.OneDrive.Core
{
    public static class TokenCacheHelper
    {
        /// <summary>
        /// CacheFilePath is rebuilt on every access, so a change to Filename applies to all later
        /// reads and writes.
        /// </summary>
        public static string Filename { get; set; } = $".msalcache.bin3";
        private static readonly object FileLock = new object();


        #region Caching
        /// <summary>
        /// The directory is found as in the delta link cache: the folder of the assembly or of
        /// CacheContainer, plus a trailing backslash, followed by Filename.
        /// </summary>
        public static string CacheFilePath
        {
            get
            {
                string executingLocation = Assembly.GetExecutingAssembly().Location;

                // For Syncing purposes we use a special User-accessible folder.
                if (GlobalCloudConfig.CacheContainer != null) executingLocation = GlobalCloudConfig.CacheContainer;

                executingLocation = Path.GetDirectoryName(executingLocation);

                // Check if exists
                try
                {
                    if (!Directory.Exists(executingLocation))
                        Directory.CreateDirectory(executingLocation);
                }
                catch { } // This folder SHOULD exist, unless you build a new OS using this, in which case you should disable this line. >:(

                // Ensure last char is a backslash.
                if (!executingLocation.EndsWith("\\"))
                    executingLocation += "\\";

                return executingLocation + Filename;
            }
        }

        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                string path = CacheFilePath;

                try
                {
                    // A missing file passes null, which gives MSAL an empty cache.
                    args.TokenCache.DeserializeMsalV3(File.Exists(path)
                    ? ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser)
                    : null);

                }
                catch (Exception)
                {
                    // An unreadable or undecryptable file is removed, so the next write starts a
                    // fresh cache.
                    if (File.Exists(path))
                        File.Delete(path);
                }
            }
        }

        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // Nothing is written when the access left the cache unchanged.
            if (args.HasStateChanged)
            {
                string path = CacheFilePath;
                lock (FileLock)
                {
                    // reflect changesgs in the persistent store
                    try
                    {
                        // Check if the file exist. If not, create it!
                        if (!File.Exists(path))
                        {
                            File.Create(path).Close();
                        }

                        // Write out the changes.
                        File.WriteAllBytes(path,
                            ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
                    }
                    catch (Exception)
                    {
                        // ERROR MAN! CLEAR THIS FILE!
                        if (File.Exists(path))
                            File.Delete(path);
                    }
                }
            }
        }

        internal static void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        public static void Clear()
        {
            lock (FileLock)
            {
                string path = CacheFilePath;
                if (File.Exists(path)) File.Delete(path);
            }
        }

        #endregion
    }
}
