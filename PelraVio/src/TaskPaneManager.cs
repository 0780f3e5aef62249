/*
 * Keeps the custom task panes of a Word or PowerPoint add-in, either as one pane shared by every
 * window or as one pane per document window. In per-window mode each entry pairs a pane with its
 * document or presentation and its window. Add reuses a matching entry or asks the factory for a
 * new pane, and the close and hide methods act on these entries. Any entry whose COM access throws
 * during a scan is treated as dead and dropped.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.ExcelApi;

namespace PelraVio
{
    /// <summary>
    /// Carries the pane that has just been created to CreatePaneEvent listeners.
    /// </summary>
    class TaskPaneEvent : EventArgs
    {
        public TaskPaneEvent(CustomTaskPane pane)
        {
            Pane = pane;
        }
        public CustomTaskPane Pane { get; private set; }
    }
    class TaskPaneManager
    {
        private ITaskPaneFactory _ctp;
        /// <summary>
        /// When true, the single pane in _pane is handed out for every window and _paneList is
        /// never filled.
        /// </summary>
        private bool _shareMode;
        /// <summary>
        /// In share mode, the one shared pane; in per-window mode, the pane most recently found or
        /// created by Add.
        /// </summary>
        private CustomTaskPane _pane;
        public event EventHandler<TaskPaneEvent> CreatePaneEvent;

        /// <summary>
        /// Each entry holds the pane, its document or presentation, and its window, in that order.
        /// </summary>
        List<Tuple<CustomTaskPane, COMObject, COMObject>> _paneList = new List<Tuple<CustomTaskPane, COMObject, COMObject>>();

        public TaskPaneManager(ITaskPaneFactory ctp, bool shareMode)
        {
            _ctp = ctp;
            _shareMode = shareMode;
        }


        /// <summary>
        /// Raised only when the factory actually creates a pane, not when an existing one is
        /// reused.
        /// </summary>
        protected void OnCreatePane(CustomTaskPane pane)
        {
            if (CreatePaneEvent != null)
            {
                CreatePaneEvent(this, new TaskPaneEvent(pane));
            }
        }

        /// <summary>
        /// Returns the last entry whose pane window equals the given window, or null. Entries whose
        /// window can't be read are removed before returning.
        /// </summary>
        public Tuple<CustomTaskPane, COMObject, COMObject> Find(object parentWindow )
        {
            if(_shareMode && _pane == null )
            {
                return null;
            }
            List<Tuple<CustomTaskPane, COMObject, COMObject>> removeList = new List<Tuple<CustomTaskPane, COMObject, COMObject>>();
            Tuple<CustomTaskPane, COMObject, COMObject> pane = null;
            foreach(Tuple<CustomTaskPane, COMObject, COMObject> t in _paneList)
            {
                try
                {
                    COMObject window = t.Item1.Window as COMObject;
                    COMObject doc = parentWindow as COMObject;
                    if (window == doc)
                    {
                        pane = t;
                    }
                }
                catch
                {
                    removeList.Add(t);
                }
            }
            foreach(Tuple<CustomTaskPane, COMObject, COMObject> t in removeList)
            {
                _paneList.Remove(t);
            }
            return pane;  
        }
        /// <summary>
        /// In share mode the first call creates the shared pane, and later calls return it whatever
        /// window they pass. Otherwise the list is searched for an entry whose stored window equals
        /// parentWindow, and entries for Word windows with an empty caption are skipped. If no
        /// match is found, a new pane is created and registered.
        /// </summary>
        public CustomTaskPane Add(Type ctrlType, string title, object parentWindow)
        {
            if (_shareMode)
            {
                if (_pane == null)
                {
                    _pane = (CustomTaskPane)_ctp.AddCustomTaskPane(ctrlType, title, parentWindow);
                    OnCreatePane(_pane);
                }
                return _pane;
            }

            List<Tuple<CustomTaskPane, COMObject, COMObject>> removeList = new List<Tuple<CustomTaskPane, COMObject, COMObject>>();
            // Cleared first so a pane from an earlier call is never returned for a different
            // window.
            _pane = null;
            COMObject doc = parentWindow as COMObject;
            foreach (Tuple<CustomTaskPane, COMObject, COMObject> t in _paneList)
            {
                try
                {
                    NetOffice.WordApi.Window window = t.Item3 as NetOffice.WordApi.Window;
                    if (window == null || window.Caption != string.Empty)
                    {
                        if (t.Item3 == doc)
                        {
                            _pane = t.Item1;
                        }
                    }
                }
                catch
                {
                    removeList.Add(t);
                }
            }
            foreach (Tuple<CustomTaskPane, COMObject, COMObject> t in removeList)
            {
                t.Item1.OnDispose -= Cancel_OnDispose;
                t.Item3.OnDispose -= Cancel_OnDispose;
                // The pane may already be gone, so a failing Delete is ignored and the entry is
                // still removed.
                try
                {
                    t.Item1.Delete();
                }
                catch
                {
                }
                _paneList.Remove(t);
            }

            if (_pane == null)
            {

                _pane = (CustomTaskPane)_ctp.AddCustomTaskPane(ctrlType, title, parentWindow);
                // Only Word windows and PowerPoint document windows are recorded. Other window
                // types still get a pane but no entry, so each later call creates another.
                if (parentWindow is NetOffice.WordApi.Window)
                {
                    _paneList.Add(Tuple.Create(_pane, (parentWindow as NetOffice.WordApi.Window).Document as COMObject, parentWindow as COMObject));
                }
                else if (parentWindow is NetOffice.PowerPointApi.DocumentWindow)
                {
                    _paneList.Add(Tuple.Create(_pane, (parentWindow as NetOffice.PowerPointApi.DocumentWindow).Presentation as COMObject, parentWindow as COMObject));
                }
                OnCreatePane(_pane);
                // Disposal notifications for the new pane and its window wrapper go to
                // Cancel_OnDispose. These handlers are detached again when the entry is dropped as
                // dead.
                _pane.OnDispose += Cancel_OnDispose;
                doc.OnDispose += Cancel_OnDispose;
            }
            
            return _pane;
        }

        /// <summary>
        /// Sets Cancel on every dispose notification it is attached to.
        /// </summary>
        public void Cancel_OnDispose(OnDisposeEventArgs eventArgs)
        {
            eventArgs.Cancel = true;
        }

        /// <summary>
        /// Does nothing in share mode or when no entry matches.
        /// </summary>
        public void CloseByWindow(object window)
        {
            if (_shareMode)
                return;
            Tuple<CustomTaskPane, COMObject, COMObject> t = Find(window);
            if (t != null)
            {
                t.Item1.Delete();
                _paneList.Remove(t);
            }
        }
        /// <summary>
        /// Matches by the stored document or presentation, so the panes of every window showing
        /// that document are deleted. Entries that throw during the comparison are dropped without
        /// deleting their panes.
        /// </summary>
        public void CloseByDocument(object doc) 
        {
            if (_shareMode)
                return;

            List<Tuple<CustomTaskPane, COMObject, COMObject>> foundList = new List<Tuple<CustomTaskPane, COMObject, COMObject>>();
            List<Tuple<CustomTaskPane, COMObject, COMObject>> removeList = new List<Tuple<CustomTaskPane, COMObject, COMObject>>();
            foreach (Tuple<CustomTaskPane, COMObject, COMObject> t in _paneList)
            {
                try
                {
                    if (doc as COMObject == t.Item2)
                    {
                        foundList.Add(t);
                    }
                }
                catch
                {
                    removeList.Add(t);
                }
            }

            foreach (Tuple<CustomTaskPane, COMObject, COMObject> t in removeList)
            {
                _paneList.Remove(t);
            }

            foreach (Tuple<CustomTaskPane, COMObject, COMObject> t in foundList)
            {
                _paneList.Remove(t);
                t.Item1.Delete();
            }

        }

        /// <summary>
        /// Creates a TaskPaneControl pane titled with the resource panel name only if none exists
        /// for the window.
        /// </summary>
        public CustomTaskPane GetPane(object window)
        {
            return Add(typeof(TaskPaneControl), WordAddInBase.StringResource.PanelName, window);
        }

        public void HideAllPanel()
        {
            if( _shareMode )
            {
                // In share mode only the shared pane is hidden, once it has been created.
                if (_pane != null)
                    _pane.Visible = false;
                return;
            }
            // A pane whose Visible can't be set is dropped from the list.
            List<Tuple<CustomTaskPane, COMObject, COMObject>> removeList = new List<Tuple<CustomTaskPane, COMObject, COMObject>>();
            foreach (Tuple<CustomTaskPane, COMObject, COMObject> t in _paneList)
            {
                try
                {
                    t.Item1.Visible = false;
                }
                catch
                {
                    removeList.Add(t);
                }
            }

            foreach (Tuple<CustomTaskPane, COMObject, COMObject> t in removeList)
            {
                _paneList.Remove(t);
            }
        }

    }
}
