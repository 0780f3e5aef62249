// Stand-in for NetOffice.WordApi: an in-memory Word. A document is one character stream
// (paragraph marks '\r', cell and row ends '\a', '\x01' for an inline shape, two marker characters
// around each content control) with anchors that move as text is inserted or deleted. No COM anywhere.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi.Enums
{
    public enum WdContentControlType { wdContentControlRichText = 0, wdContentControlText = 1, wdContentControlPicture = 2, wdContentControlComboBox = 3, wdContentControlDropdownList = 4, wdContentControlBuildingBlockGallery = 5, wdContentControlDate = 6, wdContentControlGroup = 7, wdContentControlCheckBox = 8 }

    public enum WdBuildingBlockTypes { wdTypeQuickParts = 1, wdTypeTables = 5 }

    public enum WdUnits { wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdLine = 5, wdStory = 6 }

    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }

    public enum WdColor { wdColorAutomatic = -16777216, wdColorBlack = 0, wdColorGray30 = 5000268, wdColorWhite = 16777215 }

    public enum WdAutoFitBehavior { wdAutoFitFixed = 0, wdAutoFitContent = 1, wdAutoFitWindow = 2 }

    public enum WdRowAlignment { wdAlignRowLeft = 0, wdAlignRowCenter = 1, wdAlignRowRight = 2 }

    public enum WdSaveFormat { wdFormatDocument = 0, wdFormatXML = 11, wdFormatXMLDocument = 12, wdFormatDocumentDefault = 16, wdFormatFlatXML = 19 }

    public enum XlRowCol { xlRows = 1, xlColumns = 2 }
}

namespace NetOffice.WordApi
{
    public delegate void Application_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
    public delegate void Application_DocumentChangeEventHandler();
    public delegate void Application_NewDocumentEventHandler(Document Doc);
    public delegate void Application_DocumentOpenEventHandler(Document Doc);
    public delegate void Application_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void Document_ContentControlOnEnterEventHandler(ContentControl ContentControl);
    public delegate void Document_ContentControlOnExitEventHandler(ContentControl ContentControl, ref bool Cancel);
    public delegate void Document_ContentControlBeforeDeleteEventHandler(ContentControl OldContentControl, bool InUndoRedo);
    public delegate void Document_ContentControlAfterAddEventHandler(ContentControl NewContentControl, bool InUndoRedo);

    /// <summary>A position in a document's text. A sticky anchor stays put when text is inserted exactly at it.</summary>
    internal class Anchor
    {
        internal int Pos;
        internal readonly bool Sticky;
        internal Anchor(int pos, bool sticky) { Pos = pos; Sticky = sticky; }
    }

    public class Application : COMObject
    {
        private readonly Documents _documents;
        private readonly Windows _windows;
        private Window _active;
        private readonly CommandBars _commandBars = new CommandBars();
        private int _created;

        public Application()
        {
            _documents = new Documents(this);
            _windows = new Windows(this);
            ScreenUpdating = true;
        }

        /// <summary>
        /// The version is fixed here, while Word reports the version that is installed.
        /// </summary>
        public string Version { get { return "16.0"; } }
        /// <summary>
        /// The build number is fixed here, while Word reports the build that is installed.
        /// </summary>
        public string Build { get { return "16.0.4266"; } }
        /// <summary>
        /// Gives the folder of the running program, while Word gives the folder where Word itself
        /// is installed.
        /// </summary>
        public string Path { get { return AppDomain.CurrentDomain.BaseDirectory; } }
        public Documents Documents { get { return _documents; } }
        public Windows Windows { get { return _windows; } }
        public CommandBars CommandBars { get { return _commandBars; } }
        public bool ScreenUpdating { get; set; }
        internal bool Visible { get; private set; }

        public Window ActiveWindow
        {
            get
            {
                if (_active == null)
                    throw new InvalidOperationException("This command is not available because no document is open.");
                return _active;
            }
        }

        public Document ActiveDocument { get { return ActiveWindow.Document; } }
        public Selection Selection { get { return ActiveWindow.Selection; } }

        public float InchesToPoints(float inches) { return inches * 72f; }

        public void Activate() { Visible = true; }

        public event Application_DocumentBeforeSaveEventHandler DocumentBeforeSaveEvent;
        public event Application_DocumentChangeEventHandler DocumentChangeEvent;
        public event Application_NewDocumentEventHandler NewDocumentEvent;
        public event Application_DocumentOpenEventHandler DocumentOpenEvent;
        public event Application_WindowSelectionChangeEventHandler WindowSelectionChangeEvent;

        internal string NextName() { return "Document" + (++_created); }

        internal void Opened(Document doc, bool isNew)
        {
            var window = new Window(doc);
            _windows.List.Add(window);
            _active = window;
            if (isNew)
            {
                if (NewDocumentEvent != null)
                    NewDocumentEvent(doc);
            }
            else if (DocumentOpenEvent != null)
                DocumentOpenEvent(doc);
            RaiseDocumentChange();
        }

        internal void Closed(Document doc)
        {
            _windows.List.RemoveAll(w => w.Document == doc);
            if (_active != null && _active.Document == doc)
                _active = _windows.List.LastOrDefault();
            RaiseDocumentChange();
        }

        internal void SetActive(Window window)
        {
            if (_active == window)
                return;
            _active = window;
            RaiseDocumentChange();
        }

        internal void RaiseDocumentChange()
        {
            if (DocumentChangeEvent != null)
                DocumentChangeEvent();
        }

        internal bool BeforeSave(Document doc, bool saveAsUI)
        {
            bool cancel = false;
            if (DocumentBeforeSaveEvent != null)
                DocumentBeforeSaveEvent(doc, ref saveAsUI, ref cancel);
            // The handler's SaveAsUI value is thrown away, so setting it never brings up a Save As
            // dialog as it would in Word; only Cancel takes effect.
            return !cancel;
        }

        internal void SelectionChanged(Selection selection)
        {
            if (WindowSelectionChangeEvent != null)
                WindowSelectionChangeEvent(selection);
        }
    }

    public class Documents : COMObject, IEnumerable
    {
        private readonly Application _app;
        internal readonly List<Document> List = new List<Document>();

        internal Documents(Application app) { _app = app; }

        public int Count { get { return List.Count; } }
        public Document this[object index] { get { return List[Convert.ToInt32(index) - 1]; } }
        public IEnumerator GetEnumerator() { return List.ToList().GetEnumerator(); }

