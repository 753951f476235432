/*
 * A window that only loads its XAML and sets its title to a fixed text followed by the formatted
 * app version.
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MahApps.Metro.Controls;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Settings;
using Telerik.Windows.Controls;
using MAMPCore.Utility;
using Newtonsoft.Json;

namespace ZENVOFEN.Windows
{
    public partial class PHPVersionAdd : MetroWindow
    {
        public PHPVersionAdd()
        {
            InitializeComponent();
            Title = "Additional PHP Versions for MAMP PRO " + Settings.GetAppVersionFormated();
        }
    }
}
