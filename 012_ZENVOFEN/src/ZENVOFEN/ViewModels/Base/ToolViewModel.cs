namespace ZENVOFEN.ViewModels.Base
{
    /// <summary>
    /// A tool pane of the editor (file manager, log output), titled by its name.
    /// </summary>
    public class ToolViewModel : PaneViewModel
    {
        private bool _isVisible = true;
        private string _hostName;

        public ToolViewModel(string name)
        {
            Name = name;
            Title = name;
        }

        public string Name { get; private set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// The document root of the host whose files the tool shows.
        /// </summary>
        public string documentRoot { get; set; }

        /// <summary>
        /// The folder the editor opens its files from.
        /// </summary>
        public string EditorDocumentRoot { get; set; }

        /// <summary>
        /// The host whose files the tool shows.
        /// </summary>
        public string HostName
        {
            get { return _hostName; }
            set
            {
                if (_hostName != value)
                {
                    _hostName = value;
                    RaisePropertyChanged("HostName");
                }
            }
        }
    }
}
