/*
 * Produces Word content as flat OPC XML, a single pkg:package document that carries every part of
 * a package inline. Run picks one of three commands from the first argument: build new tables from
 * a JSON array of Table objects, rewrite the first table of a supplied flat-OPC document, or
 * refresh the first chart's caches and embedded workbook. The two update commands share one
 * pipeline: GetPackageStream turns the flat XML into binary package bytes, WordprocessingDocument
 * edits them in memory, and OpcToFlatOpc serializes the result back to XML. Table building starts
 * instead from an empty document embedded as a resource and goes through a temporary file. Cell
 * values, merge data and cell construction come from the Table type and the TableUtil helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talsarix.WebClient.Data;

namespace PelraVio.OpenXml
{
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using DocumentFormat.OpenXml.Drawing.Charts;
    using System.Text.RegularExpressions;
    using NPOI.HSSF.Util;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;
    using pkg = System.IO.Packaging;
    using System.IO.Packaging;
    using Newtonsoft.Json;
    using Graphic = DocumentFormat.OpenXml.Drawing.Graphic;
    using Table = Talsarix.WebClient.Data.Table;
    using Sheet = DocumentFormat.OpenXml.Spreadsheet.Sheet;
    using SheetData = DocumentFormat.OpenXml.Spreadsheet.SheetData;
    using Row = DocumentFormat.OpenXml.Spreadsheet.Row;
    using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
    using CellValues = DocumentFormat.OpenXml.Spreadsheet.CellValues;
    using CellValue = DocumentFormat.OpenXml.Spreadsheet.CellValue;
    using SharedStringItem = DocumentFormat.OpenXml.Spreadsheet.SharedStringItem;
    using SharedStringTable = DocumentFormat.OpenXml.Spreadsheet.SharedStringTable;

    /// <summary>
    /// The command-line entry point. It builds Word tables from JSON Table arrays, and updates the
    /// table or chart in flat-OPC XML that is passed as a file.
    /// </summary>
    [Serializable]
    class OpenXmlTool
    {
        /// <summary>
        /// Used only in Run's catch block, to record an exception before the tool exits with code
        /// 100.
        /// </summary>
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The value from Run becomes the process exit code: 0 when a command finished, 1 for an
        /// unrecognized switch, and 100 for any exception.
        /// </summary>
        static int Main(string[] args)
        {
            return new OpenXmlTool().Run(args);
        }

        /// <summary>
        /// An empty args array makes args[0] throw IndexOutOfRangeException inside the try block,
        /// so it is logged and returns 100, the same as any other failure.
        /// </summary>
        public int Run(string[] args)
        {
            try
            {
                // Switches are case-insensitive. An unknown switch returns 1, and an exception is
                // logged and returns 100.
                if (string.Compare(args[0], "-bt", true) == 0)
                {
                    // Table building reads the JSON Table array from args[1] and writes the
                    // flat-OPC result to args[2].
                    return GenerateTable(args);
                }
                else if (string.Compare(args[0], "-ut", true) == 0)
                {
                    // Table updating reads JSON from args[1] and the flat-OPC input from args[3],
                    // and writes the result to args[2].
                    return UpdateTable(args);
                }
                else if (string.Compare(args[0], "-uc", true) == 0)
                {
                    // Chart updating uses the same argument layout as -ut: JSON in args[1], the
                    // output path in args[2], and the flat-OPC input in args[3].
                    return UpdateChart(args);
                }
            }
            catch (Exception exc)
            {
                logger.Fatal(exc);
                // The stack trace goes to standard output as well as the log, so a caller that
                // captures the console output can see it.
                Console.WriteLine(exc.StackTrace);
                return 100;
            }

            return 1;
        }

        /// <summary>
        /// Runs by hand against fixed paths. It opens a flat-OPC file, goes to the first chart's
        /// embedded workbook, and prints the second cell of each row in the first sheet unless that
        /// cell is a shared string. It then appends a row of two inline-string cells and writes the
        /// package out as flat OPC to a second fixed file.
        /// </summary>
        public static void Test()
        {
            byte[] byteArray = GetPackageStreamFromFile(@"c:\chart0.xml");
            using (MemoryStream mem = new MemoryStream())
            {
                mem.Write(byteArray, 0, byteArray.Length);
                using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(mem, true))
                {
                    Body body = wordDoc.MainDocumentPart.Document.Body;
                    var graphic = body.Descendants<Graphic>().First();
                    var chartReference = graphic.GraphicData.GetFirstChild<ChartReference>();
                    var chartPart = (ChartPart)wordDoc.MainDocumentPart.GetPartById(chartReference.Id);
                    var idString = chartPart.ChartSpace.GetFirstChild<ExternalData>().Id;
                    var part = (EmbeddedPackagePart)chartPart.GetPartById(idString);

                    // The embedded workbook is opened read-write on the part's own stream, so
                    // edits to the SpreadsheetDocument change the bytes stored inside the Word
                    // package.
                    System.IO.Stream stream = part.GetStream(FileMode.Open, FileAccess.ReadWrite);
                    using (SpreadsheetDocument document = SpreadsheetDocument.Open(stream, true))
                    {
                        Sheet sheet = document.WorkbookPart.Workbook.Sheets.GetFirstChild<Sheet>();
                        var worksheetPart = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id);
                        var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
                        foreach (Row row in sheetData.Elements<Row>())
                        {
                            var c = row.Elements<Cell>().ElementAt(1);
                            if (c.DataType == null || c.DataType != CellValues.SharedString)
                            {
                                Console.WriteLine(c.CellValue.Text);
                            }
                        }

                        // The appended row and its cells have no r attributes, so they sit after
                        // the existing rows in element order only.
                        Row addRow = new Row();
                        {
                            var cell = new Cell();
                            cell.DataType = new EnumValue<CellValues>(CellValues.String);
                            cell.CellValue = new CellValue("哈哈");
                            addRow.Append(cell);

                            cell = new Cell();
                            cell.DataType = new EnumValue<CellValues>(CellValues.String);
                            cell.CellValue = new CellValue("134324");
                            addRow.Append(cell);
                            sheetData.Append(addRow);
                            worksheetPart.Worksheet.Save();
                        }
                    }

                    // The main document is saved before serialization so the package reflects the
                    // in-memory DOM when OpcToFlatOpc reads its parts.
                    wordDoc.MainDocumentPart.Document.Save();
                    File.WriteAllText(@"c:\chart2.xml", OpcToFlatOpc(wordDoc.Package).ToString());
                }
            }
        }

        /// <summary>
        /// Checks the runtime type of a boxed value against the eleven CLR numeric primitives.
        /// Null, bool, char, DateTime and strings that only look numeric, such as "42", all return
        /// false. UpdateChart uses this to decide between a Number cell and a shared-string cell.
        /// </summary>
        public static bool IsNumber(object value)
        {
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
        }

        /// <summary>
        /// An empty name leaves the loop unentered and returns 0. The arithmetic assumes uppercase
        /// A to Z, which UpdateChart's regex guarantees. "ABC" gives (1 * 26 + 2) * 26 + 3 = 731.
        /// </summary>
        public static int GetColumnIndex(string colName)
        {
            var sum = 0;

            for (int i = 0; i < colName.Length; i++)
            {
                // Folds a column name in base 26 with A = 1, so "A" gives 1 and "Z" gives 26.
                // "AA" gives 26 * 1 + 1 = 27.
                sum = 26 * sum + char.ConvertToUtf32(colName, i) - char.ConvertToUtf32("A", 0) + 1;
            }

            return sum;
        }

        /// <summary>
        /// Reads both input files, then writes the updated flat XML to args[2]. Exceptions are not
        /// caught here, so they reach Run's handler and give exit code 100.
        /// </summary>
        public int UpdateChart(string[] args)
        {
            var json = File.ReadAllText(args[1]);
            var tbs = JsonConvert.DeserializeObject<Table[]>(json);
            var updateObjectXml = File.ReadAllText(args[3]);
            File.WriteAllText(args[2], UpdateChart(tbs, updateObjectXml));
            return 0;
        }

        /// <summary>
        /// Refreshes the first chart in the document from tbs[0]. Every number and string reference
        /// in the chart gets its cached points rebuilt from the table cells that its formula
        /// addresses. The first sheet of the embedded workbook is then overwritten with the same
        /// table, so the cached values and the workbook agree. The whole package is returned as
        /// flat-OPC XML.
        /// </summary>
        public string UpdateChart(Table[] tbs, string updateObjectXml)
        {
            // The bytes are written into a new expandable MemoryStream rather than wrapped
            // directly, because the package is opened for editing and its parts can grow as they
            // are rewritten.
            byte[] byteArray = GetPackageStream(updateObjectXml);
            using (MemoryStream mem = new MemoryStream())
            {
                mem.Write(byteArray, 0, byteArray.Length);
                using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(mem, true))
                {
                    Body body = wordDoc.MainDocumentPart.Document.Body;
                    // Only the first Graphic in the body is used. A body with no Graphic makes
                    // First throw, and the exception ends up as Run's exit code 100.
                    var graphic = body.Descendants<Graphic>().First();
                    var chartReference = graphic.GraphicData.GetFirstChild<ChartReference>();
                    var chartPart = (ChartPart)wordDoc.MainDocumentPart.GetPartById(chartReference.Id);
                    var tb = tbs[0];

                    // The references are copied into a list before the loop, so the cache edits
                    // inside the loop do not run against a live Descendants enumeration of the
                    // same tree.
                    List<NumberReference> numberReferences = new List<NumberReference>(chartPart.ChartSpace.Descendants<NumberReference>());
                    // this expression represents the pattern, $A$6:$A$10
                    Regex parsingExpr = new Regex(@"\$([A-Z]*)\$([0-9]*)(?::\$([A-Z]*)\$([0-9]*))?");
                    // Group 1 is the start column, group 2 the start row, group 3 the end column
                    // and group 4 the end row. Group 3 is not read, so a sheet prefix is ignored
                    // and only the start column counts. For example, "Sheet1!$B$2:$B$5" gives
                    // column 2 with rows 2 to 5.
                    foreach (NumberReference numberReference in numberReferences)
                    {
                        MatchCollection matches = parsingExpr.Matches(numberReference.Formula.Text);
                        // Only the first match of the formula is read. The column letters go
                        // through GetColumnIndex, and the row numbers are used directly as 1-based
                        // row indexes into tb.
                        int _nReferenceColIndex = GetColumnIndex(matches[0].Groups[1].Value);
                        int _nReferenceFromRow = int.Parse(matches[0].Groups[2].Value);
                        // A single-cell reference such as $B$3 has no ":" part, so group 4 fails
                        // and the range is just that one row.
                        int _nReferenceToRow = _nReferenceFromRow;
                        if (matches[0].Groups[4].Success)
                        {
                            _nReferenceToRow = int.Parse(matches[0].Groups[4].Value);
                        }
                        // A reference to a column beyond the table's width leaves its cached
                        // points as they are. Only references that fall inside the table are
                        // cleared and refilled.
                        if (_nReferenceColIndex <= tb.ColCount)
                        {
                            NumberingCache numberingCache = numberReference.GetFirstChild<NumberingCache>();
                            numberingCache.RemoveAllChildren<NumericPoint>();

                            // Rows past tb.RowCount get no point. The cache then holds fewer
                            // points than the formula range covers, and the indexes that remain
                            // stay contiguous from 0.
                            for (int i = _nReferenceFromRow; i <= _nReferenceToRow; i++)
                            {
                                if (i <= tb.RowCount)
                                {
                                    // The sheet row number is used as the table row number, and
                                    // the column index as the table column. The chart formulas are
                                    // therefore read as if the table begins at cell A1, which is
                                    // the same placement the workbook rewrite below uses.
                                    var cell = tb.Cell(i, _nReferenceColIndex) ;
                                    // The point index is relative to the start of the range. For
                                    // $B$6:$B$10, row 6 gets index 0 and row 10 gets index 4.
                                    NumericPoint numericPoint = new NumericPoint() { Index = (uint)(i - _nReferenceFromRow) };
                                    NumericValue numericValue = new NumericValue();
                                    numericPoint.Append(numericValue);
                                    numberingCache.Append(numericPoint);
                                    // Raw values are written with ToString, so their culture
                                    // formatting ends up in the cache text. A cell with no value
                                    // falls back to its display text.
                                    if(cell.Value != null)
                                        numericValue.Text = cell.Value.ToString();
                                    else
                                        numericValue.Text = cell.Text;
                                }
                            }
                        }             
                    }

                    // Category labels and series names in string references get the same treatment
                    // as numbers: the column and row span come from the formula, and the
                    // StringCache is cleared and refilled from tb.
                    List<StringReference> stringReferences = new List<StringReference>(chartPart.ChartSpace.Descendants<StringReference>());
                    foreach (StringReference stringReference in stringReferences)
                    {
                        MatchCollection matches = parsingExpr.Matches(stringReference.Formula.Text);
                        int _nReferenceColIndex = GetColumnIndex(matches[0].Groups[1].Value);
                        int _nReferenceFromRow = int.Parse(matches[0].Groups[2].Value);
                        int _nReferenceToRow = _nReferenceFromRow;
                        if (matches[0].Groups[4].Success)
                        {
                            _nReferenceToRow = int.Parse(matches[0].Groups[4].Value);
                        }
                        if (_nReferenceColIndex <= tb.ColCount)
                        {
                            // The StringCache is emptied only when the referenced column lies
                            // inside the table. As with numbers, a column past tb.ColCount keeps
                            // its old cached text.
                            var stringCache = stringReference.GetFirstChild<StringCache>();
                            stringCache.RemoveAllChildren<StringPoint>();

                            for (int i = _nReferenceFromRow; i <= _nReferenceToRow; i++)
                            {
                                if (i <= tb.RowCount)
                                {
                                    var cell = tb.Cell(i, _nReferenceColIndex);
                                    StringPoint stringPoint = new StringPoint() { Index = (uint)(i - _nReferenceFromRow) };
                                    // The string point's value element is a NumericValue, which is
                                    // the same c:v element that string caches use in the chart
                                    // schema.
                                    NumericValue numericValue = new NumericValue();
                                    stringPoint.Append(numericValue);
                                    stringCache.Append(stringPoint);

                                    // The same rule as for numeric points applies: a raw value
                                    // goes in through ToString, and a missing value falls back to
                                    // the cell's display text.
                                    if (cell.Value != null)
                                        numericValue.Text = cell.Value.ToString();
                                    else
                                        numericValue.Text = cell.Text;
                                }
                            }
                        }
                    }

                    // Saving writes the rebuilt chart XML back into the chart part before the
                    // embedded workbook is opened for editing.
                    chartPart.ChartSpace.Save();

                    // Only the first chart's embedded workbook is rewritten. This happens after
                    // the caches are saved, so both views come from the same tb.
                    var idString = chartPart.ChartSpace.GetFirstChild<ExternalData>().Id;
                    // The ExternalData id is a relationship id on the chart part. It resolves to
                    // the embedded package part that holds the chart's source workbook.
                    var part = (EmbeddedPackagePart)chartPart.GetPartById(idString);

                    // The workbook is opened for editing directly on the part's stream, so the
                    // changes below are written into the embedded package inside the Word
                    // document.
                    using (var document = SpreadsheetDocument.Open(part.GetStream(), true))
                    {
                        // Only the first sheet in the workbook's sheet list is rewritten. Any
                        // other sheets are left as they are.
                        Sheet sheet = document.WorkbookPart.Workbook.Sheets.GetFirstChild<Sheet>();
                        SharedStringTablePart sharedStringPart;
                        // The shared string table is emptied here, before any cell is written.
                        // Every text cell on the sheet is re-pointed below: those in the table's
                        // extent at their new text, those beyond it at their old strings.
                        if (document.WorkbookPart.GetPartsOfType<SharedStringTablePart>().Count() > 0)
                        {
                            // An existing shared string part is reused. Otherwise a new part is
                            // added, and it has no SharedStringTable until InsertSharedStringItem
                            // creates one.
                            sharedStringPart = document.WorkbookPart.GetPartsOfType<SharedStringTablePart>().First();
                        }
                        else
                        {
                            sharedStringPart = document.WorkbookPart.AddNewPart<SharedStringTablePart>();
                        }

                        // Keeps the old strings in their old index order, so that cells outside
                        // the table can be mapped from an old index to the index of the same text
                        // in the rebuilt table.
                        var oldStrings = new List<string>();
                        if (sharedStringPart.SharedStringTable != null)
                        {
                            // InnerText flattens rich-text runs to plain text. A rich string
                            // therefore returns as a plain Text item when it is re-inserted later.
                            oldStrings.AddRange(sharedStringPart.SharedStringTable.Elements<SharedStringItem>().Select(s => s.InnerText));
                            sharedStringPart.SharedStringTable.RemoveAllChildren<SharedStringItem>();
                        }

                        var worksheetPart = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id);
                        var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                        // Rows and cells are matched by position, not by their r attributes. Row i
                        // of tb goes to the i-th row element, and column j goes to the j-th cell
                        // element in that row.
                        var rows = new List<Row>(sheetData.Elements<Row>());

                        // Rows past the existing row elements are appended. Rows beyond
                        // tb.RowCount are not touched by this loop, and the remapping pass below
                        // handles them.
                        for (int i = 1; i <= tb.RowCount; i++)
                        {
                            Row row = null;
                            if (i - 1 < rows.Count)
                            {
                                row = rows[i - 1];
                            }
                            else
                            {
                                // New rows and cells are created without references (r
                                // attributes), so their position depends on the order of the
                                // elements alone.
                                row = new Row();
                                sheetData.Append(row);
                            }

                            // The cell list is taken before any cells are appended, so a cell
                            // added in this row is never matched by position later in the same
                            // row.
                            var cells = new List<Cell>(row.Elements<Cell>());

                            for (int j = 1; j <= tb.ColCount; j++)
                            {
                                Cell theCell = null;
                                if ((j - 1) < cells.Count)
                                {
                                    theCell = cells[j - 1];
                                }
                                else
                                {
                                    theCell = new Cell();
                                    row.Append(theCell);
                                }

                                // Each table cell lands in exactly one of three outcomes: a
                                // numeric CLR value becomes a Number cell, any other non-null
                                // value becomes a shared string of its ToString text, and a null
                                // value becomes a shared string of the cell's display Text.
                                var c = tb.Cell(i, j);
                                if (c.Value != null)
                                {
                                    // Only CLR numeric types are stored as numbers.
                                    // Numeric-looking strings become shared strings.
                                    if (IsNumber(c.Value))
                                    {
                                        theCell.DataType = new EnumValue<CellValues>(CellValues.Number);
                                        theCell.CellValue = new CellValue(tb.Cell(i, j).Value.ToString());
                                    }
                                    else
                                    {
                                        theCell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                                        // InsertSharedStringItem returns the zero-based index that
                                        // the cell stores as its value. Equal texts share one
                                        // index, so two cells reading "North" point at the same
                                        // item.
                                        theCell.CellValue = new CellValue(InsertSharedStringItem(c.Value.ToString(), sharedStringPart).ToString());
                                    }
                                }
                                else
                                {
                                    theCell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                                    // A null value always becomes a shared string, even when its
                                    // display text is numeric. Such a cell is stored as text, not
                                    // as a number.
                                    theCell.CellValue = new CellValue(InsertSharedStringItem(c.Text, sharedStringPart).ToString());
                                }
                            }
                        }

                        // Visits every original cell outside the table's extent: whole rows after
                        // tb.RowCount, plus cells after tb.ColCount in the rows the table covered.
                        // Rows and cells added above are not in rows or are skipped, so only cells
                        // that still hold old indexes are visited. For example, a cell that held
                        // old index 2 with text "Total" gets the index of "Total" in the new
                        // table.
                        foreach (Cell old in rows.Skip(tb.RowCount).SelectMany(r => r.Elements<Cell>()).Concat(rows.Take(tb.RowCount).SelectMany(r => r.Elements<Cell>().Skip(tb.ColCount))))
                        {
                            // Number, boolean and inline-string cells carry their own value and
                            // need no remapping. A shared-string cell with no CellValue is
                            // skipped.
                            if (old.DataType != null && old.DataType == CellValues.SharedString && old.CellValue != null)
                                old.CellValue = new CellValue(InsertSharedStringItem(oldStrings[int.Parse(old.CellValue.Text)], sharedStringPart).ToString());
                        }

                        // The worksheet XML is saved before the SpreadsheetDocument is disposed,
                        // so the embedded part holds the updated rows.
                        worksheetPart.Worksheet.Save();
                    }

                    wordDoc.MainDocumentPart.Document.Save();
                    // Serializes the whole edited package, including the chart part and the
                    // embedded workbook part, back to flat-OPC text.
                    return OpcToFlatOpc(wordDoc.Package).ToString();

                }
            }
        }

        /// <summary>
        /// Returns the zero-based index of text in the shared string table, appending it if it is
        /// not there. Matches use ordinal InnerText equality, so a repeated value reuses its first
        /// index. The table is saved after each append.
        /// </summary>
        static int InsertSharedStringItem(string text, SharedStringTablePart shareStringPart)
        {
            // A newly added SharedStringTablePart has no table element yet, so the first insert
            // creates it.
            if (shareStringPart.SharedStringTable == null)
            {
                shareStringPart.SharedStringTable = new SharedStringTable();
            }

            // After a scan with no match, i equals the number of existing items, which is the
            // index the appended item takes. With 3 items and no match, the text is appended and 3
            // is returned.
            int i = 0;
            foreach (SharedStringItem item in shareStringPart.SharedStringTable.Elements<SharedStringItem>())
            {
                if (item.InnerText == text)
                {
                    return i;
                }

                i++;
            }

            shareStringPart.SharedStringTable.AppendChild(new SharedStringItem(new DocumentFormat.OpenXml.Spreadsheet.Text(text)));
            shareStringPart.SharedStringTable.Save();
            return i;
        }


        /// <summary>
        /// Reads the whole file as text and hands it to GetPackageStream. It is used only by Test.
        /// </summary>
        public static byte[] GetPackageStreamFromFile(string wordOpenXMLFile)
        {
            return GetPackageStream(File.ReadAllText(wordOpenXMLFile));
        }

        /// <summary>
        /// Rebuilds a binary OPC package from flat XML (pkg:package). All content parts are created
        /// first, because relationships need their source parts to exist already.
        /// </summary>
        public static byte[] GetPackageStream(string xml)
        {
            // The pkg namespace marks the part wrappers and their attributes. The rel namespace
            // marks Relationship elements inside the .rels parts.
            var doc = XDocument.Parse(xml);
            XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            XNamespace rel = "http://schemas.openxmlformats.org/package/2006/relationships";
            Package package = null;
            byte[] ret = null;
            using (MemoryStream mem = new MemoryStream())
            {
                // FileMode.Create makes a new, empty package on the memory stream, and every part
                // and relationship below is added to it.
                using (package = pkg::Package.Open(mem, FileMode.Create))
                {
                    // Relationship parts are skipped in this pass. System.IO.Packaging creates and
                    // manages them itself through CreateRelationship.
                    foreach (var xmlPart in doc.Root.Elements().Where(p => (string)p.Attribute(pkg + "contentType") != "application/vnd.openxmlformats-package.relationships+xml"))
                    {
                        string name = (string)xmlPart.Attribute(pkg + "name");
                        // A part element with no contentType attribute yields null here, and the
                        // EndsWith check below then throws.
                        string contentType = (string)xmlPart.Attribute(pkg + "contentType");
                        // A content type ending in "xml" means the part is stored as inline XML
                        // under pkg:xmlData. Any other content type means base64 text under
                        // pkg:binaryData.
                        if (contentType.EndsWith("xml"))
                        {
                            var dataPartUri = new Uri(name, UriKind.Relative);
                            // The input's pkg:compression attribute is not read. Both branches
                            // store each part with Normal compression.
                            PackagePart part = package.CreatePart(dataPartUri, contentType, CompressionOption.Normal);
                            using (var stream = part.GetStream(FileMode.Create))
                            using (XmlWriter writer = XmlWriter.Create(stream))
                                xmlPart.Element(pkg + "xmlData").Elements().First().WriteTo(writer);
                        }
                        else
                        {
                            var dataPartUri = new Uri(name, UriKind.Relative);
                            PackagePart part = package.CreatePart(dataPartUri, contentType, CompressionOption.Normal);
                            using (var stream = part.GetStream(FileMode.Create))
                            using (BinaryWriter writer = new BinaryWriter(stream))
                            {
                                // Casting the element to string concatenates all of its text
                                // content, including the line breaks between base64 lines.
                                var base64StringInChunks = (string)xmlPart.Element(pkg + "binaryData");
                                // The base64 text is wrapped in lines (GetContentsAsXml uses 76
                                // characters). CR and LF are stripped before decoding.
                                var base64String = base64StringInChunks.Where(c => c != '\r' && c != '\n').ToArray();
                                // The decoded bytes are written unchanged as the part content.
                                // This is how images, embedded workbooks and other binary parts
                                // travel through the flat form.
                                var bytes = System.Convert.FromBase64CharArray(base64String, 0, base64String.Length);
                                writer.Write(bytes);
                            }
                        }
                    }
                    //relationship target
                    foreach (var relationshipPart in doc.Root.Elements())
                    {
                        string name = (string)relationshipPart.Attribute(pkg + "name");
                        string contentType = (string)relationshipPart.Attribute(pkg + "contentType");
                        if (contentType == "application/vnd.openxmlformats-package.relationships+xml")
                        {
                            // /_rels/.rels holds the package-level relationships. Every other
                            // .rels part belongs to a source part.
                            if (name == "/_rels/.rels")
                            {
                                // Each Relationship keeps its original Id. This matters because
                                // document XML, such as r:id on a chart reference, refers to
                                // targets by these ids.
                                foreach (var xmlRelationship in relationshipPart.Descendants(rel + "Relationship"))
                                {
                                    string id = (string)xmlRelationship.Attribute("Id");
                                    string type = (string)xmlRelationship.Attribute("Type");
                                    string target = (string)xmlRelationship.Attribute("Target");
                                    // A missing TargetMode attribute gives null, which falls to
                                    // the Internal branch. Internal is also the default in the
                                    // relationships schema.
                                    string targetMode = (string)xmlRelationship.Attribute("TargetMode");
                                    // External targets must be absolute URIs. Internal targets are
                                    // taken as relative to the source part.
                                    if (targetMode == "External")
                                        package.CreateRelationship(new Uri(target, UriKind.Absolute), TargetMode.External, type, id);
                                    else
                                        package.CreateRelationship(new Uri(target, UriKind.Relative), TargetMode.Internal, type, id);
                                }
                            }
                            else
                            {
                                // The source part name comes from the .rels path.
                                // "/word/_rels/document.xml.rels" gives the folder "/word" plus
                                // "/document.xml", which is "/word/document.xml".
                                var parts = name.Substring(0, name.IndexOf("/_rels"));
                                // The file name keeps its leading '/', so joining it to the folder
                                // needs no extra separator.
                                var fileName = name.Substring(name.LastIndexOf('/'));
                                var sourcePart = fileName.Substring(0, fileName.IndexOf(".rels"));
                                // GetPart throws if the named source part was not created in the
                                // first pass, for example when a .rels part describes a part that
                                // is missing from the flat XML.
                                var relSource = package.GetPart(new Uri(parts + sourcePart, UriKind.Relative));

                                foreach (var xmlRelationship in relationshipPart.Descendants(rel + "Relationship"))
                                {
                                    string id = (string)xmlRelationship.Attribute("Id");
                                    string type = (string)xmlRelationship.Attribute("Type");
                                    string target = (string)xmlRelationship.Attribute("Target");
                                    string targetMode = (string)xmlRelationship.Attribute("TargetMode");
                                    if (targetMode == "External")
                                        relSource.CreateRelationship(new Uri(target, UriKind.Absolute), TargetMode.External, type, id);
                                    else
                                        relSource.CreateRelationship(new Uri(target, UriKind.Relative), TargetMode.Internal, type, id);
                                }
                            }
                        }
                    }
                    package.Flush();
                }
                // The stream is rewound and copied out in full. A MemoryStream returns every
                // requested byte in a single Read, so one call is enough.
                mem.Position = 0;
                ret = new byte[mem.Length];
                mem.Read(ret, 0, ret.Length);
            }
            return ret;
        }


        /// <summary>
        /// Same argument layout as the chart command: JSON from args[1], flat-OPC input from
        /// args[3], and output to args[2]. Exceptions reach Run.
        /// </summary>
        public int UpdateTable(string[] args)
        {
            var json = File.ReadAllText(args[1]);
            var tbs = JsonConvert.DeserializeObject<Table[]>(json);
            var updateObjectXml = File.ReadAllText(args[3]);
            File.WriteAllText(args[2], UpdateTable(tbs, updateObjectXml));
            return 0;
        }


        /// <summary>
        /// Rewrites the first table of a flat-OPC document so that it matches tbs[0]. It first
        /// trims trailing empty paragraphs, then widens or narrows the grid and each row to the
        /// table's column count. It overwrites the text of existing rows cell by cell, appends any
        /// rows the template lacks, and removes rows the table does not cover. The edited package
        /// is returned as flat-OPC XML.
        /// </summary>
        public string UpdateTable(Table[] tbs, string updateObjectXml)
        {
            byte[] byteArray = GetPackageStream(updateObjectXml);

            using (MemoryStream mem = new MemoryStream())
            {
                mem.Write(byteArray, 0, byteArray.Length);
                using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(mem, true))
                {
                    Body body = wordDoc.MainDocumentPart.Document.Body;
                    //find last paragraph , remove empty paragraph
                    Paragraph paragraph = body.Elements<Paragraph>().LastOrDefault();
                    // Trailing paragraphs with no text are removed repeatedly until a paragraph
                    // with text, or no paragraph, is left at the end of the body.
                    while (paragraph != null && paragraph.InnerText == string.Empty)
                    {
                        paragraph.Remove();
                        paragraph = body.Elements<Paragraph>().LastOrDefault();
                    };

                    // Only the first table in the body, including nested tables, is updated, and
                    // only with the first element of tbs.
                    var table = body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Table>().First();
                    // The original rows are captured once. Rows appended later are not in this
                    // list, so the header cloning, the column trimming and the final row removal
                    // only ever touch template rows.
                    var rows = new List<TableRow>(table.Elements<TableRow>());

                    Table tb = tbs[0];

                    // The column count comes from the gridCol elements in the tblGrid, not from
                    // the cells of any row.
                    int nCol = table.GetFirstChild<TableGrid>().Elements<GridColumn>().Count();

                    if (nCol != tb.ColCount)
                    {
                        TableGrid grid = table.GetFirstChild<TableGrid>();
                        //add col
                        if (nCol < tb.ColCount)
                        {
                            // Each added grid column adds exactly one cell to every template row,
                            // so every row grows by tb.ColCount - nCol cells.
                            for (; nCol < tb.ColCount; nCol++)
                            {
                                grid.Append(new GridColumn());
                                //add cell for each row
                                for (int i = 0; i < rows.Count; i++)
                                {
                                    // Header rows get a deep clone of their last cell, so shading
                                    // and formatting carry over. Body rows get a new empty cell
                                    // instead.
                                    if (i < tb.HeadRowCount)
                                    {
                                        TableCell cell = rows[i].Elements<TableCell>().Last();
                                        rows[i].Append((TableCell)cell.CloneNode(true));
                                    }
                                    else
                                    {
                                        // Body rows get a plain empty cell from
                                        // TableUtil.CreateCell. Its text is overwritten in the row
                                        // update below if the row falls inside the table.
                                        rows[i].Append(TableUtil.CreateCell(string.Empty));

                                    }
                                }
                            }
                        }
                        else //remove col
                        {
                            // This loop only runs when nCol > tb.ColCount, so it removes at least
                            // one column and stops at exactly ColCount.
                            do
                            {
                                // Grid columns are removed from the end, one per pass, until the
                                // grid holds tb.ColCount columns.
                                GridColumn c = grid.Elements<GridColumn>().LastOrDefault();
                                c.Remove();
                                nCol--;

                            } while (nCol != tb.ColCount);

                            // Each row keeps cells from the left until their total grid span
                            // reaches the new width. A row that is narrower than nCol keeps all of
                            // its cells.
                            foreach (var row in rows)
                            {
                                List<TableCell> cells = row.Elements<TableCell>().ToList();
                                int cols = 0;

                                for (int i = 0; i < cells.Count; i++)
                                {
                                    GridSpan span = cells[i].Descendants<GridSpan>().FirstOrDefault();
                                    if (span != null)
                                    {
                                        cols += (int)span.Val;
                                    }
                                    else
                                    {
                                        ++cols;
                                    }

                                    // Once the spanned width reaches nCol, every following cell in
                                    // the row is removed. If the last kept cell has a span, that
                                    // span is reduced by the overshoot. For a span of 3 that
                                    // reaches cols = 5 with nCol = 4, the span becomes 2.
                                    if (cols >= nCol)
                                    {
                                        // Moves past the cell that reached the width, so that cell
                                        // is kept and only the cells after it are removed.
                                        ++i;
                                        for (; i < cells.Count; i++)
                                        {
                                            cells[i].Remove();
                                        }

                                        if (span == null)
                                        {
                                            break;
                                        }

                                        span.Val = (int)span.Val - (cols - nCol);

                                        break;
                                    }
                                }
                            }
                        }
                    }


                    //update rows
                    for (int i = 1; i <= tb.RowCount; i++)
                    {
                        // Template rows are reused by position for table rows 1 to min(RowCount,
                        // rows.Count). Later table rows are built from scratch in the else branch.
                        if ((i - 1) < rows.Count)
                        {
                            var row = rows[i - 1];
                            // nCellId is the 1-based grid column of the current cell, so a
                            // gridSpan advances it by the span width. Cells that continue a
                            // vertical merge keep their text and are not overwritten.
                            int nCellId = 1;
                            foreach (var cell in row.Elements<TableCell>())
                            {
                                TableCellProperties pro = cell.GetFirstChild<TableCellProperties>();
                                if (pro != null)
                                {
                                    VerticalMerge verticalMerge = pro.GetFirstChild<VerticalMerge>();
                                    // A vMerge with no val means continue in WordprocessingML, so
                                    // only an absent element or an explicit restart gets written.
                                    if (verticalMerge == null || verticalMerge.Val != null && verticalMerge.Val == MergedCellValues.Restart)
                                    {
                                        // Text comes from GetDisplayValue at the cell's grid
                                        // column. A cell that starts or lies outside a vertical
                                        // merge is written, so a merged block shows the text of
                                        // its first row only.
                                        TableUtil.SetCellText(cell, tb[i, nCellId].GetDisplayValue());
                                    }

                                    // A spanned cell moves nCellId past every grid column it
                                    // covers. With a span of 2 at column 3, the next cell reads
                                    // table column 5.
                                    GridSpan span = pro.GetFirstChild<GridSpan>();
                                    if (span != null)
                                        nCellId += (int)span.Val;
                                    else
                                        nCellId++;
                                }
                                else
                                {
                                    // A cell with no tcPr has no merge or span, so it is always
                                    // written and counts as one column.
                                    TableUtil.SetCellText(cell, tb[i, nCellId].GetDisplayValue());
                                    nCellId++;
                                }
                            }
                        }
                        else
                        {
                            var row = new TableRow();
                            table.Append(row);

                            // Rows appended beyond the template follow the same rules as
                            // GenerateTable_: header shading, vMerge, and gridSpan skipping
                            // columns. This branch uses celldata.Text rather than GetDisplayValue.
                            for (int j = 1; j <= nCol; j++)
                            {
                                TableCell cell = null;
                                var celldata = tb[i, j];
                                // i is one-based here, so i <= HeadRowCount marks the same first
                                // HeadRowCount rows as in the column-widening step above.
                                if (i <= tb.HeadRowCount)
                                {
                                    cell = TableUtil.CreateCellCenter(celldata.VerticalMerge != VMerge.Continue ? celldata.Text : string.Empty, true);
                                    // Appended header cells get the same clear pattern and fill as
                                    // the headers that GenerateTable_ builds.
                                    Shading shading1 = new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "B3B3B3" };
                                    cell.GetFirstChild<TableCellProperties>().Shading = shading1;
                                }
                                else
                                {
                                    // Unlike GenerateTable_, appended body cells get no borders
                                    // from CellStyle and no pictures. They carry centered text
                                    // only.
                                    cell = TableUtil.CreateCellCenter(celldata.Text, false);
                                }

                                // Any VerticalMerge value other than Start and Continue leaves the
                                // new cell without a vMerge element.
                                switch (celldata.VerticalMerge)
                                {
                                    case VMerge.Start:
                                        VerticalMerge verticalMerge1 = new VerticalMerge() { Val = MergedCellValues.Restart };
                                        cell.GetFirstChild<TableCellProperties>().VerticalMerge = verticalMerge1;
                                        break;
                                    case VMerge.Continue:
                                        VerticalMerge verticalMerge2 = new VerticalMerge() { Val = MergedCellValues.Continue };
                                        cell.GetFirstChild<TableCellProperties>().VerticalMerge = verticalMerge2;
                                        break;
                                }

                                if (celldata.ColTo > celldata.ColFrom)
                                {

                                    var span = new GridSpan() { Val = celldata.ColTo - celldata.ColFrom + 1 };
                                    cell.GetFirstChild<TableCellProperties>().GridSpan = span;
                                    // Jumping j to ColTo makes the loop skip the columns the span
                                    // covers. For ColFrom 1 and ColTo 3, the span is 3 and the
                                    // next j is 4.
                                    j = celldata.ColTo;
                                }

                                row.Append(cell);
                            }
                        }
                    }

                    //remove extra rows
                    for (int i = tb.RowCount; i < rows.Count; i++)
                    {
                        // Removes the template rows past the table's row count. With 10 template
                        // rows and RowCount 6, list indexes 6 to 9, which are rows 7 to 10, are
                        // removed.
                        rows[i].Remove();
                    }

                    // The main document part is saved so that the serialized package contains the
                    // edited table XML.
                    wordDoc.MainDocumentPart.Document.Save();
                    return OpcToFlatOpc(wordDoc.Package).ToString();

                }
            }
        }

        /// <summary>
        /// Reads the JSON Table array from args[1] and writes the generated document as flat OPC to
        /// args[2]. There is no input document in this mode.
        /// </summary>
        public int GenerateTable(string[] args)
        {
            var json = File.ReadAllText(args[1]);
            var tbs = JsonConvert.DeserializeObject<Table[]>(json);
            File.WriteAllText(args[2], GenerateTable_(tbs));
            return 0;
        }

        /// <summary>
        /// A static entry point for callers that have no OpenXmlTool instance. It builds one and
        /// delegates to GenerateTable_.
        /// </summary>
        public static string GenerateTable(Table[] tbs)
        {
            return new OpenXmlTool().GenerateTable_(tbs);
        }

        /// <summary>
        /// Appends one border element of type T to the cell's border collection and maps NPOI's
        /// BorderStyle to a Word border value. Styles other than None, Thin and Thick still append
        /// the element but leave its Val unset.
        /// </summary>
        static void SetBorder<T>(BorderStyle v, DocumentFormat.OpenXml.Wordprocessing.TableCellBorders tableCellBorders1) where T : DocumentFormat.OpenXml.Wordprocessing.BorderType, new()
        {
            T inner = new T();
            tableCellBorders1.Append(inner);
            switch (v)
            {
                case BorderStyle.None:
                    inner.Val = BorderValues.None;
                    break;
                case BorderStyle.Thin:
                    inner.Val = BorderValues.Single;
                    break;
                case BorderStyle.Thick:
                    inner.Val = BorderValues.Thick;
                    break;
            }
        }

        /// <summary>
        /// Builds one Word table for each element of tbs inside a copy of the embedded empty
        /// document, then returns the whole document as flat OPC. Header rows are centered and
        /// shaded. Body cells take borders and fill colour from an NPOI cell style when one is
        /// present, and pictures are added as image paragraphs. Vertical and horizontal merges
        /// become vMerge and gridSpan.
        /// </summary>
        public string GenerateTable_(Table[] tbs)
        {
            // The embedded empty document is copied to a temporary file, because the reopen for
            // reading below goes through the file path.
            var stream = typeof(OpenXmlTool).Assembly.GetManifestResourceStream("PelraVio.OpenXml.Empty.docx");

            string path = Path.GetTempFileName();
            // ChangeExtension gives a .docx path beside the generated temp name. The file at that
            // new path is the one the stream creates, reopens and finally deletes.
            path = Path.ChangeExtension(path, ".docx");
            var fs = new FileStream(path, FileMode.OpenOrCreate);
            stream.CopyTo(fs);

            try
            {
                using (var wordDoc = WordprocessingDocument.Open(fs, true))
                {
                    Body body = wordDoc.MainDocumentPart.Document.Body;

                    // iTable is the body index for the next table, and it counts up from 0 as each
                    // table is inserted.
                    int iTable = 0;
                    foreach (Table tb in tbs)
                    {

                        var table = new DocumentFormat.OpenXml.Wordprocessing.Table();

                        // Properties and grid are appended before any row, because
                        // WordprocessingML expects tblPr and tblGrid ahead of the tr elements.
                        table.AppendChild(GenerateTableProperties());

                        // Tables are limited to 63 columns and 32767 rows. The column limit is
                        // written back into tb itself.
                        if (tb.ColCount > 63)
                        {
                            tb.ColCount = 63;
                        }
                        // The grid gets one width-less column per table column, after the
                        // 63-column cap has been applied.
                        table.AppendChild(GenerateTableGrid(tb.ColCount));


                        for (int i = 1; i <= tb.RowCount && i <= 32767; i++)
                        {
                            var row = new TableRow();
                            table.Append(row);

                            for (int j = 1; j <= tb.ColCount; j++)
                            {
                                TableCell cell = null;
                                // The indexer returns the cell data for row i and grid column j.
                                // For a span, the data at ColFrom describes the whole merged cell.
                                var celldata = tb[i, j];
                                if (i <= tb.HeadRowCount)
                                {
                                    string displayValue;
                                    // A header cell that continues a vertical merge shows no text,
                                    // so the value appears only in the first cell of the merged
                                    // block.
                                    if (celldata.VerticalMerge == VMerge.Continue)
                                    {
                                        displayValue = string.Empty;
                                    }
                                    else
                                    {
                                        displayValue = celldata.GetDisplayValue();
                                    }
                                    cell = TableUtil.CreateCellCenter(displayValue, true);
                                    Shading shading1 = new Shading();
                                    shading1.Val = ShadingPatternValues.Clear;
                                    shading1.Color = "auto";
                                    shading1.Fill = "B3B3B3";
                                    cell.GetFirstChild<TableCellProperties>().Shading = shading1;
                                    if (celldata.HasPicture)
                                    {
                                        // A cell whose only content is a picture drops its empty
                                        // text paragraph, so the picture is not placed under a
                                        // blank line.
                                        if (celldata.GetDisplayValue() == string.Empty)
                                        {
                                            cell.RemoveAllChildren<Paragraph>();
                                        }
                                        // The image paragraph is built against the main document
                                        // part. This is needed because the picture data has to
                                        // become an image part of this document.
                                        cell.Append(new OpenXmlElement[] {
                                            TableUtil.CreateImageParagraph(wordDoc.MainDocumentPart, celldata.PictureData, celldata.PictureSize.Width, celldata.PictureSize.Height)
                                        });
                                    }
                                }
                                else
                                {
                                    // Body cells are centered without header styling. Borders and
                                    // fill come only from an NPOI ICellStyle when one is attached.
                                    cell = TableUtil.CreateCellCenter(celldata.GetDisplayValue(), false);
                                    if (celldata.CellStyle is ICellStyle)
                                    {
                                        var cellStyle = celldata.CellStyle as ICellStyle;

                                        var tcp = cell.GetFirstChild<TableCellProperties>();

                                        // A fresh borders element replaces whatever
                                        // CreateCellCenter put in the cell properties, so only the
                                        // four edges set below apply.
                                        var tableCellBorders1 = new TableCellBorders();
                                        tcp.TableCellBorders = tableCellBorders1;

                                        SetBorder<BottomBorder>(cellStyle.BorderBottom, tableCellBorders1);
                                        SetBorder<LeftBorder>(cellStyle.BorderLeft, tableCellBorders1);
                                        SetBorder<TopBorder>(cellStyle.BorderTop, tableCellBorders1);
                                        SetBorder<RightBorder>(cellStyle.BorderRight, tableCellBorders1);
                                        // Automatic fill is skipped so that cells with no fill get
                                        // no shading. An HSSF triplet gives the RGB hex directly,
                                        // for example 255,0,0 gives "FF0000".
                                        if (cellStyle.FillForegroundColorColor is NPOI.HSSF.Util.HSSFColor && cellStyle.FillForegroundColorColor != NPOI.HSSF.Util.HSSFColor.Automatic.GetInstance())
                                        {
                                            var color = cellStyle.FillForegroundColorColor as NPOI.HSSF.Util.HSSFColor;
                                            var colors = color.GetTriplet();
                                            string fillcolor = string.Format("{0:X2}{1:X2}{2:X2}", colors[0], colors[1], colors[2]);

                                            tcp.Shading = new Shading()
                                            {
                                                Val = ShadingPatternValues.Clear,
                                                Color = "auto",
                                                Fill = fillcolor
                                            };
                                        }
                                        // XSSF colours have no Automatic check here, so any XSSF
                                        // fill foreground colour becomes shading.
                                        if (cellStyle.FillForegroundColorColor is NPOI.XSSF.UserModel.XSSFColor)
                                        {
                                            var color = cellStyle.FillForegroundColorColor as NPOI.XSSF.UserModel.XSSFColor;
                                            var colors = color.GetARgb();
                                            // GetARgb returns alpha first, so bytes 1 to 3 are the
                                            // RGB values.
                                            string fillcolor = string.Format("{0:X2}{1:X2}{2:X2}", colors[1], colors[2], colors[3]);

                                            tcp.Shading = new Shading()
                                            {
                                                Val = ShadingPatternValues.Clear,
                                                Color = "auto",
                                                Fill = fillcolor
                                            };
                                        }
                                    }
                                    if (celldata.HasPicture)
                                    {
                                        // Body cells follow the same picture rule as header cells:
                                        // an empty display value removes the text paragraph before
                                        // the image is appended.
                                        if (celldata.GetDisplayValue() == string.Empty)
                                        {
                                            cell.RemoveAllChildren<Paragraph>();
                                        }
                                        cell.Append(new OpenXmlElement[] {
                                            TableUtil.CreateImageParagraph(wordDoc.MainDocumentPart, celldata.PictureData, celldata.PictureSize.Width, celldata.PictureSize.Height)
                                        });
                                    }
                                }

                                // The merge markers are applied to header and body cells alike. A
                                // Start cell gets vMerge restart, and a Continue cell gets vMerge
                                // continue.
                                switch (celldata.VerticalMerge)
                                {
                                    case VMerge.Start:
                                        var verticalMerge1 = new VerticalMerge() { Val = MergedCellValues.Restart };
                                        cell.GetFirstChild<TableCellProperties>().VerticalMerge = verticalMerge1;
                                        break;
                                    case VMerge.Continue:
                                        var verticalMerge2 = new VerticalMerge() { Val = MergedCellValues.Continue };
                                        cell.GetFirstChild<TableCellProperties>().VerticalMerge = verticalMerge2;

                                        // A merged continuation cell copies the borders of the
                                        // cell at the same position in the row above, so the
                                        // merged block shows consistent edges. This is matched by
                                        // element index, not by grid column.
                                        var preRow = row.PreviousSibling<TableRow>();
                                        // The bounds check keeps the index inside the previous
                                        // row's children when that row has fewer elements than the
                                        // current column.
                                        if ((j - 1) < preRow.ChildElements.Count)
                                        {
                                            TableCell preCell = preRow.ChildElements[j - 1] as TableCell;
                                            CopyBorderStyle(preCell, cell);
                                        }

                                        break;
                                }

                                // ColTo > ColFrom means the cell spans more than one grid column.
                                // A single-column cell has ColTo equal to ColFrom and gets no
                                // span.
                                if (celldata.ColTo > celldata.ColFrom)
                                {

                                    var span = new GridSpan() { Val = celldata.ColTo - celldata.ColFrom + 1 };
                                    cell.GetFirstChild<TableCellProperties>().GridSpan = span;
                                    // A horizontally merged cell covers ColFrom through ColTo. j
                                    // jumps to ColTo so the loop's ++ continues after the span.
                                    // For ColFrom 2 and ColTo 4, the span is 3 and the next j is
                                    // 5.
                                    j = celldata.ColTo;
                                }

                                row.Append(cell);
                            }
                        }

                        // Tables are inserted at increasing body indexes, so they keep the order
                        // of tbs ahead of the template's existing content.
                        body.InsertAt(table, iTable++);
                    }
                }
                // The write stream has to be closed before the file is reopened read-only, so the
                // saved package is the one that gets read.
                fs.Close();
                // Opening by path read-only returns the package exactly as it was saved through
                // the now-closed stream.
                using (var wordDoc = WordprocessingDocument.Open(path, false))
                {
                    // The returned XML includes the tables together with any image parts that
                    // CreateImageParagraph added.
                    return OpcToFlatOpc(wordDoc.Package).ToString();
                }
            }
            finally
            {
                try
                {
                    // Failure to delete the temporary file is ignored, so a cleanup error cannot
                    // replace the result or hide an exception.
                    File.Delete(path);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Gives cell a new border collection made of deep copies of preCell's borders. When
        /// preCell has no border collection, cell keeps its own borders.
        /// </summary>
        private void CopyBorderStyle(TableCell preCell, TableCell cell)
        {
            TableCellProperties preTcpro = preCell.GetFirstChild<TableCellProperties>();
            TableCellBorders preBorders = preTcpro.GetFirstChild<TableCellBorders>();

            if (preBorders != null)
            {
                TableCellProperties curTcpro = cell.GetFirstChild<TableCellProperties>();
                var cb = new TableCellBorders();
                curTcpro.TableCellBorders = cb;
                foreach (var preBorder in preBorders)
                {
                    // Each border is deep-cloned, because an element that is already in the tree
                    // cannot be appended under a second parent, and the clones keep the two cells
                    // independent.
                    cb.Append(preBorder.CloneNode(true));
                }
            }
        }

        /// <summary>
        /// Builds table properties with automatic width, centered alignment, single borders of size
        /// 4 on every outer and inner edge, and all conditional-formatting look flags off. The size
        /// is in eighths of a point, so 4 is a half-point line.
        /// </summary>
        public TableProperties GenerateTableProperties()
        {
            TableProperties tableProperties1 = new TableProperties();
            TableWidth tableWidth1 = new TableWidth() { Width = "0", Type = TableWidthUnitValues.Auto };
            TableJustification tableJustification1 = new TableJustification() { Val = TableRowAlignmentValues.Center };

            TableBorders tableBorders1 = new TableBorders();
            TopBorder topBorder1 = new TopBorder() { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            LeftBorder leftBorder1 = new LeftBorder() { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            BottomBorder bottomBorder1 = new BottomBorder() { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            RightBorder rightBorder1 = new RightBorder() { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            InsideHorizontalBorder insideHorizontalBorder1 = new InsideHorizontalBorder() { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            InsideVerticalBorder insideVerticalBorder1 = new InsideVerticalBorder() { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)4U, Space = (UInt32Value)0U };

            tableBorders1.Append(topBorder1);
            tableBorders1.Append(leftBorder1);
            tableBorders1.Append(bottomBorder1);
            tableBorders1.Append(rightBorder1);
            tableBorders1.Append(insideHorizontalBorder1);
            tableBorders1.Append(insideVerticalBorder1);
            TableLook tableLook1 = new TableLook() { Val = "0000", FirstRow = false, LastRow = false, FirstColumn = false, LastColumn = false, NoHorizontalBand = false, NoVerticalBand = false };

            tableProperties1.Append(tableWidth1);
            tableProperties1.Append(tableJustification1);
            tableProperties1.Append(tableBorders1);
            tableProperties1.Append(tableLook1);
            return tableProperties1;
        }

        /// <summary>
        /// Creates nCol gridCol elements with no width, so column widths are left to the auto-width
        /// table layout. Zero or a negative count gives an empty grid.
        /// </summary>
        public TableGrid GenerateTableGrid(int nCol)
        {
            TableGrid tableGrid1 = new TableGrid();
            for (int iCol = 0; iCol < nCol; iCol++)
            {
                GridColumn gridColumn1 = new GridColumn();
                tableGrid1.Append(gridColumn1);
            }

            return tableGrid1;
        }

        /// <summary>
        /// Serializes a package to flat OPC XML. This is the inverse of GetPackageStream, and it
        /// emits the package's relationship parts as ordinary XML parts.
        /// </summary>
        public static XDocument OpcToFlatOpc(pkg::Package package)
        {
            XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            XDeclaration decl = new XDeclaration("1.0", "UTF-8", "yes");
            // The mso-application processing instruction with the Word.Document progid marks the
            // flat XML as a Word document. Each package part becomes one pkg:part child, in the
            // order GetParts returns them.
            XDocument newDoc = new XDocument(
                decl,
                new XProcessingInstruction("mso-application", "progid=\"Word.Document\""),
                        new XElement(pkg + "package",
                            new XAttribute(XNamespace.Xmlns + "pkg", pkg.ToString()),
                            from part in package.GetParts()
                            select GetContentsAsXml(part)
                        )
            );
            return newDoc;
        }

        /// <summary>
        /// Writes one part as a pkg:part element. A content type ending in "xml" becomes parsed XML
        /// under pkg:xmlData, and anything else becomes base64 under pkg:binaryData. This choice
        /// matches the one GetPackageStream makes when it reads the flat form back.
        /// </summary>
        static XElement GetContentsAsXml(PackagePart part)
        {
            XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            if (part.ContentType.EndsWith("xml"))
            {
                using (System.IO.Stream str = part.GetStream())
                using (StreamReader streamReader = new StreamReader(str))
                {
                    // XElement.Parse keeps only the root element, so the part's XML declaration is
                    // not carried into the flat form.
                    string streamData = streamReader.ReadToEnd();
                    XElement element =
                        new XElement(pkg + "part",
                            new XAttribute(pkg + "name", part.Uri),
                            new XAttribute(pkg + "contentType", part.ContentType),
                            new XElement(pkg + "xmlData",
                                XElement.Parse(streamData)
                            )
                        );
                    return element;
                }

            }
            else
            {
                using (System.IO.Stream str = part.GetStream())
                using (BinaryReader binaryReader = new BinaryReader(str))
                {
                    // The whole part stream is read into memory in one ReadBytes call, with its
                    // length taken from the base stream.
                    int len = (int)binaryReader.BaseStream.Length;
                    byte[] bytes = binaryReader.ReadBytes(len);
                    // 76 is the standard MIME line length for base64 text. For example, 100 base64
                    // characters give a 76-character line and a 24-character line, each followed
                    // by Environment.NewLine.
                    const int lineLength = 76;
                    var base64String = System.Convert.ToBase64String(bytes);
                    // Base64 text is split into lines of 76 characters, each ending with a
                    // newline, and GetPackageStream strips those newlines again.
                    var base64StringInChunks = base64String.Select((c, i) => new { Character = c, Chunk = i / lineLength }).GroupBy(c => c.Chunk).Aggregate(new StringBuilder(), (s, i) => s.Append(i.Aggregate(new StringBuilder(), (seed, it) => seed.Append(it.Character), sb => sb.ToString())).Append(Environment.NewLine), s => s.ToString());

                    XElement element =
                        new XElement(pkg + "part",
                            new XAttribute(pkg + "name", part.Uri),
                            new XAttribute(pkg + "contentType", part.ContentType),
                            new XAttribute(pkg + "compression", "store"),
                            new XElement(pkg + "binaryData", base64StringInChunks)
                        );
                    return element;
                }
            }
        }
    }
}
