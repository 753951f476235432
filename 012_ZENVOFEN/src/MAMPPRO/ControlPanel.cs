/*
 * Handles the main control panel's menu commands, template import, export and reset, PHP version
 * lists, validation bookkeeping and some background work. Most handlers read or change the shared
 * `data` model (ports, PHP version lists, startup flags, `MyErrors`) and log through `ct`. Work
 * that waits or polls runs off the UI thread, and any UI change from there goes back through
 * `Dispatcher.Invoke` or the captured synchronization context. The template-version worker
 * compares user templates with embedded ones, offers a backup and purge, and then always ends by
 * calling `StartingServers`. Validation errors from the ports grid and the host tabs collect in
 * `data.MyErrors`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Microsoft.Win32;

using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Threading;

using System.Management;

using MAMPCore.Model;
using System.Linq.Expressions;
using System.Threading.Tasks;


using MAMPCore.Settings;
using System.Text.RegularExpressions;

using MAMPCore.Helpers;
using MAMPCore.Utility;
using MAMPPRO.Windows;

using System.ServiceModel;

namespace MAMPPRO
{
    public partial class ControlPanel : WindowBase, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Thread-pool callback that shows phpinfo for one virtual host. It does nothing unless the
        /// state object is a `VirtualHosts`. It writes a one-line PHP file with a unique name into
        /// the host's document root, opens its URL, then deletes the file after 30 seconds. Because
        /// of that blocking sleep, this must never run on the UI thread.
        /// </summary>
        private void ThreadPoolPhpInfoCallback(Object state)
        {
            if (state == null)
                return;

            if (state is VirtualHosts)
            {
                VirtualHosts host = (VirtualHosts)state;

                // A relative document root is resolved against the base install path, and the
                // folder is created if it is missing.
                string hostDocumentRoot = FileManager.CheckAndCreateRootedPath(host.documentroot,
                    Settings.GetBaseMampPath());

                Guid gIdPhpInfo = Guid.NewGuid();

                // A new GUID in the name keeps concurrent requests from overwriting each other's
                // file, and the name is hard to guess while the file is served.
                String fileNamePhpInfo = "tmp_phpinfo_" + Guid.NewGuid().ToString() + ".php";

                string tmpFileNameFull = hostDocumentRoot + "\\" + fileNamePhpInfo;

                string phpinfo_html = "<?php phpinfo(); ?>";

                // If the file cannot be written, no browser is opened and nothing needs cleaning
                // up.
                if (FileManager.SaveTextToFile(tmpFileNameFull, phpinfo_html))
                {
                    // The URL is built from the global Apache and SSL ports plus the host's own
                    // name, SSL flag and IP.
                    string url = NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, host.servername,
                        host.sslenabled, host.hostip);

                    OpenDocumentOnSystem(url + "/" + fileNamePhpInfo);

                    // Clean up
                    Thread.Sleep(30000);

                    FileManager.DeleteFile(tmpFileNameFull);
                }
            }
        }

        private void menubackup_Click_1(object sender, RoutedEventArgs e)
        {
            // Show Backup window

            MAMPPRO.Windows.BackupWindow window = new MAMPPRO.Windows.BackupWindow(data, StartApps);
            window.ShowDialog();
        }

        private void menurestore_Click_1(object sender, RoutedEventArgs e)
        {
            // Show Restore window.

            MAMPPRO.Windows.RestoreWindow window = new MAMPPRO.Windows.RestoreWindow(data, DoSaveAppDataAndStartApps);
            window.ShowDialog();
        }

        /// <summary>
        /// Used as the restore callback. The servers start only if `SaveAppData` reports success,
        /// so a failed save leaves them stopped.
        /// </summary>
        private void DoSaveAppDataAndStartApps()
        {
            if (!SaveAppData())
            {
                return;
            }

            StartApps();
        }

        private void MenuItem_Click_7(object sender, RoutedEventArgs e)
        {
            // Show Preferences window.
            MAMPPRO.Windows.Preferences window = new MAMPPRO.Windows.Preferences(data);
            window.ShowDialog();
        }

        private void menuimport_Click_1(object sender, RoutedEventArgs e)
        {
            // Importing overwrites the user's template files, so the user must confirm with Yes
            // first.
            if (MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_importsettings, MAMPPRO.Properties.Resources.ControlPanel_importsettingsTitle,
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                ImportTemplates();
            }
        }

        private void menuexport_Click_1(object sender, RoutedEventArgs e)
        {
            ExportTemplates();
        }

        /// <summary>
        /// Zips the current user's templates folder into a file the user picks. The default name is
        /// `templatesexport.bak`. Entries are stored under a `Templates` prefix, which is the
        /// layout `ImportTemplates` expects.
        /// </summary>
        private void ExportTemplates()
        {
            string fileName = "templatesexport.bak";

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = fileName;
            saveFileDialog.Filter = MAMPPRO.Properties.Resources.ControlPanel_BackupFilterMask;
            saveFileDialog.FilterIndex = 0;
            saveFileDialog.RestoreDirectory = true;

            if (saveFileDialog.ShowDialog().Value)
            {
                fileName = saveFileDialog.FileName;

                // Delete if it exists
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                if (FileManager.ZipAppendDirectory(fileName, Settings.GetCurrentUserTemplatesFolder(), null, @"Templates"))
                {
                    ct.Add2Log("I", "ExportTemplates has finished successfully.");

                    MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_ExportFinishedOk,
                        MAMPPRO.Properties.Resources.ControlPanel_Export, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    ct.Add2Log("E", "ExportTemplates did not finished with successs. There was problem with zip archiver. Please check user access rights for destianation folder and file and target disk file size.");

                    MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_ExportFailed,
                        MAMPPRO.Properties.Resources.ControlPanel_Export, MessageBoxButton.OK, MessageBoxImage.Hand);
                }

            }
        }

        /// <summary>
        /// Restores templates from an archive made by `ExportTemplates`. The archive is extracted
        /// into the templates folder, which creates a `Templates\` subfolder. Its files are copied
        /// up one level into the templates folder, and then the subfolder is deleted.
        /// </summary>
        private void ImportTemplates()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = MAMPPRO.Properties.Resources.ControlPanel_BackupFilterMask;
            openFileDialog.FilterIndex = 0;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false;

            if (openFileDialog.ShowDialog().Value)
            {
                // The chosen file is opened and closed at once. The zip step below works from the
                // file name, not from this stream.
                using (Stream file = openFileDialog.OpenFile())
                {
                    if (file != null)
                        file.Close();
                }

                // Extract to current user templates folder
                string targetgTemplateFolderTmpFullPathName = Settings.GetCurrentUserTemplatesFolder() + "Templates\\";

                FileManager.ZipExtract(openFileDialog.FileName, Settings.GetCurrentUserTemplatesFolder());

                // The flattening step runs only if the archive held a `Templates` folder. An
                // archive with a different layout is left wherever it was extracted.
                if (Directory.Exists(targetgTemplateFolderTmpFullPathName))
                {
                    FileManager.CopyAllFilesFromSourceToDestination(Settings.GetCurrentUserTemplatesFolder() + "Templates\\",
                        Settings.GetCurrentUserTemplatesFolder());

                    Directory.Delete(targetgTemplateFolderTmpFullPathName, true);
                }
            }
        }

        private void menuprefs_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Checks the installed .NET Framework versions from the registry before launching the
        /// bundled tool. Each NDP subkey loses its first character, and only the next single
        /// character is parsed. For example, "v2.0.50727" becomes "2.0.50727", which parses as 2
        /// and counts. "v4" parses as 4 and does not count. "CDF" becomes "DF", which fails to
        /// parse, so it stays 0 and is skipped.
        /// </summary>
        private void openXdc_Click_1(object sender, RoutedEventArgs e)
        {
            bool minimalVersion = false;


            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");
            string[] subkey_names = key.GetSubKeyNames();

            foreach (string s in subkey_names)
            {

                string version = s.Remove(0, 1);

                double versionD = 0;
                double.TryParse(version.Substring(0, 1), out versionD);

                if (versionD > 0)
                {
                    double versionToCompare = versionD;

                    // Only a major digit of 2 or 3 meets the requirement. Any other digit leaves
                    // `minimalVersion` false.
                    if (versionToCompare >= 2 && versionToCompare <= 3)
                    {
                        minimalVersion = true;
                    }
                }

            }

            if (minimalVersion)
            {
                OpenDocumentOnSystem(Settings.GetBaseMampPath() + @"bin\xdc\xdc.exe");
            }
            else
            {
                // Without a matching framework, the user may follow the linked download page
                // instead.
                if (MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_installDotNetFramework20,
                        MAMPPRO.Properties.Resources.ControlPanel_installDotNetFramework20Title,
                        MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    OpenDocumentOnSystem(@"http://bit.ly/NnGmLG");
                }
            }
        }

        /// <summary>
        /// The data context is reloaded from its source first and only then marked unchanged, so
        /// the reloaded values are not treated as pending edits.
        /// </summary>
        private void ReInitModelFromRevertData()
        {
            InitDataContextFromSource();

            data.DataContextChangedState = false;
        }

        /// <summary>
        /// Change-serial dialog. A message appears only for a rejected serial, never when the user
        /// pressed Cancel.
        /// </summary>
        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            // Change serial

            EnterSerial eForm = new EnterSerial();
            eForm.ShowDialog();

            if (eForm.serialok == false)
            {
                if (eForm.PressedCancel == false)
                    MessageBox.Show(MAMPPRO.Properties.Resources.Splash_SerialNotValid,
                        MAMPPRO.Properties.Resources.Splash_SerialMessageCaption, MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
            }
            else
            {
                using (var ctx = new MAMPPRO.Model.Model())
                {
                    // A valid serial is stored in the `text` column of the `phpDataCaches` row
                    // whose id is 1, and the context is then saved.
                    phpcachesdatael caches = ctx.phpDataCaches.SingleOrDefault(c => c.id == 1);

                    caches.text = eForm.serialtext;

                    SaveContext(ctx, null);
                }
            }
        }

        /// <summary>
        /// Disables Start/Stop while the services change state. Type 0 waits until Apache, MySQL
        /// and the mail relay are all active. Type 1 waits until all three are inactive. Any other
        /// value never breaks out of the loop, so only the timeout ends it.
        /// </summary>
        private void ChangeStartButtonEnabledState(int type)
        {
            // Disables the start button until the services reach the wanted state

            this.Dispatcher.Invoke((Action)(() =>
            {
                ct.Add2Log("I", "Changing enabled state of the button.");
                this.btnStartStop.IsEnabled = false;
            }));

            // The outer task waits for the polling task, so the UI thread is never blocked by the
            // wait.
            Task.Factory.StartNew(() =>
            {
                var source0 = new CancellationTokenSource();
                var token = source0.Token;

                Task loopCancel = Task.Factory.StartNew(
                    () =>
                    {
                        // Polls every 300 ms. The loop ends when the target state is reached or
                        // the token is cancelled.
                        while (!token.IsCancellationRequested)
                        {
                            if (type == 0)
                            {
                                if (ServiceHelper.IsServiceActive(MAMPCore.Constants.apacheservicename) &&
                                    ServiceHelper.IsServiceActive(MAMPCore.Constants.mysqlservicename) &&
                                    ServiceHelper.IsServiceActive(MAMPCore.Constants.servicenameemailrelay))
                                {
                                    break;
                                }
                            }
                            else if (type == 1)
                            {
                                if (!ServiceHelper.IsServiceActive(MAMPCore.Constants.apacheservicename) &&
                                    !ServiceHelper.IsServiceActive(MAMPCore.Constants.mysqlservicename) &&
                                    !ServiceHelper.IsServiceActive(MAMPCore.Constants.servicenameemailrelay))
                                {
                                    break;
                                }
                            }


                            Thread.Sleep(300);
                        }
                    })
                    .ContinueWith(obj =>
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            ct.Add2Log("I", "Changing enabled state of the button.");
                            this.btnStartStop.IsEnabled = true;
                        }));
                    }, token);

                // The wait is capped at 10 seconds. After a timeout the token is cancelled, so the
                // loop stops at its next check, within about 300 ms.
                loopCancel.Wait(10000);

                if (!loopCancel.IsCompleted)
                {
                    source0.Cancel();
                }
            })
            .ContinueWith((t) =>
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    this.btnStartStop.IsEnabled = true;
                }));
            });
        }

        /// <summary>
        /// Resets only the three port fields in the model. Nothing is saved or restarted here.
        /// </summary>
        private void butSetMAMPDefaultPorts_Click_1(object sender, RoutedEventArgs e)
        {
            data.apacheport = 8888;
            data.sslport = 8890;
            data.mysqlport = 8889;
        }

        /// <summary>
        /// Fills both PHP version lists from the PHP folders found on disk. The hosts list first
        /// gets a "-" entry with no caches, which the global list does not get. Entries are added
        /// after any already present, so calling this twice duplicates them.
        /// </summary>
        private void SetAllPhpVersions()
        {
            Dictionary<double, string> versionDictionary = FileManager.PHPVersionsFromDirectory(false);

            data.PHPVersionListHosts.Add(new PHPVersionBundle()
            {
                phpversion = "-",
                PHPCachesList = null
            });

            foreach (KeyValuePair<double, string> item in versionDictionary)
            {
                // Only entries whose names start with "php" are used, and the prefix is stripped.
                // For example, "php5.6.3" becomes "5.6.3".
                if (item.Value.StartsWith("php"))
                {
                    string cleanVersion = item.Value.Substring(3, item.Value.Length - 3);

                    PHPHelper php = new PHPHelper();

                    List<PHPCaches> cachesPhp = php.GetCacheNamesForPHPVersionEx(item.Value);

                    ObservableCollection<PHPCaches> cachePhpList = new ObservableCollection<PHPCaches>();

                    // Every cache list starts with the localized "off" entry, followed by the
                    // caches that `PHPHelper` reports for that version.
                    cachePhpList.Add(new PHPCaches()
                    {
                        name = MAMPPRO.Properties.Resources.ControlPanel_PHPCacheOff,
                        IsEnabled = true
                    });

                    foreach (var i in cachesPhp)
                    {
                        cachePhpList.Add(new PHPCaches()
                        {
                            name = i.name,
                            IsEnabled = i.IsEnabled
                        });
                    }

                    data.PHPVersionList.Add(
                        new PHPVersionBundle()
                        {
                            phpversion = cleanVersion,
                            PHPCachesList = cachePhpList
                        });

                    // The hosts bundle shares the same `cachePhpList` instance as the global
                    // bundle, so a change made through one list shows in the other.
                    data.PHPVersionListHosts.Add(
                        new PHPVersionBundle()
                        {
                            phpversion = cleanVersion,
                            PHPCachesList = cachePhpList
                        });
                }
            }
        }

        private void browserList_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Error callback passed to the process launcher. It shows a fixed message, and the
        /// exception itself is not reported.
        /// </summary>
        private void OpenBrowserWasNotSuccessfull(Exception e)
        {
            MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_ErrorBrowserOpen, MAMPPRO.Properties.Resources.ControlPanel_OpenSite,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Opens the selected virtual host in the browser that was clicked. The click arrives on
        /// the `ListViewItem`, whose content is a `Browser`. The browser is looked up again in
        /// `webbrowsers` by `FullName`, to get its executable path.
        /// </summary>
        private void ListViewBrowsers_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem listItem = sender as ListViewItem;

            if (listItem != null)
            {
                Browser browser = (Browser)listItem.Content;

                // If two entries share a `FullName`, `SingleOrDefault` throws. If none match,
                // nothing is opened.
                Browser selectedBrowser = webbrowsers.browsers.SingleOrDefault(x => x.FullName == browser.FullName);

                if (selectedBrowser != null)
                {
                    // The URL uses the values now shown in the form (the SSL checkbox and the
                    // `portvhost` text), not the saved host settings.
                    string url = NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, selectedVirtualHostData.servername,
                        sslchoose.IsChecked.Value, portvhost.Text);

                    ProcessStartHelper.DoShellExecuteCommandProcessIDErrorResultHandler(string.Empty, selectedBrowser.ExePath, url,
                        null, OpenBrowserWasNotSuccessfull);
                }
            }
        }

        /// <summary>
        /// Updates `data.MyErrors` for the host tabs after a validation event. Two chained 1 ms
        /// tasks push the check past the current event. The final step runs on the UI
        /// synchronization context, which it needs in order to read `tabControl` and change
        /// `MyErrors`.
        /// </summary>
        private void tabHosts_Validation_Error(object sender, ValidationErrorEventArgs e)
        {
            Task firstWait = Task.Factory.StartNew(() =>
            {
                Thread.Sleep(1);
            });

            Task secondWait = firstWait.ContinueWith(continuation =>
            {
                Thread.Sleep(1);
            });

            secondWait.ContinueWith(continuation =>
            {
                // If the whole tab control is valid, all collected errors are cleared, including
                // any added by the ports grid. Otherwise the new error is appended, or null when
                // no event args were given.
                if (IsValid(tabControl))
                {
                    data.MyErrors.Clear();
                }
                else if (e != null)
                {
                    data.MyErrors.Add(e.Error);
                }
                else
                {
                    data.MyErrors.Add(null);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Each of these menu items only hands a fixed web address to `OpenDocumentOnSystem`.
        /// </summary>
        private void MenuItem_Click_8(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("http://www.product-home.example");
        }

        private void MenuItem_Click_10(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("http://www.product-videos.example");
        }

        private void MenuItem_Click_11(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("http://twitter.com/example_account");
        }

        private void MenuItem_Click_12(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("http://support.vendor.example/home");
        }

        private void MenuItem_Click_13(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("http://bugs.product-home.example/my_view_page.php");
        }

        private string GetXIOPathForVirtualHost()
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(selectedVirtualHostData.servername))
            {
                result = selectedVirtualHostData.servername.Trim();

                if (result != "*")
                {
                    result = Regex.Replace(result, "[^0-9.]+", string.Empty);

                    if (!string.IsNullOrEmpty(result))
                    {
                        // The format uses the untrimmed `servername`, not the trimmed copy.
                        result = string.Format("http://{0}.{1}.{2}", selectedVirtualHostData.servername, result, "xip.io");

                        return result;
                    }
                }

            }

            result = string.Empty;

            List<string> ips = NetworkHelper.GetInterNetworkIPAddress();

            foreach (var ip in ips)
            {
                result = ip;
                break;
            }

            result = string.Format("http://{0}.{1}.{2}", selectedVirtualHostData.servername, result, "xip.io");

            return result;
        }

        /// <summary>
        /// Rebuilds the PHP php.ini submenu from `data.PHPVersionList`. The existing items are
        /// cleared first, so the call can be repeated.
        /// </summary>
        private void CheckAndHideMenuPHPItems()
        {
            // PHP 5.4 items are hidden when Apache is a 64-bit executable.

            string path = Settings.GetBaseMampPath() + MAMPCore.Constants.ApacheExePath;

            bool is64bit = SytemInformation.CheckIfExeIs64bit(path);

            MenuItem menuPHP = this.MenuPHPVersions;

            menuPHP.Items.Clear();

            foreach (var item in data.PHPVersionList)
            {
                string header = "php" + item.phpversion;

                MenuItem childItem = new MenuItem();

                childItem.Header = "PHP " + item.phpversion + " php.ini";

                childItem.Click += new RoutedEventHandler(MenuItem_Template_Click);

                // WPF element names cannot contain dots, so "5.4.10" becomes the name "php5x4x10".
                childItem.Name = header.Replace(".", "x");

                // Versions starting "5.4." are left out only when the Apache executable is 64-bit.
                if (is64bit && item.phpversion.StartsWith("5.4."))
                {
                    // hide php 54
                }
                else
                {
                    menuPHP.Items.Add(childItem);
                }
            }
        }

        /// <summary>
        /// Tries to open the hosts file for writing and closes it at once. It returns false only
        /// when that open throws. A missing hosts file is only logged and still returns true.
        /// </summary>
        public bool CheckIfHostsFileIsWriteable()
        {

            string hostsFileLocation = System.Environment.SystemDirectory + MAMPCore.Constants.hostsfilelocation;

            try
            {
                if (FileManager.FileExists(hostsFileLocation))
                {
                    File.OpenWrite(hostsFileLocation).Close();
                }
                else
                {
                    ct.Add2Log("E", "Hosts file does not exist!");
                }     
            }
            catch (Exception e)
            {
                ct.Add2Log("E", "Could not open file for write '" + hostsFileLocation + "'. Blocked write.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// These command bindings reuse the matching menu click handlers, passing null sender and
        /// args.
        /// </summary>
        private void OpenApacheLogBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.MenuItem_Click_3(null,null);
        }

        private void OpenMySQLLogBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.MenuItem_Click_4(null, null);
        }

        private void OpenPHPLogBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.MenuItem_Click_5(null, null);
        }

        private void OpenDNSLogBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.MenuItem_Click_6(null, null);
        }

        /// <summary>
        /// Resets to development defaults after confirmation. The user template files are deleted,
        /// the ports are set to 8888, 8890 and 8889, starting at system boot is turned off, and
        /// stopping the servers with the app is turned on. Then the changes are applied and the
        /// servers restarted.
        /// </summary>
        private void MenuItem_Develeopment_Settings(object sender, RoutedEventArgs e)
        {
            MessageBoxWithCheckBox w = new MessageBoxWithCheckBox(this.data, MAMPPRO.Properties.Resources.ControlPanel_Factorysettings,
                    null, MAMPPRO.Properties.Resources.ControlPanel_SettingsChanged, null, true, true, false, true);

            w.ShowDialog();

            if (w.DialogResult == true)
            {
                // Delete templates, apply settings.
                ct.Add2Log("I", "MAMP PRO is resetting to development settings.");

                // Remove template files

                DeleteCurrentUserTemplateFiles();

                data.apacheport = 8888;
                data.sslport = 8890;
                data.mysqlport = 8889;

                data.SystemStartApacheMySQL = false;
                data.StopWhenMAMPStop = true;

                ApplyChangesAndRestartServers(null, null, true);
            }
        }

        /// <summary>
        /// Deletes every file in the user templates folder and logs each success or failure. A
        /// failed delete does not stop the loop.
        /// </summary>
        private void DeleteCurrentUserTemplateFiles()
        {
            foreach (string filename in FileManager.GetAllFileNamesFromDirectoryWithFileMask(Settings.GetCurrentUserTemplatesFolder(), "*.*"))
            {
                // The folder and the file name are joined, and then duplicate backslashes are
                // collapsed.
                string tmpFileNameFull = FileManager.ClearExcessBackSlashes(Settings.GetCurrentUserTemplatesFolder() + filename);

                if (FileManager.DeleteFile(tmpFileNameFull))
                {
                    ct.Add2Log("I", "Deleted template file:" + tmpFileNameFull);
                }
                else
                {
                    ct.Add2Log("E", "Could not delete template file:" + tmpFileNameFull);
                }
            }
        }

        /// <summary>
        /// Same flow as the development reset, but with the standard ports 80, 443 and 3306,
        /// starting at system boot, and servers left running after the app stops.
        /// </summary>
        private void MenuItem_Live_Settings(object sender, RoutedEventArgs e)
        {
            MessageBoxWithCheckBox w = new MessageBoxWithCheckBox(this.data, MAMPPRO.Properties.Resources.ControlPanel_Factorysettings,
                    null, MAMPPRO.Properties.Resources.ControlPanel_SettingsChanged, null, true, true, false, true);

            w.ShowDialog();

            if (w.DialogResult == true)
            {
                // Delete templates, apply settings.
                ct.Add2Log("I", "MAMP PRO is resetting to live settings.");

                // Remove template files

                DeleteCurrentUserTemplateFiles();

                data.apacheport = 80;
                data.sslport = 443;
                data.mysqlport = 3306;

                data.SystemStartApacheMySQL = true;
                data.StopWhenMAMPStop = false;

                ApplyChangesAndRestartServers(null, null, true);
            }
        }

        private void MenuItem_Summary(object sender, RoutedEventArgs e)
        {
            // Shows a read-only summary built from both `data` and `appDataSettings`.
            MAMPPRO.Windows.TextViewer window = new MAMPPRO.Windows.TextViewer(
                true, MAMPPRO.Properties.Resources.ControlPanel_Summary, this.data, appDataSettings);
            window.ShowDialog();
        }

        /// <summary>
        /// Background worker that sets `e.Result` to true if any embedded template has a higher
        /// version number than the user's copy. It checks the Apache, Apache SSL and MySQL
        /// templates, then every user php ini. A user file that is missing or empty, or that has no
        /// version (-1), is skipped, not treated as older.
        /// </summary>
        private void workerCheckTemplates_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string te = string.Empty;

            bool newerTemplateExists = false;

            // Let's see if we have old versions of tempate files.

            ct.Add2Log("I", "Started checking Template file versions.");

            // Apache

            te = FileManager.LoadTextFromFile(Settings.GetTemplateApacheConfPath());

            if (!string.IsNullOrEmpty(te))
            {
                int templateVersionOnPC = FileManager.GetTemplateVersionNumberFromString(te);

                if (templateVersionOnPC > -1)
                {
                    string templateFromResource = MAMPCore.Utility.ResourceManager.GetResourceText("MAMPCore.Resources.Templates.httpd.conf");

                    if (!string.IsNullOrEmpty(templateFromResource))
                    {
                        int templateVersionFromResource = FileManager.GetTemplateVersionNumberFromString(templateFromResource);

                        // A higher embedded version marks the result true. Later checks can never
                        // set it back to false.
                        if (templateVersionFromResource > templateVersionOnPC)
                        {
                            newerTemplateExists = true;
                        }
                    }
                    else
                    {
                        ct.Add2Log("E", "Version number from Apache template is null!");
                    }
                }
            }

            // Apache SSL
            te = FileManager.LoadTextFromFile(Settings.GetTemplateApacheSSLConfPath());

            if (!string.IsNullOrEmpty(te))
            {
                int templateVersionOnPC = FileManager.GetTemplateVersionNumberFromString(te);

                if (templateVersionOnPC > -1)
                {
                    string templateFromResource = MAMPCore.Utility.ResourceManager.GetResourceText("MAMPCore.Resources.Templates.httpd-ssl.conf");

                    if (!string.IsNullOrEmpty(templateFromResource))
                    {
                        int templateVersionFromResource = FileManager.GetTemplateVersionNumberFromString(templateFromResource);

                        if (templateVersionFromResource > templateVersionOnPC)
                        {
                            newerTemplateExists = true;
                        }
                    }
                    else
                    {
                        ct.Add2Log("E", "Version number from Apache SSL template is null!");
                    }
                }
            }
            // MySQL
            te = FileManager.LoadTextFromFile(Settings.GetTemplateMySQLConfPath());

            if (!string.IsNullOrEmpty(te))
            {
                int templateVersionOnPC = FileManager.GetTemplateVersionNumberFromString(te);

                if (templateVersionOnPC > -1)
                {
                    string templateFromResource = MAMPCore.Utility.ResourceManager.GetResourceText("MAMPCore.Resources.Templates.my.ini");

                    if (!string.IsNullOrEmpty(templateFromResource))
                    {
                        int templateVersionFromResource = FileManager.GetTemplateVersionNumberFromString(templateFromResource);

                        if (templateVersionFromResource > templateVersionOnPC)
                        {
                            newerTemplateExists = true;
                        }
                    }
                    else
                    {
                        ct.Add2Log("E", "Version number from MySQL template is null!");
                    }
                }
            }

            // PHP

            string phpFolder = MAMPCore.Settings.Settings.GetCurrentUserTemplatesFolder();

            List<string> iniPHPFiles = MAMPCore.Utility.FileManager.GetAllFileNamesFromDirectoryWithFileMask(phpFolder, "*php*.ini");

            foreach (var item in iniPHPFiles)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    // Every ".ini" in the name is removed. For example, "php5.6.3.ini" gives
                    // "php5.6.3", which is looked up as the resource
                    // "MAMPCore.Resources.Templates.php5.6.3.ini".
                    string version = item.Replace(".ini", string.Empty);

                    te = FileManager.LoadTextFromFile(Settings.GetTemplatePHPConfPath(version));

                    if (!string.IsNullOrEmpty(te))
                    {
                        int templateVersionOnPC = FileManager.GetTemplateVersionNumberFromString(te);

                        if (templateVersionOnPC > -1)
                        {
                            string resourcestring = "MAMPCore.Resources.Templates." + version + ".ini";

                            string templateFromResource = MAMPCore.Utility.ResourceManager.GetResourceText(resourcestring);

                            if (!string.IsNullOrEmpty(templateFromResource))
                            {
                                int templateVersionFromResource = FileManager.GetTemplateVersionNumberFromString(templateFromResource);

                                if (templateVersionFromResource > templateVersionOnPC)
                                {
                                    newerTemplateExists = true;
                                }
                            }
                            else
                            {
                                ct.Add2Log("E", "Version number from PHP Conf template is null! version " + version);
                            }
                        }
                    }
                }
            }

            // Set result
            e.Result = newerTemplateExists;
        }

        /// <summary>
        /// Runs after the template check. If newer templates exist, it offers to back up the user's
        /// templates to a chosen folder and then delete them. Whatever the outcome, it ends by
        /// calling `StartingServers`, and an exception there is logged, not rethrown.
        /// </summary>
        private void workerCheckTemplates_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ct.AddToLog("E", "There was an exception in Template version checking.");

                if (e.Error != null)
                {
                    ct.AddToLog("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e.Error));
                }
            }
            else
            {
                if ((bool)e.Result)
                {
                    // A newer version exists in resource file than on application computer.

                    MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_OldTemplatesbackup,
                        MAMPPRO.Properties.Resources.ControlPanel_OldTemplatesbackupCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

                    System.Windows.Forms.DialogResult result = dialog.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        string folderName = dialog.SelectedPath;

                        // Copying and deleting happen only if the chosen folder exists. The
                        // finished message below appears whenever the dialog returned OK.
                        if (Directory.Exists(folderName))
                        {
                            ct.Add2Log("I", "Copy all files from user template directory to backup folder.");

                            // The third argument is passed as true. Only after the copy are the
                            // originals deleted.
                            FileManager.CopyAllFilesFromSourceToDestination(Settings.GetCurrentUserTemplatesFolder(), folderName, true);

                            ct.Add2Log("I", "Deleting files from user template directory.");

                            // Delete all old template files
                            foreach (string filename in FileManager.GetAllFileNamesFromDirectoryWithFileMask(Settings.GetCurrentUserTemplatesFolder(), "*.*"))
                            {
                                string tmpFileNameFull = FileManager.ClearExcessBackSlashes(Settings.GetCurrentUserTemplatesFolder() + filename);

                                if (FileManager.DeleteFile(tmpFileNameFull) == false)
                                {
                                    ct.Add2Log("E", "Could not delete old template file:" + tmpFileNameFull);
                                }
                            }


                        }

                        MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_OldTemplatesbackupFinished,
                            MAMPPRO.Properties.Resources.ControlPanel_OldTemplatesbackup, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }

            ct.Add2Log("I", "Finished checking Template file versions.");

            // This step is reached on every path, including a failed check or a cancelled folder
            // dialog.
            try
            {
                StartingServers();
            }
            catch (Exception ex)
            {
                ct.Add2Log("E", "There was an error in starting servers. Please check your configuration.");

                ct.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
            }
        }

        /// <summary>
        /// The ports grid stays in edit mode from load onward, so its binding group collects
        /// validation errors as the user types.
        /// </summary>
        private void gridPortsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            gridPortsPanel.BindingGroup.BeginEdit();
        }
        /// <summary>
        /// Keeps `data.MyErrors` in step with the ports grid. Added errors are appended, and errors
        /// for any other action are removed.
        /// </summary>
        private void gridPortsPanel_ItemError(object sender, ValidationErrorEventArgs e)
        {
            if (ValidationErrorEventAction.Added == e.Action)
            {
                data.MyErrors.Add(e.Error);
            }
            else  // Removed
            {
                data.MyErrors.Remove(e.Error);
            }
        }

        /// <summary>
        /// Each keystroke commits the group, which pushes values to `data` and runs validation.
        /// Editing restarts only after a successful commit. A failed commit leaves the group in its
        /// open edit with the errors in place.
        /// </summary>
        private void apacheport_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (gridPortsPanel.BindingGroup.CommitEdit())
            {                
                gridPortsPanel.BindingGroup.BeginEdit();
            }            
        }
    }
}
