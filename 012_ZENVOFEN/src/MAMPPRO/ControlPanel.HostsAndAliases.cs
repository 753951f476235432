/*
 * Code-behind handlers for the control panel's Apache, SMTP and MySQL log viewers, the MySQL
 * password and service settings, and the hosts and aliases editors. Several handlers chain Task
 * continuations: a small task runs on the thread pool, and the next step is scheduled on the UI
 * synchronization context. This defers selection and focus changes until the grid has processed a
 * collection change. New hosts get a name from GetForNewVirtualHostNameByHostsCount and a rising
 * newItemIndex from counterNewHostsTags; SetLastNewVirtualHosts uses that index after a removal to
 * choose which host to select.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.ServiceProcess;

using MAMPPRO.Windows;

using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Utility;

namespace MAMPPRO
{
    public partial class ControlPanel : WindowBase
    {
        #region Apache
        private void ApacheLogOpen_Click(object sender, RoutedEventArgs e)
        {
            // The configured Apache log location may be relative with forward slashes; it is
            // normalised to backslashes before the rooted check.
            string logfilePath = data.logfilesdir;
            logfilePath = FileManager.ChangeSlashToBackSlash(logfilePath);
            // A relative path is appended straight after the base path with no separator added, so
            // it relies on the base path ending in a backslash, as the htdocs paths elsewhere in
            // this class also do. For example, base + "logs\a.log" gives the full path.
            if (Path.IsPathRooted(logfilePath) == false)
            {
                StringBuilder buildFullPath = new StringBuilder();
                buildFullPath.Append(MAMPCore.Settings.Settings.GetBaseMampPath());
                buildFullPath.Append(logfilePath);

                logfilePath = buildFullPath.ToString();
            }

            ct.Add2Log("<I>", "UI Opening log file:" + logfilePath);

            try
            {
                // The viewer is built before the existence check, so a missing file only produces
                // the warning and the viewer is never shown; the empty catch swallows any failure
                // from building or showing it.
                TextViewer logviewer = new TextViewer(Properties.Resources.ControlPanel_logfileTitle, logfilePath);

                if (FileManager.FileExists(logfilePath) == false)
                {
                    ct.Add2Log("<E>", "UI Opening log file:" + logfilePath + " - file does not exist");
                    MessageBox.Show(string.Format(Properties.Resources.ControlPanel_Logfilenotavail, Constants.APP_APACHE),
                                    Properties.Resources.ControlPanel_logfileTitle,
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Warning);
                }
                else
                {
                    logviewer.Show();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region EmailSMTP
        private void EMailRelayLogChooseDir_Click(object sender, RoutedEventArgs e)
        {
            // Splits the current SMTP log setting into a folder (used as the dialog's starting
            // folder) and a file name that is kept when the folder changes.
            ConstructFilePathsAndNames c = new ConstructFilePathsAndNames(data.smtplogfile, null, MAMPCore.Settings.Settings.GetBaseMampPath());

            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = c.path;
            System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog();

            // Only an OK result rewrites the setting; cancelling leaves data.smtplogfile as it
            // was. The file name is kept and only its folder is replaced.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string full_path_to_file = FileManager.CreateFullPath(folderBrowserDialog.SelectedPath, c.filename, MAMPCore.Settings.Settings.GetBaseMampPath(), false);
                data.smtplogfile = full_path_to_file;
            }
        }

        private void EMailRelayLogOpen_Click(object sender, RoutedEventArgs e)
        {
            // Same resolution as the Apache log: normalise slashes, then prefix the base path when
            // the location is not rooted.
            string logfilePath = data.smtplogfile;
            logfilePath = FileManager.ChangeSlashToBackSlash(logfilePath);
            if (Path.IsPathRooted(logfilePath) == false)
            {
                StringBuilder buildFullPath = new StringBuilder();
                buildFullPath.Append(MAMPCore.Settings.Settings.GetBaseMampPath());
                buildFullPath.Append(logfilePath);

                logfilePath = buildFullPath.ToString();
            }

            ct.Add2Log("<I>", "UI Opening log file:" + logfilePath);

            try
            {
                TextViewer logviewer = new TextViewer(Properties.Resources.ControlPanel_logfileTitle, logfilePath);

                if (FileManager.FileExists(logfilePath) == false)
                {
                    ct.Add2Log("<E>", "UI Opening SMTP log file:" + logfilePath + " - file does not exist");

                    MessageBox.Show(string.Format(Properties.Resources.ControlPanel_Logfilenotavail, Constants.APP_SMTP),
                                    Properties.Resources.ControlPanel_logfileTitle,
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Warning);
                }
                else
                {
                    logviewer.Show();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region MySQL
        private void MySQLLogOpen_Click(object sender, RoutedEventArgs e)
        {
            // Resolves the MySQL error log location the same way as the other log handlers before
            // opening it in a TextViewer.
            string logfilePath = data.mysqlerrorloglocation;
            logfilePath = FileManager.ChangeSlashToBackSlash(logfilePath);
            if (Path.IsPathRooted(logfilePath) == false)
            {
                StringBuilder buildFullPath = new StringBuilder();
                buildFullPath.Append(MAMPCore.Settings.Settings.GetBaseMampPath());
                buildFullPath.Append(logfilePath);

                logfilePath = buildFullPath.ToString();
            }

            ct.Add2Log("<I>", "UI Opening MySQL log file:" + logfilePath);

            try
            {
                TextViewer logviewer = new TextViewer(Properties.Resources.ControlPanel_logfileTitle, logfilePath);

                if (FileManager.FileExists(logfilePath) == false)
                {
                    ct.Add2Log("<E>", "UI Opening MySQL log file:" + logfilePath + " - file does not exist");
                    MessageBox.Show(string.Format(Properties.Resources.ControlPanel_Logfilenotavail, Constants.APP_SMTP),
                                    Properties.Resources.ControlPanel_logfileTitle,
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Warning);
                }
                else
                {
                    logviewer.Show();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Miscellaneous
        private void phpVersion_Check(object sender, RoutedEventArgs e)
        {

        }

        private void OnCacheComboBoxChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        #endregion

        #region Hosts

        /// <summary>
        /// Abort all editing and restore to revert data.
        /// </summary>
        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            // The one-millisecond sleep runs on the thread pool; its UI-context continuation is
            // therefore posted to the dispatcher and runs after this click handler has returned.
            var task_sleep = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Thread.Sleep(1);
            });

            var task_dialog = task_sleep.ContinueWith((continuation) =>
            {
                // The site list and buttons are re-enabled before the question is asked, so they
                // come back whether the user confirms or cancels.
                EnableAddAndEditSiteControls();

                if (System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_discardchanges,
                    MAMPPRO.Properties.Resources.ControlPanel_Discardsavechanges,
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    // Only on OK is the model rebuilt from the revert snapshot; Cancel keeps the
                    // edits in place.
                    ReInitModelFromRevertData();
                }
            }
            , TaskScheduler.FromCurrentSynchronizationContext());

            var task_sleep_second = task_dialog.ContinueWith(continuation =>
            {
                Thread.Sleep(1);

            });

            task_sleep_second.ContinueWith((continuation) =>
            {
                // After the revert, the host with id 1 is reselected; SingleOrDefault gives null
                // when that id is absent, and the selection is then left unchanged.
                VirtualHosts Single_Host_Item = data.HostsCollection.SingleOrDefault(x => x.id == 1);

                if (Single_Host_Item != null)
                    dgHosts.SelectedItem = Single_Host_Item;
            }
            , TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion

        #region Hyperlink

        /// <summary>
        /// dyndns
        /// </summary>
        private void Hyperlink_RequestNavigate_1(object sender, RequestNavigateEventArgs e)
        {
            OpenDocumentOnSystem("http://www.dyndns.com");
        }

        /// <summary>
        /// easydns
        /// </summary>
        private void Hyperlink_RequestNavigate_2(object sender, RequestNavigateEventArgs e)
        {
            OpenDocumentOnSystem("http://www.easydns.com");
        }

        /// <summary>
        /// noip
        /// </summary>
        private void Hyperlink_RequestNavigate_3(object sender, RequestNavigateEventArgs e)
        {
            OpenDocumentOnSystem("http://www.noip.com");
        }

        /// <summary>
        /// dnsomatic
        /// </summary>
        private void Hyperlink_RequestNavigate_4(object sender, RequestNavigateEventArgs e)
        {
            OpenDocumentOnSystem("http://www.dnsomatic.com");
        }
        #endregion

        #region Aliases
        private void AddRow_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        private void clicker7_Click_1(object sender, RoutedEventArgs e)
        {
            // Switches the MySQL Windows service to start automatically; the change goes through
            // ServiceHelper.
            ServiceController svc = new ServiceController(Constants.mysqlservicename);
            ServiceHelper.ChangeStartMode(svc, ServiceStartMode.Automatic);
        }

        #region PhpMyAdmin
        private void LunchPHPAdmin_Click_1(object sender, RoutedEventArgs e)
        {
            OpenPhpMyAdminPage();
        }

        protected void OpenPhpMyAdminPage()
        {
            // The Apache port is written after a colon behind the host, so port 80 yields ":80";
            // the page is opened through the system's default handler.
            string port = ":" + data.apacheport.ToString();
            string url = "http://localhost" + port + "/MAMP/phpmyadmin.php?lang=en-iso-8859-1&language=English";
            OpenDocumentOnSystem(url);
        }
        #endregion


        private void ChangeMySQLPassword_Click_1(object sender, RoutedEventArgs e)
        {
            // The dialog works on the shared application settings; changePassword is read only
            // after ShowDialog returns.
            ChangeMySQLPassword w = new ChangeMySQLPassword(WindowBase.appDataSettings);
            w.ShowDialog();

            // In both branches the changes are applied; the flag passed tells
            // ApplyChangesAndRestartServers whether the user agreed to restart the servers.
            if (w.changePassword == true)
            {
                if (ShowRestartDialog() == true)
                {
                    ApplyChangesAndRestartServers(null, null, true);
                }
                else
                {
                    ApplyChangesAndRestartServers(null, null, false);
                }
            }
        }

        /// <summary>
        /// Returns true only for Yes; No or closing the box gives false.
        /// </summary>
        private bool ShowRestartDialog()
        {
            if (MessageBox.Show(Properties.Resources.ControlPanel_restartservers,
                        Properties.Resources.ControlPanel_restartserverstitle,
                          MessageBoxButton.YesNo,
                          MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same question as ShowRestartDialog, shown under the alert title instead of the restart
        /// title.
        /// </summary>
        private bool ShowAlertTemplateRestartDialog()
        {
            if (MessageBox.Show(Properties.Resources.ControlPanel_restartservers,
                        Properties.Resources.ControlPanel_AlertTitle,
                          MessageBoxButton.YesNo,
                          MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }

        #region AliasManagerAliases

        /// <summary>
        /// The handler is attached on every click and detaches itself the first time it fires, so
        /// only the Add below triggers the select-and-focus sequence.
        /// </summary>
        private void addalias_Click_1(object sender, RoutedEventArgs e)
        {
            ((INotifyCollectionChanged)lstAliases.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(AliasesListItems_CollectionChanged);

            // Starting from 0 gives the first free number, beginning with 1.
            int x = GetNewAliasName(0);

            // The new alias belongs to the selected host, uses local name resolution and has no
            // DNS provider; its name is the first free "alias-N".
            VirtualHostServerAlias alias = new VirtualHostServerAlias()
            {
                hostid = (int)selectedVirtualHostData.id,
                dnsprovider = 0,
                localnameresolution = true,
                serveralias = "alias-" + x.ToString()
            };
            selectedVirtualHostData.VirtualHostServerAliases.Add(alias);
        }

        /// <summary>
        /// Recursive search for a free alias number: it increments start, then checks whether any
        /// host already has that alias name. For example, with "alias-1" and "alias-2" taken,
        /// GetNewAliasName(0) checks 1, recurses to check 2, then returns 3.
        /// </summary>
        private int GetNewAliasName(int start)
        {
            start++;

            string aliasTemplate = "alias-{0}";
            string newaliasname = string.Format(aliasTemplate, start.ToString());

            // The search runs across every host's aliases, so alias names stay unique in the whole
            // hosts collection and not just within one host.
            VirtualHosts vhost_aliases = data.HostsCollection.SingleOrDefault(m => m.VirtualHostServerAliases.SingleOrDefault(al => al.serveralias == newaliasname) != null);
            if (vhost_aliases != null)
            {
                start = GetNewAliasName(start);
            }
            return start;
        }

        private void AliasesListItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //// This remove multiple events occurrences.
            ((INotifyCollectionChanged)lstAliases.Items).CollectionChanged -= new NotifyCollectionChangedEventHandler(AliasesListItems_CollectionChanged);

            // The empty task exists only to give the following continuations a start point, so
            // that they run on the UI context after the collection change has been handled.
            var task_sleep = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {

            });

            System.Threading.Tasks.Task task_selection = task_sleep.ContinueWith((continuation) =>
            {
                // The sender is the grid's ItemCollection; its source collection is the host's
                // alias list, and the last entry is the alias just added.
                ItemCollection items = (ItemCollection)sender;

                ICollection<VirtualHostServerAlias> itemsCollection = (ICollection<VirtualHostServerAlias>)items.SourceCollection;

                VirtualHostServerAlias lastItem = itemsCollection.Last();
                lstAliases.SelectedItem = lastItem;
                // Updating the layout creates the row container for the new selection, which
                // GetCell needs in the next step.
                lstAliases.UpdateLayout();
            }
            , TaskScheduler.FromCurrentSynchronizationContext());

            System.Threading.Tasks.Task task_focus = task_selection.ContinueWith((continuation) =>
            {
                // Focuses the first column's cell of the selected row so the new alias name can be
                // edited straight away.
                DataGridCell cell = GetCell(lstAliases.SelectedIndex, 0);
                cell.Focus();
                Keyboard.Focus(cell);
            }
            , TaskScheduler.FromCurrentSynchronizationContext());
        }

        #region Related_DataGridCell 

        /// <summary>
        /// Depth-first, pre-order search of the visual tree: each child is tested, then its subtree
        /// is searched before the next sibling. Returns the first T found, or null if there is
        /// none.
        /// </summary>
        private static T GetVisualChildEx<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChildEx<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Returns null when the row container cannot be obtained. When the cell is not yet
        /// generated, it scrolls the row and column into view and asks the generator again.
        /// </summary>
        public DataGridCell GetCell(int row, int column)
        {
            DataGridRow rowContainer = GetRow(row);

            if (rowContainer != null)
            {
                // Cells of a DataGridRow are generated by its DataGridCellsPresenter, so the
                // presenter is found in the row's visual tree.
                DataGridCellsPresenter presenter = GetVisualChildEx<DataGridCellsPresenter>(rowContainer);
                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                if (cell == null)
                {
                    lstAliases.ScrollIntoView(rowContainer, lstAliases.Columns[column]);
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }
                return cell;
            }
            return null;
        }

        /// <summary>
        /// With row virtualisation, off-screen rows have no container; scrolling the item into view
        /// creates one before the second lookup.
        /// </summary>
        public DataGridRow GetRow(int index)
        {
            DataGridRow row = (DataGridRow)lstAliases.ItemContainerGenerator.ContainerFromIndex(index);

            if (row == null)
            {
                lstAliases.ScrollIntoView(lstAliases.Items[index]);
                row = (DataGridRow)lstAliases.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        /// <summary>
        /// Like GetVisualChildEx but over DependencyObject. It returns a direct match immediately,
        /// otherwise the first match inside that child's subtree, and null when nothing matches.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }
        #endregion


        private void removeAlias_Click_1(object sender, RoutedEventArgs e)
        {
            // The selected grid row is the alias object to remove.
            VirtualHostServerAlias alias = (VirtualHostServerAlias)lstAliases.SelectedItem;

            // Single finds the host by the selected host's id, and the alias is removed from that
            // host's own alias list.
            VirtualHosts vhost_aliases = data.HostsCollection.Single(a => a.id == selectedVirtualHostData.id);

            if (vhost_aliases != null)
            {
                vhost_aliases.VirtualHostServerAliases.Remove(alias);
            }
            else
            {
                var selectedindex = lstAliases.SelectedIndex;

                vhost_aliases.VirtualHostServerAliases.RemoveAt(selectedindex);
            }

            // Pushes the changed alias list back through the grid's ItemsSource binding to the
            // source.
            lstAliases.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateSource();
        }

        #endregion

        #region Hosts

        #region VirtualHosts

        private void InitVirtualHostUIControls()
        {

        }

        /// <summary>
        /// Returns the server name of the first host that the controller enumerates. It throws when
        /// the host list is null or empty.
        /// </summary>
        private string GetServerNameForFirstHost()
        {
            if (hostController.virtualHosts != null)
            {
                foreach (VirtualHosts virtualhost in hostController.virtualHosts)
                {
                    //-- for now return only the first host
                    return virtualhost.servername;
                }
            }
            throw new Exception("Hosts are empty.");
        }

        private void InitLocalIPAddressesControls()
        {
            // Invoke runs the update synchronously on the UI thread, so the method can be called
            // from any thread and returns after the list is filled.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                ipportserverchoose.Items.Clear();

                // With no hosts loaded the list stays empty; otherwise "*" comes first as the
                // wildcard entry, followed by each non-empty local IPv4 address.
                if (hostController.virtualHosts != null)
                {
                    ipportserverchoose.Items.Add("*");

                    List<string> ips = NetworkHelper.GetInterNetworkIPAddress();
                    foreach (var ip in ips)
                    {
                        if (!string.IsNullOrEmpty(ip))
                            ipportserverchoose.Items.Add(ip);
                    }
                }
            }));
        }
        #endregion

        private void createselfsignedkeycertificate_Click(object sender, RoutedEventArgs e)
        {
            // Expects a host to be selected in dgHosts; the dialog is given that host.
            VirtualHosts currentSelectedHost = (VirtualHosts)dgHosts.SelectedItem;

            SSLCreateCertificateWindow sslCreator = new SSLCreateCertificateWindow(currentSelectedHost);
            sslCreator.ShowDialog();

            // The certificate and key paths are read from static WindowBase fields after the
            // dialog closes, and are copied into both the host and the two text boxes.
            currentSelectedHost.certificatefilename = WindowBase.pathToSSLCertificate;
            currentSelectedHost.certificatekeyfilename = WindowBase.pathToSSLKey;

            certificatefilename.Text = WindowBase.pathToSSLCertificate;
            certificatekeyfilename.Text = WindowBase.pathToSSLKey;
        }


        #region NewHosts

        private void addSite_Click(object sender, RoutedEventArgs e)
        {
            string newHostName = string.Empty;

            VirtualHosts singleHost = null;

            // The name is computed on the thread pool; newHostName is captured by the closures and
            // is read only in the continuation, which starts after this task has finished.
            var executeHostNameTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                newHostName = GetForNewVirtualHostNameByHostsCount();
                ct.Add2Log("I", "New virtual host name:" + newHostName);
            });

            var task_new_host_selection = executeHostNameTask.ContinueWith((obj) =>
            {
                singleHost = new VirtualHosts()
                {
                    servername = newHostName,
                    localnameresolution = true,
                    dnsprovider = 0,
                    ipport = 0,
                    phpVersionId = 0,

                    #region NewHostIndexes
                    Indexes = true,
                    Includes = true,

                    ExecCGI = true,
                    #endregion

                    phpversion = null //-- must be null because of PhpVersion Combobox
                };

                // Each new host gets a rising tag; SetLastNewVirtualHosts later selects the host
                // with the highest tag.
                counterNewHostsTags += 1;
                singleHost.newItemIndex = counterNewHostsTags;

                data.HostsCollection.Add(singleHost);
            }
            , TaskScheduler.FromCurrentSynchronizationContext());

            // Two continuations hang off the host-creation step. This branch selects the host
            // after a short pool-thread delay, and the next one selects and focuses it at Input
            // priority; both set the same selection.
            var task_sleep_second = task_new_host_selection.ContinueWith((obj) =>
            {
                Thread.Sleep(1);
            });

            task_sleep_second.ContinueWith((obj) =>
            {
                dgHosts.SelectedItem = singleHost;
            }, TaskScheduler.FromCurrentSynchronizationContext());

            var task_second_host_selection = task_new_host_selection.ContinueWith(continuation =>
            {
                if (singleHost != null)
                {
                    // BeginInvoke at Input priority lets the grid first process the Add before the
                    // new row is selected and focused.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                    {
                        dgHosts.SelectedItem = singleHost;
                        dgHosts.Focus();
                        Keyboard.Focus(dgHosts);

                        FocusManager.SetFocusedElement(Tab_Hosts, dgHosts);

                        // Refreshes the grid's items from the bound collection so that the new
                        // host is shown.
                        dgHosts.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
                    }));
                }
            }
            , TaskScheduler.FromCurrentSynchronizationContext());

            // Runs after the selection step has queued its work. The focus change is queued at the
            // same priority, so it follows the selection.
            var task_focus_hostname = task_second_host_selection.ContinueWith((continuation) =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    FocusManager.SetFocusedElement(tabVHGeneral, servernamehost);
                    servernamehost.CaretIndex = 0; //-- Scroll to start of the virtual hostname (mediums length names are not displayed complete)


                    //// Make this trigger before select this host
                    serverdisklocation.GetBindingExpression(TextBlock.TextProperty).UpdateSource();

                    // Switches to the first settings tab, then puts the keyboard focus in the
                    // server name box so the placeholder name can be overwritten.
                    tabSetHosts.SelectedIndex = 0;
                    servernamehost.Focus();
                    Keyboard.Focus(servernamehost);
                }));
            }
            , TaskScheduler.FromCurrentSynchronizationContext());

            var task_sleep_three = task_focus_hostname.ContinueWith((continuation) =>
            {
                Thread.Sleep(1);
            });

            task_sleep_three.ContinueWith((continuation) =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {

                }));
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Finds a free folder name for a new host in two phases. First the counter rises until no
        /// folder of that name exists under htdocs; then it keeps rising while any host's document
        /// root ends with the name. For example, if root and root1 exist on disk, the first phase
        /// gives root2; if a host's document root ends in root2, the result is root3.
        /// </summary>
        private string GetNewDirectoryForHost()
        {
            var directories = Directory.GetDirectories(MAMPCore.Settings.Settings.GetBaseMampPath() + "htdocs\\");

            #region AddNewDirectory
            //// Get the new directory name, how is new and unique.
            string rootName = MAMPCore.Constants.cfgtempVirtualHostName;
            string tagname = rootName;
            int newHostCounter = 0;

            string path = Path.Combine(MAMPCore.Settings.Settings.GetBaseMampPath() + "htdocs\\", tagname);
            while (Directory.Exists(path))
            {
                newHostCounter++;
                tagname = string.Format("{0}{1}", rootName, newHostCounter);

                path = Path.Combine(MAMPCore.Settings.Settings.GetBaseMampPath() + "htdocs\\", tagname);
            }

            bool search = true;

            while (search)
            {
                // SingleOrDefault throws if more than one host matches. The loop ends only when no
                // host's document root ends with the candidate name.
                VirtualHosts m = data.HostsCollection.SingleOrDefault(x => x.documentroot.EndsWith(FileManager.ClearExcessBackSlashes(tagname)));

                if (m != null)
                {
                    newHostCounter++;
                    tagname = string.Format("{0}{1}", rootName, newHostCounter);
                }
                else
                {
                    search = false;
                }
            }
            #endregion

            return tagname;
        }

        /// <summary>
        /// Starts from the host count plus one and counts up while any server name contains
        /// "host-N". For example, with three hosts it tries "host-4"; if that name is in use, it
        /// returns "host-5".
        /// </summary>
        protected string GetForNewVirtualHostNameByHostsCount()
        {
            bool search = true;

            string newhostName = string.Empty;
            int hostlistcount = data.HostsCollection.Count() + 1;

            while (search)
            {
                newhostName = "host-" + hostlistcount.ToString();

                // Contains is a substring test, so an existing "host-41" also marks "host-4" as
                // taken.
                VirtualHosts m = data.HostsCollection.SingleOrDefault(x => x.servername.Contains(newhostName));

                if (m != null)
                {
                    hostlistcount++;
                }
                else
                {
                    search = false;
                }
            }

            return "host-" + hostlistcount.ToString();
        }

        /// <summary>
        /// Numbers new hosts after the highest number already in use. For each server name that
        /// starts with the root name, the root is removed and the first run of digits is read. For
        /// example, names root3 and root7 give root8; with no such names the result is root1.
        /// </summary>
        protected string GetForNewVirtualHostName()
        {
            List<int> nameNumbers = new List<int>();

            IEnumerable<VirtualHosts> query = data.HostsCollection.Where(emp => emp.servername.Contains(Constants.cfgtempVirtualHostName) == true);
            foreach (VirtualHosts vhost in query)
            {
                if (vhost.servername.StartsWith(Constants.cfgtempVirtualHostName) == true)
                {
                    string targets = vhost.servername;
                    string newtargets = targets.Replace(Constants.cfgtempVirtualHostName, string.Empty);

                    //-- Remove the digits for this exists host
                    Match match = Regex.Match(newtargets, @"(\d+)");
                    if (match.Success == true)
                    {
                        // A digit run too long for an int makes Parse throw; the exception is
                        // caught and that name is skipped.
                        try
                        {
                            int temp = int.Parse(match.Value);
                            nameNumbers.Add(temp);
                        }
                        catch (Exception exc)
                        {
                            string message = exc.Message.ToString();
                        }
                    }
                }
            }
            // After sorting, the last element is the largest number, and the new host uses the
            // next one.
            nameNumbers.Sort();

            int hostnumber = 1;
            if (nameNumbers.Count() > 0)
            {
                hostnumber = nameNumbers.ElementAt(nameNumbers.Count() - 1);
                hostnumber++;
            }

            string newhostName = Constants.cfgtempVirtualHostName + hostnumber.ToString();

            return newhostName;
        }

        /// <summary>
        /// Disables the AddSite and removeSite button and the list holding the sites.
        /// </summary>
        private void DisableAddAndEditSiteControls()
        {
            dgHosts.IsEnabled = false;
            addSite.IsEnabled = false;
            removeSite.IsEnabled = false;
        }

        /// <summary>
        /// Enables the AddSite and removeSite button and the list holding the sites.
        /// </summary>
        private void EnableAddAndEditSiteControls()
        {
            dgHosts.IsEnabled = true;
            addSite.IsEnabled = true;
            removeSite.IsEnabled = true;
        }
        #endregion


        private void removeSite_Click(object sender, RoutedEventArgs e)
        {
            // Three cases. Id 1 cannot be removed, so it is only reselected. Id 0 is a host not
            // yet saved, so it is simply dropped from the collection. Any other host goes through
            // the installer dialog, and the selection moves only when that dialog is not
            // cancelled.
            if (selectedVirtualHostData != null)
            {
                if (selectedVirtualHostData.id == 1)
                {
                    SelectLocalhostInHostsList();
                }
                else if (selectedVirtualHostData.id == 0)
                {
                    data.HostsCollection.Remove(selectedVirtualHostData);

                    SetLastNewVirtualHosts();
                }
                else if (removeVirtualHost_Click(null, null))
                {
                    SetLastNewVirtualHosts();
                }
            }
        }

        private void SetLastNewVirtualHosts()
        {
            // Every host is a candidate, so the host with the highest newItemIndex is chosen;
            // FirstOrDefault returns null only when the collection is empty, and localhost is then
            // selected.
            VirtualHosts lastNewVirtualHostItem = data.HostsCollection.OrderByDescending(i => i.newItemIndex).FirstOrDefault();

            if (lastNewVirtualHostItem != null)
            {
                dgHosts.SelectedItem = lastNewVirtualHostItem;
            }
            else
            {
                SelectLocalhostInHostsList();
            }
        }


        private bool removeVirtualHost_Click(object sender, RoutedEventArgs e)
        {
            // Registers the method that saves changes after the removal, sets the installer action
            // to delete and names the host, then opens the ExtrasInstaller modally with these
            // shared settings.
            data.requestCallbackToRemoveHost =
                new MAMPCore.Utility.ServiceHelper.HandleRequestWithObject(SavingChangesAfterRemovingVirtualHost);

            data.actionInstaller = MAMPPRO.Model.EnumExtrasAction.DeleteHost;
            data.hostToBeInstalled = selectedVirtualHostData;

            MAMPPRO.ExtrasInstaller i = new MAMPPRO.ExtrasInstaller(data);
            i.ResizeMode = ResizeMode.NoResize;
            i.Width = 624;
            i.Height = 350;
            i.ShowDialog();

            // Returns false when the user cancels the installer, so removeSite_Click leaves the
            // selection unchanged; otherwise it returns true.
            if (i.IsCancelled == true)
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
