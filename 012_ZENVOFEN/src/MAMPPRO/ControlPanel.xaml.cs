/*
 * Runs the start-up chain of the main window once its content first renders. It first binds a new
 * data model, then writes registry values and checks that the required folders and services exist,
 * showing a modal setup dialog when they do not. Next, a background worker logs system details and
 * repairs file-system permissions for the local system account. When that worker finishes, the
 * services manager starts and calls InitGUIHandlers when it is done. Separately, the first
 * activation selects the host with id 1 when nothing is selected in the hosts grid.
 */
using Microsoft.Win32;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Interfaces;
using MAMPCore.Utility;
using Microsoft.Win32;
using MAMPCore.Utility.ControlPanel;
using MAMPPRO.Model;
using MAMPPRO.Validators;
using MAMPPRO.Windows;
using MAMPPRO.Windows.AdvancedUpgradeZip;
using MAMPPRO.Windows.ExportSite;
using MAMPPRO.Windows.ImportSite;
using MAMPPRO.Windows.RebuildMySQL;
using MAMPPRO.Windows.UninstallProduct;
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using MAMPCore.Model;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using MAMPCore.Utility.ControlPanel;
using MAMPCore.Model;
using MAMPCore.Model.Validation;
using ParserHelper = MAMPCore.Helpers.ParserHelper;

namespace MAMPPRO
{
	/// <summary>
	/// Interaction logic for ControlPanel.xaml
	/// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Model bound as the window's DataContext. The folder-check worker opens its own
        /// short-lived Model instance instead of using this one.
        /// </summary>
        public Model.Model data { get; set; }
        private MAMPInstaller mampinstall { get; set; }
        private string mampinstallerfile { get; set; }
        public MAMPInstaller mampuninstall { get; set; }
        private CancellationToken ctAddressChange { get; set; }
        private CancellationToken ctCheckVersion { get; set; }
        private CancellationToken ctCheckPHPVersions { get; set; } 
        private Thread threadApache;
        private Thread threadMYSQL;
        private Thread threadMAMPService;
        /// <summary>
        /// Guards the one-time part of OnContentRendered: everything after the check in that method
        /// runs at most once.
        /// </summary>
        private bool _shown;
        private double heightHostsRows { get; set; }
        private double heightHostsRowsAliases { get; set; }

        #region Helper Variables
        private bool justOnceonAppStart = true;
        private PHPSettings phpsettings;
        private PackageInstalled singleSelectionPackage;
        private BonjourServices bonjour;
        private BackgroundWorker workerInitilizeUIData;
        private BackgroundWorker workerImageLoader;
        private BackgroundWorker workerReconfigureConfFiles;
        private BackgroundWorker workerCheckTemplates;
        private BackgroundWorker workerCheckWorkingFolders;
        private bool IsClosing { get; set; }
        private BrowserPreview webbrowsers;
        private int counterNewHostsTags { get; set; }
        #endregion
        private IWebServer webserver;
        private string MAMPMySQLDataDir;
        private int MAMPMySQLPort;
        private GridViewColumnHeader lastHeaderClicked;
        private ListSortDirection lastDirection;
        private GridViewColumnHeader lastHeaderClickedAlias;
        private ListSortDirection lastDirectionAlias;
        private GridViewColumnHeader lastHeaderClickedApacheModules;
        private ListSortDirection lastDirectionApacheModules;

        #region Constructor
        public ControlPanel()
        {
            InitializeComponent();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            IsClosing = false;
            this.Closing += new CancelEventHandler(MainWindow_Closing);
            InitilizeBackgroundWorker();
            data = new Model.Model();
            // Hands the model delegates into this window, so model code can resolve host paths and
            // report edits that should refresh the save controls.
            data.XioPathHandler = GetXIOPathForVirtualHost;
            data.HandleContextChanged = CheckDataContextChangesAndUpadteSaveUI;
            this.DataContext = data;
            changeStartStopButtonState = ChangeStartButtonEnabledState;
            // The steps above this check run on every call, including the new model and the extra
            // Closing subscription. Only the steps below are limited to the first render.
            if (_shown)
                return;
            _shown = true;
            tab1.IsChecked = true;
            counterNewHostsTags = 0;
            // Starts the chain: registry, then folder and service checks, then permission checks
            // on a worker, then service installation, then GUI handlers.
            DoMainInit();
            this.Activated += new EventHandler(ControlPanel_Activated);
            tabControl.SelectionChanged += new SelectionChangedEventHandler(tabControl_SelectionChanged);
        }
        #endregion

