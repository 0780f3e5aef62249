using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Talsarix.WebClient;
using WordAddInBase.Resource;

namespace PelraVio
{
    /// <summary>
    /// The content of the add-in's custom task pane: the resource pane with the server catalogue and
    /// the resources imported into the document. Office creates it by its type name. PowerPoint
    /// before 2010 has one pane for all windows (share mode); the control then keeps one resource
    /// pane per document window and shows the one of the active window.
    /// </summary>
    [ComVisible(true)]
    public class TaskPaneControl : UserControl
    {
        private ResourcePane _resourcePane;

        /// <summary>
        /// Windows and their resource panes in share mode. The pane made with the control belongs to
        /// the first window that asks for one.
        /// </summary>
        private readonly List<Tuple<NetOffice.PowerPointApi.DocumentWindow, ResourcePane>> _windowPanes =
            new List<Tuple<NetOffice.PowerPointApi.DocumentWindow, ResourcePane>>();

        public TaskPaneControl()
        {
            _resourcePane = AddResourcePane();
        }

        /// <summary>
        /// The resource pane shown; null in share mode once the pane of the last active window has
        /// been disposed and no window has asked for a new one.
        /// </summary>
        public ResourcePane ResourcePane
        {
            get { return _resourcePane; }
        }

        /// <summary>
        /// Shows the resource pane of window, making one if the window has none. registered is true when
        /// the pane's events are already wired: the pane was shown before, or it is the pane made with
        /// the control, which the handler wires when the task pane is created.
        /// </summary>
        public ResourcePane SetResoucePane(NetOffice.PowerPointApi.DocumentWindow window, WebConnect addInStatus, out bool registered)
        {
            registered = true;
            Tuple<NetOffice.PowerPointApi.DocumentWindow, ResourcePane> item = _windowPanes.Find(t => t.Item1 == window);
            if (item == null)
            {
                ResourcePane pane = _resourcePane;
                if (pane == null || _windowPanes.Exists(t => t.Item2 == pane))
                {
                    pane = AddResourcePane();
                    pane.addInStatus = addInStatus;
                    registered = false;
                }
                item = Tuple.Create(window, pane);
                _windowPanes.Add(item);
            }
            _resourcePane = item.Item2;
            foreach (Control control in Controls)
            {
                control.Visible = control == _resourcePane;
            }
            return _resourcePane;
        }

        /// <summary>
        /// Disposes the resource panes whose window has been closed; a closed window throws when it
        /// is read.
        /// </summary>
        public void CheckAndDispose()
        {
            foreach (Tuple<NetOffice.PowerPointApi.DocumentWindow, ResourcePane> item in _windowPanes.ToArray())
            {
                try
                {
                    string caption = item.Item1.Caption;
                }
                catch (Exception)
                {
                    _windowPanes.Remove(item);
                    if (item.Item2 == _resourcePane)
                    {
                        _resourcePane = null;
                    }
                    Controls.Remove(item.Item2);
                    item.Item2.Dispose();
                }
            }
        }

        private ResourcePane AddResourcePane()
        {
            ResourcePane pane = new ResourcePane();
            pane.Dock = DockStyle.Fill;
            Controls.Add(pane);
            return pane;
        }
    }
}
