/*
 * Holds a grid of Cell objects addressed by 1-based row and column. The constructors create every
 * position up front, so BuildOlapTable, Build and Merge only edit existing cells. Merge records a
 * merged region on its leftmost column through ColTo and VerticalMerge, and Build's flow placement
 * reads those marks to skip occupied slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Talsarix.WebClient.Data
{
  public class Table
  {
    /// <summary>
    /// Count of leading columns that are empty in every row; only Build sets it, otherwise it stays
    /// 0.
    /// </summary>
    private int EmptyColumnCount = 0;

    public int emptyColumnCount
    {
      get { return EmptyColumnCount; }
    }

    public Table()
    {
     ColumnsHidden = new List<int>();
     RowsHidden = new List<int>(); 
    }

    /// <summary>
    /// Cells is a list of rows with 0-based list indices, while each Cell stores 1-based
    /// coordinates: Cells[0][2] is Row 1, column 3.
    /// </summary>
    public Table(int nRow, int nCol)
      : this()
    {
      RowCount = nRow;
      ColCount = nCol;
      HeadRowCount = 1;

      Cells = new List<List<Cell>>();
      for (int i = 0; i < nRow; i++)
      {
        List<Cell> row = new List<Cell>();
        for (int j = 0; j < nCol; j++)
          row.Add(new Cell(i + 1, j + 1));
        Cells.Add(row);
      }
    }
    /// <summary>
    /// Source indices are 0-based and shifted by one; spans are clamped to the table edge, so
    /// RowSpan 5 at row 4 of a 6-row table merges rows 4 to 6.
    /// </summary>
    public static Table BuildOlapTable(int nRow, int nCol, ICollection cells)
    {
      Table tableData = new Table(nRow, nCol);

      foreach (ITableCell tableCell in cells)
      {
        int row = tableCell.GetRowIndex() + 1;
        int col = tableCell.GetColumnIndex() + 1;

        Cell cell = tableData.Cell(row, col);
        cell.Text = tableCell.GetText();
        cell.Value = tableCell.GetValue();
        cell.CellStyle = tableCell.CellStyle;
        cell.PictureData = tableCell.PictureData;
        cell.PictureSize = tableCell.PictureSize;

        if (tableCell.RowSpan > 1 || tableCell.ColSpan > 1)
        {
          int rowTo = Math.Min(tableData.RowCount, row + Math.Max(tableCell.RowSpan, 1) - 1);
          int colTo = Math.Min(tableData.ColCount, col + Math.Max(tableCell.ColSpan, 1) - 1);
          tableData.Merge(tableData.Cell(row, col), tableData.Cell(rowTo, colTo));
        }

      }
      return tableData;
    }

    public static Table Build(int nRow, int nCol, ICollection cells, int fistNotEmptyRow, int firstNotEmptyCol)
    {
      Table tableData = new Table(nRow, nCol);

      int rowIndex = 1, colIndex = 1;
      foreach (ITableCell tableCell in cells)
      {
        // A cell is positioned only when both indices are non-zero; positioned indices are made
        // relative to the first non-empty row and column.
        bool positioned = tableCell.GetColumnIndex() != 0 && tableCell.GetRowIndex() != 0;

        if (positioned)
        {
          rowIndex = tableCell.GetRowIndex() - fistNotEmptyRow + 1;
          colIndex = tableCell.GetColumnIndex() - firstNotEmptyCol + 1;
        }
        else
        {
          // Past the last column the cursor wraps to the next row; a slot carrying any
          // VerticalMerge mark, start or covered, is skipped by jumping past its ColTo.
          while (colIndex > tableData.ColCount || tableData.Cell(rowIndex, colIndex).VerticalMerge != VMerge.Null)
          {
            if (colIndex <= tableData.ColCount)
            {
              colIndex = tableData.Cell(rowIndex, colIndex).ColTo + 1;
            }
            else
            {
              rowIndex++;
              colIndex = 1;
            }
          }
        }

        Cell cell = tableData.Cell(rowIndex, colIndex);
        cell.Text = tableCell.GetText();
        cell.Value = tableCell.GetValue();
        cell.CellStyle = tableCell.CellStyle;
        cell.PictureData = tableCell.PictureData;
        cell.PictureSize = tableCell.PictureSize;

        if (tableCell.RowSpan > 1 || tableCell.ColSpan > 1)
        {
          int rowTo = Math.Min(tableData.RowCount, rowIndex + Math.Max(tableCell.RowSpan, 1) - 1);
          // If the span sum overflows to a negative value, the merge runs to the last row.
          if (rowTo < rowIndex)
            rowTo = tableData.RowCount;
          int colTo = Math.Min(tableData.ColCount, colIndex + Math.Max(tableCell.ColSpan, 1) - 1);
          tableData.Merge(tableData.Cell(rowIndex, colIndex), tableData.Cell(rowTo, colTo));
        }

        if (!positioned)
          colIndex = colIndex + Math.Max(tableCell.ColSpan, 1);

        if (tableCell.IsRowEnd)
        {
          rowIndex++;
          colIndex = 1;
        }


      }
      // Each row can only lower the count to one less than its first non-empty column: with 4
      // columns, a row first filled at column 3 gives 2, and a later row filled at column 1 gives
      // 0 and stops the scan.
      tableData.EmptyColumnCount = tableData.ColCount;

      for (int i = 1; i <= tableData.RowCount; i++) {
          for (int j = 1; j <= tableData.EmptyColumnCount; j++)
          {
              if (!string.IsNullOrEmpty(tableData[i, j].GetDisplayValue()))
              {
                  tableData.EmptyColumnCount = j - 1;
                  break;

              }
          }
      
            if (tableData.EmptyColumnCount == 0)
                break;
        }
      return tableData;
    }

    public int RowCount { get; set; }

    public int ColCount { get; set; }

    public int HeadRowCount { get; set; }

    public Cell this[int row, int col]
    {
      get { return Cell(row, col); }
    }

    public Cell Cell(int row, int col)
    {
      return Cells[row - 1][col - 1];
    }

    public List<List<Cell>> Cells { get; set; }

    public void Merge(Cell from, Cell to)
    {
      // Uses the bounding box of both cells but changes only its leftmost column: each row there
      // gets the new ColTo, and with several rows the top is marked Restart and the rest Continue.
      int rowFrom = Math.Min(from.Row, to.Row);
      int rowTo = Math.Max(from.Row, to.Row);
      int colFrom = Math.Min(from.ColFrom, to.ColFrom);
      int colTo = Math.Max(from.ColTo, to.ColTo);

      for (int row = rowFrom; row <= rowTo; row++)
      {
        Cell cell = this[row, colFrom];
        if (rowFrom != rowTo)
        {
          if (row == rowFrom)
            cell.VerticalMerge = VMerge.Restart;
          else
            cell.VerticalMerge = VMerge.Continue;
        }
        cell.ColTo = colTo;
      }
    }
    public string[] Heads { get; set; }

    public int DisplayColCount { get { return ColCount - ColumnsHidden.Count; } }
    public int DisplayRowCount { get { return RowCount - RowsHidden.Count; } }
    public List<int> ColumnsHidden { get; set; }
    public List<int> RowsHidden { get; set; }

    public bool IsColumnHidden(int column)
    {
      return ColumnsHidden.Contains(column);
    }

    public bool IsRowHidden(int row)
    {
      return RowsHidden.Contains(row);
    }
    public string Tag;
  }
}
