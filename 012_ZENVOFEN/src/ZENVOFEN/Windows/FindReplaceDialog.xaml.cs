/*
 * Find/replace window that hands each button click to the manager it is given, which also serves
 * as the binding source; Escape closes it.
 */
using ZENVOFEN.Controls;
using System.Windows;
using System.Windows.Input;

namespace ZENVOFEN.Windows {

    /// <summary>
    /// Interaction logic for FindReplaceDialog
    /// </summary>
    public partial class FindReplaceDialog: WindowBase {

        public FindReplaceDialog(FindReplaceMgr theVM) {
            // The data context is assigned before `InitializeComponent`, so bindings created by
            // the XAML resolve against the manager from the start.
            DataContext = TheVM = theVM;
            InitializeComponent();
        }

        FindReplaceMgr TheVM;

        private void FindNextClick(object sender, RoutedEventArgs e) {
            TheVM.FindNext(false);
        }

        private void ReplaceClick(object sender, RoutedEventArgs e) {
            TheVM.Replace();
        }

        private void ReplaceAllClick(object sender, RoutedEventArgs e) {
            TheVM.ReplaceAll(true);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                Close();
            }
        }
    }
}
