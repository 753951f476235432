using System.Windows.Input;
using ZENVOFEN.Commands;
using ZENVOFEN.ViewModels;

namespace ZENVOFEN.Edit.Languages
{
    /// <summary>
    /// An entry of the editor's language menu.
    /// </summary>
    public interface IMenuItemEx
    {
        string Header { get; set; }
        bool IsSeparator { get; set; }
        FileViewModel fmv { get; set; }
        ICommand Command { get; }
    }

    /// <summary>
    /// A highlighting language of the menu; choosing it sets the document's language.
    /// </summary>
    public class LangaugeMenuItem : IMenuItemEx
    {
        private ICommand _command;

        public string Header { get; set; }

        public bool IsSeparator { get; set; }

        public FileViewModel fmv { get; set; }

        public ICommand Command
        {
            get { return _command ?? (_command = new RelayCommand(p => fmv.EditorLanguageSelected = Header, p => fmv != null && !IsSeparator)); }
        }
    }
}
