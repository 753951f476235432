// Stand-in for Prism's module contract (Prism.Modularity): a module registers its types, then is
// told it is initialized. Written from the suite's modules.
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    /// <summary>Loads the modules; 012's editor view models take it and call nothing on it.</summary>
    public interface IModuleManager
    {
    }
}
