// Stand-in for Prism's regions (Prism.Regions): named places in the shell that receive the views
// registered for them. A region is made for a control through the attached RegionName (a
// ContentControl shows the first view added, as Prism activates it, an ItemsControl lists them all). Only the members the
// suite calls; written from their callers.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, RegionNameChanged));

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        private static void RegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (ContainerLocator.Container?.Resolve<IRegionManager>() is RegionManager manager && e.NewValue is string name)
            {
                manager.AddRegion(name, d);
            }
        }

        private readonly Dictionary<string, DependencyObject> regions = new Dictionary<string, DependencyObject>();

        private readonly Dictionary<string, List<Type>> registered = new Dictionary<string, List<Type>>();

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (!registered.TryGetValue(regionName, out var list))
            {
                registered[regionName] = list = new List<Type>();
            }
            list.Add(viewType);
            if (regions.TryGetValue(regionName, out var host))
            {
                Show(host, viewType);
            }
            return this;
        }

        /// <summary>A region that joins gets every view registered for its name so far.</summary>
        private void AddRegion(string name, DependencyObject host)
        {
            regions.Add(name, host);
            if (registered.TryGetValue(name, out var list))
            {
                foreach (var viewType in list)
                {
                    Show(host, viewType);
                }
            }
        }

        private static void Show(DependencyObject host, Type viewType)
        {
            var view = ContainerLocator.Container != null ? ContainerLocator.Container.Resolve(viewType) : Activator.CreateInstance(viewType);
            if (host is ItemsControl items)
            {
                items.Items.Add(view);
            }
            else if (host is ContentControl content && content.Content == null)
            {
                content.Content = view;
            }
        }
    }
}
