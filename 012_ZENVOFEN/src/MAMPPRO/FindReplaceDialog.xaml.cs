/*
 * Shows a find-and-replace dialog whose buttons forward to the FindReplaceMgr passed in, which
 * also serves as the data context for the XAML bindings. Find Next passes false and Replace All
 * passes true; pressing Escape closes the window.
 */
using MAMPPRO.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MAMPPRO
{
    /// <summary>
    /// Interaction logic for FindReplaceDialog.xaml
    /// </summary>
    public partial class FindReplaceDialog : WindowBase
    {
        private FindReplaceMgr TheVM;

        public FindReplaceDialog(FindReplaceMgr theVM)
        {
            // The manager is stored for the click handlers and assigned as DataContext before
            // InitializeComponent, so the bindings created from XAML find it already in place.
            this.DataContext = TheVM = theVM;
            InitializeComponent();
        }

        private void FindNextClick(object sender, RoutedEventArgs e)
        {
            TheVM.FindNext(false);
        }

        private void ReplaceClick(object sender, RoutedEventArgs e)
        {
            TheVM.Replace();
        }

        private void ReplaceAllClick(object sender, RoutedEventArgs e)
        {
            TheVM.ReplaceAll(true);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
