using System.Windows.Input;
using Infrastructure.Aggregators;
using Infrastructure.Services;
using MAMPCore.Model;
using Prism.Events;
using ZENVOFEN.ViewModels;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// All hosts in their groups at a glance; a double-click opens the host in the editor.
    /// </summary>
    public partial class HostsOverview : WindowBase
    {
        private IEventAggregator eventAggregator;

        public HostsOverview(IModel data, Logger.ILogger log, IEventAggregator eventAggregator)
        {
            InitializeComponent();
            this.eventAggregator = eventAggregator;
            DataContext = new HostsOverviewViewModel(data);
            log.Add2Log("I", "Hosts overview opened.");
        }

        private void hostsTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Groups only fold and unfold; a plain host goes to the editor.
            if (hostsTree.SelectedItem is VirtualHosts host && host.GroupType == (int)VirtualHosts.VirtualHostType.host)
            {
                eventAggregator?.GetEvent<OverviewOpenHostInEditorAggregator>().Publish(host);
            }
        }
    }
}
