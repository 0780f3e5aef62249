/*
 * Covers the Word add-in's session jobs and its OpenXmlTool. The session tests log in through
 * AddinHost, press ribbon buttons by id, read ribbon state through callbacks such as getEnabled
 * and getPressed, and script the dialogs that open. Settings, UI culture and a registry key that a
 * test changes are put back in finally blocks. The OpenXmlTool tests reach the tool through the
 * add-in assembly's entry point or by reflection. They build documents from table JSON or in
 * memory with the Open XML SDK, then check the written XML or the embedded workbook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Win32;
using A = DocumentFormat.OpenXml.Drawing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using S = DocumentFormat.OpenXml.Spreadsheet;
using W = DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.OfficeApi;
using Talsarix.Core;
using Talsarix.WebClient.Forms;
using WordAddInBase;
using WordAddInBase.Tree;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Word add-in's session jobs behind the licence: logout, settings, the task pane, About and
    /// the update check; and OpenXmlTool's command line and its table and chart updates.
    /// </summary>
    [Collection("ActionBaseHandler")]
    public class WordSessionTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly ServerFixture fixture;

        public WordSessionTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Any).GetValue(owner);
        }

        [Fact]
        public void LogoutWritesTheTreeAndParametersIntoTheDocumentAndEndsTheSession()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                // Logging in enables every session button checked here.
                Assert.All(new[] { "logoutBtn", "open", "save", "refreshBtn", "panelBtn" }, id => Assert.True((bool)office.Get("PelraVio2007." + id, "getEnabled")));
                AsyncTreeNode report = office.Node(false, "Sales analysis", "Regional sales", "Sales grid");
                // A clone of the catalogue's report node goes into the import tree, so logout has
                // an imported item to write out.
                office.Handler.getResourcePane().addTreeNodeToImportResourceTree((AsyncTreeNode)report.Clone());
                office.Handler.CurrentDoc.parametersValueDic["P_REGION"] = new List<string> { "North" };
                // A second client sharing the cookie container sees the same server session, so it
                // can tell afterwards whether logout ended it.
                var session = new AddinWebConnect { CookieContainer = office.Handler.WebConnect.CookieContainer };
                Assert.True(session.isLogged());

                Assert.Empty(office.Click("PelraVio2007.logoutBtn"));
                // Logout writes the import tree's node ids and the saved parameter values into the
                // document's single custom XML part.
                string xml = ((NetOffice.WordApi.Application)office.Application).ActiveDocument.CustomXMLParts.Cast<CustomXMLPart>().Single().XML;
                Assert.Contains("nodeId=\"" + report.NodeId + "\"", xml);
                Assert.Contains("<Parameter id=\"P_REGION\"><Value>North</Value></Parameter>", xml);
                Assert.False(session.isLogged());
                Assert.False(office.Panes.Single().Visible);
                // Afterwards, of these three buttons, only login is enabled.
                Assert.Equal(new object[] { true, false, false }, new[] { "loginBtn", "logoutBtn", "refreshBtn" }.Select(id => office.Get("PelraVio2007." + id, "getEnabled")));
            }
        }

        [Fact]
        public void SettingsAreSavedAndTheRibbonFollowsTheLanguage()
        {
            // Settings, resource language and UI culture are process-wide, so their values are
            // saved here and put back in finally, and later tests start unchanged.
            string language = AddinSettings.Instance.Language, texts = ResourceService.Language;
            int timeout = AddinSettings.Instance.TimeOut, readWrite = AddinSettings.Instance.ReadWriteTimeOut;
            var culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            using (AddinHost office = AddinHost.Word(fixture))
            {
                try
                {
                    office.LogIn();
                    // The invalidation count is taken before the dialog, so a rise shows that the
                    // ribbon was asked to redraw.
                    int invalidations = office.Invalidations;
                    office.OnDialog = form =>
                    {
                        var config = (ServerConfigControl)form.Controls["serverConfigControl"];
                        var login = (LoginControl)config.Controls["loginControl1"];
                        login.Controls["comboBoxServUrl"].Text = fixture.Server.Url;
                        login.Controls["textBoxUser"].Text = "analyst";
                        login.Controls["textBoxPassword"].Text = "secret1";
                        config.Controls["textBoxTimeOut"].Text = "45";
                        config.Controls["textBoxReadWriteTimeOut"].Text = "200";
                        ((ComboBox)config.Controls["talsarixComboBoxLanguage"]).SelectedIndex = 3;
                        ((Button)form.Controls["buttonOK"]).PerformClick();
                    };
                    // The settings dialog's title is the only text returned; index 3 of the
                    // language list saves as en, which relabels the login button Log In.
                    Assert.Equal(new[] { "设置" }, office.Click("PelraVio2007.configBtn"));

                    // A separate AddinSettings instance shows that the values were saved, not only
                    // held by the shared instance.
                    var next = new AddinSettings();
                    Assert.Equal(new[] { fixture.Server.Url, "analyst", "secret1" }, new[] { next.ReadServInfo().serverURL, next.ReadServInfo().userName, next.ReadServInfo().password });
                    Assert.Equal(new object[] { 45, 200, "en" }, new object[] { next.TimeOut, next.ReadWriteTimeOut, next.Language });
                    Assert.Equal("Log In", office.Get("PelraVio2007.loginBtn", "getLabel"));
                    Assert.True(office.Invalidations > invalidations);
                }
                finally
                {
                    AddinSettings.Instance.Language = language;
                    AddinSettings.Instance.TimeOut = timeout;
                    AddinSettings.Instance.ReadWriteTimeOut = readWrite;
                    ResourceService.Language = texts;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                }
            }
        }

        [Fact]
        public void PanelButtonTogglesThePaneWithTheCatalogueAndTheImportTree()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                _CustomTaskPane pane = office.Panes.Single();
                // Click with false or true sets the toggle's pressed state, and both the pane's
                // visibility and the ribbon's getPressed follow it.
                office.Click("PelraVio2007.panelBtn", false);
                Assert.False(pane.Visible);
                Assert.False((bool)office.Get("PelraVio2007.panelBtn", "getPressed"));
                office.Click("PelraVio2007.panelBtn", true);
                Assert.True(pane.Visible);
                Assert.True((bool)office.Get("PelraVio2007.panelBtn", "getPressed"));

                AsyncTreeNode project = office.Node(false, "Sales analysis");
                AsyncTreeNode folder = project.Nodes.Cast<AsyncTreeNode>().Single(n => n.Text == "Regional sales");
                // An unexpanded folder shows a single temp child; expanding it loads its four
                // reports.
                Assert.Equal(new[] { "temp" }, folder.Nodes.Cast<TreeNode>().Select(n => n.Text));
                folder.Expand();
                Assert.Equal(new[] { "Sales by region", "Sales grid", "Sales chart", "Sales map" }, folder.Nodes.Cast<TreeNode>().Select(n => n.Text));
                // Each report offers six display kinds, in this order.
                Assert.Equal(new[] { "PARAM", "GRID", "CALCULATE_RULE", "PICKDATA", "EXCEL_CHART", "IMAGE" },
                    ((AsyncTreeNode)folder.Nodes[0]).Nodes.Cast<AsyncTreeNode>().Select(n => n.DisplayType.ToString()));
                // Browsing the catalogue adds nothing to the document's import tree.
                Assert.Empty(office.Handler.getResourcePane().getImportResourceTree().Nodes);
            }
        }

        [Fact]
        public void ImportedMarkOfAReportTakesTheIconsOfItsType()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                var pane = office.Handler.getResourcePane();
                var report = new AsyncTreeNode("Cube") { NodeType = "BI3_OLAP_REPORT" };
                // Marked as imported, the image key is the node type with _CHECK appended;
                // unmarked, it is the bare node type.
                pane.SetNodeImageKey(report, true);
                Assert.Equal("BI3_OLAP_REPORT_CHECK", report.ImageKey);
                pane.SetNodeImageKey(report, false);
                Assert.Equal(report.NodeType, report.ImageKey);
            }
        }

        [Fact]
        public void AboutShowsTheServersLicenceAndPackage()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                var shown = new List<string>();
                office.OnDialog = form =>
                {
                    // Each licence grid row is read as name=value, and the server and build labels
                    // are appended after them, so those two labels are the list's last entries.
                    foreach (DataGridViewRow row in Field<DataGridView>(form, "licenseGrid").Rows)
                        shown.Add(row.Cells[0].Value + "=" + row.Cells[1].Value);
                    shown.Add(Field<Label>(form, "labelServer").Text);
                    shown.Add(Field<Label>(form, "labelBuild").Text);
                };
                office.Click("PelraVio2007.aboutBtn");
                Assert.Contains(shown, s => s.EndsWith("=Sample Company"));
                Assert.Contains(shown, s => s.EndsWith("Report Server (stand-in) 1.0.0\r\n2026-12-14"));
                // No label may keep a {0} placeholder, which would mean its format arguments were
                // never filled.
                Assert.All(shown.Skip(shown.Count - 2), label => Assert.DoesNotContain("{0}", label));
            }
        }

        [Fact]
        public void CheckUpdateOffersTheNewerVersionOrSaysItIsTheLatest()
        {
            const string uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\PelraVioTest";
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                // With no uninstall entry present, the check answers with the add-in's display
                // name.
                Assert.Equal(new[] { "Talsarix Office for MS" }, office.Click("PelraVio2007.checkUpdate"));
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(uninstall))
                {
                    key.SetValue("DisplayName", "Talsarix Office for MS");
                    key.SetValue("DisplayVersion", "1.0.1.0");
                }
                try
                {
                    Assert.Equal(new[] { PelraVio.Resources.ExcelAddin_AutoUpdater_LatestVersion }, office.Click("PelraVio2007.checkUpdate"));
                }
                finally
                {
                    // The key is deleted in finally so the current user's registry is not left
                    // changed.
                    Registry.CurrentUser.DeleteSubKeyTree(uninstall);
                }
            }
        }

        [Fact]
        public void OpenXmlToolCommandLineBuildsAndUpdatesATable()
        {
            // A fresh directory per run keeps runs apart; it is removed with its files in finally.
            string dir = Path.Combine(Path.GetTempPath(), "OpenXmlTool-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string json = Path.Combine(dir, "t.json"), built = Path.Combine(dir, "bt.xml"), updated = Path.Combine(dir, "ut.xml");
                // One 2 by 2 table with a single header row, each cell given by its row and its
                // from and to columns; Json.NET accepts the single quotes.
                File.WriteAllText(json, "[{'RowCount':2,'ColCount':2,'HeadRowCount':1,'Cells':[[{'Row':1,'ColFrom':1,'ColTo':1,'Text':'Region'},{'Row':1,'ColFrom':2,'ColTo':2,'Text':'Sales'}],"
                    + "[{'Row':2,'ColFrom':1,'ColTo':1,'Text':'North'},{'Row':2,'ColFrom':2,'ColTo':2,'Text':'120'}]]}]");
                // The entry point is the tool's command line: -bt builds table XML from JSON, -ut
                // updates an earlier built file, and 0 means success.
                MethodInfo main = typeof(PelraVio.WordAddin).Assembly.EntryPoint;
                Assert.Equal(0, main.Invoke(null, new object[] { new[] { "-bt", json, built } }));
                Assert.Contains("<w:t>North</w:t>", File.ReadAllText(built));
                // North becomes South in the JSON, so the update's output must carry the new text.
                File.WriteAllText(json, File.ReadAllText(json).Replace("North", "South"));
                Assert.Equal(0, main.Invoke(null, new object[] { new[] { "-ut", json, updated, built } }));
                Assert.Contains("<w:t>South</w:t>", File.ReadAllText(updated));
                // GetPackageStream turns each flat XML file back into package bytes, which the
                // SDK's validator checks against Office 2010 rules.
                foreach (string xml in new[] { built, updated })
                    using (var word = WordprocessingDocument.Open(new MemoryStream((byte[])main.DeclaringType.GetMethod("GetPackageStream").Invoke(null, new object[] { File.ReadAllText(xml) })), false))
                        Assert.Empty(new DocumentFormat.OpenXml.Validation.OpenXmlValidator(FileFormatVersions.Office2010).Validate(word));
                // An unknown switch returns 1.
                Assert.Equal(1, main.Invoke(null, new object[] { new[] { "-xx" } }));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A table of Word's whose vertical merge continues in a valueless vMerge: the update writes
        /// the merge's first cell and leaves its continuation empty.
        /// </summary>
        [Fact]
        public void OpenXmlToolUpdateLeavesTheContinuationOfAVerticalMerge()
        {
            string dir = Path.Combine(Path.GetTempPath(), "OpenXmlTool-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string json = Path.Combine(dir, "t.json"), built = Path.Combine(dir, "bt.xml"), updated = Path.Combine(dir, "ut.xml");
                // A 3 by 2 table whose first column merges rows 2 and 3 vertically.
                var table = new Talsarix.WebClient.Data.Table(3, 2);
                table.Merge(table[2, 1], table[3, 1]);
                File.WriteAllText(json, Newtonsoft.Json.JsonConvert.SerializeObject(new[] { table }));
                MethodInfo main = typeof(PelraVio.WordAddin).Assembly.EntryPoint;
                Assert.Equal(0, main.Invoke(null, new object[] { new[] { "-bt", json, built } }));
                // In WordprocessingML a vMerge with no val also means continue, so this bare form
                // must be handled like the explicit one.
                File.WriteAllText(built, File.ReadAllText(built).Replace("<w:vMerge w:val=\"continue\" />", "<w:vMerge />"));
                table[2, 1].Text = "North";
                table[3, 1].Text = "South";
                File.WriteAllText(json, Newtonsoft.Json.JsonConvert.SerializeObject(new[] { table }));
                Assert.Equal(0, main.Invoke(null, new object[] { new[] { "-ut", json, updated, built } }));
                string xml = File.ReadAllText(updated);
                Assert.Contains("<w:t>North</w:t>", xml);
                // The continuation cell gets no text, so South, though set in the JSON, never
                // appears.
                Assert.DoesNotContain("South", xml);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A chart whose workbook holds a text row below the new table's rows: the update leaves
        /// that row's text as it was.
        /// </summary>
        [Fact]
        public void OpenXmlToolChartUpdateKeepsTheTextBelowTheTable()
        {
            // Builds in memory a minimal document whose one chart points to an embedded workbook
            // of four rows: a header, then Q1 10, Q2 20 and Q3 30.
            var doc = new MemoryStream();
            using (var word = WordprocessingDocument.Create(doc, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = word.AddMainDocumentPart();
                ChartPart chart = main.AddNewPart<ChartPart>();
                EmbeddedPackagePart book = chart.AddEmbeddedPackagePart("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                using (Stream stream = book.GetStream())
                using (var excel = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
                {
                    WorkbookPart wb = excel.AddWorkbookPart();
                    WorksheetPart ws = wb.AddNewPart<WorksheetPart>();
                    // Shared strings are indexed 0 to 4 as Quarter, Sales, Q1, Q2, Q3, and text
                    // cells hold these indexes.
                    wb.AddNewPart<SharedStringTablePart>().SharedStringTable = new S.SharedStringTable(new[] { "Quarter", "Sales", "Q1", "Q2", "Q3" }.Select(t => new S.SharedStringItem(new S.Text(t))));
                    Func<string, string, S.Cell> text = (r, i) => new S.Cell { CellReference = r, DataType = S.CellValues.SharedString, CellValue = new S.CellValue(i) };
                    ws.Worksheet = new S.Worksheet(new S.SheetData(
                        new S.Row(text("A1", "0"), text("B1", "1")) { RowIndex = 1 },
                        new S.Row(text("A2", "2"), new S.Cell { CellReference = "B2", CellValue = new S.CellValue("10") }) { RowIndex = 2 },
                        new S.Row(text("A3", "3"), new S.Cell { CellReference = "B3", CellValue = new S.CellValue("20") }) { RowIndex = 3 },
                        new S.Row(text("A4", "4"), new S.Cell { CellReference = "B4", CellValue = new S.CellValue("30") }) { RowIndex = 4 }));
                    wb.Workbook = new S.Workbook(new S.Sheets(new S.Sheet { Name = "Sheet1", SheetId = 1, Id = wb.GetIdOfPart(ws) }));
                }
                // ExternalData ties the chart to the embedded workbook by its relationship id.
                chart.ChartSpace = new C.ChartSpace(new C.Chart(), new C.ExternalData { Id = chart.GetIdOfPart(book) });
                main.Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Drawing(new DW.Inline(new A.Graphic(
                    new A.GraphicData(new C.ChartReference { Id = main.GetIdOfPart(chart) }) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/chart" })))))));
            }
            Type tool = typeof(PelraVio.WordAddin).Assembly.GetType("PelraVio.OpenXml.OpenXmlTool");
            string flat;
            using (var word = WordprocessingDocument.Open(new MemoryStream(doc.ToArray()), false))
                flat = tool.GetMethod("OpcToFlatOpc").Invoke(null, new[] { word.GetType().GetProperty("Package").GetValue(word) }).ToString();
            var table = new Talsarix.WebClient.Data.Table(3, 2);
            // Fills the 3 by 2 table row by row: index i goes to row i / 2 and column i % 2, so i
            // = 4 and 5 put Q2 and 21 in the third row; ToList forces the lazy Select to run.
            new[] { "Quarter", "Sales", "Q1", "11", "Q2", "21" }.Select((t, i) => table.Cells[i / 2][i % 2].Text = t).ToList();
            // UpdateChart is an instance method, and CreateInstance with true also accepts a
            // non-public constructor.
            string result = (string)tool.GetMethod("UpdateChart", new[] { typeof(Talsarix.WebClient.Data.Table[]), typeof(string) }).Invoke(Activator.CreateInstance(tool, true), new object[] { new[] { table }, flat });
            using (var word = WordprocessingDocument.Open(new MemoryStream((byte[])tool.GetMethod("GetPackageStream").Invoke(null, new object[] { result })), false))
            using (var excel = SpreadsheetDocument.Open(word.MainDocumentPart.ChartParts.Single().EmbeddedPackagePart.GetStream(), false))
            {
                var strings = excel.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<S.SharedStringItem>().Select(t => t.InnerText).ToList();
                // Cells come flattened as A1, B1, A2 and so on, so indexes 2, 4 and 6 are A2, A3
                // and A4; the table's two data rows rewrite A2 and A3, while A4 must still read
                // Q3.
                var cells = excel.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<S.Cell>().ToList();
                Assert.Equal(new[] { "Q1", "Q2", "Q3" }, new[] { 2, 4, 6 }.Select(i => strings[int.Parse(cells[i].CellValue.Text)]));
            }
        }
    }
}
