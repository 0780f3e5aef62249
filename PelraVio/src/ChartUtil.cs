using System;
using System.Linq;
using Talsarix.WebClient.Data;
using Worksheet = NetOffice.ExcelApi.Worksheet;

namespace PelraVio
{
    /// <summary>
    /// Chart helpers shared by the Word and PowerPoint handlers: the Graph chart of an embedded
    /// object, and the data sheet of an Office chart filled from a report table.
    /// </summary>
    static class ChartUtil
    {
        /// <summary>The Microsoft Graph chart embedded in a Word inline shape.</summary>
        public static OLE.Chart.Chart GetChart(NetOffice.WordApi.OLEFormat oleFormat)
        {
            return new OLE.Chart.Chart(oleFormat.Object);
        }

        /// <summary>The Microsoft Graph chart embedded in a PowerPoint shape.</summary>
        public static OLE.Chart.Chart GetChart(NetOffice.PowerPointApi.OLEFormat oleFormat)
        {
            return new OLE.Chart.Chart(oleFormat.Object);
        }

        /// <summary>
        /// Replaces the sheet's values with the table: one header row at row 1, then the table's data
        /// rows from row 2, from column A on. fieldIndex lists the 1-based table columns to take, in
        /// order; null takes them all. A table of RowCount rows with HeadRowCount header rows thus
        /// fills rows 1 to RowCount - HeadRowCount + 1, the range the callers give the chart.
        /// </summary>
        public static void SetWorksheetData(Worksheet worksheet, Table table, int[] fieldIndex)
        {
            int[] columns = fieldIndex ?? Enumerable.Range(1, table.ColCount).ToArray();
            NetOffice.ExcelApi.Range cells = worksheet.Cells;
            cells.Clear();
            for (int i = 0; i < columns.Length; i++)
            {
                int col = columns[i];
                cells[1, i + 1].Value = GetHead(table, col);
                for (int row = table.HeadRowCount + 1; row <= table.RowCount; row++)
                {
                    Cell cell = table[row, col];
                    // The raw value keeps numbers numeric for the chart; the text stands in when there
                    // is none.
                    cells[row - table.HeadRowCount + 1, i + 1].Value = cell.Value ?? cell.Text;
                }
            }
        }

        /// <summary>The column's field name, or the text of its last header row when the table has no names.</summary>
        private static string GetHead(Table table, int col)
        {
            if (table.Heads != null && col <= table.Heads.Length)
                return table.Heads[col - 1];
            if (table.HeadRowCount > 0)
                return table[table.HeadRowCount, col].GetDisplayValue();
            return string.Empty;
        }
    }
}