        /// <summary>A new empty document in its own window.</summary>
        public Document Add()
        {
            var doc = new Document(_app, null);
            List.Add(doc);
            _app.Opened(doc, true);
            return doc;
        }

        /// <summary>Opens a document written by SaveAs, a .docx, a flat-OPC or WordprocessingML file, or plain text.</summary>
        public Document Open(object FileName)
        {
            string path = System.IO.Path.GetFullPath(Convert.ToString(FileName));
            Document open = List.FirstOrDefault(d => string.Equals(d.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                _app.SetActive(_app.Windows.List.First(w => w.Document == open));
                return open;
            }
            var doc = new Document(_app, path);
            WordXml.Load(doc, path);
            doc.Saved = true;
            List.Add(doc);
            _app.Opened(doc, false);
            return doc;
        }

        internal void Remove(Document doc)
        {
            List.Remove(doc);
            _app.Closed(doc);
        }
    }

    public class Windows : COMObject, IEnumerable
    {
        private readonly Application _app;
        internal readonly List<Window> List = new List<Window>();
        internal Windows(Application app) { _app = app; }
        public int Count { get { return List.Count; } }
        public Window this[object index] { get { return List[Convert.ToInt32(index) - 1]; } }
        public IEnumerator GetEnumerator() { return List.ToList().GetEnumerator(); }
        internal Application App { get { return _app; } }
    }

    public class Window : COMObject
    {
        internal Window(Document doc)
        {
            Document = doc;
            Selection = new Selection(this);
        }

        public Document Document { get; private set; }
        internal Selection Selection { get; private set; }
        internal Application Application { get { return Document.Application; } }
        public string Caption { get { return Alive().Document.Name; } }
        public int Index { get { return Application.Windows.List.IndexOf(Alive()) + 1; } }
        public void Activate() { Application.SetActive(Alive()); }

        private Window Alive()
        {
            if (!Application.Windows.List.Contains(this))
                throw new InvalidOperationException("The window has been closed.");
            return this;
        }
    }

    public class Document : COMObject
    {
        internal const char CcStart = '\uE000';
        internal const char CcEnd = '\uE001';
        internal const char CellMark = '\x07';
        internal const char ShapeMark = '\x01';
        internal const char TableStart = '\uE002';

        internal readonly StringBuilder Text = new StringBuilder("\r");
        private readonly List<WeakReference> _anchors = new List<WeakReference>();
        private int _purgeAt = 256;
        internal readonly List<ContentControl> Controls = new List<ContentControl>();
        internal readonly List<Bookmark> Marks = new List<Bookmark>();
        internal readonly List<Table> TableList = new List<Table>();
        internal readonly List<InlineShape> Shapes = new List<InlineShape>();
        private readonly CustomXMLParts _customXml;
        private bool _saved = true;

        internal Document(Application app, string path)
        {
            Application = app;
            FullName = path ?? app.NextName();
            SaveFormat = path == null ? (int)WdSaveFormat.wdFormatDocumentDefault : FormatOf(path);
            _customXml = new CustomXMLParts(() => Saved = false);
        }

        public Application Application { get; private set; }
        public string FullName { get; private set; }
        internal string Name { get { return System.IO.Path.GetFileName(FullName); } }
        public int SaveFormat { get; private set; }
        public bool Saved { get { return _saved; } set { _saved = value; } }
        public CustomXMLParts CustomXMLParts { get { return _customXml; } }
        public ContentControls ContentControls { get { return new ContentControls(this, null); } }
        public Bookmarks Bookmarks { get { return new Bookmarks(this, null); } }
        public InlineShapes InlineShapes { get { return new InlineShapes(this, null); } }
        /// <summary>The whole text of the document.</summary>
        public Range Content { get { return new Range(this, 0, Text.Length); } }

        public event Document_ContentControlOnEnterEventHandler ContentControlOnEnterEvent;
        public event Document_ContentControlOnExitEventHandler ContentControlOnExitEvent;
        public event Document_ContentControlBeforeDeleteEventHandler ContentControlBeforeDeleteEvent;
        public event Document_ContentControlAfterAddEventHandler ContentControlAfterAddEvent;

        /// <summary>Saves to its file; a document never saved goes to My Documents under its name.</summary>
        public void Save()
        {
            bool hasFile = File.Exists(FullName);
            if (!Application.BeforeSave(this, !hasFile))
                return;
            // A document that was never saved is written straight to My Documents as a .docx. Word
            // shows the Save As dialog in this case instead.
            string path = hasFile ? FullName
                : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Name + ".docx");
            Write(path, hasFile ? SaveFormat : (int)WdSaveFormat.wdFormatXMLDocument);
        }

        public void SaveAs(object FileName, object FileFormat = null)
        {
            if (!Application.BeforeSave(this, false))
                return;
            string path = System.IO.Path.GetFullPath(Convert.ToString(FileName));
            Write(path, FileFormat == null ? FormatOf(path) : Convert.ToInt32(FileFormat));
        }

        public void Close(object SaveChanges = null)
        {
            // SaveChanges is ignored, so nothing is saved and no prompt appears. Word saves,
            // discards or prompts as that argument asks.
            Application.Documents.Remove(this);
        }

        private void Write(string path, int format)
        {
            if (format == (int)WdSaveFormat.wdFormatXML || format == (int)WdSaveFormat.wdFormatFlatXML)
                File.WriteAllText(path, WordXml.FlatOpc(this, 0, Text.Length, true), Encoding.UTF8);
            else
                WordXml.SavePackage(this, path);
            FullName = path;
            SaveFormat = format;
            Saved = true;
        }

        private static int FormatOf(string path)
        {
            switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
            {
                case ".docx": return (int)WdSaveFormat.wdFormatXMLDocument;
                case ".xml": return (int)WdSaveFormat.wdFormatXML;
                default: return (int)WdSaveFormat.wdFormatDocument;
            }
        }

        #region text and anchors
        internal Anchor NewAnchor(int pos, bool sticky)
        {
            var anchor = new Anchor(Math.Max(0, Math.Min(pos, Text.Length)), sticky);
            if (_anchors.Count >= _purgeAt)
            {
                _anchors.RemoveAll(w => !w.IsAlive);
                _purgeAt = Math.Max(256, _anchors.Count * 2);
            }
            _anchors.Add(new WeakReference(anchor));
            return anchor;
        }

        private IEnumerable<Anchor> LiveAnchors()
        {
            foreach (WeakReference w in _anchors)
            {
                var a = w.Target as Anchor;
                if (a != null)
                    yield return a;
            }
        }

