// Stand-in for the Telerik WPF controls the suite uses: a tray icon (the window's own notification
// area is not rebuilt: the icon is kept as state and a balloon shows nothing), a callout shape,
// a visual-tree search and zip archives made with the framework's System.IO.Compression. Only the
// members the suite calls; written from their callers.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadCallout : ContentControl
    {
        public Point ArrowAnchorPoint { get; set; }
        public Point ArrowBasePoint1 { get; set; }
        public Point ArrowBasePoint2 { get; set; }
    }

    public class NotifyIconPopupOpeningEventArgs : EventArgs
    {
        public FrameworkElement PopupWindow { get; set; }
        public bool IsInTaskbarOverflowPopup { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Point AnchorPoint { get; set; }

        public ScreenEdge TaskbarEdge { get; set; }
    }

    /// <summary>The screen edge the taskbar sits at.</summary>
    public enum ScreenEdge { Left, Top, Right, Bottom }

    public class RadNotifyIcon : Control
    {
        public Guid GuidItem { get; set; }
        public bool ShowTrayIcon { get; private set; }
        public ImageSource TrayIcon { get; }

        public event EventHandler<NotifyIconPopupOpeningEventArgs> PopupOpening;
        public event EventHandler BalloonTipClicked;

        public void AddIcon() => ShowTrayIcon = true;

        public void RemoveIcon() => ShowTrayIcon = false;

        public void ShowBalloonTip(string title, string text, object icon, bool respectQuietTime, bool playSound, int timeoutSeconds)
        {
        }
    }

    public static class ChildrenOfTypeExtensions
    {
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null) yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T found) yield return found;
                foreach (var deeper in child.ChildrenOfType<T>()) yield return deeper;
            }
        }
    }
}

namespace Telerik.Windows.Zip
{
    public enum CompressionLevel { Fastest }
}

namespace Telerik.Windows.Zip.Extensions
{
    public static class ZipFile
    {
        public static void CreateFromDirectory(string sourceDirectoryName, string destinationArchiveFileName, CompressionLevel compressionLevel, bool includeBaseDirectory)
        {
            System.IO.Compression.ZipFile.CreateFromDirectory(sourceDirectoryName, destinationArchiveFileName, System.IO.Compression.CompressionLevel.Fastest, includeBaseDirectory);
        }

        public static void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName)
        {
            System.IO.Compression.ZipFile.ExtractToDirectory(sourceArchiveFileName, destinationDirectoryName);
        }
    }
}
