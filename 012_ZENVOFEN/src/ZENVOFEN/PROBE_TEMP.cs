// throwaway probe declarations (not committed)
namespace ZENVOFEN.Services { public interface IWindowManager {} }
namespace ZENVOFEN.Views { public enum ServersStartTypeChange { A } public class DefaultApplicationHandler {} public class HostsOverview : System.Windows.Window {} public class BrowserPreview : System.Windows.Window {} }
namespace ZENVOFEN.Windows { public class AssetsWindow : System.Windows.Window {} public delegate void HandleChangesAfterRemovingHostDatabase(); public class FindReplaceMgr {} }
namespace ZENVOFEN.WPFConverter { public class QuestionCloudConverter : System.Windows.Data.IValueConverter { public object Convert(object v, System.Type t, object p, System.Globalization.CultureInfo c)=>v; public object ConvertBack(object v, System.Type t, object p, System.Globalization.CultureInfo c)=>v; } }
namespace ZENVOFEN.Views { public enum MySQLVersion { FiveFour, FiveFive, FiveSix, FiveSeven } public class MySQLVersionData {} public class MySQLSingleVersion {} }
