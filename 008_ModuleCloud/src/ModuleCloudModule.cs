/*
 * Prism module that places the ViewCloud control in the content region when the module is
 * initialized; it registers no container types.
 */
using System.Windows;
using Infrastructure;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Commands;
using ModuleCloud.Views;

namespace ModuleCloud
{
	public class ModuleCloudModule : IModule
	{
		IRegionManager _regionManager;

		public void OnInitialized(IContainerProvider containerProvider)
		{
			// Replaces the region manager supplied to the constructor with the one resolved from
			// the container.
			_regionManager = containerProvider.Resolve<IRegionManager>();

			_regionManager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(ViewCloud));
		}

		public void RegisterTypes(IContainerRegistry containerRegistry)
		{
		}

		public ModuleCloudModule(IRegionManager regionManager)
		{
			this._regionManager = regionManager;
		}

		/// <summary>
		/// Notifies the module that it has been initialized.
		/// </summary>
		public void Initialize()
		{
			// Makes the same content-region registration as OnInitialized, using the stored region
			// manager.
			_regionManager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(ViewCloud));
		}
	}
}
