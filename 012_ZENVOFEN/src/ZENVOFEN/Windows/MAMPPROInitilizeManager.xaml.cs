/*
 * Progress window that, once shown, runs folder, configuration and service setup on a
 * `BackgroundWorker` and then closes itself. While the work runs it swallows mouse button clicks
 * and cancels every close request. On success it invokes the caller's `handleRequestAfterCreating`
 * callback; on failure it logs the exception and shows a warning. Callers set `ActionDesc`,
 * `actionType` and the callback before the window renders, because they are read at render time
 * and when the work runs.
 */
using MAMPCore;
using MAMPCore.Utility;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace ZENVOFEN.Windows {

    /// <summary>
    /// Interaction logic for MAMPPROInitilizeManager.xaml
    /// </summary>
    public partial class MAMPPROInitilizeManager: WindowBase {

        public string ActionDesc {
            get; set;
        }

        /// <summary>
        /// `DoWork` acts only on `MAMPPROFolders` and `Services`. For the other two values it does
        /// nothing, so the work completes at once without error and the success callback runs.
        /// </summary>
        public enum InitilizeType {
            None,
            MAMPPROFolders,
            Services,
            MAMPPROFoldersAndServices
        }

        public InitilizeType actionType {
            get; set;
        }
        /// <summary>
        /// Set only after the work completes; until then the Closing handler cancels every close,
        /// including the user's.
        /// </summary>
        private bool isfinished;

        /// <summary>
        /// Runs on the UI thread after error-free completion; when it is null, nothing runs before
        /// the window closes.
        /// </summary>
        public ServiceHelper.HandleRequest handleRequestAfterCreating;
        public ServiceHelper.HandleRequest handleError;

        private BackgroundWorker workerInitilizeUIData;

        public MAMPPROInitilizeManager() {
            InitializeComponent();

            log.Add2Log("I", "InitializeComponent for MAMPPROInitilizeManager.");
            SimpleLogger.Add2LogDirectly("InitializeComponent for MAMPPROInitilizeManager.");
            this.Closing += MAMPPROInitilizeManager_Closing;
            ShowTitleBar = false;
        }

        /// <summary>
        /// Marking the preview events handled at window level also keeps the matching bubbling
        /// events from reaching ordinary handlers, so the controls ignore mouse button input while
        /// the setup runs.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonDown(e);
            e.Handled = true;
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseRightButtonDown(e);
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonUp(e);
            e.Handled = true;
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e) {
            base.OnPreviewMouseRightButtonUp(e);
            e.Handled = true;
        }

        private void MAMPPROInitilizeManager_Closing(object sender, CancelEventArgs e) {
            if (!isfinished) {
                // This also cancels the window's own `Close` calls until `isfinished` is set.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The worker is created and started only after the first render, so the progress text is
        /// visible before the blocking setup begins.
        /// </summary>
        protected override void OnContentRendered(EventArgs e) {
            base.OnContentRendered(e);

            SimpleLogger.Add2LogDirectly("OnContentRendered for MAMPPROInitilizeManager.");
            log.Add2Log("I", "OnContentRendered for MAMPPROInitilizeManager.");
            workerInitilizeUIData = new BackgroundWorker();
            workerInitilizeUIData.DoWork += workerInitilizeUIData_DoWork;
            workerInitilizeUIData.RunWorkerCompleted += workerInitilizeUIData_RunWorkerCompleted;
            // `ActionDesc` is copied to the label once, so changes made after rendering are not
            // shown.
            ActionDescription.Content = ActionDesc;
            log.Add2Log("I", "Executing workerInitilizeUIData Async.");
            // `RunWorkerAsync` is called on the UI thread, so `RunWorkerCompleted` is raised back
            // on that thread, where message boxes and `Close` are allowed.
            workerInitilizeUIData.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a pool thread; any exception thrown here reaches `RunWorkerCompleted` as
        /// `e.Error`.
        /// </summary>
        private void workerInitilizeUIData_DoWork(object sender, DoWorkEventArgs e) {
            // The folder path runs in order: create folders, regenerate configuration files, then
            // check and install services. The services path skips folder creation.
            if (actionType == InitilizeType.MAMPPROFolders) {
                SimpleLogger.Add2LogDirectly("MAMP PRO creating Folder structure.");
                log.Add2Log("I", "MAMP PRO creating Folder structure.");
                new ProVersionFileStructureManager().CreateMAMPPROFolderStructure();

                SimpleLogger.Add2LogDirectly("MAMP PRO recreates all configuration files for folders.");
                log.Add2Log("I", "MAMP PRO recreates all configuration files for folders.");
                new ConfiguratorFour(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(), true).LoadAppPredefineds();

                SimpleLogger.Add2LogDirectly("MAMP PRO Installs Services, blocks UI.");
                log.Add2Log("I", "MAMP PRO Installs Services, blocks UI.");
                new ServicesStartManagerFour().CheckAndInstallServicesBlockUI(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder());
                SimpleLogger.Add2LogDirectly("MAMP PRO finished checking and creating fodlers.");
                log.Add2Log("I", "MAMP PRO finished checking and creating fodlers.");
            } else if (actionType == InitilizeType.Services) {
                log.Add2Log("I", "MAMP PRO installing services.");
                SimpleLogger.Add2LogDirectly("MAMP PRO recreates all configuration files for services.");
                log.Add2Log("I", "MAMP PRO recreates all configuration files for services.");
                new ConfiguratorFour(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(), true).LoadAppPredefineds();
                log.Add2Log("I", "MAMP PRO finished recreating files for services.");
                SimpleLogger.Add2LogDirectly("MAMP PRO checks and installs all services.");
                log.Add2Log("I", "MAMP PRO checks and installs all services.");
                new ServicesStartManagerFour().CheckAndInstallServicesBlockUI(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder());
                SimpleLogger.Add2LogDirectly("MAMP PRO finished checking and installing services.");
                log.Add2Log("I", "MAMP PRO finished checking and installing services.");
            }
        }

        private void workerInitilizeUIData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

            // On error the callback is not invoked, but the window still closes below.
            if (e.Error != null) {
                log.Add2Log("I", "Error while creating folders/services.");
                log.Add2Log("I", "Error exception: " + FileManager.GetAllMessagesFromExceptionAndInnerException(e.Error));
                MessageBox.Show(ZENVOFEN.Properties.Resources.MAMPPROInitilizeManager_errorwhilecreating, ZENVOFEN.Properties.Resources.MAMPPROInitilizeManager_errorwhilecreatingcaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            } else {
                SimpleLogger.Add2LogDirectly("MAMP PRO finished checking and installing services ok, starting hanlder to open main window.");
                if (handleRequestAfterCreating != null) {
                    handleRequestAfterCreating();
                }
            }
            // The flag must be set before `Close`; otherwise the Closing handler would cancel this
            // close too.
            isfinished = true;
            this.Close();
        }

    }
}
