// throwaway probe declarations (not committed)
namespace ZENVOFEN.Views { public enum ServersStartTypeChange { A } public class DefaultApplicationHandler {} public class HostsOverview : System.Windows.Window {} public class BrowserPreview : System.Windows.Window {} }
namespace ZENVOFEN.Windows { public class AssetsWindow : System.Windows.Window {} }
namespace ZENVOFEN.WPFConverter { public class QuestionCloudConverter : System.Windows.Data.IValueConverter { public object Convert(object v, System.Type t, object p, System.Globalization.CultureInfo c)=>v; public object ConvertBack(object v, System.Type t, object p, System.Globalization.CultureInfo c)=>v; } }
namespace ZENVOFEN.Views { public class MySQLVersion {} public class MySQLVersionData {} public class MySQLSingleVersion {} }
namespace ZENVOFEN.Windows { public class ThreeButtonMessageBox : System.Windows.Window { public ThreeButtonMessageBox(bool a, System.DateTime d, bool b){} public bool EnteringSerial; public string serialtext; public bool ShutItDown; } }
namespace ZENVOFEN.Utility { public enum EnumServerType { Apache } }
