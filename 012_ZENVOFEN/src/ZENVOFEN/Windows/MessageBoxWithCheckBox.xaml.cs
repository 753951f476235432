/*
 * Builds a Yes/No or OK message dialog with an optional checkbox, and returns the button choice
 * through DialogResult and the checkbox state through OptionChecked. The main constructor sets the
 * captions, button visibility, checkbox, data context and texts in separate try/catch blocks, so a
 * step that throws is logged and the later steps still run. The shorter constructor forwards with
 * no secondary message and with the checkbox shown. The button handlers set DialogResult and
 * close, and the checkbox handler keeps OptionChecked in step with the control.
 */
using System;
using System.Windows;
using System.Windows.Resources;
using Infrastructure.Services;
using MAMPCore.Utility;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for MessageBoxWithCheckBox.xaml
    /// </summary>
    public partial class MessageBoxWithCheckBox : WindowBase
    {
        private IModel data
        {
            get;
            set;
        }

        public string DialogMessage { get; set; }

        public string DialogTitle { get; set; }

        public bool IsQuestionDialog { get; set; }

        public bool ShowCheckBox { get; set; }

        /// <summary>
        /// Starts from the constructor argument and is updated on every checkbox click, so the
        /// caller can read the final state after the dialog closes.
        /// </summary>
        public bool OptionChecked { get; set; }

        //Constructor for message boxes with yes/no and option to disable user confirmation for certain actions.
        public MessageBoxWithCheckBox(IModel context, string message, string title, string checkMessage, bool isQuestion, bool OptionChecked)
            : this(context, message, (string)null, title, checkMessage, isQuestion, OptionChecked, true)
        {

            // Runs only after the chained constructor has finished all of its setup, so this log
            // entry comes after that constructor's "finished" entry.
            log.Add2Log("I", "MessageBoxWithCheckBox constructor.");
        }

        /// <summary>
        /// isOkCancel only picks the button captions, while isQuestion decides whether the second
        /// button is visible at all.
        /// </summary>
        public MessageBoxWithCheckBox(IModel context, string message, string messageUnder, string title, string checkMessage, bool isQuestion, bool OptionChecked, bool showCheckBox = true, bool isOkCancel = false)
        {

            this.InitializeComponent();
            log.Add2Log("I", "InitializeComponent MessageBoxWithCheckBox start.");
            this.DialogMessage = message;
            this.DialogTitle = title;
            this.IsQuestionDialog = isQuestion;
            this.ShowCheckBox = showCheckBox;
            try
            {
                log.Add2Log("I", "Setting dialog result.");
                // Starts from a false result, so a window closed without pressing a button reports
                // no; if setting it throws, the error is logged and construction continues.
                this.DialogResult = false;
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in setting dialog result value.");
            }
            try
            {
                log.Add2Log("I", "Setting option checked.");
                this.OptionChecked = OptionChecked;
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in setting option cheked.");
            }
            try
            {
                log.Add2Log("I", "Setting ok cancel.");
                // The captions chosen here can be replaced in the next block: with isQuestion
                // false, yesbtn becomes OK whatever isOkCancel says and nobtn is collapsed, so
                // isQuestion=false with isOkCancel=true gives a single OK button.
                if (isOkCancel)
                {
                    yesbtn.Content = ZENVOFEN.Properties.Resources.MAMP_OK;
                    nobtn.Content = ZENVOFEN.Properties.Resources.MAMP_Cancel;
                }
                else
                {
                    yesbtn.Content = ZENVOFEN.Properties.Resources.MAMP_Yes;
                    nobtn.Content = ZENVOFEN.Properties.Resources.MAMP_No;
                }
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in setting ok cancel.");
            }
            try
            {
                log.Add2Log("I", "Setting option IsQuestionDialog.");
                if (IsQuestionDialog)
                {
                    this.yesbtn.Visibility = Visibility.Visible;
                    this.nobtn.Visibility = Visibility.Visible;
                }
                else
                {
                    this.yesbtn.Content = ZENVOFEN.Properties.Resources.MAMP_OK;
                    this.yesbtn.Visibility = Visibility.Visible;
                    this.nobtn.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in setting option IsQuestionDialog.");
            }
            try
            {
                log.Add2Log("I", "Setting option ShowCheckBox.");
                if (ShowCheckBox)
                {
                    this.chkOption.Visibility = Visibility.Visible;
                }
                else
                {
                    this.chkOption.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in setting option ShowCheckBox.");
            }
            // Unlike the steps around it, this assignment is not wrapped in try/catch, so an
            // exception here propagates out of the constructor; the same value is assigned again
            // in the last block.
            chkOption.IsChecked = this.OptionChecked;
            try
            {
                log.Add2Log("I", "Setting DataContext.");
                this.data = context;
                this.DataContext = context;
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in setting DataContext.");
            }
            try
            {
                log.Add2Log("I", "Setting other options.");
                txtMessage.Text = this.DialogMessage;
                // A null secondary message, which the shorter constructor always passes, becomes
                // an empty string, so the second text block shows nothing.
                this.txtMessageAdditional.Text = (messageUnder != null ? messageUnder : string.Empty);
                this.Title = title;
                chkOption.IsChecked = this.OptionChecked;
                chkOption.Content = checkMessage;
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Error in setting other options.");
            }
            log.Add2Log("I", "Finished Setting options for message box with checkbox.");
        }

        private void yesbtn_Click_1(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult also ends the dialog, and
            // ShowDialog returns this value to the caller.
            this.DialogResult = true;
            this.Close();
        }

        private void nobtn_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void chkOption_Click_1(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing it with true turns both false and null
            // (indeterminate) into false.
            if (chkOption.IsChecked==true)
            {
                OptionChecked = true;
            }
            else
            {
                OptionChecked = false;
            }
        }
    }
}
