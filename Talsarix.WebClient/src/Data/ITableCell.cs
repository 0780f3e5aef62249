/*
 * Read-only view of one table cell: its text and value, its row and column position, its spans and
 * style, its picture, and whether it ends a row.
 */
namespace Talsarix.WebClient.Data
{
    using System.Drawing;

    public interface ITableCell
    {
        int ColSpan { get; }
        object CellStyle { get; }
        int GetColumnIndex();
        string GetText();
        object GetValue();
        int GetRowIndex();
        bool IsRowEnd { get; }
        string PictureData { get; }
        Size PictureSize { get; }
        int RowSpan { get; }
    }
}