        /// <summary>
        /// Add New Host Validation (Update Event present in DGHosts Xaml)
        /// </summary>
        private void AddHostsGridOnUpdateClick(){
            // Clearing first keeps repeated calls from stacking several copies of the rule on the
            // grid.
            dgHosts.RowValidationRules.Clear();
            var hostGridValidationRule = new HostsGridValidationRule();
            // UpdatedValue runs the rule after the edited values have been written to the row's
            // source item, so it sees the new values.
            hostGridValidationRule.ValidationStep = ValidationStep.UpdatedValue;
            dgHosts.RowValidationRules.Add(hostGridValidationRule);
        }

        // This is the event Control Panel is Shown. 
        private void ControlPanel_Activated(object sender, EventArgs e)
        {
            SelectLocalhostInHostsList();
        }

        // Select Localhost so only Localhost gets selected in case user has messed up installation
        private void SelectLocalhostInHostsList()
        {
            if (dgHosts.SelectedItem == null)
            {
                // The short sleep on a pool thread defers the work so the grid can finish binding
                // before selection is checked again.
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1);
                }).ContinueWith((continuation) =>
                {
                    // Checked a second time on the UI thread, because a selection may have been
                    // made during the delay.
                    if (dgHosts.SelectedItem == null)
                    {
                        // SingleOrDefault returns null when no host has id 1 and throws if more
                        // than one does.
                        VirtualHosts localhostItem = data.HostsCollection.SingleOrDefault(x => x.id == 1);
                        if (localhostItem != null)
                        {
                            dgHosts.SelectedItem = localhostItem;
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext())
                .ContinueWith((continuation) =>
                {
                    Thread.Sleep(1);
                }).ContinueWith((continuation) =>
                {
                    // The handler unsubscribes only on this path. If a row was already selected,
                    // it stays attached and repeats the check on later activations.
                    this.Activated -= ControlPanel_Activated;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void DoMainInit()
        {
            // Registry values are written before the folder checks, so code run by the setup
            // dialogs can read them.
            InitilizeRegistry();
            CheckAllDirectoriesAndFolders();
        }

        // Services would be done with NT Authority\NetworkService Account and Local System Account, hence populate that
        private void PopulateAllServiceAccounts()
        {
            // Resolving well-known SIDs gives the account names in the system's language rather
            // than relying on hard-coded English names.
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
            string Username = sid.Translate(typeof(NTAccount)).Value;
            data.ServiceAccounts.Add(Username);
            sid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            Username = sid.Translate(typeof(NTAccount)).Value;
            data.ServiceAccounts.Add(Username);
        }

        private void CheckAllDirectoriesAndFolders()
        {
            var checkProFolderStructure = new ProVersionFileStructureManager();
            // Both checks are taken before any dialog opens, so the services branch depends on the
            // state from before folder creation.
            var allFilesInPlace = checkProFolderStructure.AreAllMAMPPROFoldersPresent();
            var serviceInstalled = checkProFolderStructure.AreAllMAMPPROServicesInstalled();

            // A blocked hosts file only produces a logged error and a message; start-up continues
            // afterwards.
            if(!CheckIfHostsFileIsWriteable())
            {
                ShowErrorHostsFileBlocked();
            }

            if (!allFilesInPlace)
            {
                // When folders are missing, only the folder dialog runs; the services branch is
                // skipped. The next step still continues through the handleRequestAfterCreating
                // callback.
                var initilizeWindow = new MAMPPROInitilizeManager
                {
                    ActionDesc = Properties.Resources.ControlPanel_InitilizingMAMPPROfile,
                    actionType = MAMPPROInitilizeManager.InitilizeType.MAMPPROFolders,
                    handleRequestAfterCreating = CheckFileAccessRights
                };
                initilizeWindow.ShowDialog();
            }
            else if (!serviceInstalled)
            {
                var initilizeWindow = new MAMPPROInitilizeManager
                {
                    ActionDesc = Properties.Resources.ControlPanel_InstallingMAMPPROservices,
                    actionType = MAMPPROInitilizeManager.InitilizeType.Services,
                    handleRequestAfterCreating = CheckFileAccessRights
                };
                initilizeWindow.ShowDialog();
            }
            else
            {
                // Folders and services are both present, so the permission check starts directly
                // without a dialog.
                CheckFileAccessRights();
            }
        }

        private void ShowErrorHostsFileBlocked()
        {
            ct.Add2Log("E", "Hosts file write is blocked! Probably Antivirus blocks writing to hosts file or problem with permissions.");
            MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_HostsFileBlocked, MAMPPRO.Properties.Resources.ControlPanel_HostsFileBlockedCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void CheckFileAccessRights()
        {
            ct.Add2Log("I", "Public MAMPPRO folder: " + MAMPCore.Settings.Settings.GetAllUsersMAMPFolder());
            ct.Add2Log("I", "Get current user MAMPPRO folder: "+ MAMPCore.Settings.Settings.GetCurrentUserMAMPFolder());
            // BackgroundWorker throws if RunWorkerAsync is called while the worker is still busy,
            // so this must be reached only once per run.
            workerCheckWorkingFolders.RunWorkerAsync();
        }

        #region workerCheckWorkingFolders
        // This function checks the working folders and their access rights
        private void workerCheckWorkingFolders_DoWork(object sender, DoWorkEventArgs e)
        {
            // Echo all the information about the machine
            foreach (var append2 in SytemInformation.SysInfo().Split('\n'))
            {
                ct.Add2Log("I", append2);
            }

            int exisitingServiceRunId = 0;

            // A separate model is opened and disposed here because this code runs off the UI
            // thread, away from the bound model.
            using (Model.Model model = new Model.Model())
            {
                int id = MAMPCore.Settings.Settings.GetActiveConfigurationId();
                // SingleOrDefault yields null when the active configuration id has no row, leaving
                // the run id at 0.
                AppSettings settings = model.AppSettingsData.SingleOrDefault(a => a.id == id);

                if (settings != null)
                {
                    exisitingServiceRunId = settings.ServiceRunId;
                    ct.Add2Log("I", "ServiceRunId has returned value:"+exisitingServiceRunId.ToString());
                }
            }

            ct.Add2Log("I", "Always use local system account.");

            // Permissions are always checked for the local system account, whatever ServiceRunId
            // was read above.
            var serviceHolder = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).Value;
            ct.Add2Log("I", "Checking file access rights:"+ serviceHolder);

            FileSystemAccessRights fp = new FileSystemAccessRights(MAMPCore.Settings.Settings.GetBaseMampPath(), MAMPCore.Settings.Settings.GetBaseMAMPPROFolder() ,serviceHolder);
            // Access lists are changed only when the check reports at least one entry lacking
            // rights. A failure is logged with the item name from the result and shown to the
            // user.
            if (!fp.CheckFileSystemRights())
            {
                ct.Add2Log("I", "MAMP detected that it needs to set file access rights for at least one file.");

                var fileystemRights = fp.CheckAndSetACL();
                if (!fileystemRights.IsSuccess)
                {
                    ct.Add2Log("E", "Could not set access rights on folder: " + fileystemRights.name);
                    MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_SetFileFoldersAccessRights, MAMPPRO.Properties.Resources.ControlPanel_SetFileFoldersAccessRightsCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void workerCheckWorkingFolders_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork ends, whether or not the permissions were set, and moves the chain
            // on to service installation.
            CheckAndInstallServices();
        }

        // This function checks all sercices and installs them
        private void CheckAndInstallServices()
        {
            ShowLoadingIndicatorUI();
            var rm = new ServicesStartManager();
            // The completion callback is set before the check starts, so InitGUIHandlers runs once
            // the services manager reports it has finished.
            rm.finishedrequest = InitGUIHandlers;
            ct.Add2Log("I", "Starting checking and installing services.");
            // Static handler shared by all ServicesStartManager instances; the latest assignment
            // wins.
            ServicesStartManager.exceptionHandler = ShowInstallServicesExceptions;
            rm.CheckAndInstallServices(MAMPCore.Settings.Settings.GetBaseMampPath());
        }

        private void ShowInstallServicesExceptions(Exception e)
        {
            // The message box runs on its own thread, so the code reporting the exception does not
            // wait for the user to close it.
            new Thread(() =>
            {
                HideLoadingIndicatorUI();
                MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_errorininstallingservices, MAMPPRO.Properties.Resources.ControlPanel_Installingserviceserrorcaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }).Start();
        }
        #endregion

        #region Initilization Functions
        // This function initilizes registry. To set specific registry keys need for running mamp for first time. 
        private void InitilizeRegistry()
        {
            // Set shared registry key
            string registrySoftwareBranch = Constants.registrySoftwareBranch + "\\" + Constants.companyName + "\\" + Constants.appName + "\\";
            // Both values go under one key built from the constants joined by backslashes. The
            // first stores the flag as the string "1", and the second stores the base install
            // path.
            MAMPCore.Settings.Settings.SetRegistryKey(registrySoftwareBranch, Constants.registryIsPro, 1.ToString());
            MAMPCore.Settings.Settings.SetRegistryKey(registrySoftwareBranch, Constants.registryMAMPPathKey, MAMPCore.Settings.Settings.GetBaseMampPath());
        }
        #endregion

    }
}
