/*
 * Reaches the add-in's TableUtil helpers by reflection and checks that each change to rows built
 * with CreateCell leaves XML that OpenXmlValidator accepts with no errors.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The OpenXML table helpers on cells and rows of a template table: header rows, the diagonal
    /// border and the test-value formatting give valid table XML.
    /// </summary>
    public class TableUtilTests
    {
        private static object Call(string name, params object[] args)
        {
            // GetMethod without binding flags finds only public methods, and Invoke with a null
            // target calls them as static; a missing type or method ends in a
            // NullReferenceException.
            return typeof(PelraVio.WordAddin).Assembly.GetType("PelraVio.OpenXml.TableUtil").GetMethod(name).Invoke(null, args);
        }

        private static TableRow Row(params string[] texts)
        {
            return new TableRow(texts.Select(t => (TableCell)Call("CreateCell", t)));
        }

        [Fact]
        public void HeaderRowWithCellsStaysValid()
        {
            TableRow row = Row("Region", "Sales");
            Call("SetTableHead", row);
            // The row properties must come before the cells for the row to be valid.
            Assert.IsType<TableRowProperties>(row.FirstChild);
            Assert.Empty(new OpenXmlValidator().Validate(new Table(new TableProperties(), new TableGrid(new GridColumn(), new GridColumn()), row)));
        }

        [Fact]
        public void DiagonalBorderTwiceOnACreatedCellStaysValid()
        {
            TableRow row = Row("North");
            Call("TopRightToBottomLeftCell", row, 1);
            // A second call on the same cell must reuse its borders rather than add another
            // TableCellBorders element.
            Call("TopRightToBottomLeftCell", row, 1);
            Assert.Single(row.Descendants<TableCellBorders>());
            Assert.Empty(new OpenXmlValidator().Validate(row));
        }

        [Fact]
        public void TestValueCellWhoseRunHasNoProperties()
        {
            // The run is built without RunProperties, so SetTestValCell has to create them before
            // setting italic.
            var row = new TableRow(new TableCell(new Paragraph(new Run(new Text("12")))));
            Call("SetTestValCell", row, 1);
            Assert.NotNull(row.Descendants<Run>().Single().RunProperties.Italic);
            Assert.Empty(new OpenXmlValidator().Validate(row));
        }
    }
}
