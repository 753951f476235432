/*
 * Partial code-behind for the control panel window, holding references to the services, background
 * workers, cancellation tokens and helper windows the rest of the class uses. Both constructors
 * resolve the shared IModel from a container and create a WndProcHelper. The dependency-injected
 * constructor also stores the Prism services and hooks up the tray icon. The saved window position
 * is read from the current user's registry and applied once during construction and again in
 * OnSourceInitialized, after WndProcHelper.InitializeSource runs. SetAllPhpVersions appends the
 * installed PHP versions to the model's two version lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Printing;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Infrastructure.Services;
using Infrastructure.Utility;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Interfaces;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using MAMPPRO.Helper;
using ZENVOFEN.Services;
using ZENVOFEN.Utility;
using ZENVOFEN.Views;
using Microsoft.Win32;
using Prism.Events;
using Prism.Regions;
using Prism.Ioc;
using Prism.Modularity;
using Telerik.Windows.Controls;
using Unity;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataFormats = System.Windows.Forms.DataFormats;
using DataObject = System.Windows.DataObject;
using DragEventArgs = System.Windows.DragEventArgs;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Listbox = System.Windows.Controls.ListBox;
using MemoryStream = System.IO.MemoryStream;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using NotifyIconPopupOpeningEventArgs = Telerik.Windows.Controls.NotifyIconPopupOpeningEventArgs;
using PasswordBox = System.Windows.Controls.PasswordBox;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using Settings = MAMPCore.Settings.Settings;
using TreeView = System.Windows.Controls.TreeView;
using Window = System.Windows.Window;

namespace ZENVOFEN.Views
{
    /// <summary>
    ///     Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        string[] LogicalDrives;

        private object dummyNode;
      
        private ICSharpCode.AvalonEdit.Folding.FoldingManager foldingManager { get; set; }

        private object foldingStrategy { get; set; }

        private ICSharpCode.AvalonEdit.CodeCompletion.CompletionWindow completionWindow { get; set; }

        private MAMPCore.Interfaces.IWebServer webserver;

        private string MAMPMySQLDataDir;

        private int MAMPMySQLPort;

        private MAMPCore.Utility.PHPSettings phpsettings;

        private BrowserPreview webbrowsers;

        private HostsOverview overviewWnd;

        private ZENVOFEN.Windows.AssetsWindow assetsWnd;

        private ZENVOFEN.Windows.ScrapPadWindow scrapPadWnd;

        private CancellationToken ctAddressChange { get; set; }

        private CancellationToken ctCheckVersion { get; set; }

        private CancellationToken ctCheckPHPVersions { get; set; }

        private List<CloudOldNameNewName> changeCloudNamesList { get; set; }

        private BackgroundWorker workerInitilizeUIData;

        private BackgroundWorker workerImageLoader;

        private BackgroundWorker workerReconfigureConfFiles;

        private BackgroundWorker workerCheckTemplates;

        private BackgroundWorker workerCheckInstallServices;

        private BackgroundWorker workerLatestVersion { get; set; }

        public string SelectedImagePath { get; set; }

        public VirtualHostController hostController { get; set; }

        private bool RestartMAMPPRO = false;

        private CloudOperations cloudLiveTracking { get; set; }

        private bool useTestExtras { get; set; }

        private MySQLDatabaseQueueWatcher mysqlDataWatcher { get; set; }

        private MySQLDatabaseQueueWatcher watcherMySQLCallback { get; set; }

        private bool deleteLayouts { get; set; }

        private System.Windows.Data.ListCollectionView viewRecentHosts;

        private IWebServer webprocserverApache = null;

        private IWebServer webprocserverNginx = null;

        private MonitorServerActivity monitorServers = null;

        private MAMPCore.Utility.NetworkHelper.HandleSaveBeforeAddingExtra handlerSaveBeforeExtraAdding = null;

        private VirtualHosts hostBeforeExtraAdding = null;

        private MAMPCore.Utility.NetworkHelper.HandleRequest configurationDoneHandlerFunc = null;

        private CancellationTokenSource cancelTokenSrcRemoteOperation { get; set; }

        private IContainerExtension container;
        private IModuleManager moduleManager;
        private IRegionManager regionManager;
        private IModel data;
        private IWindowManager windowmanager;
        private IEventAggregator eventAggregator;
        private WndProcHelper wndProc;

        /// <summary>
        /// The container-driven constructor runs InitializeComponent before it touches NotifyIcon,
        /// then keeps the container, region manager and aggregator in fields for later use.
        /// </summary>
        public ControlPanel(IContainerExtension container, IRegionManager regionManager, IEventAggregator ea)
        {
            InitializeComponent();
            this.container = container;
            this.regionManager = regionManager;
            this.eventAggregator = ea;
            // Get utility class and Event Manager
            data = container.Resolve<IModel>();
            // Hands the injected aggregator to the resolved model, so the model and this window
            // share one aggregator instance.
            data.eventAggregator = this.eventAggregator;

            // Get window manager
            windowmanager = container.Resolve<IWindowManager>();

            // Assign a unique id to the tray icon
            NotifyIcon.GuidItem = Guid.NewGuid();
            
            // These handlers are attached only in this constructor; the parameterless constructor
            // leaves the tray icon unwired.
            Unloaded += OnExampleUnloaded;
            NotifyIcon.PopupOpening += OnNotifyIconPopupOpening;
            NotifyIcon.BalloonTipClicked += NotifyIcon_BalloonTipClicked;

            // WndProcHelper is created here, but its InitializeSource call waits for
            // OnSourceInitialized, which WPF raises only after the window's native source exists.
            wndProc = new WndProcHelper(this);

            // Setup Pointer to ShowNotifyIcon
            ShowNotifyIcon = DoShowNotifyIcon;
            // wndProc is already set at this point, so InitWindowPosition applies its
            // screen-boundary check to the stored values.
            InitWindowPosition();
        }

        private Infrastructure.Services.Model clone;

        /// <summary>
        /// The parameterless constructor takes a UnityContainer from the application resources
        /// under the "IoC" key; the cast throws if that resource is a different type. It sets only
        /// data and wndProc, leaving container, regionManager, eventAggregator and windowmanager
        /// unassigned.
        /// </summary>
        public ControlPanel()
        {
            var container = (UnityContainer)Application.Current.Resources["IoC"];
            data = container.Resolve<IModel>();

            if (wndProc == null)
                wndProc = new WndProcHelper(this);

            // Unlike the other constructor, wndProc exists here before InitializeComponent runs.
            InitializeComponent();
            InitWindowPosition();
        }

        /// <summary>
        /// Calls the base method first, then prepares the helper's source, then reapplies the
        /// stored placement now that the native window exists.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e){
            base.OnSourceInitialized(e);
            this.wndProc.InitializeSource();
            InitWindowPosition();
        }
        
        /// <summary>
        /// Reads five values from the registry key built from Constants.registryCurrentUser and the
        /// MAMP path: the not-maximized flag, top, left, height and width. It applies them only
        /// when all five convert and the bounds pass the helper's screen check.
        /// </summary>
        private void InitWindowPosition()
        {
            string path = ConfiguratorFour.GetRegistryPathForMamp();
            try
            {
                // All five reads and conversions finish before anything is assigned. A failure on
                // any one of them therefore reaches the catch block with the window untouched.
                var@bool = Convert.ToBoolean(Settings.GetRegistryKey((Constants.registryCurrentUser + "\\" + path), (Constants.registryNotMaximized)));
                var top = Convert.ToDouble(Settings.GetRegistryKey((Constants.registryCurrentUser + "\\" + path), Constants.registryWindowTop));
                var left = Convert.ToDouble(Settings.GetRegistryKey((Constants.registryCurrentUser + "\\" + path), Constants.registryWindowLeft));
                var height = Convert.ToDouble(Settings.GetRegistryKey((Constants.registryCurrentUser + "\\" + path), Constants.registryWindowHeight));
                var width = Convert.ToDouble(Settings.GetRegistryKey((Constants.registryCurrentUser + "\\" + path), Constants.registryWindowWidth));

                // When the stored rectangle fails CheckScreenBoundries, the method returns with
                // the state and size unchanged. This stops a window from being restored onto a
                // monitor that is no longer there.
                if (wndProc != null && !wndProc.CheckScreenBoundries(top, left, height, width)) {
                    log.AddToLog("I", "Screen boundries are outside visible area. Not using persisted data.");
                    return;
                }

                // A stored true means the window was not maximized, so it opens Normal. A stored
                // false opens it Maximized, and Top, Left, Height and Width are still assigned
                // below in that case.
                if (@bool)
                {
                    this.WindowState = WindowState.Normal;
                }
                else
                {
                    this.WindowState = WindowState.Maximized;
                }

                this.Top = top;
                this.Left = left;
                this.Height = height;
                this.Width = width;
                
                log.Add2Log("I", "Initialized window position.");
            }
            catch (Exception)
            {
                // Every exception from the registry read, the conversion or the assignments ends
                // here. It is logged as an error and the window keeps the size and position it
                // already had.
                log.Add2Log("E", "Not yet available properties for window position and size.");
            }
        }

        /// <summary>
        /// Fills the PHP version lists with the installed versions (the bin\php\php&lt;version&gt;
        /// folders); the hosts' list starts with "-", the choice of no version of their own.
        /// </summary>
        private void SetAllPhpVersions()
        {
            // Only the hosts' list gets the "-" entry, and it goes in before any version. Nothing
            // clears either list first, so calling this twice duplicates every entry.
            data.PHPVersionListHosts.Add(new PHPVersionBundle() { phpversion = "-" });

            // Both lists keep the same order.
            foreach (string version in PHPSettings.InitPhpSettings())
            {
                data.PHPVersionList.Add(new PHPVersionBundle() { phpversion = version });
                data.PHPVersionListHosts.Add(new PHPVersionBundle() { phpversion = version });
            }
        }
    }
}
