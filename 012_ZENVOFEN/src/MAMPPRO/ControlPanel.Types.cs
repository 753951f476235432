using Xceed.Wpf.Toolkit;
// System libs
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

using AutoMapper;
using Logger;
using MAMPPRO.Helper;
using MAMPPRO.Model;
using System.Windows.Threading;
namespace MAMPPRO
{
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Marks what the panel does after a PHP setting is applied: nothing, or start a
        /// reconfiguration. noaction is the first member, so it is the default value.
        /// </summary>
        private enum PostPHPSetActions
        {
            noaction,
            startreconfigure
        }

        //  a delegate is required in order to set the text of TextBlock from another thread
        private delegate void TextSetterDelegate(TextBlock tb, string text);
    }
}
