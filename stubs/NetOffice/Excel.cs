// Stand-in for NetOffice.ExcelApi: the workbook, worksheet and range parts that chart data and
// embedded workbooks use, over an in-memory grid of cell values. No COM anywhere.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NetOffice.ExcelApi
{
    public class Application : COMObject
    {
        public bool Visible { get; set; }
        internal bool IsQuit { get; private set; }
        public void Quit() { IsQuit = true; }
    }

    public class Sheets : COMObject, IEnumerable
    {
        private readonly List<Worksheet> _sheets = new List<Worksheet>();
        internal Sheets() { }
        internal List<Worksheet> List { get { return _sheets; } }
        /// <summary>A sheet by 1-based index or by name.</summary>
        public object this[object index]
        {
            get
            {
                string name = index as string;
                if (name != null)
                    return _sheets.First(s => s.Name == name);
                // A name that no sheet has makes First throw InvalidOperationException here; Excel
                // reports a missing sheet with a COM error.
                return _sheets[Convert.ToInt32(index) - 1];
            }
        }
        public IEnumerator GetEnumerator() { return _sheets.GetEnumerator(); }
    }

    public class Workbook : COMObject
    {
        private readonly Sheets _sheets = new Sheets();
        internal event Action Closed;

        internal Workbook(Application application)
        {
            Application = application;
            _sheets.List.Add(new Worksheet(this, "Sheet1"));
        }

        public Application Application { get; private set; }
        public Sheets Sheets { get { return _sheets; } }
        internal bool IsClosed { get; private set; }

        /// <summary>
        /// This stub only marks the workbook closed and raises Closed; Excel's Close also takes
        /// SaveChanges and file name arguments.
        /// </summary>
        public void Close()
        {
            IsClosed = true;
            if (Closed != null)
                Closed();
        }

        internal Worksheet First { get { return _sheets.List[0]; } }
    }

    public class Worksheet : COMObject
    {
        internal readonly SortedDictionary<Tuple<int, int>, object> Values = new SortedDictionary<Tuple<int, int>, object>();

        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
        }

        internal Workbook Workbook { get; private set; }
        public string Name { get; set; }
        public Application Application { get { return Workbook.Application; } }
        public Range Cells { get { return new Range(this, 1, 1, 1048576, 16384); } }

        internal object Get(int row, int col)
        {
            object v;
            return Values.TryGetValue(Tuple.Create(row, col), out v) ? v : null;
        }

        internal void Set(int row, int col, object value)
        {
            var key = Tuple.Create(row, col);
            if (value == null)
                Values.Remove(key);
            else
                Values[key] = value;
        }
    }

    /// <summary>Holds the Range(cell1, cell2) member, which C# cannot declare on Range itself.</summary>
    public class _Range : COMObject
    {
        internal _Range(Worksheet sheet, int row1, int col1, int row2, int col2)
        {
            Worksheet = sheet;
            Row = row1;
            Column = col1;
            LastRow = row2;
            LastColumn = col2;
        }

        internal Worksheet Worksheet { get; private set; }
        internal int Row { get; private set; }
        internal int Column { get; private set; }
        internal int LastRow { get; private set; }
        internal int LastColumn { get; private set; }

        public NetOffice.ExcelApi.Range Range(object cell1, object cell2)
        {
            return get_Range(cell1, cell2);
        }

        /// <summary>The block spanned by two cells (ranges or A1 addresses) of this sheet.</summary>
        public NetOffice.ExcelApi.Range get_Range(object cell1, object cell2 = null)
        {
            int[] a = Corner(cell1, true);
            int[] b = cell2 == null ? Corner(cell1, false) : Corner(cell2, false);
            return new NetOffice.ExcelApi.Range(Worksheet, Math.Min(a[0], b[0]), Math.Min(a[1], b[1]), Math.Max(a[0], b[0]), Math.Max(a[1], b[1]));
        }

        private static int[] Corner(object cell, bool first)
        {
            var range = cell as _Range;
            if (range != null)
                return first ? new[] { range.Row, range.Column } : new[] { range.LastRow, range.LastColumn };
            string address = Convert.ToString(cell).Replace("$", "");
            int colon = address.IndexOf(':');
            if (colon >= 0)
                address = first ? address.Substring(0, colon) : address.Substring(colon + 1);
            int i = 0, col = 0;
            while (i < address.Length && char.IsLetter(address[i]))
                col = col * 26 + (char.ToUpperInvariant(address[i++]) - 'A' + 1);
            // An address with no row number, such as the column reference A:A that Excel accepts,
            // makes int.Parse throw here.
            return new[] { int.Parse(address.Substring(i)), col };
        }
    }

    public class Range : _Range
    {
        internal Range(Worksheet sheet, int row1, int col1, int row2, int col2)
            : base(sheet, row1, col1, row2, col2)
        {
        }

        /// <summary>The cell at row and column counted from this range's top-left cell.</summary>
        public Range this[object rowIndex, object columnIndex]
        {
            get
            {
                int r = Row + Convert.ToInt32(rowIndex) - 1;
                int c = Column + Convert.ToInt32(columnIndex) - 1;
                return new Range(Worksheet, r, c, r, c);
            }
        }

        public object Value
        {
            // Value only forwards to Value2, so it never gives the date and currency values that
            // Excel's Value converts to.
            get { return Value2; }
            set { Value2 = value; }
        }

        /// <summary>A single cell's value, or an array [rows, columns] for a block.</summary>
        public object Value2
        {
            get
            {
                if (Row == LastRow && Column == LastColumn)
                    return Worksheet.Get(Row, Column);
                // Blocks come back 0-based, with values[0, 0] holding the top-left cell; Excel
                // returns a multi-cell block with lower bounds of 1.
                var values = new object[LastRow - Row + 1, LastColumn - Column + 1];
                foreach (var kv in Cells())
                    values[kv.Key.Item1 - Row, kv.Key.Item2 - Column] = kv.Value;
                return values;
            }
            set
            {
                if (value == null)
                {
                    Clear();
                    return;
                }
                var block = value as object[,];
                for (int r = Row; r <= LastRow; r++)
                    for (int c = Column; c <= LastColumn; c++)
                        Worksheet.Set(r, c, block != null ? block[r - Row, c - Column] : value);
            }
        }

        public object Clear()
        {
            foreach (var key in Cells().Select(kv => kv.Key).ToList())
                Worksheet.Values.Remove(key);
            return true;
        }

        private IEnumerable<KeyValuePair<Tuple<int, int>, object>> Cells()
        {
            return Worksheet.Values.Where(kv => kv.Key.Item1 >= Row && kv.Key.Item1 <= LastRow && kv.Key.Item2 >= Column && kv.Key.Item2 <= LastColumn);
        }
    }
}

