using ICSharpCode.AvalonEdit;
using System.Windows.Documents;

namespace ZENVOFEN.Edit.Helper
{
    /// <summary>
    /// The editor's document as a FlowDocument for printing.
    /// </summary>
    public static class DocumentPrinter
    {
        /// <summary>
        /// One paragraph in the editor's font, a line break after each line but the last.
        /// </summary>
        public static FlowDocument CreateFlowDocumentForEditor(TextEditor editor)
        {
            var paragraph = new Paragraph();
            var lines = editor.Document.Text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                paragraph.Inlines.Add(new Run(lines[i].TrimEnd('\r')));
                if (i < lines.Length - 1)
                {
                    paragraph.Inlines.Add(new LineBreak());
                }
            }
            return new FlowDocument(paragraph) { FontFamily = editor.FontFamily, FontSize = editor.FontSize };
        }
    }
}
