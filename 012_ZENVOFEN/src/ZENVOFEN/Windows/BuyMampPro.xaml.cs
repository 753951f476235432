using System.Windows;
using MAMPCore.Utility;

namespace ZENVOFEN.Windows
{
	public partial class BuyMampPro : Window
	{
		/// <summary>
		/// The trial's skip window: shown instead of an action the demo version leaves out.
		/// </summary>
		public BuyMampPro()
		{
			InitializeComponent();
		}

		private void Store_Click(object sender, RoutedEventArgs e)
		{
			NetworkHelper.OpenDocumentOnSystem("https://www.vendor.example/store/");
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}



	}
}
