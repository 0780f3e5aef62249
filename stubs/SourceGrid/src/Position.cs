// Stand-in for the SourceGrid grid control (not served by the package registry): cell positions,
// rectangular ranges and regions of ranges, as ParamLayoutForm uses them.
using System.Collections;
using System.Collections.Generic;

namespace SourceGrid
{
    public struct Position
    {
        public static readonly Position Empty = new Position(-1, -1);

        public Position(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }
        public int Column { get; }

        public static bool operator ==(Position a, Position b)
        {
            return a.Row == b.Row && a.Column == b.Column;
        }

        public static bool operator !=(Position a, Position b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Position && this == (Position)obj;
        }

        public override int GetHashCode()
        {
            return Row * 7919 + Column;
        }
    }

    /// <summary>
    /// A rectangle of positions; Start is the top-left and End the bottom-right, both inclusive.
    /// </summary>
    public struct Range
    {
        public Range(Position p1, Position p2)
            : this(p1.Row, p1.Column, p2.Row, p2.Column)
        {
        }

        public Range(int startRow, int startCol, int endRow, int endCol)
        {
            Start = new Position(System.Math.Min(startRow, endRow), System.Math.Min(startCol, endCol));
            End = new Position(System.Math.Max(startRow, endRow), System.Math.Max(startCol, endCol));
        }

        public Position Start { get; }
        public Position End { get; }

        public int RowsCount
        {
            get { return End.Row - Start.Row + 1; }
        }

        public int ColumnsCount
        {
            get { return End.Column - Start.Column + 1; }
        }

        public static Range From(Position start, int rows, int columns)
        {
            return new Range(start.Row, start.Column, start.Row + rows - 1, start.Column + columns - 1);
        }

        public static Range FromPosition(Position p)
        {
            return new Range(p, p);
        }

        public bool Contains(Position p)
        {
            return p.Row >= Start.Row && p.Row <= End.Row && p.Column >= Start.Column && p.Column <= End.Column;
        }

        internal bool Intersects(Range r)
        {
            return r.Start.Row <= End.Row && r.End.Row >= Start.Row && r.Start.Column <= End.Column && r.End.Column >= Start.Column;
        }

        internal Range Union(Range r)
        {
            return new Range(System.Math.Min(Start.Row, r.Start.Row), System.Math.Min(Start.Column, r.Start.Column),
                System.Math.Max(End.Row, r.End.Row), System.Math.Max(End.Column, r.End.Column));
        }

        /// <summary>
        /// The parts of this range outside r: up to four rectangles (above, below, left, right).
        /// </summary>
        internal IEnumerable<Range> Subtract(Range r)
        {
            if (!Intersects(r))
            {
                yield return this;
                yield break;
            }
            int top = System.Math.Max(Start.Row, r.Start.Row);
            int bottom = System.Math.Min(End.Row, r.End.Row);
            if (Start.Row < r.Start.Row)
                yield return new Range(Start.Row, Start.Column, r.Start.Row - 1, End.Column);
            if (End.Row > r.End.Row)
                yield return new Range(r.End.Row + 1, Start.Column, End.Row, End.Column);
            if (Start.Column < r.Start.Column)
                yield return new Range(top, Start.Column, bottom, r.Start.Column - 1);
            if (End.Column > r.End.Column)
                yield return new Range(top, r.End.Column + 1, bottom, End.Column);
        }
    }

    /// <summary>
    /// A set of ranges that do not overlap, as the selection keeps them.
    /// </summary>
    public class RangeRegion : IEnumerable<Range>
    {
        private readonly List<Range> ranges = new List<Range>();

        public int Count
        {
            get { return ranges.Count; }
        }

        public Range this[int index]
        {
            get { return ranges[index]; }
        }

        public bool Contains(Position p)
        {
            foreach (Range r in ranges)
                if (r.Contains(p))
                    return true;
            return false;
        }

        internal void Add(Range range)
        {
            Remove(range);
            ranges.Add(range);
        }

        internal void Remove(Range range)
        {
            List<Range> rest = new List<Range>();
            foreach (Range r in ranges)
                rest.AddRange(r.Subtract(range));
            ranges.Clear();
            ranges.AddRange(rest);
        }

        internal void Clear()
        {
            ranges.Clear();
        }

        public IEnumerator<Range> GetEnumerator()
        {
            return ranges.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
