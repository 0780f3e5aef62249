/*
 * An OLAP table cell that implements Data.ITableCell. It exposes its settable lowercase properties
 * through the interface's read-only getters and methods.
 */
namespace Talsarix.WebClient
{
    public class OlapTableCell : Data.ITableCell
    {
        public OlapTableCell()
        {
            // Spans start at zero and the text fields at empty, so a new cell's GetText returns an
            // empty string rather than null. cellType, CellStyle and Value stay null until set.
            rowSpan = colSpan = 0;
            textContent = bofclass = string.Empty;
            isRowEnd = false;
        }

        public string cellType { get; set; }
        public object CellStyle { get; set; }
        public int rowIndex { get; set; }
        public int rowSpan { get; set; }
        public int colIndex { get; set; }
        public int colSpan { get; set; }
        public string textContent { get; set; }
        public bool isRowEnd { get; set; }
        public string bofclass { get; set; }
        public object Value { get; set; }

        #region ITableCell 成员
        public string GetText() { return textContent; }

        public object GetValue() { return Value; }

        public int GetRowIndex() { return rowIndex; }

        public int GetColumnIndex() { return colIndex; }

        public int RowSpan { get { return rowSpan; } }

        public int ColSpan { get { return colSpan; } }

        public bool IsRowEnd { get { return isRowEnd; } }

        /// <summary>
        /// PictureData is always null.
        /// </summary>
        public string PictureData { get { return null; } }

        /// <summary>
        /// PictureSize is always a new, empty Size of zero width and height.
        /// </summary>
        public System.Drawing.Size PictureSize { get { return new System.Drawing.Size(); } }
        #endregion

    }
}
