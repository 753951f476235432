using Infrastructure.Services;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using System;
using System.Windows;
using Unity;
using ZENVOFEN.Services;
using ZENVOFEN.Views;

namespace ZENVOFEN
{
    /// <summary>
    /// Builds the Unity container and its registrations, creates the shell (ControlPanel), loads
    /// the modules into the shell's regions and shows the shell as the main window.
    /// </summary>
    public class Bootstrapper
    {
        /// <summary>
        /// The modules that place their views in the shell's content region.
        /// </summary>
        private static readonly Type[] modules =
        {
            typeof(ModuleCloud.ModuleCloudModule),
            typeof(ModuleMemcached.ModuleMemcachedModule),
            typeof(ModulesSMTP.ModuleSMTPModule)
        };

        public IContainerExtension Container { get; private set; }

        public void Run()
        {
            var unityContainer = new UnityContainer();
            Container = new UnityContainerExtension(unityContainer);
            // ControlPanel's parameterless constructor takes the container from here; views and
            // regions reach it through the locator.
            Application.Current.Resources["IoC"] = unityContainer;
            ContainerLocator.SetContainerExtension(Container);

            RegisterTypes(Container);

            // The shell's regions are made while its XAML loads, so the modules' views reach them
            // as they register.
            var shell = Container.Resolve<ControlPanel>();
            InitializeModules();

            Application.Current.MainWindow = shell;
            shell.Show();
        }

        private void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IRegionManager, RegionManager>();
            containerRegistry.RegisterSingleton<IModel, Infrastructure.Services.Model>();
            containerRegistry.RegisterSingleton<IWindowManager, WindowManager>();
        }

        private void InitializeModules()
        {
            foreach (var moduleType in modules)
            {
                var module = (IModule)Container.Resolve(moduleType);
                module.RegisterTypes(Container);
                module.OnInitialized(Container);
            }
        }
    }
}
