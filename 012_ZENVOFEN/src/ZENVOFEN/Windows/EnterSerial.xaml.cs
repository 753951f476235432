using System.Windows;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Takes the serial the user types. The callers store it; whether it is valid is decided by
    /// the serial and trial check when the app starts.
    /// </summary>
    public partial class EnterSerial : WindowBase
    {
        /// <summary>True when OK closed the window with a serial typed in.</summary>
        public bool serialok { get; private set; }
        public string serialtext { get; private set; }

        public EnterSerial()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            serialtext = tbSerial.Text.Trim();
            serialok = serialtext.Length > 0;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
