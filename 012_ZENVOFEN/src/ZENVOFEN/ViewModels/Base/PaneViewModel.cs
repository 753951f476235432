using System.Windows.Media;

namespace ZENVOFEN.ViewModels.Base
{
    /// <summary>
    /// A pane of the editor (document or tool): its title, icon and the id that finds it again.
    /// </summary>
    public class PaneViewModel : ViewModelBase
    {
        private string _title;
        private ImageSource _iconSource;
        private string _contentId;
        private bool _isSelected;
        private bool _isActive;

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        public virtual ImageSource IconSource
        {
            get { return _iconSource; }
            protected set
            {
                if (_iconSource != value)
                {
                    _iconSource = value;
                    RaisePropertyChanged("IconSource");
                }
            }
        }

        public string ContentId
        {
            get { return _contentId; }
            set
            {
                if (_contentId != value)
                {
                    _contentId = value;
                    RaisePropertyChanged("ContentId");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    RaisePropertyChanged("IsActive");
                }
            }
        }
    }
}