        /// <summary>Inserts raw characters; anchors after the point (or at it, unless sticky) move along.</summary>
        internal void InsertRaw(int pos, string s)
        {
            if (s.Length == 0)
                return;
            Text.Insert(pos, s);
            foreach (Anchor a in LiveAnchors())
            {
                if (a.Pos > pos || (a.Pos == pos && !a.Sticky))
                    a.Pos += s.Length;
            }
            _saved = false;
        }

        internal void RemoveRaw(int start, int end)
        {
            if (end <= start)
                return;
            Text.Remove(start, end - start);
            foreach (Anchor a in LiveAnchors())
            {
                if (a.Pos >= end)
                    a.Pos -= end - start;
                else if (a.Pos > start)
                    a.Pos = start;
            }
            _saved = false;
        }

        /// <summary>Plain text as it goes in: line breaks become paragraph marks, control characters are dropped.</summary>
        internal static string Clean(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;
            s = s.Replace("\r\n", "\r").Replace('\n', '\r');
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c >= ' ' || c == '\r' || c == '\t' || c == '\f' || c == '\v')
                {
                    if (c != CcStart && c != CcEnd && c != TableStart)
                        sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Deletes what lies in [start, end): content controls, tables and shapes wholly inside go with it;
        /// the marks of those only partly inside stay, and so does the last paragraph mark.
        /// </summary>
        internal void DeleteRegion(int start, int end)
        {
            end = Math.Min(end, Text.Length);
            if (end <= start)
                return;
            foreach (var cc in Controls.Where(c => c.StartMark >= start && c.EndMark < end).ToList())
                cc.Detach(false);
            foreach (var t in TableList.Where(t => t.Start >= start && t.End <= end).ToList())
                TableList.Remove(t);
            foreach (var s in Shapes.Where(s => s.Pos >= start && s.Pos < end).ToList())
                Shapes.Remove(s);
            var keep = new HashSet<int> { Text.Length - 1 };
            foreach (var cc in Controls)
            {
                keep.Add(cc.StartMark);
                keep.Add(cc.EndMark);
            }
            foreach (var t in TableList.Where(t => t.Start < end && t.End > start))
                foreach (int m in t.Marks())
                    keep.Add(m);
            int runEnd = end;
            for (int i = end - 1; i >= start - 1; i--)
            {
                if (i < start || keep.Contains(i))
                {
                    if (runEnd > i + 1)
                        RemoveRaw(i + 1, runEnd);
                    runEnd = i;
                }
            }
        }

        internal string TextOf(int start, int end)
        {
            var sb = new StringBuilder();
            for (int i = Math.Max(0, start); i < Math.Min(end, Text.Length); i++)
            {
                char c = Text[i];
                if (c != CcStart && c != CcEnd && c != TableStart)
                    sb.Append(c);
            }
            return sb.ToString();
        }

        internal bool IsParagraphEnd(int i)
        {
            char c = Text[i];
            return c == '\r' || c == '\f' || c == CellMark;
        }

        internal int ParagraphStart(int pos)
        {
            int i = Math.Min(pos, Text.Length) - 1;
            while (i >= 0 && !IsParagraphEnd(i))
                i--;
            return i + 1;
        }

        internal int ParagraphEnd(int pos)
        {
            int i = Math.Max(0, pos);
            while (i < Text.Length && !IsParagraphEnd(i))
                i++;
            return Math.Min(i + 1, Text.Length);
        }

        /// <summary>Puts a content control's two marks around [start, end).</summary>
        internal ContentControl AddControl(WdContentControlType type, int start, int end, bool raise)
        {
            InsertRaw(end, CcEnd.ToString());
            InsertRaw(start, CcStart.ToString());
            var cc = new ContentControl(this, type, NewAnchor(start, false), NewAnchor(end + 1, false));
            Controls.Add(cc);
            if (raise && ContentControlAfterAddEvent != null)
                ContentControlAfterAddEvent(cc, false);
            return cc;
        }

        internal void BeforeDelete(ContentControl cc)
        {
            if (ContentControlBeforeDeleteEvent != null)
                ContentControlBeforeDeleteEvent(cc, false);
        }

        internal void SelectionMoved(ContentControl from, ContentControl to)
        {
            if (from == to)
                return;
            if (from != null && ContentControlOnExitEvent != null)
            {
                bool cancel = false;
                // A Cancel set by the handler has no effect, so the selection still leaves the
                // control. In Word, setting Cancel to true keeps the selection inside the content
                // control.
                ContentControlOnExitEvent(from, ref cancel);
            }
            if (to != null && ContentControlOnEnterEvent != null)
                ContentControlOnEnterEvent(to);
        }

        internal ContentControl ControlAround(int start, int end)
        {
            return Controls.Where(c => c.StartMark < start && end <= c.EndMark)
                .OrderByDescending(c => c.StartMark).FirstOrDefault();
        }

        internal Table TableAt(int pos)
        {
            return TableList.FirstOrDefault(t => t.Start <= pos && pos < t.End);
        }
        #endregion
    }

    public class Range : COMObject
    {
        private readonly Anchor _start;
        private readonly Anchor _end;

        internal Range(Document doc, int start, int end)
        {
            Document = doc;
            _start = doc.NewAnchor(start, false);
            _end = doc.NewAnchor(Math.Max(start, end), true);
        }

        internal Document Document { get; private set; }
        public Application Application { get { return Document.Application; } }

        public int Start
        {
            get { return _start.Pos; }
            set { _start.Pos = Math.Max(0, Math.Min(value, Document.Text.Length)); if (_end.Pos < _start.Pos) _end.Pos = _start.Pos; }
        }

        public int End
        {
            get { return Math.Max(_start.Pos, _end.Pos); }
            set { _end.Pos = Math.Max(0, Math.Min(value, Document.Text.Length)); if (_start.Pos > _end.Pos) _start.Pos = _end.Pos; }
        }

        internal void Set(int start, int end)
        {
            _start.Pos = start;
            _end.Pos = end;
        }

        public string Text
        {
            get { return Document.TextOf(Start, End); }
            set
            {
                int start = Start;
                Document.DeleteRegion(start, End);
                string text = Document.Clean(value);
                Document.InsertRaw(start, text);
                Set(start, start + text.Length);
            }
        }

        /// <summary>
        /// Bold is only stored and never changes the text's formatting, unlike Word, where setting
        /// it bolds the range.
        /// </summary>
        public int Bold { get; set; }

