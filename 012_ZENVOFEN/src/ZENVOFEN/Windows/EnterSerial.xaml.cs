using System.Collections.Generic;
using System.Windows;
using MAMPCore.Model;
using MAMPCore.Utility;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Takes the serial the user types. The callers store it only when it is valid.
    /// </summary>
    public partial class EnterSerial : WindowBase
    {
        /// <summary>
        /// True when OK closed the window with a serial that the serial and trial check accepts as
        /// the stored row (AppUtility.IsBought); it accepts none.
        /// </summary>
        public bool serialok { get; private set; }
        public string serialtext { get; private set; }

        public EnterSerial()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            serialtext = tbSerial.Text.Trim();
            serialok = AppUtility.IsBought(new List<phpcachesdataelva> { new phpcachesdataelva { id = 1, text = serialtext } });
            if (!serialok)
            {
                MessageBox.Show(this, ZENVOFEN.Properties.Resources.Splash_SerialNotValid, ZENVOFEN.Properties.Resources.Splash_SerialMessageCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
