// The example host standing in for Office: the ribbon. It builds buttons from the add-in's ribbon XML
// and calls the add-in's callbacks by the names the XML gives, as Office does.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using NetOffice.OfficeApi;

namespace OfficeHost
{
    /// <summary>A ribbon element (group or control) as the add-in's callbacks see it.</summary>
    class RibbonControl : IRibbonControl
    {
        /// <summary>
        /// Setting view.Tag to this wrapper is what lets Arrange reach Shown from any group box or
        /// control.
        /// </summary>
        public RibbonControl(XmlElement element, Control view, string fallback)
        {
            Element = element;
            View = view;
            Fallback = fallback;
            view.Tag = this;
        }

        /// <summary>
        /// Empty when the element has no id attribute, as for idMso groups, whose name goes into
        /// Fallback instead.
        /// </summary>
        public string Id { get { return Element.GetAttribute("id"); } }
        public XmlElement Element { get; private set; }
        public Control View { get; private set; }
        public string Fallback { get; private set; }
        /// <summary>
        /// Set by Read from the visible state; Arrange reads this rather than View.Visible, which
        /// reads false while a parent such as an unselected tab page is hidden.
        /// </summary>
        public bool Shown { get; set; }
    }

    /// <summary>
    /// Holds the parsed root and, in _all, one wrapper for each group and control in creation
    /// order; Load runs onLoad and then reads states, and Invalidate rereads them all.
    /// </summary>
    class Ribbon : IRibbonUI
    {
        private static readonly string[] ControlNames = { "button", "toggleButton", "checkBox" };
        private readonly object _addin;
        private readonly Control _owner;
        private readonly XmlElement _root;
        private readonly List<RibbonControl> _all = new List<RibbonControl>();

        public Ribbon(object addin, string customUI, Control owner)
        {
            _addin = addin;
            _owner = owner;
            Tabs = new TabControl { Dock = DockStyle.Top, Height = 140 };
            if (string.IsNullOrEmpty(customUI))
                return;
            var doc = new XmlDocument();
            // With no resolver set, the parser fetches no external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(customUI);
            _root = doc.DocumentElement;
            foreach (XmlElement tab in Descendants(_root, "tab"))
            {
                // The page is named by id or idMso so ActivateTab can find it by key; a tab
                // without a label shows that name.
                var page = new TabPage { Name = Name(tab), Text = tab.GetAttribute("label").Length > 0 ? tab.GetAttribute("label") : Name(tab) };
                Tabs.TabPages.Add(page);
                foreach (XmlElement group in Descendants(tab, "group"))
                    AddGroup(page, group, Name(group), Descendants(group, ControlNames));
            }
            // Only the first contextMenus element counts; its controls join one group on the first
            // tab, and that tab is added when the XML has no tabs.
            XmlElement menus = Descendants(_root, "contextMenus").FirstOrDefault();
            if (menus != null)
            {
                if (Tabs.TabPages.Count == 0)
                    Tabs.TabPages.Add(new TabPage("Context menu"));
                AddGroup(Tabs.TabPages[0], menus, "Context menu", Descendants(menus, ControlNames));
            }
        }

        public TabControl Tabs { get; private set; }

        /// <summary>Raised after each onAction call.</summary>
        public event Action Called;

        /// <summary>Calls the customUI onLoad callback with this ribbon, then reads every control's state.</summary>
        public void Load()
        {
            if (_root == null)
                return;
            // onLoad receives this object as its IRibbonUI, the handle the add-in later uses for
            // Invalidate or ActivateTab.
            Call(_root, "onLoad", this);
            ReadAll();
        }

        public void Invalidate()
        {
            // Calls may come from another thread, so controls are touched only through the owner's
            // UI thread.
            if (_owner.InvokeRequired)
                _owner.BeginInvoke(new Action(ReadAll));
            else
                ReadAll();
        }

        public void ActivateTab(string controlID)
        {
            if (_owner.InvokeRequired)
                _owner.BeginInvoke(new Action(() => ActivateTab(controlID)));
            else if (Tabs.TabPages.ContainsKey(controlID))
                Tabs.SelectedTab = Tabs.TabPages[controlID];
        }

        private void AddGroup(TabPage page, XmlElement group, string fallback, IEnumerable<XmlElement> items)
        {
            var box = new GroupBox();
            page.Controls.Add(box);
            _all.Add(new RibbonControl(group, box, fallback));
            // Items without an id, such as idMso built-ins, are skipped.
            foreach (XmlElement item in items.Where(e => e.HasAttribute("id")))
            {
                Control view;
                // toggleButton and checkBox both become a CheckBox, drawn as a push button for
                // toggleButton.
                if (item.LocalName == "button")
                    view = new Button { AutoSize = true };
                else
                    view = new CheckBox { AutoSize = true, Appearance = item.LocalName == "toggleButton" ? Appearance.Button : Appearance.Normal };
                var control = new RibbonControl(item, view, item.GetAttribute("id"));
                view.Click += (s, e) => OnClick(control);
                box.Controls.Add(view);
                _all.Add(control);
            }
        }

