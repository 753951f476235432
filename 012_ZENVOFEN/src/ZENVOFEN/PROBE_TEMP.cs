// throwaway probe declarations (not committed)
namespace ZENVOFEN.Views {
 public enum PageSelect { Apache, Nginx, MySQL, DynDNS, SMTP, Ports, Hosts, PHPLang, Editor, EditorSettings } public class PageEditorProbe { public void AddTabItem(string p){} } public static class NavigationManager { public static PageEditorProbe pageEditor; public static void NavigateToPage(PageSelect p){} }
 public delegate void StoppedProbe(MAMPCore.Utility.ServiceHelper.HandleRequestWithBool a, MAMPCore.Utility.ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool b, bool c, bool d);
 public class ProccessStartManagerFour { public ProccessStartManagerFour(StoppedProbe s, MAMPCore.Utility.ServiceHelper.HandleRequestWithBool r, int p, MAMPCore.Utility.ServiceHelper.HandleRequestWithBoolAndDelegateAsArgumentAndBool h, bool c, MAMPCore.Helpers.SortableBindingList<MAMPCore.Model.Server> s2, string d, string d2, string pw, int pp, bool smtp, MAMPCore.Interfaces.IWebServer a, MAMPCore.Interfaces.IWebServer b){} public void StopProcessesParallel(MAMPCore.Utility.ServiceHelper.HandleRequest r, MAMPCore.Interfaces.IWebServer w){} public void StopMySQLManualMode(){} }
 public enum SelectViewType { Extras }
 public partial class ControlPanel { internal Telerik.Windows.Controls.RadNotifyIcon NotifyIcon; internal FlyoutProbe RemoteFlyout; void SelectPageBasedOnType(SelectViewType t){} void OpenLogWindowBasedOnType(Infrastructure.Model.LogOpenType t){} void SelectVirtualHostInHostsPage(MAMPCore.Model.VirtualHosts h){} void OverviewOpenHostInEditor(MAMPCore.Model.VirtualHosts h){} void OpenSelectedHostInBrowser(MAMPCore.Model.VirtualHosts h){} void ShowTextInTextViewer(string s){} }
 public class FlyoutProbe { public bool IsOpen; }
}
namespace ZENVOFEN.Utility { public enum EnumServerType { Apache } }
namespace Infrastructure.Aggregators { using MAMPCore.Model; using Prism.Events;
 public class SelectViewAggregator : PubSubEvent<ZENVOFEN.Views.SelectViewType> {}
 public class OpenLogAggregator : PubSubEvent<Infrastructure.Model.LogOpenType> {} public class EnableAllWarningsAggregator : PubSubEvent {} public class AddAssetAggregator : PubSubEvent<object> {} public class RemoveAssetAgreggator : PubSubEvent<Assets> {} public class OverviewOpenHostInEditorAggregator : PubSubEvent<VirtualHosts> {}
 public class CloudSaveAgreggator : PubSubEvent<VirtualHosts> {} public class CloudLoadAgreggator : PubSubEvent<VirtualHosts> {} public class CloudLoadDesktopAgreggator : PubSubEvent<VirtualHosts> {} public class CloudSaveDesktopAgreggator : PubSubEvent<VirtualHosts> {}
 public class CloudEncryptionSetAggregator : PubSubEvent {} public class CloudActiveChangedAggregator : PubSubEvent {} public class CloudCancelOperationAggregator : PubSubEvent {} public class CloudWorkingVirtualHostAggregator : PubSubEvent {} public class ShowCloudChangeNameAggregator : PubSubEvent<VirtualHosts> {} public class ChangeFileNameOnCloudAggregator : PubSubEvent<VirtualHosts> {} public class AddCloudMetadataForHostAggregator : PubSubEvent<VirtualHosts> {} public class CloudEncryptionCloudChangedAggregator : PubSubEvent {}
}
