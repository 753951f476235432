using System.Windows;
using System.Windows.Controls.Primitives;
using Infrastructure.Services;
using ZENVOFEN.ViewModels;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// The pages of the main window, in the order of the page host's items.
    /// </summary>
    public enum PageSelect
    {
        Hosts,
        Ports,
        EditorSettings,
        Apache,
        Nginx,
        MySQL,
        DynDNS,
        SMTP,
        PHPLang,
        PythonLang,
        PerlLang,
        RubyLang,
        Editor,
    }

    /// <summary>
    /// Shows the main window's pages: the selector marked IsPageHost in ControlPanel.xaml holds one
    /// item per PageSelect value, in its order; navigating selects the page's item.
    /// </summary>
    public static class NavigationManager
    {
        private static Selector pages;

        /// <summary>
        /// The editor page, which opens files as tabs; set with the page host.
        /// </summary>
        public static PageEditor pageEditor;

        public static readonly DependencyProperty IsPageHostProperty =
            DependencyProperty.RegisterAttached("IsPageHost", typeof(bool), typeof(NavigationManager),
                new PropertyMetadata(false, (d, e) =>
                {
                    if ((bool)e.NewValue && d is Selector selector)
                    {
                        pages = selector;
                        pageEditor = new PageEditor(selector);
                    }
                }));

        public static bool GetIsPageHost(DependencyObject obj) => (bool)obj.GetValue(IsPageHostProperty);

        public static void SetIsPageHost(DependencyObject obj, bool value) => obj.SetValue(IsPageHostProperty, value);

        public static void NavigateToPage(PageSelect page)
        {
            if (pages != null)
            {
                pages.SelectedIndex = (int)page;
            }
        }
    }

    /// <summary>
    /// The editor page: each file opened becomes one document of the data's EditorItems, which
    /// the page shows as tabs.
    /// </summary>
    public class PageEditor
    {
        private readonly FrameworkElement page;
        private readonly Workspace workspace = new Workspace();

        public PageEditor(FrameworkElement page)
        {
            this.page = page;
        }

        /// <summary>
        /// Opens the file (a file already open is only activated) as a tab of the editor page.
        /// </summary>
        public void AddTabItem(string path)
        {
            FileViewModel file = workspace.Open(path);
            if (page.DataContext is IModel data && !data.EditorItems.Contains(file))
            {
                data.EditorItems.Add(file);
            }
        }
    }
}
