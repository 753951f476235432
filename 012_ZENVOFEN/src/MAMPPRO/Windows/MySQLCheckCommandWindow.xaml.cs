/*
 * Runs one MySQL maintenance tool, repair, upgrade or check, chosen by commandType, and streams
 * its output into a list box. OnContentRendered sets the title and labels for that command and
 * subscribes a handler that adds each output line to the list on the UI thread. DoCommand_Click
 * builds the arguments from the decoded password and port, logs them with the password masked, and
 * starts the tool. It passes the output event and two callbacks to the process helper. Those
 * callbacks hide the progress indicator and add a finished or error line.
 */
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MAMPPRO.Windows
{
    public partial class MySQLCheckCommandWindow : WindowBase
    {
        #region EventHandler

        /// <summary>
        /// Passed to the process helper as its output channel. The handler added in
        /// OnContentRendered shows each args.message in lstCommandLines.
        /// </summary>
        public event EventHandler<ProcessEventArgs> SendChunckOfData;

        #endregion EventHandler

        public MySQLToolsCommandEnum commandType { get; set; }
        public string mysqlpassword { get; set; }

        public MySQLCheckCommandWindow(MySQLToolsCommandEnum command, string mysqlpassword)
        {
            InitializeComponent();
            commandType = command;
            this.mysqlpassword = mysqlpassword;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            SendChunckOfData += (object source, ProcessEventArgs args) =>
            {
                // Dispatcher.Invoke lets a line raised on a worker thread still reach
                // lstCommandLines, which only the UI thread may touch.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    lstCommandLines.Items.Add(args.message);
                    ScrollToLatestItem();
                }));
            };

            // Any value other than Repair or Upgrade falls through to the check texts.
            if (commandType == MySQLToolsCommandEnum.Repair)
            {
                Title = Properties.Resources.MySQLTools_RepairCaption;
                lblCommandActionHeader.Content = Properties.Resources.MySQLTools_RepairText;
                DoCommand.Content = Properties.Resources.MySQLTools_RepairCommand;
            }
            else if(commandType == MySQLToolsCommandEnum.Upgrade)
            {
                Title = Properties.Resources.MySQLTools_UpgradeCaption;
                lblCommandActionHeader.Content = Properties.Resources.MySQLTools_UpgradeText;
                DoCommand.Content = Properties.Resources.MySQLTools_UpgradeCommand;
            }
            else
            {
                Title = Properties.Resources.MySQLTools_CheckCaption;
                lblCommandActionHeader.Content = Properties.Resources.MySQLTools_CheckText;
                DoCommand.Content = Properties.Resources.MySQLTools_CheckCommand;
            }

        }

        #region event handlers

        private void CancelInstall_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DoCommand_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first means each click shows only its own run. The start line and a blank
            // separator follow.
            lstCommandLines.Items.Clear();
            lstCommandLines.Items.Add(Properties.Resources.MySQLTools_CommandStarted);
            lstCommandLines.Items.Add(string.Empty);
            ScrollToLatestItem();
            ActionInProgress.Visibility = Visibility.Visible;
            // The stored password goes through basicconverttodec, and that result is what the
            // command line receives.
            string mysqlpassword64dec = MAMPCore.Utility.Conversions.basicconverttodec(appDataSettings.mysqlpassword);

            string argumentString = string.Empty;
            if (commandType == MySQLToolsCommandEnum.Repair)
            {
                ct.Add2Log("I", "Selected repair command.");
                // Each format takes the decoded password first and the port second. The leading
                // space separates these arguments from the tool path.
                argumentString = " " + string.Format(MAMPCore.Constants.mysqlCmdRepairMysqlCommand, mysqlpassword64dec, appDataSettings.mysqlport.ToString());
            }
            else if (commandType == MySQLToolsCommandEnum.Upgrade)
            {
                ct.Add2Log("I", "Selected upgrade command.");
                argumentString = " " + string.Format(MAMPCore.Constants.mysqlCmdUpgradeMysqlCommand, mysqlpassword64dec, appDataSettings.mysqlport.ToString());
            }
            else
            {
                ct.Add2Log("I", "Selected check command.");
                argumentString = " " + string.Format(MAMPCore.Constants.mysqlCmdCheckMysqlCommand, mysqlpassword64dec, appDataSettings.mysqlport.ToString());
            }

            // Every occurrence of the password is replaced with ****, so if the password is abc,
            // each abc in the arguments is masked, even inside other text. An empty password is
            // skipped because string.Replace throws ArgumentException on an empty old value.
            string loggedArguments = string.IsNullOrEmpty(mysqlpassword64dec) ? argumentString : argumentString.Replace(mysqlpassword64dec, "****");
            ct.Add2Log("I", "Starting mysql command:" + loggedArguments);
            // Upgrade runs mysql_upgrade and the other two commands run mysqlcheck.exe, both under
            // bin\mysql\bin of the base MAMP path. The output, result and error callbacks are the
            // same for both.
            if (commandType == MySQLToolsCommandEnum.Upgrade)
            {
                ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(Settings.GetBaseMampPath(), "bin\\mysql\\bin\\mysql_upgrade", argumentString,
                                                                new ServiceHelper.HandleRequestWithResult(ResultWithString),
                                                                new ServiceHelper.HandleErrorRequest(ExceptionResult), SendChunckOfData);
            }
            else
            {
                ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(Settings.GetBaseMampPath(), "bin\\mysql\\bin\\mysqlcheck.exe", argumentString,
                                                    new ServiceHelper.HandleRequestWithResult(ResultWithString),
                                                    new ServiceHelper.HandleErrorRequest(ExceptionResult), SendChunckOfData);
            }
            ct.Add2Log("I", "Started mysql command.");
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ct.Add2Log("I", "Cancelled mysql command.");
            this.Close();
        }

        #endregion event handlers

        /// <summary>
        /// Called with the tool's result string, which is not used. It switches to the UI thread,
        /// hides the progress indicator and appends a blank line and the finished text.
        /// </summary>
        private void ResultWithString(string s)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                ActionInProgress.Visibility = Visibility.Collapsed;
                lstCommandLines.Items.Add(string.Empty);
                lstCommandLines.Items.Add(MAMPPRO.Properties.Resources.MySQLTools_CommandFinished);
                ScrollToLatestItem();
            }));
        }

        /// <summary>
        /// The exception itself is neither shown nor logged here. Only the error text is added to
        /// the list.
        /// </summary>
        private void ExceptionResult(Exception e)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                ActionInProgress.Visibility = Visibility.Collapsed;
                lstCommandLines.Items.Add(string.Empty);
                lstCommandLines.Items.Add(MAMPPRO.Properties.Resources.MySQLTools_CommandError);
                ScrollToLatestItem();
            }));
        }

        /// <summary>
        /// Selects the last line and scrolls it into view. The list must hold at least one item,
        /// since Items[Count - 1] is read. Every caller adds a line just before calling.
        /// </summary>
        private void ScrollToLatestItem()
        {
            int count = lstCommandLines.Items.Count;
            lstCommandLines.SelectedIndex = count - 1;
            lstCommandLines.ScrollIntoView(lstCommandLines.Items[lstCommandLines.Items.Count - 1]);
        }
    }
}
