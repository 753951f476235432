/*
 * Builds a modal message dialog with a main message, an optional second message below it, an
 * optional check box and one or two buttons. The constructor stores its arguments and then sets
 * the button labels, button visibility, check box and texts. Each of those steps is guarded on its
 * own, so a failure is logged and the remaining steps still run. The button handlers set the
 * dialog result and close the window. The check box handler keeps OptionChecked matched to the
 * box, so the caller reads both OptionChecked and the result once the dialog returns.
 */
namespace MAMPPRO.Windows
{
    using System.Windows;
    using MAMPPRO.Model;
    using MAMPPRO.Properties;

    /// <summary>
    /// Interaction logic for MessageBoxWithCheckBox.xaml
    /// </summary>
    public partial class MessageBoxWithCheckBox : WindowBase
    {
        /// <summary>
        /// DataContext for window.
        /// </summary>
        private MAMPPRO.Model.Model data
        {
            // Kept alongside DataContext; within this class it is only assigned, during setup.
            get; set;
        }

        /// <summary>
        /// Dialog Message.
        /// </summary>
        public string DialogMessage
        {
            get; set;
        }

        /// <summary>
        /// Dialog Title.
        /// </summary>
        public string DialogTitle
        {
            get; set;
        }

        /// <summary>
        /// This message is Question.
        /// </summary>
        public bool IsQuestionDialog
        {
            get; set;
        }

        /// <summary>
        /// Checkbox visible.
        /// </summary>
        public bool ShowCheckBox
        {
            get; set;
        }

        /// <summary>
        /// Option check box value.
        /// </summary>
        public bool OptionChecked
        {
            // Starts as the constructor argument and is rewritten on every check box click, so
            // after the dialog closes it holds the box's last state, even when the box was hidden.
            get; set;
        }

        /// <summary>
        /// Initializes a new instance of the MessageBoxWithCheckBox class.
        /// </summary>
        /// <param name="context">Data model.</param>
        /// <param name="message">Message.</param>
        /// <param name="title">Title.</param>
        /// <param name="checkMessage">Option check box message.</param>
        /// <param name="isQuestion">Question dialog.</param>
        /// <param name="OptionChecked">Check box option.</param>
        public MessageBoxWithCheckBox(MAMPPRO.Model.Model context, string message, string title, string checkMessage, bool isQuestion, bool OptionChecked)
            :
            this(context, message, null, title, checkMessage, isQuestion, OptionChecked, true, false)
        {
            // The chained constructor has already finished here, with no second message, the check
            // box shown and Yes/No labels chosen.
            ct.Add2Log("I", "MessageBoxWithCheckBox constructor.");
        }