        private void OnClick(RibbonControl control)
        {
            // A CheckBox has already flipped Checked when Click fires, so onAction gets the new
            // pressed state as a second argument; buttons pass only the control.
            var check = control.View as CheckBox;
            if (check != null)
                Call(control.Element, "onAction", control, check.Checked);
            else
                Call(control.Element, "onAction", control);
            // Raised even when the callback was missing or threw, since Call logs those cases and
            // returns null.
            if (Called != null)
                Called();
        }

        private void ReadAll()
        {
            foreach (RibbonControl c in _all)
                Read(c);
            Arrange();
        }

        private void Read(RibbonControl c)
        {
            // The label comes from a getLabel callback, else from the label attribute, else from
            // Fallback.
            c.View.Text = Text(c, "label") ?? c.Fallback;
            c.View.Enabled = Flag(c, "enabled", true);
            var check = c.View as CheckBox;
            if (check != null)
                check.Checked = Flag(c, "pressed", false);
            c.Shown = Flag(c, "visible", true);
            c.View.Visible = c.Shown;
        }

        /// <summary>Places the shown controls in columns of three inside their groups, and the groups side by side.</summary>
        private void Arrange()
        {
            foreach (TabPage page in Tabs.TabPages)
            {
                int x = 3;
                foreach (GroupBox box in page.Controls.OfType<GroupBox>())
                {
                    if (!((RibbonControl)box.Tag).Shown)
                        continue;
                    int left = 6, row = 0, width = 0;
                    foreach (Control view in box.Controls)
                    {
                        if (!((RibbonControl)view.Tag).Shown)
                            continue;
                        // Every fourth shown control starts a new column: five controls sit at y
                        // 18, 48 and 78 at left 6, then at y 18 and 48 at 6 plus the first
                        // column's widest plus 4.
                        if (row == 3)
                        {
                            left += width + 4;
                            row = 0;
                            width = 0;
                        }
                        view.Location = new Point(left, 18 + row++ * 30);
                        width = Math.Max(width, view.GetPreferredSize(Size.Empty).Width);
                    }
                    // Width is the larger of the columns' extent plus 6 and the caption plus 16;
                    // height always fits three rows, 18 + 90 + 4 = 112.
                    box.SetBounds(x, 2, Math.Max(left + width + 6, TextRenderer.MeasureText(box.Text, box.Font).Width + 16), 18 + 3 * 30 + 4);
                    x += box.Width + 3;
                }
            }
        }

        private string Text(RibbonControl c, string name)
        {
            // label gives getLabel and visible gives getVisible; a callback attribute wins over
            // the static one, and a non-string result reads as null.
            string callback = "get" + char.ToUpperInvariant(name[0]) + name.Substring(1);
            if (c.Element.HasAttribute(callback))
                return Call(c.Element, callback, c) as string;
            string value = c.Element.GetAttribute(name);
            return value.Length > 0 ? value : null;
        }

        private bool Flag(RibbonControl c, string name, bool standard)
        {
            string callback = "get" + char.ToUpperInvariant(name[0]) + name.Substring(1);
            if (c.Element.HasAttribute(callback))
                return Call(c.Element, callback, c) as bool? ?? standard;
            string value = c.Element.GetAttribute(name);
            return value.Length == 0 ? standard : value != "false" && value != "0";
        }

        /// <summary>Calls the add-in's public method that the element's attribute names.</summary>
        private object Call(XmlElement element, string attribute, params object[] args)
        {
            string name = element.GetAttribute(attribute);
            // Takes the first public instance method with that name and argument count; parameter
            // types are not compared.
            MethodInfo method = _addin.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                // A missing callback, including an empty attribute name, is logged and yields
                // null, so reads fall back to their defaults.
                Console.Error.WriteLine("[OfficeHost] no callback " + name + " for " + attribute);
                return null;
            }
            try
            {
                return method.Invoke(_addin, args);
            }
            catch (TargetInvocationException ex)
            {
                // The callback's own exception arrives wrapped; the inner one is logged and null
                // is returned.
                Console.Error.WriteLine("[OfficeHost] " + name + ": " + ex.InnerException);
                return null;
            }
        }

        private static string Name(XmlElement e)
        {
            return e.HasAttribute("id") ? e.GetAttribute("id") : e.GetAttribute("idMso");
        }

        private static IEnumerable<XmlElement> Descendants(XmlElement e, params string[] names)
        {
            // Matching by LocalName ignores namespace prefixes; matches come in document order at
            // any depth.
            return e.SelectNodes("descendant::*").OfType<XmlElement>().Where(d => names.Contains(d.LocalName));
        }
    }
}
