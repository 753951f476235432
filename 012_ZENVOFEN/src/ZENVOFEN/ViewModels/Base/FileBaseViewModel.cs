using System.Windows.Input;

namespace ZENVOFEN.ViewModels.Base
{
    /// <summary>
    /// A document pane of the editor: a file with its path, dirty state, save and close.
    /// </summary>
    public abstract class FileBaseViewModel : PaneViewModel
    {
        public abstract string FilePath { get; protected set; }

        public abstract bool IsDirty { get; set; }

        public abstract ICommand SaveCommand { get; }

        public abstract ICommand CloseCommand { get; }
    }
}
