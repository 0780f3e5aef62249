using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NLog;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Talsarix.WebClient;
using Talsarix.WebClient.Data;
using Talsarix.WebClient.Http;
using Talsarix.WebClient.Util;
using WordAddInBase.Tree;
using WordAddInBase.Util;

namespace WordAddInBase
{
    /// <summary>
    /// 一次插入或刷新所用的报表上下文: the report node, its server session (opened on first use
    /// through the service for its catalogue type), its parameters (set through the parameter
    /// panels of ActionBaseHandler), its data as tables, its files and pictures, and where the
    /// current insert stands. Dispose closes the session.
    /// </summary>
    public class OperationContex : IDisposable
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly WebConnect conn;
        private readonly Hashtable ht;
        private readonly WaitWindow win;
        private string guid = Guid.NewGuid().ToString();
        private int insertCount;
        private SessionService service;
        private Parameter[] parameters;
        private bool panelResult = true;
        private bool tableLoaded;
        private int tableSheet = -1;
        private Table dataTable;
        private Table mergedTable;
        private ReportField[] reportFields;
        private IWorkbook workBook;
        private string excelFile;
        private string wordFile;

        private OperationContex(AsyncTreeNode report, WebConnect conn, Hashtable ht, WaitWindow win)
        {
            ResNode = report;
            this.conn = conn;
            this.ht = ht ?? new Hashtable();
            this.win = win;
        }

        /// <summary>
        /// ht holds the parameter values of this run by report node id (see
        /// ActionBaseHandler.showParameterPanel); null starts with none.
        /// </summary>
        public static OperationContex CreateTable(AsyncTreeNode report, WebConnect conn, Hashtable ht, WaitWindow win = null)
        {
            return new OperationContex(report, conn, ht, win);
        }

        /// <summary>
        /// The report node given to CreateTable.
        /// </summary>
        public AsyncTreeNode ResNode { get; private set; }

        public AsyncTreeNode ControlNode { get; set; }

        public AsyncTreeNode RefreshNode { get; set; }

        public string BookmarkName { get; set; }

        public string RuleValue { get; set; }

        public ChartInfo ChartIndex { get; set; }

        /// <summary>
        /// The sheet of a spreadsheet report whose table DataTable holds.
        /// </summary>
        public int InsertSheetIndex { get; set; }

