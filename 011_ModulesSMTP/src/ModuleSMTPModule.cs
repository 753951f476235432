/*
 * Puts the SMTP screen into the Prism shell. When the module starts, it shows ViewSMTP in the
 * content region, using a region manager taken in the constructor and then resolved again from the
 * container. It registers no types.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

using Infrastructure;
using ModulesSMTP.Views;

namespace ModulesSMTP
{
    public class ModuleSMTPModule : IModule
    {
        IRegionManager _regionManager;
        public void OnInitialized(IContainerProvider containerProvider)
        {
            _regionManager = containerProvider.Resolve<IRegionManager>();
            _regionManager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(ViewSMTP));
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public ModuleSMTPModule(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }




/// <summary>
/// Makes the same mapping of ViewSMTP to the content region as OnInitialized, using the
/// constructor's region manager.
/// </summary>
public void Initialize()
        {
            _regionManager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(ViewSMTP));
        }
    }

}
