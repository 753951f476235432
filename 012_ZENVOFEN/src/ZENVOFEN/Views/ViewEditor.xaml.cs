using System.Windows;
using Infrastructure.Services;
using MAMPCore.Model;
using Prism.Events;
using ZENVOFEN.ViewModels;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// The editor window of one virtual host: the host's files, opened from its document root,
    /// each in a tab. The window manager keeps one per host GUID.
    /// </summary>
    public partial class ViewEditor : Window
    {
        private readonly Workspace workspace;

        public ViewEditor(IModel data, VirtualHosts host, string guid, int defaultPort, IEventAggregator eventAggregator)
        {
            InitializeComponent();
            Title = host.servername;
            workspace = new Workspace
            {
                documentRoot = host.documentroot,
                hostname = host.servername,
                IsSSL = host.sslenabled == true,
                defaultPort = defaultPort,
                Port = defaultPort.ToString(),
            };
            DataContext = workspace;
        }

        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { InitialDirectory = workspace.documentRoot };
            if (dialog.ShowDialog(this) == true)
            {
                workspace.Open(dialog.FileName);
            }
        }
    }
}
