using System.Windows.Controls;

namespace ModuleCloud.Views
{
	public partial class ViewCloud : UserControl
	{
		/// <summary>
		/// The view only hosts the encryption checkbox.
		/// </summary>
		public ViewCloud()
		{
			InitializeComponent();
		}
	
	}
}
