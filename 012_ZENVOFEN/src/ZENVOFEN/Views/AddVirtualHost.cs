/*
 * Hosts the add-virtual-host flow in a frame. The constructor stores the model, logger, event
 * aggregator, MySQL watcher and request delegates. Once the window renders, it passes all of them,
 * along with its own `CloseWindow` callback, to a new `Main` page and navigates the frame to that
 * page. Both the close command and the page's callback close the window through the dispatcher.
 */
using MAMPCore.Utility;
using MAMPPRO.Utility;
using ZENVOFEN.Utility;
using ZENVOFEN.Views.AddHost;
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Logger;
using static MAMPCore.Utility.NetworkHelper;
using static ZENVOFEN.Utility.AppHelper;

namespace ZENVOFEN.Views
{
	public partial class AddVirtualHost : ZENVOFEN.WindowBase
	{
		public AddVirtualHost(Infrastructure.Services.IModel data,
			Logger.ILogger logIn, IEventAggregator eventAggr, MySQLDatabaseQueueWatcher mysqlWatcher,
			HandleRequestSSLGenerate sslrequest, HandleRequestApplyChangesAndRestartServers saverestartRequest,
			HandleParamStringAndSaveInstaller PostInstallActions,
			HandleGenerateDatabaseName GenerateDBName, HandleCheckDatabase CheckDBName)
		{
			this.InitializeComponent();

			this.data = data;
			this.eventAggregator = eventAggr;
			this.log = logIn;
			this.mysqlWatcher = mysqlWatcher;

			this.sslrequest = sslrequest;
			this.saverestartRequest = saverestartRequest;
			this.PostInstallActions = PostInstallActions;

			this.GenerateDBName = GenerateDBName;
			this.CheckDBName = CheckDBName;
			// XAML bindings in this window resolve against the shared model.
			this.DataContext = this.data;
		}

		Infrastructure.Services.IModel data;
		Logger.ILogger log;
		IEventAggregator eventAggregator;
		MySQLDatabaseQueueWatcher mysqlWatcher;
		HandleParamStringAndSaveInstaller PostInstallActions { get; set; }

		HandleGenerateDatabaseName GenerateDBName { get; set; }
		HandleCheckDatabase CheckDBName { get; set; }

		#region Request Methods

		HandleRequestSSLGenerate sslrequest;
		HandleRequestApplyChangesAndRestartServers saverestartRequest;

		#endregion

		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);

			// `CloseWindow` is passed to the page so the page can close this window when it
			// finishes.
			var main = new Main(data, log, eventAggregator, mysqlWatcher, sslrequest, saverestartRequest,
				CloseWindow, PostInstallActions, GenerateDBName, CheckDBName);

			MyFrame.Navigate(main);
		}

		private void CloseWindow()
		{
			// The dispatcher call lets the page's callback close the window even when it runs on a
			// non-UI thread.
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
			{
				log.AddToLog("I", "Closing window for adding virtual host.");

				this.Close();
			}));
		}

		private void CloseCommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			CloseWindow();
		}
	}
}
