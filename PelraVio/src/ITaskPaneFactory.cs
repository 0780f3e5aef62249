using System;
using NetOffice.OfficeApi;

namespace PelraVio
{
    /// <summary>
    /// Makes and removes the custom task panes of an add-in. WordAddin and PowerPointAddin implement
    /// it over Office's pane factory; TaskPaneManager asks it for one pane per window.
    /// </summary>
    public interface ITaskPaneFactory
    {
        /// <summary>
        /// Creates a pane showing a control of ctrlType for parentWindow. Before Office has handed
        /// over its factory the request is only queued.
        /// </summary>
        object AddCustomTaskPane(Type ctrlType, string title, object parentWindow);

        void RemoveCustomTaskPane(CustomTaskPane pane);
    }
}
