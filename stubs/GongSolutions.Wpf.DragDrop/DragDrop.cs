// Stand-in for GongSolutions.Wpf.DragDrop: the drop target contract the suite's view models
// implement (no XAML attaches them, so nothing calls them). Only the members the suite names;
// written from their users.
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

    /// <summary>Named by a using alias of the main app.</summary>
    public static class DragDrop
    {
    }
}