        /// <summary>
        /// Each read gives a new Shading, so a colour set through it is lost and the range is never
        /// shaded as it would be in Word.
        /// </summary>
        public Shading Shading { get { return new Shading(); } }

        public void InsertAfter(string Text)
        {
            string text = Document.Clean(Text);
            int end = End;
            Document.InsertRaw(end, text);
            Set(Start, end + text.Length);
        }

        public object Delete(object Unit = null, object Count = null)
        {
            // Unit and Count are ignored, so a collapsed range always deletes exactly one
            // character. Word deletes the requested number of words, paragraphs or other units.
            int start = Start;
            if (start == End)
            {
                if (start >= Document.Text.Length - 1)
                    return 0;
                Document.DeleteRegion(start, start + 1);
            }
            else
                Document.DeleteRegion(start, End);
            Set(start, start);
            return 1;
        }

        public void Select()
        {
            Application.Windows.List.First(w => w.Document == Document).Selection.SetRange(Start, End);
        }

        public void Collapse(object Direction = null)
        {
            if (Direction != null && Convert.ToInt32(Direction) == (int)WdCollapseDirection.wdCollapseEnd)
                Set(End, End);
            else
                Set(Start, Start);
        }

        /// <summary>The next character or paragraph after this range, or null at the end of the document.</summary>
        public Range Next(object Unit = null, object Count = null)
        {
            int unit = Unit == null ? (int)WdUnits.wdCharacter : Convert.ToInt32(Unit);
            int count = Count == null ? 1 : Convert.ToInt32(Count);
            int pos = End;
            Range result = null;
            for (int i = 0; i < count; i++)
            {
                if (pos >= Document.Text.Length)
                    return null;
                // Only wdParagraph is treated as its own unit; every other unit, wdWord and
                // wdSentence among them, steps one character. Word steps by the unit that is asked
                // for.
                int end = unit == (int)WdUnits.wdParagraph ? Document.ParagraphEnd(pos) : pos + 1;
                result = new Range(Document, pos, end);
                pos = end;
            }
            return result;
        }

        public ContentControl ParentContentControl { get { return Document.ControlAround(Start, End); } }

        public Tables Tables { get { return new Tables(this); } }
        public Paragraphs Paragraphs { get { return new Paragraphs(this); } }
        public InlineShapes InlineShapes { get { return new InlineShapes(Document, this); } }
        public Bookmarks Bookmarks { get { return new Bookmarks(Document, this); } }

        /// <summary>The rows of the tables this range touches.</summary>
        public Rows Rows
        {
            get
            {
                var rows = new List<Row>();
                foreach (Table t in Tables)
                    rows.AddRange(t.RowList.Where(r => r.Start < Math.Max(End, Start + 1) && r.End > Start));
                return new Rows(null, rows);
            }
        }

        /// <summary>This range as a flat-OPC package.</summary>
        public string WordOpenXML { get { return WordXml.FlatOpc(Document, Start, End, false); } }

        /// <summary>Replaces this range with the body of a flat-OPC package or WordprocessingML document.</summary>
        public void InsertXML(string XML, object Transform = null)
        {
            // Transform is ignored, so no XSL transform is applied as Word would do.
            int start = Start;
            Document.DeleteRegion(start, End);
            int end = WordXml.Insert(Document, start, XML);
            Set(start, end);
        }
    }

    public class Shading
    {
        public WdColor BackgroundPatternColor { get; set; }
    }

    public class Selection : COMObject
    {
        private readonly Window _window;
        private Range _range;

        internal Selection(Window window)
        {
            _window = window;
            _range = new Range(window.Document, 0, 0);
        }

        private Document Doc { get { return _window.Document; } }
        private Application Application { get { return Doc.Application; } }
        public int Start { get { return _range.Start; } }
        public int End { get { return _range.End; } }
        public Range Range { get { return new Range(Doc, Start, End); } }
        public Tables Tables { get { return _range.Tables; } }
        public Paragraphs Paragraphs { get { return _range.Paragraphs; } }

        /// <summary>The table cells the selection lies in.</summary>
        public Cells Cells
        {
            get
            {
                var cells = new List<Cell>();
                Table t = Doc.TableAt(Start);
                if (t != null)
                    cells.AddRange(t.RowList.SelectMany(r => r.CellList).Where(c => c.ContentEnd >= Start && c.ContentStart <= End));
                return new Cells(cells);
            }
        }

        public void SetRange(int Start, int End)
        {
            int len = Doc.Text.Length;
            Move(Math.Max(0, Math.Min(Start, len - 1)), Math.Max(0, Math.Min(End, len - 1)));
        }

        private void Move(int start, int end)
        {
            ContentControl before = Doc.ControlAround(this.Start, this.End);
            _range.Set(Math.Min(start, end), Math.Max(start, end));
            Doc.SelectionMoved(before, Doc.ControlAround(this.Start, this.End));
            Application.SelectionChanged(this);
        }

        public void TypeParagraph()
        {
            int start = Start;
            Doc.DeleteRegion(start, End);
            Doc.InsertRaw(start, "\r");
            _range.Set(start + 1, start + 1);
        }

        public object Delete(object Unit = null, object Count = null)
        {
            // Unit and Count are not passed on, so only a single character or the selected text is
            // deleted.
            return _range.Delete();
        }

        public int MoveRight(object Unit = null, object Count = null, object Extend = null)
        {
            // Unit and Extend are ignored: the move is always by characters, and the selection
            // collapses rather than extending as wdExtend would in Word. The returned value is the
            // requested count, not the number of units actually moved.
            int count = Count == null ? 1 : Convert.ToInt32(Count);
            int pos = Start == End ? End + count : End + count - 1;
            SetRange(pos, pos);
            return count;
        }

        public int MoveLeft(object Unit = null, object Count = null, object Extend = null)
        {
            int count = Count == null ? 1 : Convert.ToInt32(Count);
            int pos = Start == End ? Start - count : Start - count + 1;
            SetRange(pos, pos);
            return count;
        }

        /// <summary>Lines are paragraphs here: moves to the same column of the paragraph above.</summary>
        public int MoveUp(object Unit = null, object Count = null, object Extend = null)
        {
            int count = Count == null ? 1 : Convert.ToInt32(Count);
            int pos = Start;
            for (int i = 0; i < count; i++)
            {
                int lineStart = Doc.ParagraphStart(pos);
                if (lineStart == 0)
                    break;
                int column = pos - lineStart;
                int prevStart = Doc.ParagraphStart(lineStart - 1);
                pos = Math.Min(prevStart + column, lineStart - 1);
            }
            SetRange(pos, pos);
            return count;
        }

