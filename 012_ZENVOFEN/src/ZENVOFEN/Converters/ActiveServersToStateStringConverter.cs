using System;
using System.Globalization;
using System.Windows.Data;
using MAMPCore.Model;
using MAMPCore.Helpers;
using ZENVOFEN;
using MAMPCore;

/**
* Server state to string.
* Converts an ActiveServersToState value which is a sorted list of servers,
* where each element has a serverstate property,
* to the localised string that is the title of the control panel button. 
* If servers are running (i.e. if the list holds more than four servers and serverstate == 2 
* for any of the first three), returns Properties.Resources.ControlPanel_StopAll (i.e. Stop All)
* else returns Properties.Resources.ControlPanel_StartAll (i.e. Start All)
*/
namespace ZENVOFEN.Converters
{
    /// <summary>
    /// Uses the same rule as the image converter, so the button label and its image agree.
    /// </summary>
    public class ActiveServersToStateStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conditional start / stop string: 
            var activeservers = value as SortableBindingList<Server>;

            // Both the count limit and the three checked indices must stay in step with
            // ActiveServersToStateImageConverter.
            if (activeservers != null && activeservers.Count > 4)
            {
                if (activeservers[0].serverstate == 2 ||
                   activeservers[1].serverstate == 2 ||
                   activeservers[2].serverstate == 2)
                {
                    return ZENVOFEN.Properties.Resources.ControlPanel_StopAll;
                }
            }

            return ZENVOFEN.Properties.Resources.ControlPanel_StartAll;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
