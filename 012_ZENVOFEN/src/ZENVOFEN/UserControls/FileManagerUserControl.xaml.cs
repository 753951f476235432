using System.Windows.Controls;

namespace ZENVOFEN.UserControls
{
    /// <summary>
    /// Interaction logic for FileManagerUserControl.xaml
    /// </summary>
    public partial class FileManagerUserControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the tree view starts out empty.
        /// </summary>
        public FileManagerUserControl()
        {
            InitializeComponent();
        }
    }
}