        public int MoveDown(object Unit = null, object Count = null, object Extend = null)
        {
            // Unit and Extend are ignored here just as in MoveRight. The returned count is the
            // requested count even when the loop stops early at the last paragraph.
            int count = Count == null ? 1 : Convert.ToInt32(Count);
            int pos = End;
            for (int i = 0; i < count; i++)
            {
                int column = pos - Doc.ParagraphStart(pos);
                int nextStart = Doc.ParagraphEnd(pos);
                if (nextStart >= Doc.Text.Length)
                    break;
                pos = Math.Min(nextStart + column, Doc.ParagraphEnd(nextStart) - 1);
            }
            SetRange(pos, pos);
            return count;
        }
    }

    public class Paragraph : COMObject
    {
        internal Paragraph(Document doc, int start, int end) { Range = new Range(doc, start, end); }
        public Range Range { get; private set; }
    }

    public class Paragraphs : COMObject, IEnumerable
    {
        private readonly List<Paragraph> _list = new List<Paragraph>();

        internal Paragraphs(Range range)
        {
            Document doc = range.Document;
            int pos = doc.ParagraphStart(range.Start);
            do
            {
                int end = doc.ParagraphEnd(pos);
                if (end <= pos)
                    break;
                if (!(end - pos == 1 && doc.Text[pos] == Document.CellMark && doc.TableAt(pos) != null && IsRowMark(doc, pos)))
                    _list.Add(new Paragraph(doc, pos, end));
                pos = end;
            } while (pos < range.End);
        }

        private static bool IsRowMark(Document doc, int pos)
        {
            return doc.TableAt(pos).RowList.Any(r => r.RowMark == pos);
        }

        public int Count { get { return _list.Count; } }
        public Paragraph this[int index] { get { return _list[index - 1]; } }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
    }

    public class ContentControl : COMObject
    {
        private readonly Anchor _a;
        private readonly Anchor _b;
        private string _tag = "";
        private string _title;

        internal ContentControl(Document doc, WdContentControlType type, Anchor a, Anchor b)
        {
            Document = doc;
            Type = type;
            _a = a;
            _b = b;
        }

        internal Document Document { get; private set; }
        internal int StartMark { get { return _a.Pos; } }
        internal int EndMark { get { return _b.Pos; } }
        internal WdContentControlType Type { get; private set; }
        public string Tag { get { return _tag; } set { _tag = value; Document.Saved = false; } }
        public string Title { get { return _title; } set { _title = value; Document.Saved = false; } }
        public WdBuildingBlockTypes BuildingBlockType { get; set; }

        /// <summary>The contents between the control's two marks.</summary>
        public Range Range { get { return new Range(Document, _a.Pos + 1, _b.Pos); } }

        /// <summary>Removes the control; its contents stay unless asked otherwise.</summary>
        public void Delete(bool DeleteContents = false)
        {
            int start = _a.Pos + 1, end = _b.Pos;
            Detach(true);
            if (DeleteContents)
                Document.DeleteRegion(start - 1, end - 1);
        }

        internal void Detach(bool removeMarks)
        {
            Document.BeforeDelete(this);
            Document.Controls.Remove(this);
            if (removeMarks)
            {
                Document.RemoveRaw(_b.Pos, _b.Pos + 1);
                Document.RemoveRaw(_a.Pos, _a.Pos + 1);
            }
        }
    }

    public class ContentControls : COMObject, IEnumerable
    {
        private readonly Document _doc;
        private readonly List<ContentControl> _list;

        internal ContentControls(Document doc, Range within)
        {
            _doc = doc;
            _list = doc.Controls.Where(c => within == null || (c.StartMark >= within.Start && c.EndMark < within.End))
                .OrderBy(c => c.StartMark).ToList();
        }

        public int Count { get { return _list.Count; } }
        public ContentControl this[object index] { get { return _list[Convert.ToInt32(index) - 1]; } }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }

        /// <summary>Wraps the range (the selection when none is given) in a new content control.</summary>
        public ContentControl Add(WdContentControlType Type = WdContentControlType.wdContentControlRichText, object Range = null)
        {
            Range range = Range as Range ?? _doc.Application.Windows.List.First(w => w.Document == _doc).Selection.Range;
            return _doc.AddControl(Type, range.Start, range.End, true);
        }
    }

    public class Bookmark : COMObject
    {
        private readonly Anchor _start;
        private readonly Anchor _end;

        internal Bookmark(Document doc, string name, int start, int end)
        {
            Document = doc;
            Name = name;
            _start = doc.NewAnchor(start, false);
            _end = doc.NewAnchor(end, true);
        }

        internal Document Document { get; private set; }
        public string Name { get; private set; }
        public int Start { get { return _start.Pos; } set { _start.Pos = value; } }
        public int End { get { return Math.Max(_start.Pos, _end.Pos); } set { _end.Pos = value; } }
        public Range Range { get { return new Range(Document, Start, End); } }
        public void Select() { Range.Select(); }
        public void Delete() { Document.Marks.Remove(this); Document.Saved = false; }
    }

    public class Bookmarks : COMObject, IEnumerable
    {
        private readonly Document _doc;
        private readonly Range _within;

        internal Bookmarks(Document doc, Range within)
        {
            _doc = doc;
            _within = within;
        }

        private IEnumerable<Bookmark> Items
        {
            get { return _doc.Marks.Where(b => _within == null || (b.Start >= _within.Start && b.End <= _within.End)).OrderBy(b => b.Start); }
        }

        public int Count { get { return Items.Count(); } }

        public bool Exists(string Name) { return _doc.Marks.Any(b => b.Name == Name); }

        public Bookmark this[object Index]
        {
            get
            {
                string name = Index as string;
                Bookmark mark = name != null ? _doc.Marks.FirstOrDefault(b => b.Name == name) : Items.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                if (mark == null)
                    throw new ArgumentException("The requested member of the collection does not exist.");
                return mark;
            }
        }

