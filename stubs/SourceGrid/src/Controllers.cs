// Stand-in for the SourceGrid grid control (not served by the package registry): the controllers
// that receive a grid's mouse and edit events, as ParamLayoutForm uses them.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace SourceGrid.Cells.Controllers
{
    /// <summary>
    /// Receives the events of a grid's cells. Every hook does nothing until a subclass overrides it.
    /// </summary>
    public class ControllerBase
    {
        public virtual void OnMouseDown(CellContext sender, MouseEventArgs e)
        {
        }

        public virtual void OnMouseUp(CellContext sender, MouseEventArgs e)
        {
        }

        public virtual void OnMouseMove(CellContext sender, MouseEventArgs e)
        {
        }

        public virtual void OnEditStarting(CellContext sender, CancelEventArgs e)
        {
        }
    }

    /// <summary>
    /// Selects with the left button: a click selects the cell, Shift extends a range from the
    /// active position, Control adds or removes a cell. Default is given to every grid created
    /// after it is set.
    /// </summary>
    public class MouseSelection : ControllerBase
    {
        public static MouseSelection Default { get; set; } = new MouseSelection();

        public override void OnMouseDown(CellContext sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            GridVirtual grid = sender.Grid;
            SelectionBase selection = grid.Selection;
            bool multi = selection.EnableMultiSelection;
            bool extend = multi && (Control.ModifierKeys & Keys.Shift) == Keys.Shift
                && (grid.SpecialKeys & GridSpecialKeys.Shift) == GridSpecialKeys.Shift
                && selection.ActivePosition != Position.Empty;
            bool add = multi && (Control.ModifierKeys & Keys.Control) == Keys.Control
                && (grid.SpecialKeys & GridSpecialKeys.Control) == GridSpecialKeys.Control;
            if (extend)
            {
                selection.ResetSelection(true);
                selection.SelectRange(new Range(selection.ActivePosition, sender.Position), true);
            }
            else if (add && selection.IsSelectedCell(sender.Position))
            {
                selection.SelectCell(sender.Position, false);
            }
            else
            {
                selection.Focus(sender.Position, !add);
            }
        }
    }

    /// <summary>
    /// The controllers of a grid, called in the order they were added.
    /// </summary>
    public class ControllerContainer
    {
        private readonly List<ControllerBase> controllers = new List<ControllerBase>();

        public void AddController(ControllerBase controller)
        {
            if (controller != null && !controllers.Contains(controller))
                controllers.Add(controller);
        }

        internal void OnMouseDown(CellContext sender, MouseEventArgs e)
        {
            foreach (ControllerBase c in controllers.ToArray())
                c.OnMouseDown(sender, e);
        }

        internal void OnMouseUp(CellContext sender, MouseEventArgs e)
        {
            foreach (ControllerBase c in controllers.ToArray())
                c.OnMouseUp(sender, e);
        }

        internal void OnMouseMove(CellContext sender, MouseEventArgs e)
        {
            foreach (ControllerBase c in controllers.ToArray())
                c.OnMouseMove(sender, e);
        }

        internal bool OnEditStarting(CellContext sender)
        {
            CancelEventArgs e = new CancelEventArgs();
            foreach (ControllerBase c in controllers.ToArray())
                c.OnEditStarting(sender, e);
            return !e.Cancel;
        }
    }
}
