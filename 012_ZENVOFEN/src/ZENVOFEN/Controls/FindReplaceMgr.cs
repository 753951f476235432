using System;

namespace ZENVOFEN.Controls
{
    /// <summary>
    /// The find and replace dialog's model: the text to find and its replacement, handed to an
    /// editor through its search properties (FindText, ReplaceText), each request with a new value
    /// of the editor's Do* property so that it runs. The editor's own options (case, whole word,
    /// regular expression, wildcards, direction) apply.
    /// </summary>
    public class FindReplaceMgr
    {
        private readonly MvvmTextEditor Editor;

        public FindReplaceMgr(MvvmTextEditor editor)
        {
            Editor = editor;
        }

        public string TextToFind { get; set; }

        public string ReplacementText { get; set; }

        /// <summary>
        /// Selects the next match; with invertLeftRight this once in the other direction.
        /// </summary>
        public void FindNext(bool invertLeftRight)
        {
            if (!SetTexts()) return;
            var searchUp = Editor.cbSearchUp;
            Editor.cbSearchUp = searchUp ^ invertLeftRight;
            Editor.DoFindText = NewRequest();
            Editor.cbSearchUp = searchUp;
        }

        /// <summary>
        /// Replaces the selection when it is a match, then selects the next one.
        /// </summary>
        public void Replace()
        {
            if (!SetTexts()) return;
            Editor.DoReplaceText = NewRequest();
        }

        /// <summary>
        /// Replaces every match as one undo step. The editor asks before it does so, whatever
        /// askBefore says (the dialog passes true).
        /// </summary>
        public void ReplaceAll(bool askBefore)
        {
            if (!SetTexts()) return;
            Editor.DoReplaceAllText = NewRequest();
        }

        private bool SetTexts()
        {
            if (Editor == null || string.IsNullOrEmpty(TextToFind)) return false;
            Editor.FindText = TextToFind;
            Editor.ReplaceText = ReplacementText ?? string.Empty;
            return true;
        }

        private static string NewRequest() => Guid.NewGuid().ToString();
    }
}
