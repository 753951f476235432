using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZENVOFEN.WPFConverter
{
    /// <summary>
    /// Shows the start-up state in the question and waiting boxes: a path becomes an image where
    /// an image is asked for, any other value becomes its text. A missing value shows nothing.
    /// </summary>
    public class QuestionCloudConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }
            if (typeof(ImageSource).IsAssignableFrom(targetType))
            {
                return value as ImageSource ?? new BitmapImage(new Uri(value.ToString(), UriKind.RelativeOrAbsolute));
            }
            return targetType == typeof(string) ? value.ToString() : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
