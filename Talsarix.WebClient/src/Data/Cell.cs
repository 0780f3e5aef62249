/*
 * Models one grid cell: its row, a horizontal span from ColFrom to ColTo, a vertical merge mark,
 * content as Text and Value, and optional picture data and style. GetDisplayValue prefers Text,
 * then Value's string form, then an empty string.
 */
using System.Drawing;
using System.Xml.Serialization;

namespace Talsarix.WebClient.Data
{
  public class Cell
  {
    public Cell()
      : this(1, 1)
    {
    }

    public Cell(int row, int col)
    {
      Row = row;
      ColFrom = ColTo = col;
      VerticalMerge = VMerge.Null;
    }

    public int Row { get; set; }

    public int ColFrom { get; set; }

    public int ColTo { get; set; }

    public string Text { get; set; }

    public object Value { get; set; }

    public VMerge VerticalMerge { get; set; }

    public string GetDisplayValue()
    {
      if (Text != null)
        return Text;
      if (Value != null)
        return Value.ToString();
      return string.Empty;
    }

    public bool HasPicture { get { return !string.IsNullOrEmpty(PictureData); } }
    public string PictureData { get; set; }
    public Size PictureSize { get; set; }

    public object CellStyle {get;set;}
  }
}
