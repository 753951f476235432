using System;
using System.IO;
using System.Windows.Media.Imaging;
using MAMPCore.Helpers;

namespace ZENVOFEN.Utility
{
    /// <summary>
    /// Icons of programs (browsers and the default programs) for the "open with" menus.
    /// </summary>
    public static class BrowserHelper
    {
        /// <summary>
        /// The icon that the system shows for a file, usually a program's own icon; null when the
        /// file is missing.
        /// </summary>
        public static BitmapImage GetFileIcon(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
            using (var bitmap = icon.ToBitmap())
            {
                return ImageHelper.ToBitmapImage(bitmap);
            }
        }

        /// <summary>
        /// The same icon, or null when it cannot be read (a path the system does not know, or no
        /// icon API where the app runs).
        /// </summary>
        public static BitmapImage GetFileIconSimple(string path)
        {
            try
            {
                return GetFileIcon(path);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
