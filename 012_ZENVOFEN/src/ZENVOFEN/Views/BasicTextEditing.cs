/*
 * A window whose only code-behind step loads its XAML-defined content.
 */
using ICSharpCode.AvalonEdit.Document;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace ZENVOFEN.Views
{
	public partial class BasicTextEditing : System.Windows.Window
	{
		public BasicTextEditing()
		{
			InitializeComponent();
		}
	}
}