        /// <summary>Adds (or moves) the named bookmark to the range.</summary>
        public Bookmark Add(string Name, object Range = null)
        {
            Range range = Range as Range ?? _within ?? _doc.Content;
            _doc.Marks.RemoveAll(b => b.Name == Name);
            var mark = new Bookmark(_doc, Name, range.Start, range.End);
            _doc.Marks.Add(mark);
            _doc.Saved = false;
            return mark;
        }

        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }
    }

    public class Tables : COMObject, IEnumerable
    {
        private readonly Range _range;
        private readonly List<Table> _list;

        internal Tables(Range range)
        {
            _range = range;
            int start = range.Start, end = range.End;
            _list = range.Document.TableList
                .Where(t => start == end ? t.Start <= start && start < t.End : t.Start < end && t.End > start)
                .OrderBy(t => t.Start).ToList();
        }

        public int Count { get { return _list.Count; } }
        public Table this[int index] { get { return _list[index - 1]; } }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }

        /// <summary>An empty table of the given size in place of the range.</summary>
        public Table Add(Range Range, int NumRows, int NumColumns, object DefaultTableBehavior = null, object AutoFitBehavior = null)
        {
            // DefaultTableBehavior and AutoFitBehavior are ignored. The new table keeps the
            // default that AllowAutoFit and AutoFit start with, however Word would have laid it
            // out.
            var rows = Enumerable.Range(0, NumRows).Select(r => Enumerable.Range(0, NumColumns).Select(c => new CellSpec()).ToList()).ToList();
            Document doc = Range.Document;
            int start = Range.Start;
            doc.DeleteRegion(start, Range.End);
            return Table.Create(doc, start, new TableSpec { Rows = rows.Select(r => new RowSpec { Cells = r }).ToList() });
        }
    }

    /// <summary>What a table is built from: its cells' text and the WordprocessingML properties kept for it.</summary>
    internal class TableSpec
    {
        internal System.Xml.Linq.XElement Properties;
        internal System.Xml.Linq.XElement Grid;
        internal List<RowSpec> Rows = new List<RowSpec>();
    }

    internal class RowSpec
    {
        internal System.Xml.Linq.XElement Properties;
        internal List<CellSpec> Cells = new List<CellSpec>();
    }

    internal class CellSpec
    {
        internal System.Xml.Linq.XElement Properties;
        internal System.Xml.Linq.XElement ParagraphProperties;
        internal System.Xml.Linq.XElement RunProperties;
        /// <summary>Writes the cell's content at the position and returns the position after it.</summary>
        internal Func<Document, int, int> Content;
    }

    public class Table : COMObject
    {
        private Anchor _start;
        internal readonly List<Row> RowList = new List<Row>();

        internal Table(Document doc) { Document = doc; AllowAutoFit = true; }

        internal Document Document { get; private set; }
        internal System.Xml.Linq.XElement Properties { get; set; }
        internal System.Xml.Linq.XElement Grid { get; set; }
        internal int Start { get { return _start.Pos; } }
        internal int End { get { return RowList.Last().RowMark + 1; } }

        internal IEnumerable<int> Marks()
        {
            yield return Start;
            foreach (Row r in RowList)
            {
                foreach (Cell c in r.CellList)
                    yield return c.Mark;
                yield return r.RowMark;
            }
        }

        /// <summary>Writes a table at the position: each cell's content and end mark, then the row's end mark.</summary>
        internal static Table Create(Document doc, int pos, TableSpec spec)
        {
            var table = new Table(doc) { Properties = spec.Properties, Grid = spec.Grid };
            doc.InsertRaw(pos, Document.TableStart.ToString());
            table._start = doc.NewAnchor(pos, false);
            pos++;
            foreach (RowSpec rs in spec.Rows)
            {
                var row = new Row(table) { Properties = rs.Properties };
                foreach (CellSpec cs in rs.Cells)
                {
                    if (cs.Content != null)
                        pos = cs.Content(doc, pos);
                    doc.InsertRaw(pos, Document.CellMark.ToString());
                    row.CellList.Add(new Cell(row, doc.NewAnchor(pos, false))
                    {
                        Properties = cs.Properties,
                        ParagraphProperties = cs.ParagraphProperties,
                        RunProperties = cs.RunProperties
                    });
                    pos++;
                }
                doc.InsertRaw(pos, Document.CellMark.ToString());
                row.SetMark(doc.NewAnchor(pos, false));
                pos++;
                table.RowList.Add(row);
            }
            doc.TableList.Add(table);
            return table;
        }

        public Range Range { get { return new Range(Document, Start, End); } }
        public Rows Rows { get { return new Rows(this, RowList); } }
        public Columns Columns { get { return new Columns(RowList.Count == 0 ? 0 : RowList.Max(r => r.CellList.Count)); } }
        public bool AllowAutoFit { get; set; }
        public Borders Borders { get { return _borders; } }
        private readonly Borders _borders = new Borders();
        internal WdAutoFitBehavior AutoFit { get; private set; }

        /// <summary>The table style, a Style or a style name.</summary>
        public object Style
        {
            get
            {
                var style = Properties == null ? null : Properties.Element(WordXml.W + "tblStyle");
                return new Style(style == null ? "Normal Table" : (string)style.Attribute(WordXml.W + "val"));
            }
            set
            {
                string name = value is Style ? ((Style)value).NameLocal : Convert.ToString(value);
                if (Properties == null)
                    Properties = new System.Xml.Linq.XElement(WordXml.W + "tblPr");
                Properties.Elements(WordXml.W + "tblStyle").Remove();
                Properties.AddFirst(new System.Xml.Linq.XElement(WordXml.W + "tblStyle", new System.Xml.Linq.XAttribute(WordXml.W + "val", name)));
                Document.Saved = false;
            }
        }

        /// <summary>
        /// The behavior is only recorded, and no column widths change as they do in Word.
        /// </summary>
        public void AutoFitBehavior(WdAutoFitBehavior Behavior) { AutoFit = Behavior; }

        public Cell Cell(int Row, int Column)
        {
            if (Row < 1 || Row > RowList.Count || Column < 1 || Column > RowList[Row - 1].CellList.Count)
                throw new ArgumentException("The requested member of the collection does not exist.");
            return RowList[Row - 1].CellList[Column - 1];
        }

        public void Delete()
        {
            if (!Document.TableList.Contains(this))
                return;
            int start = Start, end = End;
            Document.TableList.Remove(this);
            Document.DeleteRegion(start, end);
        }
    }

    public class Style
    {
        internal Style(string name) { NameLocal = name; }
        public string NameLocal { get; private set; }
    }

    public class Borders
    {
        /// <summary>
        /// Enable is only stored and draws no borders, unlike Word, where it turns the table's
        /// borders on or off.
        /// </summary>
        public int Enable { get; set; }
    }

    public class Columns : COMObject
    {
        internal Columns(int count) { Count = count; }
        public int Count { get; private set; }
    }

    public class Rows : COMObject, IEnumerable
    {
        private readonly Table _table;
        private readonly List<Row> _list;

        internal Rows(Table table, List<Row> list)
        {
            _table = table;
            _list = list.ToList();
        }

        public int Count { get { return _list.Count; } }
        public Row this[int index] { get { return _list[index - 1]; } }
        /// <summary>
        /// Alignment is only stored on this collection object, so it never moves the rows, and a
        /// new Rows collection reads back the default again.
        /// </summary>
        public WdRowAlignment Alignment { get; set; }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }

        /// <summary>Adds an empty row like the last one at the end of the table.</summary>
        public Row Add(object BeforeRow = null)
        {
            // BeforeRow is ignored, so the row always goes after the last row. Word inserts it
            // before the given row.
            Row last = _table.RowList.Last();
            Document doc = _table.Document;
            int pos = last.RowMark + 1;
            var row = new Row(_table) { Properties = last.Properties };
            foreach (Cell c in last.CellList)
            {
                doc.InsertRaw(pos, Document.CellMark.ToString());
                row.CellList.Add(new Cell(row, doc.NewAnchor(pos, false)) { Properties = c.Properties, ParagraphProperties = c.ParagraphProperties, RunProperties = c.RunProperties });
                pos++;
            }
            doc.InsertRaw(pos, Document.CellMark.ToString());
            row.SetMark(doc.NewAnchor(pos, false));
            _table.RowList.Add(row);
            return row;
        }
    }

    public class Row : COMObject
    {
        private Anchor _mark;
        internal readonly List<Cell> CellList = new List<Cell>();

        internal Row(Table table) { Table = table; }
        internal Table Table { get; private set; }
        internal System.Xml.Linq.XElement Properties { get; set; }
        internal int RowMark { get { return _mark.Pos; } }
        internal void SetMark(Anchor mark) { _mark = mark; }
        internal int Start { get { return CellList.Count > 0 ? CellList[0].ContentStart : RowMark; } }
        internal int End { get { return RowMark + 1; } }

        public Range Range { get { return new Range(Table.Document, Start, End); } }

        public void Delete()
        {
            if (Table.RowList.Count == 1)
            {
                Table.Delete();
                return;
            }
            int start = Start, end = End;
            Table.RowList.Remove(this);
            Table.Document.DeleteRegion(start, end);
        }
    }

    public class Cells : COMObject, IEnumerable
    {
        private readonly List<Cell> _list;
        internal Cells(List<Cell> list) { _list = list.ToList(); }
        public int Count { get { return _list.Count; } }
        public Cell this[int index] { get { return _list[index - 1]; } }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
    }

    public class Cell : COMObject
    {
        private readonly Anchor _mark;

        internal Cell(Row row, Anchor mark)
        {
            Row = row;
            _mark = mark;
        }

        internal Row Row { get; private set; }
        internal System.Xml.Linq.XElement Properties { get; set; }
        internal System.Xml.Linq.XElement ParagraphProperties { get; set; }
        internal System.Xml.Linq.XElement RunProperties { get; set; }
        internal int Mark { get { return _mark.Pos; } }
        internal int ContentEnd { get { return _mark.Pos; } }

        internal int ContentStart
        {
            get
            {
                int i = Row.CellList.IndexOf(this);
                if (i > 0)
                    return Row.CellList[i - 1].Mark + 1;
                int r = Row.Table.RowList.IndexOf(Row);
                return r > 0 ? Row.Table.RowList[r - 1].RowMark + 1 : Row.Table.Start + 1;
            }
        }

        /// <summary>The cell's contents, without its end mark.</summary>
        public Range Range { get { return new Range(Row.Table.Document, ContentStart, ContentEnd); } }

        /// <summary>Joins the cells from this one to the other: the texts go into this cell, the other cells go.</summary>
        public void Merge(Cell MergeTo)
        {
            Table table = Row.Table;
            int r1 = table.RowList.IndexOf(Row), r2 = table.RowList.IndexOf(MergeTo.Row);
            int c1 = Row.CellList.IndexOf(this), c2 = MergeTo.Row.CellList.IndexOf(MergeTo);
            var texts = new List<string>();
            for (int r = Math.Min(r1, r2); r <= Math.Max(r1, r2); r++)
                for (int c = Math.Min(c1, c2); c <= Math.Max(c1, c2) && c < table.RowList[r].CellList.Count; c++)
                    texts.Add(table.RowList[r].CellList[c].Range.Text);
            string text = string.Join("\r", texts.Where(t => t.Length > 0));
            for (int r = Math.Max(r1, r2); r >= Math.Min(r1, r2); r--)
            {
                Row row = table.RowList[r];
                for (int c = Math.Min(Math.Max(c1, c2), row.CellList.Count - 1); c >= Math.Min(c1, c2); c--)
                {
                    Cell cell = row.CellList[c];
                    if (cell == this)
                        continue;
                    if (r == r1 || c > Math.Min(c1, c2))
                    {
                        int start = cell.ContentStart, end = cell.Mark + 1;
                        row.CellList.Remove(cell);
                        table.Document.DeleteRegion(start, end);
                    }
                    else
                    {
                        cell.Range.Text = string.Empty;
                        cell.Properties = WordXml.WithMerge(cell.Properties, 0, "continue");
                    }
                }
            }
            int span = Math.Abs(c2 - c1) + 1;
            Properties = WordXml.WithMerge(Properties, span, r1 != r2 ? "restart" : null);
            Range.Text = text;
        }
    }

    public class InlineShapes : COMObject, IEnumerable
    {
        private readonly Document _doc;
        private readonly Range _range;
        private readonly List<InlineShape> _list;

        internal InlineShapes(Document doc, Range range)
        {
            _doc = doc;
            _range = range;
            _list = doc.Shapes.Where(s => range == null || (s.Pos >= range.Start && s.Pos < range.End)).OrderBy(s => s.Pos).ToList();
        }

        public int Count { get { return _list.Count; } }
        public InlineShape this[int index] { get { return _list[index - 1]; } }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }

        private InlineShape Put(InlineShape shape, object Range)
        {
            Range range = Range as Range ?? _range ?? _doc.Application.Windows.List.First(w => w.Document == _doc).Selection.Range;
            int start = range.Start;
            _doc.DeleteRegion(start, range.End);
            _doc.InsertRaw(start, Document.ShapeMark.ToString());
            shape.Place(_doc.NewAnchor(start, false));
            _doc.Shapes.Add(shape);
            return shape;
        }

        /// <summary>Puts the picture in the file in place of the range.</summary>
        public InlineShape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null, object Range = null)
        {
            // LinkToFile and SaveWithDocument are ignored, so the picture's bytes are always
            // embedded and never linked.
            byte[] data = File.ReadAllBytes(FileName);
            var shape = new InlineShape(_doc, InlineShapeKind.Picture) { Data = data, SourceName = System.IO.Path.GetFileName(FileName) };
            using (var image = System.Drawing.Image.FromStream(new MemoryStream(data)))
            {
                shape.Width = image.Width * 72f / Math.Max(1f, image.HorizontalResolution);
                shape.Height = image.Height * 72f / Math.Max(1f, image.VerticalResolution);
            }
            return Put(shape, Range);
        }

        /// <summary>Embeds an object of the class, with the file's contents when one is given.</summary>
        public InlineShape AddOLEObject(object ClassType = null, object FileName = null, object LinkToFile = null, object DisplayAsIcon = null,
            object IconFileName = null, object IconIndex = null, object IconLabel = null, object Range = null)
        {
            string file = FileName as string;
            // LinkToFile, DisplayAsIcon and the icon arguments are ignored. The object always gets
            // a fixed 216 by 144 point size rather than the size Word would take from the object.
            var shape = new InlineShape(_doc, InlineShapeKind.OleObject)
            {
                ClassType = Convert.ToString(ClassType),
                Data = string.IsNullOrEmpty(file) ? null : File.ReadAllBytes(file),
                SourceName = string.IsNullOrEmpty(file) ? null : System.IO.Path.GetFileName(file),
                Width = 216,
                Height = 144
            };
            return Put(shape, Range);
        }

        public InlineShape AddChart(XlChartType Type = XlChartType.xlColumnClustered, object Range = null)
        {
            // The chart always gets a fixed 360 by 216 point size and an empty model; Word builds
            // a chart with sample data.
            var shape = new InlineShape(_doc, InlineShapeKind.Chart) { Width = 360, Height = 216 };
            shape.ChartModel.ChartType = (int)Type;
            return Put(shape, Range);
        }
    }

    internal enum InlineShapeKind { Picture, Chart, OleObject }

    public class InlineShape : COMObject
    {
        private Anchor _pos;
        internal readonly ChartModel ChartModel;

        internal InlineShape(Document doc, InlineShapeKind kind)
        {
            Document = doc;
            Kind = kind;
            if (kind != InlineShapeKind.Picture)
                ChartModel = new ChartModel();
        }

        internal Document Document { get; private set; }
        internal InlineShapeKind Kind { get; private set; }
        internal byte[] Data { get; set; }
        internal string SourceName { get; set; }
        internal string ClassType { get; set; }
        internal int Pos { get { return _pos.Pos; } }
        internal void Place(Anchor pos) { _pos = pos; }

        public float Width { get; set; }
        public float Height { get; set; }
        public Range Range { get { return new Range(Document, Pos, Pos + 1); } }
        public MsoTriState HasChart { get { return Kind == InlineShapeKind.Chart ? MsoTriState.msoTrue : MsoTriState.msoFalse; } }

        public Chart Chart
        {
            get
            {
                if (Kind != InlineShapeKind.Chart)
                    throw new InvalidOperationException("The shape has no chart.");
                return new Chart(this);
            }
        }

        public OLEFormat OLEFormat
        {
            get
            {
                if (Kind != InlineShapeKind.OleObject)
                    throw new InvalidOperationException("The shape is not an OLE object.");
                return new OLEFormat(this);
            }
        }

        public void Select() { Range.Select(); }

        public void Delete()
        {
            if (!Document.Shapes.Contains(this))
                return;
            Document.Shapes.Remove(this);
            Document.RemoveRaw(Pos, Pos + 1);
        }
    }

    /// <summary>An embedded object. Its data sheet is a workbook; the file it was made from is kept with it.</summary>
    public class OLEFormat : COMObject
    {
        private readonly InlineShape _shape;
        internal OLEFormat(InlineShape shape) { _shape = shape; }
        public string ClassType { get { return _shape.ClassType; } }
        public string ProgID { get { return _shape.ClassType; } }
        public object Object { get { return _shape.ChartModel.Workbook; } }
        public void Activate() { _shape.ChartModel.DataOpen = true; }
    }

    public class Chart : COMObject
    {
        private readonly ChartModel _model;

        internal Chart(InlineShape shape) : base(shape) { _model = shape.ChartModel; }

        public Chart(COMObject chart) : base(chart)
        {
            var shape = UnderlyingObject as InlineShape;
            if (shape == null || shape.ChartModel == null)
                throw new ArgumentException("Not a chart.");
            _model = shape.ChartModel;
        }

        public ChartData ChartData { get { return new ChartData(_model); } }
        public XlChartType ChartType { get { return (XlChartType)_model.ChartType; } set { _model.ChartType = (int)value; } }
        public XlRowCol PlotBy { get { return (XlRowCol)_model.PlotBy; } set { _model.PlotBy = (int)value; } }
        /// <summary>
        /// PlotBy is ignored and the source string is only stored, so the chart is not rebuilt from
        /// that range as it would be in Word.
        /// </summary>
        public void SetSourceData(string Source, object PlotBy = null) { _model.SourceData = Source; }
        public void Refresh() { _model.Refresh(); }
    }

    public class ChartData : COMObject
    {
        private readonly ChartModel _model;
        internal ChartData(ChartModel model) { _model = model; }
        public void Activate() { _model.DataOpen = true; }
        public void ActivateChartDataWindow() { _model.DataOpen = true; }
        public object Workbook { get { return _model.OpenWorkbook(); } }
    }
}

namespace NetOffice.WordApi.Tools
{
    using System.Runtime.InteropServices;
    using NetOffice.Tools;

    /// <summary>A task pane's content that wants the Word application when it is made.</summary>
    public interface ITaskPane
    {
        void OnConnection(NetOffice.WordApi.Application application, object[] customArguments);
    }

    /// <summary>Base of a Word COM add-in: takes the host's calls and raises them as events.</summary>
    public abstract class COMAddin : COMAddinBase<NetOffice.WordApi.Application, ITaskPane>
    {
        [ComRegisterFunction]
        public static void RegisterFunction(Type type) { AttributeHelper.Register(type, "Word"); }
    }
}
