using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Prism.Commands;
using Prism.Mvvm;
using Prism.Events;

using Infrastructure.Aggregators;
using Infrastructure.Services;

using MAMPCore;
using MAMPCore.Utility;
using System.Windows.Forms;

namespace ModuleCloud.ViewModels
{
	/// <summary>
	/// Backs the cloud settings page: the encryption checkbox, opening the storage site, help, and
	/// choosing where the cloud log is written.
	/// </summary>
	public class ViewCloudViewModel : BindableBase
	{
		public IModel data
		{
			get; set;
		}

		private ICommand _openDropBoxAccountCommand;
		private ICommand _learnMoreDropBoxAccountCommand;
		private ICommand _chooseCloudLogCommand;

		public ICommand OpenDropBoxAccountCommand
		{
			get { return _openDropBoxAccountCommand; }
			set { _openDropBoxAccountCommand = value; }
		}
		public ICommand LearnMoreDropBoxAccountCommand
		{
			get { return _learnMoreDropBoxAccountCommand; }
			set { _learnMoreDropBoxAccountCommand = value; }
		}
		public ICommand ChooseCloudLogCommand
		{
			get { return _chooseCloudLogCommand; }
			set { _chooseCloudLogCommand = value; }
		}

		/// <summary>
		/// Runs when the encryption checkbox was clicked, after its binding wrote the setting: the
		/// window asks for a key when encryption is on and none is set.
		/// </summary>
		public ICommand CloudEncryptionChangedCommand { get; }


		public ViewCloudViewModel(IModel data, IEventAggregator eventAggregator)
		{

			this.data = data;

			OpenDropBoxAccountCommand = new DelegateCommand(OpenDropBoxAccount);
			LearnMoreDropBoxAccountCommand = new DelegateCommand(LearnMoreDropBoxAccount);
			ChooseCloudLogCommand = new DelegateCommand(openChooseDir);
			CloudEncryptionChangedCommand = new DelegateCommand(() => eventAggregator.GetEvent<CloudEncryptionCloudChangedAggregator>().Publish());

		}

		private void LearnMoreDropBoxAccount()
		{

			// Publishes the request instead of opening a browser here, so a subscriber decides how
			// the help page opens.
			data.eventAggregator.GetEvent<OpenUrlInBrowserAggregator>().Publish(Constants.MAMPROCloudLearnMore);

		}
		void OpenDropBoxAccount()
		{
			// open a web page in the users default web browser

			string url = "https://www.dropbox.com";

			NetworkHelper.OpenDocumentOnSystem(url);
		}
		void openChooseDir()
		{
			// Splits the current log path into folder and file name, relative to the base path, so
			// only the folder changes.
			ConstructFilePathsAndNames paths = new ConstructFilePathsAndNames((this.data as Model).CloudLogFile, null, MAMPCore.Settings.Settings.GetBaseMampPath());

			FolderBrowserDialog dlgFolder = new FolderBrowserDialog();

			dlgFolder.SelectedPath = paths.path;

			var result = dlgFolder.ShowDialog();

			// Cancelling the dialog leaves the log path untouched.
			if(result == System.Windows.Forms.DialogResult.OK)
			{
				// Rejoins the picked folder with the existing file name, keeping the name the user
				// already had.
				string joined = FileManager.CreateFullPath(dlgFolder.SelectedPath,
				paths.filename, MAMPCore.Settings.Settings.GetBaseMampPath(), false);	
				
				(this.data as Model).CloudLogFile = joined;
			}			
		}
	}
}
