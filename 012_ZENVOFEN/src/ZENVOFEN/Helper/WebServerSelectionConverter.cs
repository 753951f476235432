/*
 * Binds a boolean that selects between two web servers to a pair of radio buttons. Parameter 1
 * marks the button for the true choice, and any other number marks the button for the false
 * choice.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZENVOFEN.Helper
{
    public class WebServerSelectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool and the parameter must parse as an integer, because
            // both conversions here throw otherwise.
            bool boolvalue = (bool)value;

            if (int.Parse(parameter.ToString()) == 1)
            {
                /* I.e. Nginx */
                if (boolvalue == true)
                {
                    return true;
                }

                return false;
            }
            else
            {
                /* I.e. Apache */
                if (boolvalue == false)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Only a checked button writes back: with parameter 1 it returns true and with 0 it
        /// returns false. An unchecked button, another number or a non-numeric parameter gives
        /// Binding.DoNothing, so the source keeps its value, and a null parameter returns false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int p = 0;

            if (parameter == null)
            {
                return false;
            }

            bool checkvalue = System.Convert.ToBoolean(value);

            if (Int32.TryParse(parameter.ToString(), out p))
            {
                if (p == 1)
                {
                    if (checkvalue == true)
                    {
                        return true;
                    }
                }

                if (p == 1 && checkvalue == false)
                {
                    return Binding.DoNothing;
                }

                if (p == 0)
                {
                    if (checkvalue == true)
                    {
                        return false;
                    }
                }

                if (p == 0)
                {
                    return Binding.DoNothing;
                }
            }
            return Binding.DoNothing;
        }
    }
}
