// Stand-in for AvalonEdit's text document (ICSharpCode.AvalonEdit.Document): the text, its lines
// and offsets, replacing text and reporting changes. Only the members the suite calls; written
// from their callers.
using System;
using System.Collections.Generic;
using System.Text;

namespace ICSharpCode.AvalonEdit.Document
{
    public interface ITextSource
    {
        string Text { get; }

        int TextLength { get; }

        char GetCharAt(int offset);
    }

    public interface ISegment
    {
        int Offset { get; }

        int Length { get; }
    }

    public class TextSegment : ISegment
    {
        public int Offset { get; set; }

        public int Length { get; set; }
    }

    /// <summary>A line: its first offset, its length without the line break, its 1-based number.</summary>
    public class DocumentLine : ISegment
    {
        public int Offset { get; internal set; }

        public int Length { get; internal set; }

        public int LineNumber { get; internal set; }
    }

    public struct TextLocation
    {
        public TextLocation(int line, int column) { Line = line; Column = column; }

        public int Line { get; }

        public int Column { get; }
    }

    public class TextDocument : ITextSource
    {
        private readonly StringBuilder text;

        public TextDocument() : this(string.Empty) { }

        public TextDocument(string initialText) { text = new StringBuilder(initialText ?? string.Empty); }

        public event EventHandler TextChanged;

        public string Text
        {
            get => text.ToString();
            set => Replace(0, text.Length, value);
        }

        public int TextLength => text.Length;

        public char GetCharAt(int offset) => text[offset];

        public IList<DocumentLine> Lines
        {
            get
            {
                var lines = new List<DocumentLine>();
                int start = 0;
                for (int i = 0; i <= text.Length; i++)
                {
                    // Only '\n' ends a line in this stub. AvalonEdit also breaks a line at a lone
                    // '\r'.
                    if (i == text.Length || text[i] == '\n')
                    {
                        var end = i > start && text[i - 1] == '\r' ? i - 1 : i;
                        lines.Add(new DocumentLine { Offset = start, Length = end - start, LineNumber = lines.Count + 1 });
                        start = i + 1;
                    }
                }
                return lines;
            }
        }

        public DocumentLine GetLineByNumber(int number) => Lines[number - 1];

        /// <summary>
        /// The column is not clamped here, unlike AvalonEdit, which clamps it to the line's start
        /// or end.
        /// </summary>
        public int GetOffset(int line, int column) => GetLineByNumber(line).Offset + column - 1;

        public TextLocation GetLocation(int offset)
        {
            foreach (var line in Lines)
            {
                if (offset <= line.Offset + line.Length)
                {
                    return new TextLocation(line.LineNumber, offset - line.Offset + 1);
                }
            }
            var last = Lines[Lines.Count - 1];
            return new TextLocation(last.LineNumber, last.Length + 1);
        }

        public string GetText(ISegment segment) => text.ToString(segment.Offset, segment.Length);

        public string GetText(int offset, int length) => text.ToString(offset, length);

        public void Insert(int offset, string newText) => Replace(offset, 0, newText);

        public void Replace(int offset, int length, string newText)
        {
            text.Remove(offset, length);
            text.Insert(offset, newText ?? string.Empty);
            TextChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
