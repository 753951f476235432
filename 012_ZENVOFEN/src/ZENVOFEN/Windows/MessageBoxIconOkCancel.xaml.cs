/*
 * Shows an OK/Cancel dialog in one of two modes: informative, with message, extra text and caption
 * from the caller, or a default mode that fills a resource text with the app version. The mode is
 * applied once content has rendered. The buttons set clickedYes or clickedNo and close the window;
 * in the default mode, yes first passes a fixed address to OpenDocumentOnSystemExt.
 */
using MAMPCore.Settings;
using System;
using System.Windows;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for MessageBoxIconOkCancel.xaml
    /// </summary>
    public partial class MessageBoxIconOkCancel : WindowBase
    {

        /// <summary>
        /// Both flags stay false if the window is closed without either button.
        /// </summary>
        public bool clickedYes { get; set; }
        public bool clickedNo { get; set; }
        private bool informative;
        public string Message { get; set; }
        public string MessageAdditional { get; set; }
        public string Caption { get; set; }

        public MessageBoxIconOkCancel()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains to the parameterless constructor, which leaves informative false and so selects
        /// the default mode.
        /// </summary>
        public MessageBoxIconOkCancel(bool informative, string Message, string MessageAdditional, string Caption):this()
        {
            this.informative = informative;
            this.Message = Message;
            this.MessageAdditional = MessageAdditional;
            this.Caption = Caption;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            if (informative)
            {
                txtMessage.Text = Message;
                txtMessageAdditional.Text = MessageAdditional;
                Title = Caption;
            }
            else
            {
                // Formats the resource text with the app version as its single argument;
                // MessageAdditional and Caption are ignored in this mode.
                txtMessage.Text = string.Format(ZENVOFEN.Properties.Resources.General_MAMPNotFoundTextMain, Settings.GetAppVersionFormated());
            }
        }

        private void yesbtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the default mode opens the address; in both modes the choice is then recorded
            // and the window closes.
            if(!informative)
            {
                OpenDocumentOnSystemExt("http://www.webstack.example");
            }
                clickedYes = true;
                clickedNo = false;
                Close();
            }

        private void nobtn_Click(object sender, RoutedEventArgs e)
        {
            clickedYes = false;
            clickedNo = true;
            Close();
        }
    }
    
}
