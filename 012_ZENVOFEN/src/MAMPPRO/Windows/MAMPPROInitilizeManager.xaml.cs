/*
 * Shows a progress window while folders, configuration files and services are prepared on a
 * background thread. The caller sets ActionDesc, actionType and optionally
 * handleRequestAfterCreating before the window renders. After the first render the description is
 * shown and a BackgroundWorker runs the steps chosen by actionType. On success the completion
 * handler invokes handleRequestAfterCreating. On failure it records the exception text and shows a
 * message, and the window closes in both cases.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MAMPPRO.Model;
using MAMPCore.Utility;
using MAMPCore;
using System.Windows.Media.Animation;

namespace MAMPPRO.Windows
{
    public partial class MAMPPROInitilizeManager : WindowBase
    {

        #region properties
        /// <summary>
        /// Only MAMPPROFolders and Services select work in DoWork; None and
        /// MAMPPROFoldersAndServices run no step and reach the completion handler as a success.
        /// </summary>
        public enum InitilizeType
        {
            None,
            MAMPPROFolders,
            Services,
            MAMPPROFoldersAndServices
        }
        /// <summary>
        /// Read once in OnContentRendered, so a later change does not update the label.
        /// </summary>
        public string ActionDesc { get; set; }
        public InitilizeType actionType { get; set; }


        public MAMPCore.Utility.ServiceHelper.HandleRequest handleRequestAfterCreating;
        public MAMPCore.Utility.ServiceHelper.HandleRequest handleError;
        BackgroundWorker workerInitilizeUIData;
        #endregion

        #region constructor
        public MAMPPROInitilizeManager()
        {
            InitializeComponent();
            ct.Add2Log("I", "InitializeComponent for MAMPPROInitilizeManager.");
            SimpleLogger.Add2LogDirectly("InitializeComponent for MAMPPROInitilizeManager.");
        }
        #endregion

        #region methods
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            SimpleLogger.Add2LogDirectly("OnContentRendered for MAMPPROInitilizeManager.");
            ct.Add2Log("I", "OnContentRendered for MAMPPROInitilizeManager.");
            workerInitilizeUIData = new BackgroundWorker();
            workerInitilizeUIData.DoWork += new DoWorkEventHandler(workerInitilizeUIData_DoWork);
            workerInitilizeUIData.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerInitilizeUIData_RunWorkerCompleted);

            // The label is set on the UI thread before the worker starts, since DoWork never
            // touches the UI.
            ActionDescription.Content = ActionDesc;

            ct.Add2Log("I", "Executing workerInitilizeUIData Async.");
            workerInitilizeUIData.RunWorkerAsync();

        }
        void workerInitilizeUIData_DoWork(object sender, DoWorkEventArgs e)
        {
            // Order matters here: the folder structure is created first, then configuration files
            // are regenerated under the all-users folder, and only then are services checked and
            // installed from that same folder.
            if (actionType == InitilizeType.MAMPPROFolders)
            {
                SimpleLogger.Add2LogDirectly("MAMP PRO creating Folder structure.");
                ct.Add2Log("I", "MAMP PRO creating Folder structure.");
                ProVersionFileStructureManager proversion = new ProVersionFileStructureManager();
                proversion.CreateMAMPPROFolderStructure();

                SimpleLogger.Add2LogDirectly("MAMP PRO recreates all configuration files for folders.");
                ct.Add2Log("I", "MAMP PRO recreates all configuration files for folders.");
                var conf = new MAMPCore.Configurator(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(), true);
                conf.LoadAppPredefineds();

                SimpleLogger.Add2LogDirectly("MAMP PRO Installs Services, blocks UI.");
                ct.Add2Log("I", "MAMP PRO Installs Services, blocks UI.");
                ServicesStartManager sm = new ServicesStartManager();
                sm.CheckAndInstallServicesBlockUI(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder());

                SimpleLogger.Add2LogDirectly("MAMP PRO finished checking and creating fodlers.");
                ct.Add2Log("I", "MAMP PRO finished checking and creating fodlers.");

            }
            else if (actionType == InitilizeType.Services)
            {
                ct.Add2Log("I", "MAMP PRO installing services.");


                SimpleLogger.Add2LogDirectly("MAMP PRO recreates all configuration files for services.");
                ct.Add2Log("I", "MAMP PRO recreates all configuration files for services.");
                // Repeats the configuration and service steps of the folders branch, without
                // creating the folder structure.
                var conf = new MAMPCore.Configurator(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder(), true);
                conf.LoadAppPredefineds();

                ct.Add2Log("I", "MAMP PRO finished recreating files for services.");

                SimpleLogger.Add2LogDirectly("MAMP PRO checks and installs all services.");
                ct.Add2Log("I", "MAMP PRO checks and installs all services.");
                ServicesStartManager sm = new ServicesStartManager();
                sm.CheckAndInstallServicesBlockUI(MAMPCore.Settings.Settings.GetAllUsersMAMPFolder());
                
                SimpleLogger.Add2LogDirectly("MAMP PRO finished checking and installing services.");
                ct.Add2Log("I", "MAMP PRO finished checking and installing services.");
            }


        }
        void workerInitilizeUIData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Exceptions from any step in DoWork arrive here as e.Error;
            // GetAllMessagesFromExceptionAndInnerException joins the outer and inner messages
            // before the message box appears.
            if (e.Error != null)
            {
                ct.Add2Log("I", "Error while creating folders/services.");
                ct.Add2Log("I", "Error exception: " + MAMPCore.Utility.FileManager.GetAllMessagesFromExceptionAndInnerException(e.Error));
                MessageBox.Show(Properties.Resources.MAMPPROInitilizeManager_errorwhilecreating,
                  Properties.Resources.MAMPPROInitilizeManager_errorwhilecreatingcaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            else
            {
                SimpleLogger.Add2LogDirectly("MAMP PRO finished checking and installing services ok, starting hanlder to open main window.");
                // The follow-up runs before Close, while this window is still open, and is skipped
                // when null.
                if (handleRequestAfterCreating != null) handleRequestAfterCreating();

            }
            // The window closes on both paths, so only the handler call signals success to the
            // caller.
            this.Close();

        }
        #endregion


    }
}
