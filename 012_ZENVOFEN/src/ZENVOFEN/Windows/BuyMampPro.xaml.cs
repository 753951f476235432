using System.Windows;
using MAMPCore.Utility;

namespace ZENVOFEN.Windows
{
	public partial class BuyMampPro : Window
	{
		/// <summary>
		/// No logic beyond the designer content.
		/// </summary>
		public BuyMampPro()
		{
			InitializeComponent();
		}



	}
}
