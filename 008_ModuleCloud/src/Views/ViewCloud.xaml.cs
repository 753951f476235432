/*
 * Code-behind for the cloud settings view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ModuleCloud.Views
{
	public partial class ViewCloud : UserControl
	{
		public ViewCloud()
		{
			InitializeComponent();
		}
	
	}
}
