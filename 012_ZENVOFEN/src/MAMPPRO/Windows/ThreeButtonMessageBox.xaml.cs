/*
 * Modal notice that serves either as a demo reminder or as an expired-version notice, chosen by
 * the constructor's demo flag. Callers read its public properties after ShowDialog: ShutItDown
 * after the first button, and EnteringSerial with serialtext after a valid serial is entered in
 * EnterSerial. The third button opens the store page and leaves the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for ThreeButtonMessageBox.xaml
    /// </summary>
    public partial class ThreeButtonMessageBox : WindowBase
    {
        /// <summary>
        /// Fixed at construction; it selects the texts and decides what the first button puts in
        /// ShutItDown.
        /// </summary>
        private bool IsDemo { get; set; }
        public bool EnteringSerial { get; set; }
        public string serialtext { get; set; }
        /// <summary>True when the expired notice was closed with Quit.</summary>
        public bool ShutItDown { get; set; }

        public ThreeButtonMessageBox(bool demo, DateTime dt)
        {
            InitializeComponent();
            IsDemo = demo;
            if (!IsDemo)
            {
                firstbtn.Content =  ZENVOFEN.Properties.Resources.DemoVersion_Quit;
                txtHeadline.Text = ZENVOFEN.Properties.Resources.DemoVersion_Expired;
                txtMessage.Text = ZENVOFEN.Properties.Resources.DemoVersion_ExpiredMessage;
                UnderMessage.Text = ZENVOFEN.Properties.Resources.DemoVersion_ExpiredVisitStore;
            }
            else
            {
                firstbtn.Content =  ZENVOFEN.Properties.Resources.DemoVersion_Demo;
                txtHeadline.Text = ZENVOFEN.Properties.Resources.DemoVersion_DemoVersion;
                // The date is converted with ToLocalTime before formatting, so a UTC expiry date
                // is shown in the user's time zone.
                txtMessage.Text = ZENVOFEN.Properties.Resources.DemoVersion_WillWorkUntil + " " + dt.ToLocalTime().ToShortDateString() + ".";
                UnderMessage.Text = ZENVOFEN.Properties.Resources.DemoVersion_ObtainSerial;
            }
        }

        private void firstbtn_Click_1(object sender, RoutedEventArgs e)
        {
            this.EnteringSerial = false;
            // In demo mode this is false and the caller continues; in the expired notice it is
            // true, which tells the caller to quit.
            this.ShutItDown = !IsDemo;
            this.DialogResult = true;
            this.Close();
        }

        private void secbtn_Click_1(object sender, RoutedEventArgs e)
        {
            this.EnteringSerial = false;
            EnterSerial es = new EnterSerial();
            es.ShowDialog();
            // When no valid serial comes back, the dialog stays open and serialtext is cleared so
            // that the caller cannot read an earlier serial.
            if (es.serialok) //enterserial window has closed valid serial is entered
            { 
               this.EnteringSerial = true;
               this.serialtext = es.serialtext;
               this.DialogResult = true;
               this.Close();
            }
            else
            {
                this.serialtext = null;
            }
        }

        private void thrdbtn_Click_1(object sender, RoutedEventArgs e)
        {
            // Sets no DialogResult, so the dialog stays open after the page is opened.
            this.OpenDocumentOnSystemExt("http://www.vendor.example/winstore");
        }
    }
}
