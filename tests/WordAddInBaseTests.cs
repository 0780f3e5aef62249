/*
 * Unit tests of the add-in's host-neutral logic, run without Word. Most build their objects in
 * memory. Two start a report server in this process through WithServer, which gives each run its
 * own temporary store and stops the server and deletes the store afterwards. ReportWithCell builds
 * a report node holding one fully set calculate-rule cell, shared by the tree, clone and
 * content-control tests. Handler and MemoryDocument complete the abstract handler with no host,
 * keeping document properties in an in-memory XML document so that rule values and parameter
 * lookups can be tested. The update test adds a handler to a static event and writes a per-user
 * registry entry, and removes both in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Talsarix.AutoUpdate;
using Talsarix.WebClient;
using Talsarix.WebClient.Data;
using WordAddInBase;
using WordAddInBase.DocEdit;
using WordAddInBase.Models;
using WordAddInBase.Models.ContentControls;
using WordAddInBase.Tree;
using WordAddInBase.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The add-in logic's own rules: parameter layout and import-tree persistence, content-control
    /// tags, bookmark names, rule values, the parameters of several reports and the update check.
    /// </summary>
    public class WordAddInBaseTests
    {
        [Fact]
        public void LayoutSettingsRoundTripThroughXmlAndJson()
        {
            // The setting mixes a full cell, a zero colspan, empty cells, a hidden id and both
            // flags, so the round trip covers values that are set and values left at their
            // defaults.
            var setting = new ParamLayoutSetting
            {
                Cells = new[]
                {
                    new[] { new CellJsonObj { id = "P_YEAR", name = "year", colspan = 2, width = "120", align = "center" }, new CellJsonObj { colspan = 0 } },
                    new[] { new CellJsonObj { name = "Label" }, new CellJsonObj() }
                },
                HiddenIds = new[] { "P_REGION" },
                AutoRefresh = false,
                Paging = true
            };
            // ToXml and ParseXml are chained, so any field that either side drops or renames shows
            // up as a difference.
            ParamLayoutSetting back = ParamLayoutSetting.ParseXml(setting.ToXml());
            // Comparing the JSON of both objects compares every serialized member without needing
            // an Equals override on the setting type.
            Assert.Equal(JsonConvert.SerializeObject(setting), JsonConvert.SerializeObject(back));
        }

        /// <summary>
        /// Returns a GRID report node with one child cell. The cell is also handed out so tests can
        /// inspect or change it directly. The cell's rule has row -1 and column 2, and it carries a
        /// bookmark, sheet, chart index and chart fields, so serializers are exercised on each of
        /// these.
        /// </summary>
        private static AsyncTreeNode ReportWithCell(out AsyncTreeNode cell)
        {
            var report = new AsyncTreeNode("Sales grid") { NodeId = "Igrid0000000000000000000000000005", NodeAlias = "Sales grid", NodeType = "GRID", GUID = "g0" };
            cell = new AsyncTreeNode("Cell_1")
            {
                NodeId = "grid", NodeAlias = "Cell_1", NodeType = "GRID", GUID = "g1", BookmarkName = "SalesGrid_ExtractNum_Cell_1",
                DisplayType = ReportDisplayType.CALCULATE_RULE, RefreshType = RefreshType.SHOW_PARAMETER_PANEL, SheetName = "S1",
                Rule = new CalculateRule("Cell_1", "", -1, 2), ChartIndex = new ChartInfo { ID = "c1", Index = 1 }, ChartFields = new[] { "a", "b" }
            };
            report.Nodes.Add(cell);
            return report;
        }

        [Fact]
        public void ImportTreeRoundTripsThroughXml()
        {
            AsyncTreeNode cell;
            // CatalogTree wraps a WinForms TreeView, and a fresh unattached one is enough here.
            var tree = new CatalogTree(new TreeView());
            tree.addNodeToRoot(ReportWithCell(out cell));
            // The argument names the root element of the produced XML.
            string xml = tree.changeTreeToXML("ImportResourceTree");
            // The display type and rule type are written as enum names, and these are the strings
            // FromXml has to read back.
            Assert.Contains("displayType=\"CALCULATE_RULE\"", xml);
            Assert.Contains("ruleType=\"GRID\"", xml);

            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var back = new CatalogTree(new TreeView());
            back.FromXml(doc);
            // Writing the rebuilt tree again and getting identical XML shows that FromXml restores
            // every attribute that changeTreeToXML writes.
            Assert.Equal(xml, back.changeTreeToXML("ImportResourceTree"));
        }

        [Fact]
        public void CloneKeepsTheNodesOwnProperties()
        {
            AsyncTreeNode cell;
            ReportWithCell(out cell);
            // These properties are not set by ReportWithCell, so setting them here checks that
            // Clone copies them as well.
            cell.NodeDesc = "Revenue";
            cell.HeadRowNum = 2;
            cell.NodeChecked = true;
            cell.HasFetch = true;
            var copy = (AsyncTreeNode)cell.Clone();
            // ChartFields is joined into one string so the array's contents are compared rather
            // than its reference.
            Assert.Equal(new object[] { "Revenue", "g1", "a,b", 2, true, true },
                new object[] { copy.NodeDesc, copy.GUID, string.Join(",", copy.ChartFields), copy.HeadRowNum, copy.NodeChecked, copy.HasFetch });
        }

        [Fact]
        public void RuleFormWithoutParametersCountsColumnsFromTheEndOfTheTable()
        {
            // One row: a blank cell in column 0, then a, b and c.
            var wb = new XSSFWorkbook();
            IRow row = wb.CreateSheet("Data").CreateRow(0);
            // A first column of blank cells: the table keeps it and counts it as empty.
            row.CreateCell(0);
            row.CreateCell(1).SetCellValue("a");
            row.CreateCell(2).SetCellValue("b");
            row.CreateCell(3).SetCellValue("c");
            // The conversion keeps the blank first column and records it in emptyColumnCount.
            Table table = ActionBaseHandler.ExcelFileToTable(wb);
            Assert.Equal(1, table.emptyColumnCount);
            // The form gets only the node and the table; the other two arguments are null, which
            // the test shows is allowed when no parameters are involved.
            using (var form = new CalculateRuleForm(new AsyncTreeNode { NodeAlias = "Data" }, null, null, table))
            {
                // The row, column and check-box controls are private fields, so they are filled in
                // through reflection as a user would fill them in.
                Field<TextBox>(form, "row").Text = "1";
                Field<TextBox>(form, "column").Text = "3";
                Field<CheckBox>(form, "checkBoxCol").Checked = true;
                // With the blank column counted, b sits in the third column, so the expected value
                // shows the rule built by the form addresses the table including its empty leading
                // column.
                Assert.Equal("b", new Handler().getRuleValue(table, form.getCalculateRule()));
            }
        }

        [Fact]
        public void WaitWindowGivesBackTheWorkersResult()
        {
            // The lambda is the worker's body. Show returns whatever the worker stores in
            // e.Result, here 42.
            Assert.Equal(42, WaitWindow.Show((s, e) => e.Result = 42));
        }

        /// <summary>
        /// Reads a private instance field by name. GetField returns null for an unknown name, so a
        /// misspelt name fails with a NullReferenceException.
        /// </summary>
        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);
        }

        [Fact]
        public void ContentControlTagRebuildsTheNodeAndItsReport()
        {
            AsyncTreeNode cell;
            AsyncTreeNode report = ReportWithCell(out cell);
            // Serializes the tag in the shape a content control carries: the bookmark name plus
            // the control's description of the cell.
            string json = JsonConvert.SerializeObject(new ContentControlTag<ContentControlNode> { BookmarkName = cell.BookmarkName, ContentControl = new CellContentControl(cell) });

            var node = new AsyncTreeNode();
            var parent = new AsyncTreeNode();
            // ReadFromJson fills node and replaces parent through ref, and returns the content
            // control as its concrete type.
            Assert.IsType<CellContentControl>(node.ReadFromJson(json, ref parent));
            // The rule's type, row -1 and column 2 must survive the JSON trip along with the
            // node's own fields.
            Assert.Equal(new object[] { "g1", "Cell_1", cell.BookmarkName, "S1", ReportDisplayType.CALCULATE_RULE, RefreshType.SHOW_PARAMETER_PANEL, CalculateRuleType.GRID, -1, 2 },
                new object[] { node.GUID, node.Text, node.BookmarkName, node.SheetName, node.DisplayType, node.RefreshType, node.Rule.type, node.Rule.rowIndex, node.Rule.columnIndex });
            // The parent is rebuilt from the report data inside the tag, including the report's
            // node id.
            Assert.Equal(new[] { "g0", report.NodeId, "Sales grid", "GRID" }, new[] { parent.GUID, parent.NodeId, parent.Text, parent.NodeType });
        }

        [Fact]
        public void BookmarkNameJoinsReportTagAndItem()
        {
            // Import count 3 ends the name, and the alias starts with a digit and holds a hyphen
            // and a space.
            var parent = new AsyncTreeNode { NodeAlias = "9-Q1 Sales", ImportCount = 3 };
            var node = new AsyncTreeNode { NodeAlias = "A" };
            // The expected name shows the hyphen turned into an underscore, the space dropped and
            // a prefix put before the leading digit, then the tag T, the item alias and the count.
            Assert.Equal("（）9_Q1Sales_T_A_3", BookmarkUtil.EncodeBookmark(node, parent, "T"));
            parent.NodeAlias = new string('x', 30);
            // A 30-character alias is cut to 25 characters before the tag, item and count are
            // added.
            Assert.Equal(new string('x', 25) + "_T_A_3", BookmarkUtil.EncodeBookmark(node, parent, "T"));
            node.BookmarkName = "kept";
            // A node that already has a bookmark name keeps it, whatever the parent and tag are.
            Assert.Equal("kept", BookmarkUtil.EncodeBookmark(node, parent, "T"));
        }

        [Fact]
        public void RuleValuesComeFromDataCellsAndParameterValues()
        {
            // A 4-by-3 table whose cells hold their own row,column, so each result names the cell
            // it came from.
            var table = new Table(4, 3);
            for (int r = 1; r <= 4; r++)
                for (int c = 1; c <= 3; c++)
                    table[r, c].Text = r + "," + c;
            // Rows 2 to 4 of column 2 are merged; the merge keeps row 2's text.
            table.Merge(table[2, 2], table[4, 2]);
            var handler = new Handler();

            // Rule row 1 reads table row 2, so rule rows count from the row under the first one;
            // columns count from 1.
            Assert.Equal("2,1", handler.getRuleValue(table, new CalculateRule(1, 1)));
            // Row and column -1 both mean the last one: row 4, column 3.
            Assert.Equal("4,3", handler.getRuleValue(table, new CalculateRule(-1, -1)));
            // Rule row 3 is table row 4, which lies inside the merge, so the merge's top cell text
            // 2,2 comes back.
            Assert.Equal("2,2", handler.getRuleValue(table, new CalculateRule(3, 2)));
            // Rule row 4 would be table row 5, past the end, and row 0 is below the range; both
            // give null.
            Assert.Null(handler.getRuleValue(table, new CalculateRule(4, 1)));
            Assert.Null(handler.getRuleValue(table, new CalculateRule(0, 1)));

            // The stored list holds the value and then its display text, and getRuleValue returns
            // the display text.
            handler.CurrentDoc.addParameterValueToDic("report.P_YEAR", new List<string> { "2024", "Year 2024" });
            Assert.Equal("Year 2024", handler.getRuleValue(table, new CalculateRule("y", "", "report.P_YEAR")));
            // A rule id with a different prefix but the same last part still finds the value.
            Assert.Equal("Year 2024", handler.getRuleValue(table, new CalculateRule("y", "", "other.P_YEAR")));
            // A parameter with no stored value gives null.
            Assert.Null(handler.getRuleValue(table, new CalculateRule("m", "", "P_MONTH")));
        }

        [Fact]
        public void ParametersOfTwoReportsMergeByName()
        {
            WithServer(server =>
            {
                var conn = new WebConnect();
                // Logging in as admin is required before the parameter definitions of the reports
                // can be fetched.
                conn.updateServerInfo(new ServerInfo { serverURL = server.Url, userName = "admin", password = "admin123" });
                Assert.True(conn.login());
                var query = new AsyncTreeNode { NodeId = "Iquery000000000000000000000000004", NodeType = "QUERY", NodeAlias = "Sales by region" };
                var chart = new AsyncTreeNode { NodeId = "Idashboardchart000000000000000006", NodeType = "DashboardChart", NodeAlias = "Sales chart" };
                var dict = new GlobalResObjDict();
                // Loads the parameters of both reports into one dictionary keyed by parameter
                // name.
                dict.LoadParamNodes(new List<AsyncTreeNode> { query, chart }, conn, true, null);

                // Keys are sorted because the dictionary's own order is not part of the rule being
                // checked.
                Assert.Equal(new[] { "region", "year" }, dict.ParamDict.Keys.OrderBy(k => k));
                Assert.Equal("P_YEAR", dict.ParamDict["year"].Id);
                // Two merged parameters: year, which both reports share, and region, which only
                // the query has.
                Assert.Equal(2, dict.MergeParams.Count);
                // Per-report parameters are keyed by id, and the chart has only P_YEAR.
                Assert.Equal(new[] { "P_YEAR" }, dict.ReportParams[chart.NodeId].Keys);
                // GetParamReports joins the aliases of the reports using a parameter with commas,
                // in the order they were loaded.
                Assert.Equal("Sales by region,Sales chart", dict.GetParamReports("year"));
                Assert.Equal("Sales by region", dict.GetParamReports("region"));
            });
        }

        [Fact]
        public void UpdateCheckSeesANewerVersion()
        {
            // An uninstall entry under the current user, so the update check finds the installed
            // product by name and reads its version without needing admin rights.
            const string entry = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\WordAddInBaseTests";
            var results = new List<UpdateInfoEventArgs>();
            // Each check raises the static event once; the arguments are collected so both runs
            // can be checked after the server stops.
            AutoUpdater.CheckForUpdateEventHandler handler = args => results.Add(args);
            AutoUpdater.CheckForUpdateEvent += handler;
            try
            {
                WithServer(server =>
                {
                    var conn = new WebConnect();
                    conn.updateServerInfo(new ServerInfo { serverURL = server.Url });
                    AutoUpdater.ProductName = "WordAddInBaseTests add-in";
                    AutoUpdater.ServerUrl = server.Url;
                    // The server offers 1.0.1.0.
                    foreach (string installed in new[] { "1.0.0.0", "1.0.1.0" })
                    {
                        // CreateSubKey opens the key when it already exists, so the second pass
                        // overwrites the version written by the first.
                        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(entry))
                        {
                            key.SetValue("DisplayName", AutoUpdater.ProductName);
                            key.SetValue("DisplayVersion", installed);
                        }
                        AutoUpdater.Start(server.Url + "/vision/officeaddin/update.xml", true, conn);
                    }
                });
                // A null Exception shows the first check reached the server and parsed its answer.
                Assert.Null(results[0].Exception);
                Assert.Equal(new[] { true, false }, new[] { results[0].IsUpdateAvailable, results[1].IsUpdateAvailable });
            }
            finally
            {
                // Done in finally so a failed assertion leaves no handler on the static event and
                // no registry entry for later tests; the false argument stops DeleteSubKeyTree
                // from throwing when the key is missing.
                AutoUpdater.CheckForUpdateEvent -= handler;
                Registry.CurrentUser.DeleteSubKeyTree(entry, false);
            }
        }

        /// <summary>
        /// Runs test against the stand-in report server, started in this process.
        /// </summary>
        private static void WithServer(Action<ReportServer.Server> test)
        {
            // A fresh directory per call, so runs never share stored data.
            string store = Path.Combine(Path.GetTempPath(), "WordAddInBaseTests-" + Guid.NewGuid().ToString("N"));
            // FreePort supplies a port not in use, so parallel or repeated runs do not collide.
            var server = new ReportServer.Server(ReportServer.Server.FreePort(), null, store);
            server.Start();
            try
            {
                test(server);
            }
            finally
            {
                // Stopping the server before deleting the store releases its files so that the
                // delete can succeed.
                server.Stop();
                Directory.Delete(store, true);
            }
        }

        /// <summary>
        /// A document whose custom XML part is kept in memory.
        /// </summary>
        private class MemoryDocument : DocumentData
        {
            /// <summary>
            /// Each property is kept as a child element under one root element.
            /// </summary>
            private readonly XmlDocument xml = new XmlDocument();

            public MemoryDocument()
            {
                xml.LoadXml("<Talsarix/>");
            }

            /// <summary>
            /// Replaces the first child matching name with value parsed as XML. The value must be
            /// well-formed and its root element must match name, or getLongProperty will not find
            /// it again.
            /// </summary>
            public override void setLongProperty(string name, string value)
            {
                XmlNode old = xml.DocumentElement.SelectSingleNode(name);
                if (old != null)
                    xml.DocumentElement.RemoveChild(old);
                var fragment = xml.CreateDocumentFragment();
                fragment.InnerXml = value;
                xml.DocumentElement.AppendChild(fragment);
            }

            public override string getLongProperty(string name)
            {
                // Returns the whole element's XML, or null when no child matches.
                return xml.DocumentElement.SelectSingleNode(name)?.OuterXml;
            }

            public override string GetCustomerXml()
            {
                return xml.OuterXml;
            }

            public override void SetCustomerXml(string value)
            {
                // Replaces the whole document; malformed XML throws and leaves the old document in
                // place.
                xml.LoadXml(value);
            }
        }

        /// <summary>
        /// The host-neutral handler with no host behind it.
        /// </summary>
        private class Handler : ActionBaseHandler
        {
            /// <summary>
            /// One document for the handler's lifetime, so parameter values added through
            /// CurrentDoc stay visible to later getRuleValue calls.
            /// </summary>
            private readonly DocumentData doc = new MemoryDocument();
            /// <summary>
            /// Every host-specific member returns a fixed value and does nothing, so only the base
            /// class's own logic runs.
            /// </summary>
            public override PluginType PluginType { get { return PluginType.WordPlugin; } }
            public override DocumentData CurrentDoc { get { return doc; } }
            public override bool CanDrop() { return false; }
            protected override bool CheckRegister() { return false; }
            public override string getFileExt() { return "docx"; }
            public override ConfigInfo getOpenDocConfig() { return new ConfigInfo(); }
            public override string SaveCurrentDocument(string fileName) { return fileName; }
            protected override string InsertImage(OperationContex ctx) { return null; }
            protected override string InsertRuleValue(OperationContex ctx) { return null; }
            protected override string InsertTable(OperationContex ctx) { return null; }
            protected override string ImportFragment(OperationContex ctx) { return null; }
            protected override string InsertChart(OperationContex ctx) { return null; }
            protected override bool IsValidBookmark(string name) { return false; }
            public override bool IsRegister { get { return false; } }
            public override string UserName { get { return null; } }
        }
    }
}
