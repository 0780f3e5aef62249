// Stand-in for NetOffice.OfficeApi: ribbon and task-pane objects, custom XML parts over real XML,
// and the Office enums the add-in uses. Plain .NET objects; no COM anywhere.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0, msoCTrue = 1, msoTriStateToggle = -3, msoTriStateMixed = -2 }

    public enum MsoCTPDockPosition { msoCTPDockPositionLeft = 0, msoCTPDockPositionTop = 1, msoCTPDockPositionRight = 2, msoCTPDockPositionBottom = 3, msoCTPDockPositionFloating = 4 }

    public enum XlChartType { xlColumnClustered = 51, xlLine = 4, xlPie = 5, xlBarClustered = 57 }

    public enum MsoHorizontalAnchor { msoAnchorNone = 1, msoAnchorCenter = 2 }

    public enum MsoVerticalAnchor { msoAnchorTop = 1, msoAnchorMiddle = 3, msoAnchorBottom = 4 }

    public enum MsoTextOrientation { msoTextOrientationHorizontal = 1, msoTextOrientationUpward = 2, msoTextOrientationDownward = 3 }
}

namespace NetOffice.OfficeApi
{
    using NetOffice.OfficeApi.Enums;

    /// <summary>The ribbon as the host shows it; the host implements it.</summary>
    public interface IRibbonUI
    {
        void Invalidate();
        void ActivateTab(string controlID);
    }

