/*
 * Preferences window bound to the shared model that uses two requests supplied by its caller and
 * an event aggregator. A subscribed reset-layouts event clears the user's editor layout folder
 * after confirmation. It asks the caller to unload editor windows first and then offers a restart
 * through the caller's restart handler. One button starts a background version check with the
 * model, and another publishes an event to re-enable all warnings.
 */
using MAMPCore;
using MAMPCore.Settings;
using MAMPCore.Utility;
using ZENVOFEN.Model;
using ZENVOFEN.Utility;
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Input;
// ReSharper disable InconsistentNaming

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for Preferences.xaml
    /// </summary>
    public partial class Preferences : WindowBase
    {
        
        public Preferences(Infrastructure.Services.IModel context, IEventAggregator eventAggregator, ServiceHelper.HandleRequest handlerForRestart, ServiceHelper.HandleRequest unloadEditorWindows)
        {
            InitializeComponent();
            this.data = context;
            this.DataContext = data;
            this.eventAggregator = eventAggregator;
            this.handlerForRestart = handlerForRestart;
            this.unloadEditorWindows = unloadEditorWindows;
            // Without an aggregator the window still opens, but the reset-layouts event never
            // reaches it and btnResetWarnings does nothing.
            if(this.eventAggregator != null)
                this.eventAggregator.GetEvent<Infrastructure.Aggregators.ResetLayoutsAggregator>().Subscribe(ResetLayouts);
        }

        private Infrastructure.Services.IModel data { get; set; }
        private IEventAggregator eventAggregator { get; set; }
        private void ResetLayouts()
        {
            // Unsaved changes block the reset entirely: the user is told to save first and nothing
            // is deleted.
            if(data.SavingIsEnabled)
            {
                MessageBox.Show("Please save all changes before reseting layouts.", "Reset layouts", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            string message = "Are you sure you want to reset all editor layouts?";
            var result = MessageBox.Show(message, "Reset layouts", MessageBoxButton.OKCancel, MessageBoxImage.Information);
            if (result == MessageBoxResult.Cancel)
                return;

            // The caller's unload request runs before the layout folder is emptied; a null
            // delegate simply skips this step.
            if(unloadEditorWindows != null)
                unloadEditorWindows();

            string path = Settings.GetCurrentUserEditorLayoutsFolder();
            try
            {
                // The restart prompt appears only when the delete helper reports success; a false
                // result ends with no message, while an exception is shown with all its inner
                // messages.
                if (FileManager.DeleteAllFilesAndFoldersInDirectory(path))
                {
                    MessageBoxResult result1 = MessageBox.Show("Editor layouts are set to default layout. To work properly BRIDATIA PRO has to restart. Would you like to restart now?", "Resetart?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (handlerForRestart != null && result1 == MessageBoxResult.Yes)
                    {
                        // The window closes before the restart handler runs, and only when a
                        // handler was supplied and the user chose Yes.
                        this.Close();
                        handlerForRestart();
                    }
                }
            }
            catch(Exception ex)
            {
                string message2 = FileManager.GetAllMessagesFromExceptionAndInnerException(ex);
                MessageBox.Show("Error occured while reseting layouts folder. " + message2, "Reset layouts", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private ServiceHelper.HandleRequest handlerForRestart { get; set; }
        private ServiceHelper.HandleRequest unloadEditorWindows { get; set; }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The argument 1 and the model are packed together for the version worker; if
            // workerLatestVersion is null the click does nothing.
            VersionArgumentComplex x = new VersionArgumentComplex();
            x.argument = 1;
            x.dataContext = data;
            if(this.workerLatestVersion != null)
                this.workerLatestVersion.RunWorkerAsync(x);
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            
        }

        private void btnResetWarnings_Click(object sender, RoutedEventArgs e)
        {
            // The event carries no payload; with no aggregator the click has no effect.
            if(this.eventAggregator != null)
                this.eventAggregator.GetEvent<Infrastructure.Aggregators.EnableAllWarningsAggregator>().Publish();
        }
    }
}
