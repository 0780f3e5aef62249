/*
 * Exercises the Word add-in's jobs on items already placed in a document. Each test drives a
 * logged-in AddinHost through ribbon clicks, tree context-menu commands and scripted dialogs. Most
 * tests first insert an item from the catalogue tree through Insert, then act on it and check the
 * document text, its content controls or the import tree. Publish stores a document record on the
 * server fixture and points the current document at it, which refresh and sync need. Server data a
 * test changes is put back in a finally block, since the fixture outlives each test.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NetOffice.WordApi;
using Newtonsoft.Json.Linq;
using WordAddInBase;
using WordAddInBase.ParameterPanel;
using WordAddInBase.Resource;
using WordAddInBase.Tree;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Word jobs on items already inserted from the pane: refresh, clear, delete, static, sync,
    /// the parameter-panel toggle, locate, edit rule and rename.
    /// </summary>
    [Collection("ActionBaseHandler")]
    public class WordItemJobsTests
    {
        /// <summary>
        /// Reflection flags for the private instance members the tests reach into: form fields, and
        /// protected handlers such as OnKeyUp.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Key of the grid report's record in the server fixture's data store; the first refresh
        /// test edits a row of it.
        /// </summary>
        private const string Grid = "Igrid0000000000000000000000000005";
        private readonly ServerFixture fixture;

        public WordItemJobsTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Word's active document, from which every assertion on inserted items reads its text,
        /// controls and shapes.
        /// </summary>
        private static Document Doc(AddinHost office)
        {
            return ((NetOffice.WordApi.Application)office.Application).ActiveDocument;
        }

        /// <summary>Inserts the item of that kind of a report of "Regional sales", the panel's values taken as they stand.</summary>
        private static void Insert(AddinHost office, string report, ReportDisplayType type)
        {
            // Answer is set to OK so a dialog raised by the insertion closes as accepted.
            office.Answer = DialogResult.OK;
            AsyncTreeNode node = office.Node(false, "Sales analysis", "Regional sales", report);
            // A report node's children are its display kinds; the first child of the asked kind is
            // inserted.
            office.Insert(node.Nodes.Cast<AsyncTreeNode>().First(n => n.DisplayType == type));
        }

        /// <summary>The document as kept on the server, as after its first publish.</summary>
        private string Publish(AddinHost office)
        {
            // The record gets a fresh id, the personal space as parent and an empty file body;
            // only its id is kept on the document, as RemoteFileNodeId, and the first refresh test
            // later finds its setting on that id.
            string id = ReportServer.DataStore.NewId();
            fixture.Server.Data.Save(new JObject { ["id"] = id, ["pid"] = "Imyselfspace000000000000000000013", ["type"] = "RPT_REPORT", ["name"] = "Items", ["document"] = new JObject { ["orgname"] = "Items.docx" } }, new byte[0]);
            office.Handler.CurrentDoc.RemoteFileNodeId = id;
            return id;
        }

        private static T Field<T>(object o, string name)
        {
            // Reads a field by name, public ones excluded, and casts it; an unknown name makes
            // GetField return null, so the call fails with a NullReferenceException.
            return (T)o.GetType().GetField(name, Any).GetValue(o);
        }

        [Fact]
        public void RefreshRepublishesAndTakesTheServersCurrentData()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                Insert(office, "Sales grid", ReportDisplayType.GRID);
                // Before the document has a server record, refresh answers only with the publish
                // prompt.
                Assert.Equal(new[] { WordAddInBase.Resources.ActionBaseHandler_Refresh_Publish }, office.Click("PelraVio2007.refreshBtn"));
                string id = Publish(office);
                // Every parameter hidden: the values the reports hold are taken, no dialog.
                office.Handler.CurrentDoc.Settings = new ParamLayoutSetting { Cells = new CellJsonObj[0][], HiddenIds = new[] { "P_CATEGORY" } }.ToXml();
                // Row 0 of the grid report is the Laptop row; index 2 is its third column, Units,
                // in the header Product, Category, Units, Revenue.
                JArray laptop = (JArray)fixture.Server.Data.Reports[Grid]["rows"][0];
                laptop[2] = 999;
                try
                {
                    // No dialog text comes back, so this refresh ran without asking anything.
                    Assert.Empty(office.Click("PelraVio2007.refreshBtn"));
                }
                finally
                {
                    // Put back in finally so later tests reading this shared report still see 120,
                    // even when the assertion above fails.
                    laptop[2] = 120;
                }
                // Word ends each table cell with \a, so a row reads as its cells joined by that
                // character; 999 shows the server's current data was taken.
                Assert.Contains("Laptop\aHardware\a999\a", Doc(office).Content.Text);
                // The server's copy of the document now carries the grid item's bookmark name in
                // its setting, so refresh also republished.
                Assert.Contains("Salesgrid_表格_表格_1", (string)fixture.Server.Data.Get(id, "admin")["document"]["setting"]);
            }
        }

        [Fact]
        public void RefreshTakesTheWebPanelsValuesAndStopsOnCancel()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                Insert(office, "Sales grid", ReportDisplayType.GRID);
                // A spreadsheet report too: its values come back keyed by the parameter's alias.
                office.Insert(office.Node(false, "Sales analysis", "Reports", "Monthly Excel report").Nodes.Cast<AsyncTreeNode>().First(n => n.DisplayType == ReportDisplayType.GRID));
                // Acme is checked absent first, so its presence after the refresh proves the
                // spreadsheet report took the new values.
                Assert.DoesNotContain("Acme", Doc(office).Content.Text);
                Publish(office);
                // The page's getParamValues answer, which the browser control cannot give under Mono.
                office.OnDialog = f => ((WebParameterSettingForm)f).paramvalues =
                    "[{\"id\":\"P_CATEGORY\",\"name\":\"category\",\"alias\":\"Category\",\"value\":\"Software\",\"displayValue\":\"Software\"}," +
                    "{\"id\":\"P_MONTH\",\"name\":\"month\",\"alias\":\"Month\",\"value\":\"2026-01-01\",\"displayValue\":\"2026-01-01\"}]";
                // The web parameter dialog comes up once; Software replaces the category, so
                // Antivirus appears and the Hardware rows go.
                Assert.Equal(new[] { "参数设置" }, office.Click("PelraVio2007.refreshBtn"));
                string text = Doc(office).Content.Text;
                Assert.Contains("Antivirus", text);
                Assert.DoesNotContain("Hardware", text);
                Assert.Contains("Acme", text);

                // Without the scripted values and with Cancel, the dialog is still shown but the
                // refresh stops, leaving the text unchanged.
                office.OnDialog = null;
                office.Answer = DialogResult.Cancel;
                Assert.Equal(new[] { "参数设置" }, office.Click("PelraVio2007.refreshBtn"));
                Assert.Equal(text, Doc(office).Content.Text);
            }
        }

        [Fact]
        public void TreeRefreshKeepsTheChartsStyleAndRefreshWithStyleRedrawsIt()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                Insert(office, "Sales by region", ReportDisplayType.EXCEL_CHART);
                // The inserted chart is the document's first inline shape; switching it to a line
                // chart acts as the user's own styling.
                Chart chart = Doc(office).InlineShapes[1].Chart;
                chart.ChartType = NetOffice.OfficeApi.Enums.XlChartType.xlLine;
                // With true, Node looks the report up among the document's imported items rather
                // than in the catalogue.
                AsyncTreeNode report = office.Node(true, "Sales by region");

                // A plain data refresh keeps the user's line type; refreshing with style redraws
                // it as clustered columns.
                office.Insert(report, TreeContextMenuCommand.REFRESHDATA);
                Assert.Equal(NetOffice.OfficeApi.Enums.XlChartType.xlLine, chart.ChartType);
                office.Insert(report, TreeContextMenuCommand.REFRESHDATAANDSTYLE);
                Assert.Equal(NetOffice.OfficeApi.Enums.XlChartType.xlColumnClustered, chart.ChartType);
            }
        }

        [Fact]
        public void ClearEmptiesTheItemsAndDeleteRemovesThem()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                Insert(office, "Sales grid", ReportDisplayType.GRID);
                Insert(office, "Sales by region", ReportDisplayType.EXCEL_CHART);
                // Yes confirms the clear prompt, which is the single text the click returns.
                office.Answer = DialogResult.Yes;
                Assert.Single(office.Click("PelraVio2007.clearBtn"));
                // The header row survives the clear and the data cells after it come back empty.
                Assert.StartsWith("Product\aCategory\aUnits\aRevenue\a\a\a\a", Doc(office).Content.Text);
                Assert.DoesNotContain("Laptop", Doc(office).Content.Text);
                // Both content controls remain: clearing empties the items without removing them.
                Assert.Equal(2, Doc(office).ContentControls.Count);

                office.Answer = DialogResult.OK;
                // Refreshing the grid first refills it, so the following delete has data to
                // remove.
                office.Insert(office.Node(true, "Sales grid"), TreeContextMenuCommand.REFRESHDATA);
                Assert.Contains("Laptop", Doc(office).Content.Text);
                // DELETEDATA removes the grid's data, yet, as the counts below show, its content
                // control and tree node stay.
                office.Insert(office.Node(true, "Sales grid"), TreeContextMenuCommand.DELETEDATA);
                Assert.DoesNotContain("Laptop", Doc(office).Content.Text);

                // DELETEREPORT removes the chart's shape, its content control and its node,
                // leaving Sales grid alone in the import tree.
                office.Insert(office.Node(true, "Sales by region"), TreeContextMenuCommand.DELETEREPORT);
                Assert.Equal(0, Doc(office).InlineShapes.Count);
                Assert.Equal("Sales grid", Assert.Single(office.Handler.getResourcePane().getImportResourceTree().Nodes.Cast<TreeNode>()).Text);
                Assert.Equal(1, Doc(office).ContentControls.Count);

                // The Delete key with nothing selected deletes nothing.
                TreeView tree = office.Handler.getResourcePane().getImportResourceTree();
                tree.SelectedNode = null;
                // OnKeyUp is protected, so it is invoked by reflection to send the Delete key
                // straight to the tree.
                typeof(Control).GetMethod("OnKeyUp", Any).Invoke(tree, new object[] { new KeyEventArgs(Keys.Delete) });
                Assert.Single(tree.Nodes);
            }
        }

        [Fact]
        public void ClearEmptiesAParameterValue()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                // The scripted dialog answers only the web parameter form, picking Customers for
                // the measure and closing it with OK; other forms are left alone.
                office.OnDialog = form =>
                {
                    if (!(form is WebParameterSettingForm web))
                        return;
                    web.paramvalues = "[{\"id\":\"P_MEASURE\",\"name\":\"measure\",\"alias\":\"Measure\",\"value\":\"CUSTOMERS\",\"displayValue\":\"Customers\"}]";
                    form.DialogResult = DialogResult.OK;
                };
                AsyncTreeNode node = office.Node(false, "Sales analysis", "Regional sales", "Sales map");
                office.Answer = DialogResult.OK;
                // A report's PARAM child places the chosen parameter's display value, not its raw
                // value, in a content control.
                office.Insert(node.Nodes.Cast<AsyncTreeNode>().Single(n => n.DisplayType == ReportDisplayType.PARAM));
                Assert.Equal("Customers", Doc(office).ContentControls[1].Range.Text);
                office.OnDialog = null;
                office.Answer = DialogResult.Yes;
                office.Click("PelraVio2007.clearBtn");
                // After a confirmed clear the parameter's content control is still present but
                // empty.
                Assert.Equal("", Doc(office).ContentControls[1].Range.Text);
            }
        }

        [Fact]
        public void SyncRebuildsTheTreeFromTheTagsAndStaticDropsTheLinks()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                Insert(office, "Sales grid", ReportDisplayType.GRID);
                Insert(office, "Sales by region", ReportDisplayType.EXCEL_CHART);
                Publish(office);
                TreeView tree = office.Handler.getResourcePane().getImportResourceTree();
                // Emptying the import tree leaves only the content control tags to rebuild it
                // from.
                office.Handler.getResourcePane().clearAllNodesFromImportResourceTree();

                // Sync rebuilds one node per report, in the order inserted, each with a single
                // child named by its bookmark.
                Assert.Empty(office.Click("PelraVio2007.syncBtn"));
                Assert.Equal(new[] { "Sales grid/Salesgrid_表格_表格_1", "Sales by region/Salesbyregion_图表_图表_1" },
                    tree.Nodes.Cast<AsyncTreeNode>().Select(n => n.Text + "/" + ((AsyncTreeNode)n.Nodes[0]).BookmarkName));

                // The text is captured so the test can prove that static keeps every character
                // while dropping the links.
                string text = Doc(office).Content.Text;
                office.Answer = DialogResult.Yes;
                // Static asks once for confirmation; Yes turns the items into plain content.
                Assert.Single(office.Click("PelraVio2007.staticBtn"));
                Assert.Equal(0, Doc(office).ContentControls.Count);
                Assert.Equal(text, Doc(office).Content.Text);
                // The chart stays as one inline shape; the content controls, the tree nodes and
                // the server link are what go.
                Assert.Equal(1, Doc(office).InlineShapes.Count);
                Assert.Empty(tree.Nodes);
                Assert.Equal("", office.Handler.CurrentDoc.RemoteFileNodeId);
            }
        }

        [Fact]
        public void ParameterPanelToggleIsKeptInTheDocument()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                // The toggle starts unpressed in a fresh document.
                Assert.Equal(false, office.Get("PelraVio2007.enalbleParamPanelBtn", "getPressed"));
                office.Click("PelraVio2007.enalbleParamPanelBtn", true);
                Assert.Equal(true, office.Get("PelraVio2007.enalbleParamPanelBtn", "getPressed"));
                // The state is stored in the document's single custom XML part, so it travels with
                // the file.
                Assert.Contains("<EnalbleParamPanel value=\"True\" />", Doc(office).CustomXMLParts.Cast<NetOffice.OfficeApi.CustomXMLPart>().Single().XML);
                office.Click("PelraVio2007.enalbleParamPanelBtn", false);
                Assert.Equal(false, office.Get("PelraVio2007.enalbleParamPanelBtn", "getPressed"));
            }
        }

        [Fact]
        public void LocateSelectsTheItemAndRenameRewritesItsTag()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                Insert(office, "Sales grid", ReportDisplayType.GRID);
                ResourcePane pane = office.Handler.getResourcePane();
                Range range = Doc(office).ContentControls[1].Range;
                // A caret two characters inside the grid's content control, with nothing selected,
                // is enough for locate to find its item.
                range.Application.Selection.SetRange(range.Start + 2, range.Start + 2);
                office.Click("PelraVio2007.locate");
                // Locate switches the pane to its second tab, index 1, and selects the item's node
                // there.
                Assert.Equal(1, pane.tabControl1.SelectedIndex);
                var item = (AsyncTreeNode)pane.getImportResourceTree().SelectedNode;
                Assert.Equal("Salesgrid_表格_表格_1", item.BookmarkName);

                office.Insert(item, TreeContextMenuCommand.RENAME);
                // Label editing shows a TextBox inside the tree; setting its text and ending the
                // edit mimics typing a new name.
                pane.getImportResourceTree().Controls.OfType<TextBox>().Single().Text = "Grid of sales";
                office.Record(() => item.EndEdit(false));
                Assert.Equal("Grid of sales", item.Text);
                // A blank name, which the tree refuses: the tag keeps the name.
                office.Record(() => typeof(TreeView).GetMethod("OnAfterLabelEdit", Any).Invoke(item.TreeView, new object[] { new NodeLabelEditEventArgs(item, "   ") }));
                // The tag is JSON on the content control; the rename changes NodeAlias while
                // HeadRowNum, the grid's one header row, stays 1.
                JObject tag = JObject.Parse(Doc(office).ContentControls[1].Tag);
                Assert.Equal("Grid of sales", (string)tag["ContentControl"]["NodeAlias"]);
                Assert.Equal(1, (int)tag["ContentControl"]["HeadRowNum"]);
            }
        }

        [Fact]
        public void EditRulePicksACellInTheGridAndRefreshesTheValue()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                // The rule form gets row 2 and column 3; in the grid's data that cell holds 310.
                office.OnDialog = f =>
                {
                    if (f is CalculateRuleForm)
                    {
                        Field<TextBox>(f, "row").Text = "2";
                        Field<TextBox>(f, "column").Text = "3";
                    }
                };
                Insert(office, "Sales grid", ReportDisplayType.CALCULATE_RULE);
                // The item's text ends with a paragraph mark, which is trimmed before comparing.
                Assert.Equal("310", Doc(office).Content.Text.TrimEnd('\r'));

                office.OnDialog = f =>
                {
                    if (!(f is CalculateRuleForm))
                        return;
                    // The link opens the grid of the report's data, even with the row box emptied; the fourth
                    // row's first cell is picked there.
                    Field<TextBox>(f, "row").Text = "";
                    // The link opens the browse grid modally, so the invoke below blocks; a
                    // WinForms timer keeps ticking inside that modal loop and is what answers the
                    // grid.
                    using (var timer = new Timer { Interval = 50 })
                    {
                        timer.Tick += (s, e) =>
                        {
                            // ToList copies the open forms first, because pressing OK can close a
                            // form while OpenForms is being enumerated; forms already answered are
                            // skipped.
                            foreach (GridDataBrowseForm grid in System.Windows.Forms.Application.OpenForms.OfType<GridDataBrowseForm>().Where(g => g.Visible && g.DialogResult == DialogResult.None).ToList())
                            {
                                DataGridView view = Field<DataGridView>(grid, "dataGridView");
                                // DataGridView indexes by [column, row]: cell [0, 3] is the first
                                // column of the fourth row.
                                view.CurrentCell = view[0, 3];
                                Field<Button>(grid, "buttonOK").PerformClick();
                            }
                        };
                        timer.Start();
                        // The handler is private, so it is invoked by reflection with a null
                        // sender and null arguments.
                        f.GetType().GetMethod("linkLabel1_LinkClicked", Any).Invoke(f, new object[] { null, null });
                    }
                };
                AsyncTreeNode item = (AsyncTreeNode)office.Node(true, "Sales grid").Nodes[0];
                office.Insert(item, TreeContextMenuCommand.EDIT);
                // The rule keeps one-based indexes: grid row 3 became 4 and column 0 became 1, and
                // that cell reads Office suite.
                Assert.Equal(new[] { 4, 1 }, new[] { item.Rule.rowIndex, item.Rule.columnIndex });
                Assert.Equal("Office suite", Doc(office).Content.Text.TrimEnd('\r'));
            }
        }
    }
}
