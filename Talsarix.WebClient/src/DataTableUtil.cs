/*
 * Turns server report results into Table grids and shows them in a WinForms DataGridView.
 * OLAP-style results are first flattened into a row-major sequence of OlapTableCell objects,
 * header row first, with isRowEnd on the last cell of each row; GetTable(ICollection) sizes that
 * sequence and hands it to Table.BuildOlapTable. Plain report data goes straight into a Table,
 * with either one header row of field aliases or, when the report view carries multi-level header
 * JSON, several header rows whose neighbours with equal Ids are merged vertically and then
 * horizontally. InitGridView copies a finished Table into a grid.
 */
using Talsarix.WebClient.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Table = Talsarix.WebClient.Data.Table;

namespace Talsarix.WebClient
{
    public class DataTableUtil
    {
        /// <summary>
        /// Reads data.cells as a flat row-major array with data.columnSize cells per row, so (row,
        /// col) sits at row * columnSize + col; null entries in the value loop become empty output
        /// cells.
        /// </summary>
        private static OlapTableCell[] GetOlapTableCells(AnalysisReportData data, bool hasHead)
        {
            List<OlapTableCell> alCell = new List<OlapTableCell>();

            AnalysisReportCell cell = null;

            // The header row holds one caption per row-axis dimension, taken from the first
            // non-null cell, followed by one caption per column.
            if (hasHead)
            {
                foreach (AnalysisReportCell reportCell in data.cells)
                {
                    if (reportCell != null)
                    {
                        cell = reportCell;
                        break;
                    }
                }
                
                foreach (IMember member in cell.rowMembers)
                {
                    OlapTableCell c = new OlapTableCell();
                    c.Value = c.textContent = member.level.hierarchy.dimensionCaption;

                    alCell.Add(c);
                }

                // A column's caption comes from its first non-null cell searching downward at
                // index i + j * columnSize; a column with no data still gets an empty cell, so
                // header and value rows keep the same width.
                for (var i = 0; i < data.columnSize; i++)
                {
                    OlapTableCell c = new OlapTableCell();

                    cell = data.cells[i];
                    for (var j = 0; cell == null && j < data.rowCount; j++)
                    {
                        cell = data.cells[i + j * data.columnSize];
                    }
                    
                    if (cell != null)
                    {
                        c.Value = c.textContent = cell.columnMembers[0].caption;
                    }

                    alCell.Add(c);
                }

                alCell[alCell.Count - 1].isRowEnd = true;
            }

            for (var row = 0; row < data.rowCount; row++)
            {
                // Row-header captions come from the first non-null cell of the row; if the whole
                // row is null, no header cells are added for it.
                cell = data.cells[row * data.columnSize];
                for (var k = 0; cell == null && k < data.columnSize; k++)
                {
                    cell = data.cells[row * data.columnSize + k];
                }
                
                if (cell != null)
                {
                    foreach (IMember member in cell.rowMembers)
                    {
                        OlapTableCell c = new OlapTableCell();
                        c.Value = c.textContent = member.caption;

                        alCell.Add(c);
                    }
                }

                for (var col = 0; col < data.columnSize; col++)
                {
                    OlapTableCell c = new OlapTableCell();

                    if (data.cells[row * data.columnSize + col] != null)
                    {
                        // Both Value and text come from doubleValue; the text is its default
                        // string conversion.
                        c.Value = data.cells[row * data.columnSize + col].doubleValue;
                        c.textContent = data.cells[row * data.columnSize + col].doubleValue + "";
                    }
                    alCell.Add(c);
                }

                // Marking the last cell lets GetTable count rows and tell where the first row
                // ends.
                alCell[alCell.Count - 1].isRowEnd = true;
            }

            return alCell.ToArray();
        }