        /// <summary>
        /// How many sheets of this insert came before the current one. Each sheet's item gets a GUID
        /// of its own.
        /// </summary>
        public int InsertCount
        {
            get { return insertCount; }
            set
            {
                insertCount = value;
                guid = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// The GUID of the item being refreshed, or one made for this insert.
        /// </summary>
        public string GUID
        {
            get { return string.IsNullOrEmpty(ControlNode?.GUID) ? guid : ControlNode.GUID; }
        }

        /// <summary>
        /// The report's session; the first read opens it, and that may fail with the server's error.
        /// </summary>
        public SessionService Service
        {
            get
            {
                if (service == null)
                {
                    SessionService s = SessionServiceFactory.BuildService(ResNode.NodeType, conn);
                    s.OpenSession(ResNode.NodeId);
                    // A combined query has its parameter panel only once its simple report exists.
                    (s as CombinedQueryService)?.createSimpleReport();
                    service = s;
                }
                return service;
            }
        }

        /// <summary>
        /// The report's parameters. The first read sets their values through the parameter panel
        /// (from ht, or asking the user); showParameterPanelResult then tells whether that was done.
        /// </summary>
        public Parameter[] Params
        {
            get
            {
                if (parameters == null)
                {
                    ActionBaseHandler handler = ActionBaseHandler.ThisActionHandler;
                    if (Service is ManageReportService manage)
                    {
                        ManageSimpleReportBean[] beans;
                        if (manage.getReportType() == "COMPLEX_REPORT")
                        {
                            manage.openComplexReport();
                            beans = manage.simpleReportBeanList ?? new ManageSimpleReportBean[0];
                        }
                        else
                        {
                            beans = new[] { new ManageSimpleReportBean { clientId = manage.ClientId, parameterPanelId = manage.ParameterPanelService.ParameterPanelId, @params = manage.ParameterPanelService.getParameterList() } };
                        }
                        parameters = beans.SelectMany(b => b.@params ?? new Parameter[0]).ToArray();
                        panelResult = handler.showMangeReportParameterPanel(ResNode, beans, ResNode.RefreshType, ht, win);
                    }
                    else
                    {
                        parameters = Service.ParameterPanelService.getParameterList();
                        panelResult = handler.showParameterPanel(ResNode, Service.ParameterPanelService, parameters, ResNode.RefreshType, ht, win);
                    }
                }
                return parameters;
            }
        }

        /// <summary>
        /// False when the parameter panel was cancelled (or the run has no values for this report).
        /// </summary>
        public bool showParameterPanelResult
        {
            get
            {
                var p = Params;
                return panelResult;
            }
        }

        /// <summary>
        /// The data needs the parameters set; without them the operation is abandoned with the
        /// exception its callers take for that.
        /// </summary>
        private void CheckParams()
        {
            if (!showParameterPanelResult)
            {
                throw new Exception("showParameterPanel Exception");
            }
        }

        /// <summary>
        /// The report's data under its header rows (a simple report: one row of field names; a
        /// spreadsheet report: the table of sheet InsertSheetIndex); null when there is none.
        /// </summary>
        public Table DataTable
        {
            get
            {
                LoadTable();
                return dataTable;
            }
        }

        /// <summary>
        /// The same table as DataTable.
        /// </summary>
        public Table DataTableEx
        {
            get { return DataTable; }
        }

        /// <summary>
        /// A simple report's data under its multi-level headers, with their cells merged; null when
        /// the report has none.
        /// </summary>
        public Table MergedTable
        {
            get
            {
                LoadTable();
                return mergedTable;
            }
        }

        public bool HasTable
        {
            get { return DataTable != null; }
        }

        private void LoadTable()
        {
            SessionService s = Service;
            if (s is SpreadSheetReportModuleService)
            {
                if (tableSheet != InsertSheetIndex)
                {
                    SetDataTableEx(InsertSheetIndex);
                }
                return;
            }
            if (tableLoaded)
            {
                return;
            }
            CheckParams();
            if (s is ClientReportService client)
            {
                SetReportTable(client, client.ReportView);
            }
            else if (s is CombinedQueryService query)
            {
                ClientReportView view = query.createSimpleReport();
                SetReportTable(new ClientReportService(conn, view.clientId), view);
            }
            else if (s is InsightService insight)
            {
                insight.setPaging(false, 0);
                dataTable = DataTableUtil.generateTableData(insight.getCellData(1), MultiHeads(insight.getMultiHeader()));
            }
            else if (s is OlapQueryService olap)
            {
                dataTable = DataTableUtil.GetTable(olap.ExecuteQuery());
            }
            else if (s is DashboardService dashboard)
            {
                dataTable = ChartTable(dashboard.getChartData());
            }
            else if (s is ManageReportService)
            {
                dataTable = ActionBaseHandler.ExcelFileToTable(WorkBook);
            }
            tableLoaded = true;
        }

        /// <summary>
        /// All rows of a simple report on one page; the view gives the fields and headers.
        /// </summary>
        private void SetReportTable(ClientReportService client, ClientReportView view)
        {
            client.setRowsPerPage(Math.Max(client.getTotalRows(), 1));
            CellData[][] cells = client.getRawReportData(1);
            reportFields = view.reportBean.fields;
            dataTable = DataTableUtil.generateTableData(cells, new ClientReportView { reportBean = view.reportBean });
            if (!string.IsNullOrEmpty(view.multiHeaders))
            {
                mergedTable = DataTableUtil.generateTableData(cells, view);
            }
        }

        /// <summary>
        /// The header levels of each column, from the server's JSON (one array per column, top level
        /// first, of {id, label, fieldid, fieldlabel}).
        /// </summary>
        private static List<MultiHead[]> MultiHeads(object json)
        {
            JArray columns = json is string text ? JArray.Parse(text) : JArray.FromObject(json);
            return columns.Cast<JArray>().Select(c => c.Select((h, i) => new MultiHead
            {
                Id = (string)h["id"],
                Label = (string)h["label"],
                Fieldid = (string)h["fieldid"],
                Fieldlabel = (string)h["fieldlabel"],
                Isleaf = i == c.Count - 1
            }).ToArray()).ToList();
        }

        private static Table ChartTable(DashboardCharData data)
        {
            var table = new Table(data.rowCount + 1, data.colCount);
            table.Heads = data.fields.Select(f => f.alias).ToArray();
            for (int c = 1; c <= data.colCount; c++)
            {
                table[1, c].Text = data.fields[c - 1].alias;
                for (int r = 1; r <= data.rowCount; r++)
                {
                    ChartCellData cell = data.data[(r - 1) * data.colCount + c - 1];
                    table[r + 1, c].Value = cell.value;
                    table[r + 1, c].Text = cell.displayValue;
                }
            }
            return table;
        }

        /// <summary>
        /// The fields (columns) of the report's data.
        /// </summary>
        public ReportField[] ReportFields
        {
            get
            {
                Table t = DataTable;
                if (reportFields != null)
                {
                    return reportFields;
                }
                if (t == null)
                {
                    return new ReportField[0];
                }
                return Enumerable.Range(1, t.ColCount)
                    .Select(c => t.Heads != null && c <= t.Heads.Length ? t.Heads[c - 1] : t[1, c].GetDisplayValue())
                    .Select(h => new ReportField { id = h, alias = h }).ToArray();
            }
        }

        /// <summary>
        /// The 1-based columns of the fields chosen for the refreshed chart; null for all of them.
        /// </summary>
        public int[] GetChartFieldsIndex()
        {
            string[] chosen = RefreshNode?.ChartFields;
            if (chosen == null)
            {
                return null;
            }
            ReportField[] fields = ReportFields;
            return chosen.Select(k => Array.FindIndex(fields, f => f.id == k || f.alias == k) + 1).Where(i => i > 0).ToArray();
        }

        /// <summary>
        /// The parameter values of this run for the report, as the exports take them: keyed by the
        /// report's parameter ids, a key that is no id matched as showParameterPanel does (the name
        /// after its last '.', then the alias held with the values).
        /// </summary>
        private Dictionary<string, string[]> ParamValues()
        {
            var values = new Dictionary<string, string[]>();
            if (ht[ResNode.NodeId] is Hashtable table)
            {
                foreach (DictionaryEntry e in table)
                {
                    if (e.Value is List<string> v && v.Count >= 2)
                    {
                        string key = (string)e.Key;
                        Parameter p = Params.FirstOrDefault(q => q.id == key) ?? Params.FirstOrDefault(q => q.name == key.Substring(key.LastIndexOf('.') + 1))
                            ?? Params.FirstOrDefault(q => v.Count > 2 && q.alias == v[2]);
                        values[p?.id ?? key] = new[] { v[0], v[1] };
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// The workbook of a report exported to Excel (spreadsheet and manage reports); null for
        /// other reports.
        /// </summary>
        public IWorkbook WorkBook
        {
            get
            {
                if (workBook == null && (Service is SpreadSheetReportModuleService || Service is ManageReportService))
                {
                    using (var fs = File.OpenRead(ExcelFile))
                    {
                        workBook = WorkbookFactory.Create(fs);
                    }
                }
                return workBook;
            }
        }

        /// <summary>
        /// The report as an Excel file: the server's export where the report has one, else its
        /// table written to a workbook.
        /// </summary>
        public string ExcelFile
        {
            get
            {
                if (excelFile == null)
                {
                    SessionService s = Service;
                    if (s is SpreadSheetReportModuleService sheets)
                    {
                        CheckParams();
                        excelFile = sheets.exportToExcel(ParamValues());
                    }
                    else if (s is ManageReportService manage)
                    {
                        CheckParams();
                        excelFile = manage.exportToExcel();
                    }
                    else
                    {
                        excelFile = WriteExcel(MergedTable ?? DataTable);
                    }
                }
                return excelFile;
            }
        }

        private static string WriteExcel(Table table)
        {
            var wb = new XSSFWorkbook();
            ISheet sheet = wb.CreateSheet();
            for (int r = 1; table != null && r <= table.RowCount; r++)
            {
                IRow row = sheet.CreateRow(r - 1);
                for (int c = 1; c <= table.ColCount; c++)
                {
                    Cell cell = table[r, c];
                    NPOI.SS.UserModel.ICell sheetCell = row.CreateCell(c - 1);
                    if (cell.Value is double || cell.Value is int || cell.Value is long)
                    {
                        sheetCell.SetCellValue(Convert.ToDouble(cell.Value));
                    }
                    else
                    {
                        sheetCell.SetCellValue(cell.GetDisplayValue());
                    }
                    // A merge is kept on its first column; vertical ones run over the Continue rows.
                    int lastRow = r;
                    if (cell.VerticalMerge == VMerge.Start && cell.ColFrom == c)
                    {
                        while (lastRow < table.RowCount && table[lastRow + 1, c].VerticalMerge == VMerge.Continue)
                        {
                            lastRow++;
                        }
                    }
                    if (cell.ColFrom == c && (cell.ColTo > c || lastRow > r))
                    {
                        sheet.AddMergedRegion(new CellRangeAddress(r - 1, lastRow - 1, c - 1, cell.ColTo - 1));
                    }
                }
            }
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            using (var fs = File.Create(path))
            {
                wb.Write(fs);
            }
            return path;
        }

        /// <summary>
        /// A spreadsheet report's sheet exported to Word (the file InsertTable puts in); null for
        /// other reports.
        /// </summary>
        public string WordFile
        {
            get
            {
                if (wordFile == null && Service is SpreadSheetReportModuleService)
                {
                    ReInitWordFile(InsertSheetIndex);
                }
                return wordFile;
            }
        }

        /// <summary>
        /// Exports the spreadsheet report's sheet to Word again and makes it the current sheet.
        /// </summary>
        public void ReInitWordFile(int sheetIndex)
        {
            CheckParams();
            InsertSheetIndex = sheetIndex;
            wordFile = ((SpreadSheetReportModuleService)Service).exportToWordActiveSheet(ParamValues(), sheetIndex.ToString());
        }

        /// <summary>
        /// Makes the sheet current and loads its table; null when the sheet has no data.
        /// </summary>
        public Table SetDataTableEx(int sheetIndex)
        {
            InsertSheetIndex = sheetIndex;
            dataTable = ActionBaseHandler.ExcelFileToTable(WorkBook, sheetIndex);
            tableSheet = sheetIndex;
            return dataTable;
        }

        /// <summary>
        /// Makes the refreshed item's sheet the current one.
        /// </summary>
        public void CheckChangeToNodeSheetTable()
        {
            if (Service is SpreadSheetReportModuleService && !string.IsNullOrEmpty(RefreshNode?.SheetName))
            {
                int index = WorkBook.GetSheetIndex(RefreshNode.SheetName);
                if (index >= 0)
                {
                    InsertSheetIndex = index;
                }
            }
        }

        /// <summary>
        /// Asks for one sheet of the spreadsheet report (a workbook of one sheet asks nothing);
        /// false when cancelled.
        /// </summary>
        public bool GetSheetIndex(ref string sheetName, ref int sheetIndex)
        {
            List<int> chosen = ChooseSheets(false);
            if (chosen == null)
            {
                return false;
            }
            sheetIndex = chosen[0];
            sheetName = WorkBook.GetSheetName(sheetIndex);
            return true;
        }

        /// <summary>
        /// Asks for the sheets of the spreadsheet report to insert; false when cancelled.
        /// </summary>
        public bool GetSheetIndex(ref List<int> sheetIndexs)
        {
            List<int> chosen = ChooseSheets(true);
            if (chosen == null)
            {
                return false;
            }
            sheetIndexs = chosen;
            return true;
        }

        private List<int> ChooseSheets(bool many)
        {
            IWorkbook wb = WorkBook;
            if (wb.NumberOfSheets == 1)
            {
                return new List<int> { 0 };
            }
            if (win != null)
            {
                win.Visible = false;
            }
            try
            {
                using (var form = new SheetSelectForm(wb, many, ResNode.NodeAlias))
                {
                    return form.ShowDialog() == DialogResult.OK && form.Selected.Count > 0 ? form.Selected : null;
                }
            }
            finally
            {
                if (win != null)
                {
                    win.Visible = true;
                }
            }
        }

        /// <summary>
        /// The picture of a chart of the report (for a spreadsheet report: of sheet chart.Index; a
        /// dashboard has one picture) in a temporary file.
        /// </summary>
        public string GetImageFile(ChartInfo chart)
        {
            CheckParams();
            SessionService s = Service;
            if (s is ClientReportService client)
            {
                return client.getImage(chart.ID, chart.Index);
            }
            if (s is CombinedQueryService query)
            {
                return new ClientReportService(conn, query.createSimpleReport().clientId).getImage(chart.ID, chart.Index);
            }
            if (s is InsightService insight)
            {
                return insight.getImage(chart.ID, chart.Index);
            }
            if (s is OlapQueryService olap)
            {
                return olap.getImage(chart.ID, chart.Index);
            }
            if (s is DashboardService dashboard)
            {
                Size size = dashboard.ChartSize;
                return dashboard.getImage(size.Width, size.Height);
            }
            if (s is SpreadSheetReportModuleService sheets)
            {
                return sheets.exportToImage(ParamValues(), chart.Index.ToString());
            }
            return null;
        }

        /// <summary>
        /// Asks where the referenced value of item comes from (a cell of the data or a parameter)
        /// and takes it: ResNode gets the rule and parameter, RuleValue the value, BookmarkName the
        /// new item's name. Null when cancelled.
        /// </summary>
        public CalculateRule CreateRule(AsyncTreeNode item, AsyncTreeNode reportNode, AsyncTreeNode importNode)
        {
            ActionBaseHandler handler = ActionBaseHandler.ThisActionHandler;
            Parameter[] reportParams = Params;
            if (win != null)
            {
                win.Visible = false;
            }
            try
            {
                using (var form = new CalculateRuleForm(ResNode, item, reportParams, DataTableEx))
                {
                    form.IsEditParam = item.DisplayType == ReportDisplayType.PARAM;
                    if (form.ShowDialog() != DialogResult.OK)
                    {
                        return null;
                    }
                    CalculateRule rule = form.getCalculateRule();
                    rule.param = form.SelectParam;
                    ResNode.Rule = rule;
                    ResNode.Param = reportNode.Param = form.SelectParam;
                    RuleValue = handler.getRuleValue(rule.type == CalculateRuleType.PARAMETER ? null : MergedTable ?? DataTable, rule);
                    BookmarkName = BookmarkUtil.EncodeBookmark(item, importNode, Resources.ExtractNum);
                    return rule;
                }
            }
            finally
            {
                if (win != null)
                {
                    win.Visible = true;
                }
            }
        }

        public void Dispose()
        {
            if (service != null)
            {
                try
                {
                    service.CloseSession();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                service = null;
            }
        }

        /// <summary>
        /// 选择工作表: the sheets of a workbook, one or several to choose.
        /// </summary>
        private class SheetSelectForm : FormBase
        {
            private readonly ListBox listSheets = new ListBox();

            public SheetSelectForm(IWorkbook wb, bool many, string title)
            {
                var buttonOK = new Button { Text = Resources.OK, DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(152, 222), Size = new Size(75, 25) };
                var buttonCancel = new Button { Text = Resources.Cancel, DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(233, 222), Size = new Size(75, 25) };
                listSheets.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                listSheets.IntegralHeight = false;
                listSheets.Location = new Point(12, 12);
                listSheets.Size = new Size(296, 200);
                listSheets.SelectionMode = many ? SelectionMode.MultiExtended : SelectionMode.One;
                for (int i = 0; i < wb.NumberOfSheets; i++)
                {
                    listSheets.Items.Add(wb.GetSheetName(i));
                }
                listSheets.SelectedIndex = wb.ActiveSheetIndex;
                listSheets.DoubleClick += (s, e) => DialogResult = DialogResult.OK;
                AcceptButton = buttonOK;
                CancelButton = buttonCancel;
                BackColor = GlobalConfig.DialogBackColor;
                ClientSize = new Size(320, 259);
                Controls.Add(listSheets);
                Controls.Add(buttonOK);
                Controls.Add(buttonCancel);
                MaximizeBox = false;
                MinimizeBox = false;
                ShowIcon = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterScreen;
                Text = title;
            }

            public List<int> Selected
            {
                get { return listSheets.SelectedIndices.Cast<int>().ToList(); }
            }
        }
    }
}
