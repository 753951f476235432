// Stand-in for Prism's regions (Prism.Regions): named places in the shell that receive the views
// registered for them. A region is made for a control through the attached RegionName (a
// ContentControl shows the last view added, an ItemsControl lists them all) or added by name to
// Regions. Only the members the suite calls; written from their callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegion
    {
        string Name { get; }

        ObservableCollection<object> Views { get; }

        void Add(object view);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }

        bool ContainsRegionWithName(string regionName);

        void Add(IRegion region);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);

        IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);
    }

    public class Region : IRegion
    {
        public Region(string name)
        {
            Name = name;
        }

        /// <summary>Shows the region's views in the control that holds the region's name.</summary>
        internal void ShowIn(DependencyObject host)
        {
            if (host is ItemsControl items)
            {
                Views.CollectionChanged += (s, e) => { if (e.NewItems != null) foreach (var v in e.NewItems) items.Items.Add(v); };
            }
            else if (host is ContentControl content)
            {
                Views.CollectionChanged += (s, e) => { if (e.NewItems != null) content.Content = e.NewItems[e.NewItems.Count - 1]; };
            }
        }

        public string Name { get; }

        public ObservableCollection<object> Views { get; } = new ObservableCollection<object>();

        public void Add(object view) => Views.Add(view);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, RegionNameChanged));

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        private static void RegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = ContainerLocator.Container?.Resolve<IRegionManager>();
            if (manager != null && e.NewValue is string name)
            {
                var region = new Region(name);
                region.ShowIn(d);
                manager.Regions.Add(region);
            }
        }

        private readonly RegionCollection regions;

        public RegionManager()
        {
            regions = new RegionCollection(this);
        }

        public IRegionCollection Regions => regions;

        private readonly Dictionary<string, List<Func<object>>> registered = new Dictionary<string, List<Func<object>>>();

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            return RegisterViewWithRegion(regionName, () => ContainerLocator.Container != null ? ContainerLocator.Container.Resolve(viewType) : Activator.CreateInstance(viewType));
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            if (!registered.TryGetValue(regionName, out var list))
            {
                registered[regionName] = list = new List<Func<object>>();
            }
            list.Add(getContentDelegate);
            if (regions.ContainsRegionWithName(regionName))
            {
                regions[regionName].Add(getContentDelegate());
            }
            return this;
        }

        /// <summary>A region that joins gets every view registered for its name so far.</summary>
        private void RegionAdded(IRegion region)
        {
            if (registered.TryGetValue(region.Name, out var list))
            {
                foreach (var make in list)
                {
                    region.Add(make());
                }
            }
        }

        private class RegionCollection : IRegionCollection
        {
            private readonly RegionManager owner;
            private readonly Dictionary<string, IRegion> byName = new Dictionary<string, IRegion>();

            public RegionCollection(RegionManager owner) { this.owner = owner; }

            public IRegion this[string regionName] => byName[regionName];

            public bool ContainsRegionWithName(string regionName) => byName.ContainsKey(regionName);

            public void Add(IRegion region)
            {
                byName.Add(region.Name, region);
                owner.RegionAdded(region);
            }

            public IEnumerator<IRegion> GetEnumerator() => byName.Values.GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
