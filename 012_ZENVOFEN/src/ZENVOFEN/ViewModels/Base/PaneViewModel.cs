using System.Windows.Media;

namespace ZENVOFEN.ViewModels.Base
{
    /// <summary>
    /// A pane of the editor (document or tool): its title, icon, the id that finds it again and
    /// whether it is the active document.
    /// </summary>
    public class PaneViewModel : ViewModelBase
    {
        public string Title { get; set; }

        public virtual ImageSource IconSource { get; protected set; }

        public string ContentId { get; set; }

        public bool IsActive { get; set; }
    }
}
