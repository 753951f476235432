/*
 * Runs startup checks for the control panel, lets the user start and stop each server, opens
 * helper windows, and edits the shared database list. A background task checks the VC runtimes and
 * reports each failed one in a dialog on the UI thread. A BackgroundWorker compares user template
 * versions with the embedded templates. Its completion handler may back up and clear the user
 * templates folder, and in every case it then calls StartingServers, so servers start only after
 * the template check ends. The toggle handlers and the MySQL process callbacks all read and write
 * the serverstate of entries in data.ActiveServers, indexed by ActiveServerIndex.
 */
using static MAMPCore.Utility.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.ServiceProcess;

using Prism.Events;
using Telerik.Windows.Controls;
using Microsoft.Win32;

using ZENVOFEN.Properties;

using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Interfaces;
using MAMPCore.Settings;
using MAMPCore.Utility;
using MAMPCore.Model;

using ZENVOFEN.Utility;
using ZENVOFEN.Windows;

using Infrastructure.Services;
using CefSharp;
using System.ComponentModel;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        #region Methods

        /// <summary>
        /// Check's all runtimes are ok.
        /// </summary>
        private void CheckVisualCPPRuntimes()
        {
            log.Add2Log("I", "Starting checking VC rutime versions.");

            // The check runs on a thread-pool task and the continuation runs on the scheduler
            // captured here. FromCurrentSynchronizationContext throws if there is no
            // synchronization context, so this method must be called from the UI thread. That same
            // capture is what lets the MessageBox calls below run on the UI thread.
            Task.Factory.StartNew<CheckVisualCppRuntimes>(() =>
            {
                // The OS details decide whether the 2012 and 2015 runtimes are checked at all. On
                // systems older than Vista, only 2010 is checked and logged.
                OSDetails data = SytemInformation.GetOSDetails();
                CheckVisualCppRuntimes runtimes = new CheckVisualCppRuntimes(Settings.GetBaseMampPath(), data.VistaOrNewer);
                // This result is only logged. The continuation decides what to show from IsSuccess
                // and the per-version flags on the returned object.
                if (runtimes.CheckIfAllRuntimesAreOk())
                {
                    log.Add2Log("I", "Executed checking VC versions was success.");
                    log.Add2Log("I", "VC2010 runtime:" + runtimes.IsVC2010.ToString());
                    if (data.VistaOrNewer)
                    {
                        log.Add2Log("I", "VC2012 runtime:" + runtimes.IsVC2012.ToString());
                        log.Add2Log("I", "VC2015 runtime:" + runtimes.IsVC2015.ToString());
                    }
                }
                else
                {
                    log.Add2Log("E", "Checking VC versions was not success.");
                }
                // The instance is returned whether or not the check passed, so the continuation
                // can tell which versions failed.
                return runtimes;
            }).ContinueWith(continuation =>
             {
                 // An exception thrown inside the task surfaces here as an AggregateException.
                 // Reading Result on a faulted task would rethrow it, so Exception is checked
                 // first.
                 if (continuation.Exception != null)
                 {
                     log.Add2Log("E", "VC runtimes tests failed with Exception:" + FileManager.GetAllMessagesFromExceptionAndInnerException(continuation.Exception));
                 }
                 else
                 {
                     if (continuation.Result != null)
                     {
                         CheckVisualCppRuntimes runtimes = continuation.Result;
                         // Each failed runtime gets its own modal dialog, one after another. For
                         // example, on a Vista-or-newer system where 2010 and 2015 fail, two
                         // dialogs appear in a row.
                         if (!runtimes.IsSuccess)
                         {
                             log.Add2Log("E", "VC runtimes tests failed.");

                             string messageStart = "System has detected corrupted VC version:";
                             string messageEnd = " Please exit application, reinstall VC runtime and run again.";

                             if (!runtimes.IsVC2010)
                             {
                                 string mess = messageStart + " VC++ 2010." + messageEnd;
                                 MessageBox.Show(Application.Current.MainWindow, mess, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);
                             }
                             // This reads the OS flag stored on the result object rather than the
                             // local OSDetails, which is out of scope in the continuation.
                             if (runtimes.IsVistaOrNewer)
                             {
                                 if (!runtimes.IsVC2012)
                                 {
                                     string mess = messageStart + " VC++ 2012." + messageEnd;
                                     MessageBox.Show(Application.Current.MainWindow, mess, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);
                                 }
                                 if (!runtimes.IsVC2015)
                                 {
                                     string mess = messageStart + " VC++ 2015." + messageEnd;
                                     MessageBox.Show(Application.Current.MainWindow, mess, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);
                                 }
                             }
                         }
                         else
                         {
                             log.Add2Log("I", "VC runtimes tests were executed.");
                         }
                     }
                     else
                     {
                         log.Add2Log("E", "VC runtimes tests produced null as result.");
                     }
                 }
             }
             , TaskScheduler.FromCurrentSynchronizationContext());
        }

        #region Methods: Open urls or documents on system

        /// <summary>
        /// Opens url in web browser.
        /// </summary>
        /// <param name="url"></param>
        private void OpenUrlInBrowser(String url)
        {
            // The url is passed unchanged to OpenDocumentOnSystem, the same call that opens the
            // mailto link below.
            OpenDocumentOnSystem(url);
        }

        /// <summary>
        /// Opens email client with host name and url.
        /// </summary>
        /// <param name="url"></param>
        private void OpenEmailUrlOnSytem(String url)
        {
            // This needs data.SelectedVirtualHost to be set, or the servername read throws. The
            // resource strings are format strings: {0} takes the host's server name and, in the
            // body, {1} takes the url.
            string subject = String.Format(ZENVOFEN.Properties.Resources.ControlPanel_XipIOEmailSubject, data.SelectedVirtualHost.servername);
            string body = String.Format(ZENVOFEN.Properties.Resources.ControlPanel_XipIOEmailBody, data.SelectedVirtualHost.servername, url);
            // The recipient slot is String.Empty, so the link has the form
            // mailto:?subject=...&body=... and the user fills in the address. Subject and body are
            // inserted exactly as formatted.
            string uri = String.Format("mailto:{0}?subject={1}&body={2}", String.Empty, subject, body);

            OpenDocumentOnSystem(uri);
        }

        #endregion

        #region Methods: Document Root Show in Shell

        /// <summary>
        /// Opens the host's document root in the Windows shell. A host whose documentroot is null
        /// is silently ignored.
        /// </summary>
        private void ShowDocumnetRootInShell(VirtualHosts host)
        {
            if (host.documentroot != null)
            {
                FileManager.OpenFileInExplorerWinShell(host.documentroot);
            }
        }

        #endregion

        #region Toggle Server To Start/Stop

        /// <summary>
        /// The servicename is compared with the Constants names to pick a branch. In process mode,
        /// a name matching none of Apache, Nginx or MySQL does nothing. The server argument is used
        /// only in the service-mode branch.
        /// </summary>
        private void ManualStartOfServiceOrProcess(string servicename, Server server, bool start)
        {
            // In process mode, Apache and Nginx are started and stopped through their process
            // servers, and MySQL is started as a program and stopped through mysqladmin. In
            // service mode, every server uses the Windows service start and stop calls.
            if (data.ServiceProcessType == (int)ServiceProcessMode.ProcessMode)
            {
                if (servicename == Constants.apacheservicename)
                {
                    if (webprocserverApache != null)
                    {
                        // The next program entity is reset to null before every start or stop.
                        // Nginx below follows the same order.
                        webprocserverApache.SetNextProgramEntity(null);
                        if (start)
                        {
                            webprocserverApache.StartProcesses();
                        }
                        else
                        {
                            webprocserverApache.StopProcesses();
                        }
                    }
                    else
                    {
                        // A missing process server is only logged. The server's state is left as
                        // the caller set it, which may already be Stopping.
                        log.Add2Log("E", "Apache server in process mode start is null?");
                    }
                }
                else if (servicename == Constants.servicenamenginx)
                {
                    if (webprocserverNginx != null)
                    {
                        webprocserverNginx.SetNextProgramEntity(null);
                        if (start)
                        {
                            webprocserverNginx.StartProcesses();
                        }
                        else
                        {
                            webprocserverNginx.StopProcesses();
                        }
                    }
                    else
                    {
                        log.Add2Log("E", "Nginx server in process mode start is null?");
                    }
                }
                else if (servicename == Constants.mysqlservicename)
                {
                    if (start)
                    {
                        // Launches mysqld.exe from under the base path, passing the config path in
                        // quotes so a base path with spaces stays one argument. For example, a
                        // base of C:\X gives --defaults-file="C:\X" followed by
                        // Constants.mysqlconfpath. The two callbacks set the MySQL serverstate to
                        // Running or Stopped.
                        ProcessStartHelper.DoShellExecuteCommandProcessIDErrorResultHandler(Settings.GetBaseMampPath(), @"\bin\mysql\bin\mysqld.exe",
                            " --defaults-file=\"" + Settings.GetBaseMampPath() + Constants.mysqlconfpath + "\"", mysqlstartedprocess, mysqlnotstartedprocess);
                        // Returning here keeps a start request from falling into the stop code
                        // below.
                        return;
                    }
                    // A manager is built only to stop MySQL. The stored password is converted with
                    // Conversions.basicconverttodec before it is passed.
                    // stoppedMAMPProcessesManual is its completion callback.
                    ProccessStartManagerFour processStartMgr =
                        new ProccessStartManagerFour(stoppedMAMPProcessesManual, null
                                                                , MAMPMySQLPort, null, false, data.ActiveServers
                                                                       , MAMPMySQLDataDir, Settings.GetAllUsersDBFolder()
                                                                           , Conversions.basicconverttodec(data.mysqlpassword), data.mysqlport
                                                                                , false, webprocserverApache, webprocserverNginx);
                    processStartMgr.StopMySQLManualMode();
                }
            }
            else
            {
                if (start)
                {
                    // In service mode every server name goes through the same single-service start
                    // or stop call, with its ActiveServers entry passed along.
                    ServicesStartManagerFour.StartServiceSingleMode(servicename, server);
                }
                else
                {
                    ServicesStartManagerFour.StopServiceSingleMode(servicename, server);
                }
            }
        }

        /// <summary>
        /// Called when the manual MySQL stop completes. It adds a log line and forwards all four
        /// arguments unchanged to stoppedMAMPProcesses.
        /// </summary>
        private void stoppedMAMPProcessesManual(HandleRequestWithBool request
                                             , HandleRequestWithBoolAndDelegateAsArgumentAndBool changeFoldersHandler
                                                   , bool changeFolderFileRights, bool IsSMTPEnabled)
        {
            log.Add2Log("I", "Stopped mysql process started as process from MAMP PRO.");
            stoppedMAMPProcesses(request, changeFoldersHandler, changeFolderFileRights, IsSMTPEnabled);
        }

        /// <summary>
        /// Failure callback for the MySQL process start. It logs the full exception chain and puts
        /// the MySQL entry back to Stopped, so the panel does not keep showing a start in progress.
        /// </summary>
        private void mysqlnotstartedprocess(Exception e)
        {
            log.Add2Log("E", "MySQL not started.");
            log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
            data.ActiveServers[(int)ActiveServerIndex.MySQLServer].serverstate = (int)State.Stopped;
        }

        /// <summary>
        /// The process id is not kept. Only the MySQL entry's state is set to Running.
        /// </summary>
        private void mysqlstartedprocess(int ProcID)
        {
            data.ActiveServers[(int)ActiveServerIndex.MySQLServer].serverstate = (int)State.Running;
        }

        /// <summary>
        /// A param of true starts the server; false or null stops it. A start is skipped while the
        /// state is WaitingToStart, WaitingToStop or Running, so a second click on a running Apache
        /// does nothing. A stop first marks the entry Stopping unless it is already Stopped, then
        /// calls the stop path in every case.
        /// </summary>
        private void ToggleApacheServerState(bool? param)
        {
            if (param == true)
            {
                if (data.ActiveServers[(int)ActiveServerIndex.ApacheServer].serverstate != (int)State.WaitingToStart
                          && data.ActiveServers[(int)ActiveServerIndex.ApacheServer].serverstate != (int)State.WaitingToStop
                              && data.ActiveServers[(int)ActiveServerIndex.ApacheServer].serverstate != (int)State.Running)
                {
                    ManualStartOfServiceOrProcess(Constants.apacheservicename
                                                  , data.ActiveServers[(int)ActiveServerIndex.ApacheServer], true);
                }
            }
            else
            {
                if (data.ActiveServers[(int)ActiveServerIndex.ApacheServer].serverstate != (int)State.Stopped)
                {
                    data.ActiveServers[(int)ActiveServerIndex.ApacheServer].serverstate = (int)State.Stopping;
                }
                ManualStartOfServiceOrProcess(Constants.apacheservicename, data.ActiveServers[(int)ActiveServerIndex.ApacheServer], false);
            }
        }

        /// <summary>
        /// SMTP always goes through the Windows service calls, whatever the process mode, and a
        /// start is issued without checking the current state.
        /// </summary>
        private void ToggleSMTPServerState(bool? param)
        {
            if (param == true)
            {
                ServicesStartManagerFour.StartServiceSingleMode(Constants.servicenameemailrelay, data.ActiveServers[(int)ActiveServerIndex.SMTPService]);
            }
            else
            {
                // Marking the entry Stopping before the stop call means the state changes at once,
                // before the service manager finishes. An entry already Stopped is left as is.
                if (data.ActiveServers[(int)ActiveServerIndex.SMTPService].serverstate != (int)State.Stopped)
                {
                    data.ActiveServers[(int)ActiveServerIndex.SMTPService].serverstate = (int)State.Stopping;
                }
                ServicesStartManagerFour.StopServiceSingleMode(Constants.servicenameemailrelay, data.ActiveServers[(int)ActiveServerIndex.SMTPService]);
            }
        }

        /// <summary>
        /// Same pattern as SMTP: start is unguarded, and stop marks the entry Stopping unless it is
        /// already Stopped.
        /// </summary>
        private void ToggleMemcachedServerState(bool? param)
        {
            if (param == true)
            {
                ServicesStartManagerFour.StartServiceSingleMode(Constants.serviceNameMemcached, data.ActiveServers[(int)ActiveServerIndex.MemcachedServer]);
            }
            else
            {
                if (data.ActiveServers[(int)ActiveServerIndex.MemcachedServer].serverstate != (int)State.Stopped)
                {
                    data.ActiveServers[(int)ActiveServerIndex.MemcachedServer].serverstate = (int)State.Stopping;
                }
                ServicesStartManagerFour.StopServiceSingleMode(Constants.serviceNameMemcached, data.ActiveServers[(int)ActiveServerIndex.MemcachedServer]);
            }
        }

        /// <summary>
        /// Same pattern as SMTP and Memcached, applied to the Redis entry.
        /// </summary>
        private void ToggleRedisServerState(bool? param)
        {
            if (param == true)
            {
                ServicesStartManagerFour.StartServiceSingleMode(Constants.serviceNameRedis, data.ActiveServers[(int)ActiveServerIndex.RedisServer]);
            }
            else
            {
                if (data.ActiveServers[(int)ActiveServerIndex.RedisServer].serverstate != (int)State.Stopped)
                {
                    data.ActiveServers[(int)ActiveServerIndex.RedisServer].serverstate = (int)State.Stopping;
                }
                ServicesStartManagerFour.StopServiceSingleMode(Constants.serviceNameRedis, data.ActiveServers[(int)ActiveServerIndex.RedisServer]);
            }
        }



        /// <summary>
        /// Same pattern as the other service-only toggles, applied to the dynamic DNS entry.
        /// </summary>
        private void ToggleDynDNSServerState(bool? param)
        {
            if (param == true)
            {
                ServicesStartManagerFour.StartServiceSingleMode(Constants.serviceNameMampDNS, data.ActiveServers[(int)ActiveServerIndex.MampDNSService]);
            }
            else
            {
                if (data.ActiveServers[(int)ActiveServerIndex.MampDNSService].serverstate != (int)State.Stopped)
                {
                    data.ActiveServers[(int)ActiveServerIndex.MampDNSService].serverstate = (int)State.Stopping;
                }
                ServicesStartManagerFour.StopServiceSingleMode(Constants.serviceNameMampDNS, data.ActiveServers[(int)ActiveServerIndex.MampDNSService]);
            }
        }

        /// <summary>
        /// Same guards as Apache. In process mode the start launches mysqld directly, and the stop
        /// goes through the stop manager.
        /// </summary>
        private void ToggleMySQLServerState(bool? param)
        {
            if (param == true)
            {
                if (data.ActiveServers[(int)ActiveServerIndex.MySQLServer].serverstate != (int)State.WaitingToStart
                    && data.ActiveServers[(int)ActiveServerIndex.MySQLServer].serverstate != (int)State.WaitingToStop
                        && data.ActiveServers[(int)ActiveServerIndex.MySQLServer].serverstate != (int)State.Running)
                {
                    ManualStartOfServiceOrProcess(Constants.mysqlservicename, data.ActiveServers[(int)ActiveServerIndex.MySQLServer], true);
                }
            }
            else
            {
                if (data.ActiveServers[(int)ActiveServerIndex.MySQLServer].serverstate != (int)State.Stopped)
                {
                    data.ActiveServers[(int)ActiveServerIndex.MySQLServer].serverstate = (int)State.Stopping;
                }
                ManualStartOfServiceOrProcess(Constants.mysqlservicename, data.ActiveServers[(int)ActiveServerIndex.MySQLServer], false);
            }
        }

        /// <summary>
        /// Same guards as Apache, routed through the Nginx process server in process mode.
        /// </summary>
        private void ToggleNginxServerState(bool? param)
        {
            if (param == true)
            {
                if (data.ActiveServers[(int)ActiveServerIndex.NginxServer].serverstate != (int)State.WaitingToStart
                     && data.ActiveServers[(int)ActiveServerIndex.NginxServer].serverstate != (int)State.WaitingToStop
                        && data.ActiveServers[(int)ActiveServerIndex.NginxServer].serverstate != (int)State.Running)
                {
                    ManualStartOfServiceOrProcess(Constants.servicenamenginx, data.ActiveServers[(int)ActiveServerIndex.NginxServer], true);
                }
            }
            else
            {
                if (data.ActiveServers[(int)ActiveServerIndex.NginxServer].serverstate != (int)State.Stopped)
                {
                    data.ActiveServers[(int)ActiveServerIndex.NginxServer].serverstate = (int)State.Stopping;
                }
                ManualStartOfServiceOrProcess(Constants.servicenamenginx, data.ActiveServers[(int)ActiveServerIndex.NginxServer], false);
            }
        }

        #endregion

        #region Check Template Files

        /// <summary>
        /// Runs on the worker thread and does not touch the UI. Each user template file is compared
        /// with the embedded template of the same kind. If any embedded version number is higher,
        /// e.Result is true. A version of -1 means no version number was found in the text.
        /// </summary>
        private void workerCheckTemplates_DoWork(object sender, DoWorkEventArgs e)
        {
            string contents = string.Empty;
            bool updateTemplates = false;

            log.Add2Log("I", "Started checking Template file versions.");

            // A missing or empty user file yields no contents and is skipped without a log line.
            contents = FileManager.LoadTextFromFile(Settings.GetTemplateApacheConfPath());
            if (!string.IsNullOrEmpty(contents))
            {
                int currentversion = FileManager.GetTemplateVersionNumberFromString(contents);
                // A user file with no version number is not compared, so it never triggers an
                // update. The Nginx block below is the exception.
                if (currentversion > -1)
                {
                    string templateText = ResourceManager.GetResourceText("MAMPCore.Resources.Templates.httpd.conf");
                    if (!string.IsNullOrEmpty(templateText))
                    {
                        int actualversion = FileManager.GetTemplateVersionNumberFromString(templateText);
                        // For example, a user file at version 3 and an embedded template at 4 set
                        // the flag. Equal or lower embedded versions leave it unchanged.
                        if (actualversion > currentversion)
                        {
                            updateTemplates = true;
                        }
                    }
                    else
                    {
                        log.Add2Log("E", "Version number from Apache template is null!");
                    }
                }
            }

            contents = FileManager.LoadTextFromFile(Settings.GetTemplateApacheSSLConfPath());
            if (!string.IsNullOrEmpty(contents))
            {
                int currentversion = FileManager.GetTemplateVersionNumberFromString(contents);
                if (currentversion > -1)
                {
                    string templateText = ResourceManager.GetResourceText("MAMPCore.Resources.Templates.httpd-ssl.conf");
                    if (!string.IsNullOrEmpty(templateText))
                    {
                        int actualversion = FileManager.GetTemplateVersionNumberFromString(templateText);
                        if (actualversion > currentversion)
                        {
                            updateTemplates = true;
                        }
                    }
                    else
                    {
                        log.Add2Log("E", "Version number from Apache SSL template is null!");
                    }
                }
            }

            contents = FileManager.LoadTextFromFile(Settings.GetTemplateMySQLConfPath());
            if (!string.IsNullOrEmpty(contents))
            {
                int currentversion = FileManager.GetTemplateVersionNumberFromString(contents);
                if (currentversion > -1)
                {
                    string templateText = ResourceManager.GetResourceText("MAMPCore.Resources.Templates.my.ini");
                    if (!string.IsNullOrEmpty(templateText))
                    {
                        int actualversion = FileManager.GetTemplateVersionNumberFromString(templateText);
                        if (actualversion > currentversion)
                        {
                            updateTemplates = true;
                        }
                    }
                    else
                    {
                        log.Add2Log("E", "Version number from MySQL template is null!");
                    }
                }
            }

            contents = FileManager.LoadTextFromFile(Settings.GetTemplateNginxConfPath());
            if (!string.IsNullOrEmpty(contents))
            {
                int currentversion = FileManager.GetTemplateVersionNumberFromString(contents);
                // Unlike the other templates, an Nginx file without a version number is treated as
                // version 1. It is therefore flagged whenever the embedded nginx.conf is at
                // version 2 or higher.
                if (currentversion == -1)
                {
                    currentversion = 1;
                }
                if (currentversion > -1)
                {
                    string templateText = ResourceManager.GetResourceText("MAMPCore.Resources.Templates.nginx.conf");
                    if (!string.IsNullOrEmpty(templateText))
                    {
                        int actualversion = FileManager.GetTemplateVersionNumberFromString(templateText);
                        if (actualversion > currentversion)
                        {
                            updateTemplates = true;
                        }
                    }
                    else
                    {
                        log.Add2Log("E", "Version number from Nginx template is null!");
                    }
                }
            }

            // Every file matching *php*.ini in the user templates folder is checked. The returned
            // names are bare file names, which is why the folder is prefixed again at the delete
            // step.
            List<string> filePHPInis = FileManager.GetAllFileNamesFromDirectoryWithFileMask(Settings.GetCurrentUserTemplatesFolder(), "*php*.ini");
            foreach (string filePHPIni in filePHPInis)
            {
                if (!string.IsNullOrEmpty(filePHPIni))
                {
                    // Removing ".ini" gives the base name used for both the user path and the
                    // resource name. For example, php7.4.ini becomes php7.4, and the resource
                    // looked up is MAMPCore.Resources.Templates.php7.4.ini.
                    string randomFile = filePHPIni.Replace(".ini", string.Empty);
                    contents = FileManager.LoadTextFromFile(Settings.GetTemplatePHPConfPath(randomFile));
                    if (!string.IsNullOrEmpty(contents))
                    {
                        int currentversion = FileManager.GetTemplateVersionNumberFromString(contents);
                        if (currentversion > -1)
                        {
                            string phpearlierversion = ResourceManager.GetResourceText("MAMPCore.Resources.Templates." + randomFile + ".ini");
                            if (!string.IsNullOrEmpty(phpearlierversion))
                            {
                                int actualversion = FileManager.GetTemplateVersionNumberFromString(phpearlierversion);
                                if (actualversion > currentversion)
                                {
                                    updateTemplates = true;
                                }
                            }
                            else
                            {
                                // When there is no embedded template for this exact PHP file, its
                                // version is compared with php.default.ini instead.
                                string phpTemplateText = ResourceManager.GetResourceText("MAMPCore.Resources.Templates.php.default.ini");
                                if (!string.IsNullOrEmpty(phpTemplateText))
                                {
                                    int actualversion = FileManager.GetTemplateVersionNumberFromString(phpTemplateText);
                                    if (actualversion > currentversion)
                                    {
                                        updateTemplates = true;
                                    }
                                }
                                else
                                {
                                    log.Add2Log("E", "Version number from PHP Conf template is null! version " + randomFile);
                                }
                            }
                        }
                    }
                }
            }

            // The flag is only ever set to true, so one outdated template is enough. The
            // completion handler casts this value back to bool.
            e.Result = updateTemplates;
        }

        /// <summary>
        /// BackgroundWorker raises this on the context that started it, which allows the dialogs
        /// here. On error no backup is made, but servers are still started at the end.
        /// </summary>
        private void workerCheckTemplates_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                log.AddToLog("E", "There was an exception in Template version checking.");
                if (e.Error != null)
                {
                    log.AddToLog("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e.Error));
                }
            }
            else
            {
                // The cast is sound when there is no error, because DoWork sets Result to a bool
                // on every path that completes.
                if ((bool)e.Result)
                {
                    MessageBox.Show(Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ControlPanel_OldTemplatesbackup, ZENVOFEN.Properties.Resources.ControlPanel_OldTemplatesbackupCaption, MessageBoxButton.OK, MessageBoxImage.Warning);

                    // Cancelling this dialog skips both the backup and the "finished" message,
                    // leaving the user templates in place.
                    System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();

                    if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string backupFolder = folderDialog.SelectedPath;

                        // The copy runs before any delete. If the chosen folder does not exist,
                        // nothing is copied or deleted, yet the finished message below is still
                        // shown.
                        if (Directory.Exists(backupFolder))
                        {
                            log.Add2Log("I", "Copy all files from user template directory to backup folder.");
                            FileManager.CopyAllFilesFromSourceToDestination(Settings.GetCurrentUserTemplatesFolder(), backupFolder, true);

                            log.Add2Log("I", "Deleting files from user template directory.");

                            // The mask *.* selects every file in the user templates folder, not
                            // only the outdated ones.
                            List<string> allfilesindir = FileManager.GetAllFileNamesFromDirectoryWithFileMask(Settings.GetCurrentUserTemplatesFolder(), "*.*");
                            foreach (string randomFile in allfilesindir)
                            {
                                // The folder path and bare file name are joined as strings, and
                                // any doubled backslash left by that join is collapsed. A failed
                                // delete is logged and the loop continues.
                                string fileToDelete = FileManager.ClearExcessBackSlashes(Settings.GetCurrentUserTemplatesFolder() + randomFile);
                                if (!FileManager.DeleteFile(fileToDelete))
                                {
                                    log.Add2Log("E", "Could not delete old template file:" + fileToDelete);
                                }
                            }
                        }
                        MessageBox.Show(Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ControlPanel_OldTemplatesbackupFinished, ZENVOFEN.Properties.Resources.ControlPanel_OldTemplatesbackup, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            log.Add2Log("I", "Finished checking Template file versions.");
            // StartingServers runs whatever the check found or the user chose. An exception from
            // it is logged and not rethrown, so this handler never fails.
            try
            {
                StartingServers();
            }
            catch (Exception e2)
            {
                log.Add2Log("E", "There was an error in starting servers. Please check your configuration.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e2));
            }
        }

        /// <summary>
        /// Collects a label and path pair for each log file or document root that is missing. It
        /// returns true only when nothing is missing and false otherwise, writing only to the log.
        /// </summary>
        private bool CheckLogsAndServerDocumentRoot()
        {
            List<Tuple<string, string>> missingFiles = new List<Tuple<string, string>>();

            // Check that Apache error log file exists on disk.
            if (!FileManager.FileExists(data.logfilesdir))
            {
                Tuple<string, string> missing = new Tuple<string, string>("Missing apache error log", data.logfilesdir);
                missingFiles.Add(missing);
            }

            // Check that server document root exists on disk.
            if (!FileManager.DoesDirectoryExists(VirtualHostController.GetLocalHostDocumentRoot(data.HostsCollection)))
            {
                Tuple<string, string> missing = new Tuple<string, string>("Missing server document root", VirtualHostController.GetLocalHostDocumentRoot(data.HostsCollection));
                missingFiles.Add(missing);
            }

            // Check that PHP log file exists on disk.
            if (!FileManager.FileExists(data.logfilesPHP))
            {
                Tuple<string, string> missing = new Tuple<string, string>("Missing php error log", data.logfilesPHP);
                missingFiles.Add(missing);
            }

            // Check that MySQL log file exists on disk.
            if (!FileManager.FileExists(data.mysqlerrorloglocation))
            {
                Tuple<string, string> missing = new Tuple<string, string>("Missing MySQL error log", data.mysqlerrorloglocation);
                missingFiles.Add(missing);
            }

            // Check that Dynamic DNS log file exists on disk.
            if (!FileManager.FileExists(data.dnsservicelogfile))
            {
                Tuple<string, string> missing = new Tuple<string, string>("Missing Dynamic DNS log", data.dnsservicelogfile);
                missingFiles.Add(missing);
            }

            // Check that SMTP log file exists on disk.
            if (!FileManager.FileExists(data.smtplogfile))
            {
                Tuple<string, string> missing = new Tuple<string, string>("Missing SMTP log", data.smtplogfile);
                missingFiles.Add(missing);
            }

            // With exactly one missing item, only its label is logged, without its path.
            if (missingFiles.Count == 1)
            {
                string log1 = string.Empty;
                log1 = string.Format("MAMP PRO has detected missing log file: {0}", missingFiles.ElementAt(0).Item1.ToString());
                log.Add2Log("E", log1);
                return false;
            }
            else if (missingFiles.Count > 1)
            {
                // With two or more missing items, a header line is followed by one line per item,
                // in the order checked.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("MAMP PRO has detected multiple missing log files. Please correct paths for active virtual hosts and restart MAMP PRO servers.");
                foreach (Tuple<string, string> missing in missingFiles)
                {
                    // An item whose path is null is listed by label alone.
                    if (missing.Item2 != null)
                    {
                        sb.AppendLine(string.Format("Log file: {0} Folder: {1}", missing.Item1, missing.Item2));
                    }
                    else
                    {
                        sb.AppendLine(string.Format("Log file: {0}", missing.Item1));
                    }
                }
                log.Add2Log("E", sb.ToString());
                return false;
            }

            log.Add2Log("I", "Files for log files are OK.");
            return true;
        }

        #endregion

        #endregion

        #region Assets Window

        /// <summary>
        /// Open Assets window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AssetsWindow_Open(object sender, RoutedEventArgs e)
        {
            // The window is created once and reused. The Closing handler hides it instead of
            // letting it close, so later opens show the same instance and its state.
            if (assetsWnd == null)
            {
                assetsWnd = new AssetsWindow(data, log, eventAggregator);
                assetsWnd.Closing += new CancelEventHandler(assetsWnd_Closing);
            }

            // Visibility is set and the window is activated before Show, so a hidden or background
            // window comes to the front.
            if (!assetsWnd.IsVisible) assetsWnd.Visibility = Visibility.Visible;
            if (!assetsWnd.IsActive) assetsWnd.Activate();
            assetsWnd.Show();
        }

        /// <summary>
        /// If exit (by clicking X button at window corner) - just hide and do not destroy.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void assetsWnd_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled only while the window is visible, and the window is hidden
            // instead. If it is already hidden when Closing is raised, the close goes through.
            var wnd = sender as AssetsWindow;
            if (wnd != null)
            {
                if (wnd.Visibility == Visibility.Visible)
                {
                    wnd.Visibility = Visibility.Hidden;
                    e.Cancel = true;
                }
            }
        }

        #endregion

        #region Scrap Pad Window

        /// <summary>
        /// Opening Scrap Pad Window and initialize it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrapPad_Open(object sender, RoutedEventArgs e)
        {
            if (scrapPadWnd == null)
            {
                // Same single-instance pattern as the assets window, but this window's constructor
                // takes no arguments.
                scrapPadWnd = new ScrapPadWindow();
                scrapPadWnd.Closing += new CancelEventHandler(scrapPadWnd_Closing);
            }

            if (!scrapPadWnd.IsVisible) scrapPadWnd.Visibility = Visibility.Visible;
            if (!scrapPadWnd.IsActive) scrapPadWnd.Activate();
            scrapPadWnd.Show();
        }

        /// <summary>
        /// If exit (by clicking X button at window corner) - just hide and do not destroy.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void scrapPadWnd_Closing(object sender, CancelEventArgs e)
        {
            // Mirrors the assets window handler: hide and cancel while visible, otherwise let the
            // close proceed.
            var wnd = sender as ScrapPadWindow;
            if (wnd != null)
            {
                if (wnd.Visibility == Visibility.Visible)
                {
                    wnd.Visibility = Visibility.Hidden;
                    e.Cancel = true;
                }
            }
        }

        #endregion

        #region Database Management

        private void DatabaseRemove(Databases obj)
        {
            // Invoke with Send priority runs the change synchronously on the UI thread, so a
            // caller on another thread blocks until the item is removed. Removing an item not in
            // the collection is a no-op.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
            {
                if (data.DatabasesCollection.Contains(obj))
                {
                    data.DatabasesCollection.Remove(obj);
                }
            }));
        }

        private void DatabaseAdd(Databases single)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
            {
                // Duplicates are detected by GUID alone. An incoming item whose GUID is already
                // present is dropped, even if its other fields differ.
                if (data.DatabasesCollection.Where(x => x.GUID == single.GUID).ToList().Count == 0)
                {
                    data.DatabasesCollection.Add(single);
                }
            }));
        }

        #endregion
    }
}
