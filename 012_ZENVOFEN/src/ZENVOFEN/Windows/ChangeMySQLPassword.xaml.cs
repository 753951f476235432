/*
 * Dialog that accepts a new MySQL password only if it has at least four characters and both boxes
 * match. It stores the value in the settings object through Conversions.basicconverttoenc. The
 * plain value and the changePassword flag are left for the caller to read after the window closes.
 */
using System.Windows;
using System.Windows.Threading;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Utility;
using Properties = ZENVOFEN.Properties;

namespace ZENVOFEN.Windows
{
	public partial class ChangeMySQLPassword : WindowBase
	{ 
		private AppSettings data { get; set; }
		public bool changePassword { get; set; }
		public string newPassword { get; set; }

		public ChangeMySQLPassword(AppSettings data)
		{
			InitializeComponent();
			DataContext = data;
			this.data = data;
			changePassword = false;
		}

		private void confirmchange_Click(object sender, RoutedEventArgs e)
		{
			// Reset on each attempt, so a failed check or a cancel leaves the flag false.
			changePassword = false;
			if (newpasswordtext.Password.Length < 4)
			{
				MessageBox.Show(Properties.Resources.ChangeMySQL_PassLen,Properties.Resources.ChangeMySQL_ErrorCaption,MessageBoxButton.OK,MessageBoxImage.Error);
				return;
			}
			if (newpasswordtext.Password != confirmpasswordtext.Password)
			{
				MessageBox.Show(Properties.Resources.ChangeMySQL_NewNotMatch, Properties.Resources.ChangeMySQL_ErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			changePassword = true;
			newPassword = newpasswordtext.Password;
			data.mysqlpassword = Conversions.basicconverttoenc(newPassword);
			Close();
		}

		private void cancelchange_Click_1(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
