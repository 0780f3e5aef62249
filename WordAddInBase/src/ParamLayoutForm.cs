/*
 * Edits a document's parameter layout in a modal dialog. The layout is a SourceGrid grid whose
 * cells each hold a CellObj and may carry a column span, a stored width and an alignment, beside a
 * list of parameters kept off the grid. Init parses docData.Settings into the grid and fills the
 * list. PopupMenu then changes the grid's structure from the context menu and the toolbar, and
 * drag and drop moves parameters between cells and between grid and list. After each change that
 * can take a parameter off the grid, OnCellsChanged rebuilds the list as every ParamDict entry not
 * placed on the grid. buttonOK_Click writes the grid and the list back into docData.Settings, so
 * Init must run before the dialog is shown.
 */
using System;
#region Using directives
using Talsarix.WebClient;
using NLog;
using Talsarix.WebClient.Util;
using SourceGrid;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using SourceGrid.Cells.Views;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
#endregion
namespace WordAddInBase
{
    /// <summary>
    /// Holds one document's layout between Init and buttonOK_Click. The drop handlers,
    /// OnCellsChanged, AutoAdd and buttonOK_Click all read GlobalDict and docData, which only Init
    /// sets.
    /// </summary>
    public class ParamLayoutForm : FormBase
    {
        /// <summary>
        /// The single PopupMenu bound to grid1. The context menu and the toolbar both call its
        /// handlers, so each structural edit has one implementation.
        /// </summary>
        private PopupMenu popMenuController;
        /// <summary>
        /// Set by Init; buttonOK_Click writes the new settings string into it, and Cancel leaves it
        /// untouched.
        /// </summary>
        private DocumentData docData;
        /// <summary>
        /// InitializeComponent never assigns this container, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The layout grid. Each position that owns a cell holds a CellObj in Value, and Tag
        /// optionally holds the cell's total width as a string.
        /// </summary>
        private SourceGrid.Grid grid1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonMerge;
        private System.Windows.Forms.ToolStripButton toolStripButtonSplit;
        private System.Windows.Forms.ToolStripButton toolStripButtonInsertRow;
        private System.Windows.Forms.ToolStripButton toolStripButtonDeleteRow;
        private System.Windows.Forms.ToolStripButton toolStripButtonInsertCol;
        private System.Windows.Forms.ToolStripButton toolStripButtonDeleteCol;
        private System.Windows.Forms.ToolStripButton toolStripButtonAlignLeft;
        private System.Windows.Forms.ToolStripButton toolStripButtonAlignCenter;
        private System.Windows.Forms.ToolStripButton toolStripButtonAlignRight;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripButtonClear;
        /// <summary>
        /// The list of parameters kept off the grid. Each row shows alias and reports, and its Tag
        /// holds the ResObject that AutoAdd, drags and buttonOK_Click read.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnDataset;
        /// <summary>
        /// Saved as AutoRefresh in the settings; on when no settings exist yet.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxAutoRefresh;
        private DevAge.Windows.Forms.Line line1;
        /// <summary>
        /// Saved as Paging in the settings; off when no settings exist yet.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxPaging;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;

        public static Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This grid controller shows the context menu on right-button release and edits the layout
        /// of Grid, which must be set before any handler runs. CellsChangedEvent lets the form
        /// rebuild the hidden list after changes that can take parameters off the grid.
        /// </summary>
        public class PopupMenu : SourceGrid.Cells.Controllers.ControllerBase
        {
            /// <summary>
            /// The form subscribes OnCellsChanged in its constructor. Merge, RemoveRow, RemoveCol
            /// and Clear raise it; Split, the inserts, SetColWidth and the align handlers do not,
            /// since they never take a value off the grid.
            /// </summary>
            public delegate void CellsChangedDelegate();
            public CellsChangedDelegate CellsChangedEvent;

            /// <summary>
            /// Every handler dereferences this, so it must be set right after construction, as the
            /// form's constructor does.
            /// </summary>
            public Grid Grid { get; set; }

            /// <summary>
            /// One strip is built once and shown again on each right click.
            /// </summary>
            private ContextMenuStrip menu = new ContextMenuStrip();

            public PopupMenu()
            {
                // Each item calls the public handler of the same name, which reads the current
                // selection, so the menu keeps no state of its own. Alignment and Clear are only
                // on the toolbar, and column width is only here.
                menu.Items.Add(Resources.PopupMenu_MergeCell, null, new EventHandler(Merge));
                menu.Items.Add(Resources.PopupMenu_SplitCell, null, new EventHandler(Split));
                menu.Items.Add(Resources.PopupMenu_InsertRow, null, new EventHandler(InsertRow));
                menu.Items.Add(Resources.PopupMenu_DeleteRow, null, new EventHandler(RemoveRow));
                menu.Items.Add(Resources.PopupMenu_InsertColumn, null, new EventHandler(InsertCol));
                menu.Items.Add(Resources.PopupMenu_DeleteColumn, null, new EventHandler(RemoveCol));
                menu.Items.Add(Resources.PopupMenu_SetColWidth, null, new EventHandler(SetColWidth));
            }

            /// <summary>
            /// MyMouseSelection has already moved the selection to the clicked cell on mouse-down,
            /// so the menu's actions target the cell under the pointer.
            /// </summary>
            public override void OnMouseUp(CellContext sender, MouseEventArgs e)
            {
                base.OnMouseUp(sender, e);
                if (e.Button == MouseButtons.Right)
                    menu.Show(sender.Grid, new Point(e.X, e.Y));
            }

            /// <summary>
            /// Returns the cell only at its own top-left position. For a cell at (0,1) with colspan
            /// 2, GetCell(grid,0,1) returns it and GetCell(grid,0,2) returns null.
            /// </summary>
            public static ICell GetCell(Grid grid, int row, int col)
            {
                ICell c = grid[row, col];
                Range r = c.Range;
                Position p = r.Start;
                // At a covered position the grid returns the spanning cell, whose range starts
                // elsewhere. Returning null there makes range loops visit each spanned cell only
                // once, at its top-left position. The position must hold a cell.
                if (p.Row != row || c.Range.Start.Column != col)
                    return null;
                return c;
            }

