/*
 * Checks, once the window has rendered, which of the stack's four configured ports (Apache, SSL,
 * MySQL, SMTP relay) `CheckIfLocalPortIsOpen` reports on, and proposes a replacement for each. The
 * probing runs on a background task. A continuation on the UI thread lists the proposals in a
 * Yes/No message box, writes the accepted values into the model and closes the window. The model
 * given to the constructor is the only shared state: the check reads it and the setter writes it.
 */
using MAMPCore;
using MAMPCore.Model;
using Infrastructure;
using Infrastructure.Services;
using Infrastructure.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace ZENVOFEN.Windows {
    /// <summary>
    /// Interaction logic for FindFreePorts.xaml
    /// </summary>
    public partial class FindFreePorts: WindowBase {

        IModel data;

        public FindFreePorts(IModel modeldata) {
            InitializeComponent();
            data = modeldata;
        }

        protected override void OnContentRendered(EventArgs e) {
            base.OnContentRendered(e);
            // The check starts only after the first render, so the window is already on screen
            // while ports are probed.
            CheckProvideAndSetNewValues();
        }

        private void CheckProvideAndSetNewValues() {

            // The probing runs off the UI thread. The continuation is scheduled on the
            // synchronization context captured here on the UI thread, which is why it may show
            // message boxes and call Close.
            Task.Factory.StartNew(() => {
                return CheckAndProvideNewPorts(data);
            })
            .ContinueWith((continuation) => {
                // A fault from the check is reported and the window closed before Result is read.
                if (continuation.IsFaulted) {
                    MessageBox.Show(continuation.Exception.GetBaseException().Message, "Set ports",
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                    Close();
                    return;
                }
                // An empty list still shows the header line and the Yes/No question, and answering
                // Yes then changes nothing.
                List<PortsUsed> usedPorts = continuation.Result;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("MAMP PRO can help by setting following ports to new values:");
                foreach (PortsUsed used in usedPorts) {
                    // Each proposal becomes one line, e.g. "<name> Current port: 8888 -> New port:
                    // 8890".
                    sb.AppendLine(GetNameBasedOnAppType.GetName(used.typeApp) + " Current port: " + used.port.ToString() + " -> New port: " + used.portNew.ToString());
                }

                MessageBoxResult result = MessageBox.Show(sb.ToString(), "Set ports",
                                                          MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes) {
                    SetAllNewPorts(usedPorts);
                } else {
                    // Answering No closes the window and leaves the model untouched.
                    Close();
                }

            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void SetAllNewPorts(List<PortsUsed> usedports) {

            SetAllNewPorts(usedports, data);
            // The setter only changes the in-memory model, so the window closes first and the user
            // is then told to save and restart for the new ports to apply.
            Close();
            MessageBox.Show("Please save now and restart servers for changes to take into effect.", "All ports set",
                            MessageBoxButton.OK, MessageBoxImage.Information);

        }

        /// <summary>
        /// Each port of the stack that another program already answers on gets the next port above
        /// it that is free and not given to another of the stack's programs.
        /// </summary>
        private static List<PortsUsed> CheckAndProvideNewPorts(IModel data) {
            // The keys are the application enum values, so all four applications get an entry even
            // when two of them are configured with the same port.
            var current = new Dictionary<int, int> {
                { (int)MAMPCore.Settings.Settings.MAMPApplications.apache, data.apacheport },
                { (int)MAMPCore.Settings.Settings.MAMPApplications.apachessl, data.sslport },
                { (int)MAMPCore.Settings.Settings.MAMPApplications.mysql, data.mysqlport },
                { (int)MAMPCore.Settings.Settings.MAMPApplications.smtp, data.smtpRelayPort }
            };
            // Seeding with every configured port keeps a proposed port from colliding with a port
            // another application already uses.
            var taken = new HashSet<int>(current.Values);
            var usedPorts = new List<PortsUsed>();
            foreach (var app in current) {
                if (!MAMPCore.Utility.NetworkHelper.CheckIfLocalPortIsOpen(app.Value)) {
                    continue;
                }
                // Example: Apache on 8888 is reported and SSL is configured on 8889. 8889 is
                // skipped as taken and 8890 is probed; if it is not reported, Apache gets 8890.
                int portNew = app.Value + 1;
                while (taken.Contains(portNew) || MAMPCore.Utility.NetworkHelper.CheckIfLocalPortIsOpen(portNew)) {
                    portNew++;
                }
                // Recording the new port makes applications checked later skip it.
                taken.Add(portNew);
                usedPorts.Add(new PortsUsed { typeApp = app.Key, port = app.Value, portNew = portNew });
            }
            return usedPorts;
        }

        private static void SetAllNewPorts(List<PortsUsed> usedports, IModel data) {
            foreach (PortsUsed used in usedports) {
                // Only the four known applications are mapped back; any other `typeApp` value
                // matches no case and is ignored.
                switch ((MAMPCore.Settings.Settings.MAMPApplications)used.typeApp) {
                    case MAMPCore.Settings.Settings.MAMPApplications.apache:
                        data.apacheport = used.portNew;
                        break;
                    case MAMPCore.Settings.Settings.MAMPApplications.apachessl:
                        data.sslport = used.portNew;
                        break;
                    case MAMPCore.Settings.Settings.MAMPApplications.mysql:
                        data.mysqlport = used.portNew;
                        break;
                    case MAMPCore.Settings.Settings.MAMPApplications.smtp:
                        data.smtpRelayPort = used.portNew;
                        break;
                }
            }
        }

    }
}
