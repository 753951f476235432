/*
 * Shows an element only when the bound collection of file view models is empty, and collapses it
 * otherwise.
 */
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Utility;
using ZENVOFEN.ViewModels;
using ZENVOFEN.ViewModels.Base;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZENVOFEN.Converters
{
    public class FilesEditorToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int foldermode = 0;

            // values[1] is parsed into foldermode, which stays 0 when it is null or not numeric;
            // the result below depends only on values[0].
            if (values[1] != null)
            {
                int.TryParse(values[1].ToString(), out foldermode);
            }

            // A null values[0], or one that is not a ReadOnlyObservableCollection of
            // FileBaseViewModel, gives Collapsed.
            if (values[0] != null)
            {
                var fvm = values[0] as ReadOnlyObservableCollection<FileBaseViewModel>;
                if (fvm != null)
                {
                    if (fvm.Count == 0)
                    {
                        return Visibility.Visible;
                    }
                }
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
