/*
 * An empty window class whose constructor does nothing, not even InitializeComponent, so this code
 * loads no XAML content.
 */
using System.Windows.Forms;

using System.Windows;
using System.Windows.Controls;


using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using ZENVOFEN.Utility;


namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for StartWindow.xaml
    /// </summary>
    public partial class StartWindow : WindowBase
    {
        public StartWindow()
        {
        }
    }
}
