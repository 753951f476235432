/*
 * Maps a bound file name to a cached image on disk and loads it, logging each step to file. The
 * name is Base64-encoded to form the cache file name under the base path's images cache folder. If
 * that file is missing, the converter logs an error and returns null, as it also does for a null
 * value.
 */
using MAMPCore.Settings;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ZENVOFEN.Helper
{
    class URLToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast requires the value to be a string or null.
            string wpfilename = (string)value;

            Logger.ILogger amplog = new Logger.LoggerToFile();

            amplog.AddToLog("I", "Entered convert method.");

            if (wpfilename != null)
            {
                amplog.AddToLog("I", string.Format("Filename is: " + wpfilename));

                wpfilename = MAMPCore.Utility.Conversions.EncodeBase64(wpfilename);

                amplog.AddToLog("I", string.Format("Encoded filename is: " + wpfilename));

                var path = Settings.GetBaseMampPath() + @"\" + MAMPCore.Constants.mampinstaller_app + @"\" + MAMPCore.Constants.cachefolder + @"\images\" + wpfilename;

                amplog.AddToLog("I", string.Format("Path to filename is: " + path));

                if (File.Exists(path) == true)
                {
                    amplog.AddToLog("I", string.Format("File exists: {0}", path));

                    var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);

                    var bitmap = new BitmapImage();

                    bitmap.BeginInit();
                    
                    bitmap.StreamSource = fileStream;
                    // OnLoad makes the image read the whole stream during EndInit, which is why
                    // the stream can be disposed straight after.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    fileStream.Dispose();

                    amplog.AddToLog("I", "Loaded bitmap.");

                    return bitmap;
                }
                else
                {
                    amplog.AddToLog("E", "File does not exist: " + path);
                }
            }

            return null;
        }

        /// <summary>
        /// Converting back only logs the call and returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Logger.ILogger amplog = new Logger.LoggerToFile();
            amplog.AddToLog("I", "Convert back called.");
            return null;
        }
    }
}
