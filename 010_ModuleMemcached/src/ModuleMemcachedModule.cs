/*
 * Adds the Memcached view to the application's shell. The view is registered with the shared
 * content region, either in OnInitialized (which resolves the region manager from the container)
 * or in Initialize (which uses the manager injected through the constructor). No types are
 * registered in the container.
 */
using ModuleMemcached.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Infrastructure;

namespace ModuleMemcached
{
    public class ModuleMemcachedModule : IModule
    {
        private IRegionManager _regionManager;

        /// <summary>
        /// The region manager is resolved again here and overwrites the constructor-injected one,
        /// so this path works even if the two instances differ.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            _regionManager = containerProvider.Resolve<IRegionManager>();
            _regionManager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(ViewMemcached));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }

        public ModuleMemcachedModule(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            _regionManager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(ViewMemcached));
        }
    }
}
