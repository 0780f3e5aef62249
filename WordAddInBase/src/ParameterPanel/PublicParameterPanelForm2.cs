/*
 * Builds one dialog of input controls for the parameters that several reports in a document share,
 * keyed by parameter name from dict.MergeParams. OpenDialog builds the controls once and then
 * shows the form modally. BuildControls finds each name's grid cell in the document layout, opens
 * a report session through OpenService (cached in contexts), and asks CreateControl for a control
 * of the matching kind. AddRow records that control in controls and controlParams. Afterwards
 * getReportsParametersValuesTable reads each control back by name and gives its value to every
 * report parameter of that name, and the sessions stay open until DisposeService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NLog;
using Talsarix.WebClient;
using Talsarix.WebClient.Http;
using Talsarix.WebClient.Util;
using WordAddInBase.Tree;

namespace WordAddInBase.ParameterPanel
{
    /// <summary>
    /// 公共参数面板：文档中若干报表的参数合在一个面板里，同名参数只显示一次。
    /// 打开时为每个报表打开会话，控件由 ParamControlBuilder 按第一个带有该参数的报表创建；
    /// 确定后每个报表的同名参数取同一个值。会话在 DisposeService 或 Dispose 时关闭。
    /// </summary>
    public class PublicParameterPanelForm2 : FormBase, IParamPanel, IParamContainer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly WebConnect conn;
        private readonly DocumentData doc;
        /// <summary>
        /// Read-only source of MergeParams (name to parameter), ReportParams (report node id to
        /// parameter id to parameter) and ReportNodes; this form never changes it.
        /// </summary>
        private readonly GlobalResObjDict dict;

        /// <summary>
        /// 报表节点 id 到打开其会话的上下文
        /// </summary>
        private readonly Dictionary<string, OperationContex> contexts = new Dictionary<string, OperationContex>();

        /// <summary>
        /// 参数名到控件，以及控件所用的参数
        /// </summary>
        private readonly Dictionary<string, Control> controls = new Dictionary<string, Control>();
        /// <summary>
        /// Holds the parameter each control was built from, which belongs to the first report that
        /// opened and may differ from the report a value is later given to.
        /// </summary>
        private readonly Dictionary<string, Parameter> controlParams = new Dictionary<string, Parameter>();

        private Panel panelParams;
        private Panel panelButtons;
        private Button buttonOK;
        private Button buttonCancel;
        /// <summary>
        /// Set after the first BuildControls, so reopening the dialog keeps the same controls and
        /// the values the user left in them instead of adding a second set to panelParams.
        /// </summary>
        private bool built;

        public PublicParameterPanelForm2(WebConnect conn, DocumentData doc, GlobalResObjDict dict)
        {
            this.conn = conn;
            this.doc = doc;
            this.dict = dict;
            InitializeComponent();
        }

        public bool hasParameter()
        {
            // True even when every merged name is hidden by the layout or gets no control.
            return dict.MergeParams.Count > 0;
        }

        public DialogResult OpenDialog()
        {
            if (!built)
            {
                BuildControls();
                built = true;
            }
            // The OK and Cancel buttons carry DialogResult values, so either one ends ShowDialog
            // with that result.
            return ShowDialog();
        }

        /// <summary>
        /// 报表节点 id 到 (参数 id 到 [值, 显示值])
        /// </summary>
        public Hashtable getReportsParametersValuesTable()
        {
            Hashtable result = new Hashtable();
            foreach (KeyValuePair<string, Dictionary<string, Parameter>> report in dict.ReportParams)
            {
                Hashtable values = new Hashtable();
                foreach (KeyValuePair<string, Parameter> param in report.Value)
                {
                    Control ctrl;
                    // A name with no control (hidden, no session opened, or unsupported type) is
                    // left out, but its report still gets a possibly empty table.
                    if (controls.TryGetValue(param.Value.name, out ctrl))
                    {
                        // One control serves every report: two reports each with a parameter named
                        // "region" under different ids both get this control's value.
                        values[param.Key] = ParamControlBuilder.GetValue(controlParams[param.Value.name], ctrl);
                    }
                }
                result[report.Key] = values;
            }
            return result;
        }

        /// <summary>
        /// 关闭打开的报表会话
        /// </summary>
        public void DisposeService()
        {
            foreach (OperationContex ctx in contexts.Values)
            {
                ctx.Dispose();
            }
            // Clearing makes a second call (from Dispose after an explicit DisposeService) do
            // nothing, and lets a later OpenService open fresh sessions.
            contexts.Clear();
        }

        #region IParamContainer
        public List<string> getParamValuesByParameterId(string paramId)
        {
            // The id may come from any report; the first report whose table holds it decides the
            // name.
            string name = GetParamName(paramId);
            Control ctrl;
            if (name != null && controls.TryGetValue(name, out ctrl))
            {
                return ParamControlBuilder.GetValue(controlParams[name], ctrl);
            }
            // An empty list, never null, when the id is unknown or its name has no control.
            return new List<string>();
        }

        public Control getControlById(string paramId)
        {
            string name = GetParamName(paramId);
            Control ctrl;
            if (name != null && controls.TryGetValue(name, out ctrl))
            {
                return ctrl;
            }
            return null;
        }

        /// <summary>
        /// 参数 id（任一报表的）对应的参数名
        /// </summary>
        private string GetParamName(string paramId)
        {
            foreach (Dictionary<string, Parameter> reportParams in dict.ReportParams.Values)
            {
                Parameter p;
                if (reportParams.TryGetValue(paramId, out p))
                {
                    return p.name;
                }
            }
            return null;
        }
        #endregion

        #region 创建控件
        /// <summary>
        /// 报表的参数服务；报表会话按插入时的方式（OperationContex）打开
        /// </summary>
        private ParameterPanelService OpenService(AsyncTreeNode node)
        {
            OperationContex ctx;
            if (!contexts.TryGetValue(node.NodeId, out ctx))
            {
                ctx = OperationContex.CreateTable(node, conn, new Hashtable());
                // Cached before the saved values are pushed, so if setParamValue throws, the
                // session stays cached without the rest of those values and the exception reaches
                // BuildControls' catch.
                contexts.Add(node.NodeId, ctx);
                ParameterPanelService paramService = ctx.Service.ParameterPanelService;
                // Values chosen earlier in this document are pushed first, so the defaults read
                // below come back with them.
                foreach (Parameter p in dict.ReportParams[node.NodeId].Values)
                {
                    List<string> saved;
                    // Only entries with at least two items are pushed; the first two go to
                    // setParamValue.
                    if (doc.parametersValueDic.TryGetValue(p.id, out saved) && saved.Count >= 2)
                    {
                        paramService.setParamValue(p.id, saved[0], saved[1]);
                    }
                }
            }
            return ctx.Service.ParameterPanelService;
        }

        private void BuildControls()
        {
            SuspendLayout();
            panelParams.SuspendLayout();
            // The document's parameter layout (参数布局) places each parameter at its row and
            // column and leaves out the hidden ones; those it does not name go below it.
            ParamLayoutSetting layout = ParamLayoutSetting.ParseXml(doc.Settings);
            // With no cells every name falls through to the rows below the grid.
            CellJsonObj[][] cells = layout.Cells ?? new CellJsonObj[0][];
            int rows = 0, columns = 1;
            foreach (string name in dict.MergeParams.Keys)
            {
                // Ids are compared by their last dot-separated segment, so "rpt1.p2" matches a
                // hidden id "p2".
                string id = dict.MergeParams[name].id.Split('.').Last();
                if (layout.HiddenIds != null && layout.HiddenIds.Any(h => h.Split('.').Last() == id))
                {
                    continue;
                }
                int row = -1, col = 0;
                for (int r = 0; r < cells.Length && row < 0; r++)
                {
                    // Cells with a colspan of 0 are never matched; col is the index within that
                    // row's array, and the loop stops at the first row that holds the name.
                    col = Array.FindIndex(cells[r], c => c.colspan > 0 && c.name == name);
                    row = col < 0 ? -1 : r;
                }
                if (row < 0)
                {
                    // Unplaced names go below both the layout grid and every row used so far: with
                    // 3 grid rows and nothing lower, the first goes to row 3, the next to row 4.
                    // If no control is created, rows does not grow and the next name reuses that
                    // row.
                    row = Math.Max(rows, cells.Length);
                    col = 0;
                }
                // The first report, in load order, whose session opens provides the control.
                foreach (AsyncTreeNode node in dict.ReportNodes)
                {
                    Parameter param = null;
                    foreach (Parameter p in dict.ReportParams[node.NodeId].Values)
                    {
                        if (p.name == name)
                        {
                            param = p;
                            break;
                        }
                    }
                    if (param == null)
                    {
                        continue;
                    }
                    ParameterPanelService service;
                    try
                    {
                        service = OpenService(node);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        // A report whose session fails is skipped and the next report with this
                        // name is tried.
                        continue;
                    }
                    Control ctrl = CreateControl(service, param);
                    if (ctrl != null)
                    {
                        AddRow(param, ctrl, row, col);
                        rows = Math.Max(rows, row + 1);
                        columns = Math.Max(columns, col + 1);
                    }
                    // Stops after the first report whose session opened, even when CreateControl
                    // returned null, so an unsupported type leaves the name without a control.
                    break;
                }
            }
            // 45 px per row plus 20, at least one row, capped at 540: 4 rows give 200, 12 rows
            // give 560 and are capped, and panelParams then scrolls.
            int height = Math.Min(45 * Math.Max(rows, 1) + 20, 540);
            // Each column past the first widens the form by ColumnWidth, and the button bar's
            // height is added below the rows.
            ClientSize = new Size(ClientSize.Width + (columns - 1) * ColumnWidth, height + panelButtons.Height);
            panelParams.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// 按参数的组件类型创建控件，与 ParameterPanelForm 和 ParamControlBuilder.GetValue 所用的类型一致
        /// </summary>
        private Control CreateControl(ParameterPanelService service, Parameter p)
        {
            Size size = new Size(150, 21);
            // Read after OpenService has pushed the document's saved values, so the defaults
            // reflect earlier choices.
            string[] defaultValue = service.getParamDefaultValue(p.id);
            // A null type matches no branch and yields null.
            ComponentType? type = p.componentType;
            // An if chain rather than a switch: some of these names may be aliases of one value.
            if (type == ComponentType.Text)
                return ParamControlBuilder.CreateTextBox(this, service, p, size, defaultValue);
            if (type == ComponentType.List || type == ComponentType.ComboBox)
                return p.multSelect ? ParamControlBuilder.CreateCheckBoxComboBox(this, service, p, size, defaultValue)
                    : ParamControlBuilder.CreateComboBox(this, service, p, size, defaultValue);
            // These two types always get the multi-select box, whatever multSelect says.
            if (type == ComponentType.CASCADELIST || type == ComponentType.UploadFile)
                return ParamControlBuilder.CreateCheckBoxComboBox(this, service, p, size, defaultValue);
            if (type == ComponentType.Date || type == ComponentType.DateTime)
                return ParamControlBuilder.CreateDataPicker(this, service, p, size, defaultValue);
            if (type == ComponentType.Tree || type == ComponentType.Drill || type == ComponentType.DropDownSelectTree || type == ComponentType.DateTreeSelect)
                return ParamControlBuilder.CreateDropDownTree(this, service, p, null, size, defaultValue);
            if (type == ComponentType.OLAP || type == ComponentType.MemberSelectTree)
                return ParamControlBuilder.CreateOlapDropDownTree(this, service, p, size, defaultValue);
            if (type == ComponentType.FreqDatePick || type == ComponentType.FreqDatePickRange)
                return ParamControlBuilder.CreateFreqDatePick(this, service, p, new Size(250, 21), defaultValue);
            if (type == ComponentType.radio)
                return ParamControlBuilder.CreateListPanel(this, service, p, size, defaultValue);
            // Unsupported types give null, and BuildControls then adds no row.
            return null;
        }

        private const int ColumnWidth = 420;

        private void AddRow(Parameter p, Control ctrl, int index, int column)
        {
            Label lbl = new Label();
            lbl.Width = 150;
            string alias = p.alias ?? p.name;
            // Labels longer than 10 characters are cut to 9 plus "..": a 12-character alias shows
            // its first 9 characters and "..".
            lbl.Text = (alias.Length > 10 ? alias.Substring(0, 9) + ".." : alias) + "：";
            // The label sits 5 px below its control's top (15 against 10) in each 45 px row, and
            // its column starts 160 px left of the control.
            lbl.Location = new Point(10 + column * ColumnWidth, 15 + index * 45);
            panelParams.Controls.Add(lbl);

            // A list panel docks itself; here it gets a fixed place like the other inputs.
            ctrl.Dock = DockStyle.None;
            ctrl.Location = new Point(170 + column * ColumnWidth, 10 + index * 45);
            panelParams.Controls.Add(ctrl);
            // Keyed by name, so any report's id for this parameter resolves to this control
            // through GetParamName.
            controls[p.name] = ctrl;
            controlParams[p.name] = p;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Closes the report sessions when the form is disposed, so callers need not call
                // DisposeService first.
                DisposeService();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// panelParams is added before panelButtons, so the bottom bar is docked first and the fill
        /// panel takes only the space above it.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelParams = new Panel();
            this.panelButtons = new Panel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();

            this.panelParams.AutoScroll = true;
            this.panelParams.Dock = DockStyle.Fill;
            this.panelParams.Name = "panelParams";

            this.buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(264, 10);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 25);
            this.buttonOK.Text = Resources.OK;

            this.buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(345, 10);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 25);
            this.buttonCancel.Text = Resources.Cancel;

            this.panelButtons.Controls.Add(this.buttonOK);
            this.panelButtons.Controls.Add(this.buttonCancel);
            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new Size(440, 45);

            this.CancelButton = this.buttonCancel;
            this.BackColor = GlobalConfig.DialogBackColor;
            this.ClientSize = new Size(440, 110);
            this.Controls.Add(this.panelParams);
            this.Controls.Add(this.panelButtons);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PublicParameterPanelForm2";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = StringResource.PanelName;
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
