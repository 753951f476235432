/*
 * Shows a line number string in the tbLinenumber text block, which both the dependency property
 * and the plain LineNumber property write to directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZENVOFEN.UserControls
{
    /// <summary>
    /// Interaction logic for LineNumbersUserControl.xaml
    /// </summary>
    public partial class LineNumbersUserControl : UserControl
    {
        /// <summary>
        /// The change callback copies each new value into tbLinenumber.Text, so a bound value shows
        /// up at once.
        /// </summary>
        public static DependencyProperty LineNumberProperty = DependencyProperty.Register("LineNumber", typeof(string), typeof(LineNumbersUserControl),
            new PropertyMetadata(null, (d, e) => ((LineNumbersUserControl)d).tbLinenumber.Text = (string)e.NewValue));

        public LineNumbersUserControl()
        {
            InitializeComponent();
        }

        public string LineNumber
        {
            // Reads and writes the text block itself, not the dependency property's stored value.
            get { return tbLinenumber.Text; }
            set { tbLinenumber.Text = value; }
        }
    }
}
