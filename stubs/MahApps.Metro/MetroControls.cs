// Stand-in for MahApps.Metro: MetroWindow is a plain WPF window, ProgressRing a plain control, and
// the message dialog is WPF's MessageBox with the buttons the dialog style asks for. Only the
// members the suite calls; written from their callers.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MahApps.Metro.Controls.Dialogs;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public MetroDialogSettings MetroDialogOptions { get; set; } = new MetroDialogSettings();

        /// <summary>Without the title bar the plain window has no border style.</summary>
        public bool ShowTitleBar
        {
            get => WindowStyle != WindowStyle.None;
            set => WindowStyle = value ? WindowStyle.SingleBorderWindow : WindowStyle.None;
        }
    }

    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ProgressRing), new PropertyMetadata(true));

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }
    }

    /// <summary>A panel that slides over the window: shown while IsOpen, hidden otherwise.</summary>
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(Flyout),
                new PropertyMetadata(false, (d, e) => ((Flyout)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MetroDialogColorScheme { Theme }

    public enum MessageDialogStyle { Affirmative, AffirmativeAndNegativeAndSingleAuxiliary }

    public enum MessageDialogResult { Negative, Affirmative, FirstAuxiliary }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; }
        public string NegativeButtonText { get; set; }
        public string FirstAuxiliaryButtonText { get; set; }
        public MetroDialogColorScheme ColorScheme { get; set; }
    }

    public static class DialogManager
    {
        /// <summary>Affirmative is OK (or Yes), Negative No, the auxiliary button Cancel.</summary>
        public static Task<MessageDialogResult> ShowMessageAsync(MetroWindow window, string title, string message,
            MessageDialogStyle style, MetroDialogSettings settings = null)
        {
            var buttons = style == MessageDialogStyle.Affirmative ? MessageBoxButton.OK : MessageBoxButton.YesNoCancel;
            var answer = MessageBox.Show(window, message, title, buttons);
            var result = answer == MessageBoxResult.OK || answer == MessageBoxResult.Yes ? MessageDialogResult.Affirmative
                : answer == MessageBoxResult.No ? MessageDialogResult.Negative : MessageDialogResult.FirstAuxiliary;
            return Task.FromResult(result);
        }
    }
}