        /// <summary>
        /// Every element must be an OlapTableCell, and BuildOlapTable also reads each one as
        /// ITableCell. Rows are the count of isRowEnd marks, columns are the sum of spans in the
        /// first row with each span counted as at least 1, and the header depth is the first cell's
        /// rowSpan. For example, a first row with colSpans 1, 2 and 0 gives 4 columns. An empty
        /// collection gives a 0 by 0 table with header depth 1.
        /// </summary>
        public static Table GetTable(ICollection cells)
        {
            int nRow = 0;
            int nColHead = 1;
            int nCol = 0;

            var first = true;
            var firstRow = false;
            foreach (OlapTableCell c in cells)
            {
                if (!firstRow)
                {
                    firstRow = true;
                    nColHead = c.rowSpan;
                }

                if (first)
                {
                    nCol += c.colSpan > 1 ? c.colSpan : 1;
                }

                if (c.isRowEnd)
                {
                    first = false;
                    nRow++;
                }
            }

            var table = Table.BuildOlapTable(nRow, nCol, cells);
            table.HeadRowCount = nColHead;

            return table;
        }

        private static Table GetTable(AnalysisReportData data)
        {
            return GetTable(GetOlapTableCells(data, true));
        }

        /// <summary>
        /// The heads are each field's alias, in field order.
        /// </summary>
        protected static Table generateTableData(Http.CellData[][] cellData, ReportField[] fields)
        {
            string[] heads = new string[fields.Length];
            for (int i = 0;i < fields.Length; i++)
            {
                heads[i] = fields[i].@alias;
            }
            return generateTableData(cellData, heads);
        }

        /// <summary>
        /// Null data leaves the cell untouched. The type selects which typed field becomes Value,
        /// and any other non-null type uses the generic value; a null type leaves Value as it was.
        /// Text is always replaced by displayValue.
        /// </summary>
        protected static void Set(Cell cell, Http.CellData data)
        {
            if (data == null)
            {
                return;
            }
            if (data.type != null)
            {
                if (data.type == ValueType.DOUBLE)
                {
                    cell.Value = data.doubleValue;
                }
                else if (data.type == ValueType.DATE || data.type == ValueType.DATETIME ||
                         data.type == ValueType.TIME)
                {
                    cell.Value = data.dateValue;
                }
                else if (data.type == ValueType.INTEGER)
                {
                    cell.Value = data.intValue;
                }
                else if (data.type == ValueType.LONG)
                {
                    cell.Value = data.longValue;
                }
                else if (data.type == ValueType.STRING)
                {
                    cell.Value = data.stringValue;
                }
                else
                {
                    cell.Value = data.value;
                }
            }
            cell.Text = data.displayValue;
        }

