/*
 * Loads the image file named by the bound string and letterboxes it into a 640 by 480 bitmap,
 * scaled to fit with its aspect ratio kept and centred. It then returns the result as a WPF
 * BitmapImage through ImageHelper.
 */
using MAMPCore.Helpers;
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;

namespace ZENVOFEN.Helper
{
    public class ResizeImageConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            string fileName = value as string;
            var width = 640;
            var height = 480;
            SolidBrush blackBrush = new SolidBrush(Color.Transparent);

            Bitmap srcBmp = new Bitmap(fileName);

            // The smaller of the two scale factors makes the image fit both ways. For example, a
            // 1280 by 720 source gives min(0.5, 0.667) = 0.5, so it is drawn at 640 by 360 at
            // offset (0, 60).
            float ratio = Math.Min((float)width / srcBmp.Width, (float)height / srcBmp.Height);
            //write the back ground color
            var bmp = new Bitmap((int)width, (int)height);
            Graphics graph = Graphics.FromImage(bmp);
            int newWidth = (int)(srcBmp.Width * ratio);
            int newHeight = (int)(srcBmp.Height * ratio);
            graph.FillRectangle(blackBrush, new RectangleF(0, 0, width, height));
            graph.DrawImage(srcBmp, new Rectangle(((int)width - newWidth) / 2, ((int)height - newHeight) / 2, newWidth, newHeight));
            srcBmp.Dispose();
            return ImageHelper.ToBitmapImage(bmp);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
