// Stand-in for GongSolutions.Wpf.DragDrop: a drop target attached to a control gets WPF's
// DragOver and Drop with the dragged data and sets the allowed effects. Only the members the
// suite calls; written from their callers.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        object Data { get; }

        DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public class DropInfo : IDropInfo
    {
        public DropInfo(DragEventArgs e)
        {
            Data = e.Data.GetFormats().Length > 0 ? e.Data.GetData(e.Data.GetFormats()[0]) : null;
        }

        public object Data { get; }

        public DragDropEffects Effects { get; set; }
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, (d, e) =>
            {
                if (d is UIElement element) element.AllowDrop = (bool)e.NewValue;
            }));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null, (d, e) =>
            {
                if (d is UIElement element && e.NewValue is IDropTarget target)
                {
                    element.DragOver += (s, a) => { var info = new DropInfo(a); target.DragOver(info); a.Effects = info.Effects; a.Handled = true; };
                    element.Drop += (s, a) => { var info = new DropInfo(a); target.Drop(info); a.Effects = info.Effects; a.Handled = true; };
                }
            }));

        public static bool GetIsDropTarget(DependencyObject obj) => (bool)obj.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(DependencyObject obj, bool value) => obj.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(DependencyObject obj) => (IDropTarget)obj.GetValue(DropHandlerProperty);

        public static void SetDropHandler(DependencyObject obj, IDropTarget value) => obj.SetValue(DropHandlerProperty, value);
    }
}
