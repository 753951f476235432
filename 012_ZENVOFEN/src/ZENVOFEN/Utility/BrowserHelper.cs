using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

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
            using (var stream = new MemoryStream())
            {
                var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                stream.Position = 0;

                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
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
