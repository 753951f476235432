using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using System;
using System.Windows.Media;

namespace ZENVOFEN.Edit.Helper
{
    /// <summary>
    /// One entry of the editor's completion list: a keyword and its description.
    /// </summary>
    public class EditorCompletitionData : ICompletionData
    {
        public EditorCompletitionData(string text, string description)
        {
            Text = text;
            Description = description;
        }

        public ImageSource Image => null;

        public string Text { get; }

        public object Content => Text;

        public object Description { get; }

        public double Priority => 0;

        /// <summary>
        /// The keyword takes the place of the completion segment.
        /// </summary>
        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Document.Replace(completionSegment.Offset, completionSegment.Length, Text);
        }
    }
}