namespace NetOffice
{
    using NetOffice.ExcelApi;

    /// <summary>What Word and PowerPoint charts share: the data workbook and the plotted range.</summary>
    internal class ChartModel
    {
        internal ChartModel()
        {
            Workbook = new Workbook(new NetOffice.ExcelApi.Application());
            Workbook.Closed += () => DataOpen = false;
        }

        internal Workbook Workbook { get; private set; }
        internal bool DataOpen { get; set; }
        internal int ChartType { get; set; }
        internal int PlotBy { get; set; }
        internal string SourceData { get; set; }
        /// <summary>The values plotted at the last refresh, row by row.</summary>
        internal List<object[]> Plotted { get; private set; }

        internal Workbook OpenWorkbook()
        {
            if (!DataOpen)
                throw new InvalidOperationException("The chart data is not activated.");
            return Workbook;
        }

        internal void Refresh()
        {
            Worksheet sheet = Workbook.First;
            string address = SourceData;
            if (string.IsNullOrEmpty(address))
            {
                Plotted = new List<object[]>();
                return;
            }
            int bang = address.LastIndexOf('!');
            if (bang >= 0)
            {
                string name = address.Substring(0, bang).Trim('\'', '=');
                sheet = Workbook.Sheets.List.FirstOrDefault(s => s.Name == name) ?? sheet;
                address = address.Substring(bang + 1);
            }
            var block = sheet.Cells.get_Range(address);
            var rows = new List<object[]>();
            for (int r = block.Row; r <= block.LastRow; r++)
            {
                var row = new object[block.LastColumn - block.Column + 1];
                for (int c = block.Column; c <= block.LastColumn; c++)
                    row[c - block.Column] = sheet.Get(r, c);
                rows.Add(row);
            }
            Plotted = rows;
        }
    }
}
