/*
 * Chooses a tree icon for a TreeViewItem passed as the bound value: a drive image when its header
 * contains a backslash, a folder image when its Tag is a path to an existing directory, and a file
 * image otherwise. Any other value, or null, gives null.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using Prism.Mvvm;
using System.IO;

namespace ZENVOFEN.Converters
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class HeaderToImageConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance that markup can reference statically.
        /// </summary>
        public static HeaderToImageConverter Instance = new HeaderToImageConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) 
            {
                return null;
            }

            if (value is TreeViewItem)
            {
                TreeViewItem item = value as TreeViewItem;

                // The header test comes first, so an item whose header has a backslash gets the
                // drive image whatever its Tag holds.
                if (item.Header != null && (item.Header as string).Contains("\\")) // Yes, good old Windows-celare.
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Images/diskdrive.png"));
                }
                else
                {
                    // Directory.Exists checks the file system on each conversion, so a missing
                    // path or a path to a file falls through to the file icon.
                    if (item.Tag != null && Directory.Exists(item.Tag as string)) // Is a directory.
                    {
                        return new BitmapImage(new Uri("pack://application:,,,/Images/folder.png")); // Folder.
                    }

                    return new BitmapImage(new Uri("pack://application:,,,/Images/file_icon.png")); // File.
                }
            }

            return null;
        }

        /// <summary>
        /// Converter can't convert back to the original type value.
        /// </summary>
        /// <returns>A System.NotSupportedException exception.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
