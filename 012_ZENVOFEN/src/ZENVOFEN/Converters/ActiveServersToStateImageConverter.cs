/*
 * Picks the start or stop button image for a list of servers. It uses the stop image when the list
 * holds more than four servers and any of the first three has serverstate 2, and the start image
 * otherwise, including for null or non-list input.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using MAMPCore.Model;
using MAMPCore.Helpers;
using System.Diagnostics;

namespace ZENVOFEN.Converters
{
    public class ActiveServersToStateImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conditional start / stop image: 
            var activeservers = value as SortableBindingList<Server>;

            Uri uri = new Uri("pack://application:,,,/Media/start.png"); // Start image.

            if (activeservers !=null && activeservers.Count > 4)
            {
                if (activeservers[0].serverstate == 2 ||
                   activeservers[1].serverstate == 2 ||
                   activeservers[2].serverstate == 2)
                {
                    uri = new Uri("pack://application:,,,/Media/stop2.png"); // Stop image.
                }
            }

            // A new BitmapImage is built on each call from the chosen pack URI.
            return new BitmapImage(uri);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
