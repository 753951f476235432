using System.Collections.ObjectModel;
using MAMPCore.Model;
using Prism.Events;
using Prism.Mvvm;

namespace Infrastructure.Services
{
    /// <summary>
    /// The bindable settings data behind the views; each setter raises PropertyChanged with the
    /// property's name.
    /// </summary>
    public class Model : BindableBase, IModel
    {
        public IEventAggregator eventAggregator { get; set; }

        private int _memcachePort;
        public int memcachePort
        {
            get { return _memcachePort; }
            set { SetProperty(ref _memcachePort, value); }
        }

        public bool ActivateCloud { get; set; }
        public bool IsCloudEncrypted { get; set; }
        public string CloudEncryptionKey { get; set; }
        public ObservableCollection<VirtualHosts> HostsCollection { get; set; } = new ObservableCollection<VirtualHosts>();
        public ObservableCollection<Databases> DatabasesCollection { get; set; } = new ObservableCollection<Databases>();
        public ObservableCollection<DatabasesMapper> DatabasesMapperCollection { get; set; } = new ObservableCollection<DatabasesMapper>();

        private string _CloudLogFile;
        public string CloudLogFile
        {
            get { return _CloudLogFile; }
            set { SetProperty(ref _CloudLogFile, value); }
        }

        private string _logmemcache;
        public string logmemcache
        {
            get { return _logmemcache; }
            set { SetProperty(ref _logmemcache, value); }
        }

        private string _smtplogfile;
        public string smtplogfile
        {
            get { return _smtplogfile; }
            set { SetProperty(ref _smtplogfile, value); }
        }
    }
}
