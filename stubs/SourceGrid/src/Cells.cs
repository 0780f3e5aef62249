// Stand-in for the SourceGrid grid control (not served by the package registry): cells, their
// views and the context that controllers receive, as ParamLayoutForm and ParamLayoutSetting use them.
using System;
using System.ComponentModel;
using System.Drawing;

namespace SourceGrid
{
    /// <summary>
    /// What a controller gets for an event: the grid, the position under the event and the range of
    /// the cell there (its span, or the position alone when it holds no cell).
    /// </summary>
    public class CellContext
    {
        public CellContext(GridVirtual grid, Position position, Range cellRange)
        {
            Grid = grid;
            Position = position;
            CellRange = cellRange;
        }

        public GridVirtual Grid { get; }
        public Position Position { get; }
        public Range CellRange { get; }
    }
}

namespace SourceGrid.Cells
{
    public interface IView : ICloneable
    {
        DevAge.Drawing.ContentAlignment TextAlignment { get; set; }
    }

    public interface ICell
    {
        object Value { get; set; }
        object Tag { get; set; }
        IView View { get; set; }
        RowInfo Row { get; }
        ColumnInfo Column { get; }
        int RowSpan { get; set; }
        int ColumnSpan { get; set; }
        Range Range { get; }
        void SetSpan(int rowSpan, int columnSpan);
    }

    /// <summary>
    /// A cell of a Grid. Its text is the value converted through the TypeConverter of the value
    /// type; when that converter reads strings, the cell can be edited in place.
    /// </summary>
    public class Cell : ICell
    {
        private object value;
        private IView view = Views.Cell.Default;
        private int rowSpan = 1;
        private int columnSpan = 1;

        internal Grid Grid;
        internal int RowIndex;
        internal int ColumnIndex;

        public Cell(object value, Type valueType)
        {
            this.value = value;
            Converter = TypeDescriptor.GetConverter(valueType);
        }

        internal TypeConverter Converter { get; }

        internal bool Editable
        {
            get { return Converter.CanConvertFrom(typeof(string)); }
        }

        internal string DisplayText
        {
            get { return value == null ? string.Empty : Converter.ConvertToString(value) ?? string.Empty; }
        }

        public object Value
        {
            get { return value; }
            set
            {
                this.value = value;
                Grid?.Invalidate();
            }
        }

        public object Tag { get; set; }

        public IView View
        {
            get { return view; }
            set
            {
                view = value ?? Views.Cell.Default;
                Grid?.Invalidate();
            }
        }

        public RowInfo Row
        {
            get { return Grid?.Rows[RowIndex]; }
        }

        public ColumnInfo Column
        {
            get { return Grid?.Columns[ColumnIndex]; }
        }

        public int RowSpan
        {
            get { return rowSpan; }
            set { SetSpan(value, columnSpan); }
        }

        public int ColumnSpan
        {
            get { return columnSpan; }
            set { SetSpan(rowSpan, value); }
        }

        public Range Range
        {
            get { return Range.From(new Position(RowIndex, ColumnIndex), rowSpan, columnSpan); }
        }

        public void SetSpan(int rowSpan, int columnSpan)
        {
            this.rowSpan = Math.Max(1, rowSpan);
            this.columnSpan = Math.Max(1, columnSpan);
            if (Grid != null)
            {
                Grid.SpannedCellReferences.Update(Range.FromPosition(new Position(RowIndex, ColumnIndex)));
                Grid.Invalidate();
            }
        }

        internal void SetSpanQuiet(int rowSpan, int columnSpan)
        {
            this.rowSpan = rowSpan;
            this.columnSpan = columnSpan;
        }
    }
}

namespace SourceGrid.Cells.Views
{
    /// <summary>
    /// How a cell is drawn. Default is shared by every cell that has no view of its own.
    /// </summary>
    public class Cell : IView
    {
        public static readonly Cell Default = new Cell();

        public DevAge.Drawing.ContentAlignment TextAlignment { get; set; } = DevAge.Drawing.ContentAlignment.MiddleLeft;

        public object Clone()
        {
            return MemberwiseClone();
        }

        internal static void Draw(IView view, Graphics g, Font font, Rectangle rect, string text, bool selected)
        {
            g.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Window, rect);
            g.DrawLine(SystemPens.ControlDark, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
            g.DrawLine(SystemPens.ControlDark, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            {
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                switch (view == null ? DevAge.Drawing.ContentAlignment.MiddleLeft : view.TextAlignment)
                {
                    case DevAge.Drawing.ContentAlignment.MiddleCenter:
                        format.Alignment = StringAlignment.Center;
                        break;
                    case DevAge.Drawing.ContentAlignment.MiddleRight:
                        format.Alignment = StringAlignment.Far;
                        break;
                    default:
                        format.Alignment = StringAlignment.Near;
                        break;
                }
                Rectangle textRect = Rectangle.Inflate(rect, -3, 0);
                g.DrawString(text, font, selected ? SystemBrushes.HighlightText : SystemBrushes.WindowText, textRect, format);
            }
        }
    }
}
