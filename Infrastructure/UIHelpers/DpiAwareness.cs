namespace CommonServices.UIHelpers
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Attached property for windows: Enable="true" lays the window out on whole device pixels
    /// and draws its text for the display, so it stays sharp at every DPI setting.
    /// </summary>
    public static class DpiAwareness
    {
        public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached(
            "Enable", typeof(bool), typeof(DpiAwareness), new PropertyMetadata(false, OnEnableChanged));

        public static bool GetEnable(DependencyObject element)
        {
            return (bool)element.GetValue(EnableProperty);
        }

        public static void SetEnable(DependencyObject element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element && (bool)e.NewValue)
            {
                element.UseLayoutRounding = true;
                element.SnapsToDevicePixels = true;
                TextOptions.SetTextFormattingMode(element, TextFormattingMode.Display);
            }
        }
    }
}
