using System.Collections.ObjectModel;
using MAMPCore.Model;
using Prism.Events;

namespace Infrastructure.Services
{
    /// <summary>
    /// The settings data the views share; the modules get it from the container.
    /// </summary>
    public interface IModel
    {
        IEventAggregator eventAggregator { get; set; }

        int memcachePort { get; set; }

        bool ActivateCloud { get; set; }
        bool IsCloudEncrypted { get; set; }
        string CloudEncryptionKey { get; set; }
        ObservableCollection<VirtualHosts> HostsCollection { get; set; }
        ObservableCollection<Databases> DatabasesCollection { get; set; }
        ObservableCollection<DatabasesMapper> DatabasesMapperCollection { get; set; }
    }
}
