/*
 * Opens a word-wrapped scratch text editor that loads its content from a per-user data file when
 * that file exists, or shows a fixed hint text otherwise.
 */
using MAMPCore.Settings;
using MAMPCore.Utility;
using ZENVOFEN.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;


namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for ScrapPadWindow.xaml
    /// </summary>
    public partial class ScrapPadWindow : WindowBase
    {
        public ScrapPadWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loading runs once the content is rendered, not in the constructor, when MyTextEditorNew
        /// has already been built.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            MyTextEditorNew.WordWrap = true;
            string path = Settings.GetCurrentUserScrapPadWindowFolder() + MAMPCore.Constants.ScrapPadDataFileName;
            // The path is handed to the editor in both branches, including when no file exists
            // yet.
            MyTextEditorNew.ScrapPadFileName = path;
            if (FileManager.FileExists(path))
            {
                string input = FileManager.LoadTextFromFile(path);
                MyTextEditorNew.Document = new TextDocument(input);
            }
            else
            {
                string input = "Drag as many text here as you want, and drag them back into your texts if needed.\n\n Forget about the clipboard, think Scrap Pad!";
                MyTextEditorNew.Document = new TextDocument(input);
            }
        }
    }
}
