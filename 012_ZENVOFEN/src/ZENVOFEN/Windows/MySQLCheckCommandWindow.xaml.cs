/*
 * Runs one MySQL maintenance command (check, repair or upgrade, chosen at construction) and shows
 * its output line by line in a list. Once the window has rendered, it sets the captions for the
 * chosen command and attaches a handler to SendChunckOfData that moves each output message onto
 * the UI thread. DoCommand_Click builds the argument string from the stored settings, logs it with
 * the password masked, and starts mysqlcheck.exe or mysql_upgrade through ProcessStartHelper,
 * passing the event along with completion and error callbacks. Those callbacks hide the progress
 * indicator and add a finished or error line, also through the dispatcher.
 */
using System;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using System.Windows.Threading;

namespace ZENVOFEN.Windows
{
    public partial class MySQLCheckCommandWindow: WindowBase
    {
        public MySQLToolsCommandEnum commandType { get; set; }
                        
        /// <summary>
        /// Passed to the process helper, which raises it with output messages; the window attaches
        /// its only handler in OnContentRendered.
        /// </summary>
        public event EventHandler<ProcessEventArgs> SendChunckOfData;

        public string mysqlpassword { get; set; }

        public MySQLCheckCommandWindow(MySQLToolsCommandEnum command, string mysqlpassword)
        {
            this.InitializeComponent();
            this.commandType = command;
            this.mysqlpassword = mysqlpassword;

        }

        //Gets send when window has loaded and rendering is finished
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // The handler runs on whichever thread raises the event, so it uses Dispatcher.Invoke
            // to reach the ListBox, which belongs to the UI thread.
            SendChunckOfData += (source, args) =>
            {                
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    lstCommandLines.Items.Add(args.message);
                    ScrollToLatestItem();
                    })
                );

            };
            // Any command other than Repair or Upgrade falls through to the check texts.
            if (commandType == MySQLToolsCommandEnum.Repair)
            {
                this.Title = ZENVOFEN.Properties.Resources.MySQLTools_RepairCaption;
                this.lblCommandActionHeader.Content = ZENVOFEN.Properties.Resources.MySQLTools_RepairText;
                this.DoCommand.Content = ZENVOFEN.Properties.Resources.MySQLTools_RepairCommand;
            }
            else if (commandType == MySQLToolsCommandEnum.Upgrade)
            {
                this.Title = ZENVOFEN.Properties.Resources.MySQLTools_UpgradeCaption;
                this.lblCommandActionHeader.Content = ZENVOFEN.Properties.Resources.MySQLTools_UpgradeText;
                this.DoCommand.Content = ZENVOFEN.Properties.Resources.MySQLTools_UpgradeCommand;
            }
            else
            {
                
                this.Title = ZENVOFEN.Properties.Resources.MySQLTools_CheckCaption;
                this.lblCommandActionHeader.Content = ZENVOFEN.Properties.Resources.MySQLTools_CheckText;
                this.DoCommand.Content = ZENVOFEN.Properties.Resources.MySQLTools_CheckCommand;
            }                       
        }

        private void CancelInstall_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void DoCommand_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            lstCommandLines.Items.Clear();
            lstCommandLines.Items.Add(ZENVOFEN.Properties.Resources.MySQLTools_CommandStarted);
            lstCommandLines.Items.Add(string.Empty);
            ScrollToLatestItem();
            ActionInProgress.Visibility = System.Windows.Visibility.Visible;
            // The password is taken from appDataSettings and passed through
            // Conversions.basicconverttodec before it is formatted into the arguments.
            string mysqlPassDecoded = Conversions.basicconverttodec(appDataSettings.mysqlpassword);

            string commandArgs = string.Empty;

            if (commandType == MySQLToolsCommandEnum.Repair)
            {
                log.Add2Log("I","Selected repair command.");
                // Each Constants format gets the converted password as argument 0 and the port as
                // argument 1, and a space is put in front of the result.
                commandArgs = " " + string.Format(Constants.mysqlCmdRepairMysqlCommand, mysqlPassDecoded, appDataSettings.mysqlport.ToString());

            }
            else if (commandType == MySQLToolsCommandEnum.Upgrade)
            {
                log.Add2Log("I", "Selected upgrade command.");
                commandArgs = " " + string.Format(Constants.mysqlCmdUpgradeMysqlCommand, mysqlPassDecoded, appDataSettings.mysqlport.ToString());
            }
            else
            {
                log.Add2Log("I", "Selected check command.");
                commandArgs = " " + string.Format(Constants.mysqlCmdCheckMysqlCommand, mysqlPassDecoded, appDataSettings.mysqlport.ToString());
            }

            // Replaces every occurrence of the password with **** before logging. String.Replace
            // throws on an empty search string, so an empty password skips the replacement and the
            // arguments are logged as they are.
            string loggedArgs = string.IsNullOrEmpty(mysqlPassDecoded) ? commandArgs : commandArgs.Replace(mysqlPassDecoded, "****");
            log.Add2Log("I", "Starting mysql command:" + loggedArgs);

            // Check and repair both run mysqlcheck with different arguments; only Upgrade runs
            // mysql_upgrade.
            if (commandType != MySQLToolsCommandEnum.Upgrade)
            {
                //names other then mysqlupgrade have exe added to the arguments so we don't need to specify it in the shell window
                ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(Settings.GetBaseMampPath(), "bin\\mysql\\bin\\mysqlcheck.exe", commandArgs, ResultWithString, ExceptionResult, SendChunckOfData);
            }
            else
            {
                // This branch names mysql_upgrade without an extension, while the other branch
                // passes mysqlcheck.exe.
                ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(Settings.GetBaseMampPath(), "bin\\mysql\\bin\\mysql_upgrade", commandArgs, ResultWithString, ExceptionResult, SendChunckOfData);
            }

            // The command's outcome is reported later through ResultWithString or ExceptionResult,
            // not at this point.
            log.Add2Log("I", "Started mysql command.");
        }

        //close when cancel is pressed.
        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            log.Add2Log("I", "Cancelled mysql command.");
            this.Close();
        }

        /// <summary>
        /// The returned string is not displayed; only a blank line and the finished message are
        /// added to the list.
        /// </summary>
        private void ResultWithString(string s)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                ActionInProgress.Visibility = System.Windows.Visibility.Collapsed;
                lstCommandLines.Items.Add(string.Empty);
                lstCommandLines.Items.Add(ZENVOFEN.Properties.Resources.MySQLTools_CommandFinished);
                ScrollToLatestItem();

            })
            );
        }

        private void ExceptionResult(Exception e)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                ActionInProgress.Visibility = System.Windows.Visibility.Collapsed;
                lstCommandLines.Items.Add(string.Empty);
                lstCommandLines.Items.Add(ZENVOFEN.Properties.Resources.MySQLTools_CommandError);
                ScrollToLatestItem();

            })
            );
        }

        /// <summary>
        /// Selects and scrolls to the last entry. Every caller adds at least one item first,
        /// because with an empty list the index would be -1 and Items[-1] would throw.
        /// </summary>
        private void ScrollToLatestItem()
        {
            int itemcount = lstCommandLines.Items.Count;
            lstCommandLines.SelectedIndex = itemcount - 1;
            lstCommandLines.ScrollIntoView(lstCommandLines.Items[lstCommandLines.Items.Count - 1]);
        }
    }
}
