// The example host standing in for Office: the window of the in-memory Word or PowerPoint. It makes
// Office's add-in calls, shows the ribbon, the visible task panes and a plain text view of the
// document, and offers New, Open and Save.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.PowerPointApi.Enums;
using NetOffice.Tools;
using PelraVio;
using PowerPoint = NetOffice.PowerPointApi;
using Word = NetOffice.WordApi;

namespace OfficeHost
{
    /// <summary>The host's list of task panes: the pane factory adds each pane made and removes it on Delete.</summary>
    class PaneList : Collection<_CustomTaskPane>
    {
        /// <summary>
        /// Raised after each add or remove, with the list already updated; HostForm re-docks its
        /// panes on it.
        /// </summary>
        public event Action Changed;

        protected override void InsertItem(int index, _CustomTaskPane item)
        {
            base.InsertItem(index, item);
            if (Changed != null)
                Changed();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            if (Changed != null)
                Changed();
        }
    }

    /// <summary>
    /// Hosts Word or PowerPoint as the constructor flag says: _word picks the branch in every
    /// member, and OnLoad creates only the matching application.
    /// </summary>
    class HostForm : Form
    {
        private readonly bool _word;
        private Word.Application _wordApp;
        private PowerPoint.Application _pptApp;
        private IDTExtensibility2 _addin;
        private Ribbon _ribbon;
        private readonly PaneList _panes = new PaneList();
        /// <summary>
        /// Holds a docking panel for each listed pane; SyncPanes adds one when it first sees a pane
        /// and drops those whose pane has left _panes.
        /// </summary>
        private readonly Dictionary<_CustomTaskPane, Panel> _paneHosts = new Dictionary<_CustomTaskPane, Panel>();
        private readonly Panel _body = new Panel { Dock = DockStyle.Fill };
        private readonly TextBox _text = new TextBox
        {
            Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both,
            Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 10f)
        };
        /// <summary>
        /// Refreshes once a second, so changes the add-in makes outside a click still reach the
        /// view.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 1000 };

        public HostForm(bool word)
        {
            _word = word;
            Size = new Size(1200, 760);
            // Added before any pane host, the fill text box stays first in the collection, which
            // WinForms docks last, so it takes the space the right-docked panes leave.
            _body.Controls.Add(_text);
            Controls.Add(_body);
        }

