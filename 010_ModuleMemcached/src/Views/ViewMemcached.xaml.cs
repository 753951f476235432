using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace ModuleMemcached.Views
{
    /// <summary>
    /// Interaction logic for ViewMemcached.xaml
    /// </summary>
    public partial class ViewMemcached : UserControl
    {
        /// <summary>
        /// The assembly lookup must stay ahead of InitializeComponent, or the module view does not
        /// open.
        /// </summary>
        public ViewMemcached()
        {
            var dummy = Assembly.GetExecutingAssembly().ToString(); // Fetch assembly reference, otherwise ModuleView won't open    
            InitializeComponent();            
        }
    }
}
