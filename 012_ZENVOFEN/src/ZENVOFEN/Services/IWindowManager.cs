using MAMPCore.Model;
using Prism.Events;
using System;
using System.Windows;

namespace ZENVOFEN.Services
{
    /// <summary>
    /// The editor windows of the hosts, one per host (WindowManager).
    /// </summary>
    public interface IWindowManager
    {
        void CreateWindow(Type wndType, VirtualHosts host, int defaultPort, IEventAggregator eventAggregator);

        void UnloadAllWindows();

        bool CheckIfAnyFileIsDirty();

        Window GetFirstWindowUnsaved();

        bool SaveAllDocuments();
    }
}
