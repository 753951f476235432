namespace MAMPCore.Localizer
{
    using System.Reflection;
    using System.Resources;
    using System.Windows;

    /// <summary>
    /// Attached property for windows: Key="NAME" sets the window's title to the text of that key
    /// in the app's resources (Properties.Resources of the program that runs).
    /// </summary>
    public static class Localize
    {
        public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached(
            "Key", typeof(string), typeof(Localize), new PropertyMetadata(null, OnKeyChanged));

        public static string GetKey(DependencyObject element)
        {
            return (string)element.GetValue(KeyProperty);
        }

        public static void SetKey(DependencyObject element, string value)
        {
            element.SetValue(KeyProperty, value);
        }

        private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var app = Assembly.GetEntryAssembly();
            if (d is Window window && e.NewValue is string key && app != null)
            {
                var resources = new ResourceManager(app.EntryPoint.DeclaringType.Namespace + ".Properties.Resources", app);
                window.Title = resources.GetString(key) ?? key;
            }
        }
    }
}
