// Stand-in for Prism's MVVM helpers (Prism.Mvvm): BindableBase and the view model locator, only the
// members the suite's modules and main app call. Written from their callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;
using Prism.Ioc;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Commands")]

namespace Prism.Mvvm
{
    /// <summary>Base of bindable classes: raises PropertyChanged for a property name.</summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }

    /// <summary>
    /// AutoWireViewModel="True" sets a view's DataContext to its view model: for "A.Views.ViewX"
    /// the type "A.ViewModels.ViewXViewModel" of the view's assembly, made by the container when
    /// one is set (ContainerLocator), else by its parameterless constructor.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator),
                new PropertyMetadata(null, AutoWireViewModelChanged));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool wire && wire && d is FrameworkElement view)
            {
                view.DataContext = ViewModelLocationProvider.CreateViewModelFor(view.GetType());
            }
        }
    }

    public static class ViewModelLocationProvider
    {
        /// <summary>The view model type for a view type by the naming convention; null when there is none.</summary>
        public static Type GetViewModelType(Type viewType)
        {
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }

        public static object CreateViewModelFor(Type viewType)
        {
            var vmType = GetViewModelType(viewType);
            if (vmType == null) return null;
            return ContainerLocator.Container != null ? ContainerLocator.Container.Resolve(vmType) : Activator.CreateInstance(vmType);
        }
    }
}
