// Stand-in for NetOffice.PowerPointApi: an in-memory PowerPoint of presentations, slides and
// shapes (tables, pictures, charts, embedded objects, text boxes) with names and tags, saved as a
// package of the stand-in's own. No COM anywhere.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.PowerPointApi.Enums;

namespace NetOffice.PowerPointApi.Enums
{
    public enum PpSlideLayout { ppLayoutTitle = 1, ppLayoutText = 2, ppLayoutBlank = 12, ppLayoutTitleOnly = 11 }
}

namespace NetOffice.PowerPointApi
{
    public delegate void Application_PresentationBeforeSaveEventHandler(Presentation Pres, ref bool Cancel);
    public delegate void Application_PresentationSaveEventHandler(Presentation Pres);
    public delegate void Application_NewPresentationEventHandler(Presentation Pres);
    public delegate void Application_PresentationOpenEventHandler(Presentation Pres);
    public delegate void Application_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void Application_PresentationCloseFinalEventHandler(Presentation Pres);
    public delegate void Application_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);
    public delegate void Application_WindowDeactivateEventHandler(Presentation Pres, DocumentWindow Wn);
    public delegate void Application_PresentationCloseEventHandler(Presentation Pres);
    public delegate void Application_AfterPresentationOpenEventHandler(Presentation Pres);
    public delegate void Application_SlideSelectionChangedEventHandler(SlideRange SldRange);

    public class _Application : COMObject
    {
        /// <summary>
        /// This stub gives the folder the current program runs from, whereas PowerPoint reports its
        /// own installation folder.
        /// </summary>
        public string Path { get { return AppDomain.CurrentDomain.BaseDirectory; } }
    }

    public class Application : _Application
    {
        private readonly Presentations _presentations;
        private readonly DocumentWindows _windows = new DocumentWindows();
        private readonly CommandBars _commandBars = new CommandBars();
        private DocumentWindow _active;
        private int _created;

        public Application() { _presentations = new Presentations(this); }

        /// <summary>"16.0"; an older version may be set before the add-in connects.</summary>
        public string Version { get; set; } = "16.0";
        /// <summary>
        /// The build number is fixed in this stub, whereas PowerPoint reports the build that is
        /// actually installed.
        /// </summary>
        public string Build { get { return "4266"; } }
        public Presentations Presentations { get { return _presentations; } }
        public DocumentWindows Windows { get { return _windows; } }
        public CommandBars CommandBars { get { return _commandBars; } }
        internal bool Visible { get; private set; }

        public DocumentWindow ActiveWindow
        {
            get
            {
                if (_active == null)
                    throw new InvalidOperationException("No window is open.");
                return _active;
            }
        }

        public Presentation ActivePresentation { get { return ActiveWindow.Presentation; } }

        public void Activate() { Visible = true; }

        public event Application_PresentationBeforeSaveEventHandler PresentationBeforeSaveEvent;
        public event Application_PresentationSaveEventHandler PresentationSaveEvent;
        public event Application_NewPresentationEventHandler NewPresentationEvent;
        public event Application_PresentationOpenEventHandler PresentationOpenEvent;
        public event Application_WindowSelectionChangeEventHandler WindowSelectionChangeEvent;
        public event Application_PresentationCloseFinalEventHandler PresentationCloseFinalEvent;
        public event Application_WindowActivateEventHandler WindowActivateEvent;
        public event Application_WindowDeactivateEventHandler WindowDeactivateEvent;
        public event Application_PresentationCloseEventHandler PresentationCloseEvent;
        public event Application_AfterPresentationOpenEventHandler AfterPresentationOpenEvent;
        public event Application_SlideSelectionChangedEventHandler SlideSelectionChangedEvent;

        internal string NextName() { return "Presentation" + (++_created); }

        internal void Opened(Presentation pres, bool isNew, bool withWindow)
        {
            if (withWindow)
                SetActive(new DocumentWindow(pres), true);
            if (isNew)
            {
                if (NewPresentationEvent != null)
                    NewPresentationEvent(pres);
                return;
            }
            if (PresentationOpenEvent != null)
                PresentationOpenEvent(pres);
            if (AfterPresentationOpenEvent != null)
                AfterPresentationOpenEvent(pres);
        }

        internal void SetActive(DocumentWindow window, bool add)
        {
            if (add)
                _windows.List.Add(window);
            if (_active == window)
                return;
            DocumentWindow old = _active;
            _active = window;
            if (old != null && WindowDeactivateEvent != null)
                WindowDeactivateEvent(old.Presentation, old);
            if (window != null && WindowActivateEvent != null)
                WindowActivateEvent(window.Presentation, window);
        }

        internal bool BeforeSave(Presentation pres)
        {
            bool cancel = false;
            if (PresentationBeforeSaveEvent != null)
                PresentationBeforeSaveEvent(pres, ref cancel);
            return !cancel;
        }

        internal void AfterSave(Presentation pres)
        {
            if (PresentationSaveEvent != null)
                PresentationSaveEvent(pres);
        }

        internal void Closing(Presentation pres)
        {
            if (PresentationCloseEvent != null)
                PresentationCloseEvent(pres);
            _presentations.List.Remove(pres);
            foreach (DocumentWindow w in _windows.List.Where(w => w.Presentation == pres).ToList())
            {
                _windows.List.Remove(w);
                w.Closed = true;
                if (_active == w)
                    SetActive(_windows.List.LastOrDefault(), false);
            }
            if (PresentationCloseFinalEvent != null)
                PresentationCloseFinalEvent(pres);
        }

        internal void SelectionChanged(DocumentWindow window, bool slideChanged)
        {
            if (slideChanged && SlideSelectionChangedEvent != null)
                SlideSelectionChangedEvent(window.Selection.SlideRange);
            if (WindowSelectionChangeEvent != null)
                WindowSelectionChangeEvent(window.Selection);
        }
    }

    public class Presentations : COMObject, IEnumerable
    {
        private readonly Application _app;
        internal readonly List<Presentation> List = new List<Presentation>();

        internal Presentations(Application app) { _app = app; }

        public int Count { get { return List.Count; } }
        /// <summary>
        /// Only numeric indexes work here, because a name fails in Convert.ToInt32. PowerPoint also
        /// accepts a presentation's name.
        /// </summary>
        public Presentation this[object index] { get { return List[Convert.ToInt32(index) - 1]; } }
        public IEnumerator GetEnumerator() { return List.ToList().GetEnumerator(); }

        /// <summary>A new presentation without slides.</summary>
        public Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            var pres = new Presentation(_app, null);
            List.Add(pres);
            _app.Opened(pres, true, WithWindow != MsoTriState.msoFalse);
            return pres;
        }

        /// <summary>Opens a presentation saved by SaveAs (slides and shapes of a plain .pptx come as text boxes).</summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            // ReadOnly is ignored, so the opened presentation stays writable, whereas PowerPoint
            // opens the file read-only when asked.
            string path = System.IO.Path.GetFullPath(FileName);
            var pres = new Presentation(_app, Untitled == MsoTriState.msoTrue ? null : path);
            PresentationFile.Load(pres, path);
            List.Add(pres);
            _app.Opened(pres, false, WithWindow != MsoTriState.msoFalse);
            return pres;
        }
    }

    public class DocumentWindows : COMObject, IEnumerable
    {
        internal readonly List<DocumentWindow> List = new List<DocumentWindow>();
        public int Count { get { return List.Count; } }
        public DocumentWindow this[int index] { get { return List[index - 1]; } }
        public IEnumerator GetEnumerator() { return List.ToList().GetEnumerator(); }
    }

    public class DocumentWindow : COMObject
    {
        private readonly Selection _selection;

        internal DocumentWindow(Presentation pres)
        {
            Presentation = pres;
            _selection = new Selection(this);
            if (pres.SlideList.Count > 0)
                _selection.Slide = pres.SlideList[0];
        }

        internal bool Closed { get; set; }
        public Presentation Presentation { get; private set; }
        public Selection Selection { get { return _selection; } }

        public string Caption
        {
            get
            {
                if (Closed)
                    throw new InvalidOperationException("The window has been closed.");
                return Presentation.Name;
            }
        }

        public void Activate()
        {
            if (Closed)
                throw new InvalidOperationException("The window has been closed.");
            Presentation.Application.SetActive(this, false);
        }
    }

    public class Selection : COMObject
    {
        private readonly DocumentWindow _window;
        internal Selection(DocumentWindow window) { _window = window; }
        internal Slide Slide { get; set; }
        internal Shape Shape { get; set; }

        public SlideRange SlideRange
        {
            get
            {
                if (Slide == null || !_window.Presentation.SlideList.Contains(Slide))
                    throw new InvalidOperationException("Nothing appropriate is currently selected.");
                return new SlideRange(Slide);
            }
        }
    }

    public class SlideRange : COMObject
    {
        /// <summary>
        /// The range always holds exactly one slide, whereas a PowerPoint slide range may span
        /// several slides.
        /// </summary>
        internal SlideRange(Slide slide) : base(slide) { Slide = slide; }
        internal Slide Slide { get; private set; }
        public Shapes Shapes { get { return Slide.Shapes; } }
        public int SlideIndex { get { return Slide.SlideIndex; } }
    }

    public class PageSetup : COMObject
    {
        public PageSetup()
        {
            SlideWidth = 960;
            SlideHeight = 540;
        }
        public float SlideWidth { get; set; }
        public float SlideHeight { get; set; }
    }

    public class Presentation : COMObject
    {
        internal readonly List<Slide> SlideList = new List<Slide>();
        private readonly CustomXMLParts _customXml;

        internal Presentation(Application app, string path)
        {
            Application = app;
            FullName = path ?? app.NextName();
            PageSetup = new PageSetup();
            _customXml = new CustomXMLParts(() => Saved = MsoTriState.msoFalse);
            Saved = MsoTriState.msoTrue;
        }

        public Application Application { get; private set; }
        public string FullName { get; private set; }
        internal string Name { get { return System.IO.Path.GetFileName(FullName); } }
        public PageSetup PageSetup { get; private set; }
        public Slides Slides { get { return new Slides(this); } }
        public CustomXMLParts CustomXMLParts { get { return _customXml; } }
        internal MsoTriState Saved { get; set; }

        /// <summary>Saves to its file; a presentation never saved goes to My Documents under its name.</summary>
        public void Save()
        {
            string path = File.Exists(FullName) ? FullName
                : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Name + ".pptx");
            SaveAs(path);
        }

        public void SaveAs(string FileName, object FileFormat = null, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoFalse)
        {
            // FileFormat and EmbedTrueTypeFonts are ignored, and the stub's own package is written
            // whatever the format or file extension. PowerPoint writes the format that is
            // requested.
            if (!Application.BeforeSave(this))
                return;
            string path = System.IO.Path.GetFullPath(FileName);
            PresentationFile.Save(this, path);
            FullName = path;
            Saved = MsoTriState.msoTrue;
            Application.AfterSave(this);
        }

        public void Close()
        {
            Application.Closing(this);
        }

        internal void Select(Slide slide, Shape shape)
        {
            DocumentWindow window = Application.Windows.List.FirstOrDefault(w => w.Presentation == this);
            if (window == null)
                return;
            bool slideChanged = window.Selection.Slide != slide;
            window.Selection.Slide = slide;
            window.Selection.Shape = shape;
            Application.SelectionChanged(window, slideChanged);
        }
    }

    public class Slides : COMObject, IEnumerable
    {
        private readonly Presentation _pres;
        internal Slides(Presentation pres) { _pres = pres; }
        public int Count { get { return _pres.SlideList.Count; } }
        /// <summary>
        /// Only numeric indexes work here, while PowerPoint also accepts a slide's name.
        /// </summary>
        public Slide this[object index] { get { return _pres.SlideList[Convert.ToInt32(index) - 1]; } }
        public IEnumerator GetEnumerator() { return _pres.SlideList.ToList().GetEnumerator(); }

        /// <summary>A new empty slide at the index (past the end it goes last).</summary>
        public Slide Add(int Index, PpSlideLayout Layout)
        {
            // The layout is only recorded and the slide gets no placeholders, unlike PowerPoint,
            // which adds the layout's title and body placeholders. An index past the end is
            // clamped here, where PowerPoint raises an error.
            var slide = new Slide(_pres) { Layout = Layout };
            _pres.SlideList.Insert(Math.Max(0, Math.Min(Index - 1, _pres.SlideList.Count)), slide);
            _pres.Saved = MsoTriState.msoFalse;
            return slide;
        }
    }

    public class Slide : COMObject
    {
        internal readonly List<Shape> ShapeList = new List<Shape>();
        internal int ShapeCounter;

        internal Slide(Presentation pres) { Presentation = pres; }

        internal Presentation Presentation { get; private set; }
        internal PpSlideLayout Layout { get; set; }
        internal int SlideIndex { get { return Presentation.SlideList.IndexOf(this) + 1; } }
        public Shapes Shapes { get { return new Shapes(this); } }
        public void Select() { Presentation.Select(this, null); }
    }

    public class Shapes : COMObject, IEnumerable
    {
        private readonly Slide _slide;
        internal Shapes(Slide slide) { _slide = slide; }

        public int Count { get { return _slide.ShapeList.Count; } }
        /// <summary>
        /// Only numeric indexes work here, while PowerPoint also accepts a shape's name.
        /// </summary>
        public Shape this[object index] { get { return _slide.ShapeList[Convert.ToInt32(index) - 1]; } }
        public IEnumerator GetEnumerator() { return _slide.ShapeList.ToList().GetEnumerator(); }

        internal Shape Add(ShapeKind kind, string baseName, float left, float top, float width, float height)
        {
            var shape = new Shape(_slide, kind) { Left = left, Top = top, Width = width, Height = height };
            shape.Name = baseName + " " + (++_slide.ShapeCounter);
            _slide.ShapeList.Add(shape);
            _slide.Presentation.Saved = MsoTriState.msoFalse;
            return shape;
        }

        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            // LinkToFile and SaveWithDocument are ignored, and the file's bytes are always
            // embedded. PowerPoint can link to the file instead of embedding it.
            byte[] data = File.ReadAllBytes(FileName);
            if (Width < 0 || Height < 0)
            {
                using (var image = System.Drawing.Image.FromStream(new MemoryStream(data)))
                {
                    Width = image.Width * 72f / Math.Max(1f, image.HorizontalResolution);
                    Height = image.Height * 72f / Math.Max(1f, image.VerticalResolution);
                }
            }
            Shape shape = Add(ShapeKind.Picture, "Picture", Left, Top, Width, Height);
            shape.Data = data;
            shape.SourceName = System.IO.Path.GetFileName(FileName);
            return shape;
        }

        public Shape AddTable(int NumRows, int NumColumns, float Left = 0, float Top = 0, float Width = 600, float Height = 300)
        {
            Shape shape = Add(ShapeKind.Table, "Table", Left, Top, Width, Height);
            shape.TableModel = new Table(shape, NumRows, NumColumns, Width / Math.Max(1, NumColumns));
            return shape;
        }

        public Shape AddOLEObject(float Left = 0, float Top = 0, float Width = -1, float Height = -1, string ClassName = null, string FileName = null,
            MsoTriState DisplayAsIcon = MsoTriState.msoFalse, string IconFileName = null, int IconIndex = 0, string IconLabel = null, MsoTriState Link = MsoTriState.msoFalse)
        {
            // DisplayAsIcon, the icon arguments and Link are ignored. Every object gets a chart
            // model whether or not it is a chart, so OLEFormat.Object yields that model's
            // workbook, whereas PowerPoint returns the automation object of the embedded object's
            // own server.
            Shape shape = Add(ShapeKind.OleObject, "Object", Left, Top, Width < 0 ? 216 : Width, Height < 0 ? 144 : Height);
            shape.ClassType = string.IsNullOrEmpty(ClassName) && !string.IsNullOrEmpty(FileName) ? "Package:" + System.IO.Path.GetExtension(FileName) : ClassName;
            if (!string.IsNullOrEmpty(FileName))
            {
                shape.Data = File.ReadAllBytes(FileName);
                shape.SourceName = System.IO.Path.GetFileName(FileName);
            }
            shape.ChartModel = new ChartModel();
            return shape;
        }

        public Shape AddChart(XlChartType Type = XlChartType.xlColumnClustered, float Left = 0, float Top = 0, float Width = 480, float Height = 300)
        {
            Shape shape = Add(ShapeKind.Chart, "Chart", Left, Top, Width, Height);
            shape.ChartModel = new ChartModel { ChartType = (int)Type };
            return shape;
        }

        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            // Orientation is ignored here, whereas PowerPoint turns the text as asked.
            return Add(ShapeKind.TextBox, "TextBox", Left, Top, Width, Height);
        }
    }

    internal enum ShapeKind { TextBox, Picture, Table, Chart, OleObject, TableCell }

    public class Shape : COMObject
    {
        private readonly Tags _tags;
        private readonly TextFrame _textFrame;
        private readonly FillFormat _fill = new FillFormat();

        internal Shape(Slide slide, ShapeKind kind)
        {
            Slide = slide;
            Kind = kind;
            _tags = new Tags(this);
            _textFrame = new TextFrame(this);
        }

        internal Slide Slide { get; private set; }
        internal ShapeKind Kind { get; private set; }
        internal byte[] Data { get; set; }
        internal string SourceName { get; set; }
        internal string ClassType { get; set; }
        internal Table TableModel { get; set; }
        internal ChartModel ChartModel { get; set; }
        internal bool Deleted { get; private set; }

        public string Name { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public Tags Tags { get { return _tags; } }
        public FillFormat Fill { get { return _fill; } }
        public object Parent { get { return Slide; } }
        /// <summary>
        /// HasTable and HasTextFrame are internal here, while PowerPoint exposes both on every
        /// shape.
        /// </summary>
        internal MsoTriState HasTable { get { return Kind == ShapeKind.Table ? MsoTriState.msoTrue : MsoTriState.msoFalse; } }
        public MsoTriState HasChart { get { return Kind == ShapeKind.Chart ? MsoTriState.msoTrue : MsoTriState.msoFalse; } }
        internal MsoTriState HasTextFrame { get { return Kind == ShapeKind.TextBox || Kind == ShapeKind.TableCell ? MsoTriState.msoTrue : MsoTriState.msoFalse; } }

        public TextFrame TextFrame
        {
            get
            {
                if (HasTextFrame != MsoTriState.msoTrue)
                    throw new InvalidOperationException("This shape has no text frame.");
                return _textFrame;
            }
        }

        public Table Table
        {
            get
            {
                if (TableModel == null)
                    throw new InvalidOperationException("This shape has no table.");
                return TableModel;
            }
        }

        public Chart Chart
        {
            get
            {
                if (Kind != ShapeKind.Chart)
                    throw new InvalidOperationException("This shape has no chart.");
                return new Chart(this);
            }
        }

        public OLEFormat OLEFormat
        {
            get
            {
                if (Kind != ShapeKind.OleObject)
                    throw new InvalidOperationException("This shape is not an OLE object.");
                return new OLEFormat(this);
            }
        }

        public void Select(MsoTriState Replace = MsoTriState.msoTrue)
        {
            // Replace is ignored and the shape always replaces the selection, whereas PowerPoint
            // adds the shape to the current selection when Replace is false.
            Slide.Presentation.Select(Slide, this);
        }

        public void Delete()
        {
            Slide.ShapeList.Remove(this);
            Deleted = true;
            Slide.Presentation.Saved = MsoTriState.msoFalse;
        }

        internal void Changed()
        {
            if (Slide != null)
                Slide.Presentation.Saved = MsoTriState.msoFalse;
        }
    }

    public class Tags : COMObject
    {
        private readonly Shape _shape;
        internal readonly List<KeyValuePair<string, string>> List = new List<KeyValuePair<string, string>>();

        internal Tags(Shape shape) { _shape = shape; }

        /// <summary>The tag's value; an empty string when there is no such tag. Names are not case-sensitive.</summary>
        public string this[string Name]
        {
            get
            {
                var found = List.FirstOrDefault(kv => string.Equals(kv.Key, Name, StringComparison.OrdinalIgnoreCase));
                return found.Key == null ? string.Empty : found.Value;
            }
        }

        public void Add(string Name, string Value)
        {
            Delete(Name);
            List.Add(new KeyValuePair<string, string>(Name.ToUpperInvariant(), Value));
            _shape.Changed();
        }

        public void Delete(string Name)
        {
            List.RemoveAll(kv => string.Equals(kv.Key, Name, StringComparison.OrdinalIgnoreCase));
            _shape.Changed();
        }
    }

    public class ColorFormat : COMObject
    {
        public int RGB { get; set; }
    }

    public class FillFormat : COMObject
    {
        private readonly ColorFormat _back = new ColorFormat { RGB = 0xFFFFFF };
        private readonly ColorFormat _fore = new ColorFormat { RGB = 0xFFFFFF };
        public ColorFormat BackColor { get { return _back; } set { _back.RGB = value.RGB; } }
        public ColorFormat ForeColor { get { return _fore; } set { _fore.RGB = value.RGB; } }
    }

    public class Font : COMObject
    {
        private readonly ColorFormat _color = new ColorFormat();
        public MsoTriState Bold { get; set; }
        public ColorFormat Color { get { return _color; } }
    }

    public class TextRange : COMObject
    {
        private readonly Shape _shape;
        private string _text = string.Empty;
        private readonly Font _font = new Font();
        internal TextRange(Shape shape) { _shape = shape; }
        public Font Font { get { return _font; } }

        public string Text
        {
            get { return _text; }
            set { _text = (value ?? string.Empty).Replace("\r\n", "\r").Replace('\n', '\r'); _shape.Changed(); }
        }
    }

    public class TextFrame : COMObject
    {
        private readonly TextRange _range;
        internal TextFrame(Shape shape) { _range = new TextRange(shape); }
        public TextRange TextRange { get { return _range; } }
        public MsoHorizontalAnchor HorizontalAnchor { get; set; }
        public MsoVerticalAnchor VerticalAnchor { get; set; }
    }

    /// <summary>A slide table: a grid of cells, each with a text shape; merged cells share the shape.</summary>
    public class Table : COMObject
    {
        internal readonly List<List<Cell>> Grid = new List<List<Cell>>();
        internal readonly List<float> Widths = new List<float>();

        internal Table(Shape shape, int rows, int columns, float width)
        {
            Shape = shape;
            for (int c = 0; c < columns; c++)
                Widths.Add(width);
            for (int r = 0; r < rows; r++)
                Grid.Add(Enumerable.Range(0, columns).Select(c => NewCell()).ToList());
        }

        internal Shape Shape { get; private set; }
        internal Cell NewCell() { return new Cell(this, new Shape(Shape.Slide, ShapeKind.TableCell)); }
        public Rows Rows { get { return new Rows(this); } }
        public Columns Columns { get { return new Columns(this); } }

        public Cell Cell(int Row, int Column)
        {
            if (Row < 1 || Row > Grid.Count || Column < 1 || Column > Widths.Count)
                throw new ArgumentException("The index is out of range.");
            return Grid[Row - 1][Column - 1];
        }
    }

    public class Cell : COMObject
    {
        internal Cell(Table table, Shape shape)
        {
            Table = table;
            Shape = shape;
        }

        internal Table Table { get; private set; }
        public Shape Shape { get; internal set; }

        /// <summary>Merges the block from this cell to the other into one: the texts are joined and every cell shows one shape.</summary>
        public void Merge(Cell MergeTo)
        {
            int r1 = -1, c1 = -1, r2 = -1, c2 = -1;
            for (int r = 0; r < Table.Grid.Count; r++)
                for (int c = 0; c < Table.Grid[r].Count; c++)
                {
                    if (Table.Grid[r][c] == this) { r1 = r; c1 = c; }
                    if (Table.Grid[r][c] == MergeTo) { r2 = r; c2 = c; }
                }
            var shapes = new List<Shape>();
            for (int r = Math.Min(r1, r2); r <= Math.Max(r1, r2); r++)
                for (int c = Math.Min(c1, c2); c <= Math.Max(c1, c2); c++)
                    if (!shapes.Contains(Table.Grid[r][c].Shape))
                        shapes.Add(Table.Grid[r][c].Shape);
            Shape first = Table.Grid[Math.Min(r1, r2)][Math.Min(c1, c2)].Shape;
            first.TextFrame.TextRange.Text = string.Join("\r", shapes.Select(s => s.TextFrame.TextRange.Text).Where(t => t.Length > 0));
            for (int r = Math.Min(r1, r2); r <= Math.Max(r1, r2); r++)
                for (int c = Math.Min(c1, c2); c <= Math.Max(c1, c2); c++)
                    Table.Grid[r][c].Shape = first;
        }
    }

    public class Rows : COMObject, IEnumerable
    {
        private readonly Table _table;
        internal Rows(Table table) { _table = table; }
        public int Count { get { return _table.Grid.Count; } }
        public Row this[int index] { get { return new Row(_table, _table.Grid[index - 1]); } }
        public IEnumerator GetEnumerator() { return _table.Grid.Select(r => new Row(_table, r)).ToList().GetEnumerator(); }

        public Row Add(int BeforeRow = -1)
        {
            var row = Enumerable.Range(0, _table.Widths.Count).Select(c => _table.NewCell()).ToList();
            if (BeforeRow < 1 || BeforeRow > _table.Grid.Count)
                _table.Grid.Add(row);
            else
                _table.Grid.Insert(BeforeRow - 1, row);
            _table.Shape.Changed();
            return new Row(_table, row);
        }
    }

    public class Row : COMObject
    {
        private readonly Table _table;
        private readonly List<Cell> _cells;
        internal Row(Table table, List<Cell> cells) { _table = table; _cells = cells; }

        public void Delete()
        {
            _table.Grid.Remove(_cells);
            _table.Shape.Changed();
        }
    }

    public class Columns : COMObject, IEnumerable
    {
        private readonly Table _table;
        internal Columns(Table table) { _table = table; }
        public int Count { get { return _table.Widths.Count; } }
        public Column this[int index] { get { return new Column(_table, index - 1); } }
        public IEnumerator GetEnumerator() { return Enumerable.Range(0, Count).Select(i => new Column(_table, i)).ToList().GetEnumerator(); }

        /// <summary>A new column at the right, as wide as the last one.</summary>
        public Column Add(int BeforeColumn = -1)
        {
            // BeforeColumn is ignored and the column always goes last, whereas PowerPoint inserts
            // it before the given column.
            _table.Widths.Add(_table.Widths.Count > 0 ? _table.Widths.Last() : 100);
            foreach (List<Cell> row in _table.Grid)
                row.Add(_table.NewCell());
            _table.Shape.Changed();
            return new Column(_table, _table.Widths.Count - 1);
        }
    }

    public class Column : COMObject
    {
        private readonly Table _table;
        private readonly int _index;
        internal Column(Table table, int index) { _table = table; _index = index; }

        public float Width
        {
            get { return _table.Widths[_index]; }
            set { _table.Widths[_index] = value; _table.Shape.Changed(); }
        }

        public void Delete()
        {
            _table.Widths.RemoveAt(_index);
            foreach (List<Cell> row in _table.Grid)
                row.RemoveAt(_index);
            _table.Shape.Changed();
        }
    }

    /// <summary>An embedded object. Its data sheet is a workbook; the file it was made from is kept with it.</summary>
    public class OLEFormat : COMObject
    {
        private readonly Shape _shape;
        internal OLEFormat(Shape shape) { _shape = shape; }
        public string ProgID { get { return _shape.ClassType; } }
        public object Object { get { return _shape.ChartModel.Workbook; } }
        /// <summary>
        /// This only marks the data as open, and no server or window starts, unlike PowerPoint,
        /// which activates the embedded object in its server.
        /// </summary>
        public void Activate() { _shape.ChartModel.DataOpen = true; }
    }

    public class Chart : COMObject
    {
        private readonly ChartModel _model;

        internal Chart(Shape shape) : base(shape) { _model = shape.ChartModel; }

        public Chart(COMObject chart) : base(chart)
        {
            var shape = UnderlyingObject as Shape;
            if (shape == null || shape.ChartModel == null)
                throw new ArgumentException("Not a chart.");
            _model = shape.ChartModel;
        }

        public ChartData ChartData { get { return new ChartData(_model); } }
        /// <summary>
        /// This only stores the source string: PlotBy is ignored and the series are not rebound.
        /// PowerPoint applies the range to the chart.
        /// </summary>
        public void SetSourceData(string Source, object PlotBy = null) { _model.SourceData = Source; }
        public void Refresh() { _model.Refresh(); }
    }

    public class ChartData : COMObject
    {
        private readonly ChartModel _model;
        internal ChartData(ChartModel model) { _model = model; }
        /// <summary>
        /// Neither call opens a window here; both only set a flag, whereas PowerPoint opens the
        /// chart's data sheet.
        /// </summary>
        public void Activate() { _model.DataOpen = true; }
        public void ActivateChartDataWindow() { _model.DataOpen = true; }
        public object Workbook { get { return _model.OpenWorkbook(); } }
    }

    /// <summary>A presentation file: a package holding the slides in XML of the stand-in's own, and the custom XML parts.</summary>
    internal static class PresentationFile
    {
        private const string MainRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
        private const string SlideRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/slide";
        private const string CustomXmlRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXml";
        private const string StandInType = "application/vnd.netoffice-standin.presentation+xml";
        private static readonly XNamespace PA = "http://schemas.openxmlformats.org/drawingml/2006/main";
        private static readonly XNamespace PP = "http://schemas.openxmlformats.org/presentationml/2006/main";

        internal static void Save(Presentation pres, string path)
        {
            var root = new XElement("presentation", new XAttribute("width", pres.PageSetup.SlideWidth), new XAttribute("height", pres.PageSetup.SlideHeight),
                pres.SlideList.Select(s => new XElement("slide", new XAttribute("layout", (int)s.Layout), new XAttribute("counter", s.ShapeCounter),
                    s.ShapeList.Select(ShapeXml))));
            using (Package package = Package.Open(path, FileMode.Create))
            {
                PackagePart main = package.CreatePart(new Uri("/ppt/presentation.xml", UriKind.Relative), StandInType, CompressionOption.Normal);
                Write(main, root);
                package.CreateRelationship(main.Uri, TargetMode.Internal, MainRel, "rId1");
                int n = 0;
                foreach (CustomXMLPart custom in pres.CustomXMLParts.Parts)
                {
                    PackagePart part = package.CreatePart(new Uri("/customXml/item" + (++n) + ".xml", UriKind.Relative), "application/xml", CompressionOption.Normal);
                    Write(part, XDocument.Parse(custom.XML).Root);
                    main.CreateRelationship(part.Uri, TargetMode.Internal, CustomXmlRel);
                }
            }
        }

        private static void Write(PackagePart part, XElement content)
        {
            using (Stream s = part.GetStream(FileMode.Create))
            using (XmlWriter w = XmlWriter.Create(s, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                content.Save(w);
        }

        private static XElement ShapeXml(Shape s)
        {
            var e = new XElement("shape", new XAttribute("kind", s.Kind), new XAttribute("name", s.Name ?? ""),
                new XAttribute("left", s.Left), new XAttribute("top", s.Top), new XAttribute("width", s.Width), new XAttribute("height", s.Height),
                s.Tags.List.Select(kv => new XElement("tag", new XAttribute("name", kv.Key), kv.Value)));
            if (s.ClassType != null)
                e.Add(new XAttribute("class", s.ClassType));
            if (s.SourceName != null)
                e.Add(new XAttribute("source", s.SourceName));
            if (s.Data != null)
                e.Add(new XElement("data", Convert.ToBase64String(s.Data)));
            if (s.Kind == ShapeKind.TextBox)
                e.Add(TextXml(s));
            if (s.TableModel != null)
            {
                Table t = s.TableModel;
                e.Add(new XElement("table", t.Widths.Select(w => new XElement("column", new XAttribute("width", w))),
                    t.Grid.Select(row => new XElement("row", row.Select(cell =>
                    {
                        Cell owner = t.Grid.SelectMany(x => x).First(x => x.Shape == cell.Shape);
                        return owner != cell
                            ? new XElement("cell", new XAttribute("same", Position(t, owner)))
                            : new XElement("cell", TextXml(cell.Shape), new XAttribute("back", cell.Shape.Fill.BackColor.RGB), new XAttribute("fore", cell.Shape.Fill.ForeColor.RGB));
                    })))));
            }
            if (s.ChartModel != null)
                e.Add(WordApi.WordXml.WriteChartXml(s.ChartModel));
            return e;
        }

        private static string Position(Table t, Cell cell)
        {
            for (int r = 0; r < t.Grid.Count; r++)
            {
                int c = t.Grid[r].IndexOf(cell);
                if (c >= 0)
                    return r + "," + c;
            }
            return "0,0";
        }

        private static XElement TextXml(Shape s)
        {
            TextFrame f = s.TextFrame;
            return new XElement("text", new XAttribute("bold", (int)f.TextRange.Font.Bold), new XAttribute("color", f.TextRange.Font.Color.RGB),
                new XAttribute("h", (int)f.HorizontalAnchor), new XAttribute("v", (int)f.VerticalAnchor), f.TextRange.Text);
        }

        private static void ReadText(Shape s, XElement e)
        {
            if (e == null)
                return;
            TextFrame f = s.TextFrame;
            f.TextRange.Text = e.Value;
            f.TextRange.Font.Bold = (MsoTriState)(int)e.Attribute("bold");
            f.TextRange.Font.Color.RGB = (int)e.Attribute("color");
            f.HorizontalAnchor = (MsoHorizontalAnchor)(int)e.Attribute("h");
            f.VerticalAnchor = (MsoVerticalAnchor)(int)e.Attribute("v");
        }

        internal static void Load(Presentation pres, string path)
        {
            using (Package package = Package.Open(path, FileMode.Open, FileAccess.Read))
            {
                PackageRelationship rel = package.GetRelationshipsByType(MainRel).First();
                PackagePart main = package.GetPart(PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), rel.TargetUri));
                XElement root = Read(main);
                if (main.ContentType == StandInType)
                    LoadOwn(pres, root);
                else
                    LoadSlides(pres, package, main);
                foreach (PackageRelationship r in main.GetRelationshipsByType(CustomXmlRel))
                {
                    var doc = new XmlDocument { XmlResolver = null };
                    doc.LoadXml(Read(package.GetPart(PackUriHelper.ResolvePartUri(main.Uri, r.TargetUri))).ToString(SaveOptions.DisableFormatting));
                    pres.CustomXMLParts.AddLoaded(doc);
                }
            }
            pres.Saved = MsoTriState.msoTrue;
        }

        private static XElement Read(PackagePart part)
        {
            using (Stream s = part.GetStream())
                return XDocument.Load(s).Root;
        }

        private static void LoadOwn(Presentation pres, XElement root)
        {
            pres.PageSetup.SlideWidth = (float)root.Attribute("width");
            pres.PageSetup.SlideHeight = (float)root.Attribute("height");
            foreach (XElement se in root.Elements("slide"))
            {
                var slide = new Slide(pres) { Layout = (PpSlideLayout)(int)se.Attribute("layout"), ShapeCounter = (int)se.Attribute("counter") };
                pres.SlideList.Add(slide);
                foreach (XElement e in se.Elements("shape"))
                {
                    var s = new Shape(slide, (ShapeKind)Enum.Parse(typeof(ShapeKind), (string)e.Attribute("kind")))
                    {
                        Name = (string)e.Attribute("name"),
                        Left = (float)e.Attribute("left"),
                        Top = (float)e.Attribute("top"),
                        Width = (float)e.Attribute("width"),
                        Height = (float)e.Attribute("height"),
                        ClassType = (string)e.Attribute("class"),
                        SourceName = (string)e.Attribute("source")
                    };
                    foreach (XElement tag in e.Elements("tag"))
                        s.Tags.List.Add(new KeyValuePair<string, string>((string)tag.Attribute("name"), tag.Value));
                    if (e.Element("data") != null)
                        s.Data = Convert.FromBase64String(e.Element("data").Value);
                    if (s.Kind == ShapeKind.TextBox)
                        ReadText(s, e.Element("text"));
                    XElement te = e.Element("table");
                    if (te != null)
                    {
                        var rows = te.Elements("row").ToList();
                        var t = new Table(s, rows.Count, te.Elements("column").Count(), 0);
                        t.Widths.Clear();
                        t.Widths.AddRange(te.Elements("column").Select(c => (float)c.Attribute("width")));
                        for (int r = 0; r < rows.Count; r++)
                        {
                            var cells = rows[r].Elements("cell").ToList();
                            for (int c = 0; c < cells.Count; c++)
                            {
                                string same = (string)cells[c].Attribute("same");
                                if (same != null)
                                {
                                    string[] rc = same.Split(',');
                                    t.Grid[r][c].Shape = t.Grid[int.Parse(rc[0])][int.Parse(rc[1])].Shape;
                                    continue;
                                }
                                Shape cs = t.Grid[r][c].Shape;
                                ReadText(cs, cells[c].Element("text"));
                                cs.Fill.BackColor.RGB = (int)cells[c].Attribute("back");
                                cs.Fill.ForeColor.RGB = (int)cells[c].Attribute("fore");
                            }
                        }
                        s.TableModel = t;
                    }
                    XElement chart = e.Element(WordApi.WordXml.SO + "shape");
                    if (chart != null)
                    {
                        s.ChartModel = new ChartModel();
                        WordApi.WordXml.ReadChartXml(s.ChartModel, chart);
                    }
                    slide.ShapeList.Add(s);
                }
            }
        }

        /// <summary>A presentation not written here: each slide with its text shapes as text boxes.</summary>
        private static void LoadSlides(Presentation pres, Package package, PackagePart main)
        {
            XElement root = Read(main);
            var rels = main.GetRelationshipsByType(SlideRel).ToDictionary(r => r.Id);
            XNamespace r2 = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            // Only sp shapes are kept, each as a text box at zero position and size, with its
            // paragraphs joined by carriage returns. Pictures, tables, charts, tags and layouts
            // are dropped and every slide is marked blank, whereas PowerPoint opens the whole
            // file.
            foreach (XElement id in root.Descendants(PP + "sldId"))
            {
                PackageRelationship rel;
                if (!rels.TryGetValue((string)id.Attribute(r2 + "id") ?? "", out rel))
                    continue;
                var slide = new Slide(pres) { Layout = PpSlideLayout.ppLayoutBlank };
                pres.SlideList.Add(slide);
                XElement sr = Read(package.GetPart(PackUriHelper.ResolvePartUri(main.Uri, rel.TargetUri)));
                foreach (XElement sp in sr.Descendants(PP + "sp"))
                {
                    var s = new Shape(slide, ShapeKind.TextBox)
                    {
                        Name = (string)sp.Descendants(PP + "cNvPr").Attributes("name").FirstOrDefault() ?? "TextBox " + (slide.ShapeCounter + 1)
                    };
                    s.TextFrame.TextRange.Text = string.Join("\r", sp.Descendants(PA + "p").Select(p => string.Concat(p.Descendants(PA + "t").Select(t => t.Value))));
                    slide.ShapeCounter++;
                    slide.ShapeList.Add(s);
                }
            }
        }
    }
}

namespace NetOffice.PowerPointApi.Tools
{
    using System.Runtime.InteropServices;
    using NetOffice.Tools;

    /// <summary>A task pane's content that wants the PowerPoint application when it is made.</summary>
    public interface ITaskPane
    {
        void OnConnection(NetOffice.PowerPointApi.Application application, object[] customArguments);
    }

    /// <summary>Base of a PowerPoint COM add-in: takes the host's calls and raises them as events.</summary>
    public abstract class COMAddin : COMAddinBase<NetOffice.PowerPointApi.Application, ITaskPane>
    {
        [ComRegisterFunction]
        public static void RegisterFunction(Type type) { AttributeHelper.Register(type, "PowerPoint"); }
    }
}
