/*
 * Checks the web client's services against one server shared by the whole class through
 * IClassFixture, and its pure helpers without any server. Connect logs in and asserts success, so
 * a login failure stops a test at once. The export test expects each service to throw on an error
 * answer, and the thread test expects a call made after logout to succeed. The remaining tests
 * feed hand-made catalogue, analysis and report data into CatalogElementCache, TreeData and
 * DataTableUtil, whose Table is indexed from 1 by row then column, and walk JSON through JsonUtil
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talsarix.WebClient;
using Talsarix.WebClient.Data;
using Talsarix.WebClient.Http;
using Talsarix.WebClient.Util;
using Xunit;

public class WebClientTests : IClassFixture<Tests.ServerFixture>
{
    private readonly Tests.ServerFixture fixture;

    public WebClientTests(Tests.ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    private WebConnect Connect()
    {
        var conn = new WebConnect();
        conn.updateServerInfo(new ServerInfo { serverURL = fixture.Server.Url, userName = "admin", password = "admin123" });
        Assert.True(conn.login());
        return conn;
    }

    /// <summary>
    /// Exists only to reach the inherited static exportToExcel through a subclass.
    /// </summary>
    private class ManageExport : ManageReportService
    {
        public ManageExport(WebConnect conn) : base(conn) { }

        public static string Run(WebConnect conn) { return exportToExcel(conn, "none"); }
    }

    [Fact]
    public void AFailedExportThrowsInsteadOfReturningAFile()
    {
        WebConnect conn = Connect();
        // No such report is open on the server, so each export is answered with an error status.
        Assert.Throws<WebException>(() => new ClientReportService(conn, "none").getImage("c", 0));
        Assert.Throws<WebException>(() => new DashboardService(conn).getImage(10, 10));
        // Without an open query the insight export has no client id to send.
        Assert.ThrowsAny<Exception>(() => new InsightService(conn).getImage("c", 0));
        Assert.Throws<WebException>(() => new OlapQueryService(conn).getImage("c", 0));
        var sheets = new SpreadSheetReportModuleService(conn);
        // Export is tried after opening a session on a report id; with empty parameters and type
        // NONE it must still throw.
        sheets.OpenSession("Iexcelreport000000000000000000008");
        Assert.Throws<WebException>(() => sheets.exportToType(new Dictionary<string, string[]>(), "NONE"));
        Assert.Throws<WebException>(() => ManageExport.Run(conn));
    }

    [Fact]
    public void ACallOnAnotherThreadLogsInAgainWhenTheSessionHasEnded()
    {
        WebConnect conn = Connect();
        conn.logout();
        Exception error = null;
        // The exception is stored rather than left unhandled, since an unhandled exception on that
        // thread would end the process instead of failing the test.
        var thread = new Thread(() =>
        {
            try { new CatalogService(conn).getRootElements(); }
            catch (Exception e) { error = e; }
        });
        thread.Start();
        thread.Join();
        // No error means the call after logout logged in again on its own.
        Assert.Null(error);
    }

    [Fact]
    public void CachedTreeKeepsTheChildrenInTheirOrder()
    {
        var cache = new CatalogElementCache();
        // Children are stored out of order; BuildTree must sort them by order, giving a(0), b(1),
        // c(2).
        cache.Trees["p"] = new List<ICatalogElement> { new ICatalogElement { id = "b", order = 1 }, new ICatalogElement { id = "a", order = 0 }, new ICatalogElement { id = "c", order = 2 } };
        TreeData root = new TreeData(new ICatalogElement { id = "p" }, new TreeNodeCache()).BuildTree(cache);
        Assert.Equal(new[] { "a", "b", "c" }, root.Children.ConvertAll(c => c.Node.id));
    }

    [Fact]
    public void AnalysisResultWithoutRowsBecomesAHeaderRow()
    {
        var result = new IResult
        {
            cells = new List<ICell>(),
            axes = new[] { new IAxis { positions = new List<IPosition> { new IPosition { members = new[] { new IMember { caption = "Sales" } } } } } },
            levelInfos = new[] { new LevelInfo { alias = "Year" } },
            columnSize = 1,
        };
        // With no cells, the level alias and the axis member become the headers, and the table has
        // only that one row.
        Table t = DataTableUtil.GetTable(result);
        Assert.Equal(new[] { "Year", "Sales" }, t.Heads);
        Assert.Equal(1, t.RowCount);
    }

    // A report as openQuery returns it: fields A, B, C; A and B share the top header "Group",
    // C has one header spanning both levels. The header arrays come in a different order from
    // the fields.
    const string ReportJson = @"{""clientId"":""c1"",""reportBean"":{""id"":""r1"",""fields"":[
        {""id"":""fa"",""alias"":""A""},{""id"":""fb"",""alias"":""B""},{""id"":""fc"",""alias"":""C""}]},
        ""multiHeaders"":""[[{\""id\"":\""c\"",\""label\"":\""C\"",\""fieldid\"":\""fc\"",\""fieldlabel\"":\""C\""},{\""id\"":\""c\"",\""label\"":\""C\"",\""fieldid\"":\""fc\"",\""fieldlabel\"":\""C\""}],
          [{\""id\"":\""g\"",\""label\"":\""Group\"",\""fieldid\"":\""fa\""},{\""id\"":\""a\"",\""label\"":\""a\"",\""fieldid\"":\""fa\"",\""fieldlabel\"":\""A\""}],
          [{\""id\"":\""g\"",\""label\"":\""Group\"",\""fieldid\"":\""fb\""},{\""id\"":\""b\"",\""label\"":\""b\"",\""fieldid\"":\""fb\"",\""fieldlabel\"":\""B\""}]]""}";

    const string RowsJson = @"[[{""type"":""STRING"",""stringValue"":""x"",""displayValue"":""x""},
        {""type"":""DOUBLE"",""doubleValue"":1.5,""displayValue"":""1.50""},
        {""type"":""INTEGER"",""intValue"":7,""displayValue"":""7""}]]";

    [Fact]
    public void MultiHeaderReportBecomesTableWithMergedHeaders()
    {
        var view = JsonConvert.DeserializeObject<ClientReportView>(ReportJson);
        var rows = JsonConvert.DeserializeObject<CellData[][]>(RowsJson);

        // Two header rows plus the one data row give RowCount 3.
        Table t = DataTableUtil.generateTableData(rows, view);

        Assert.Equal(3, t.RowCount);
        Assert.Equal(2, t.HeadRowCount);
        Assert.Equal(new[] { "A", "B", "C" }, t.Heads);
        // "Group" spans columns 1-2 on the top row; the leaves show the field labels.
        Assert.Equal("Group", t[1, 1].Text);
        Assert.Equal(2, t[1, 1].ColTo);
        Assert.Equal(new[] { "A", "B" }, new[] { t[2, 1].Text, t[2, 2].Text });
        // C spans both header rows.
        Assert.Equal("C", t[1, 3].Text);
        Assert.Equal(VMerge.Start, t[1, 3].VerticalMerge);
        Assert.Equal(VMerge.Continue, t[2, 3].VerticalMerge);
        Assert.Equal(VMerge.NotMerged, t[1, 1].VerticalMerge);
        // Data rows keep the typed value and the display text.
        Assert.Equal(1.5, t[3, 2].Value);
        Assert.Equal("1.50", t[3, 2].GetDisplayValue());
        Assert.Equal(7, t[3, 3].Value);
    }

    [Fact]
    public void ReportWithoutMultiHeadersHasOneHeaderRowAndPadsShortRows()
    {
        var view = JsonConvert.DeserializeObject<ClientReportView>(ReportJson);
        // Without multiHeaders, the field aliases form the only header row.
        view.multiHeaders = null;
        var rows = JsonConvert.DeserializeObject<CellData[][]>(@"[[{""type"":""STRING"",""stringValue"":""x"",""displayValue"":""x""}]]");

        Table t = DataTableUtil.generateTableData(rows, view);

        Assert.Equal(1, t.HeadRowCount);
        Assert.Equal(new[] { "A", "B", "C" }, new[] { t[1, 1].Text, t[1, 2].Text, t[1, 3].Text });
        Assert.Equal("x", t[2, 1].Value);
        // The data row has one cell, so columns 2 and 3 are padded, and column 3 holds an empty
        // string.
        Assert.Equal(string.Empty, t[2, 3].Value);
    }

    [Fact]
    public void TableMergeMarksEveryRowOfABlock()
    {
        var t = new Table(3, 3);
        // The corners are given bottom-right first; the block still covers rows 1-2 and columns
        // 2-3, which shows on its left column.
        t.Merge(t[2, 3], t[1, 2]);

        // Only the block's rows are marked: row 1 restarts, row 2 continues, and row 3 stays
        // untouched with Null.
        Assert.Equal(new[] { VMerge.Restart, VMerge.Continue, VMerge.Null },
            new[] { t[1, 2].VerticalMerge, t[2, 2].VerticalMerge, t[3, 2].VerticalMerge });
        // ColTo 3 on rows 1 and 2 records that the block reaches column 3; row 3 keeps its own
        // column, 2.
        Assert.Equal(new[] { 3, 3, 2 }, new[] { t[1, 2].ColTo, t[2, 2].ColTo, t[3, 2].ColTo });
    }

    [Fact]
    public void JsonUtilFollowsPathsThroughObjectsArraysAndJsonText()
    {
        // componentDefine arrives as JSON text; GetJVal parses it on the way.
        Assert.Equal("h1", JsonUtil.GetJVal(@"{""hierarchy"":{""id"":""h1""}}", "hierarchy.id").ToString());
        var obj = JObject.Parse(@"{""a"":{""b"":[{""c"":5},{""c"":6,""d"":""{\""e\"":\""deep\""}""}]}}");
        // An index segment may be written as "[1]" or as "1".
        Assert.Equal(6, (int)(JToken)JsonUtil.GetJVal(obj, "a.b.[1].c"));
        // Field d holds JSON text, which is parsed so the path can go on to e.
        Assert.Equal("deep", JsonUtil.GetJVal(obj, "a.b.1.d.e").ToString());
        // A missing segment gives null rather than an exception.
        Assert.Null(JsonUtil.GetJVal(obj, "a.x.c"));
        // GetValeByJsonPath takes standard JSONPath with $ and bracket indexes.
        Assert.Equal(5, (int)(JToken)JsonUtil.GetValeByJsonPath(obj, "$.a.b[0].c"));
        // The recursive $..c matches both c fields, and PathsFrom gives them as normalised bracket
        // paths in document order.
        Assert.Equal(new[] { "$['a']['b'][0]['c']", "$['a']['b'][1]['c']" },
            JsonPath.JsonPathNode.PathsFrom(JsonUtil.SelectNodes(obj, "$..c")));
    }
}
