/*
 * Tests the report data path from a node id and parameter values to a filled Table, plus the
 * conversion of an NPOI workbook into a Table. The constructor starts a report server on a port
 * from FreePort, with a fresh temp directory as its store. It logs the handler's WebConnect in as
 * admin and installs the handler as the static ActionBaseHandler.ThisActionHandler. Dispose stops
 * the server and deletes the store. Each data test passes CreateTable a Hashtable keyed by node
 * id, holding either the parameter values or false for a cancelled panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Talsarix.WebClient;
using Talsarix.WebClient.Data;
using WordAddInBase;
using WordAddInBase.DocEdit;
using WordAddInBase.Tree;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The report data path: OperationContex against the stand-in report server started in this
    /// process, behind the licence check (the handler is set up as Login leaves it).
    /// </summary>
    [Collection("ActionBaseHandler")]
    public class OperationContexTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own store directory
        /// under the temp path.
        /// </summary>
        private readonly string store = Path.Combine(Path.GetTempPath(), "OperationContexTests-" + Guid.NewGuid().ToString("N"));
        private readonly ReportServer.Server server;
        private readonly Handler handler = new Handler();

        public OperationContexTests()
        {
            server = new ReportServer.Server(ReportServer.Server.FreePort(), null, store);
            server.Start();
            handler.WebConnect.updateServerInfo(new ServerInfo { serverURL = server.Url, userName = "admin", password = "admin123" });
            // The login must succeed before the handler is installed; otherwise the constructor
            // fails and the test does not run.
            Assert.True(handler.WebConnect.login());
            // ThisActionHandler is static and shared, which is why the class sits in the
            // "ActionBaseHandler" collection: xUnit does not run tests of one collection in
            // parallel.
            ActionBaseHandler.ThisActionHandler = handler;
        }

        public void Dispose()
        {
            // The server is stopped first, then the store is removed with everything under it.
            server.Stop();
            Directory.Delete(store, true);
        }

        private OperationContex Open(string id, string type, Hashtable values)
        {
            // The node's alias is its type. The Hashtable holds a single entry under the node id,
            // and those values become the answer to the parameter panel.
            return OperationContex.CreateTable(new AsyncTreeNode { NodeId = id, NodeType = type, NodeAlias = type }, handler.WebConnect, new Hashtable { [id] = values });
        }

        [Theory]
        [InlineData("Igrid0000000000000000000000000005", "GRID", "P_CATEGORY", "Software", 2, 3)]
        [InlineData("Iquery000000000000000000000000004", "QUERY", "P_REGION", "East", 2, 3)]
        [InlineData("Idashboardchart000000000000000006", "DashboardChart", "P_YEAR", "2025", 2, 3)]
        [InlineData("Iexcelreport000000000000000000008", "EXCELREPORT", "P_MONTH", "2026-02-01", 2, 3)]
        public void ATableHoldsTheReportsRowsForTheChosenValue(string id, string type, string param, string value, int matching, int rowCount)
        {
            // The value is listed twice. For the GRID row, P_CATEGORY = Software must give 3 rows,
            // 2 of which show "Software" in some cell.
            using (OperationContex ctx = Open(id, type, new Hashtable { [param] = new List<string> { value, value } }))
            {
                Assert.True(ctx.showParameterPanelResult);
                // The merged table is checked when there is one; otherwise the plain data table is
                // checked.
                Table t = ctx.MergedTable ?? ctx.DataTable;
                Assert.Equal(rowCount, t.RowCount);
                // Table indices are 1-based, so rows 1..RowCount are scanned. A row counts once if
                // any of its cells displays the value.
                Assert.Equal(matching, Enumerable.Range(1, t.RowCount).Count(r => Enumerable.Range(1, t.ColCount).Any(c => t[r, c].GetDisplayValue() == value)));
                // The chosen value is recorded in the document's parameter dictionary under the
                // parameter name, at index 0.
                Assert.Equal(value, handler.CurrentDoc.parametersValueDic[param][0]);
            }
        }

        [Fact]
        public void ACancelledPanelLeavesTheReportWithoutData()
        {
            // False under the node id means the parameter panel was cancelled.
            var ht = new Hashtable { ["Igrid0000000000000000000000000005"] = false };
            using (OperationContex ctx = OperationContex.CreateTable(new AsyncTreeNode { NodeId = "Igrid0000000000000000000000000005", NodeType = "GRID" }, handler.WebConnect, ht))
            {
                Assert.False(ctx.showParameterPanelResult);
                // With no panel result, reading DataTable throws a plain Exception with this
                // message.
                Assert.Equal("showParameterPanel Exception", Assert.Throws<Exception>(() => ctx.DataTable).Message);
            }
        }

        [Fact]
        public void ExcelFileToTableKeepsTheUsedRangeWithItsMergesAndHiddenColumns()
        {
            var wb = new XSSFWorkbook();
            ISheet sheet = wb.CreateSheet("Data");
            // NPOI indices are 0-based, so the used range starts at sheet row 1, column 1, and
            // that cell becomes t[1,1].
            sheet.CreateRow(1).CreateCell(1).SetCellValue("Title");
            // The merge covers 0-based columns 1..3, which are table columns 1..3, so t[1,1].ColTo
            // is 3.
            sheet.AddMergedRegion(new CellRangeAddress(1, 1, 1, 3));
            IRow row = sheet.CreateRow(2);
            row.CreateCell(1).SetCellValue("East");
            row.CreateCell(2).SetCellValue(12.5);
            row.CreateCell(3).SetCellValue("x");
            // Sheet column 3 (0-based) is the third column of the used range, so ColumnsHidden is
            // {3}.
            sheet.SetColumnHidden(3, true);

            Table t = ActionBaseHandler.ExcelFileToTable(wb);

            Assert.Equal(2, t.RowCount);
            Assert.Equal(3, t.ColCount);
            Assert.Equal(0, t.HeadRowCount);
            Assert.Equal("Title", t[1, 1].Text);
            Assert.Equal(3, t[1, 1].ColTo);
            Assert.Equal("12.5", t[2, 2].Text);
            Assert.Equal(new List<int> { 3 }, t.ColumnsHidden);
        }

        /// <summary>The host's part that the data path reads: the document's parameter values.</summary>
        private class Handler : ActionBaseHandler
        {
            /// <summary>
            /// A single Doc is kept, so CurrentDoc returns the same instance each time, and the
            /// test can read back the parameters the context stored in it.
            /// </summary>
            private readonly Doc doc = new Doc();
            public override PluginType PluginType => PluginType.WordPlugin;
            public override DocumentData CurrentDoc => doc;
            public override bool CanDrop() => false;
            protected override bool CheckRegister() => false;
            public override string getFileExt() => ".docx";
            public override ConfigInfo getOpenDocConfig() => null;
            public override string SaveCurrentDocument(string fileName) => null;
            protected override string InsertImage(OperationContex ctx) => null;
            protected override string InsertRuleValue(OperationContex ctx) => null;
            protected override string InsertTable(OperationContex ctx) => null;
            protected override string ImportFragment(OperationContex ctx) => null;
            protected override string InsertChart(OperationContex ctx) => null;
            protected override bool IsValidBookmark(string name) => false;
            public override bool IsRegister => false;
            public override string UserName => null;
        }

        /// <summary>
        /// The document's property and XML storage do nothing, and getLongProperty always returns
        /// null.
        /// </summary>
        private class Doc : DocumentData
        {
            public override void setLongProperty(string name, string value) { }
            public override string getLongProperty(string name) => null;
            public override string GetCustomerXml() => null;
            public override void SetCustomerXml(string xml) { }
        }
    }
}
