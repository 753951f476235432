using System.Windows;
using Infrastructure.Services;
using MAMPCore.Utility;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Edits one of the user's configuration templates (httpd.conf, my.ini, php.ini, ...). Save
    /// writes the file, sets templateSaved, runs the after-save handler and closes.
    /// </summary>
    public partial class EditorTemplates : Window
    {
        private readonly string path;
        private readonly NetworkHelper.HandleRequestInBoolOutVoid afterSave;

        public bool templateSaved { get; private set; }

        public EditorTemplates(IModel data, string path, NetworkHelper.HandleRequestInBoolOutVoid afterSave)
        {
            InitializeComponent();
            this.path = path;
            this.afterSave = afterSave;
            Title = FileManager.GetFileNameFromPath(path);
            editor.Text = FileManager.LoadTextFromFile(path);
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            FileManager.SaveTextToFile(path, editor.Text);
            templateSaved = true;
            afterSave?.Invoke(false);
            Close();
        }
    }
}
