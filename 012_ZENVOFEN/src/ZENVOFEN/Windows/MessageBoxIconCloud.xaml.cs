/*
 * Shows a dialog in one of two layouts: a single confirmation with caller-supplied texts and
 * caption, or a yes/no question panel. The caller passes the informative flag, the texts and an
 * optional event aggregator to the constructor, and the layout is applied once content has
 * rendered. The buttons record the choice in clickedYes and clickedNo, then close the window.
 * Pressing yes also publishes an OpenLogAggregator event with the DropBoxLocation type when an
 * aggregator was given.
 */
using System;
using System.Windows;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for MessageBoxIconCloud.xaml
    /// </summary>
    public partial class MessageBoxIconCloud : WindowBase
    {
        private Prism.Events.IEventAggregator eventAggregator;
        /// <summary>
        /// Both flags stay false if the window is closed without either button, so callers can tell
        /// a dismissal from a no.
        /// </summary>
        public bool clickedYes { get; set; }
        public bool clickedNo { get; set; }
        private bool informative;
        public string Message { get; set; }
        public string MessageAdditional { get; set; }
        public string Caption { get; set; }

        public MessageBoxIconCloud()
        {
            InitializeComponent();
    }
        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs before the fields
        /// are set; a null eventAggregator is allowed.
        /// </summary>
        public MessageBoxIconCloud(bool informative, string Message, string MessageAdditional, string Caption, Prism.Events.IEventAggregator eventAggregator) :this()
        {
            this.informative = informative;
            this.Message = Message;
            this.MessageAdditional = MessageAdditional;
            this.Caption = Caption;
            this.eventAggregator = eventAggregator;
        }

        /// <summary>
        /// In question mode the supplied message, extra text and caption are not applied to the
        /// controls, so whatever the XAML defines is shown.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            if (informative)
            {
                stckQuestions.Visibility = Visibility.Collapsed;
                stckOnlyConfirm.Visibility = Visibility.Visible;
                txtMessage.Text = Message;
                txtMessageAdditional.Text = MessageAdditional;
                Title = Caption;
            }
            else
            {
                stckQuestions.Visibility = Visibility.Visible;
                stckOnlyConfirm.Visibility = Visibility.Collapsed;
            }
        }

        private void yesbtn_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional skips the whole GetEvent and Publish chain when no aggregator
            // was passed, as with the parameterless constructor.
            eventAggregator?.GetEvent<Infrastructure.Aggregators.OpenLogAggregator>().Publish(Infrastructure.Model.LogOpenType.DropBoxLocation);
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
