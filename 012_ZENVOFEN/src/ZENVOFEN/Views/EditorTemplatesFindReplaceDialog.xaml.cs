using System.Windows;
using ZENVOFEN.ViewModels;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// Find and replace for one editor document, bound to its view model's search terms, options
    /// and commands.
    /// </summary>
    public partial class EditorTemplatesFindReplaceDialog : Window
    {
        public EditorTemplatesFindReplaceDialog(FileViewModel fileViewModel)
        {
            DataContext = fileViewModel;
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
