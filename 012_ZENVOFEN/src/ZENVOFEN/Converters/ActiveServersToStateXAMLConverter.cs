/*
 * Multi-value converter that turns three server states into the visibility of one of a pair of
 * controls, chosen by the converter parameter.
 */
using MAMPCore.Helpers;
using MAMPCore.Model;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZENVOFEN.Converters
{
    public class ActiveServersToStateXAMLConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int serverstate1 = 0;
            int serverstate2 = 0;
            int serverstate3 = 0;

            // Only values[1] to values[3] are read; if any of them does not parse as an integer,
            // the converter returns false instead of a Visibility.
            if(!int.TryParse(values[1].ToString(), out serverstate1))
            {
                return false;
            }
            if (!int.TryParse(values[2].ToString(), out serverstate2))
            {
                return false;
            }
            if (!int.TryParse(values[3].ToString(), out serverstate3))
            {
                return false;
            }

            int control = 0;

            // A parameter that does not parse leaves control at 0. For example, states 0, 2, 0
            // give Visible with parameter 1 and Collapsed with parameter 0, and with no state at 2
            // the two results swap.
            int.TryParse(parameter.ToString(), out control);

            if (serverstate1 == 2 || serverstate2 == 2 || serverstate3 == 2)
            {
                if(control == 1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }

            if (control == 1)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
