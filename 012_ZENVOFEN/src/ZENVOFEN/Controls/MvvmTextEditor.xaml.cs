/*
 * Extends the AvalonEdit editor so a view model can drive it through bindable dependency
 * properties. Search options and texts are plain properties read at action time. Changing
 * DoFindText, DoReplaceText, DoReplaceAllText or PrintDocument runs the matching action, and
 * failures are shown in a message box. After each typed character the word before the caret is
 * looked up in a keyword table chosen by file extension, and any matches fill a completion popup.
 * CodeFolding installs or removes brace folding, and ScrapPadFileName turns the editor into a
 * scrap pad that saves its text on every change and offers no completion.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using MAMPCore.Utility;
using ZENVOFEN.Edit.Helper;
using ZENVOFEN.Model;
using ZENVOFEN.Utility;
using ZENVOFEN.ViewModels;
using ZENVOFEN.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Printing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Xps;


namespace ZENVOFEN.Controls
{
    public class MvvmTextEditor : TextEditor, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the newest completion popup, including one still being filled. TextEntering uses
        /// it to commit a selection. Each window's Closed handler clears it only if it still holds
        /// that window, so a newer popup is not dropped.
        /// </summary>
        private CompletionWindow completionWindow;
        /// <summary>
        /// Tail of a chain of scrap-pad saves. Each text change appends one continuation, so saves
        /// run one at a time in the order of the edits. It starts completed so the first save can
        /// run at once.
        /// </summary>
        private Task scrapPadSave = Task.CompletedTask;

        /// <summary>
        /// Search Dependencys
        /// </summary>
        public bool cbSearchUp
        {
            get => (bool)GetValue(cbSearchUpProperty);
            set => SetValue(cbSearchUpProperty, value);
        }
        /// <summary>
        /// The five cb* flags default to false and are read only inside GetRegEx, at the moment a
        /// search is built. Changing them never starts a search by itself.
        /// </summary>
        public static readonly DependencyProperty cbSearchUpProperty =
          DependencyProperty.Register("cbSearchUp", typeof(bool),
                                      typeof(MvvmTextEditor), new PropertyMetadata(false));
        public bool cbCaseSensitive
        {
            get => (bool)GetValue(cbCaseSensitiveProperty);
            set => SetValue(cbCaseSensitiveProperty, value);
        }
        public static readonly DependencyProperty cbCaseSensitiveProperty =
          DependencyProperty.Register("cbCaseSensitive", typeof(bool),
                                      typeof(MvvmTextEditor), new PropertyMetadata(false));
        public bool cbRegex
        {
            get => (bool)GetValue(cbRegexProperty);
            set => SetValue(cbRegexProperty, value);
        }
        public static readonly DependencyProperty cbRegexProperty =
          DependencyProperty.Register("cbRegex", typeof(bool),
                                      typeof(MvvmTextEditor), new PropertyMetadata(false));
        public bool cbWildcards
        {
            get => (bool)GetValue(cbWildcardsProperty);
            set => SetValue(cbWildcardsProperty, value);
        }
        public static readonly DependencyProperty cbWildcardsProperty =
          DependencyProperty.Register("cbWildcards", typeof(bool),
                                      typeof(MvvmTextEditor), new PropertyMetadata(false));
        public bool cbWholeWord
        {
            get => (bool)GetValue(cbWholeWordProperty);
            set => SetValue(cbWholeWordProperty, value);
        }
        public static readonly DependencyProperty cbWholeWordProperty =
          DependencyProperty.Register("cbWholeWord", typeof(bool),
                                      typeof(MvvmTextEditor), new PropertyMetadata(false));
        public string FindText
        {
            get => (string)GetValue(FindTextProperty);
            set => SetValue(FindTextProperty, value);
        }
        /// <summary>
        /// Holds the pattern used by find, replace and replace all. Its change callback is empty,
        /// so editing the search text only stores it.
        /// </summary>
        public static readonly DependencyProperty FindTextProperty =
          DependencyProperty.Register("FindText", typeof(string),
                                      typeof(MvvmTextEditor), new PropertyMetadata(null, onFindTextChanged));
        private static void onFindTextChanged(DependencyObject d,
                                              DependencyPropertyChangedEventArgs e)
        {
        }
        public string ReplaceText
        {
            get => (string)GetValue(ReplaceTextProperty);
            set => SetValue(ReplaceTextProperty, value);
        }
        /// <summary>
        /// The replacement string used by both Replace and ReplaceAll. It is inserted literally, so
        /// regex group references such as $1 are not expanded.
        /// </summary>
        public static readonly DependencyProperty ReplaceTextProperty =
          DependencyProperty.Register("ReplaceText", typeof(string),
                                      typeof(MvvmTextEditor), new PropertyMetadata(null, onReplaceTextChanged));
        private static void onReplaceTextChanged(DependencyObject d,
                                                 DependencyPropertyChangedEventArgs e)
        {
        }
        public string ReplaceAllText
        {
            get => (string)GetValue(ReplaceAllTextProperty);
            set => SetValue(ReplaceAllTextProperty, value);
        }
        public static readonly DependencyProperty ReplaceAllTextProperty =
          DependencyProperty.Register("ReplaceAllText", typeof(string),
                                      typeof(MvvmTextEditor), new PropertyMetadata(null, onReplaceAllTextChanged));
        private static void onReplaceAllTextChanged(DependencyObject d,
                                                    DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// View
        /// </summary>
        public FileBaseViewModel FileView
        {
            get => (FileBaseViewModel)GetValue(FileViewProperty);
            set => SetValue(FileViewProperty, value);
        }
        /// <summary>
        /// Read by the Ctrl+wheel handler. Font zooming works only when the bound object is a
        /// FileViewModel.
        /// </summary>
        public static readonly DependencyProperty FileViewProperty =
          DependencyProperty.Register("FileView", typeof(FileBaseViewModel),
                                      typeof(MvvmTextEditor), new PropertyMetadata(null, OnFileViewModelChanged));
        private static void OnFileViewModelChanged(DependencyObject d,
                                                   DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Search and Replace
        /// </summary>
        public string DoFindText
        {
            get => (string)GetValue(DoFindTextProperty);
            set => SetValue(DoFindTextProperty, value);
        }
        /// <summary>
        /// Works as a trigger: its value is never read. WPF calls the change callback only when the
        /// value actually changes, so the view model must assign a different value each time to run
        /// another search.
        /// </summary>
        public static readonly DependencyProperty DoFindTextProperty =
          DependencyProperty.Register("DoFindText", typeof(string),
                                      typeof(MvvmTextEditor), new PropertyMetadata(null, onDoFindTextChanged));
        private static void onDoFindTextChanged(DependencyObject d,
                                                DependencyPropertyChangedEventArgs e)
        {
            if (!(d is MvvmTextEditor editor)) return;
            var textToFind = editor.GetValue(FindTextProperty) as string;
            try
            {
                // FindNext throws when nothing matches anywhere in the text, and so does a null or
                // invalid pattern. All of these end in the warning box below.
                FindNext(textToFind, editor);
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    MessageBox.Show(ex.Message.ToString(),
                                    "Search",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                }
            }
        }
        public string DoReplaceText
        {
            get => (string)GetValue(DoReplaceTextProperty);
            set => SetValue(DoReplaceTextProperty, value);
        }
        public static readonly DependencyProperty DoReplaceTextProperty =
          DependencyProperty.Register("DoReplaceText", typeof(string),
                                      typeof(MvvmTextEditor), new PropertyMetadata(null, onDoReplaceTextChanged));
        private static void onDoReplaceTextChanged(DependencyObject d,
                                                   DependencyPropertyChangedEventArgs e)
        {
            if (!(d is MvvmTextEditor editor)) return;
            // The Replace button reuses the find pattern together with ReplaceText.
            var textToFind = editor.GetValue(FindTextProperty) as string;
            var replaceText = editor.GetValue(ReplaceTextProperty) as string;
            try
            {
                // Replace also ends by calling FindNext, so a missing next match is reported here
                // as well.
                Replace(textToFind, replaceText, editor);
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    MessageBox.Show(ex.Message.ToString(),
                                    "Replace",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                }
            }
        }
        public string DoReplaceAllText
        {
            get => (string)GetValue(DoReplaceAllTextProperty);
            set => SetValue(DoReplaceAllTextProperty, value);
        }
        public static readonly DependencyProperty DoReplaceAllTextProperty =
          DependencyProperty.Register("DoReplaceAllText", typeof(string),
                                      typeof(MvvmTextEditor), new PropertyMetadata(null, onDoReplaceAllTextChanged));
        private static void onDoReplaceAllTextChanged(DependencyObject d,
                                                      DependencyPropertyChangedEventArgs e)
        {
            if (!(d is MvvmTextEditor editor)) return;
            var textToFind = editor.GetValue(FindTextProperty) as string;
            var replaceText = editor.GetValue(ReplaceTextProperty) as string;
            try
            {
                // ReplaceAll first asks the user to confirm and does nothing on Cancel. Regex
                // errors come back here as a warning.
                ReplaceAll(textToFind, replaceText, editor);
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    MessageBox.Show(ex.Message.ToString(),
                                    "Replace",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// CaretOffset für den Mvvm
        /// </summary>
        public static DependencyProperty CaretOffsetProperty =
          DependencyProperty.Register(
                  "CaretOffset",
                  typeof(int),
                  typeof(MvvmTextEditor),
                  new PropertyMetadata(
                          (obj, args) =>
                          {
                              // Pushes a bound value into the real caret. The CLR CaretOffset
                              // property below reads and writes only the base editor, so caret
                              // moves made by the user are not written back to this dependency
                              // property or its binding.
                              MvvmTextEditor target = (MvvmTextEditor)obj;
                              target.CaretOffset = (int)args.NewValue;
                          }
                     )
              );

        public bool CodeFolding
        {
            get => (bool)GetValue(CodeFoldingProperty);
            set => SetValue(CodeFoldingProperty, value);
        }
        /// <summary>
        /// Toggling CodeFolding installs or removes folding through onSourceChanged.
        /// </summary>
        public static readonly DependencyProperty CodeFoldingProperty =
          DependencyProperty.Register("CodeFolding", typeof(bool),
                                      typeof(MvvmTextEditor), new PropertyMetadata(false, onSourceChanged));

        public string FileNameEx
        {
            get => (string)GetValue(FileNameExProperty);
            set => SetValue(FileNameExProperty, value);
        }
        /// <summary>
        /// Holds the file name whose extension chooses the completion token pattern and keyword
        /// table in TextArea_TextEntered. It defaults to an empty string.
        /// </summary>
        public static readonly DependencyProperty FileNameExProperty =
          DependencyProperty.Register("FileNameEx", typeof(string),
                                      typeof(MvvmTextEditor), new PropertyMetadata(string.Empty, onFileNameExChanged));
        private static void onFileNameExChanged(DependencyObject d,
                                                DependencyPropertyChangedEventArgs e)
        {
            var editor = (MvvmTextEditor)d;
        }

        private static void onSourceChanged(DependencyObject d,
                                            DependencyPropertyChangedEventArgs e)
        {
            _ = (bool)d.GetValue(CodeFoldingProperty);

            var editor = (MvvmTextEditor)d;
            // A non-null service is treated as folding already being installed. The same lookup is
            // how the off branch finds the manager to remove.
            var fm = editor.TextArea.TextView.Services.GetService(typeof(FoldingManager));
            if ((bool)e.NewValue)
            {
                if (fm == null)
                {
                    // Foldings are computed once here, from brace pairs in the current document.
                    // Nothing in this class refreshes them on later edits.
                    var foldingManager = FoldingManager.Install(editor.TextArea);
                    var foldingStrategy = new BraceFoldingStrategy();
                    foldingStrategy.UpdateFoldings(foldingManager, editor.Document);
                }
                // Turning folding on when a manager already exists changes nothing.
                return;
            }
            if (fm == null) return;
            // Turning folding off when none was installed returns early above. Otherwise the found
            // manager is uninstalled.
            var z = fm as FoldingManager;
            if (z != null)
                FoldingManager.Uninstall(z);
        }

        public string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
            }
        }
        public int CaretOffset
        {
            get => base.CaretOffset;
            set => base.CaretOffset = value;
        }
        public TextArea MvvmTextArea => TextArea;

        /// <summary>
        /// Derived from the current text. OnTextChanged raises PropertyChanged for it so bindings
        /// to Length refresh on every edit.
        /// </summary>
        public int Length => Text.Length;

        protected override void OnTextChanged(EventArgs e)
        {
            // Raised before base.OnTextChanged fires TextChanged. So Length listeners are notified
            // before handlers such as the scrap-pad save run.
            RaisePropertyChanged("Length");
            base.OnTextChanged(e);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Printen des Editor Dokumentes
        /// </summary>
        public string PrintDocument
        {
            get => (string)GetValue(PrintDocumentProperty);
            set => SetValue(PrintDocumentProperty, value);
        }
        /// <summary>
        /// Another trigger property: any change prints the current editor content, and the string
        /// value is ignored.
        /// </summary>
        public static readonly DependencyProperty PrintDocumentProperty =
          DependencyProperty.Register("PrintDocument", typeof(string),
                                      typeof(MvvmTextEditor), new PropertyMetadata(null, onPrintDocumentChanged));
        private static void onPrintDocumentChanged(DependencyObject d,
                                                   DependencyPropertyChangedEventArgs e)
        {
            MvvmTextEditor editor = (MvvmTextEditor)d;
            // DocumentPrinter builds a FlowDocument from the editor, which DoThePrint then copies
            // and sends to the printer.
            var document = DocumentPrinter.CreateFlowDocumentForEditor(editor);
            DoThePrint(document);
        }
        private static void DoThePrint(FlowDocument document)
        {
            //Clone the source document's content into a new FlowDocument.
            //This is because the pagination for the printer needs to be
            //done differently than the pagination for the displayed page.
            //We print the copy, rather that the original FlowDocument.
            MemoryStream s = new MemoryStream();
            TextRange source = new TextRange(document.ContentStart, document.ContentEnd);
            source.Save(s, DataFormats.Xaml);
            // Rewinds the stream after saving, so Load reads the XAML from its start rather than
            // from the end.
            s.Position = 0;

            FlowDocument copy = new FlowDocument();
            TextRange dest = new TextRange(copy.ContentStart, copy.ContentEnd);
            dest.Load(s, DataFormats.Xaml);

            PrintDocumentImageableArea area = null;
            // Opens the system print dialog and fills area with the printer's imageable region.
            // Printing stops quietly if no writer or area comes back, for example when the dialog
            // is canceled.
            XpsDocumentWriter vv = PrintQueue.CreateXpsDocumentWriter(ref area);
            if (vv == null || area == null) return;
            var paginatorSource = ((IDocumentPaginatorSource)copy).DocumentPaginator;
            // Each page takes the full media size, and the margins below keep the text inside the
            // printable region.
            paginatorSource.PageSize = new Size(area.MediaSizeWidth, area.MediaSizeHeight);
            // Margins are at least 72 device-independent units (0.75 inch at 96 per inch) and grow
            // to the printer's non-printable border if that is wider. For example, with media
            // width 816, origin 18 and extent 780, the right margin is max(816 - (18 + 780), 72) =
            // max(18, 72) = 72.
            var margin = new Thickness(72);
            copy.PagePadding = new Thickness(
                                             Math.Max(area.OriginWidth, margin.Left),
                                             Math.Max(area.OriginHeight, margin.Top),
                                             Math.Max(area.MediaSizeWidth - (area.OriginWidth + area.ExtentWidth),
                                                      margin.Right),
                                             Math.Max(area.MediaSizeHeight - (area.OriginHeight + area.ExtentHeight),
                                                      margin.Bottom));

            // An infinite column width keeps each page a single column across the padded width.
            // Without it, FlowDocument may split wide pages into several columns.
            copy.ColumnWidth = double.PositiveInfinity;
            vv.Write(paginatorSource);
        }

        /// <summary>
        /// CodeHilighting Completitions
        /// </summary>
        private void TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            // Scrap pads never offer completion.
            if (ScrapPadWindow) return;


            // Caret lines are 1-based, so Line - 1 selects the caret's DocumentLine.
            var lastLineFromEnd = Document.Lines.ElementAt((sender as TextArea).Caret.Line - 1);
            var offset = Document.GetOffset((sender as TextArea).Caret.Position.Line,
                                            (sender as TextArea).Caret.Position.Column);
            // Takes the text from the start of the caret's line up to the caret. For example, "
            // echo fo" with the caret after "fo" gives lineText "  echo fo".
            var lineText = Document.GetText(lastLineFromEnd.Offset, offset - lastLineFromEnd.Offset);

            var @extension = GetValue(FileNameExProperty) as string;
            // The derived extension decides both the token pattern and the keyword table. Matching
            // uses EndsWith, so any extension ending in "htm" or "html" takes the HTML path.
            @extension = FileManager.GetFileNameExtension(@extension);
            string[] words;
            if (@extension.EndsWith("htm") || @extension.EndsWith("html"))
            {
                // For HTML, a token is "<", an optional "/", an optional "!" and an optional tag
                // name. For example, "<div><sp" yields "<div" and "<sp", so the search text
                // becomes "<sp".
                words = (from Match m in Regex.Matches(lineText,
                                                       @"<[\/]?([!])?([A-Z][A-Z0-9]*)?",
                                                       RegexOptions.IgnoreCase)
                         select m.Value).ToArray();
            }
            else
            {
                // Otherwise tokens are runs of word characters. For example, "  echo fo" yields
                // "echo" and "fo", and completion searches for "fo".
                words = (from Match m in Regex.Matches(lineText, @"\w+") select m.Value).ToArray();
            }

            // Completion is offered only when the line text before the caret ends with the last token, so nothing
            // pops up while typing in the middle of a line.
            if (words.Length == 0 || !lineText.EndsWith(words[^1])) return;

            var searchtext = words[^1];

            // A new window replaces any earlier one in the field before it is filled. The local
            // copy lets the continuation check whether a later keystroke has replaced it
            // meanwhile.
            completionWindow = new(TextArea) { Width = 250 };
            var window = completionWindow;
            var data = window.CompletionList.CompletionData;
            // Prefix filtering of the keyword table runs off the UI thread. Showing the window and
            // wiring its events happen in the continuation on the UI thread.
            Task.Factory.StartNew(() =>
            {
                List<KeyValuePair<string, string>> list;
                if (@extension.EndsWith("htm") || @extension.EndsWith("html"))
                {
                    // StartsWith with a string argument is case-sensitive, so "Fo" does not match
                    // a key "for".
                    list = (from pv in SourceMetaData.HTMLSourceBase.AsParallel()
                            where pv.Key.StartsWith(searchtext)
                            select pv).ToList();
                }
                else if (@extension.EndsWith("js"))
                {
                    list = (from pv in SourceMetaData.JavaScriptSourceBase.AsParallel()
                            where pv.Key.StartsWith(searchtext)
                            select pv).ToList();
                }
                else if (@extension.EndsWith("pl"))
                {
                    list = (from pv in SourceMetaData.PerlSourceBase.AsParallel()
                            where pv.Key.StartsWith(searchtext)
                            select pv).ToList();
                }
                else if (@extension.EndsWith("py"))
                {
                    list = (from pv in SourceMetaData.PythonSourceBase.AsParallel()
                            where pv.Key.StartsWith(searchtext)
                            select pv).ToList();
                }
                else if (@extension.EndsWith("rb"))
                {
                    list = (from pv in SourceMetaData.RubySourceBase.AsParallel()
                            where pv.Key.StartsWith(searchtext)
                            select pv).ToList();
                }
                else
                {
                    // Any extension not matched above, including an empty one, uses the PHP table.
                    list = (from pv in SourceMetaData.PHPSourceBase.AsParallel()
                            where pv.Key.StartsWith(searchtext)
                            select pv).ToList();
                }

                // Each matching key/value pair becomes one completion entry.
                foreach (var keyValuePair in list)
                    data.Add(new EditorCompletitionData(keyValuePair.Key, keyValuePair.Value));
            }).ContinueWith(continuaton =>
            {
                // The window appears only if there are entries and no newer keystroke has replaced
                // it. For example, typing "ab" quickly can create windows for "a" and "b"; if the
                // "a" continuation runs after the "b" window exists, the "a" window is never
                // shown.
                if (data.Count > 0 && completionWindow == window)
                    window.Show();
                // Clears the field only when this window is still the current one.
                window.Closed += delegate
                {
                    if (completionWindow == window) completionWindow = null;
                };
                // On insertion with a selected item, removes the typed token that ends at the
                // caret offset captured when the window was created. For example, with offset 120
                // and token "fo", the two characters at 118 to 119 are deleted.
                window.CompletionList.InsertionRequested += delegate(object sn, EventArgs insertionArgs)
                {
                    if (sn is not CompletionList list) return;
                    if (list.SelectedItem == null) return;
                    var entry = words[^1];
                    int start = offset - entry.Length;
                    Document.Replace(start, entry.Length, string.Empty);
                };
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        #region Search and Replace
        static bool FindNext(string textToFind,
                             MvvmTextEditor editor)
        {
            var regex = GetRegEx(textToFind, editor);
            // Searching down starts after the current selection, so the same match is not found
            // again. Searching up starts at the selection start, from which a right-to-left regex
            // scans backwards. For example, in "a b a" with the first "a" selected, a downward
            // search starts at 1 and selects index 4.
            int selStart = regex.Options.HasFlag(RegexOptions.RightToLeft)
                             ? editor.SelectionStart
                             : editor.SelectionStart + editor.SelectionLength;
            var match = regex.Match(editor.Text, selStart);
            if (!match.Success)  // start again from beginning or end
            {
                if (regex.Options.HasFlag(RegexOptions.RightToLeft))
                {
                    // A right-to-left retry starts at the end of the text, so the search wraps
                    // from the top to the bottom.
                    match = regex.Match(editor.Text, editor.Text.Length);
                }
                else
                {
                    match = regex.Match(editor.Text, 0);
                }
            }
            if (match.Success)
            {
                // Selects the match and scrolls to the line and column of its start.
                editor.Select(match.Index, match.Length);
                TextLocation loc = editor.Document.GetLocation(match.Index);
                editor.ScrollTo(loc.Line, loc.Column);
            }
            else
            {
                // Finding nothing anywhere throws instead of returning false. So any call that
                // returns has found a match, and the message reaches the user through the callers'
                // catch blocks.
                throw new Exception("No matches found in current document.");
            }

            return match.Success;
        }
        /// <summary>
        /// leftToRight suppresses the search-up flag. ReplaceAll needs this because its offset
        /// bookkeeping assumes matches in ascending order.
        /// </summary>
        static Regex GetRegEx(string textToFind,
                              MvvmTextEditor editor,
                              bool leftToRight = false)
        {
            RegexOptions opt = RegexOptions.None;
            if ((bool)editor.GetValue(cbSearchUpProperty) && !leftToRight)
                opt |= RegexOptions.RightToLeft;
            if (!(bool)editor.GetValue(cbCaseSensitiveProperty))
                opt |= RegexOptions.IgnoreCase;

            // In regex mode the text is used as written, and the wildcard and whole-word options
            // are ignored. A null pattern throws here or in Regex.Escape, and the caller shows the
            // message.
            if ((bool)editor.GetValue(cbRegexProperty))  // Search text is a regular expression
                return new Regex(textToFind, opt);
            // Search text is plain text
            string pattern = Regex.Escape(textToFind);
            if ((bool)editor.GetValue(cbWildcardsProperty))
            {
                // Regex.Escape turns "*" into "\*" and "?" into "\?", and these are then made into
                // ".*" and ".". For example, "f*o?" becomes "f\*o\?" and then "f.*o.".
                pattern = pattern.Replace("\\*", ".*").Replace("\\?", ".");
            }

            // Wraps the pattern in word boundaries. For example, "cat" matches in "a cat" but not
            // in "concat".
            if ((bool)editor.GetValue(cbWholeWordProperty))
                pattern = "\\b" + pattern + "\\b";

            return new Regex(pattern, opt);
        }
        static void Replace(string textToFind,
                            string replaceText,
                            MvvmTextEditor editor)
        {
            var regex = GetRegEx(textToFind, editor);
            // The pattern is run against the selected text alone, so anchors and word boundaries
            // are judged at the edges of the selection.
            var selectedText = editor.Text.Substring(editor.SelectionStart, editor.SelectionLength);
            var match = regex.Match(selectedText);
            bool bDidReplaceOccur = false;
            // Replaces only when the whole selection matches. For example, with pattern "fo" and
            // selection "foo", the match length 2 is not 3, so nothing is replaced and the call
            // just moves on to the next match, which a second Replace then replaces.
            if (match.Success && match.Index == 0 && match.Length == selectedText.Length)
            {
                editor.Document.Replace(editor.SelectionStart, editor.SelectionLength, replaceText);
                bDidReplaceOccur = true;
            }

            // Always searches on after any replacement, selecting the next match for the following
            // Replace. If none remains, the exception from FindNext ends up in the caller's
            // message box.
            if (!FindNext(textToFind, editor) && !bDidReplaceOccur)
                SystemSounds.Beep.Play();
        }
        static void ReplaceAll(string textToFind,
                               string replaceText,
                               MvvmTextEditor editor)
        {
            if (MessageBox.Show("Are you sure you want to Replace All occurences of \"" + textToFind + "\" with \"" + replaceText + "\"?",
                                "Replace All", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK) return;
            // Matches are taken from the text as it was before any change, and every match is
            // collected before the edits shift positions. index therefore holds the total length
            // change so far, which is added to each original offset.
            var regex = GetRegEx(textToFind, editor, true);
            int index = 0;
            // Wraps all replacements in one document update. finally ends that update even if a
            // replacement throws.
            editor.BeginChange();
            try
            {
                foreach (Match m in regex.Matches(editor.Text))
                {
                    // For example, in "a-a-a" with pattern "a" and replacement "bb", the edits
                    // land at 0, then 2+1=3, then 4+2=6, giving "bb-bb-bb".
                    editor.Document.Replace(index + m.Index, m.Length, replaceText);
                    index += replaceText.Length - m.Length;
                }
            }
            finally
            {
                editor.EndChange();
            }
        }
        #endregion

        public MvvmTextEditor()
        {
            // TextEntering fires before a typed character is inserted and can commit an open
            // popup. TextEntered fires after insertion and opens a new one.
            TextArea.TextEntering += TextArea_TextEntering;
            TextArea.TextEntered += TextArea_TextEntered;
            TextChanged += MvvmTextEditor_TextChanged;
        }

        private void MvvmTextEditor_TextChanged(object sender, EventArgs e)
        {
            // Only a scrap-pad editor saves on change.
            if (sender is not MvvmTextEditor editor || !editor.ScrapPadWindow) return;
            // The text and file name are read on the UI thread now. The background save then
            // writes this snapshot even if later edits follow.
            var text = editor.Document.Text;
            var filenametosave = editor.GetValue(ScrapPadFileNameProperty) as string;
            // Default continuations also run after a failed one, so one failed save does not stop
            // later saves. Empty text and a null file name are skipped. With three quick edits,
            // three saves run in order and the last writes the final text.
            scrapPadSave = scrapPadSave.ContinueWith(_ =>
            {
                if (!string.IsNullOrEmpty(text) && filenametosave != null)
                {
                    FileManager.SaveTextToFile(filenametosave, text, null);
                }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// override der OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The zoom handler is attached only while the control is loaded and removed when it is
            // unloaded.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object obj, RoutedEventArgs args)
        {
            PreviewMouseWheel += textEditor_PreviewMouseWheel;
        }

        private void OnUnloaded(object obj, RoutedEventArgs args)
        {
            PreviewMouseWheel -= textEditor_PreviewMouseWheel;
        }

        private void TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            // Typing a character that cannot be part of a word while the popup is open asks the
            // list to insert its current selection; letters and digits go on into the word.
            if (e.Text.Length > 0 && completionWindow != null && !char.IsLetterOrDigit(e.Text[0])) completionWindow.CompletionList.RequestInsertion(e);
        }

        void textEditor_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Requires Ctrl alone; Ctrl+Shift does not zoom. The event is not marked handled, so
            // it keeps routing.
            if (Keyboard.Modifiers != ModifierKeys.Control) return;
            if (GetValue(FileViewProperty) is not FileViewModel test) return;
            // A positive delta enlarges the font by one step. Zero or a negative delta shrinks it.
            if (e.Delta > 0)
            {
                test.FontSizeText++;
            }
            else
            {
                test.FontSizeText--;
            }
        }

        /// <summary>
        /// ScrapPad
        /// </summary>
        public string ScrapPadFileName
        {
            get => (string)GetValue(ScrapPadFileNameProperty);
            set => SetValue(ScrapPadFileNameProperty, value);
        }
        public static readonly DependencyProperty ScrapPadFileNameProperty =
          DependencyProperty.Register("ScrapPadFileName", typeof(string),
                                      typeof(MvvmTextEditor), new PropertyMetadata(null, onScrapPadFileNameChanged));
        private static void onScrapPadFileNameChanged(DependencyObject d,
                                                      DependencyPropertyChangedEventArgs e)
        {
            // Any change to ScrapPadFileName, even to null, marks the editor as a scrap pad.
            // Nothing in this class clears the flag, and with a null name saves are skipped.
            MvvmTextEditor editor = (MvvmTextEditor)d;
            editor.ScrapPadWindow = true;
        }
        private bool ScrapPadWindow { get; set; }
    }
}
