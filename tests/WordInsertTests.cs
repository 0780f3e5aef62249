/*
 * End-to-end tests that drive Word through AddinHost against the shared server fixture. Each test
 * logs in, sets OnDialog to answer the dialogs an insert opens, inserts a catalogue item, then
 * checks the content controls in the active document and the nodes of the import tree. Choose
 * builds the usual dialog answer; Item finds a catalogue item by folder, report and display type;
 * and Inserted asserts exactly one node and one control whose tag names that node's bookmark and
 * display type. Tests that change the fixture's report data undo the change in finally, so later
 * tests see the data unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using NetOffice.WordApi;
using WordAddInBase.ParameterPanel;
using WordAddInBase.Tree;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Inserting report items into Word from the task pane's catalogue (double-click, the Insert
    /// menu, the data grid) as tagged content controls with their nodes in the import tree.
    /// </summary>
    [Collection("ActionBaseHandler")]
    public class WordInsertTests
    {
        /// <summary>
        /// Supplied by xUnit and kept for the server's report data, which some tests change and
        /// then restore.
        /// </summary>
        private readonly ServerFixture fixture;

        public WordInsertTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Answers the dialogs as a user: the parameter panel with value (where given; the web panel
        /// with the values its page returns), the rule form with row and column, others with OK.
        /// </summary>
        private static Action<Form> Choose(string value = null, int row = 1, int column = 1, string webValues = null)
        {
            // Called once per dialog that opens during an insert.
            return form =>
            {
                // The web panel has no controls to fill in; its chosen values arrive as the JSON
                // its page would return, so they are set directly and the dialog is closed with
                // OK.
                if (form is WebParameterSettingForm web)
                {
                    web.paramvalues = webValues;
                    form.DialogResult = DialogResult.OK;
                    return;
                }
                // Selects value in each combo box that contains it exactly. A null value selects
                // nothing and leaves the defaults.
                foreach (ComboBox combo in All(form).OfType<ComboBox>().Where(c => value != null && c.FindStringExact(value) >= 0))
                    combo.SelectedIndex = combo.FindStringExact(value);
                // Boxes named row and column are searched for in nested containers too, and
                // dialogs without them are left unchanged.
                foreach (Control box in form.Controls.Find("row", true))
                    box.Text = row.ToString();
                foreach (Control box in form.Controls.Find("column", true))
                    box.Text = column.ToString();
                // First throws when the dialog has no button captioned with the resource's OK
                // text, so such a dialog fails the test.
                All(form).OfType<Button>().First(b => b.Text == WordAddInBase.Resources.OK).PerformClick();
            };
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Depth-first, with each control listed before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private static Document Doc(AddinHost office)
        {
            // The host's Application is typed loosely, so it is cast to Word's application to
            // reach the active document.
            return ((NetOffice.WordApi.Application)office.Application).ActiveDocument;
        }

        /// <summary>The item of the report in the catalogue (folder under Sales analysis).</summary>
        private static AsyncTreeNode Item(AddinHost office, string folder, string report, ReportDisplayType kind)
        {
            // Single throws unless the report has exactly one child of that display type.
            return office.Node(false, "Sales analysis", folder, report).Nodes.Cast<AsyncTreeNode>().Single(n => n.DisplayType == kind);
        }

        /// <summary>The inserted item's control: its tag names the import tree's node.</summary>
        private static ContentControl Inserted(AddinHost office, string kind)
        {
            // Exactly one node in the import tree and exactly one content control in the document,
            // or the assertions fail.
            AsyncTreeNode node = Assert.Single(office.Handler.getResourcePane().GetImportBookmarkNodes());
            ContentControl ctrl = Assert.Single(Doc(office).ContentControls.Cast<ContentControl>());
            // The tag is JSON, so the bookmark name and display type are looked for as serialized
            // properties.
            Assert.Contains("\"BookmarkName\":\"" + node.BookmarkName + "\"", ctrl.Tag);
            Assert.Contains("\"DisplayType\":\"" + kind + "\"", ctrl.Tag);
            return ctrl;
        }

        [Fact]
        public void TableHoldsTheRowsForTheChosenValue()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                // Software is picked in the parameter panel's combo box.
                office.OnDialog = Choose("Software");
                // Insert returns the dialogs shown, and the parameter panel is the only one.
                Assert.Equal(new[] { WordAddInBase.StringResource.PanelName }, office.Insert(Item(office, "Regional sales", "Sales grid", ReportDisplayType.GRID)));
                string text = Inserted(office, "GRID").Range.Text;
                // Three rows: the head row plus the rows for Software.
                Assert.Equal(3, Doc(office).Content.Tables[1].Rows.Count);
                Assert.Contains("Office suite", text);
                Assert.DoesNotContain("Laptop", text);
                // The head row's first run must carry the bold property in the table's Open XML.
                XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                XElement headRun = XDocument.Parse(Doc(office).Content.Tables[1].Range.WordOpenXML).Descendants(w + "r").First();
                Assert.NotNull(headRun.Element(w + "rPr").Element(w + "b"));
            }
        }

        /// <summary>Each picture in the table that an insert puts in has a drawing id of its own.</summary>
        [Fact]
        public void PicturesOfATableHaveTheirOwnDrawingIds()
        {
            // Only row 1 gets pictures, so two pictures in total.
            var table = new Talsarix.WebClient.Data.Table(2, 2);
            using (var bitmap = new System.Drawing.Bitmap(4, 4))
            using (var png = new System.IO.MemoryStream())
            {
                bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                foreach (var cell in table.Cells[1])
                {
                    cell.PictureData = Convert.ToBase64String(png.ToArray());
                    // The width of 3000 is used below to check the unit conversion.
                    cell.PictureSize = new System.Drawing.Size(3000, 4);
                }
            }
            // The generator is not public, so its type and method are reached through reflection
            // on the add-in's assembly.
            string xml = (string)typeof(PelraVio.WordAddin).Assembly.GetType("PelraVio.OpenXml.OpenXmlTool").GetMethod("GenerateTable", new[] { typeof(Talsarix.WebClient.Data.Table[]) }).Invoke(null, new object[] { new[] { table } });
            XNamespace wp = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
            string[] ids = XDocument.Parse(xml).Descendants(wp + "docPr").Select(d => (string)d.Attribute("id")).ToArray();
            Assert.Equal(2, ids.Length);
            // Two distinct ids show the pictures do not share a drawing id.
            Assert.Equal(2, ids.Distinct().Count());
            // 3000 times 12700 EMU per point is 38100000, so the width is treated as points.
            Assert.Equal("38100000", (string)XDocument.Parse(xml).Descendants(wp + "extent").First().Attribute("cx"));
        }

        [Fact]
        public void InsertBesideAControlTaggedWithItsBookmarkNameAlone()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                office.OnDialog = Choose("Software");
                office.Insert(Item(office, "Regional sales", "Sales grid", ReportDisplayType.GRID));
                // The tag as the data-only refresh of a table writes it: the bookmark name alone.
                string first = Assert.Single(office.Handler.getResourcePane().GetImportBookmarkNodes()).BookmarkName;
                // Overwriting the tag with a plain name checks that a later insert copes with a
                // tag that is not JSON.
                Inserted(office, "GRID").Tag = first;
                // The second insert still shows only the parameter panel and works.
                Assert.Equal(new[] { WordAddInBase.StringResource.PanelName }, office.Insert(Item(office, "Regional sales", "Sales grid", ReportDisplayType.GRID)));
                Assert.Equal(2, Doc(office).ContentControls.Count);
                // Content controls are indexed from 1; the new control's tag is JSON again and has
                // a bookmark name of its own.
                Assert.NotEqual(first, (string)Newtonsoft.Json.Linq.JObject.Parse(Doc(office).ContentControls[2].Tag)["BookmarkName"]);
            }
        }

        [Fact]
        public void CancelledPanelInsertsNothing()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                // OnDialog is not set, so the panel is not confirmed: the insert stops, adding no
                // control and no node.
                Assert.Equal(new[] { WordAddInBase.StringResource.PanelName }, office.Insert(Item(office, "Regional sales", "Sales grid", ReportDisplayType.GRID)));
                Assert.Equal(0, Doc(office).ContentControls.Count);
                Assert.Empty(office.Handler.getResourcePane().GetImportBookmarkNodes());
            }
        }

        [Fact]
        public void ChartHasTheReportsDataInItsWorkbook()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                office.OnDialog = Choose("2025");
                // The IMPORT command is used so the chart goes in as a Word chart with an embedded
                // workbook.
                office.Insert(Item(office, "Regional sales", "Sales chart", ReportDisplayType.EXCEL_CHART), TreeContextMenuCommand.IMPORT);
                Inserted(office, "EXCEL_CHART");
                ChartData data = Doc(office).InlineShapes[1].Chart.ChartData;
                // The chart's workbook has to be activated before its sheets can be read.
                data.Activate();
                var sheet = (NetOffice.ExcelApi.Worksheet)((NetOffice.ExcelApi.Workbook)data.Workbook).Sheets[1];
                // Rows 2 and 3, columns 2 and 3 hold the two quarters and their values for 2025.
                Assert.Equal(new object[] { "Q1", 3010.0, "Q2", 3200.0 }, new[] { sheet.Cells[2, 2].Value2, sheet.Cells[2, 3].Value2, sheet.Cells[3, 2].Value2, sheet.Cells[3, 3].Value2 });
                // Row 4 is empty, so the workbook holds no rows beyond the report's data.
                Assert.Null(sheet.Cells[4, 2].Value2);
            }
        }

        [Fact]
        public void PictureOfTheChosenChart()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                office.OnDialog = Choose();
                // The dialogs shown include the one titled with this text; Choose with no value
                // takes its default.
                Assert.Contains("选择图形", office.Insert(Item(office, "Regional sales", "Sales by region", ReportDisplayType.IMAGE), TreeContextMenuCommand.IMPORT));
                Inserted(office, "IMAGE");
                Assert.Equal(1, Doc(office).InlineShapes.Count);
            }
        }

        [Fact]
        public void CellValueThroughTheRuleForm()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                // Hardware in the panel, then row 2 and column 4 in the rule form.
                office.OnDialog = Choose("Hardware", 2, 4);
                office.Insert(Item(office, "Regional sales", "Sales grid", ReportDisplayType.CALCULATE_RULE), TreeContextMenuCommand.IMPORTRULE);
                Assert.Equal("55800", Inserted(office, "CALCULATE_RULE").Range.Text);
            }
        }

        [Fact]
        public void ParameterValueFromTheWebPanel()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                // The web panel's JSON gives a value and a display value, and the display value is
                // what gets written.
                office.OnDialog = Choose(webValues: "[{\"id\":\"P_MEASURE\",\"name\":\"measure\",\"alias\":\"Measure\",\"value\":\"CUSTOMERS\",\"displayValue\":\"Customers\"}]");
                office.Insert(Item(office, "Regional sales", "Sales map", ReportDisplayType.PARAM));
                // A parameter item goes in as a control whose tag records the calculate-rule
                // display type.
                Assert.Equal("Customers", Inserted(office, "CALCULATE_RULE").Range.Text);
            }
        }

        [Fact]
        public void WebPanelsValueForTheSecondParameter()
        {
            // A second parameter, P_UNIT, is added to the map report as a copy of the first with a
            // new id and name.
            var ps = (Newtonsoft.Json.Linq.JArray)fixture.Server.Data.Reports["Idashboardmap00000000000000000007"]["params"];
            var unit = (Newtonsoft.Json.Linq.JObject)ps[0].DeepClone();
            unit["id"] = "P_UNIT";
            unit["name"] = "unit";
            ps.Add(unit);
            try
            {
                using (AddinHost office = AddinHost.Word(fixture))
                {
                    office.LogIn();
                    // The unit comes first in the returned values, yet the measure's display value
                    // is expected, so values are matched by parameter rather than by position.
                    office.OnDialog = Choose(webValues: "[{\"id\":\"P_UNIT\",\"name\":\"unit\",\"alias\":\"Unit\",\"value\":\"SALES\",\"displayValue\":\"Sales\"}," +
                        "{\"id\":\"P_MEASURE\",\"name\":\"measure\",\"alias\":\"Measure\",\"value\":\"CUSTOMERS\",\"displayValue\":\"Customers\"}]");
                    office.Insert(Item(office, "Regional sales", "Sales map", ReportDisplayType.PARAM));
                    Assert.Equal("Customers", Inserted(office, "CALCULATE_RULE").Range.Text);
                }
            }
            finally
            {
                // Removing the copy restores the shared report data for later tests.
                unit.Remove();
            }
        }

        [Fact]
        public void HiddenParameterWithAQualifiedIdKeepsItsValue()
        {
            var ps = (Newtonsoft.Json.Linq.JArray)fixture.Server.Data.Reports["Iquery000000000000000000000000004"]["params"];
            // The year parameter's id gets a qualified form while the layout hides plain P_YEAR.
            ps[1]["id"] = "sales.region.P_YEAR";
            try
            {
                using (AddinHost office = AddinHost.Word(fixture))
                {
                    office.LogIn();
                    // Layout settings with no cells and P_YEAR hidden are stored in the document
                    // before the insert.
                    office.Handler.CurrentDoc.Settings = new WordAddInBase.ParamLayoutSetting { Cells = new WordAddInBase.CellJsonObj[0][], HiddenIds = new[] { "P_YEAR" } }.ToXml();
                    office.OnDialog = Choose();
                    office.Insert(Item(office, "Regional sales", "Sales by region", ReportDisplayType.GRID));
                    // The text expected when the parameter keeps its value shows the hidden,
                    // qualified parameter was matched to the hidden id.
                    Assert.Contains("1380", Inserted(office, "GRID").Range.Text);
                }
            }
            finally
            {
                // Restores the plain id for later tests.
                ps[1]["id"] = "P_YEAR";
            }
        }

        [Fact]
        public void ValuePickedFromTheDataGrid()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                office.OnDialog = Choose("Hardware");
                // A pick-data item inserts nothing until a cell is picked in the data grid.
                office.Insert(Item(office, "Regional sales", "Sales grid", ReportDisplayType.PICKDATA));
                Assert.Equal(0, Doc(office).ContentControls.Count);
                office.Pick(1, 3);
                Assert.Equal("55800", Inserted(office, "CALCULATE_RULE").Range.Text);
            }
        }

        /// <summary>
        /// An Excel-file item of the document's import tree whose content is gone, dragged back in:
        /// the pane's drop puts the report's workbook in, tagged so that later inserts read the tag.
        /// </summary>
        [Fact]
        public void ExcelFileDraggedBackFromTheImportTree()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                office.OnDialog = Choose();
                var pane = office.Handler.getResourcePane();
                // A clone of the catalogue report, emptied of its items, so the only child is the
                // Excel-file item added below.
                var report = (AsyncTreeNode)office.Node(false, "Sales analysis", "Regional sales", "Sales grid").Clone();
                report.Nodes.Clear();
                var item = new AsyncTreeNode("Excel") { NodeId = "grid", NodeAlias = "Excel", NodeType = "GRID", DisplayType = ReportDisplayType.EXCEL_FILE, BookmarkName = "Salesgrid_Excel_Excel_1" };
                report.Nodes.Add(item);
                // The item is now in the import tree with a bookmark name but no content in the
                // document.
                pane.addTreeNodeToImportResourceTree(report);
                // The drop is run inside Record so the dialogs it opens are answered like those of
                // an insert.
                office.Record(() => pane.OnDragAndDrop(pane.importResourceCatalogTree, item, office.Handler.WebConnect));
                Inserted(office, "EXCEL_FILE");
                // The workbook goes in as an embedded Excel sheet object.
                Assert.Equal("Excel.Sheet", Doc(office).InlineShapes[1].OLEFormat.ClassType);
                // The cursor moves to just before the document's final mark, after the workbook,
                // so the next insert lands beside it.
                Doc(office).Application.Selection.SetRange(Doc(office).Content.End - 1, Doc(office).Content.End - 1);
                office.Insert(Item(office, "Regional sales", "Sales grid", ReportDisplayType.GRID));
                // The second insert adds its own control, showing that the tag written by the drop
                // was readable.
                Assert.Equal(2, Doc(office).ContentControls.Count);
            }
        }

        [Fact]
        public void SpreadsheetReportGivesATablePerChosenSheet()
        {
            var report = (Newtonsoft.Json.Linq.JObject)fixture.Server.Data.Reports["Iexcelreport000000000000000000008"];
            // A sheet field splits the report into one sheet per customer.
            report["sheetField"] = "CUSTOMER";
            try
            {
                using (AddinHost office = AddinHost.Word(fixture))
                {
                    office.LogIn();
                    office.OnDialog = form =>
                    {
                        // Selects every entry of every list box, so every sheet is chosen, then
                        // gives the usual answers.
                        foreach (ListBox sheets in All(form).OfType<ListBox>())
                            for (int i = 0; i < sheets.Items.Count; i++)
                                sheets.SetSelected(i, true);
                        Choose()(form);
                    };
                    office.Insert(Item(office, "Reports", "Monthly Excel report", ReportDisplayType.GRID));
                    // One import node per sheet, in order, each named for its customer.
                    Assert.Equal(new[] { "Globex", "Initech" }, office.Handler.getResourcePane().GetImportBookmarkNodes().Select(n => n.SheetName));
                    string[] tables = Doc(office).ContentControls.Cast<ContentControl>().Select(c => c.Range.Text).ToArray();
                    Assert.Equal(2, tables.Length);
                    // Each table holds only its own customer's rows.
                    Assert.True(tables[0].Contains("Globex") && !tables[0].Contains("Initech") && tables[1].Contains("Initech"));
                }
            }
            finally
            {
                // Removes the sheet field so the report returns to one sheet for later tests.
                report.Remove("sheetField");
            }
        }

        /// <summary>Each kind of report the catalogue offers gives its data to an insert.</summary>
        [Theory]
        [InlineData("Regional sales", "Sales by region", "1380")]
        [InlineData("Regional sales", "Sales chart", "4410")]
        [InlineData("Reports", "Monthly Excel report", "Initech")]
        [InlineData("Reports", "Product Word report", "Keyboard")]
        [InlineData("Reports", "Staff parameter report", "Inside sales")]
        [InlineData("Reports", "Sales link", "4630.5")]
        public void EveryReportKindGivesATable(string folder, string report, string value)
        {
            // Default dialog answers; each report kind has to give a table containing the expected
            // value.
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                office.OnDialog = Choose();
                office.Insert(Item(office, folder, report, ReportDisplayType.GRID));
                Assert.Contains(value, Inserted(office, "GRID").Range.Text);
            }
        }
    }
}
