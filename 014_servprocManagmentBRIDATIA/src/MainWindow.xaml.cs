/*
 * Starts or stops the service stack as soon as the window is built, shows a status caption, and
 * closes the window once a ServiceController reports back. A "stop" argument picks the stop path,
 * and any other command line picks the start path. The controller calls back through the four
 * result methods. Each of them switches to the UI thread through the Dispatcher before touching
 * controls. Each then closes the window, either at once on success or after the user confirms a
 * failure message.
 */
using servprocManagmentBRIDATIA.Utility;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace servprocManagmentBRIDATIA
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
            // The work starts as soon as the window is built: the tray runs this program with
            // "stop" to shut the stack down and with no argument to start it.
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "stop") > 0)
            {
                // Passing null for sender and args works because stop_Click reads neither of them.
                this.stop_Click(null, null);
            }
            else
            {
                this.ActionDescription.Content = Properties.Resources.Main_ServicesStartingCaption;
                // The controller calls StartOk when it finishes, or StartFailed with an app name
                // and port. The call is made here on the UI thread, not on a worker thread.
                new ServiceController(this.StartOk, this.StartFailed).StartServices();
            }
        }

        /// <summary>
        /// Gracefully shut down the services
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stop_Click(object sender, RoutedEventArgs e)
        {
            this.ActionDescription.Content = Properties.Resources.Main_StoppingServices;
            // StopServices runs on its own thread, so the constructor returns and the stopping
            // caption can be shown. This is also why the stop callbacks must switch back to the UI
            // thread.
            var t = new Thread(() =>
            {
                var serviceController = new ServiceController(this.StoppedOk, this.StoppedFailed);

                serviceController.StopServices();
            });

            t.Start();
        }

        private void StartOk()
        {
            // Invoke runs the block on the UI thread and waits for it, because WPF controls may
            // only be changed on the thread that owns them.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.ActionDescription.Content = Properties.Resources.Main_ServicesStarted;
                this.QuitApp();
            }));
        }

        private void StartFailed(string app, int port)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.ActionDescription.Content = Properties.Resources.Main_ServicesCouldNotStartCaption;
                // Main_AppPortUsed is formatted with the app name and the port, in that order, so
                // the message names the app whose port was in use.
                var result = MessageBox.Show(string.Format(Properties.Resources.Main_AppPortUsed,
                    app, port), Properties.Resources.Main_ServicesStartingCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                if(result == MessageBoxResult.OK)
                {
                    QuitApp();
                }
            }));
        }

        private void StoppedOk()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.ActionDescription.Content = Properties.Resources.Main_ServicesStopped;
                this.QuitApp();
            }));
        }

        private void StoppedFailed(string app, int port)
        {
            // The app and port passed in are not used here, so the stop failure always shows the
            // same fixed message.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.ActionDescription.Content = Properties.Resources.Main_ServicesCouldNotStopCaption;
                var result = MessageBox.Show(Properties.Resources.Main_ServicesCouldNotStop, Properties.Resources.Main_StoppingServices,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.OK)
                {
                    QuitApp();
                }
            }));
        }

        private void QuitApp()
        {
            this.Close();
        }
    }
}
