// Stand-in for Prism's MVVM helpers (Prism.Mvvm): BindableBase and the view model locator, only the
// members the suite's modules and main app call. Written from their callers.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;
using Prism.Ioc;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Mvvm
{
    /// <summary>Base of bindable classes: raises PropertyChanged for a property name.</summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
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

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool wire && wire && d is FrameworkElement view)
            {
                var name = view.GetType().FullName.Replace(".Views.", ".ViewModels.");
                name += name.EndsWith("View") ? "Model" : "ViewModel";
                var vmType = view.GetType().Assembly.GetType(name);
                view.DataContext = vmType == null ? null
                    : ContainerLocator.Container != null ? ContainerLocator.Container.Resolve(vmType) : Activator.CreateInstance(vmType);
            }
        }
    }
}