    /// <summary>The ribbon control a callback is made for; the host implements it.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
    }

    /// <summary>The Office command bars. They hold no built-in images here.</summary>
    public class CommandBars : COMObject
    {
    }

    public delegate void CustomTaskPane_VisibleStateChangeEventHandler(_CustomTaskPane CustomTaskPaneInst);

    public delegate void CustomTaskPane_DockPositionStateChangeEventHandler(_CustomTaskPane CustomTaskPaneInst);

    public class CustomTaskPane : COMObject
    {
        private bool _visible;
        private ICollection<_CustomTaskPane> _host;

        internal CustomTaskPane(UserControl content, string title, object window, ICollection<_CustomTaskPane> host)
        {
            ContentControl = content;
            Title = title;
            Window = window;
            Width = content.Width;
            _host = host;
        }

        internal string Title { get; private set; }
        public object ContentControl { get; private set; }
        public object Window { get; private set; }
        public int Width { get; set; }
        /// <summary>
        /// Setting the dock position only stores it and raises no change event here, and a new pane
        /// starts at the left edge (0). Office instead docks a new pane on the right and raises
        /// DockPositionStateChange when the position changes.
        /// </summary>
        public MsoCTPDockPosition DockPosition { get; set; }

        public bool Visible
        {
            get { CheckAlive(); return _visible; }
            set
            {
                CheckAlive();
                if (_visible == value)
                    return;
                _visible = value;
                if (VisibleStateChangeEvent != null)
                    VisibleStateChangeEvent((_CustomTaskPane)this);
            }
        }

        public event CustomTaskPane_VisibleStateChangeEventHandler VisibleStateChangeEvent;

        public void Delete()
        {
            CheckAlive();
            _visible = false;
            IsDeleted = true;
            if (_host != null)
                _host.Remove((_CustomTaskPane)this);
            ((Control)ContentControl).Dispose();
        }

        internal bool IsDeleted { get; private set; }

        private void CheckAlive()
        {
            if (IsDeleted)
                throw new InvalidOperationException("The task pane has been deleted.");
        }
    }

    /// <summary>A pane as the factory creates it.</summary>
    public class _CustomTaskPane : CustomTaskPane
    {
        internal _CustomTaskPane(UserControl content, string title, object window, ICollection<_CustomTaskPane> host)
            : base(content, title, window, host)
        {
        }
    }

    /// <summary>
    /// Makes task panes. The host hands over its pane list as the proxy; each pane made is added
    /// to it and removed again on Delete.
    /// </summary>
    public class ICTPFactory : COMObject
    {
        private readonly COMObject _parent;
        private readonly ICollection<_CustomTaskPane> _host;

        public ICTPFactory(COMObject parentObject, object comProxy)
        {
            _parent = parentObject;
            _host = comProxy as ICollection<_CustomTaskPane>;
        }

        public _CustomTaskPane CreateCTP(string cTPAxID, string cTPTitle)
        {
            return CreateCTP(cTPAxID, cTPTitle, null);
        }

        /// <summary>Creates the pane's UserControl from its type name, for the given (or the active) window.</summary>
        public _CustomTaskPane CreateCTP(string cTPAxID, string cTPTitle, object cTPParentWindow)
        {
            // The id is taken as a .NET type name and searched for in every loaded assembly. It
            // must name a UserControl, which is built with its parameterless constructor. Office
            // instead creates an ActiveX control from a ProgID.
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(cTPAxID, false))
                .FirstOrDefault(t => t != null);
            if (type == null || !typeof(UserControl).IsAssignableFrom(type))
                throw new ArgumentException("No UserControl type named " + cTPAxID);
            UserControl content = (UserControl)Activator.CreateInstance(type);
            object window = cTPParentWindow ?? ActiveWindow();
            var pane = new _CustomTaskPane(content, cTPTitle, window, _host);
            if (_host != null)
                _host.Add(pane);
            return pane;
        }

        private object ActiveWindow()
        {
            var word = _parent as NetOffice.WordApi.Application;
            if (word != null)
                return word.Windows.Count > 0 ? word.ActiveWindow : null;
            var ppt = _parent as NetOffice.PowerPointApi.Application;
            if (ppt != null)
                return ppt.Windows.Count > 0 ? ppt.ActiveWindow : null;
            return null;
        }
    }

    public class CustomXMLNode : COMObject
    {
        internal CustomXMLNode(CustomXMLPart part, XmlNode node)
        {
            Part = part;
            Node = node;
        }
        internal CustomXMLPart Part { get; private set; }
        internal XmlNode Node { get; private set; }

        public string BaseName { get { return Node.LocalName; } }
        public string XML { get { return Node.OuterXml; } }

        public void Delete()
        {
            Node.ParentNode.RemoveChild(Node);
            Part.Changed();
        }

        public void AppendChildSubtree(string bstrXML)
        {
            XmlDocumentFragment fragment = Node.OwnerDocument.CreateDocumentFragment();
            fragment.InnerXml = bstrXML;
            // The subtree may come as a whole XML document: its declaration is not part of it.
            foreach (XmlDeclaration declaration in fragment.ChildNodes.OfType<XmlDeclaration>().ToList())
                fragment.RemoveChild(declaration);
            Node.AppendChild(fragment);
            Part.Changed();
        }
    }

    public class CustomXMLPart : COMObject
    {
        private readonly CustomXMLParts _owner;

        internal CustomXMLPart(CustomXMLParts owner, XmlDocument document, bool builtIn)
        {
            _owner = owner;
            Document = document;
            BuiltIn = builtIn;
        }

        internal XmlDocument Document { get; private set; }
        public bool BuiltIn { get; private set; }
        public string XML { get { return Document.OuterXml; } }

        public CustomXMLNode DocumentElement
        {
            get { return Document.DocumentElement == null ? null : new CustomXMLNode(this, Document.DocumentElement); }
        }

        public CustomXMLNode SelectSingleNode(string xPath)
        {
            XmlNode node = Document.SelectSingleNode(xPath);
            return node == null ? null : new CustomXMLNode(this, node);
        }

        public void Delete()
        {
            _owner.Remove(this);
        }

        internal void Changed() { _owner.Changed(); }
    }

    public class CustomXMLParts : COMObject, IEnumerable
    {
        /// <summary>
        /// The collection starts empty, and loaded parts are marked as not built in. In an Office
        /// document the collection also holds built-in document property parts.
        /// </summary>
        private readonly List<CustomXMLPart> _parts = new List<CustomXMLPart>();
        private readonly Action _changed;

        internal CustomXMLParts(Action changed) { _changed = changed; }

        public CustomXMLPart Add(string xml = null)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            if (!string.IsNullOrEmpty(xml))
                doc.LoadXml(xml);
            var part = new CustomXMLPart(this, doc, false);
            _parts.Add(part);
            Changed();
            return part;
        }

        internal void AddLoaded(XmlDocument doc) { _parts.Add(new CustomXMLPart(this, doc, false)); }

        internal IEnumerable<CustomXMLPart> Parts { get { return _parts; } }

        internal void Remove(CustomXMLPart part)
        {
            if (_parts.Remove(part))
                Changed();
        }

        internal void Changed()
        {
            if (_changed != null)
                _changed();
        }

        public IEnumerator GetEnumerator() { return _parts.ToList().GetEnumerator(); }
    }
}