            /// <summary>
            /// Makes two passes over the selection. The first finds a width shared by every owned
            /// cell to preset the dialog; the second writes the dialog's value to each owned cell
            /// and resizes its columns.
            /// </summary>
            public void SetColWidth(object sender, EventArgs e)
            {
                // The same region is reused after the dialog closes, so the new width lands on the
                // cells selected when the menu opened.
                RangeRegion r = Grid.Selection.GetSelectionRegion();
                string width = null;
                bool first = true;
                // The breaks leave only the column loop. Once first is cleared, width can only
                // keep its value or become null, so the remaining rows never change the result.
                foreach (Range range in r)
                {
                    for (int i = 0; i < range.RowsCount; i++)
                    {
                        for (int j = 0; j < range.ColumnsCount; j++)
                        {
                            ICell cell = GetCell(Grid, range.Start.Row + i, range.Start.Column + j);
                            if (cell == null) continue;
                            // The dialog is preset only when every selected cell carries the same
                            // stored width. If the first cell has no width, or any cell differs,
                            // width stays null.
                            if (first)
                            {
                                if (cell.Tag != null)
                                    width = cell.Tag.ToString();
                                first = false;
                            }
                            else
                            {
                                if (width == null)
                                {
                                    if (cell.Tag == null) continue;
                                    break;
                                }
                                else
                                {
                                    if (cell.Tag == null || cell.Tag.ToString() != width)
                                    {
                                        width = null;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                using (ColWidthForm dlg = new ColWidthForm())
                {
                    if (width != null)
                    {
                        int w = 0;
                        // A non-numeric Tag, which Init keeps as saved, leaves w at 0, so the
                        // dialog opens at 0.
                        int.TryParse(width, out w);
                        dlg.ColWidth = w;
                    }
                    // Cancel leaves every Tag and column width as it was.
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        foreach (Range range in r)
                        {
                            for (int i = 0; i < range.RowsCount; i++)
                            {
                                for (int j = 0; j < range.ColumnsCount; j++)
                                {
                                    ICell cell = GetCell(Grid, range.Start.Row + i, range.Start.Column + j);
                                    if (cell != null)
                                    {
                                        // A width of 0 or less clears the stored width and leaves
                                        // the column widths as they are.
                                        cell.Tag = dlg.ColWidth > 0 ? dlg.ColWidth.ToString() : null;
                                        if (dlg.ColWidth > 0)
                                        {
                                            // The total width is split evenly over the spanned
                                            // columns and the remainder is dropped. For example,
                                            // 250 over a span of 3 gives 83 per column. Tag keeps
                                            // the total, which buttonOK_Click saves.
                                            int per = dlg.ColWidth/cell.ColumnSpan;
                                            for (int k = 0; k < cell.ColumnSpan; k++)
                                            {
                                                // cell.Column.Index is the cell's own start column,
                                                // so k walks across exactly the columns the span
                                                // covers.
                                                Grid.Columns[cell.Column.Index + k].Width = per;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Grid[r.Start] must hold a cell, since the span is set on it. Merging (2,0) to (2,2)
            /// removes the cells at (2,1) and (2,2) and gives (2,0) a span of 1 row by 3 columns.
            /// </summary>
            private void Merge(Range r)
            {
                // Only single-row selections can be merged, because the saved layout keeps column
                // spans only.
                if (r.RowsCount > 1)
                {
                    MessageBox.Show(Resources.ParamLayoutForm_Err_Merge, StringResource.SystemTip);
                    return;
                }
                for (int i = 0; i < r.RowsCount; i++)
                {
                    for (int j = 0; j < r.ColumnsCount; j++)
                    {
                        // Every cell but the top-left is removed so the span can cover those
                        // positions. Their values are dropped, and the cells-changed event returns
                        // any parameter among them to the hidden list.
                        if (i > 0 || j > 0)
                            Grid[r.Start.Row + i, r.Start.Column + j] = null;
                    }
                }
                // With one row, this sets a column span of ColumnsCount on the top-left cell,
                // covering the positions emptied above.
                Grid[r.Start].SetSpan(r.RowsCount, r.ColumnsCount);
                RaiseCellsChangedEvent();
            }

            /// <summary>
            /// Does nothing when no handler is subscribed.
            /// </summary>
            private void RaiseCellsChangedEvent()
            {
                if (CellsChangedEvent != null)
                    CellsChangedEvent();
            }

            /// <summary>
            /// Splitting keeps values and fills only positions that were covered, so no parameter
            /// leaves the grid and no cells-changed event is raised.
            /// </summary>
            private void Split(Range r)
            {
                // A single position has nothing to split.
                if (r.RowsCount == 1 && r.ColumnsCount == 1)
                {
                    return;
                }
                for (int i = 0; i < r.RowsCount; i++)
                {
                    for (int j = 0; j < r.ColumnsCount; j++)
                    {
                        ICell cell = Grid[r.Start.Row + i, r.Start.Column + j];
                        // Empty positions get a fresh empty cell, and unspanned cells keep their
                        // value. A spanned cell is reduced to 1x1 and the span index is updated.
                        // Positions it covered then read as null later in this loop and are
                        // filled with empty cells.
                        if (cell == null)
                        {
                            Grid[r.Start.Row + i, r.Start.Column + j] = CreateEmptyCell();
                        }
                        else if (cell.RowSpan > 1 || cell.ColumnSpan > 1)
                        {
                            cell.SetSpan(1, 1);
                            Grid.SpannedCellReferences.Update(Range.FromPosition(new Position(r.Start.Row + i, r.Start.Column + j)));
                        }
                    }
                }
            }

            /// <summary>
            /// Wraps a default CellObj, the same value the form writes into positions it empties
            /// elsewhere, such as a dropped source cell.
            /// </summary>
            private static SourceGrid.Cells.Cell CreateEmptyCell()
            {
                return CellObj.CreateCell(new CellObj());
            }

            /// <summary>
            /// Acts only when exactly one range is selected; a selection of several ranges is
            /// ignored without a message.
            /// </summary>
            public void Merge(object sender, EventArgs e)
            {
                RangeRegion regions = Grid.Selection.GetSelectionRegion();
                if (regions.Count == 1)
                {
                    Merge(regions[0]);
                    // The grid is repainted so the new span shows at once.
                    Grid.Refresh();
                }
            }

            /// <summary>
            /// Each selected range is split on its own, and the grid is repainted once at the end.
            /// </summary>
            public void Split(object sender, EventArgs e)
            {
                RangeRegion r = Grid.Selection.GetSelectionRegion();
                if (r.Count > 0)
                {
                    foreach (Range range in r)
                    {
                        Split(range);
                    }
                    Grid.Refresh();
                }
            }

            /// <summary>
            /// The bounds are inclusive, and existing cells are kept.
            /// </summary>
            public void AddEmptyCells(Range range)
            {
                for (int r = range.Start.Row; r <= range.End.Row; r++)
                    for (int c = range.Start.Column; c <= range.End.Column; c++)
                        if (Grid[r, c] == null)
                            Grid[r, c] = CreateEmptyCell();
            }

            /// <summary>
            /// New rows go above the selection. With a selection of two or more ranges nothing is
            /// inserted.
            /// </summary>
            public void InsertRow(object sender, EventArgs e)
            {
                // On an empty grid this creates the first row and column and selects (0,0). The
                // click then does nothing more.
                if (CheckEmptyAndInsert())
                    return;

                RangeRegion r = Grid.Selection.GetSelectionRegion();
                if (r.Count == 1)
                {
                    Range rg = r[0];
                    int pos = rg.Start.Row;
                    // Inserting repeatedly at the same index pushes earlier inserts down. As many
                    // empty rows as the selection spans appear above it.
                    for (int i = 0; i < rg.RowsCount; ++i)
                    {
                        Grid.Rows.Insert(pos);
                        // The row just inserted at pos is filled across all columns, so
                        // buttonOK_Click finds a cell at every position.
                        AddEmptyCells(new Range(pos, 0, pos, Grid.Columns.Count - 1));
                    }
                }
                else if (r.Count == 0)
                {
                    // Without a selection, one empty row is added at the top.
                    Grid.Rows.Insert(0);
                    AddEmptyCells(new Range(0, 0, 0, Grid.Columns.Count - 1));
                }
            }

            /// <summary>
            /// With the same single-range rule as Merge, removes every row the selection touches.
            /// Parameters in them leave the grid, and the event returns them to the list.
            /// </summary>
            public void RemoveRow(object sender, EventArgs e)
            {
                RangeRegion regions = Grid.Selection.GetSelectionRegion();
                if (regions.Count == 1)
                {
                    Range r = regions[0];
                    int pos = r.Start.Row;
                    // Rows shift up after each removal, so the same index is removed RowsCount
                    // times.
                    for (int i = 0; i < r.RowsCount; ++i)
                        Grid.Rows.Remove(pos);
                    RaiseCellsChangedEvent();
                }
            }

            /// <summary>
            /// Returns true when it created the first row or column on an empty grid; callers then
            /// stop, so one click on an empty grid yields exactly one cell at (0,0).
            /// </summary>
            public bool CheckEmptyAndInsert()
            {
                if (Grid.RowsCount == 0)
                {
                    if (Grid.ColumnsCount == 0)
                    {
                        // A row needs at least one column to hold a cell.
                        Grid.ColumnsCount = 1;
                    }
                    // The row is filled across all columns, as the later inserts do.
                    Grid.Rows.Insert(0);
                    AddEmptyCells(new Range(0, 0, 0, Grid.Columns.Count - 1));
                    // Selecting (0,0) gives the next toolbar or menu action a target.
                    Grid.Selection.SelectCell(new Position(0, 0), true);
                    return true;
                }
                else if (Grid.ColumnsCount == 0)
                {
                    if (Grid.RowsCount == 0)
                    {
                        Grid.RowsCount = 1;
                    }
                    // The new column is filled down every existing row.
                    Grid.Columns.Insert(0);
                    AddEmptyCells(new Range(0, 0, Grid.Rows.Count - 1, 0));
                    Grid.Selection.SelectCell(new Position(0, 0), true);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Works like InsertRow for columns: new columns go to the left of the selection, as
            /// many as it spans, and each is filled top to bottom.
            /// </summary>
            public void InsertCol(object sender, EventArgs e)
            {
                if (CheckEmptyAndInsert())
                    return;

                RangeRegion r = Grid.Selection.GetSelectionRegion();
                if (r.Count == 1)
                {
                    Range rg = r[0];
                    int pos = rg.Start.Column;
                    for (int i = 0; i < rg.ColumnsCount; ++i)
                    {
                        Grid.Columns.Insert(pos);
                        AddEmptyCells(new Range(0, pos, Grid.Rows.Count - 1, pos));
                    }
                }
                else if (r.Count == 0)
                {
                    // Without a selection, one empty column is added at the left.
                    Grid.Columns.Insert(0);
                    AddEmptyCells(new Range(0, 0, Grid.Rows.Count - 1, 0));
                }
            }

            /// <summary>
            /// Removes every column the selected range touches; parameters in them return to the
            /// list through the event.
            /// </summary>
            public void RemoveCol(object sender, EventArgs e)
            {
                RangeRegion regions = Grid.Selection.GetSelectionRegion();
                if (regions.Count == 1)
                {
                    Range r = regions[0];
                    int pos = r.Start.Column;
                    // Columns shift left after each removal, so the same index is removed
                    // ColumnsCount times.
                    for (int i = 0; i < r.ColumnsCount; ++i)
                        Grid.Columns.Remove(pos);
                    RaiseCellsChangedEvent();
                }
            }

            /// <summary>
            /// Alignment lives on the cell's view, which buttonOK_Click reads back as "left",
            /// "center" or "right".
            /// </summary>
            public void AlignLeft(object sender, EventArgs e)
            {
                RangeRegion regions = Grid.Selection.GetSelectionRegion();
                // Only the top-left cell of each selected range is aligned.
                foreach (Range range in regions)
                {
                    if (Grid[range.Start].View == SourceGrid.Cells.Views.Cell.Default)
                    {
                        // Every cell without its own view shares the default view. It is cloned
                        // before the alignment changes, or the change would reach all those cells.
                        Grid[range.Start].View = (IView)SourceGrid.Cells.Views.Cell.Default.Clone();
                    }
                    Grid[range.Start].View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleLeft;
                }

                // Repaints so the new alignment shows at once.
                Grid.Refresh();
            }

            /// <summary>
            /// Same steps as AlignLeft with center alignment; the comparison with the default view
            /// is by reference.
            /// </summary>
            public void AlignCenter(object sender, EventArgs e)
            {
                RangeRegion regions = Grid.Selection.GetSelectionRegion();
                foreach (Range range in regions)
                {
                    if (Grid[range.Start].View == SourceGrid.Cells.Views.Cell.Default)
                    {
                        Grid[range.Start].View = (IView)SourceGrid.Cells.Views.Cell.Default.Clone();
                    }
                    Grid[range.Start].View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter;
                }
                Grid.Refresh();
            }

            /// <summary>
            /// Same steps as AlignLeft with right alignment.
            /// </summary>
            public void AlignRight(object sender, EventArgs e)
            {
                RangeRegion regions = Grid.Selection.GetSelectionRegion();
                foreach (Range range in regions)
                {
                    if (Grid[range.Start].View == SourceGrid.Cells.Views.Cell.Default)
                    {
                        Grid[range.Start].View = (IView)SourceGrid.Cells.Views.Cell.Default.Clone();
                    }
                    Grid[range.Start].View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleRight;
                }
                Grid.Refresh();
            }

            /// <summary>
            /// Only the top-left cell of each range gets a new default CellObj. Its span, stored
            /// width and view stay, and the event returns any removed parameter to the list.
            /// </summary>
            public void Clear(object sender, EventArgs e)
            {
                RangeRegion regions = Grid.Selection.GetSelectionRegion();
                foreach (Range range in regions)
                {
                    Grid[range.Start].Value = new CellObj();
                }

                RaiseCellsChangedEvent();
            }
        }

        /// <summary>
        /// The grid position under the pointer during a drag over grid1. grid1_DragOver sets it,
        /// grid1_RangePaint reads it, and leave and drop reset it.
        /// </summary>
        private Position dragPos = Position.Empty;

        /// <summary>
        /// Replaces the default mouse selection. A right click selects, only empty cells can be
        /// edited, and parameter cells can be dragged.
        /// </summary>
        private class MyMouseSelection : SourceGrid.Cells.Controllers.MouseSelection
        {
            /// <summary>
            /// Where the last button press happened, compared in OnMouseMove to tell a drag from a
            /// click.
            /// </summary>
            private Point clickPt;

            /// <summary>
            /// Reflection handle to the base class's non-public BeginScrollTracking, looked up on
            /// first use and then reused.
            /// </summary>
            public System.Reflection.MethodInfo BeginScrollTrackingMethod;

            /// <summary>
            /// Reproduces the base mouse-down selection. A plain click focuses the cell and resets
            /// the selection; a shift-click on an already selected cell other than the active one
            /// selects it without focusing; a ctrl-click with multi-selection enabled resets and
            /// selects the range from the active position to the clicked cell.
            /// </summary>
            private void BaseOnMouseDown(CellContext sender, MouseEventArgs e)
            {
                // Masks the pressed button with the buttons this controller handles; presses of
                // other buttons are ignored.
                MouseButtons button = e.Button & MouseButtons;
                if (button == MouseButtons.None)
                {
                    return;
                }

                GridVirtual grid = sender.Grid;
                bool isMultiSelection = (Control.ModifierKeys & Keys.Control) == Keys.Control && (grid.SpecialKeys & GridSpecialKeys.Control) == GridSpecialKeys.Control;
                bool isExtendSelection = (Control.ModifierKeys & Keys.Shift) == Keys.Shift && (grid.SpecialKeys & GridSpecialKeys.Shift) == GridSpecialKeys.Shift;

                if (isMultiSelection == false || grid.Selection.EnableMultiSelection == false)
                {
                    // When multi-selection is off, shift is ignored, so Focus always resets the
                    // selection.
                    bool shiftSelect = !grid.Selection.EnableMultiSelection ? false : isExtendSelection;

                    if (isExtendSelection &&
                        grid.Selection.IsSelectedCell(sender.Position) &&
                        grid.Selection.ActivePosition != sender.Position)
                    {//we need to select the cells and to not execute focus (focus will clear other selection
                        grid.Selection.SelectCell(sender.Position, false);
                    }
                    else
                    {
                        grid.Selection.Focus(sender.Position, !shiftSelect);
                    }
                }
                else
                {
                    grid.Selection.ResetSelection(true);
                    Range range = new Range(grid.Selection.ActivePosition, sender.Position);
                    grid.Selection.SelectRange(range, true);
                }

                // Scroll tracking starts only for presses inside the grid's scrollable area.
                if (grid.GetScrollableArea().Contains(e.Location))
                {
                    if (BeginScrollTrackingMethod == null)
                    {
                        BeginScrollTrackingMethod = this.GetType().BaseType.GetMethod("BeginScrollTracking",
                            System.Reflection.BindingFlags.Instance |
                            System.Reflection.BindingFlags.NonPublic);
                    }
                    BeginScrollTrackingMethod.Invoke(this, new object[] { grid });
                }
            }

            /// <summary>
            /// Runs the base selection first, so a left click has already changed the selection by
            /// the time the right-click check below runs.
            /// </summary>
            public override void OnMouseDown(CellContext sender, MouseEventArgs e)
            {
                // The click point is kept so OnMouseMove starts a drag only after the pointer has
                // moved.
                clickPt = e.Location;
                base.OnMouseDown(sender, e);
                if (e.Button == MouseButtons.Right)
                {
                    Grid grid = sender.Grid as Grid;
                    // A right click outside the selection moves the selection to the clicked cell,
                    // so the popup menu acts on that cell.
                    if (grid.Selection.GetSelectionRegion().Contains(sender.Position) == false)
                    {
                        grid.Selection.Focus(sender.Position, true);
                        grid.Selection.SelectCell(sender.Position, true);
                    }
                }
            }

            /// <summary>
            /// Reads the value at the range start, so a click on any position covered by a span
            /// checks the spanning cell's own value.
            /// </summary>
            public override void OnEditStarting(CellContext sender, System.ComponentModel.CancelEventArgs e)
            {
                Grid grid = sender.Grid as Grid;
                CellObj value = grid[sender.CellRange.Start.Row, sender.CellRange.Start.Column].Value as CellObj;
                // Only empty cells can be edited in place. Parameter cells, and cells without a
                // CellObj, cancel the edit.
                if (value == null || value.id != "EMPTY")
                {
                    e.Cancel = true;
                }
            }

            /// <summary>
            /// The payload names the source grid and position instead of copying the value, so drop
            /// targets read the value as it is when the drop happens.
            /// </summary>
            public override void OnMouseMove(CellContext sender, MouseEventArgs e)
            {
                GridVirtual grid = sender.Grid;
                RangeRegion regions = grid.Selection.GetSelectionRegion();
                // A drag starts only with one selected range, the left button held and the pointer
                // moved. Only parameter cells are dragged.
                if (regions.Count == 1 && e.Button == MouseButtons.Left && clickPt != e.Location)
                {
                    CellObj value = ((SourceGrid.Grid)sender.Grid)[regions[0].Start].Value as CellObj;
                    if (value.IsParam)
                        grid.DoDragDrop(new CellDragObject((SourceGrid.Grid)grid, regions[0].Start), DragDropEffects.Move);
                }
            }
        }

        /// <summary>
        /// Set by Init. ParamDict holds every parameter the document can place, keyed the way
        /// CellObj.GetKey builds keys.
        /// </summary>
        public GlobalResObjDict GlobalDict { get; set; }

        /// <summary>
        /// Wires grid1 and the list for drag and drop, attaches the popup controller, and swaps in
        /// Office icons when available.
        /// </summary>
        public ParamLayoutForm()
        {
            // The assignment is static, so every SourceGrid grid created later also gets
            // MyMouseSelection. It runs before InitializeComponent creates grid1.
            SourceGrid.Cells.Controllers.MouseSelection.Default = new MyMouseSelection();
            InitializeComponent();

            // grid1 accepts two payloads: cells dragged inside the grid and rows dragged from the
            // list.
            this.grid1.AllowDrop = true;
            this.grid1.DragEnter += new DragEventHandler(grid1_DragEnter);
            this.grid1.DragOver += new DragEventHandler(grid1_DragOver);
            this.grid1.DragDrop += new DragEventHandler(grid1_DragDrop);
            this.grid1.DragLeave += new EventHandler(grid1_DragLeave);
            this.grid1.RangePaint += new RangePaintEventHandler(grid1_RangePaint);

            // Adding the controller to grid1.Controller makes the context menu respond on every
            // cell, and the subscription keeps the list in step with grid edits.
            popMenuController = new PopupMenu() { Grid = this.grid1 };
            this.grid1.Controller.AddController(popMenuController);
            popMenuController.CellsChangedEvent += new PopupMenu.CellsChangedDelegate(this.OnCellsChanged);


            // The list accepts only cells dragged from the grid; its own rows start drags through
            // dataGridView1_CellMouseMove.
            this.dataGridView1.DragEnter += new DragEventHandler(dataGridView1_DragEnter);
            this.dataGridView1.DragOver += new DragEventHandler(dataGridView1_DragOver);
            this.dataGridView1.DragDrop += new DragEventHandler(dataGridView1_DragDrop);
            this.dataGridView1.AllowDrop = true;
            try
            {
                // Office icons are used only when running as an Office add-in. Any failure keeps
                // the images that InitializeComponent loaded from resources.
                if (ActionBaseHandler.ThisActionHandler != null && ActionBaseHandler.ThisActionHandler.IsOfficeAddin)
                {
                    // 16 by 16 matches the toolbar's image buttons.
                    Size imgSize = new Size(16, 16);
                    this.toolStripButtonMerge.Image = ActionBaseHandler.ThisActionHandler.GetMsoImage("MergeCells", imgSize);
                    this.toolStripButtonSplit.Image = ActionBaseHandler.ThisActionHandler.GetMsoImage("SplitCells", imgSize);
                    this.toolStripButtonInsertRow.Image = ActionBaseHandler.ThisActionHandler.GetMsoImage("TableRowsInsertBelowExcel", imgSize);
                    this.toolStripButtonDeleteRow.Image = ActionBaseHandler.ThisActionHandler.GetMsoImage("TableRowsDelete", imgSize);
                    this.toolStripButtonInsertCol.Image = ActionBaseHandler.ThisActionHandler.GetMsoImage("TableColumnsInsertRightExcel", imgSize);
                    this.toolStripButtonDeleteCol.Image = ActionBaseHandler.ThisActionHandler.GetMsoImage("TableColumnsDeleteExcel", imgSize);
                    this.toolStripButtonAlignLeft.Image = ActionBaseHandler.ThisActionHandler.GetMsoImage("AlignLeft", imgSize);
                    this.toolStripButtonAlignCenter.Image = ActionBaseHandler.ThisActionHandler.GetMsoImage("AlignCenter", imgSize);
                    this.toolStripButtonAlignRight.Image = ActionBaseHandler.ThisActionHandler.GetMsoImage("AlignRight", imgSize);
                    this.toolStripButtonClear.Image = ActionBaseHandler.ThisActionHandler.GetMsoImage("Delete", imgSize);
                }
            }
            catch (Exception)
            { 
            }
        }

        /// <summary>
        /// Moves a parameter from a grid cell into the list at the drop row. The new row is built
        /// like the rows OnCellsChanged builds, so the list looks the same after the next rebuild.
        /// </summary>
        private void dataGridView1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(CellDragObject)))
            {
                CellDragObject dragObj = (CellDragObject)e.Data.GetData(typeof(CellDragObject));
                CellObj orgCellObj = dragObj.Grid[dragObj.Pos].Value as CellObj;
                // The source cell is emptied, and the parameter becomes a row in the hidden list.
                dragObj.Grid[dragObj.Pos].Value = CellObj.CreateCell(new CellObj()).Value;

                // e.X and e.Y are screen coordinates, so they are turned into list coordinates
                // before the hit test.
                System.Drawing.Point p = this.dataGridView1.PointToClient(new System.Drawing.Point(e.X, e.Y));
                // RowIndex is -1 when the drop is not over a row, such as below the last one.
                DataGridView.HitTestInfo dragInfo = dataGridView1.HitTest(p.X, p.Y);

                var row = new DataGridViewRow();
                row.Cells.Add(new DataGridViewTextBoxCell() { Value = orgCellObj.alias });
                // The second column shows the reports that use this parameter, as in
                // OnCellsChanged.
                row.Cells.Add(new DataGridViewTextBoxCell() { Value = GlobalDict.GetParamReports(orgCellObj.GetKey()) });
                // Tag holds the ResObject, which AutoAdd and buttonOK_Click read back from every
                // row.
                row.Tag = GlobalDict.ParamDict[orgCellObj.GetKey()];
                // A drop below the last row appends.
                if (dragInfo.RowIndex >= 0)
                    dataGridView1.Rows.Insert(dragInfo.RowIndex, row);
                else
                    dataGridView1.Rows.Add(row);
            }
        }

        /// <summary>
        /// Nothing changes during the drag, so the effect chosen on enter stays in force.
        /// </summary>
        private void dataGridView1_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
        }

        /// <summary>
        /// Any other payload leaves the effect at none, which refuses the drop; rows dragged from
        /// the list itself are refused this way.
        /// </summary>
        private void dataGridView1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(CellDragObject)))
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Rebuilds the list as the set difference of ParamDict and the parameters on the grid. It
        /// compares CellObj.name against ParamDict keys, so a parameter is treated as placed only
        /// when its name equals its key.
        /// </summary>
        void OnCellsChanged()
        {
            // This is used as a set of the parameter names placed on the grid.
            Dictionary<string, object> paramLayouts = new Dictionary<string, object>();
            for (int r = 0; r < grid1.RowsCount; r++)
            {
                for (int c = 0; c < grid1.ColumnsCount; c++)
                {
                    SourceGrid.Cells.ICell cell = grid1[r, c];
                    if (cell == null)
                        continue;
                    // A covered position returns the spanning cell. Only the cell's own position
                    // counts.
                    if ((cell.RowSpan > 1 || cell.ColumnSpan > 1) && (cell.Row.Index != r || cell.Column.Index != c))
                        continue;
                    CellObj cellObj = cell.Value as CellObj;
                    if (cellObj == null || !cellObj.IsParam)
                        continue;
                    // A name placed twice counts once.
                    if (!paramLayouts.ContainsKey(cellObj.name))
                        paramLayouts.Add(cellObj.name, null);
                }
            }

            // The hidden list is rebuilt from scratch in ParamDict order, so any position chosen
            // by a drop into the list is lost at the next rebuild.
            dataGridView1.Rows.Clear();
            foreach (KeyValuePair<string, ResObject> pair in GlobalDict.ParamDict)
            {
                if (paramLayouts.ContainsKey(pair.Key))
                    continue;
                var row = new DataGridViewRow();
                row.Cells.Add(new DataGridViewTextBoxCell() { Value = pair.Value.Alias });
                row.Cells.Add(new DataGridViewTextBoxCell() { Value = GlobalDict.GetParamReports(pair.Key) });
                row.Tag = pair.Value;
                dataGridView1.Rows.Add(row);
            }
        }

        /// <summary>
        /// Clears the outline when the pointer leaves the grid during a drag.
        /// </summary>
        private void grid1_DragLeave(object sender, System.EventArgs e)
        {
            dragPos = Position.Empty;
            grid1.Refresh();
        }

        /// <summary>
        /// Draws a 2-pixel dark blue rectangle over the cell under the pointer whenever the painted
        /// range includes dragPos.
        /// </summary>
        private void grid1_RangePaint(GridVirtual sender, RangePaintEventArgs e)
        {
            // Outlines the whole span of the cell under the drag pointer. dragPos is reset to
            // Empty on leave and drop, which removes the outline.
            if (e.DrawingRange.Contains(dragPos))
            {
                SourceGrid.Cells.ICell cell = grid1[dragPos];
                Rectangle rect = grid1.RangeToRectangle(Range.From(dragPos, cell.RowSpan, cell.ColumnSpan));
                Pen pen = new Pen(Color.DarkBlue, 2);
                e.GraphicsCache.Graphics.DrawRectangle(pen, rect);
            }
        }

        /// <summary>
        /// Drops onto a grid cell. A cell drag swaps values with the source, and a list drag puts
        /// the list's parameter into the target cell.
        /// </summary>
        private void grid1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Screen coordinates are turned into grid coordinates; positions outside any cell have
            // a negative row or column.
            System.Drawing.Point p = this.grid1.PointToClient(new System.Drawing.Point(e.X, e.Y));
            Position pos = grid1.PositionAtPoint(p);
            if (pos.Row >= 0 && pos.Column >= 0)
            {
                // A cell drag is tried first. Otherwise the data is taken as a drop from the
                // hidden list.
                CellDragObject dragObj = (CellDragObject)e.Data.GetData(typeof(CellDragObject));
                if (dragObj != null)
                {
                    if (pos != dragObj.Pos)
                    {
                        // Only values are swapped, so the target's parameter, if any, moves to the
                        // source cell. Spans, widths and views stay with their positions.
                        object v = grid1[pos].Value;
                        grid1[pos].Value = dragObj.Grid[dragObj.Pos].Value;
                        dragObj.Grid[dragObj.Pos].Value = v;
                        OnCellsChanged();
                    }
                    else
                    {
                        // Dropping a cell onto itself changes nothing.
                        e.Effect = DragDropEffects.None;
                    }
                }
                else
                {
                    DataListDragObject dataObj = (DataListDragObject)e.Data.GetData(typeof(DataListDragObject));
                    // Any parameter the target held leaves the grid, and OnCellsChanged returns it
                    // to the hidden list.
                    grid1[pos].Value = new CellObj(dataObj.ResObj);
                    OnCellsChanged();
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
            // The outline is cleared after every drop, accepted or not.
            dragPos = Position.Empty;
            grid1.Refresh();
        }

        /// <summary>
        /// Tracks the cell under the pointer; the effect chosen on enter is left as it is.
        /// </summary>
        private void grid1_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            System.Drawing.Point p = this.grid1.PointToClient(new System.Drawing.Point(e.X, e.Y));
            // Repaints on each move so the outline follows the pointer.
            dragPos = grid1.PositionAtPoint(p);
            grid1.Refresh();
        }

        /// <summary>
        /// Accepts both payloads this form creates; anything else leaves the effect at none.
        /// </summary>
        private void grid1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(CellDragObject)) || e.Data.GetDataPresent(typeof(DataListDragObject)))
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Names the source of a drag started inside the grid by grid and position.
        /// </summary>
        private class CellDragObject
        {
            public Grid Grid { get; set; }
            public Position Pos { get; set; }

            public CellDragObject(Grid grid, Position pos)
            {
                Grid = grid;
                Pos = pos;
            }
        }

        /// <summary>
        /// Carries the ResObject of a list row dragged onto the grid.
        /// </summary>
        private class DataListDragObject
        {
            public DataListDragObject(ResObject obj)
            {
                ResObj = obj;
            }

            public ResObject ResObj { get; set; }
        }

        /// <summary>
        /// Builds the grid from docData.Settings and fills the hidden list. The dictionary is
        /// looked up by CellObj.GetKey and should hold every available parameter.
        /// </summary>
        public void Init(DocumentData docData, GlobalResObjDict dict, WebConnect addInStatus)
        {
            this.docData = docData;
            GlobalDict = dict;

            string settings = docData.Settings;
            int gridColCount = 0;
            CellJsonObj[][] data = null;
            if (settings != null)
            {
                // item.Cells holds one array per saved row, each entry carrying a value, a colspan
                // and optional width and alignment strings.
                ParamLayoutSetting item = ParamLayoutSetting.ParseXml(settings);
                data = item.Cells;
                string[] hiddenIds = item.HiddenIds;
                if (data != null)
                {
                    // The column count is the widest row measured in summed colspans. Rows [2, 0,
                    // 1] and [1, 1, 1, 1] give 4 columns.
                    for (int i = 0; i < data.Length; i++)
                    {
                        int count = 0;
                        for (int j = 0; j < data[i].Length; j++)
                            count += data[i][j].colspan;
                        if (gridColCount < count)
                            gridColCount = count;
                    }
                    // Every saved row becomes one grid row; positions in rows narrower than
                    // gridColCount get no cell here.
                    grid1.RowsCount = data.Length;
                    grid1.ColumnsCount = gridColCount;
                    // Keys of parameters already placed, so later duplicates in the saved layout
                    // become empty cells.
                    Dictionary<string, object> paramLayouts = new Dictionary<string, object>();
                    for (int i = 0; i < data.Length; i++)
                    {
                        int pos = 0;
                        // Entries with colspan 0 stand for positions covered by a span to their
                        // left and do not advance pos. A saved row [2, 0, 1] puts cells at columns
                        // 0 and 2.
                        for (int j = 0; j < data[i].Length; pos += data[i][j].colspan, j++)
                        {
                            // Placeholder entries get no cell of their own.
                            if (data[i][j].colspan <= 0) continue;
                            // The cell is built from the saved entry first, then replaced below if
                            // its parameter cannot be placed.
                            grid1[i, pos] = CellObj.CreateCell(data[i][j]);
                            if (data[i][j].id != "EMPTY")
                            {
                                // A parameter missing from ParamDict, or already placed earlier in
                                // the layout, becomes an empty cell. This places each parameter at
                                // most once. The alias is refreshed from ParamDict rather than
                                // taken from the saved cell.
                                if (!GlobalDict.ParamDict.ContainsKey(data[i][j].GetKey()) || paramLayouts.ContainsKey(data[i][j].GetKey()))
                                {
                                    grid1[i, pos] = CellObj.CreateCell(new CellObj());
                                }
                                else
                                {
                                    paramLayouts.Add(data[i][j].GetKey(), null);
                                    (grid1[i, pos].Value as CellObj).alias = GlobalDict.ParamDict[data[i][j].GetKey()].Alias;
                                }
                            }
                            // The saved span is applied even when the cell was replaced by an
                            // empty one, so the layout's shape survives a parameter that no longer
                            // exists.
                            grid1[i, pos].ColumnSpan = data[i][j].colspan;
                            if (!string.IsNullOrEmpty(data[i][j].width))
                            {
                                int width = 0;
                                if (int.TryParse(data[i][j].width, out width))
                                {
                                    int span = Math.Max(1, data[i][j].colspan);
                                    // This is the same even split as SetColWidth: "300" over
                                    // colspan 2 gives 150 per column. Math.Max keeps the divisor
                                    // at 1 or more.
                                    int columnWidth = width/span;
                                    for (int k = 0; k < span; k++)
                                        this.grid1.Columns[pos + k].Width =columnWidth;
                                }
                                // Tag keeps the saved string even if it failed to parse, so it is
                                // written back unchanged.
                                grid1[i, pos].Tag = data[i][j].width;
                            }
                            // The cell is read again here because it may have been replaced above.
                            var cell = grid1[i, pos];
                            if (!string.IsNullOrEmpty(data[i][j].align))
                            {
                                switch (data[i][j].align)
                                {
                                    // Left is the default view alignment, so nothing changes.
                                    // Unknown values are ignored.
                                    case "left":
                                        break;
                                    case "center":
                                        // The shared default view is cloned here for the same
                                        // reason as in the align handlers.
                                        if (cell.View == SourceGrid.Cells.Views.Cell.Default)
                                            cell.View = (IView)SourceGrid.Cells.Views.Cell.Default.Clone();
                                        cell.View.TextAlignment =
                                            DevAge.Drawing.ContentAlignment.MiddleCenter;
                                        break;
                                    case "right":
                                        if (cell.View == SourceGrid.Cells.Views.Cell.Default)
                                            cell.View = (IView)SourceGrid.Cells.Views.Cell.Default.Clone();
                                        cell.View.TextAlignment =
                                            DevAge.Drawing.ContentAlignment.MiddleRight;
                                        break;
                                }

                            }
                        }
                    }
                    // The hidden list is built from the grid first, because AutoAdd reads that
                    // list.
                    OnCellsChanged();

                    // Parameters neither placed nor saved as hidden are added to the grid after
                    // the list exists.
                    AutoAdd(hiddenIds);
                }
                else
                {
                    // Settings without cells get the same single-column layout, and saved hidden
                    // ids are not applied.
                    grid1.ColumnsCount = 1;
                    // One row per parameter, all in column 0.
                    grid1.RowsCount = GlobalDict.ParamDict.Count;
                    int r = 0;
                    foreach (ResObject resObj in GlobalDict.ParamDict.Values)
                    {
                        grid1[r++, 0] = CellObj.CreateCell(new CellObj(resObj));
                    }
                }

                // These flags are read from the parsed settings in both branches above.
                this.checkBoxAutoRefresh.Checked = item.AutoRefresh;
                this.checkBoxPaging.Checked = item.Paging;
            }
            else
            {
                // With no saved settings, auto refresh is on, paging is off, and every parameter
                // is on the grid, so the list stays empty.
                this.checkBoxAutoRefresh.Checked = true;
                this.checkBoxPaging.Checked = false;
                grid1.ColumnsCount = 1;
                grid1.RowsCount = GlobalDict.ParamDict.Count;
                int r = 0;
                foreach (ResObject resObj in GlobalDict.ParamDict.Values)
                {
                    grid1[r++, 0] = CellObj.CreateCell(new CellObj(resObj));
                }
            }
        }

        /// <summary>
        /// Places parameters found neither on the grid nor among the saved hidden ids in new rows
        /// below the layout. Parameters added since the layout was saved therefore show up on the
        /// grid.
        /// </summary>
        private void AutoAdd(string[] hiddenIds)
        {
            List<ResObject> hiddenList = new List<ResObject>();
            foreach (DataGridViewRow row in this.dataGridView1.Rows)
            {
                // Rows are read through Tag, so this relies on OnCellsChanged having set every
                // row's Tag.
                ResObject orgObj = row.Tag as ResObject;
                hiddenList.Add(orgObj);
            }

            // 根据hiddenIds过滤下已经出参的链接
            if (hiddenIds != null)
            {
                List<ResObject> addList = new List<ResObject>();
                foreach (ResObject item in hiddenList)
                {
                    // Ids are matched on the part after the last '.', so "a.b.c" matches a saved
                    // "x.c". Without a dot, the whole id is compared.
                    string[] splits = item.Id.Split('.');
                    string itemId = splits[splits.Length - 1];
                    bool isSavedHidden = false;
                    foreach (string hiddenId in hiddenIds)
                    {
                        string[] splitHiddens = hiddenId.Split('.');
                        if (splitHiddens[splitHiddens.Length - 1] == itemId)
                        {
                            isSavedHidden = true;
                            break;
                        }
                    }

                    if (!isSavedHidden)
                    {
                        addList.Add(item);
                    }
                }

                // Only parameters not saved as hidden go on to be placed below.
                hiddenList = addList;
            }

            if (hiddenList.Count > 0)
            {
                // This keeps the division below from using zero columns.
                if (grid1.ColumnsCount == 0)
                {
                    grid1.ColumnsCount = 1;
                }

                // The row count is rounded up. For example, 5 parameters over 3 columns give 2
                // rows, and the last row ends in an empty cell.
                int rows = hiddenList.Count / grid1.ColumnsCount;
                if (hiddenList.Count % grid1.ColumnsCount != 0)
                {
                    ++rows;
                }

                // The new rows are appended after the last layout row and filled left to right,
                // row by row.
                var pos = grid1.RowsCount;
                grid1.RowsCount += rows;

                var index = 0;
                for (; pos < grid1.RowsCount; ++pos)
                {
                    for (var col = 0; col < grid1.ColumnsCount; ++col)
                    {
                        if (index < hiddenList.Count)
                        {
                            grid1[pos, col] = CellObj.CreateCell(new CellObj(hiddenList[index]));
                            ++index;
                        }
                        else
                        {
                            grid1[pos, col] = CellObj.CreateCell(new CellObj());
                        }
                    }
                }
                // The list is rebuilt so the parameters just placed leave it.
                OnCellsChanged();
            }
        }

        /// <summary>
        /// All toolbar buttons share this handler, which picks the PopupMenu action by comparing
        /// sender with each button.
        /// </summary>
        private void toolstrip_Click(object sender, EventArgs e)
        {
            if (sender == this.toolStripButtonMerge)
            {
                // The handlers ignore sender and arguments, so null is passed.
                popMenuController.Merge(null, null);
            }
            else if (sender == this.toolStripButtonSplit)
            {
                popMenuController.Split(null, null);
            }
            else if (sender == this.toolStripButtonInsertRow)
            {
                popMenuController.InsertRow(null, null);
            }
            else if (sender == this.toolStripButtonDeleteRow)
            {
                popMenuController.RemoveRow(null, null);
            }
            else if (sender == this.toolStripButtonInsertCol)
            {
                popMenuController.InsertCol(null, null);
            }
            else if (sender == this.toolStripButtonDeleteCol)
            {
                popMenuController.RemoveCol(null, null);
            }
            else if (sender == this.toolStripButtonAlignLeft)
            {
                popMenuController.AlignLeft(null, null);
            }
            else if (sender == this.toolStripButtonAlignCenter)
            {
                popMenuController.AlignCenter(null, null);
            }
            else if (sender == this.toolStripButtonAlignRight)
            {
                popMenuController.AlignRight(null, null);
            }
            else if (sender == this.toolStripButtonClear)
            {
                popMenuController.Clear(null, null);
            }
        }

        /// <summary>
        /// The drag is started on the form with the row's ResObject; grid1_DragDrop reads it back
        /// as a DataListDragObject.
        /// </summary>
        private void dataGridView1_CellMouseMove(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && e.RowIndex >= 0)
            {
                // Any left-button move over a row starts the drag, with the row's Tag as the
                // payload.
                this.DoDragDrop(new DataListDragObject(this.dataGridView1.Rows[e.RowIndex].Tag as ResObject),
                        DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Both are filled only by buttonOK_Click, so they stay null until OK is pressed.
        /// </summary>
        public CellJsonObj[][] ParamLayout { get; private set; }
        public ResObject[] HiddenParam { get; private set; }
        /// <summary>
        /// Serializes the grid row by row and the list into a ParamLayoutSetting, then stores its
        /// XML in docData.Settings for Init to parse next time.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // The settings below are written into docData before the dialog closes.
            this.DialogResult = DialogResult.OK;

            List<CellJsonObj[]> result = new List<CellJsonObj[]>();
            for (int r = 0; r < grid1.RowsCount; r++)
            {
                // Each saved row has exactly ColumnsCount entries, covered positions included.
                CellJsonObj[] rowObj = new CellJsonObj[grid1.ColumnsCount];
                result.Add(rowObj);
                for (int c = 0; c < grid1.ColumnsCount; c++)
                {
                    // Every position must hold a cell here.
                    SourceGrid.Cells.ICell cell = grid1[r, c];
                    // A position covered by another cell's span is written as colspan 0. This
                    // keeps ColumnsCount entries in every saved row, so Init can rebuild the span.
                    // Only column spans are stored.
                    if ((cell.RowSpan > 1 || cell.ColumnSpan > 1) && (cell.Row.Index != r || cell.Column.Index != c))
                    {
                        rowObj[c] = new CellJsonObj() { colspan = 0 };
                        continue;
                    }
                    CellObj cellObj = cell.Value as CellObj;
                    // The entry copies the cell's CellObj and takes the span from the cell, so a
                    // span changed by Merge or Split is what gets saved.
                    rowObj[c] = new CellJsonObj(cellObj) { colspan = cell.ColumnSpan };
                    if (cell.Tag != null)
                    {
                        // The stored total width is saved as is; Init splits it over the span
                        // again.
                        rowObj[c].width = cell.Tag.ToString();
                    }
                    // Alignments other than these three leave align unset, which Init treats as
                    // the default left.
                    switch (grid1[r, c].View.TextAlignment)
                    {
                        case DevAge.Drawing.ContentAlignment.MiddleLeft:
                            rowObj[c].align = "left";
                            break;
                        case DevAge.Drawing.ContentAlignment.MiddleCenter:
                            rowObj[c].align = "center";
                            break;
                        case DevAge.Drawing.ContentAlignment.MiddleRight:
                            rowObj[c].align = "right";
                            break;
                    }
                }
            }
            // The same jagged shape Init reads back from item.Cells.
            ParamLayout = result.ToArray();

            // 已经隐藏的 ResObject 列表
            List<ResObject> hiddenList = new List<ResObject>();
            foreach (DataGridViewRow row in this.dataGridView1.Rows)
            {
                ResObject orgObj = row.Tag as ResObject;
                // The list's rows, read through Tag, become the saved hidden parameters.
                hiddenList.Add(orgObj);
            }
            HiddenParam = hiddenList.ToArray();

            ParamLayoutSetting item = new ParamLayoutSetting();
            if (HiddenParam.Length > 0)
            {
                // Only ids are stored, and Init matches them on the part after the last '.'.
                item.HiddenIds = HiddenParam.Select(n => n.Id).ToArray();
            }
            else
            {
                // An empty array is written rather than leaving the value unset.
                item.HiddenIds = new string[] {};
            }
            item.Cells = ParamLayout;
            item.AutoRefresh = this.checkBoxAutoRefresh.Checked;
            item.Paging = this.checkBoxPaging.Checked;
            // The settings string replaces any previous one in full.
            docData.Settings = item.ToXml();
        }

        /// <summary>
        /// Leaves docData unchanged, so the document keeps its previous settings.
        /// </summary>
        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Disposes the designer container when present, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls, taking texts, images and positions from the form's
        /// resources. grid1 is created here, after the constructor has already replaced the default
        /// mouse selection.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParamLayoutForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.grid1 = new SourceGrid.Grid();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonMerge = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSplit = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonInsertRow = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteRow = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonInsertCol = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteCol = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonAlignLeft = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonAlignCenter = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonAlignRight = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonClear = new System.Windows.Forms.ToolStripButton();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnDataset = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.checkBoxAutoRefresh = new System.Windows.Forms.CheckBox();
            this.line1 = new DevAge.Windows.Forms.Line();
            this.checkBoxPaging = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // grid1
            // 
            resources.ApplyResources(this.grid1, "grid1");
            this.grid1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.grid1.DefaultWidth = 100;
            this.grid1.EnableSort = true;
            this.grid1.Name = "grid1";
            this.grid1.OptimizeMode = SourceGrid.CellOptimizeMode.ForRows;
            this.grid1.SelectionMode = SourceGrid.GridSelectionMode.Cell;
            this.grid1.TabStop = true;
            this.grid1.ToolTipText = "";
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonMerge,
            this.toolStripButtonSplit,
            this.toolStripButtonInsertRow,
            this.toolStripButtonDeleteRow,
            this.toolStripButtonInsertCol,
            this.toolStripButtonDeleteCol,
            this.toolStripSeparator1,
            this.toolStripButtonAlignLeft,
            this.toolStripButtonAlignCenter,
            this.toolStripButtonAlignRight,
            this.toolStripSeparator2,
            this.toolStripButtonClear});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripButtonMerge
            // 
            resources.ApplyResources(this.toolStripButtonMerge, "toolStripButtonMerge");
            this.toolStripButtonMerge.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonMerge.Name = "toolStripButtonMerge";
            this.toolStripButtonMerge.Click += new System.EventHandler(this.toolstrip_Click);
            // 
            // toolStripButtonSplit
            // 
            resources.ApplyResources(this.toolStripButtonSplit, "toolStripButtonSplit");
            this.toolStripButtonSplit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSplit.Name = "toolStripButtonSplit";
            this.toolStripButtonSplit.Click += new System.EventHandler(this.toolstrip_Click);
            // 
            // toolStripButtonInsertRow
            // 
            resources.ApplyResources(this.toolStripButtonInsertRow, "toolStripButtonInsertRow");
            this.toolStripButtonInsertRow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonInsertRow.Name = "toolStripButtonInsertRow";
            this.toolStripButtonInsertRow.Click += new System.EventHandler(this.toolstrip_Click);
            // 
            // toolStripButtonDeleteRow
            // 
            resources.ApplyResources(this.toolStripButtonDeleteRow, "toolStripButtonDeleteRow");
            this.toolStripButtonDeleteRow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDeleteRow.Name = "toolStripButtonDeleteRow";
            this.toolStripButtonDeleteRow.Click += new System.EventHandler(this.toolstrip_Click);
            // 
            // toolStripButtonInsertCol
            // 
            resources.ApplyResources(this.toolStripButtonInsertCol, "toolStripButtonInsertCol");
            this.toolStripButtonInsertCol.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonInsertCol.Name = "toolStripButtonInsertCol";
            this.toolStripButtonInsertCol.Click += new System.EventHandler(this.toolstrip_Click);
            // 
            // toolStripButtonDeleteCol
            // 
            resources.ApplyResources(this.toolStripButtonDeleteCol, "toolStripButtonDeleteCol");
            this.toolStripButtonDeleteCol.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDeleteCol.Name = "toolStripButtonDeleteCol";
            this.toolStripButtonDeleteCol.Click += new System.EventHandler(this.toolstrip_Click);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // toolStripButtonAlignLeft
            // 
            resources.ApplyResources(this.toolStripButtonAlignLeft, "toolStripButtonAlignLeft");
            this.toolStripButtonAlignLeft.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonAlignLeft.Name = "toolStripButtonAlignLeft";
            this.toolStripButtonAlignLeft.Click += new System.EventHandler(this.toolstrip_Click);
            // 
            // toolStripButtonAlignCenter
            // 
            resources.ApplyResources(this.toolStripButtonAlignCenter, "toolStripButtonAlignCenter");
            this.toolStripButtonAlignCenter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonAlignCenter.Name = "toolStripButtonAlignCenter";
            this.toolStripButtonAlignCenter.Click += new System.EventHandler(this.toolstrip_Click);
            // 
            // toolStripButtonAlignRight
            // 
            resources.ApplyResources(this.toolStripButtonAlignRight, "toolStripButtonAlignRight");
            this.toolStripButtonAlignRight.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonAlignRight.Name = "toolStripButtonAlignRight";
            this.toolStripButtonAlignRight.Click += new System.EventHandler(this.toolstrip_Click);
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // toolStripButtonClear
            // 
            resources.ApplyResources(this.toolStripButtonClear, "toolStripButtonClear");
            this.toolStripButtonClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonClear.Name = "toolStripButtonClear";
            this.toolStripButtonClear.Click += new System.EventHandler(this.toolstrip_Click);
            // 
            // dataGridView1
            // 
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnName,
            this.ColumnDataset});
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.CellMouseMove += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseMove);
            // 
            // ColumnName
            // 
            resources.ApplyResources(this.ColumnName, "ColumnName");
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.ReadOnly = true;
            // 
            // ColumnDataset
            // 
            this.ColumnDataset.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.ColumnDataset.DefaultCellStyle = dataGridViewCellStyle2;
            resources.ApplyResources(this.ColumnDataset, "ColumnDataset");
            this.ColumnDataset.Name = "ColumnDataset";
            this.ColumnDataset.ReadOnly = true;
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // checkBoxAutoRefresh
            // 
            resources.ApplyResources(this.checkBoxAutoRefresh, "checkBoxAutoRefresh");
            this.checkBoxAutoRefresh.Name = "checkBoxAutoRefresh";
            this.checkBoxAutoRefresh.UseVisualStyleBackColor = true;
            // 
            // line1
            // 
            resources.ApplyResources(this.line1, "line1");
            this.line1.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line1.FirstColor = System.Drawing.SystemColors.ControlDark;
            this.line1.LineStyle = DevAge.Windows.Forms.LineStyle.Horizontal;
            this.line1.Name = "line1";
            this.line1.SecondColor = System.Drawing.SystemColors.ControlLightLight;
            this.line1.TabStop = false;
            // 
            // checkBoxPaging
            // 
            resources.ApplyResources(this.checkBoxPaging, "checkBoxPaging");
            this.checkBoxPaging.Name = "checkBoxPaging";
            this.checkBoxPaging.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // ParamLayoutForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBoxPaging);
            this.Controls.Add(this.line1);
            this.Controls.Add(this.checkBoxAutoRefresh);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.grid1);
            this.Name = "ParamLayoutForm";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
