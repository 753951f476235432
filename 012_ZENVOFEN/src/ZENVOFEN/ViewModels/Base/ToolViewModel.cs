namespace ZENVOFEN.ViewModels.Base
{
    /// <summary>
    /// A tool pane of the editor (file manager, log output), titled by its name.
    /// </summary>
    public class ToolViewModel : PaneViewModel
    {
        public ToolViewModel(string name)
        {
            Title = name;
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
        public string HostName { get; set; }
    }
}
