using System.Windows.Controls;

namespace ModuleEditorSettings.Views
{
    /// <summary>
    /// Interaction logic for ViewEditorSettings.xaml
    /// </summary>
    public partial class ViewEditorSettings : UserControl
    {
        public ViewEditorSettings()
        {
            // Builds the XAML tree, so txtGuide and txtIndentWidth are null before this call.
            InitializeComponent();
        }
    }
}
