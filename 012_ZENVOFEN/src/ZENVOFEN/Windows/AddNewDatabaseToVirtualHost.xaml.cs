using Infrastructure.Services;
using MAMPCore.Utility;
using Prism.Events;
using System;
using System.Windows;
using ZENVOFEN.Utility;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Asks for the name of a new database of the selected host; Add hands it to the main
    /// window's handler, which creates the database on the local MySQL server and maps it to the
    /// host. The window closes when the handler succeeds.
    /// </summary>
    public partial class AddNewDatabaseToVirtualHost : WindowBase
    {
        private readonly ModelAddNewDatabase model;
        private readonly NetworkHelper.HandleParamString createDatabase;

        public AddNewDatabaseToVirtualHost(IModel data, IEventAggregator eventAggregator, MySQLDatabaseQueueWatcher watcher, NetworkHelper.HandleParamString createDatabase)
        {
            InitializeComponent();
            this.createDatabase = createDatabase;
            model = new ModelAddNewDatabase { data = data };
            DataContext = model;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(model.name))
            {
                MessageBox.Show(this, "Please enter a name for the database.", "Add database", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                if (createDatabase(model.name.Trim()))
                {
                    DialogResult = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Add database", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
