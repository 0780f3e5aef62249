/*
 * Tests the PowerPoint add-in's report items against a shared ServerFixture. Each test starts a
 * logged-in AddinHost, inserts items picked by catalogue path, and then inspects the shapes of
 * every slide. Those shapes are compared with the "talsarix" tag's ContentControl JSON and with
 * the bookmark names of the import tree nodes. Some tests edit the fixture's report JSON in place
 * and restore it in finally, because every test reads the same fixture. Non-public members are
 * reached by reflection: the rule dialog's text boxes, doRefreshNodeData and
 * TreeView.OnAfterLabelEdit.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NetOffice.PowerPointApi;
using Newtonsoft.Json.Linq;
using Talsarix.WebClient;
using Talsarix.WebClient.Http;
using WordAddInBase;
using WordAddInBase.Tree;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The report items of the PowerPoint add-in, inserted from the pane's catalogue into the
    /// in-memory PowerPoint as shapes named by their bookmark with a "talsarix" tag, and what the
    /// ribbon and the import tree do to them.
    /// </summary>
    [Collection("ActionBaseHandler")]
    public class PowerPointItemsTests
    {
        /// <summary>
        /// These flags let GetField and GetMethod find instance members whether public or not.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// GridId is the server id of the report shown as Grid, and is used to edit that report's
        /// data on the server.
        /// </summary>
        private const string Grid = "Sales grid", Query = "Sales by region", GridId = "Igrid0000000000000000000000000005";
        private readonly ServerFixture fixture;

        public PowerPointItemsTests(ServerFixture fixture)
        {
            // The fixture is shared across the tests, so any change to its report data must be
            // undone by the test that makes it.
            this.fixture = fixture;
        }

        private static AddinHost Start(ServerFixture fixture)
        {
            AddinHost office = AddinHost.PowerPoint(fixture);
            office.LogIn();
            // The tests treat Answer as the reply to the add-in's dialogs. OK lets the parameter
            // panel go through; CancelOnTheParameterPanelInsertsNothing sets Cancel instead.
            office.Answer = DialogResult.OK;
            return office;
        }

        /// <summary>Double-clicks the item of that kind under the report of the "Regional sales" folder.</summary>
        private static List<string> Insert(AddinHost office, string report, ReportDisplayType kind)
        {
            // Node(false, path) walks the catalogue by folder names, while the tests use
            // Node(true, name) to find a report in the import tree. The first child of the wanted
            // DisplayType is inserted, and the list Insert returns is what the tests count.
            return office.Insert(office.Node(false, "Sales analysis", "Regional sales", report).Nodes.Cast<AsyncTreeNode>().First(n => n.DisplayType == kind));
        }

        private static List<Shape> Shapes(AddinHost office)
        {
            // Shapes are flattened slide by slide in order, so index 0 is the first shape on the
            // first slide.
            return ((NetOffice.PowerPointApi.Application)office.Application).ActivePresentation.Slides.Cast<Slide>().SelectMany(s => s.Shapes.Cast<Shape>()).ToList();
        }

        private static JToken Tag(Shape shape)
        {
            // The tag value is JSON. Its ContentControl object carries DisplayType, NodeId,
            // NodeAlias, GUID, SheetName and Chart.
            return JObject.Parse(shape.Tags["talsarix"])["ContentControl"];
        }

        private static List<string> Texts(NetOffice.PowerPointApi.Table table, int column)
        {
            // PowerPoint table cells are 1-based, so one text is read per row 1..Rows.Count,
            // header row included.
            return Enumerable.Range(1, table.Rows.Count).Select(r => table.Cell(r, column).Shape.TextFrame.TextRange.Text).ToList();
        }

        /// <summary>The item nodes of the import tree.</summary>
        private static List<AsyncTreeNode> Imported(AddinHost office)
        {
            return office.Handler.getResourcePane().GetImportBookmarkNodes();
        }

        /// <summary>Fills in the cell-value dialog with a cell of the data (the parameter dialog is taken as it comes).</summary>
        private static void Cell(Form form, int row, int column)
        {
            // Only the rule dialog is filled: its private row and column text boxes get the
            // numbers. Any other form, such as the parameter panel, is left as shown.
            if (form is CalculateRuleForm)
            {
                ((TextBox)typeof(CalculateRuleForm).GetField("row", Any).GetValue(form)).Text = row.ToString();
                ((TextBox)typeof(CalculateRuleForm).GetField("column", Any).GetValue(form)).Text = column.ToString();
            }
        }

        /// <summary>Makes the presentation one published on the server, as saving it there leaves it.</summary>
        private static void Publish(AddinHost office)
        {
            WebConnect conn = office.Handler.WebConnect;
            // Single throws unless exactly one root element has type MY_SELF_SPACE.
            ICatalogElement space = new CatalogService(conn).getRootElements().Single(e => e.type == "MY_SELF_SPACE");
            // A GUID suffix keeps each upload's name unique on the server.
            string name = "Items" + Guid.NewGuid().ToString("N");
            var fields = new NameValueCollection { { "_fileName", name }, { "_fileAlias", name }, { "_fileDesc", "" }, { "_pResID", space.id }, { "_fileSetting", "" } };
            // The uploaded body is one zero byte; only the new resource's id in the reply is used.
            string resp = RemoteInvoker.postMultipartData(conn.CookieContainer, conn.getServerInfo().serverURL + "/vision/FileResource?op=CREATE&resType=COM_EXCEL_2007_FILE", "_file", name + ".pptx", new MemoryStream(new byte[1]), fields);
            office.Handler.CurrentDoc.RemoteFileNodeId = new System.Text.RegularExpressions.Regex("'(I[0-9a-zA-Z]{32,})'").Match(resp).Groups[1].Value;
        }

        /// <summary>
        /// Runs the action with the grid report changed on the server: its first product renamed,
        /// its category's default Hardware.
        /// </summary>
        private void WithServerData(Action action)
        {
            JObject report = (JObject)fixture.Server.Data.Reports[GridId];
            // The clone is taken before any edit. In finally, Replace puts it back in place of the
            // edited object inside the fixture's report data.
            JToken saved = report.DeepClone();
            // This is the first cell of the first row, which the other tests expect to show
            // "Laptop".
            report["rows"][0][0] = "Tablet";
            // The chained assignment sets both defaultDisplay and defaultValue of the first
            // parameter to Hardware.
            report["params"][0]["defaultValue"] = report["params"][0]["defaultDisplay"] = "Hardware";
            try
            {
                action();
            }
            finally
            {
                report.Replace(saved);
            }
        }

        [Fact]
        public void ATableIsATaggedShapeOfTheReportsRows()
        {
            using (AddinHost office = Start(fixture))
            {
                Assert.Single(Insert(office, Grid, ReportDisplayType.GRID));
                Shape shape = Assert.Single(Shapes(office));
                Assert.Equal("GRID", (string)Tag(shape)["DisplayType"]);
                // Column 1 holds the header "Product" followed by the five products, in server row
                // order.
                Assert.Equal(new[] { "Product", "Laptop", "Monitor", "Keyboard", "Office suite", "Antivirus" }, Texts(shape.Table, 1));
                Assert.Equal(shape.Name, Assert.Single(Imported(office)).BookmarkName);
            }
        }

        [Fact]
        public void ATableIsCappedAt75RowsAnd75Columns()
        {
            JObject report = (JObject)fixture.Server.Data.Reports[GridId];
            JToken saved = report.DeepClone();
            // There are 80 INTEGER fields F1..F80. Each cell holds r*100+c, so row 12, column 3
            // holds 1203.
            report["fields"] = new JArray(Enumerable.Range(1, 80).Select(c => new JObject { ["id"] = "F" + c, ["alias"] = "F" + c, ["type"] = "INTEGER" }));
            report["rows"] = new JArray(Enumerable.Range(1, 80).Select(r => new JArray(Enumerable.Range(1, 80).Select(c => r * 100 + c))));
            try
            {
                using (AddinHost office = Start(fixture))
                {
                    Insert(office, Grid, ReportDisplayType.GRID);
                    NetOffice.PowerPointApi.Table table = Assert.Single(Shapes(office)).Table;
                    // The server sends a header plus 80 rows and 80 columns, but the shape table
                    // stops at 75 by 75.
                    Assert.Equal(new[] { 75, 75 }, new[] { table.Rows.Count, table.Columns.Count });
                    // Row 1 is the header, so table row 75 is data row 74 and column 75 is F75:
                    // 74*100+75 = 7475.
                    Assert.Equal("7475", table.Cell(75, 75).Shape.TextFrame.TextRange.Text);
                }
            }
            finally
            {
                report.Replace(saved);
            }
        }

        [Fact]
        public void AChartHoldsTheReportsDataInItsWorkbook()
        {
            using (AddinHost office = Start(fixture))
            {
                Insert(office, Query, ReportDisplayType.EXCEL_CHART);
                Shape shape = Assert.Single(Shapes(office));
                Assert.Equal("EXCEL_CHART", (string)Tag(shape)["DisplayType"]);
                Chart chart = shape.Chart;
                // The chart's data is activated before its workbook is read.
                chart.ChartData.Activate();
                var sheet = (NetOffice.ExcelApi.Worksheet)((NetOffice.ExcelApi.Workbook)chart.ChartData.Workbook).Sheets[1];
                // Rows 1..3 of sheet column 3 hold the header and the two quarters of the query's
                // rows.
                Assert.Equal(new object[] { "Quarter", "Q1", "Q2" }, Enumerable.Range(1, 3).Select(r => ((NetOffice.ExcelApi.Range)sheet.Cells[r, 3]).Value));
                Assert.Equal(shape.Name, Assert.Single(Imported(office)).BookmarkName);
            }
        }

        [Fact]
        public void APictureIsTheChosenChartOfTheReport()
        {
            using (AddinHost office = Start(fixture))
            {
                // Inserting a picture returns two entries, yet only one shape appears.
                Assert.Equal(2, Insert(office, Query, ReportDisplayType.IMAGE).Count);
                Shape shape = Assert.Single(Shapes(office));
                Assert.Equal("IMAGE", (string)Tag(shape)["DisplayType"]);
                // The tag's chart id is the report id with ".chart" appended.
                Assert.Equal("Iquery000000000000000000000000004.chart", (string)Tag(shape)["Chart"]["ID"]);
                Assert.Equal(shape.Name, Assert.Single(Imported(office)).BookmarkName);
            }
        }

        [Fact]
        public void CellAndParameterValuesAreTextBoxes()
        {
            using (AddinHost office = Start(fixture))
            {
                // The rule takes the cell at data row 2, column 4. The parameter item comes second
                // and shows "(all)".
                office.OnDialog = form => Cell(form, 2, 4);
                Insert(office, Grid, ReportDisplayType.CALCULATE_RULE);
                Insert(office, Grid, ReportDisplayType.PARAM);
                List<Shape> shapes = Shapes(office);
                Assert.Equal(new[] { "55800", "(all)" }, shapes.Select(s => s.TextFrame.TextRange.Text));
                Assert.Equal(new[] { "grid", "param" }, shapes.Select(s => (string)Tag(s)["NodeId"]));
                // The import tree lists the items in the same order as their shapes.
                Assert.Equal(shapes.Select(s => s.Name), Imported(office).Select(n => n.BookmarkName));
            }
        }

        [Fact]
        public void CancelOnTheParameterPanelInsertsNothing()
        {
            using (AddinHost office = Start(fixture))
            {
                // Cancel on the panel still returns one entry from Insert, but adds no shape and
                // no import item.
                office.Answer = DialogResult.Cancel;
                Assert.Single(Insert(office, Grid, ReportDisplayType.GRID));
                Assert.Empty(Shapes(office));
                Assert.Empty(Imported(office));
            }
        }

        [Fact]
        public void RefreshPutsTheServersCurrentDataInEveryItem()
        {
            using (AddinHost office = Start(fixture))
            {
                // Row 1, column 1 is the first product, so after the refresh the rule text follows
                // the rename to "Tablet".
                office.OnDialog = form => Cell(form, 1, 1);
                Insert(office, Grid, ReportDisplayType.GRID);
                Insert(office, Grid, ReportDisplayType.CALCULATE_RULE);
                Insert(office, Grid, ReportDisplayType.PARAM);
                // Publishing sets RemoteFileNodeId as saving on the server would, before the
                // ribbon refresh runs.
                Publish(office);
                // All parameters hidden in the layout: the refresh takes their stored values.
                office.Handler.CurrentDoc.Settings = new ParamLayoutSetting { Cells = new CellJsonObj[0][] }.ToXml();
                // Click returns a list, which must be empty for this refresh.
                WithServerData(() => Assert.Empty(office.Click("PelraVio2007.refreshBtn")));
                List<Shape> shapes = Shapes(office);
                Assert.Equal("Tablet", shapes[0].Table.Cell(2, 1).Shape.TextFrame.TextRange.Text);
                // The rule shows the renamed product, and the parameter item shows the new
                // default, Hardware.
                Assert.Equal(new[] { "Tablet", "Hardware" }, shapes.Skip(1).Select(s => s.TextFrame.TextRange.Text));
                // The table had six rows when inserted. The refresh used the default Hardware and
                // now holds four.
                Assert.Equal(4, shapes[0].Table.Rows.Count);
                // The presentation's file at FullName is deleted so nothing stays on disk after
                // the test.
                File.Delete(((NetOffice.PowerPointApi.Application)office.Application).ActivePresentation.FullName);
            }
        }

        [Fact]
        public void RefreshOfOneReportKeepsTheTablesStyleUnlessAsked()
        {
            using (AddinHost office = Start(fixture))
            {
                Insert(office, Grid, ReportDisplayType.GRID);
                // Column 1 is narrowed to 50 by hand to see which refresh keeps that width.
                Shapes(office)[0].Table.Columns[1].Width = 50;
                AsyncTreeNode report = office.Node(true, Grid);
                // A plain data refresh picks up the renamed product but leaves the column width
                // alone.
                WithServerData(() => office.Insert(report, TreeContextMenuCommand.REFRESHDATA));
                NetOffice.PowerPointApi.Table table = Shapes(office)[0].Table;
                Assert.Equal("Tablet", table.Cell(2, 1).Shape.TextFrame.TextRange.Text);
                Assert.Equal(50, table.Columns[1].Width);
                // This restyling refresh runs after WithServerData has restored the data, so
                // "Laptop" returns and the width is reset.
                office.Insert(report, TreeContextMenuCommand.REFRESHDATAANDSTYLE);
                table = Assert.Single(Shapes(office)).Table;
                Assert.Equal("Laptop", table.Cell(2, 1).Shape.TextFrame.TextRange.Text);
                Assert.NotEqual(50, table.Columns[1].Width);
            }
        }

        [Fact]
        public void RefreshOfAReportRefillsItsChartAndRedrawsItsPicture()
        {
            using (AddinHost office = Start(fixture))
            {
                Insert(office, Query, ReportDisplayType.EXCEL_CHART);
                Insert(office, Query, ReportDisplayType.IMAGE);
                JArray rows = (JArray)fixture.Server.Data.Reports["Iquery000000000000000000000000004"]["rows"];
                // Field index 2 of the first row, Q1, becomes Q0 only for the refresh; finally
                // sets it back.
                rows[0][2] = "Q0";
                try
                {
                    office.Insert(office.Node(true, Query), TreeContextMenuCommand.REFRESHDATA);
                }
                finally
                {
                    rows[0][2] = "Q1";
                }
                Chart chart = Shapes(office)[0].Chart;
                chart.ChartData.Activate();
                var sheet = (NetOffice.ExcelApi.Worksheet)((NetOffice.ExcelApi.Workbook)chart.ChartData.Workbook).Sheets[1];
                Assert.Equal(new object[] { "Quarter", "Q0", "Q2" }, Enumerable.Range(1, 3).Select(r => ((NetOffice.ExcelApi.Range)sheet.Cells[r, 3]).Value));
                // After the refresh the import items and the shapes still match by name and order:
                // chart first, then picture.
                Assert.Equal(Imported(office).Select(n => n.BookmarkName), Shapes(office).Select(s => s.Name));
                Assert.Equal(new[] { "EXCEL_CHART", "IMAGE" }, Shapes(office).Select(s => (string)Tag(s)["DisplayType"]));
            }
        }

        /// <summary>A copy of the picture pasted on its slide keeps its name and tag: refresh and clear redraw both.</summary>
        [Fact]
        public void RefreshAndClearRedrawACopyOfThePictureToo()
        {
            using (AddinHost office = Start(fixture))
            {
                Insert(office, Query, ReportDisplayType.IMAGE);
                Shape picture = Assert.Single(Shapes(office));
                string file = Path.GetTempFileName();
                // A blank 60 by 40 PNG is saved to a temp file and embedded, not linked, at
                // 300,120. Once embedded, the file is deleted.
                using (var bitmap = new System.Drawing.Bitmap(60, 40))
                    bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
                Shape copy = ((Slide)picture.Parent).Shapes.AddPicture(file, NetOffice.OfficeApi.Enums.MsoTriState.msoFalse, NetOffice.OfficeApi.Enums.MsoTriState.msoTrue, 300, 120);
                File.Delete(file);
                // The copy gets the picture's name and tag, so it looks like the same item.
                copy.Name = picture.Name;
                copy.Tags.Add("talsarix", picture.Tags["talsarix"]);
                office.Insert(office.Node(true, Query), TreeContextMenuCommand.REFRESHDATA);
                List<Shape> refreshed = Shapes(office);
                // Both shapes keep the name, but neither is one of the shape objects from before:
                // each was drawn again.
                Assert.Equal(new[] { picture.Name, picture.Name }, refreshed.Select(s => s.Name));
                Assert.Empty(refreshed.Intersect(new[] { picture, copy }));
                office.Insert(Assert.Single(Imported(office)), TreeContextMenuCommand.DELETEDATA);
                // Clearing the single import item still leaves two shapes, both drawn again once
                // more.
                Assert.Equal(2, Shapes(office).Count);
                Assert.Empty(Shapes(office).Intersect(refreshed));
            }
        }

        /// <summary>A data refresh of a sheet's table whose export hides a row fills the slide's rows from the rows shown.</summary>
        [Fact]
        public void DataRefreshOfASheetSkipsItsHiddenRows()
        {
            using (AddinHost office = Start(fixture))
            {
                office.Insert(office.Node(false, "Sales analysis", "Reports", "Monthly Excel report").Nodes.Cast<AsyncTreeNode>().First(n => n.DisplayType == ReportDisplayType.GRID));
                AsyncTreeNode item = Assert.Single(Imported(office));
                // Column 2 holds the customers. Before the refresh the table shows both data rows.
                Assert.Equal(new[] { "Customer", "Globex", "Initech" }, Texts(Assert.Single(Shapes(office)).Table, 2));
                // The refresh's export, with the row of Globex hidden in the sheet.
                using (var ctx = OperationContex.CreateTable((AsyncTreeNode)item.Parent, office.Handler.WebConnect, new System.Collections.Hashtable()))
                    office.Record(() =>
                    {
                        NPOI.SS.UserModel.IWorkbook book;
                        using (var fs = File.OpenRead(ctx.ExcelFile))
                            book = NPOI.SS.UserModel.WorkbookFactory.Create(fs);
                        // GetRow(1) is the second sheet row, the first data row (Globex).
                        // ZeroHeight hides it, and the file is then overwritten.
                        book.GetSheetAt(0).GetRow(1).ZeroHeight = true;
                        using (var fs = File.Create(ctx.ExcelFile))
                            book.Write(fs);
                        ctx.BookmarkName = item.BookmarkName;
                        // The bookmark and nodes point the refresh at the inserted item. The
                        // private doRefreshNodeData is invoked with false as its second argument.
                        ctx.RefreshNode = ctx.ControlNode = item;
                        typeof(ActionBaseHandler).GetMethod("doRefreshNodeData", Any).Invoke(office.Handler, new object[] { ctx, false });
                    });
                // Only the visible row, Initech, is left under the header.
                Assert.Equal(new[] { "Customer", "Initech" }, Texts(Assert.Single(Shapes(office)).Table, 2));
            }
        }

        [Fact]
        public void ClearEmptiesTheItemsButKeepsThem()
        {
            using (AddinHost office = Start(fixture))
            {
                office.OnDialog = form => Cell(form, 1, 1);
                Insert(office, Grid, ReportDisplayType.GRID);
                Insert(office, Grid, ReportDisplayType.CALCULATE_RULE);
                Insert(office, Grid, ReportDisplayType.PARAM);
                // Yes confirms the clear, and the Click then returns a single entry.
                office.Answer = DialogResult.Yes;
                Assert.Single(office.Click("PelraVio2007.clearBtn"));
                List<Shape> shapes = Shapes(office);
                // The header stays while every data cell is blanked. The rule and parameter text
                // boxes become empty, and all three items stay in the tree.
                Assert.Equal(new[] { "Product", "", "", "", "", "" }, Texts(shapes[0].Table, 1));
                Assert.Equal(new[] { "", "" }, shapes.Skip(1).Select(s => s.TextFrame.TextRange.Text));
                Assert.Equal(3, Imported(office).Count);
            }
        }

        [Fact]
        public void TheImportTreeClearsOrDeletesOneItem()
        {
            using (AddinHost office = Start(fixture))
            {
                office.OnDialog = form => Cell(form, 1, 1);
                Insert(office, Grid, ReportDisplayType.GRID);
                Insert(office, Grid, ReportDisplayType.CALCULATE_RULE);
                List<AsyncTreeNode> items = Imported(office);
                // items[1] is the rule. Clearing its data blanks only its text box, and the table
                // keeps "Laptop".
                office.Insert(items[1], TreeContextMenuCommand.DELETEDATA);
                Assert.Equal(new[] { "", "Laptop" }, new[] { Shapes(office)[1].TextFrame.TextRange.Text, Shapes(office)[0].Table.Cell(2, 1).Shape.TextFrame.TextRange.Text });
                // Deleting the report item removes the table shape and its tree item, leaving only
                // the rule.
                office.Insert(items[0], TreeContextMenuCommand.DELETEREPORT);
                Assert.Equal(items[1].BookmarkName, Assert.Single(Shapes(office)).Name);
                Assert.Equal(items[1], Assert.Single(Imported(office)));
            }
        }

        [Fact]
        public void ToStaticKeepsTheContentAndDropsTheLinks()
        {
            using (AddinHost office = Start(fixture))
            {
                Insert(office, Grid, ReportDisplayType.GRID);
                Publish(office);
                // Yes confirms the change. The shape is then renamed "#" and its tag emptied,
                // while its text stays; the import tree empties and RemoteFileNodeId becomes "".
                office.Answer = DialogResult.Yes;
                office.Click("PelraVio2007.staticBtn");
                Shape shape = Assert.Single(Shapes(office));
                Assert.Equal(new[] { "#", "", "Laptop" }, new[] { shape.Name, shape.Tags["talsarix"], shape.Table.Cell(2, 1).Shape.TextFrame.TextRange.Text });
                Assert.Empty(Imported(office));
                Assert.Equal("", office.Handler.CurrentDoc.RemoteFileNodeId);
            }
        }

        [Fact]
        public void SyncRebuildsTheImportTreeFromTheTags()
        {
            using (AddinHost office = Start(fixture))
            {
                Insert(office, Grid, ReportDisplayType.GRID);
                // The import tree is emptied first, so the sync has only the shape tags to rebuild
                // it from.
                office.Handler.getResourcePane().clearAllNodesFromImportResourceTree();
                office.Click("PelraVio2007.syncBtn");
                Shape shape = Assert.Single(Shapes(office));
                AsyncTreeNode item = Assert.Single(Imported(office));
                // The rebuilt item hangs under the report's name, and its bookmark and GUID come
                // from the shape's name and tag.
                Assert.Equal(new[] { Grid, shape.Name, (string)Tag(shape)["GUID"] }, new[] { item.Parent.Text, item.BookmarkName, item.GUID });
            }
        }

        [Fact]
        public void EditRuleShowsTheNewCellsValue()
        {
            using (AddinHost office = Start(fixture))
            {
                office.OnDialog = form => Cell(form, 1, 1);
                Insert(office, Grid, ReportDisplayType.CALCULATE_RULE);
                // Editing the rule opens the cell dialog again, now answered with row 2, column 1,
                // the second product.
                office.OnDialog = form => Cell(form, 2, 1);
                office.Insert(Imported(office)[0], TreeContextMenuCommand.EDIT);
                Assert.Equal("Monitor", Assert.Single(Shapes(office)).TextFrame.TextRange.Text);
            }
        }

        [Fact]
        public void RenameRewritesTheTagOfThatItem()
        {
            using (AddinHost office = Start(fixture))
            {
                Insert(office, Grid, ReportDisplayType.GRID);
                Insert(office, Grid, ReportDisplayType.PARAM);
                AsyncTreeNode item = Imported(office)[0];
                office.Insert(item, TreeContextMenuCommand.RENAME);
                // OnAfterLabelEdit is protected and is called by reflection to act as the user
                // finishing the label edit.
                office.Record(() => typeof(TreeView).GetMethod("OnAfterLabelEdit", Any).Invoke(item.TreeView, new object[] { new NodeLabelEditEventArgs(item, "Products") }));
                // A blank name, which the tree refuses: the tag keeps the name.
                office.Record(() => typeof(TreeView).GetMethod("OnAfterLabelEdit", Any).Invoke(item.TreeView, new object[] { new NodeLabelEditEventArgs(item, "   ") }));
                // Only the renamed first item's alias changes; the parameter item keeps its own
                // alias.
                Assert.Equal(new[] { "Products", "参数" }, Shapes(office).Select(s => (string)Tag(s)["NodeAlias"]));
            }
        }

        [Fact]
        public void EachFurtherSheetGoesOnANewSlide()
        {
            JObject report = (JObject)fixture.Server.Data.Reports["Iexcelreport000000000000000000008"];
            // sheetField splits the export into one sheet per customer. The added Acme row makes a
            // third sheet; finally removes both changes.
            report["sheetField"] = "CUSTOMER";
            JArray rows = (JArray)report["rows"];
            rows.Add(new JArray("2026-03-01", "Acme", 6, 2000.0));
            try
            {
                // A fresh presentation (no slide selection yet), then slide 1 of three selected.
                foreach (bool threeSlides in new[] { false, true })
                {
                    using (AddinHost office = Start(fixture))
                    {
                        Slides slides = ((NetOffice.PowerPointApi.Application)office.Application).ActivePresentation.Slides;
                        if (threeSlides)
                        {
                            // Two title slides are added after the first, giving three slides.
                            slides.Add(2, NetOffice.PowerPointApi.Enums.PpSlideLayout.ppLayoutTitle);
                            slides.Add(3, NetOffice.PowerPointApi.Enums.PpSlideLayout.ppLayoutTitle);
                            // The user clicks slide 3, then slide 1.
                            slides[3].Select();
                            slides[1].Select();
                        }
                        // The sheet choice: all sheets.
                        office.OnDialog = form => form.Controls.OfType<ListBox>().ToList().ForEach(list => Enumerable.Range(0, list.Items.Count).ToList().ForEach(i => list.SetSelected(i, true)));
                        office.Insert(office.Node(false, "Sales analysis", "Reports", "Monthly Excel report").Nodes.Cast<AsyncTreeNode>().First(n => n.DisplayType == ReportDisplayType.GRID));
                        // For each slide this yields "" if it has no shape, or else the SheetName
                        // of its single shape.
                        string[] sheets = slides.Cast<Slide>().Select(s => s.Shapes.Count == 0 ? "" : (string)Tag(Assert.Single(s.Shapes.Cast<Shape>()))["SheetName"]).ToArray();
                        // With slide 1 selected, the sheets fill slide 1 and two new slides right
                        // after it, pushing the two added slides to positions 4 and 5. A fresh
                        // presentation gets three slides.
                        Assert.Equal(threeSlides ? new[] { "Globex", "Initech", "Acme", "", "" } : new[] { "Globex", "Initech", "Acme" }, sheets);
                        Assert.Equal(3, Imported(office).Count);
                    }
                }
            }
            finally
            {
                report.Remove("sheetField");
                rows.Last.Remove();
            }
        }

        /// <summary>An Excel-file item of the import tree whose shape is gone, dropped back into the slide.</summary>
        [Fact]
        public void AnExcelFileIsAnOleObject()
        {
            using (AddinHost office = Start(fixture))
            {
                // A clone of the report node is emptied and given a single Excel-file item with a
                // fixed bookmark, then added to the import tree.
                var report = (AsyncTreeNode)office.Node(false, "Sales analysis", "Regional sales", Grid).Clone();
                report.Nodes.Clear();
                var item = new AsyncTreeNode("Excel") { NodeId = "grid", NodeAlias = "Excel", NodeType = "GRID", DisplayType = ReportDisplayType.EXCEL_FILE, BookmarkName = "Salesgrid_Excel_Excel_1" };
                report.Nodes.Add(item);
                var pane = office.Handler.getResourcePane();
                pane.addTreeNodeToImportResourceTree(report);
                // Dropping the item from the import tree onto the slide recreates its shape.
                office.Record(() => pane.OnDragAndDrop(pane.importResourceCatalogTree, item, office.Handler.WebConnect));
                Shape shape = Assert.Single(Shapes(office));
                // The shape is named by the bookmark and is an OLE package of an .xlsx file.
                Assert.Equal(new[] { item.BookmarkName, "Package:.xlsx" }, new[] { shape.Name, shape.OLEFormat.ProgID });
            }
        }
    }
}
