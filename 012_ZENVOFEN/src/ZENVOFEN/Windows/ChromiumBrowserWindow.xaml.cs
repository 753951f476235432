/*
 * Hosts a CefSharp browser showing the given URL through a BrowserControl data context. The back
 * and forward buttons call the loaded page's own goPrevious and goNext script functions.
 */
using System.Windows;
using System.Windows.Controls;
using MAMPCore.Utility;
using ZENVOFEN.Model;
using CefSharp;
using MAMPCore;

namespace ZENVOFEN.Windows
{
	public partial class ChromiumBrowserWindow : WindowBase
	{
		public ChromiumBrowserWindow(string url)
		{
			InitializeComponent();
			browser.FrameLoadEnd += browser_FrameLoadEnd;
			BrowserControl curcontext = new BrowserControl();
			curcontext.Url = url;
			DataContext = curcontext;
		}

		/// <summary>
		/// Runs on each frame load, so a page with frames triggers it more than once. canGoNext is
		/// evaluated first and canGoPrevious only in a continuation, and these continuations run on
		/// thread-pool threads, not the UI thread.
		/// </summary>
		private void browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
		{
			const string gonextscript = "canGoNext()";
			const string goprevscript = "canGoPrevious()";

			browser.EvaluateScriptAsync(gonextscript).ContinueWith(x =>
			{
				var response = x.Result;

				if (response.Success && response.Result != null)
				{
					var evalResult = response.Result;
				}
			}).ContinueWith(contn =>
			{
				browser.EvaluateScriptAsync(goprevscript).ContinueWith(x =>
				{
					var response = x.Result;

					if (response.Success && response.Result != null)
					{
						var evalResult = response.Result;
					}

				});
			});

		}

		private void GoBack_Click(object sender, RoutedEventArgs e)
		{
			const string script = "goPrevious()";

			// Response.Success is false when the script throws or the page does not define the
			// function, so that case is passed over.
			browser.EvaluateScriptAsync(script).ContinueWith(x =>
			{
				var response = x.Result;

				if (response.Success && response.Result != null)
				{
					var evalResult = (int)response.Result;
				}
			});

		}

		private void GoForward_Click(object sender, RoutedEventArgs e)
		{
			const string script = "goNext()";

			browser.EvaluateScriptAsync(script).ContinueWith(x =>
			{
				var response = x.Result;

				if (response.Success && response.Result != null)
				{
					var evalResult = (int)response.Result;
				}
			});

		}

		private void MampInfo_Click(object sender, RoutedEventArgs e)
		{
			OpenDocumentOnSystemExt("www.devstack.example");
		}
	}
}
