/*
 * Shows a caller-supplied title and message, with an OK button that closes the window and a
 * hyperlink that opens the constructor's link through OpenDocumentOnSystemExt.
 */
using Infrastructure;
using ZENVOFEN;
using System.Windows;
using System.Windows.Navigation;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for MessageBoxPHPIconOk.xaml
    /// </summary>
    public partial class MessageBoxPHPIconOk : WindowBase
    {
        string title;
        string Message;
        string hyperlink;
        public MessageBoxPHPIconOk()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so txtMessage exists before its text
        /// is set.
        /// </summary>
        public MessageBoxPHPIconOk(string title,string Message,string hyperlink) : this()
        {
            this.Message = Message;
            this.hyperlink = hyperlink;
            this.Title = title;
            this.txtMessage.Text = this.Message;
        }

        private void yesbtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link stored by the constructor, not the event's URI.
            OpenDocumentOnSystemExt(this.hyperlink);
        }
    }
}
