/*
 * Keeps the control window's server status lights, start button and menus in step with the web
 * server, the database server and the service named by serviceNameMampDNS, and applies edited
 * settings. CheckAndNotifyFromBackground starts three polling threads. Once a second, each runs
 * its check on the UI thread through Dispatcher.Invoke, until MainWindow_Closing sets IsClosing.
 * The web server poller also calls ChangeStartButton, which switches images and enables or
 * disables menus by whether the servers run. Saving goes from ApplyCheckForChangesInSettings to
 * ApplyChangesAndRestartServers. That method validates, rejects duplicate virtual hosts, changes
 * the database password first, stores the settings, copies flags into static WindowBase fields and
 * then calls ApplyChanges with ChangeAccessRightsForFilesAndFoldersForServiceUser as a callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AutoMapper;
using MAMPCore.Utility;
using MAMPCore.Model;
using MAMPPRO.Utility;
using MAMPPRO.Model;
using MAMPPRO.Windows;
using MAMPCore.Settings;
using MAMPPRO.Translators.Browsers;
using MAMPCore.Plugins;
using System.ServiceModel;
using System.Windows.Threading;
using System.Threading;
using Xceed.Wpf;
using MAMPCore.Interfaces;
using System.Printing;
using System.Threading.Tasks;



namespace MAMPPRO
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Chooses the running or stopped look of the main controls. &amp;&amp; binds tighter than
        /// ||, so the running look is chosen in three cases: both services are active; or the web
        /// server runs and a database process is found for MAMPMySQLDataDir; or the web server runs
        /// and one is found in the all-users database folder. Example: the database service is
        /// active but the web server is neither a running service nor a running process, which
        /// gives the stopped look. ApacheUIThread calls this every second, so every control here is
        /// reassigned on each tick.
        /// </summary>
        private void ChangeStartButton()
        {
            if (ServiceHelper.IsServiceActive(MAMPCore.Constants.apacheservicename) &&
                ServiceHelper.IsServiceActive(MAMPCore.Constants.mysqlservicename) ||
                (this.IsRunningWebserver() && ProccessHelper.IsProcessActiveByName(MAMPCore.Constants.PROC_MYSQL, false, true, this.MAMPMySQLDataDir)) ||
                (this.IsRunningWebserver() && ProccessHelper.IsProcessActiveByName(MAMPCore.Constants.PROC_MYSQL, false, true, Settings.GetAllUsersDBFolder())))
            {
                btnWebStart.IsEnabled = true;

                BitmapImage logor = new BitmapImage(new Uri("/MAMPPRO;component/Media/stopall.png", UriKind.Relative));
                startstop.Source = logor;

                BitmapImage logor1 = new BitmapImage(new Uri("/MAMPPRO;component/Media/webstartnew.png", UriKind.Relative));
                webstart.Source = logor1;

                lblStatusStart.Content = MAMPPRO.Properties.Resources.ControlPanel_StopAll;

                BitmapImage logor2 = new BitmapImage(new Uri("/MAMPPRO;component/Media/RunningElephant.png", UriKind.Relative));
                image1.Source = logor2;

                // Backup and restore are offered only while the servers are stopped. The database
                // tools below are offered only while they run, the reverse of the else branch.
                menubackup.IsEnabled = false;
                menurestore.IsEnabled = false;

                menuExtras.IsEnabled = true;
                menuMySQLVerify.IsEnabled = true;
                menuMySQLRepair.IsEnabled = true;
                menuMySQLUpgrade.IsEnabled = true;

                _splitButtonBrowsers.IsEnabled = true;
                phpinfocall.IsEnabled = true;
            }
            else
            {
                BitmapImage logor1 = new BitmapImage(new Uri("/MAMPPRO;component/Media/webstart-inaktive.png", UriKind.Relative));
                webstart.Source = logor1;

                btnWebStart.IsEnabled = false;

                BitmapImage logor = new BitmapImage(new Uri("/MAMPPRO;component/Media/startall.png", UriKind.Relative));
                startstop.Source = logor;

                lblStatusStart.Content = MAMPPRO.Properties.Resources.ControlPanel_StartAll;

                BitmapImage logor2 = new BitmapImage(new Uri("/MAMPPRO;component/Media/RunningElephantInactive.png", UriKind.Relative));
                image1.Source = logor2;

                menubackup.IsEnabled = true;
                menurestore.IsEnabled = true;

                menuExtras.IsEnabled = false;
                menuMySQLVerify.IsEnabled = false;
                menuMySQLRepair.IsEnabled = false;
                menuMySQLUpgrade.IsEnabled = false;

                _splitButtonBrowsers.IsEnabled = false;
                phpinfocall.IsEnabled = false;
            }
        }

        /// <summary>
        /// Starts one polling thread per status light. The threads keep the default IsBackground of
        /// false, so they run until IsClosing turns true. Each one leaves its loop at the next
        /// check after that, up to one second later.
        /// </summary>
        private void CheckAndNotifyFromBackground()
        {
            ct.Add2Log("I", "Starting background states notifer.");

            threadApache = new System.Threading.Thread(() => ApacheUIThread(null));
            threadApache.Start();
            

            threadMYSQL = new System.Threading.Thread(() => MySQLUIThread(null));
            threadMYSQL.Start();

            threadMAMPService = new System.Threading.Thread(() => MAMPServiceUIThread(null));
            threadMAMPService.Start();
        }

        /// <summary>
        /// Switches the PROC_MAMPPROService light by whether the service named serviceNameMampDNS
        /// is active. The check runs inside a synchronous Dispatcher.Invoke, so the service query
        /// executes on the UI thread and this thread only paces the loop.
        /// </summary>
        private void MAMPServiceUIThread(object stateInfo)
        {
            while (!this.IsClosing)
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                {
                    if (ServiceHelper.IsServiceActive(MAMPCore.Constants.serviceNameMampDNS))
                    {
                        this.SwitchStatusLights(MAMPCore.Constants.PROC_MAMPPROService, true);
                    }
                    else
                    {
                        this.SwitchStatusLights(MAMPCore.Constants.PROC_MAMPPROService, false);
                    }
                }));

                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs only once, after the first detected database start. The static flag is cleared
        /// before testing, so a failed test or a failed update is not retried. When root can log in
        /// with an empty password, the password is changed to "root" on the server, and the outcome
        /// is only logged.
        /// </summary>
        protected void CheckMySQLIfFirstStart()
        {
            if (WindowBase.isMySQLFirstStart)
            {
                string password = String.Empty;

                WindowBase.isMySQLFirstStart = false;

                if (TestMySQLConnection(password))
                {
                    string updatepassword = "root";

                    ct.Add2Log("I", "MySQL - Updating root password to 'root'.");

                    if (Configurator.ChangeMySQLPasswordOnServer(password, updatepassword, this.data.mysqlport))
                    {
                        ct.Add2Log("I", "MySQL, updating blank root password was a ok.");
                    }
                    else
                    {
                        ct.Add2Log("E", "MySQL - updating root password was not successful.");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when data is loaded and a root login to the mysql database on
        /// localhost at data.mysqlport succeeds with the given password. A null data gives false
        /// without connecting.
        /// </summary>
        public bool TestMySQLConnection(string password)
        {
            if (this.data != null)
            {
                MAMPCore.MySQLDBConnection dbc =
                    new MAMPCore.MySQLDBConnection("localhost", "mysql", "root", password, data.mysqlport);

                if (dbc.TestConnection())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Polls the database server once a second. Three checks are tried in order, and the first
        /// match wins: the Windows service, then a process tied to MAMPMySQLDataDir, then one tied
        /// to the all-users database folder. All three matches do the same work.
        /// IsMySQLServerOnline is written only when it differs from the state just found.
        /// </summary>
        private void MySQLUIThread(object stateInfo)
        {
            while (!this.IsClosing)
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                {
                    // we check windowsservices and if mysql runs like a normal running process
                    if (ServiceHelper.IsServiceActive(MAMPCore.Constants.mysqlservicename))
                    {
                        this.SwitchStatusLights(MAMPCore.Constants.PROC_MYSQL, true);

                        if (!this.data.IsMySQLServerOnline)
                        {
                            this.data.IsMySQLServerOnline = true;
                        }

                        if (WindowBase.isMySQLFirstStart)
                        {
                            CheckMySQLIfFirstStart();
                        }
                    }
                    else if (ProccessHelper.IsProcessActiveByName(MAMPCore.Constants.PROC_MYSQL, false, true, this.MAMPMySQLDataDir))
                    {
                        this.SwitchStatusLights(MAMPCore.Constants.PROC_MYSQL, true);

                        if (!this.data.IsMySQLServerOnline)
                        {
                            this.data.IsMySQLServerOnline = true;
                        }

                        if (WindowBase.isMySQLFirstStart)
                        {
                            CheckMySQLIfFirstStart();
                        }
                    }
                    else if (ProccessHelper.IsProcessActiveByName(MAMPCore.Constants.PROC_MYSQL, false, true, Settings.GetAllUsersDBFolder()))
                    {
                        this.SwitchStatusLights(MAMPCore.Constants.PROC_MYSQL, true);

                        if (!this.data.IsMySQLServerOnline)
                        {
                            this.data.IsMySQLServerOnline = true;
                        }

                        if (WindowBase.isMySQLFirstStart)
                        {
                            CheckMySQLIfFirstStart();
                        }
                    }
                    else
                    {
                        this.SwitchStatusLights(MAMPCore.Constants.PROC_MYSQL, false);

                        if (this.data.IsMySQLServerOnline)
                        {
                            this.data.IsMySQLServerOnline = false;
                        }
                    }
                }));

                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Polls the web server, counting it as running when it is an active service or when
        /// IsRunningWebserver is true, and updates its light and IsWebServerOnline. It then
        /// refreshes the start button, which checks the database state as well.
        /// </summary>
        private void ApacheUIThread(object stateInfo)
        {
            while (!this.IsClosing)
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                {
                    // we check windowsservices and if apache runs like a normal running process
                    if (ServiceHelper.IsServiceActive(MAMPCore.Constants.apacheservicename) ||
                        this.IsRunningWebserver())
                    {
                        this.SwitchStatusLights(MAMPCore.Constants.PROC_APACHE, true);

                        if (!this.data.IsWebServerOnline)
                        {
                            this.data.IsWebServerOnline = true;
                        }
                    }
                    else
                    {
                        this.SwitchStatusLights(MAMPCore.Constants.PROC_APACHE, false);

                        if (this.data.IsWebServerOnline)
                        {
                            this.data.IsWebServerOnline = false;
                        }
                    }

                    ChangeStartButton();
                }));

                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// returns if process exists by pid
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private bool IsProcessActive(int pid)
        {
            // GetProcessById throws ArgumentException when no process has that id. The catch turns
            // that, and any other exception, into false.
            try
            {
                Process proc = Process.GetProcessById(pid);
                if (proc != null)
                {
                    return true;
                }

            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// kills a process by pid
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private bool KillProcess(int pid)
        {
            // Any exception from the lookup or from Kill, such as a process that has already
            // exited or denied access, gives false. True only means that Kill returned without
            // throwing.
            try
            {
                Process proc = Process.GetProcessById(pid);
                if (proc != null)
                {
                    proc.Kill();
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }


        /// <summary>
        /// With unsaved changes pending, answering No cancels the close and returns before
        /// IsClosing is set, so the pollers keep running. Answering Yes goes on closing without
        /// saving here.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (this.data.SavingIsEnabled)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_haveenteredchanges,
                                                  MAMPPRO.Properties.Resources.ControlPanel_SavechangesTitle,
                                                  MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                if (result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Setting IsClosing ends the three polling loops.
            this.IsClosing = true;

            ct.Add2Log("F", "Closing MAMP PRO application.");

            // Both branches end in FinishedStartStopServersForExit. When the servers are stopped
            // first, it is handed to ServicesStartManager as the handler; otherwise it is called
            // directly.
            if (this.data.StopWhenMAMPStop)
            {
                this.ShowLoadingIndicatorUI();

                ServicesStartManager ssm = new ServicesStartManager(
                    new ServiceHelper.HandleRequest(FinishedStartStopServersForExit));

                ssm.StopServices(null);
            }
            else
            {
                this.FinishedStartStopServersForExit();
            }
        }


        private void button3_Click(object sender, RoutedEventArgs e)
        {

        }


        private void button2_Click(object sender, RoutedEventArgs e)
        {
            this.StartApps();
        }


        /// <summary>
        /// Quit handler. It reads the static boolStopWhenMAMPStop, which
        /// ApplyChangesAndRestartServers copies from data after a successful save. The stored
        /// password is decoded before it is passed to TerminateActiveServers, and Shutdown runs in
        /// both cases.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (WindowBase.boolStopWhenMAMPStop)
            {
                this.TerminateActiveServers(
                    null,
                    this.MAMPMySQLPort,
                    this.MAMPMySQLDataDir,
                    this.webserver,
                    this.ChangeAccessRightsForFilesAndFoldersForServiceUser,
                    false,
                    Conversions.basicconverttodec(data.mysqlpassword), data.mysqlport, data.IsSMTPEnabled);
            }

            System.Windows.Application.Current.Shutdown();
        }


        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            OpenMAMPStartPage();
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {

        }

        private void ToggleOptions_Click(object sender, RoutedEventArgs e)
        {

            
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Index 1 is the virtual hosts tab. justOnceonAppStart limits the height pass to the first
        /// time that tab is selected.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabControl.SelectedIndex == 1 /*tab for vhosts*/)
            {
                if (justOnceonAppStart)
                {
                    justOnceonAppStart = false;

                    this.SetStackHostsHeight();
                }
            }
        }

        /// <summary>
        /// Defers UI work past the current event through a chain of tasks. t1 sleeps briefly on the
        /// thread pool. t2 then runs on the UI synchronization context captured here and invokes
        /// CheckVisuals_Click and ControlPanel_Activated at ApplicationIdle priority, which lets
        /// pending higher-priority dispatcher work such as layout run first. A second short pause
        /// follows, and the last continuation, again on the UI context, runs CheckVisualsAliases
        /// the same way. FromCurrentSynchronizationContext needs this method to be called on the UI
        /// thread.
        /// </summary>
        private void SetStackHostsHeight()
        {
            Task t1 = Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(1);
            });

            Task t2 = t1.ContinueWith((continuation) => {

                this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(delegate()
                {
                    CheckVisuals_Click(null, null);
                    ControlPanel_Activated(null, null);
                }));
            }, TaskScheduler.FromCurrentSynchronizationContext());


            // This continuation is given no scheduler, so it uses TaskScheduler.Current at this
            // call rather than the UI context.
            var querz = t2.ContinueWith(
                    (continuation) => {
                        System.Threading.Thread.Sleep(1);
                    });

            querz.ContinueWith(
                    (continuation) => {

                        this.dgHosts.Dispatcher.Invoke(new Action(delegate
                        {
                            this.CheckVisualsAliases();
                        }), DispatcherPriority.ApplicationIdle, null);
                    }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Clicking a list row toggles every check box inside it through EnumVisual.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;

            EnumVisual(item);
        }

        /// <summary>
        /// Enumerating Visual tree in C#
        /// </summary>
        /// <param name="myVisual"></param>
        public void EnumVisual(Visual myVisual)
        {
            // Walks the whole subtree depth first, including a check box's own children, and flips
            // each CheckBox it finds. True becomes false, while false and null (indeterminate)
            // both become true.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                // Retrieve child visual at specified index value.
                Visual childVisual = (Visual)VisualTreeHelper.GetChild(myVisual, i);

                if (childVisual is CheckBox)
                {
                    CheckBox childEllipse = (CheckBox)childVisual;

                    bool? isChecked = childEllipse.IsChecked;
                    if (isChecked == true && isChecked != null)
                    { childEllipse.IsChecked = false; }
                    else
                    { childEllipse.IsChecked = true; }
                }

                
                EnumVisual(childVisual);
            }
        }

        /// <summary>
        /// Encodes a module name for use as a control name: a space becomes two underscores, a
        /// slash three and a dot four. Example: "a b/c.d" becomes "a__b___c____d". The round trip
        /// through UnWindControlNameForApacheModule holds for names without runs of two or more
        /// underscores.
        /// </summary>
        private string WindControlNameForApacheModule(string controlName)
        {
            controlName = controlName.Replace(" ", "__");
            controlName = controlName.Replace("/", "___");
            controlName = controlName.Replace(".", "____");

            return controlName;
        }

        /// <summary>
        /// Decodes the longest run first, because replacing "__" first would turn "____" into two
        /// spaces. Example: "a__b___c____d" becomes "a__b___c.d", then "a__b/c.d", then "a b/c.d".
        /// </summary>
        private string UnWindControlNameForApacheModule(string controlName)
        {
            controlName = controlName.Replace("____", ".");
            controlName = controlName.Replace("___", "/");
            controlName = controlName.Replace("__", " ");

            return controlName;
        }

        /// <summary>
        /// Save handler. Control validation of the tab control comes first, then the model's error
        /// list and SavingIsEnabled. Only when both pass does the restart dialog decide whether
        /// ApplyChangesAndRestartServers also starts the servers.
        /// </summary>
        private void ApplyCheckForChangesInSettings(object sender, RoutedEventArgs e)
        {
            bool valid = IsValid(this.tabControl);

            if (!valid)
            {
                ct.Add2Log("E", "Aborting save, errors in validating data.");

                System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_SavingValidationError,
                    MAMPPRO.Properties.Resources.ControlPanel_SavingValidationErrorCaption,
                                               MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                if (data.MyErrors.Count > 0 || this.data.SavingIsEnabled == false)
                    {
                    ct.Add2Log("E", String.Format("Aborting save; Errors in data: {0} SavingIsEnabled: {1}", this.data.MyErrors.Count, this.data.SavingIsEnabled));
                }
                else
                {
                    if (this.ShowRestartDialog())
                        {
                        this.ApplyChangesAndRestartServers(null, null, true);
                        }
                    else
                        {
                        this.ApplyChangesAndRestartServers(null, null, false);
                        }
                }
            }
        }

        /// <summary>
        /// The checks follow a set order. The hosts file check only warns, while duplicate virtual
        /// hosts and window validation errors abort with a message, and missing host folders are
        /// only logged. The database password is changed on the server before anything is saved,
        /// and a failed change or a failed SaveAppData returns without applying.
        /// </summary>
        private void ApplyChangesAndRestartServers(object sender, RoutedEventArgs e, bool startservers)
        {
            if (!this.CheckIfHostsFileIsWriteable())
            {
                this.ShowErrorHostsFileBlocked();
            }

            // Duplicate names are joined as "a.test; b.test; " and placed between the front and
            // back resource texts of the message.
            ICollection<string> sNamesPortsDuplicated = this.CheckDuplicateVirtualHosts();

            if (sNamesPortsDuplicated.Count > 0)
            {
                string hints = string.Empty;

                foreach (string host in sNamesPortsDuplicated)
                {
                    hints += host + "; ";
                }

                ct.Add2Log("E", "Duplicate virtual hosts server names and ports, aborting saving data." + hints);
                System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_DuplicateNamesFront + " " + hints + MAMPPRO.Properties.Resources.ControlPanel_DuplicateNamesBack,
                   MAMPPRO.Properties.Resources.ControlPanel_DuplicateNamesCaption,
                     MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                if (!this.CheckVirtualHostsFolders())
                {
                    ct.Add2Log("E", "Missing folder(s) for one or more virtual hosts.");
                }

                if (!Validator.IsValid(this))
                {
                    ct.Add2Log("E", "Aborting saving data and restarting as UI contains validation errors.");

                    System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_SavingValidationError,
                    MAMPPRO.Properties.Resources.ControlPanel_SavingValidationErrorCaption,
                                                   MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    if (!this.UpdateMySQLPassword())
                    {
                        ct.Add2Log("E", "Data state is not valid. MySQL password could not be updated.");

                        return;
                    }

                    // runType holds the ServiceRunId of the last stored settings row and stays 0
                    // when there is no row. It is read before SaveAppData writes the new values,
                    // and it feeds the changed flag passed to ApplyChanges.
                    int runType = 0;
                    using (Model.Model dataAccess = new Model.Model())
                    {
                        var query = (from a in dataAccess.AppSettingsData
                                     select a);

                        foreach (MAMPCore.Model.AppSettings a in query)
                        {
                            runType = a.ServiceRunId;
                        }
                    }

                    // A ServiceRunId of 0 is stored as 1.
                    if (this.data.ServiceRunId == 0)
                    { this.data.ServiceRunId = 1; }

                    if (!this.SaveAppData())
                    {
                        return;
                    }

                    // The static WindowBase flags are refreshed only after the save succeeded.
                    WindowBase.boolSystemStartApacheMySQL = this.data.SystemStartApacheMySQL;
                    WindowBase.boolStartWhenMAMPStart = this.data.StartWhenMAMPStart;
                    WindowBase.boolStopWhenMAMPStop = this.data.StopWhenMAMPStop;
                    WindowBase.boolOpenStartPageOnMAMPStart = this.data.OpenStartPageOnMAMPStart;
                    WindowBase.boolLocalmysqlonly = this.data.localmysqlonly;

                    this.UpdateUserOnApacheAndMySQL(null, this.data.ServiceRunId);

                    // Example: a stored ServiceRunId of 0 (no row) or of 2 gives changed = true;
                    // only a stored 1 gives false.
                    bool changed = false;

                    if (runType != 1)
                    { changed = true; }

                    // The services start automatically only when system start is chosen and
                    // ServiceProcessType is 0. Every other combination sets them to manual.
                    if (this.data.SystemStartApacheMySQL && this.data.ServiceProcessType == 0)
                    {
                        ServicesStartManager.ChangeServicesStartupType(ServiceStartMode.Automatic, data.DnsStartType, data.IsSMTPEnabled);
                    }
                    else
                    {
                        ServicesStartManager.ChangeServicesStartupType(ServiceStartMode.Manual, data.DnsStartType, data.IsSMTPEnabled);
                    }

                    // With ServiceProcessType 1, the decoded password and the port are joined as
                    // "password|port" (for example "secret|3306"), encoded again and written to a
                    // file in the all-users database folder. A failed write is only logged, and
                    // saving continues.
                    if (this.data.ServiceProcessType == 1)
                    {
                        this.ct.Add2Log("I", "Saving data for mysql use by processes.");

                        // save mysqlpw for non servicemode use here

                        string enncryptssstr = MAMPCore.Utility.Conversions.basicconverttoencMySQL(
                            MAMPCore.Utility.Conversions.basicconverttodec(data.mysqlpassword) + "|" + this.data.mysqlport);

                        bool succ = FileManager.SaveTextToFile(
                            Settings.GetAllUsersDBFolder() + "mydpltdataxcv.tmp", enncryptssstr, null);

                        if (!succ)
                        {
                            this.ct.Add2Log("E", "Error in saving data for mysql use by processes.");
                        }
                    }

                    // A null webserver is only logged, and ApplyChanges still receives it.
                    if (this.webserver == null)
                    {
                        this.ct.Add2Log("E", "WebServer is null before applying changes!");
                    }

                    // ApplyChanges receives ChangeAccessRightsForFilesAndFoldersForServiceUser and
                    // CheckPHPVersionsPresenceFCGIMode as delegates. It also gets startservers
                    // from the restart dialog and the changed flag.
                    bool result =
                        this.ApplyChanges(
                        false,
                        this.MAMPMySQLPort,
                        this.MAMPMySQLDataDir,
                        this.webserver,
                        this.ChangeAccessRightsForFilesAndFoldersForServiceUser,
                        this.CheckPHPVersionsPresenceFCGIMode,
                        startservers, changed, Conversions.basicconverttodec(data.mysqlpassword), data.mysqlport, data.IsSMTPEnabled);

                    // Only a successful apply reloads the data and clears DataContextChangedState.
                    // The add and edit site controls are enabled again either way.
                    if (result)
                    {
                        this.InitData();
                        this.data.DataContextChangedState = false;
                    }

                    this.EnableAddAndEditSiteControls();
                }
            }
        }

        /// <summary>
        /// Groups the hosts by server name, IP and SSL flag, and returns one server name for each
        /// group with more than one entry. Example: two hosts "a.test" on the same IP, both without
        /// SSL, give ["a.test"], while the same name once with SSL and once without gives nothing.
        /// An empty collection gives an empty list.
        /// </summary>
        private ICollection<string> CheckDuplicateVirtualHosts()
        {
            var query =
                (from i in data.HostsCollection
                 group i by new { i.servername, i.hostip, i.sslenabled } into g
                 where g.Count() > 1
                 select new { g.Key.servername, g.Key.hostip, Count = g.Count() }
                ).ToList();

            ICollection<string> list = new List<string>();

            foreach (var vhost in query)
            {
                list.Add(vhost.servername);
            }

            return list;
        }

        /// <summary>
        /// Callback used by ApplyChanges. When changeServiceAccess is true, the collected document
        /// roots are shown in a modal ChangeRightsWindow for the LocalSystem account, and
        /// configureHandler runs with startservers only after that dialog closes. Otherwise
        /// configureHandler runs at once on the calling thread. A null handler is skipped in both
        /// paths.
        /// </summary>
        private void ChangeAccessRightsForFilesAndFoldersForServiceUser(bool changeServiceAccess, ServiceHelper.HandleRequestWithBool configureHandler, bool startservers)
        {
            if (changeServiceAccess)
            {
                ICollection<string> paths = new List<string>();

                // Collects document roots but skips any root that starts with a path already
                // collected. This prefix test is order-dependent: a parent listed after its child
                // is added as well. The first collected path that matches is used.
                foreach (var hostEntry in this.data.HostsCollection)
                {
                    string test =  paths.FirstOrDefault(x => hostEntry.documentroot.StartsWith(x));

                    if (string.IsNullOrEmpty(test))
                    {
                        paths.Add(hostEntry.documentroot);
                    }
                }

                // we must be on dispatcher thread because of ui i guess 
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    ChangeRightsWindow win = new ChangeRightsWindow(paths, WellKnownSidType.LocalSystemSid);
                    win.ShowDialog();

                    if (configureHandler != null)
                    {
                        configureHandler(startservers);
                    }
                }));

            }
            else
            {
                if (configureHandler != null)
                {
                    configureHandler(startservers);
                }
            }
        }

        /// <summary>
        ///  password to update before applying service account changes (which first terminates running mysql and this would not be possible with new pw) 
        /// </summary>
        /// <returns>success</returns>
        private bool UpdateMySQLPassword()
        {
            // Copies the last stored settings row through an AutoMapper self-map into a separate
            // AppSettings object, then compares its encoded password with the one in
            // WindowBase.appDataSettings. Equal passwords return true without contacting the
            // server. Different ones are changed on the server at data.mysqlport, from the stored
            // old password to the new one, both decoded. A failed change shows a message and
            // returns false, which stops the caller before saving.
            AppSettings dbSettings = null;
            using (var dataAccess = new Model.Model())
            {
                var settingsquery = from a in dataAccess.AppSettingsData
                                    select a;

                foreach (AppSettings a in settingsquery)
                {
                    // CreateMap is called again for each row read, and only the copy of the last
                    // row remains in dbSettings.
                    Mapper.CreateMap<AppSettings, AppSettings>();
                    dbSettings = Mapper.Map<AppSettings, AppSettings>(a);
                }
            }

            if (WindowBase.appDataSettings.mysqlpassword != dbSettings.mysqlpassword)
            {
                if (Configurator.ChangeMySQLPasswordOnServer(Conversions.basicconverttodec(dbSettings.mysqlpassword),
                    Conversions.basicconverttodec(WindowBase.appDataSettings.mysqlpassword), this.data.mysqlport))
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_updatepassworderror,
                                                      MAMPPRO.Properties.Resources.ControlPanel_UpdateMySQLpasswordTitle,
                                                  MessageBoxButton.OK, MessageBoxImage.Exclamation);

            return false;
        }


        private void butSetDefaultPorts_Click(object sender, RoutedEventArgs e)
        {
            // Resets the three ports to the predefined defaults. Single throws unless exactly one
            // entry matches each app and variable, and all three lookups happen before any port
            // changes. int.Parse throws on a non-numeric value at its own line, after the ports
            // above it have already been set.
            var appDataDefaultsData = appDataPredefinedDefault;

            string apachePortDefault = appDataDefaultsData.Single(b => b.app == MAMPCore.Constants.apache_app && b.Variable == MAMPCore.Constants.apacheport).Value;
            string mySQLPortDefault = appDataDefaultsData.Single(b => b.app == MAMPCore.Constants.mysql_app && b.Variable == MAMPCore.Constants.mysqlport).Value;
            string sslPortDefault = appDataDefaultsData.Single(b => b.app == MAMPCore.Constants.apache_app && b.Variable == MAMPCore.Constants.sslport).Value;

            this.data.apacheport = int.Parse(apachePortDefault);
            this.data.mysqlport = int.Parse(mySQLPortDefault);
            this.data.sslport = int.Parse(sslPortDefault);
        }

        /// <summary>
        /// Handles the click on the apacheservice install button
        /// </summary>
        private void clicker_Click_1(object sender, RoutedEventArgs e)
        {
            this.InstallApacheService(null);
        }

        private void clicker1_Click_1(object sender, RoutedEventArgs e)
        {
            this.DeinstallApacheService(null);
        }

        /// <summary>
        /// Handles the click on the mysqlservice install button
        /// </summary>
        private void clicker_Click_2(object sender, RoutedEventArgs e)
        {
            this.InstallMYSQLService(null);
        }

        private void clicker1_Click_2(object sender, RoutedEventArgs e)
        {
            this.DeInstallMYSQLService(null);
        }



        /// <summary>
        /// Toggles the web server service by its current status: Running stops it, Stopped starts
        /// it, and any other state, such as a pending one, is sent Stop. Start and Stop return
        /// without waiting for the new state. InvalidOperationException, raised for example when
        /// the service is not installed, is ignored, so the click then does nothing.
        /// </summary>
        private void clicker5_Click_1(object sender, RoutedEventArgs e)
        {
            ServiceController markkController = new ServiceController();

            markkController.ServiceName = MAMPCore.Constants.apacheservicename;

            try
            {
                // The ServiceControllerStatus value is compared by its name text, "Running" or
                // "Stopped".
                string Apache_service_status = markkController.Status.ToString();

                if (Apache_service_status == "Running")
                    markkController.Stop();
                else if (Apache_service_status == "Stopped")
                    markkController.Start();
                else
                    markkController.Stop();
            }
            catch (InvalidOperationException) { }
        }
    }
}