        /// <summary>
        /// Initializes a new instance of the MessageBoxWithCheckBox class.
        /// </summary>
        /// <param name="context">Data model.</param>
        /// <param name="message">Message.</param>
        /// <param name="messageUnder">Message.</param>
        /// <param name="title">Title.</param>
        /// <param name="checkMessage">Option check box message.</param>
        /// <param name="isQuestion">Question dialog.</param>
        /// <param name="OptionChecked">Check box option.</param>
        /// <param name="showCheckBox">Show checkbox.</param>
        /// <param name="isOkCancel">Show ok - cancel.</param>
        public MessageBoxWithCheckBox(MAMPPRO.Model.Model context, string message, string messageUnder, string title, string checkMessage, bool isQuestion, bool OptionChecked, bool showCheckBox = true, bool isOkCancel = false)
        {
            this.InitializeComponent();
            ct.Add2Log("I", "InitializeComponent MessageBoxWithCheckBox start.");

            this.DialogMessage = message;
            this.DialogTitle = title;
            this.IsQuestionDialog = isQuestion;
            this.ShowCheckBox = showCheckBox;

            try
            {
                ct.Add2Log("I", "Setting dialog result.");
                // Presets a negative result before any button is pressed; if this assignment
                // throws, the error is only logged and setup carries on.
                this.DialogResult = false;
            }
            catch (System.Exception)
            {
                ct.Add2Log("E", "Error in setting dialog result value.");
            }

            try
            {
                ct.Add2Log("I", "Setting option checked.");
                this.OptionChecked = OptionChecked;
            }
            catch (System.Exception)
            {
                ct.Add2Log("E", "Error in setting option cheked.");
            }

            try
            {
                ct.Add2Log("I", "Setting ok cancel.");
                // For example, isOkCancel true with isQuestion true gives OK and Cancel buttons,
                // while false gives Yes and No.
                if (isOkCancel)
                {
                    this.yesbtn.Content = Properties.Resources.MAMP_OK;
                    this.nobtn.Content = Properties.Resources.MAMP_Cancel;
                }
                else
                {
                    this.yesbtn.Content = Properties.Resources.MAMP_Yes;
                    this.nobtn.Content = Properties.Resources.MAMP_No;
                }
            }
            catch (System.Exception)
            {
                ct.Add2Log("E", "Error in setting ok cancel.");
            }

            try
            {
                ct.Add2Log("I", "Setting option IsQuestionDialog.");
                if (this.IsQuestionDialog)
                {
                    this.yesbtn.Visibility = Visibility.Visible;
                    this.nobtn.Visibility = Visibility.Visible;
                }
                else
                {
                    // A non-question dialog always labels its first button OK, replacing whichever
                    // label was picked above. The second button is Hidden rather than Collapsed,
                    // so it keeps its layout space.
                    this.yesbtn.Content = Properties.Resources.MAMP_OK;
                    this.yesbtn.Visibility = Visibility.Visible;
                    this.nobtn.Visibility = Visibility.Hidden;
                }
            }
            catch (System.Exception)
            {
                ct.Add2Log("E", "Error in setting option IsQuestionDialog.");
            }

            try
            {
                ct.Add2Log("I", "Setting option ShowCheckBox.");
                if (this.ShowCheckBox)
                {
                    this.chkOption.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the box's space in the layout; its checked state is still set
                    // below and still reported through OptionChecked.
                    this.chkOption.Visibility = Visibility.Hidden;
                }
            }
            catch (System.Exception)
            {
                ct.Add2Log("E", "Error in setting option ShowCheckBox.");
            }

            // The checked state is applied here outside any guard, and it is applied again
            // together with the label in the final step.
            this.chkOption.IsChecked = this.OptionChecked;
            try
            {
                ct.Add2Log("I", "Setting DataContext.");
                this.data = context;
                this.DataContext = context;
            }
            catch (System.Exception)
            {
                ct.Add2Log("E", "Error in setting DataContext.");
            }

            try
            {
                ct.Add2Log("I", "Setting other options.");
                this.txtMessage.Text = this.DialogMessage;
                // A null second message becomes an empty string, so the lower text block shows
                // nothing.
                this.txtMessageAdditional.Text = messageUnder == null ? string.Empty : messageUnder;
                this.Title = title;
                this.chkOption.IsChecked = this.OptionChecked;
                this.chkOption.Content = checkMessage;
            }
            catch (System.Exception)
            {
                ct.Add2Log("E", "Error in setting other options.");
            }

            ct.Add2Log("I", "Finished Setting options for message box with checkbox.");
        }
    
        private void yesbtn_Click_1(object sender, RoutedEventArgs e)
        {
            // True tells the caller that the affirmative button was pressed, whether it reads Yes
            // or OK.
            this.DialogResult = true;
            this.Close();
        }

        private void nobtn_Click_1(object sender, RoutedEventArgs e)
        {
            // Only reachable in question dialogs, because the second button is hidden otherwise.
            this.DialogResult = false;
            this.Close();
        }

        private void chkOption_Click_1(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; a null (indeterminate) state counts as unchecked, so
            // OptionChecked becomes true only when the value is exactly true.
            if (this.chkOption.IsChecked.HasValue && this.chkOption.IsChecked.Value)
            {
                this.OptionChecked = true;
            }
            else
            {
                this.OptionChecked = false;
            }
        }
    }
}
