using System.Windows;
using System.Windows.Input;
using Infrastructure.Aggregators;
using Infrastructure.Services;
using MAMPCore.Model;
using MAMPCore.Utility;
using Prism.Events;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// The files and folders kept as assets. Adding and removing go to the main window through the
    /// aggregators; a double-click opens the asset with the system's handler.
    /// </summary>
    public partial class AssetsWindow : WindowBase
    {
        private IEventAggregator eventAggregator;

        public AssetsWindow(IModel data, Logger.ILogger log, IEventAggregator eventAggregator)
        {
            InitializeComponent();
            this.eventAggregator = eventAggregator;
            DataContext = data;
            log.Add2Log("I", "Assets window opened.");
        }

        /// <summary>1 adds files, 0 a folder (AddAsset in the main window).</summary>
        private void AddFile_Click(object sender, RoutedEventArgs e)
        {
            eventAggregator?.GetEvent<AddAssetAggregator>().Publish(1);
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            eventAggregator?.GetEvent<AddAssetAggregator>().Publish(0);
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (assetsList.SelectedItem is Assets asset)
            {
                eventAggregator?.GetEvent<RemoveAssetAgreggator>().Publish(asset);
            }
        }

        private void assetsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (assetsList.SelectedItem is Assets asset)
            {
                NetworkHelper.OpenDocumentOnSystem(asset.Path);
            }
        }
    }
}