        /// <summary>Starts the application and makes the calls Office makes on a COM add-in loaded at start-up.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            object app, addin;
            if (_word)
            {
                app = _wordApp = new Word.Application();
                addin = new WordAddin();
            }
            else
            {
                app = _pptApp = new PowerPoint.Application();
                addin = new PowerPointAddin();
            }
            // The add-in is driven through IDTExtensibility2 for its lifecycle and through its
            // COMAddin base for ribbon XML and panes; a cast throws if the class lacks either.
            _addin = (IDTExtensibility2)addin;
            Array custom = new object[0];
            // OnConnection comes first so the add-in holds the application before it is asked for
            // ribbon XML or panes.
            _addin.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            string customUI = _word ? ((Word.Tools.COMAddin)addin).GetCustomUI("Microsoft.Word.Document")
                : ((PowerPoint.Tools.COMAddin)addin).GetCustomUI("Microsoft.PowerPoint.Presentation");
            _ribbon = new Ribbon(addin, customUI, this);
            _ribbon.Called += RefreshView;
            // Added after _body, the tabs and menu dock above it; the menu, added last, docks
            // first and sits on top.
            Controls.Add(_ribbon.Tabs);
            Controls.Add(BuildMenu());
            // Changed may come off the UI thread; BeginInvoke then queues SyncPanes onto it.
            _panes.Changed += () => { if (InvokeRequired) BeginInvoke(new Action(SyncPanes)); else SyncPanes(); };
            if (_word)
                ((Word.Tools.COMAddin)addin).CTPFactoryAvailable(_panes);
            else
                ((PowerPoint.Tools.COMAddin)addin).CTPFactoryAvailable(_panes);
            _ribbon.Load();
            _addin.OnStartupComplete(ref custom);
            // Because it goes through Run, a failure while making the first document shows a
            // message box instead of escaping OnLoad.
            Run(NewDocument);
            _timer.Tick += (s, a) => RefreshView();
            _timer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer stops first so no tick reads the document during OnBeginShutdown and
            // OnDisconnection.
            _timer.Stop();
            Array custom = new object[0];
            _addin.OnBeginShutdown(ref custom);
            _addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            base.OnFormClosed(e);
        }

        private MenuStrip BuildMenu()
        {
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&New", null, (s, e) => Run(NewDocument));
            file.DropDownItems.Add("&Open...", null, (s, e) => Run(OpenDocument));
            file.DropDownItems.Add("&Save", null, (s, e) => Run(() => SaveDocument(false)));
            file.DropDownItems.Add("Save &As...", null, (s, e) => Run(() => SaveDocument(true)));
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());
            var menu = new MenuStrip();
            menu.Items.Add(file);
            return menu;
        }

        /// <summary>
        /// Shows any exception's message in a box captioned with the window title, then refreshes
        /// whether the action failed or not.
        /// </summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            RefreshView();
        }

        /// <summary>
        /// True once a document window is open; the members that touch the active document test it
        /// first.
        /// </summary>
        private bool HasDocument { get { return _word ? _wordApp.Windows.Count > 0 : _pptApp.Windows.Count > 0; } }

        private COMObject ActiveWindow
        {
            get { return !HasDocument ? null : _word ? (COMObject)_wordApp.ActiveWindow : _pptApp.ActiveWindow; }
        }

        private string DocumentPath { get { return _word ? _wordApp.ActiveDocument.FullName : _pptApp.ActivePresentation.FullName; } }

        private void NewDocument()
        {
            if (_word)
            {
                _wordApp.Documents.Add();
                return;
            }
            PowerPoint.Presentation pres = _pptApp.Presentations.Add();
            pres.Slides.Add(1, PpSlideLayout.ppLayoutBlank).Select();
        }

        private void OpenDocument()
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = _word ? "Word documents|*.docx;*.doc;*.xml|All files|*.*" : "Presentations|*.pptx;*.ppt|All files|*.*";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                if (_word)
                    _wordApp.Documents.Open(dialog.FileName);
                else
                    _pptApp.Presentations.Open(dialog.FileName);
            }
        }

        /// <summary>Saves to the document's file; a document without one (or Save As) asks for a name.</summary>
        private void SaveDocument(bool saveAs)
        {
            if (!HasDocument)
                return;
            // Plain Save writes in place only when the current path names a file on disk;
            // otherwise, as for a document never saved, the dialog asks for a name.
            if (!saveAs && File.Exists(DocumentPath))
            {
                if (_word)
                    _wordApp.ActiveDocument.Save();
                else
                    _pptApp.ActivePresentation.Save();
                return;
            }
            using (var dialog = new SaveFileDialog())
            {
                dialog.FileName = Path.GetFileName(DocumentPath);
                dialog.Filter = _word ? "Word documents|*.docx|Word XML|*.xml" : "Presentations|*.pptx";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                if (_word)
                    _wordApp.ActiveDocument.SaveAs(dialog.FileName);
                else
                    _pptApp.ActivePresentation.SaveAs(dialog.FileName);
            }
        }

        /// <summary>Shows the document's text and the panes of the active window.</summary>
        private void RefreshView()
        {
            // With Word and report.docx open, the caption reads OfficeHost - Word - report.docx;
            // with no document it ends at the application name.
            Text = "OfficeHost - " + (_word ? "Word" : "PowerPoint") + (HasDocument ? " - " + Path.GetFileName(DocumentPath) : string.Empty);
            string text = !HasDocument ? string.Empty : _word ? WordText() : PresentationText();
            // Writing only on change stops each tick from resetting the caret and scroll position.
            if (_text.Text != text)
                _text.Text = text;
            SyncPanes();
        }

        private string WordText()
        {
            // Word ends paragraphs with a bare \r, which the TextBox needs as \r\n, and ends table
            // cells with \a, shown here as a tab: "A\rB" becomes "A\r\nB".
            return _wordApp.ActiveDocument.Content.Text.Replace("\r", "\r\n").Replace('\a', '\t').Replace("\x01", "[object]");
        }

        private string PresentationText()
        {
            var sb = new StringBuilder();
            int index = 0;
            foreach (PowerPoint.Slide slide in _pptApp.ActivePresentation.Slides)
            {
                sb.AppendLine("Slide " + ++index);
                foreach (PowerPoint.Shape shape in slide.Shapes)
                {
                    string tag = shape.Tags["talsarix"];
                    // The tag is shown only when non-empty; the code reads a shape without the tag
                    // as an empty string, not null.
                    sb.AppendLine("  " + shape.Name + (tag.Length > 0 ? "  [talsarix: " + tag + "]" : string.Empty));
                    string text = ShapeText(shape);
                    if (text.Length > 0)
                        sb.AppendLine("    " + text.Replace("\r", "\r\n    "));
                }
            }
            return sb.ToString();
        }

        private static string ShapeText(PowerPoint.Shape shape)
        {
            try
            {
                // Text frame first, then table, else empty; InvalidOperationException is what the
                // code expects when the shape lacks the part asked for.
                return shape.TextFrame.TextRange.Text;
            }
            catch (InvalidOperationException)
            {
            }
            try
            {
                PowerPoint.Table table = shape.Table;
                var rows = new List<string>();
                for (int r = 1; r <= table.Rows.Count; r++)
                    rows.Add(string.Join(" | ", Enumerable.Range(1, table.Columns.Count).Select(c => table.Cell(r, c).Shape.TextFrame.TextRange.Text)));
                return string.Join("\r", rows);
            }
            catch (InvalidOperationException)
            {
                return string.Empty;
            }
        }

        /// <summary>Docks each pane at the right, shown when it is visible and belongs to the active window.</summary>
        private void SyncPanes()
        {
            // ToList copies the stale keys because the dictionary changes inside the loop.
            foreach (_CustomTaskPane gone in _paneHosts.Keys.Where(p => !_panes.Contains(p)).ToList())
            {
                _body.Controls.Remove(_paneHosts[gone]);
                _paneHosts.Remove(gone);
            }
            COMObject active = ActiveWindow;
            foreach (_CustomTaskPane pane in _panes)
            {
                Panel host;
                if (!_paneHosts.TryGetValue(pane, out host))
                {
                    // A new pane gets a bordered, right-docked panel that its content control
                    // fills; the cast throws if ContentControl is not a WinForms Control.
                    host = new Panel { Dock = DockStyle.Right, BorderStyle = BorderStyle.FixedSingle };
                    var content = (Control)pane.ContentControl;
                    content.Dock = DockStyle.Fill;
                    host.Controls.Add(content);
                    _body.Controls.Add(host);
                    _paneHosts.Add(pane, host);
                }
                host.Width = pane.Width;
                // A pane with no window shows everywhere; one tied to a window shows only while
                // that window is active, compared by COMObject ==, so it stays hidden when no
                // document is open.
                host.Visible = pane.Visible && (pane.Window == null || (pane.Window as COMObject) == active);
            }
        }
    }
}
