// Stand-in for AvalonEdit's editor (ICSharpCode.AvalonEdit, .Editing, .Folding, .CodeCompletion,
// .Highlighting): plain WPF controls over the document that keep the caret, the selection, typed
// text and completion entries. No text is drawn and nothing is coloured: the code editor
// is not rebuilt. Only the members the suite calls; written from their callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditorOptions
    {
        public bool ConvertTabsToSpaces { get; set; }

        public int IndentationSize { get; set; } = 4;
    }

    public class TextEditor : Control
    {
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(TextDocument), typeof(TextEditor), new PropertyMetadata(null, (d, e) =>
            {
                var editor = (TextEditor)d;
                if (e.OldValue is TextDocument old) old.TextChanged -= editor.DocumentTextChanged;
                if (e.NewValue is TextDocument now) now.TextChanged += editor.DocumentTextChanged;
                editor.TextArea.Document = (TextDocument)e.NewValue;
                editor.OnTextChanged(EventArgs.Empty);
            }));

        private int changeDepth;

        public TextEditor()
        {
            TextArea = new TextArea();
            Document = new TextDocument();
        }

        public TextArea TextArea { get; }

        public TextDocument Document
        {
            get => (TextDocument)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        public string Text
        {
            get => Document.Text;
            set => Document.Text = value;
        }

        public int CaretOffset
        {
            get => TextArea.Caret.Offset;
            set => TextArea.Caret.Offset = value;
        }

        public bool WordWrap { get; set; }

        public int SelectionStart { get; private set; }

        public int SelectionLength { get; private set; }

        public event EventHandler TextChanged;

        public void Select(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
            CaretOffset = start + length;
        }

        /// <summary>Nothing is drawn, so there is nothing to scroll.</summary>
        public void ScrollTo(int line, int column)
        {
        }

        /// <summary>
        /// This stub only counts, and TextChanged still fires on every change. AvalonEdit's
        /// BeginChange opens a document update that groups the changes into one undo step.
        /// </summary>
        public void BeginChange() => changeDepth++;

        public void EndChange() => changeDepth--;

        private void DocumentTextChanged(object sender, EventArgs e) => OnTextChanged(e);

        protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);
    }
}

namespace ICSharpCode.AvalonEdit.Rendering
{
    public class TextView
    {
        public ServiceContainer Services { get; } = new ServiceContainer();
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    using ICSharpCode.AvalonEdit.Rendering;

    public struct TextViewPosition
    {
        public TextViewPosition(int line, int column) { Line = line; Column = column; }

        public int Line { get; }

        public int Column { get; }
    }

    public class Caret
    {
        private readonly TextArea area;

        internal Caret(TextArea area) { this.area = area; }

        public int Offset { get; set; }

        public int Line => area.Document.GetLocation(Offset).Line;

        public int Column => area.Document.GetLocation(Offset).Column;

        public TextViewPosition Position => new TextViewPosition(Line, Column);
    }

    /// <summary>Typed text goes into the document at the caret, between TextEntering and TextEntered.</summary>
    public class TextArea : Control
    {
        public TextArea()
        {
            Caret = new Caret(this);
            Focusable = true;
        }

        public TextDocument Document { get; set; }

        public Caret Caret { get; }

        public TextView TextView { get; } = new TextView();

        public event TextCompositionEventHandler TextEntering;

        public event TextCompositionEventHandler TextEntered;

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            TextEntering?.Invoke(this, e);
            if (e.Handled || Document == null) return;
            // Typed text goes in at the caret and leaves any selection in place. AvalonEdit
            // replaces the selected text.
            Document.Insert(Caret.Offset, e.Text);
            Caret.Offset += e.Text.Length;
            TextEntered?.Invoke(this, e);
        }
    }
}

namespace ICSharpCode.AvalonEdit.Folding
{
    public class NewFolding
    {
        /// <summary>
        /// The end offset is dropped and never checked here. AvalonEdit keeps it as EndOffset and
        /// throws when it is below start.
        /// </summary>
        public NewFolding(int start, int end) { StartOffset = start; }

        public int StartOffset { get; set; }
    }

    /// <summary>Keeps a text area's foldings; installed as a service of its text view.</summary>
    public class FoldingManager
    {
        private readonly TextArea area;

        private FoldingManager(TextArea area) { this.area = area; }

        public static FoldingManager Install(TextArea textArea)
        {
            var manager = new FoldingManager(textArea);
            textArea.TextView.Services.AddService(typeof(FoldingManager), manager);
            return manager;
        }

        public static void Uninstall(FoldingManager manager)
        {
            manager.area.TextView.Services.RemoveService(typeof(FoldingManager));
        }

        /// <summary>Nothing is drawn, so the foldings are not kept.</summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
        }
    }
}

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    public class CompletionList : Control
    {
        public IList<ICompletionData> CompletionData { get; } = new ObservableCollection<ICompletionData>();

        public ICompletionData SelectedItem { get; set; }

        public event EventHandler InsertionRequested;

        public void RequestInsertion(EventArgs e) => InsertionRequested?.Invoke(this, e);
    }

    /// <summary>The chosen entry completes the text at the caret, then the window closes.</summary>
    public class CompletionWindow : Window
    {
        public CompletionWindow(TextArea textArea)
        {
            Content = CompletionList;
            CompletionList.InsertionRequested += (s, e) =>
            {
                // This stub always completes an empty segment at the caret. AvalonEdit's segment
                // runs from the window's StartOffset to its EndOffset.
                CompletionList.SelectedItem?.Complete(textArea, new TextSegment { Offset = textArea.Caret.Offset }, e);
                Close();
            };
        }

        public CompletionList CompletionList { get; } = new CompletionList();
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    /// <summary>The languages by name; a definition holds no colouring rules.</summary>
    public class HighlightingManager
    {
        private class Definition : IHighlightingDefinition
        {
            public string Name { get; set; }
        }

        private readonly List<IHighlightingDefinition> definitions = new List<IHighlightingDefinition>();

        public static HighlightingManager Instance { get; } = new HighlightingManager();

        private HighlightingManager()
        {
            RegisterHighlighting("PHP");
            RegisterHighlighting("HTML");
            RegisterHighlighting("JavaScript");
            RegisterHighlighting("CSS");
            RegisterHighlighting("XML");
            RegisterHighlighting("Python");
        }

        public ReadOnlyCollection<IHighlightingDefinition> HighlightingDefinitions => definitions.AsReadOnly();

        private void RegisterHighlighting(string name) => definitions.Add(new Definition { Name = name });

        public IHighlightingDefinition GetDefinition(string name) => definitions.FirstOrDefault(d => d.Name == name);
    }
}

namespace ICSharpCode.AvalonEdit.Utils
{
    /// <summary>Opens a text file's reader: a byte order mark decides the encoding, else the given default.</summary>
    public static class FileReader
    {
        public static System.IO.StreamReader OpenStream(System.IO.Stream stream, System.Text.Encoding defaultEncoding)
        {
            return new System.IO.StreamReader(stream, defaultEncoding, true);
        }
    }
}
