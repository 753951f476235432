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
            CheckProvideAndSetNewValues();
        }

        /// <summary>
        /// Port checking runs on a worker task so the wait indicator keeps spinning; the
        /// continuation is scheduled on the UI synchronization context because it shows a message
        /// box and closes the window.
        /// </summary>
        private void CheckProvideAndSetNewValues() {

            Task.Factory.StartNew(() => {
                return NetworkHelper.CheckAndProvideNewPorts(data);
            })
            .ContinueWith((continuation) => {
                // Reading Result rethrows a fault from the check as an AggregateException here on
                // the UI thread; nothing in this continuation catches it.
                List<PortsUsed> usedPorts = continuation.Result;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("MAMP PRO can help by setting following ports to new values:");
                // An empty list still produces the prompt, with only the heading line.
                foreach (PortsUsed used in usedPorts) {
                    sb.AppendLine(GetNameBasedOnAppType.GetName(used.typeApp) + " Current port: " + used.port.ToString() + " -> New port: " + used.portNew.ToString());
                }

                MessageBoxResult result = MessageBox.Show(sb.ToString(), "Set ports",
                                                          MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes) {
                    SetAllNewPorts(usedPorts);
                } else {
                    // Declining closes without touching the model, so all ports keep their current
                    // values.
                    Close();
                }

            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The window closes before the confirmation is shown, so the notice appears without this
        /// dialog behind it.
        /// </summary>
        private void SetAllNewPorts(List<PortsUsed> usedports) {

            NetworkHelper.SetAllNewPorts(usedports, data);
            Close();
            MessageBox.Show("Please save now and restart servers for changes to take into effect.", "All ports set",
                            MessageBoxButton.OK, MessageBoxImage.Information);

        }

    }
}
