// Stand-in for the SourceGrid grid control (not served by the package registry): the selection of
// a grid, a region of cell ranges with an active position.
using System;

namespace SourceGrid
{
    /// <summary>
    /// Ranges always take in whole spanned cells, so a selected range never cuts a span.
    /// </summary>
    public class SelectionBase
    {
        private readonly GridVirtual grid;
        private readonly RangeRegion region = new RangeRegion();

        internal SelectionBase(GridVirtual grid)
        {
            this.grid = grid;
        }

        public bool EnableMultiSelection { get; set; } = true;

        public Position ActivePosition { get; private set; } = Position.Empty;

        /// <summary>
        /// A copy: callers may change the selection while they walk it.
        /// </summary>
        public RangeRegion GetSelectionRegion()
        {
            RangeRegion copy = new RangeRegion();
            foreach (Range r in region)
                copy.Add(r);
            return copy;
        }

        public bool IsSelectedCell(Position position)
        {
            return region.Contains(position);
        }

        public void SelectCell(Position position, bool select)
        {
            if (grid.IsValid(position))
                SelectRange(Range.FromPosition(position), select);
        }

        public void SelectRange(Range range, bool select)
        {
            range = grid.ExpandToSpans(range);
            if (select)
            {
                if (!EnableMultiSelection)
                    region.Clear();
                region.Add(range);
            }
            else
            {
                region.Remove(range);
            }
            grid.Invalidate();
        }

        /// <summary>
        /// Makes position the active one and selects it; with resetSelection every other range is
        /// dropped first.
        /// </summary>
        public bool Focus(Position position, bool resetSelection)
        {
            if (resetSelection)
                region.Clear();
            if (!grid.IsValid(position))
            {
                ActivePosition = Position.Empty;
                grid.Invalidate();
                return false;
            }
            ActivePosition = position;
            SelectCell(position, true);
            return true;
        }

        public void ResetSelection(bool keepFocus)
        {
            region.Clear();
            if (!keepFocus)
                ActivePosition = Position.Empty;
            grid.Invalidate();
        }

        /// <summary>
        /// After rows or columns change, drops what lies outside the grid and widens ranges over spans.
        /// </summary>
        internal void Clip(int rows, int columns)
        {
            RangeRegion old = GetSelectionRegion();
            region.Clear();
            foreach (Range r in old)
            {
                if (r.Start.Row >= rows || r.Start.Column >= columns)
                    continue;
                region.Add(grid.ExpandToSpans(new Range(r.Start.Row, r.Start.Column,
                    Math.Min(r.End.Row, rows - 1), Math.Min(r.End.Column, columns - 1))));
            }
            if (!grid.IsValid(ActivePosition))
                ActivePosition = Position.Empty;
        }
    }
}
