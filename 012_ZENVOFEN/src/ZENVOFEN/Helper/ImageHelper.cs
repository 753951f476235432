namespace MAMPCore.Helpers
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Media.Imaging;

    public static class ImageHelper
    {
        /// <summary>The bitmap as a WPF image (PNG, so transparency stays), usable from any thread.</summary>
        public static BitmapImage ToBitmapImage(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                // The PNG was just written, so the stream sits at its end; without the rewind the
                // decoder would find no data.
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes during EndInit, so the image stays valid after the using disposes
                // the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