        /// <summary>
        /// Row 1 holds the heads, and 0-based data row k lands on 1-based table row k + 2. The
        /// column count follows heads, so extra data columns are dropped and short rows get an
        /// empty string value.
        /// </summary>
        protected static Table generateTableData(Http.CellData[][] cellData, string[] heads)
        {
            var table = new Table(cellData.GetLength(0) + 1, heads.Length);
            table.HeadRowCount = 1;
            for (int i = 1; i <= cellData.GetLength(0) + 1; i++)
            {
                for (int j = 1; j <= heads.Length; j++)
                {
                    if (i == 1)
                    {
                        table.Cell(i, j).Text = heads[j - 1];
                    }
                    else
                    {
                        try
                        {
                            if (((i - 2)<cellData.Length)&&((j - 1) < cellData[i - 2].Length))
                            {
                                Set(table.Cell(i, j), cellData[i - 2][j - 1]);
                            }                            
                            else
                            {
                                Set(table.Cell(i, j), new Http.CellData() { type = ValueType.STRING, stringValue = string.Empty });
                            }                         
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// multiHeads has one array per column, listing that column's header levels from top to
        /// bottom. The first column's level count sets the header depth, and every column is
        /// indexed to that depth. Data rows start below the header rows, and each data row must
        /// hold at least nCol entries.
        /// </summary>
        protected static Table generateMultiHeadTableData(Http.CellData[][] cellData, List<MultiHead[]> multiHeads)
        {
            int nRow = cellData.GetLength(0) + multiHeads[0].Length;
            int nColHead = multiHeads[0].Length;
            int nCol = multiHeads.Count;
            var table = new Table(nRow, nCol);
            table.HeadRowCount = nColHead;
            for (int i = 0; i < cellData.GetLength(0); i++)
            {
                for (int j = 0; j < nCol; j++)
                {
                    Set(table.Cell(i + multiHeads[0].Length + 1, j + 1), cellData[i][j]);
                }
            }


            int startIndex = -1;
            int endIndex = -1;
            for (int h = 0; h < nColHead; h++)
            {
                // The leaf level shows the field label, and the upper levels show the group label.
                for (int l = 0; l < nCol; l++)
                {
                    if (multiHeads[l][h].Isleaf)
                    {
                        table.Cell(h + 1, l+1).Text = multiHeads[l][h].Fieldlabel;
                        continue;
                    }

                    table.Cell(h + 1, l+1).Text = multiHeads[l][h].Label;
                }
            }


            // Vertical pass over each column, scanning the levels from the bottom up. Adjacent
            // levels that share an Id get merged into one cell. level = -1 is a sentinel that
            // closes a run still open at the top.
            for (int col = nCol - 1; col >= 0; col--)
            {
                // endIndex is the lowest level of the run being built. A match with the level
                // below moves startIndex up, and a mismatch closes the run and starts a new one at
                // the current level. Example with 3 levels whose Ids are A, B, B: level 1 matches
                // level 2 and level 0 does not, so table rows 2 and 3 merge and row 3's text moves
                // to row 2.
                endIndex = nColHead - 1;
                startIndex = -1;
                for (int level = nColHead - 1; level >= -1; level--)
                {
                    // A run reaching the top keeps its top cell's own text, while runs closed
                    // inside the loop take the bottom cell's text.
                    if (level == -1 && (startIndex != -1))
                    {
                        var text = table.Cell(startIndex + 1, col+1).Text;
                        table.Merge(table.Cell(startIndex + 1, col+1), table.Cell(endIndex + 1, col+1));
                        table.Cell(startIndex + 1, col+1).Text = text;
                        continue;
                    }
                    else if (level != -1 && level != nColHead - 1)
                    {
                        if (multiHeads[col][level].Id == multiHeads[col][level + 1].Id)
                        {
                            startIndex = level;
                            continue;
                        }
                        else
                        {
                            if (startIndex != -1)
                            {
                                var text = table.Cell(endIndex + 1, col+1).Text;
                                table.Merge(table.Cell(startIndex + 1, col+1), table.Cell(endIndex + 1, col+1));
                                table.Cell(startIndex + 1, col+1).Text = text;
                            }
                            endIndex = level;
                            startIndex = -1;
                            continue;
                        }
                    }
                }

            }

            // This horizontal pass runs per level from right to left, merging neighbouring columns
            // whose heads at that level share an Id, and the merged cell gets the leftmost
            // column's Label, even at the leaf level. Example at level 0 with Ids X, X, Y: column
            // 1 differs from column 2 and closes nothing, column 0 matches column 1, and the
            // sentinel merges table columns 1 and 2 of row 1.
            for (int level = 0; level < nColHead; level++)
            {
                endIndex = nCol - 1;
                startIndex = -1;
                for (int col = nCol - 1; col >= -1; col--)
                {
                    if (col == -1 && (startIndex != -1))
                    {
                        table.Merge(table.Cell(level + 1, startIndex + 1), table.Cell(level + 1, endIndex + 1));
                        // col + 1 is 0 here, so the label comes from the first column.
                        table.Cell(level + 1, startIndex + 1).Text = multiHeads[col+1][level].Label;
                        continue;
                    }
                    else if (col != -1 && col != nCol - 1)
                    {
                        if (multiHeads[col][level].Id == multiHeads[col + 1][level].Id)
                        {
                            startIndex = col;
                            continue;
                        }
                        else
                        {
                            if (startIndex != -1)
                            {
                                table.Merge(table.Cell(level + 1, startIndex + 1), table.Cell(level + 1, endIndex + 1));
                                // col + 1 equals startIndex here because the previous iteration
                                // set it, so the label is the run's leftmost column.
                                table.Cell(level + 1, startIndex + 1).Text = multiHeads[col+1][level].Label;
                            }
                            endIndex = col;
                            startIndex = -1;
                            continue;
                        }
                    }
                }

            }

            return table;
        }

        /// <summary>
        /// Only table row 1 supplies column header text, even when HeadRowCount is larger. Column j
        /// is named C followed by j + 1, so the first column is C2.
        /// </summary>
        public static void InitGridView(DataGridView dataGridView, Table dataTable)
        {
            dataGridView.Rows.Clear();
            dataGridView.Columns.Clear();
            if (dataTable.HeadRowCount == 1)
            {
                for (int j = 1; j <= dataTable.ColCount; j++)
                {
                    string colName = string.Format("C{0}", j + 1);
                    dataGridView.Columns.Add(colName, dataTable[1, j].GetDisplayValue());
                }
            }
            else
            {
                for (int j = 1; j <= dataTable.ColCount; j++)
                {
                    string colName = string.Format("C{0}", j + 1);
                    dataGridView.Columns.Add(colName, dataTable[1, j].GetDisplayValue());
                }
            }
            if (dataTable.RowCount > dataTable.HeadRowCount)
            {
                // Data rows follow the header rows: with HeadRowCount 2 and RowCount 5 the grid
                // gets 3 rows, table row 3 goes to grid row 0, and its row header reads 1.
                dataGridView.Rows.Add(dataTable.RowCount - dataTable.HeadRowCount);
                for (int i = dataTable.HeadRowCount + 1; i <= dataTable.RowCount; i++)
                {
                    dataGridView.Rows[i - (dataTable.HeadRowCount + 1)].HeaderCell.Value =
                                   (i - dataTable.HeadRowCount).ToString();
                    for (int j = 1; j <= dataTable.ColCount; j++)
                    {
                        dataGridView[j - 1, i - (dataTable.HeadRowCount + 1)].Value =
                            dataTable[i, j].GetDisplayValue();
                    }
                }
            }
            // Sorting is turned off for every column, so the grid keeps the table's row order.
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        /// <summary>
        /// By default the header row is included.
        /// </summary>
        protected static OlapTableCell[] GetTableCells(Http.IResult data)
        {
            return GetTableCells(data, true);
        }

        /// <summary>
        /// Gives one alias per row-axis level, then the first member's caption for each position on
        /// axes[0], which matches the row-header cells plus the value columns emitted for each row.
        /// </summary>
        protected static string[] GetHeads(Http.IResult data)
        {
            var headArr = new List<String>();
            foreach (Http.LevelInfo levelInfo in data.levelInfos)
            {
                headArr.Add(levelInfo.@alias);
            }
            foreach (Http.IPosition pos in data.axes[0].positions)
            {
                headArr.Add(pos.members[0].caption);
            }
            return headArr.ToArray();
        }

        /// <summary>
        /// Uses the same row-major layout as the AnalysisReportData version, but row headers come
        /// from the rowsPosition of each row's first cell, so that cell must be non-null. Value
        /// text is formattedValue passed through Util.StringUtil.Default.
        /// </summary>
        protected static OlapTableCell[] GetTableCells(Http.IResult data, bool hasHead)
        {
            var alCell = new List<OlapTableCell>();
            Http.ICell cell;

            var heads = GetHeads(data);
            
            if (hasHead)
            {              
                
                foreach (string caption in heads)
                {
                    OlapTableCell c = new OlapTableCell();
                    c.Value = c.textContent = caption;
                    alCell.Add(c);
                }

                alCell[alCell.Count - 1].isRowEnd = true;
            }

            for (var row = 0; row < data.rowCount; row++)
            {
                cell = data.cells[row * data.columnSize];
                foreach (IMember member in cell.rowsPosition.members)
                {
                    OlapTableCell c = new OlapTableCell();
                    c.Value = c.textContent = member.caption;

                    alCell.Add(c);
                }

                for (var col = 0; col < data.columnSize; col++)
                {
                    OlapTableCell c = new OlapTableCell();

                    if (data.cells[row * data.columnSize + col] != null)
                    {
                        c.Value = data.cells[row*data.columnSize + col].value;
                        c.textContent = Util.StringUtil.Default(data.cells[row * data.columnSize + col].formattedValue);
                    }
                    alCell.Add(c);
                }

                alCell[alCell.Count - 1].isRowEnd = true;
            }

            return alCell.ToArray();
        }

        public static Table GetTable(Http.IResult data)
        {
            return GetTable(data, true);
        }

        /// <summary>
        /// Heads is set from GetHeads even when hasHead is false.
        /// </summary>
        public static Table GetTable(Http.IResult data,bool hasHead)
        {
            var table = GetTable(GetTableCells(data,hasHead));
            table.Heads = GetHeads(data);
            return table;
        }

        /// <summary>
        /// Column heads are the report fields' aliases in field order. Without multi-header JSON
        /// the table has one header row; otherwise the multi-level builder is used. Heads is set
        /// either way.
        /// </summary>
        public static Table generateTableData(Http.CellData[][] cellData, ClientReportView reportView)
        {
            List<MultiHead[]> multiHeads = getMultiHead(reportView);
            Table table = null;
            ReportField[] fields = reportView.reportBean.fields;
            string[] heads = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                heads[i] = fields[i].@alias;
            }
            if (multiHeads == null)
            {
                table = generateTableData(cellData, heads);
            }
            else
            {
                table = generateMultiHeadTableData(cellData, multiHeads);
            }
            table.Heads = heads;
            return table;
        }

        /// <summary>
        /// Parses multiHeaders as a JSON array of arrays, one per column, each listing levels from
        /// top to bottom as objects with id, label, fieldid and fieldlabel. Returns null when the
        /// string is null or empty.
        /// </summary>
        protected static List<MultiHead[]> getMultiHead(ClientReportView reportView)
        {
            string json = reportView.multiHeaders;
            List<MultiHead[]> multiHeads = null;
            if (!string.IsNullOrEmpty(json))
            {
                var jsons = Newtonsoft.Json.Linq.JArray.Parse(json);
                multiHeads = new List<MultiHead[]>();
                foreach (Newtonsoft.Json.Linq.JArray jsonHeads in jsons)
                {
                    var heads = new MultiHead[jsonHeads.Count];
                    for (int i = 0; i < jsonHeads.Count; i++)
                    {
                        // Isleaf is set only on the last entry of each array; earlier entries keep
                        // the default.
                        heads[i] = new MultiHead();
                        heads[i].Id = (string)jsonHeads[i]["id"];
                        heads[i].Label = (string)jsonHeads[i]["label"];
                        heads[i].Fieldid = (string)jsonHeads[i]["fieldid"];
                        heads[i].Fieldlabel = (string)jsonHeads[i]["fieldlabel"];
                        if (i == jsonHeads.Count - 1)
                        {
                            heads[i].Isleaf = true;
                        }
                    }
                    multiHeads.Add(heads);
                }

                // Reorders columns to follow reportBean.fields: for each field, the first column
                // array holding a head with that field id is taken. Arrays that match no field are
                // dropped, and an array is added once per field it matches; fields f1, f2 with
                // arrays [x, f2] and [y, f1] give [y, f1], [x, f2].
                List<MultiHead[]> newMultiHeads = new List<MultiHead[]>();
                for (int i = 0; i < reportView.reportBean.fields.Length; i++)
                {
                    foreach (MultiHead[] heads in multiHeads)
                    {
                        var isChanged = false;
                        foreach (var head in heads)
                        {
                            if (head.Fieldid == reportView.reportBean.fields[i].id)
                            {
                                newMultiHeads.Add(heads);
                                isChanged = true;
                                break;
                            }
                        }
                        if (isChanged)
                        {
                            break;
                        }
                    }
                }
                multiHeads = newMultiHeads;
            }

            return multiHeads;
        }

        /// <summary>
        /// Uses the same layout and merging as generateMultiHeadTableData, but each data entry is a
        /// wrapper whose cellData is passed to Set.
        /// </summary>
        public static Table generateTableData(Http.CellWrapper[][] cellData,List<MultiHead[]> multiHeads)
        {
            int nRow = cellData.GetLength(0) + multiHeads[0].Length;
            int nColHead = multiHeads[0].Length;
            int nCol = multiHeads.Count;
            var table = new Table(nRow, nCol);
            table.HeadRowCount = nColHead;
            for (int i = 0; i < cellData.GetLength(0); i++)
            {
                for (int j = 0; j < nCol; j++)
                {
                    // cellData[i][j] must be a non-null wrapper; a null cellData inside it leaves
                    // the cell empty through Set.
                    Set(table.Cell(i + multiHeads[0].Length + 1, j + 1), cellData[i][j].cellData);
                }
            }


            int startIndex = -1;
            int endIndex = -1;
            for (int h = 0; h < nColHead; h++)
            {
                for (int l = 0; l < nCol; l++)
                {
                    if (multiHeads[l][h].Isleaf)
                    {
                        table.Cell(h + 1, l + 1).Text = multiHeads[l][h].Fieldlabel;
                        continue;
                    }

                    table.Cell(h + 1, l + 1).Text = multiHeads[l][h].Label;
                }
            }

            // Vertical merge pass from the bottom level up, joining levels that share an Id; runs
            // closed inside the loop take the bottom cell's text, and one reaching the top keeps
            // the top cell's text.
            for (int col = nCol - 1; col >= 0; col--)
            {
                endIndex = nColHead - 1;
                startIndex = -1;
                for (int level = nColHead - 1; level >= -1; level--)
                {
                    if (level == -1 && (startIndex != -1))
                    {
                        var text = table.Cell(startIndex + 1, col + 1).Text;
                        table.Merge(table.Cell(startIndex + 1, col + 1), table.Cell(endIndex + 1, col + 1));
                        table.Cell(startIndex + 1, col + 1).Text = text;
                        continue;
                    }
                    else if (level != -1 && level != nColHead - 1)
                    {
                        if (multiHeads[col][level].Id == multiHeads[col][level + 1].Id)
                        {
                            startIndex = level;
                            continue;
                        }
                        else
                        {
                            if (startIndex != -1)
                            {
                                var text = table.Cell(endIndex + 1, col + 1).Text;
                                table.Merge(table.Cell(startIndex + 1, col + 1), table.Cell(endIndex + 1, col + 1));
                                table.Cell(startIndex + 1, col + 1).Text = text;
                            }
                            endIndex = level;
                            startIndex = -1;
                            continue;
                        }
                    }
                }

            }

            // Horizontal merge pass per level from right to left; each merged run gets its
            // leftmost column's Label.
            for (int level = 0; level < nColHead; level++)
            {
                endIndex = nCol - 1;
                startIndex = -1;
                for (int col = nCol - 1; col >= -1; col--)
                {
                    if (col == -1 && (startIndex != -1))
                    {
                        table.Merge(table.Cell(level + 1, startIndex + 1), table.Cell(level + 1, endIndex + 1));
                        table.Cell(level + 1, startIndex + 1).Text = multiHeads[col + 1][level].Label;
                        continue;
                    }
                    else if (col != -1 && col != nCol - 1)
                    {
                        if (multiHeads[col][level].Id == multiHeads[col + 1][level].Id)
                        {
                            startIndex = col;
                            continue;
                        }
                        else
                        {
                            if (startIndex != -1)
                            {
                                table.Merge(table.Cell(level + 1, startIndex + 1), table.Cell(level + 1, endIndex + 1));
                                table.Cell(level + 1, startIndex + 1).Text = multiHeads[col + 1][level].Label;
                            }
                            endIndex = col;
                            startIndex = -1;
                            continue;
                        }
                    }
                }

            }

            return table;
        }
    }
}
