// throwaway probe declarations (not committed)
namespace ZENVOFEN.Services { public interface IWindowManager {} }
namespace ZENVOFEN.Views { public enum ServersStartTypeChange { A } public class DefaultApplicationHandler {} }
namespace ZENVOFEN.Windows { public delegate void HandleChangesAfterRemovingHostDatabase(); public class FindReplaceMgr {} }
namespace Infrastructure.Aggregators { public class OpenLogAggregator : Prism.Events.PubSubEvent<Infrastructure.Model.LogOpenType> {} public class EnableAllWarningsAggregator : Prism.Events.PubSubEvent {} public class ChangeFileNameOnCloudAggregator : Prism.Events.PubSubEvent<MAMPCore.Model.VirtualHosts> {} public class AddAssetAggregator : Prism.Events.PubSubEvent<object> {} public class RemoveAssetAgreggator : Prism.Events.PubSubEvent<MAMPCore.Model.Assets> {} public class OverviewOpenHostInEditorAggregator : Prism.Events.PubSubEvent<MAMPCore.Model.VirtualHosts> {} }
