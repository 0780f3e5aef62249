/*
 * Implements the add-in logic shared by the Word and PowerPoint plugins. It covers server login
 * and licence checks, publishing the document to the server and reopening it from there, inserting
 * report items by drag and drop or grid double click, and refreshing inserted items with parameter
 * values. Derived classes do the document-specific work through the abstract and virtual members
 * (CurrentDoc, InsertTable, InsertChart, doRefreshNodeData and others). This class drives the
 * resource pane, whose result tree records each inserted item with its bookmark name, rule and
 * GUID. Long operations run inside WaitWindow.Show and are marshalled onto the pane's thread when
 * needed. During a refresh, parameter answers are cached in a Hashtable keyed by report node id,
 * and _currentOpr marks a full refresh so the parameter methods stop instead of opening dialogs.
 */
using NLog;
using Talsarix.AutoUpdate;
using Talsarix.Core;
using Talsarix.WebClient;
using Talsarix.WebClient.Data;
using Talsarix.WebClient.Http;
using Talsarix.WebClient.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Graphics = System.Drawing.Graphics;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using WordAddInBase.DocEdit;
using WordAddInBase.Models;
using WordAddInBase.Models.ContentControls;
using WordAddInBase.ParameterPanel;
using WordAddInBase.Resource;
using WordAddInBase.Tree;
using WordAddInBase.Util;
using DateUtil = NPOI.SS.UserModel.DateUtil;
using DataFormatter = NPOI.SS.UserModel.DataFormatter;
using Image = System.Drawing.Image;
using IRow = NPOI.SS.UserModel.IRow;
using ISheet = NPOI.SS.UserModel.ISheet;
using IWorkbook = NPOI.SS.UserModel.IWorkbook;
using Size = System.Drawing.Size;
using NPOI.SS.UserModel;
using ICell = NPOI.SS.UserModel.ICell;

namespace WordAddInBase {
    /// <summary>
    /// DBClick reads the static ThisActionHandler and calls getResourcePane on it, so a derived
    /// handler has to be stored there, with its pane created, before a grid double click can insert
    /// anything.
    /// </summary>
    public abstract class ActionBaseHandler {
        /// <summary>
        /// Registry key under HKEY_CURRENT_USER where SetBrowserEmulation writes one value per host
        /// process name before a web parameter dialog is shown.
        /// </summary>
        private const string WebBrowserRegPath = "Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";

        /// <summary>
        /// Created lazily by initResourcePaneForm and recreated once disposed. While it is null,
        /// getResourcePane returns null and the methods that check the pane stop early.
        /// </summary>
        private ResourcePaneForm resourcePaneForm;
        private System.Windows.Forms.Timer timer;
        /// <summary>
        /// Set to Operation.RefreshAll only while doRefreshData runs doRefreshData_, and reset in a
        /// finally block. showParameterPanel and showMangeReportParameterPanel read it to return
        /// false instead of opening a dialog for a report with no cached answer.
        /// </summary>
        private Operation _currentOpr;
        /// <summary>
        /// Set by Login when the account lacks the plugin licence but holds the registered-variant
        /// licence. About then shows the registration details, and Login requires CheckRegister to
        /// pass.
        /// </summary>
        private bool _isRegVersion;
        /// <summary>
        /// A single handler instance serves every grid. OnGetGridDataEventInternal overwrites its
        /// fields on each load, so a double click always works on the most recently loaded table
        /// and nodes.
        /// </summary>
        private DataGridDbClickHandler dbClickHandler = new DataGridDbClickHandler();

        #region pubilc
        /// <summary>
        /// HasLicense starts true. Login narrows it for Word and PowerPoint plugins, and
        /// CheckLicense stops drag-drop and refresh while it is false.
        /// </summary>
        public ActionBaseHandler() {
            HasLicense = true;
            WebConnect = new AddinWebConnect();
            // PluginType is abstract and is read here in the base constructor. A derived override
            // therefore runs before the derived constructor body and must not depend on fields
            // that constructor sets.
            WebConnect.PluginType = this.PluginType.ToString();
            // These timeouts are static on RemoteInvoker, so they apply to every remote call in
            // the process. They are read from AddinSettings once, when the handler is constructed.
            Talsarix.WebClient.Http.RemoteInvoker.TimeOut = AddinSettings.Instance.TimeOut;
            Talsarix.WebClient.Http.RemoteInvoker.ReadWriteTimeout = AddinSettings.Instance.ReadWriteTimeOut;
        }
        private static Logger logger = NLog.LogManager.GetCurrentClassLogger(); 
        #region 事件
        #region UpdateUIEvent
        public event EventHandler<EventArgs> UpdateUIEvent;
        #endregion

        #region ServerActionEvent
        public event EventHandler<ServerActionEventArgs> ServerActionEvent;
        #endregion

        #region OpenDocumentEvent
        public event EventHandler<EventArgs> OpenDocumentEvent;
        #endregion
        #endregion

        #region 属性
        #region 属性主要用于不同语言之间的交互

        public AddinWebConnect WebConnect { get; protected set; }
        public double ApplicationBuild { get; set; }
        public double ApplicationVersion { get; set; }
        #endregion
        #region IsPaneVisible 资源面板是否可见

        /// <summary>
        /// 资源面板是否可见
        /// </summary>
        /// <returns></returns>
        public virtual bool IsPaneVisible {
            get {
                // False before the form has been created and after it has been disposed, so no
                // dialog is needed to test visibility.
                return resourcePaneForm is not null && !resourcePaneForm.IsDisposed && resourcePaneForm.Visible;
            }
        }
        #endregion

        #region EnalbleParamPanel 刷新数据时总是显示参数面板
        /// <summary>
        /// The flag is kept in the document as a one-element XML string instead of a plain value.
        /// The getter parses it back and the setter rewrites it.
        /// </summary>
        public virtual bool EnalbleParamPanel {
            get {
                // A document that never stored the setting returns null here, which reads as
                // false.
                string xmlstr = CurrentDoc.EnalbleParamPanel;
                if (xmlstr == null) {
                    return false;
                }
                try {
                    XmlDataDocument xmldoc = new XmlDataDocument();
                    // With no resolver, loading the stored string never fetches external entities
                    // or DTDs.
                    xmldoc.XmlResolver = null;
                    xmldoc.LoadXml(xmlstr);
                    // Stored "<EnalbleParamPanel value="True"/>" yields bool.Parse("True") = true.
                    // A missing attribute makes bool.Parse throw, and the catch below turns that
                    // and any malformed XML into false.
                    return bool.Parse(xmldoc.DocumentElement.GetAttribute("value"));
                } catch (Exception) {
                    return false;
                }
            }

            set {
                // Setting true stores <EnalbleParamPanel value="True"/>, because bool.ToString
                // yields "True" or "False", which bool.Parse accepts when the getter reads it.
                string xmlstr = string.Format("<EnalbleParamPanel value=\"{0}\"/>", value.ToString());
                CurrentDoc.EnalbleParamPanel = xmlstr;
            }
        }
        #endregion
        #region IsCustomTaskPaneVisible
        public bool IsCustomTaskPaneVisible { get; set; }
        #endregion
        #endregion

        #region PluginType
        /// <summary>
        /// 插件类型
        /// </summary>
        /// <returns></returns>
        public abstract PluginType PluginType { get; }
        #endregion

        /// <summary>
        /// The active document wrapper. Its RemoteFileNodeId (the server resource id),
        /// parametersValueDic and stored settings are read and written by publishing, refresh and
        /// the parameter dialogs below.
        /// </summary>
        public abstract DocumentData CurrentDoc { get; }

        public abstract bool CanDrop();

        /// <summary>
        /// Called by Login only for the registered variant, with the wait window hidden. A false
        /// result logs the user out and fails the login.
        /// </summary>
        protected abstract bool CheckRegister();

        /// <summary>
        /// Extension without the dot. doSaveDoc and SaveAs append it after a '.' to build the
        /// uploaded file name.
        /// </summary>
        public abstract string getFileExt();

        public abstract ConfigInfo getOpenDocConfig();

        /// <summary>
        /// Receives the intended local path and returns the path actually written. doSaveDoc and
        /// SaveAs upload whatever path comes back.
        /// </summary>
        public abstract string SaveCurrentDocument(string fileName);

        /// <summary>
        /// Callers of InsertImage, InsertRuleValue, InsertTable and InsertChart store the returned
        /// bookmark name on the result-tree node. A null or empty name makes them stop without
        /// adding a node.
        /// </summary>
        protected abstract string InsertImage(OperationContex ctx);

        protected abstract string InsertRuleValue(OperationContex ctx);

        protected abstract string InsertTable(OperationContex ctx);

        protected abstract string ImportFragment(OperationContex ctx);

        protected abstract string InsertChart(OperationContex ctx);

        /// <summary>
        /// Handed to the resource pane as a delegate by RegistCallbackEvent, and cleared again when
        /// the pane is disposed.
        /// </summary>
        protected abstract bool IsValidBookmark(string name);

        public abstract bool IsRegister { get; }

        public abstract string UserName { get; }

        public bool Saving { get; set; }

        /// <summary>
        /// Login raises this with ServerAction.Login and the server info once the session and
        /// licences are accepted.
        /// </summary>
        protected virtual void OnServerAction(ServerActionEventArgs action) {
            if (ServerActionEvent is not null) {
                ServerActionEvent(this, action);
            }
        }

        /// <summary>
        /// Raises OpenDocumentEvent with empty arguments for any subscriber.
        /// </summary>
        protected virtual void OnOpenDocuemnt() {
            if (OpenDocumentEvent is not null) {
                OpenDocumentEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads the product name used by AutoUpdater from OfficeAddinConfig.xml next to this
        /// assembly. Without the file, or without a ProductName element carrying a value attribute,
        /// AutoUpdater.ProductName keeps its previous value.
        /// </summary>
        private static void ConfigProductName() {
            // The path is built from the assembly's own location, so it does not depend on the
            // host's working directory.
            string configPath = Path.Combine(Path.GetDirectoryName(typeof(ActionBaseHandler).Assembly.Location), "OfficeAddinConfig.xml");
            if (!File.Exists(configPath)) {
                return;
            }
            XmlDocument doc = new XmlDocument();
            // No resolver, so loading the config file never fetches external entities.
            doc.XmlResolver = null;
            doc.Load(configPath);
            // The XPath matches the value attribute of the first ProductName element anywhere in
            // the file, not only directly under the root.
            XmlNode productName = doc.DocumentElement.SelectSingleNode("//ProductName/@value");
            if (productName != null) {
                AutoUpdater.ProductName = productName.Value;
            }
        }

        /// <summary>
        /// The product name has to be configured before AutoUpdater reads the version. Any failure
        /// in either step is logged and reported as null, which About shows as the
        /// development-version label.
        /// </summary>
        private static Version ReadVersion() {
            try {
                ConfigProductName();
                return AutoUpdater.ReadVersion();
            } catch (Exception ex) {
                logger.Error(ex);
            }
            return null;
        }

        #region HasChartLicense 是否有图表组件的权限
        /// <summary>
        /// 是否有图表组件的权限
        /// </summary>
        /// <returns></returns>
        public bool HasChartLicense { get; set; }
        #endregion

        #region HasMapLicense 是否有指标地图的权限
        /// <summary>
        /// 是否有指标地图的权限
        /// </summary>
        /// <returns></returns>
        public bool HasMapLicense { get; set; }
        #endregion

        #region HasAnalysisLicense 是否有智能分析的权限
        /// <summary>
        /// 是否有智能分析的权限
        /// </summary>
        /// <returns></returns>
        public bool HasAnalysisLicense { get; set; }
        #endregion
        #endregion

        #region About
        /// <summary>
        /// Builds the version text, gathers server-side licence and system details when logged in,
        /// and shows them in the modal About dialog.
        /// </summary>
        public virtual void About() {
            Version version = ReadVersion();
            string verstr = Resources.Develop_Version;
            if (version != null) {
                verstr = "V" + version.ToString();
            }
            // 组件信息
            var licenseInfo = null as JObject;
            // 系统属性
            var sysPropertyList = null as List<List<string>>;
            // Server details are only requested with an active session. A failing request is
            // logged, and the dialog still opens, receiving null for the missing parts.
            if (WebConnect.hasLogging) {
                try {
                    var service = new CommonService(WebConnect);
                    // 组件信息
                    licenseInfo = service.getLicenseInfo();
                    // 系统属性
                    sysPropertyList = service.getSystemProperties();
                } catch (Exception ex) {
                    logger.Error(ex);
                }
            }
            using (FormAbout dlg = new FormAbout(WebConnect, GetType().Assembly, verstr, licenseInfo, sysPropertyList)) {
                // Registration status and user name are shown only when Login detected the
                // registered variant.
                if (_isRegVersion) {
                    dlg.SetRegInfo(IsRegister, UserName);
                }

                dlg.ShowDialog();
            }
        }
        #endregion

        #region closeCurrentDoc 关闭文件
        /// <summary>
        /// Default does nothing and reports false. SaveAs calls it before reopening the newly saved
        /// file from the server.
        /// </summary>
        public virtual bool closeCurrentDoc() {
            return false;
        }
        #endregion
        #region ClearReportData 清除报表数据

        /// <summary>
        /// Static handler instance. DataGridDbClickHandler.DBClick reads it to check that a
        /// resource pane exists.
        /// </summary>
        public static ActionBaseHandler ThisActionHandler { get; set; }

        /// <summary>
        /// 清除所有报表数据
        /// </summary>
        public void doClearData() {
            // Clearing asks for confirmation first, and answering No leaves the document
            // untouched.
            var sr = MessageBox.Show(Resources.ActionBaseHandler_doClearData, StringResource.SystemTip, MessageBoxButtons.YesNo);
            if (sr == DialogResult.No) {
                return;
            }
            var resPane = getResourcePane();
            // An empty result tree means there is nothing to clear, so no wait window is shown.
            if (resPane.getImportResourceTree().Nodes.Count == 0) {
                return;
            }
            WaitWindow.Show((s, e) => {
                var cnt = 0;
                var total = resPane.ImportReportCount;
                // Only the second level is cleared: the items under each top-level report node,
                // not the report nodes themselves. Progress is cnt / ImportReportCount, so the 2nd
                // of 8 items reports 0.25.
                foreach (AsyncTreeNode importNode in resPane.getImportResourceTree().Nodes) {
                    foreach (AsyncTreeNode tempNode in importNode.Nodes) {
                        OnClearReportData(tempNode);
                        e.Window.SetMessage(((++cnt) * 1D) / total);
                    }
                }
            }, Resources.ActionBaseHandler_Clearing);
        }

        /// <summary>
        /// Deletion from the pane's context menu. A folder node deletes each of its direct children
        /// from the document through OnDeleteReport, and any other node deletes itself.
        /// </summary>
        private void DeleteReportHandle(object sender, AsyncTreeNode node) {
            if (node.DisplayType == ReportDisplayType.FOLDER) {
                foreach (AsyncTreeNode importNode in node.Nodes) {
                    OnDeleteReport(importNode);
                }
            } else {
                OnDeleteReport(node);
            }

            // A top-level node is removed through the pane, which owns the result tree's root
            // list. A nested node is removed from its parent's collection.
            if (node.Parent == null) {
                getResourcePane().removeReportNodeFromImportResourceTree(node);
            } else {
                node.Parent.Nodes.Remove(node);
            }

        }

        /// <summary>
        /// Clearing a folder clears each direct child, with progress counted over the folder's
        /// child count, e.g. 3 of 4 → 0.75. A single item is cleared on its own inside the same
        /// kind of wait window.
        /// </summary>
        public void ClearDataHandle(object sender, AsyncTreeNode node) {
            if (node.DisplayType == ReportDisplayType.FOLDER) {
                WaitWindow.Show((s, e) => {
                    var cnt = 0;
                    var count = node.Nodes.Count;
                    foreach (AsyncTreeNode n in node.Nodes) {
                        OnClearReportData(n);
                        e.Window.SetMessage(((++cnt) * 1D) / count);
                    }
                }, Resources.ActionBaseHandler_Clearing);
            } else {
                WaitWindow.Show((s, e) => {
                    OnClearReportData(node);
                }, Resources.ActionBaseHandler_Clearing);
            }
        }
        #endregion
        #region WindowBeforeSave
        /// <summary>
        /// 文件保存前进行的操作，将结果树和参数序列化后保存到文件中
        /// </summary>
        public void doDocumentBeforeSave() {
            // Writes only while logged in and after the pane exists, because the result tree lives
            // in the pane. The tree and the parameter settings are serialised to XML and stored as
            // long document properties under fixed names, which reopening the document reads back.
            if (WebConnect.hasLogging && getResourcePane() is not null) {
                CurrentDoc.setLongProperty("ImportResourceTree",
                    getResourcePane().getImportResourceCatalogTree().changeTreeToXML("ImportResourceTree"));
                CurrentDoc.setLongProperty("ParameterSettings", CurrentDoc.changeParameterSettingsToXML());
            }
        }
        #endregion
        #region OnDragDrop 拖放事件


        /// <summary>
        /// Wait-window callback for OnDragDrop. Arguments arrive in the order OnDragDrop passes
        /// them: resource pane, dragged node, connection.
        /// </summary>
        private void DoDragAndDrop(object sender, WaitWindowEventArgs e) {
            var resPane = (ResourcePane) e.Arguments[0];
            // Document and tree work has to run on the pane's thread, so when the callback runs
            // elsewhere it is re-invoked synchronously there through the matching delegate.
            if (resPane is not null && resPane.InvokeRequired) {
                resPane.Invoke(new DoDragAndDropDelegate(DoDragAndDropImpl), e.Window, e.Arguments[1], e.Arguments[2]);
                return;
            }

            DoDragAndDropImpl(e.Window, (AsyncTreeNode) e.Arguments[1], (WebConnect) e.Arguments[2]);

        }
        /// <summary>
        /// Same signature as DoDragAndDropImpl, so Control.Invoke can call it with the three
        /// arguments.
        /// </summary>
        private delegate void DoDragAndDropDelegate(WaitWindow win, AsyncTreeNode node,
            WebConnect addInStatus);

        /// <summary>
        /// 双击单元格取数
        /// </summary>
        /// <returns></returns>
        protected void OnGetGridDataEvent(object sender, AsyncTreeNode node, DataGridView dataGridView1) {
            // An exception whose message is exactly "showParameterPanel Exception" is swallowed
            // and ends the load silently. Every other exception propagates to the caller.
            try {
                OnGetGridDataEventInternal(sender, node, dataGridView1);
            } catch (Exception ex) {
                if (ex.Message != "showParameterPanel Exception") {
                    throw;
                }
            }

        }
        /// <summary>
        /// Loads the data of the report owning the clicked node into dataGridView1, then arms the
        /// grid so a double click inserts that cell's value as a rule item.
        /// </summary>
        protected void OnGetGridDataEventInternal(object sender, AsyncTreeNode node, DataGridView dataGridView1) {
            if (!CheckLogin()) {
                return;
            }
            if (getResourcePane() is null) {
                return;
            }
            // The context is built for the parent report node with an empty parameter table, and
            // is disposed when the load ends.
            using (var ctx = OperationContex.CreateTable((AsyncTreeNode) node.Parent, WebConnect, new Hashtable())) {
                if (ctx.Service is SpreadSheetReportModuleService) {
                    string sheetName = "";
                    int sheetIndex = 0;
                    // For spreadsheet reports a sheet is chosen first. A false return, such as a
                    // cancelled choice, ends the load.
                    if (!ctx.GetSheetIndex(ref sheetName, ref sheetIndex)) {
                        return;
                    }
                    // The table is reloaded only when the chosen sheet differs from the one
                    // already loaded in the context. An empty reload shows the no-data message.
                    if (ctx.InsertSheetIndex != sheetIndex && ctx.SetDataTableEx(sheetIndex) is null) {
                        MessageBox.Show(Resources.ActionBaseHandler_TableNoData, StringResource.SystemTip);
                        return;
                    }
                    node.SheetName = sheetName;
                }
                // A merged table, when the context has one, is shown instead of the plain data
                // table.
                var srcTable = ctx.MergedTable ?? ctx.DataTable;
                // When showParameterPanelResult is false, the load stops before any grid is
                // filled.
                if (!ctx.showParameterPanelResult) {
                    return;
                }
                if (srcTable is null) {
                    MessageBox.Show(Resources.ActionBaseHandler_TableNoData, StringResource.SystemTip);
                    return;
                }
                DataTableUtil.InitGridView(dataGridView1, srcTable);
                dbClickHandler.resPane = getResourcePane();
                dbClickHandler.handler = this;
                dbClickHandler.parentNode = (AsyncTreeNode) node.Parent;
                // The handler keeps a clone of the clicked node retyped as CALCULATE_RULE, so
                // later inserts do not change the node shown in the catalog tree.
                dbClickHandler.node = (AsyncTreeNode) node.Clone();
                dbClickHandler.node.DisplayType = ReportDisplayType.CALCULATE_RULE;
                dbClickHandler.table = srcTable;
                dbClickHandler.actionHandler = this;

                // Removing before adding keeps exactly one subscription of the shared handler,
                // however many times a grid is loaded.
                dataGridView1.CellDoubleClick -= dbClickHandler.DBClick;
                dataGridView1.CellDoubleClick += dbClickHandler.DBClick;
            }
        }
        /// <summary>
        /// 表格控件(双击时)的处理函数
        /// </summary>
        private class DataGridDbClickHandler {
            public Table table;
            public AsyncTreeNode node;
            public AsyncTreeNode parentNode;
            public ActionBaseHandler handler;
            public ResourcePane resPane;
            public ActionBaseHandler actionHandler;

            public void DBClick(object s, DataGridViewCellEventArgs e) {
                // The insertion-permission check on the owning handler runs first, so a refused
                // insert does nothing.
                if (!this.actionHandler.CanInsert()) {
                    return;
                }
                // Header cells report index -1 and are ignored.
                if (e.RowIndex < 0 || e.ColumnIndex < 0) {
                    return;
                }
                if (ActionBaseHandler.ThisActionHandler.getResourcePane() == null) {
                    return;
                }
                // Grid indexes are 0-based and rule indexes are 1-based data positions. Double
                // clicking grid row 0, column 1 builds CalculateRule(1, 2), which getRuleValue
                // reads from table row 1 + HeadRowCount, column 2.
                var row = e.RowIndex + 1;
                var col = e.ColumnIndex + 1;
                var rule = new CalculateRule(row, col);

                var ruleValue = handler.getRuleValue(table, rule);
                // A null value means the rule falls outside the table, so nothing is inserted.
                if (ruleValue == null) {
                    MessageBox.Show(Resources.SelectRule_Error, StringResource.SystemTip);
                    return;
                }
                // 根据文档显示结果树, 找到用户数据节点, 如果没有则添加一个
                var reportNode = resPane.FindImportResNode(parentNode.NodeId);
                // The report node's count is reset and the clone's bookmark cleared before a
                // bookmark name is encoded from the result-tree report node, or from the catalog
                // report when none exists yet.
                parentNode.ImportCount = 1;
                node.BookmarkName = string.Empty;
                var bookmarkName = BookmarkUtil.EncodeBookmark(node, reportNode ?? parentNode, Resources.ExtractNum);
                // The context works on a copy of the parent report node, so assigning the rule to
                // it leaves the catalog node's Rule unchanged.
                var parentCopy = (AsyncTreeNode) parentNode.Clone();
                using (var ctx = OperationContex.CreateTable(parentCopy, handler.WebConnect, null)) {
                    ctx.ControlNode = node;
                    ctx.RuleValue = ruleValue;
                    parentCopy.Rule = rule;
                    ctx.BookmarkName = bookmarkName;
                    // 标记
                    node.BookmarkName = handler.InsertRuleValue(ctx);
                    // An empty bookmark name means the insert did not happen, so the result tree
                    // is left untouched.
                    if (string.IsNullOrEmpty(node.BookmarkName)) {
                        return;
                    }
                    // First insert from this report: a copy of the catalog report node with no
                    // children becomes its result-tree node.
                    if (reportNode == null) {
                        reportNode = (AsyncTreeNode) parentNode.Clone();
                        reportNode.Text = reportNode.NodeAlias = parentNode.NodeAlias;
                        reportNode.Nodes.Clear();
                        resPane.addTreeNodeToImportResourceTree(reportNode);
                    }
                    parentNode.addImportCount();
                    var n = (AsyncTreeNode) node.Clone();
                    // The child is named from the report node's count before it is incremented.
                    // With ImportCount 3 the item becomes "<alias>_3" and the count moves to 4.
                    n.Text = n.NodeAlias = node.NodeAlias + "_" + reportNode.ImportCount;
                    n.Rule = parentCopy.Rule;
                    reportNode.addImportCount();
                    n.NodeChecked = true;
                    // 表头的数量赋值
                    n.HeadRowNum = table.HeadRowCount;
                    n.GUID = ctx.GUID;
                    reportNode.Nodes.Add(n);
                }
            }
        }

        private class TableData {
            /// <summary>
            /// 用以插值
            /// </summary>
            public Table DataTable { get; set; }
            /// <summary>
            /// 用以合并
            /// </summary>
            public Table MergedTable { get; set; }
            /// <summary>
            /// 参数
            /// </summary>
            public Parameter[] Params { get; set; }
        }

        /// <summary>
        /// Shape of each entry in the account's allFunctionsOfCurrentUser list. Login reads only
        /// id, to find the function that enables the plugin.
        /// </summary>
        private class Function {
            public string alias;
            public string desc;
            public string id;
            public string name;
            public string systemId;
        }

        /// <summary>
        /// 处理拖放的实现
        /// </summary>
        /// <param name="node"></param>
        private void DoDragAndDropImpl(WaitWindow win, AsyncTreeNode node, WebConnect addInStatus) {
            // Swallows only the exception whose message is "showParameterPanel Exception", as
            // OnGetGridDataEvent does, and rethrows everything else.
            try {
                DoDragAndDropImplInternal(win, node, addInStatus);
            } catch (Exception ex) {
                if (ex.Message != "showParameterPanel Exception") {
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts one dragged catalog node into the document and records it in the result tree.
        /// The work depends on DisplayType: rule or parameter values, tables (one per sheet for
        /// spreadsheet reports), Excel files, charts or chart images. Each path sets a bookmark
        /// name, and the result-tree node is added only once that name is non-empty.
        /// </summary>
        private void DoDragAndDropImplInternal(WaitWindow win, AsyncTreeNode node, WebConnect addInStatus) {
            var resPane = getResourcePane();
            if (resPane == null) {
                return;
            }

            var parentNode = (AsyncTreeNode) node.Parent;
            // reportNode is a copy of the dragged node that becomes the result-tree entry. The
            // parent copy feeds the context, so context changes stay off the catalog tree.
            var reportNode = (AsyncTreeNode) node.Clone();
            var parentTmpNode = (AsyncTreeNode) parentNode.Clone();
            using (var ctx = OperationContex.CreateTable(parentTmpNode, WebConnect, null, win)) {
                ctx.ControlNode = node;
                // checkBusinessView reports false only for one specific server error about the
                // underlying query or table. That case gets its own message and stops the drop.
                if (!checkBusinessView(ctx)) {
                    MessageBox.Show(Resources.ActionBaseHandler_DataSet_NotExist, Resources.ActionBaseHandler_Prompt_Information);
                    return;
                }
                var parameters = ctx.Params;

                // The drop stops when showParameterPanelResult is false.
                if (!ctx.showParameterPanelResult) {
                    return;
                }

                //获取资源树中节点
                var reportImporteResourceTreeNode = resPane.FindImportResNode(parentNode.NodeId);

                // True when each sheet's node was already added inside the loop, so the single add
                // at the end is skipped.
                bool insertedPerSheet = false;
                if (node.DisplayType == ReportDisplayType.CALCULATE_RULE
                    || node.DisplayType == ReportDisplayType.PARAM) {
                    // 倒入成功后，设置ImportResourceTree中的节点的属性
                    CalculateRule rule = ctx.CreateRule(node, reportNode, reportImporteResourceTreeNode);
                    // A null rule from CreateRule stops the drop before anything is inserted.
                    if (rule is null) {
                        return;
                    }
                    ctx.ControlNode.SheetName = reportNode.SheetName;
                    reportNode.BookmarkName = InsertRuleValue(ctx);
                    reportNode.Rule = rule;
                } else {
                    if (node.DisplayType == ReportDisplayType.GRID) {
                        ctx.BookmarkName = BookmarkUtil.EncodeBookmark(node, reportImporteResourceTreeNode, Resources.Table);
                        logger.Debug($"插入表格开始:  {DateTime.Now:T}");
                        // Spreadsheet reports insert one table per chosen sheet, each with its own
                        // result-tree node. Other reports insert a single table.
                        insertedPerSheet = ctx.Service is SpreadSheetReportModuleService;
                        if (insertedPerSheet) {
                            List<int> sheetIndexs = null;

                            if (!ctx.GetSheetIndex(ref sheetIndexs)) {
                                return;
                            }
                            ctx.InsertCount = 0;
                            foreach (int sheetIndex in sheetIndexs) {
                                // Before each sheet, PowerPoint loads that sheet into the data
                                // table and Word reinitialises its file for that sheet. Other
                                // plugin types reuse what the context already holds.
                                if (this.PluginType == PluginType.PowerPointPlugin) {
                                    ctx.SetDataTableEx(sheetIndex);
                                } else if (this.PluginType == PluginType.WordPlugin) {
                                    ctx.ReInitWordFile(sheetIndex);
                                }

                                var sheetName = ctx.WorkBook.GetSheetName(sheetIndex);
                                ctx.ControlNode.SheetName = sheetName;

                                var n = (AsyncTreeNode) node.Clone();
                                n.BookmarkName = InsertTable(ctx);
                                n.SheetName = sheetName;
                                // Nodes for each sheet are added to the tree inside the loop.
                                // insertedPerSheet stops the single-node add at the end from adding
                                // them again.
                                AddNode(ref reportImporteResourceTreeNode, node, ctx, resPane, n);
                                // InsertCount tells the insert methods how many sheets were placed
                                // before this one, starting at 0.
                                ctx.InsertCount++;
                            }
                        } else {
                            reportNode.BookmarkName = InsertTable(ctx);
                        }
                        logger.Debug($"插入表格完成:  {DateTime.Now:T}");                        
                    } else if (node.DisplayType == ReportDisplayType.EXCEL_FILE) {
                        ctx.BookmarkName = BookmarkUtil.EncodeBookmark(node, reportImporteResourceTreeNode, "Excel");
                        reportNode.BookmarkName = InsertExcelFile(ctx);
                    } else if (node.DisplayType == ReportDisplayType.EXCEL_CHART) {
                        var table = ctx.MergedTable ?? ctx.DataTableEx;
                        if (table is null) {
                            MessageBox.Show(Resources.ActionBaseHandler_TableNoData, StringResource.SystemTip);
                            return;
                        }
                        // More than 100 data rows (rows minus header rows) asks for confirmation.
                        // The wait window is hidden so the message box can be seen, and shown
                        // again after Yes.
                        if (ctx.DataTable.RowCount - ctx.DataTable.HeadRowCount > 100) {
                            win.Visible = false;
                            if (MessageBox.Show(Resources.Tip_LargeData, StringResource.SystemTip, MessageBoxButtons.YesNo) != DialogResult.Yes) {
                                return;
                            }
                            win.Visible = true;
                        }
                        ctx.BookmarkName = BookmarkUtil.EncodeBookmark(node, reportImporteResourceTreeNode, Resources.Type_Chart);
                        // For Excel 2007 file resources the user picks the chart fields first.
                        // Cancelling ends the drop without inserting.
                        if (parentTmpNode.IsType(CatalogElementType.EXCEL_2007_FILE)) {
                            win.Visible = false;
                            using (var dlg = new ChartFieldSelectForm()) {
                                dlg.Init(ctx.ReportFields, null);
                                if (dlg.ShowDialog() == DialogResult.OK) {
                                    reportNode.ChartFields = dlg.SelectFields;
                                } else {
                                    return;
                                }
                            }
                            win.Visible = true;
                        }

                        ctx.RefreshNode = reportNode;
                        reportNode.BookmarkName = InsertChart(ctx);
                    } else if (node.DisplayType == ReportDisplayType.IMAGE) {
                        ctx.BookmarkName = BookmarkUtil.EncodeBookmark(node, reportImporteResourceTreeNode, Resources.Type_Picture);
                        IChartBO[] charts = null;
                        bool validReport = true;
                        // The chart list comes from the report service's own model, from a simple
                        // report built from a combined query, or from the OLAP service. Any other
                        // service keeps validReport false and skips the chart choice.
                        if (ctx.Service is ClientReportService) {
                            var service = ctx.Service as ClientReportService;
                            charts = service.ReportView.charts;
                        } else if (ctx.Service is InsightService) {
                            var service = ctx.Service as InsightService;
                            charts = service.InsightBO.charts;
                        } else if (ctx.Service is CombinedQueryService) {
                            var service = ctx.Service as CombinedQueryService;
                            var view = service.createSimpleReport();
                            var clientservice = new ClientReportService(WebConnect, view.clientId);
                            charts = clientservice.getCharts();
                        } else if (ctx.Service is OlapQueryService) {
                            var service = ctx.Service as OlapQueryService;
                            charts = service.getCharts();
                        } else {
                            validReport = false;
                        }

                        if (validReport) {
                            win.Visible = false;
                            // A null or empty chart list ends the drop with a message. The wait
                            // window stays hidden until a chart is picked.
                            if (charts is null || charts.Length == 0) {
                                MessageBox.Show(Resources.ActionBaseHandler_NO_CHART, StringResource.SystemTip);
                                return;
                            }

                            using (var chartSelectForm = new ChartSelectForm {
                                Charts = charts
                            }) {
                                if (chartSelectForm.ShowDialog() == DialogResult.OK) {
                                    ctx.ChartIndex = chartSelectForm.ChartIndex;
                                } else {
                                    return;
                                }
                            }
                            win.Visible = true;
                        }

                        insertedPerSheet = ctx.Service is SpreadSheetReportModuleService;
                        if (insertedPerSheet) {
                            List<int> sheetIndexs = null;
                            if (!ctx.GetSheetIndex(ref sheetIndexs)) {
                                return;
                            }
                            ctx.InsertCount = 0;

                            //图片对象循环插入Excel对象
                            foreach (var sheetIndex in sheetIndexs) {
                                // Per sheet, the chart index is rebuilt from the node id and the
                                // sheet index, replacing any choice made in the dialog above.
                                ctx.ChartIndex = new ChartInfo {
                                    ID = node.NodeId,
                                    Index = sheetIndex
                                };
                                ctx.InsertSheetIndex = sheetIndex;

                                var sheetName = ctx.WorkBook.GetSheetName(sheetIndex);
                                ctx.ControlNode.SheetName = sheetName;
                                var n = (AsyncTreeNode) node.Clone();
                                n.BookmarkName = InsertImage(ctx);
                                reportNode.ChartIndex = ctx.ChartIndex;
                                n.SheetName = sheetName;
                                AddNode(ref reportImporteResourceTreeNode, node, ctx, resPane, n);
                                ctx.InsertCount++;
                            }
                        } else {
                            reportNode.BookmarkName = InsertImage(ctx);
                            reportNode.ChartIndex = ctx.ChartIndex;
                        }
                    }
                }
                // No bookmark means nothing was inserted, so no result-tree node is added.
                if (string.IsNullOrEmpty(reportNode.BookmarkName)) {
                    return;
                }

                // 未配置过的区域才允许拖放
                if (!string.IsNullOrEmpty(node.BookmarkName)) {
                    // The dragged node already has a bookmark, so only the result tree is redrawn
                    // and no new entry is added.
                    resPane.getImportResourceTree().Refresh();
                    return;
                }

                if (!insertedPerSheet) {
                    AddNode(ref reportImporteResourceTreeNode, node, ctx, resPane, reportNode);
                }
            }
        }

        /// <summary>
        /// Collects the bookmark names of every item (the second tree level) in the result tree,
        /// except those whose GUID equals the given one, so an item does not collide with its own
        /// current name.
        /// </summary>
        public HashSet<string> GetBookmarkNameSet2(string GUID) {
            var names = new HashSet<string>();
            foreach (TreeNode reportNode in getResourcePane().getImportResourceTree().Nodes) {
                foreach (AsyncTreeNode child in reportNode.Nodes) {
                    if (!GUID.Equals(child.GUID)) {
                        names.Add(child.BookmarkName);
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// Makes a bookmark name unique against GetBookmarkNameSet2. A trailing "_&lt;digits&gt;"
        /// is split off as the start number, and otherwise numbering starts at 1. For example,
        /// "Table" with "Table_1" and "Table_2" in use gives "Table_3", and "a_b_2" starts from
        /// body "a_b", seq 2.
        /// </summary>
        public string GetBookmarkName2(string name, string GUID) {
            var bookmarkName = name;
            var body = name;
            var seq = 1;
            var pattern = @"^(?<body>.+)_(?<seq>\d+)$";
            var match = Regex.Match(name, pattern);
            if (match.Success) {
                body = match.Groups["body"].ToString();
                var seqText = match.Groups["seq"].ToString();
                // TryParse sets seq to 0 when the digits do not fit an int, so such a name
                // continues from "<body>_0".
                int.TryParse(seqText, out seq);
            }
            bookmarkName = $"{body}_{seq.ToString()}";

            var usedNames = GetBookmarkNameSet2(GUID);
            while (usedNames.Contains(bookmarkName)) {
                ++seq;
                bookmarkName = $"{body}_{seq.ToString()}";
            }
            return bookmarkName;
        }

        /// <summary>
        /// Adds reportNode under the report's result-tree node. importResNode is passed by ref so
        /// the node created on first use here is seen by the caller, and later sheets in a
        /// per-sheet loop reuse it instead of creating another report node.
        /// </summary>
        private void AddNode(ref AsyncTreeNode importResNode, AsyncTreeNode node, OperationContex ctx, ResourcePane resPane, AsyncTreeNode reportNode) {
            // 表格控件中,拖数据节点到对应的用户报表节点, 在结果树中增加一个对应的数据节点
            if (importResNode == null) {
                // The new report node is a copy of the catalog report with its children removed.
                // Its count starts at 1 and its image follows the report type.
                importResNode = (AsyncTreeNode) node.Parent.Clone();
                importResNode.Text = importResNode.NodeAlias = ((AsyncTreeNode) node.Parent).NodeAlias;
                importResNode.Nodes.Clear();
                resPane.addTreeNodeToImportResourceTree(importResNode);
                importResNode.ImportCount = 1;
                importResNode.SelectedImageKey = importResNode.ImageKey = ((AsyncTreeNode) node.Parent).NodeType;
            }
            // 父节点多次重复拖入同一个报表
            reportNode.Text = reportNode.NodeAlias = node.NodeAlias + "_" + importResNode.ImportCount;
            importResNode.addImportCount();

            // 表头的数量赋值
            reportNode.HeadRowNum = ctx.DataTable != null ? ctx.DataTable.HeadRowCount : 0;
            reportNode.GUID = ctx.GUID;
            importResNode.Nodes.Add(reportNode);
        }

        /// <summary>
        /// 通过添加节点到ImportResourceTree上，直接实现插入新的报表
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="reportNode"></param>
        /// <param name="resPane"></param>
        /// <returns>true:success flase:failure</returns>
        public bool AddNode(AsyncTreeNode parent, AsyncTreeNode reportNode, ResourcePane resPane) {
            // A report missing from the result tree is added as given, using the passed parent
            // node itself, with its count starting at 1.
            AsyncTreeNode importResNode = resPane.FindImportResNode(parent.NodeId);

            if (importResNode == null) {
                importResNode = parent;
                resPane.addTreeNodeToImportResourceTree(importResNode);
                importResNode.ImportCount = 1;
            }

            // 如果GUID相同的话，就不更新
            bool equal = false;
            foreach (AsyncTreeNode n in importResNode.Nodes) {
                // An empty GUID on reportNode counts as already present whenever the report node
                // has any child. A GUID equal to an existing child's also blocks the add. A report
                // node with no children always accepts the node.
                if (string.IsNullOrEmpty(reportNode.GUID) || n.GUID == reportNode.GUID) {
                    equal = true;
                    break;
                }
            }
            if (!equal) {
                // 父节点多次重复拖入同一个报表
                var text = reportNode.NodeAlias;
                // The alias is cut at its last '_' and renumbered from the report's count:
                // "Sales_2" with ImportCount 4 becomes "Sales_4".
                var index = reportNode.NodeAlias.LastIndexOf('_');
                if (index != -1) {
                    text = text.Substring(0, index);
                }
                reportNode.Text = reportNode.NodeAlias = text + "_" + importResNode.ImportCount;
                // The report node takes the header row count of the node just added.
                importResNode.HeadRowNum = reportNode.HeadRowNum;
                importResNode.addImportCount();
                importResNode.Nodes.Add(reportNode);
            }

            // True only when the node was added.
            return !equal;
        }
        #endregion

        /// <summary>
        /// Entry point for a catalog node dropped onto the document. A missing licence makes
        /// CheckLicense throw before any other check. The report must still exist on the server,
        /// the drag must come from the server this handler is logged in to, and the session must be
        /// valid; then the insert runs in a wait window and the ribbon tab is activated.
        /// </summary>
        public void OnDragDrop(object sender, AsyncTreeNode node, WebConnect addInStatus) {
            CheckLicense();
            if (!CanInsert()) {
                return;
            }
            var catalogService = new CatalogService(WebConnect);
            var parentNode = (AsyncTreeNode) node.Parent;
            // A null catalog element means the report was removed on the server since the tree was
            // loaded.
            if (catalogService.getCatalogElementById(parentNode.NodeId) == null) {
                string msg = String.Format(Resources.Report_IsNotExist, parentNode.NodeAlias);
                MessageBox.Show(msg, StringResource.SystemTip);
                return;
            }
            // Server URLs are compared as exact strings, so the same server written differently
            // counts as a different one.
            if (addInStatus.getServerInfo().serverURL != WebConnect.getServerInfo().serverURL) {
                MessageBox.Show(Resources.ActionBaseHandler_OnDragDrop_Disable, StringResource.SystemTip);
                return;
            }
            if (!CheckLogin()) {
                return;
            }

            WaitWindow.Show(DoDragAndDrop, Resources.Tip_Doing, getResourcePane(), node, addInStatus);
            ActiveRibbonTab();
        }

        /// <summary>
        /// Override to refuse inserts. Drag-drop and grid double click both check it first.
        /// </summary>
        protected virtual bool CanInsert() {
            return true;
        }

        #region Login

        /// <summary>
        /// 在登录时缓存所有的图元
        /// </summary>

        public CatalogElementImageCache CatalogElementImageCache {
            // Rebuilt on every successful login.
            get; protected set;
        }

        /// <summary>
        /// Created on the first successful login and kept across later logins.
        /// </summary>
        public CatalogElementCache CatalogElementCache {
            get; protected set;
        }

        /// <summary>
        /// Runs in a wait window. In order it tests the connection, logs in, handles a forced
        /// password change, reads the account's licences and functions, and then enables the
        /// add-in. Every failure shows a message and returns false; a licence or permission failure
        /// also logs the session out again.
        /// </summary>
        public bool Login(WaitWindow win) {
            try {
                if (!WebConnect.TestServerConnect(1000)) {
                    MessageBox.Show(Resources.Login_ConnectErr, StringResource.SystemTip);
                    return false;
                }

                if (!WebConnect.login()) {
                    MessageBox.Show(Resources.Login_Err_UsernameOrPass, StringResource.SystemTip);
                    return false;
                }
                // When the server demands a password change, the browser is sent to the change
                // page for this user and the login counts as failed.
                if (WebConnect.isNeedEnforceChangePassword()) {
                    WebConnect.NavigateUrl("/vision/password.jsp?", new Dictionary<string, string>(){
                        {"UserName", WebConnect.getServerInfo().userName}
                    });
                    return false;
                }

            } catch (Exception ex) {
                // Server errors show the server's detail text, or its raw result when the detail
                // is empty. Connection failures and other errors get their own messages.
                if (ex is RemoteInvokerException) {
                    string msg = ((RemoteInvokerException) ex).ServerDetail;

                    if (string.IsNullOrEmpty(msg)) {
                        msg = ((RemoteInvokerException) ex).Result;
                    }

                    MessageBox.Show(Resources.Login_Err_Server + msg, StringResource.SystemTip);
                } else if (ex is WebException && ((WebException) ex).Status == WebExceptionStatus.ConnectFailure) {
                    MessageBox.Show(Resources.Login_Err_connect, StringResource.SystemTip);
                } else {
                    MessageBox.Show(Resources.Login_Err_Unknown + ex.Message, StringResource.SystemTip);
                }

                return false;
            }

            Function[] functions = null;
            {
                var funcs = new HashSet<string>();
                try {
                    var service = new UserManagerService(WebConnect);
                    JObject info = service.InvokeMethod<JObject>("getMyAccountInfo");
                    // The account info must carry licenses and allFunctionsOfCurrentUser. A
                    // missing field throws into the catch below, leaving functions empty, so the
                    // permission check then fails.
                    var lincenses = info["licenses"].ToObject<string[]>();
                    functions = info["allFunctionsOfCurrentUser"].ToObject<Function[]>();
                    funcs = new HashSet<string>(functions.Select(x => x.id));
                    HasChartLicense = Array.IndexOf(lincenses, "Chart") >= 0;
                    HasMapLicense = Array.IndexOf(lincenses, "Map") >= 0;
                    HasAnalysisLicense = Array.IndexOf(lincenses, "Analysis") >= 0;
                    // Word and PowerPoint plugins start from no licence and need their own plugin
                    // licence. The registered-variant licence instead sets _isRegVersion, which
                    // requires CheckRegister below. Other plugin types keep HasLicense unchanged.
                    if (this.PluginType == PluginType.WordPlugin) {
                        HasLicense = false;
                        if (Array.IndexOf(lincenses, "WordPlugin") >= 0) {
                            HasLicense = true;
                        } else if (Array.IndexOf(lincenses, "RegisteredWord") >= 0) {
                            _isRegVersion = true;
                        }
                    } else if (this.PluginType == PluginType.PowerPointPlugin) {
                        HasLicense = false;
                        if (Array.IndexOf(lincenses, "PowerPointPlugin") >= 0) {
                            HasLicense = true;
                        } else if (Array.IndexOf(lincenses, "RegisteredPowerPoint") >= 0) {
                            _isRegVersion = true;
                        }
                    }

                    if (_isRegVersion) {
                        try {
                            // The wait window is hidden while CheckRegister runs, and shown again
                            // in the finally block even when CheckRegister fails.
                            win.Visible = false;
                            if (!CheckRegister()) {
                                doLogout();
                                return false;
                            }
                            HasLicense = true;
                        } finally {
                            win.Visible = true;
                        }
                    }


                } catch (Exception) {
                    //插件权限重置兼容最新版本talsarix没有问题
                }
                //权限功能兼容低版本talsarix保证版本安装包可以通用
                if (HasLicense && funcs.Contains("CUSTOM_DISPLAYCUSTOM_OFFICEREPORT")) {
                    WebConnect.hasLogging = true;
                    OnUpateUI();
                    CatalogElementImageCache = new CatalogElementImageCache();
                    CatalogElementImageCache.Cache(WebConnect);
                    if (CatalogElementCache == null) {
                        CatalogElementCache = new CatalogElementCache();
                    }
                    AddinSettings.Instance.UpdateServUrl(WebConnect.getServerInfo().serverURL);
                    showCustomTaskPane();
                    OnServerAction(new ServerActionEventArgs(ServerAction.Login, WebConnect.getServerInfo()));
                    return true;
                }
                MessageBox.Show(Resources.Tip_NoPermission, StringResource.SystemTip);
                doLogout();
                return false;
            }
        }
        #endregion


        /// <summary>
        /// Shows the no-licence message and then throws, so callers such as OnDragDrop and
        /// doRefreshData_ stop unless they catch ValbenixLicenseExcetpion.
        /// </summary>
        protected virtual void CheckLicense() {
            if (!HasLicense) {
                MessageBox.Show(Resources.Tip_NoLicense, StringResource.SystemTip);
                throw new ValbenixLicenseExcetpion();
            }
        }

        #region doLogin 登录
        /// <summary>
        /// Refuses a second login. Otherwise it needs a stored server URL and user name before
        /// running Login in a wait window.
        /// </summary>
        public bool doLogin() {
            if (WebConnect.hasLogging) {
                MessageBox.Show(Resources.Err_hasLogin, StringResource.SystemTip);
                return false;
            }
            ServerInfo info = new ServerInfo();
            var hasServerInfo = false;
            do {
                info = WebConnect.getServerInfo();
                // The loop repeats while doSetLogin returns true. doSetLogin returns false here,
                // so a missing server URL or user name ends the attempt after one check.
                if (!string.IsNullOrEmpty(info.serverURL) && !string.IsNullOrEmpty(info.userName)) {
                    hasServerInfo = true;
                    break;
                }
            } while (doSetLogin());
            if (!hasServerInfo) {
                return false;
            }
            // Login runs inside the wait window's callback, so its result is kept in this field
            // and read once WaitWindow.Show returns.
            loginResult = false;
            WaitWindow.Show((s, e) => {
                loginResult = Login(e.Window);
            }, Resources.DoLogin_Doing);
            return loginResult;
        }

        private void AsynLogin(object sender, WaitWindowEventArgs e) {
            var resPane = (ResourcePane) e.Arguments[0];
            if (resPane is not null && resPane.InvokeRequired) {
                resPane.Invoke(new LoginDelegate(Login), e.Window);
                return;
            }

            Login(e.Window);
        }

        public delegate bool LoginDelegate(WaitWindow win);

        private bool loginResult;
        #endregion
        #region doLogout
        /// <summary>
        /// The document is saved first, while hasLogging is still true, because
        /// doDocumentBeforeSave writes nothing after logout. Then the UI is updated, the pane
        /// hidden, the server session closed and every panel hidden.
        /// </summary>
        public void doLogout() {
            doDocumentBeforeSave();
            WebConnect.hasLogging = false;
            OnUpateUI();
            hideResourcePane();
            WebConnect.logout();
            HideAllPanel();
        }
        #endregion
        #region CheckConnect
        /// <summary>
        /// Wraps CheckLogin and turns its exceptions into messages: connection failure, server
        /// error with its detail, or anything else with its message. Every exception path returns
        /// false.
        /// </summary>
        public bool CheckConnect() {
            try {
                return CheckLogin();
            } catch (Exception ex) {
                if (ex is WebException && ((WebException) ex).Status == WebExceptionStatus.ConnectFailure) {
                    MessageBox.Show(Resources.CheckConnect_Error_Connect, StringResource.SystemTip);
                } else if (ex is RemoteInvokerException) {
                    MessageBox.Show(Resources.CheckConnect_Error_Server + (((RemoteInvokerException) ex).ServerDetail), StringResource.SystemTip);
                } else {
                    MessageBox.Show(Resources.CheckConnect_Error_Unknown + ex.Message, StringResource.SystemTip);
                }
            }
            return false;
        }
        #endregion

        virtual protected void HideAllPanel() {
        }

        /// <summary>
        /// Lets a derived handler switch to a report that is already open. A true result makes
        /// doInOpenDoc skip the download.
        /// </summary>
        virtual protected bool ActiveReport(string resId) {
            return false;
        }

        #region doOpenDoc 打开文件
        /// <summary>
        /// Requires a working connection, lets the user pick a server document, and opens it by id
        /// and alias.
        /// </summary>
        public void doOpenDoc() {
            if (!CheckConnect()) {
                return;
            }
            OpenDocDialog dialog = new OpenDocDialog(WebConnect, getOpenDocConfig());
            if (dialog.ShowDialog() == DialogResult.OK) {

                var resId = dialog.selectResource.id;
                doInOpenDoc(resId, dialog.selectResource.alias);
            }
        }

        /// <summary>
        /// Downloads the server document resId into a local file, opens it, and restores its server
        /// settings, result tree and content controls. A null resId does nothing.
        /// </summary>
        public void doInOpenDoc(string resId, string resAlias, string fileDir = null, bool activeRibbon = true) {
            if (ActiveReport(resId)) {
                return;
            }
            if (resId is not null) {
                // 产生文件替代用户文件名
                JArray paraArray = new JArray();
                paraArray.Add(resId);
                var service = WebConnect;
                // getFileResource returns the resource's metadata. orgname supplies the file
                // extension, setting the stored document settings and id the resource id.
                var resource = RemoteInvoker.InvokeMethod<JObject>(service, "UrlLinkService",
                            "getFileResource", paraArray);
                var fileName = resource.Value<string>("orgname");
                if (fileDir is null) {
                    // Without fileDir, the file is named after the alias with the server file's
                    // extension inside the configured document folder, e.g. alias "Q3" with
                    // orgname "x.docx" gives "<dir>\Q3.docx". A given fileDir only gets the
                    // extension appended.
                    var fileNameTmp = resAlias + Path.GetExtension(fileName);
                    fileDir = CombineInDocumentDir(AddinSettings.Instance.MyDocumentDir, fileNameTmp);
                } else {
                    fileDir += Path.GetExtension(fileName);
                }

                // 组织下载文件地址
                string url = service.getServerInfo().serverURL + "/vision/FileResource?" + "resId=" + resId
                             + "&resType=" + CatalogElementType.COM_EXCEL_2007_FILE.ToString();
                // 以二进制方式下载文件
                FileStream fs = File.Create(fileDir);
                // Downloads the file's bytes over the logged-in session's cookies into the newly
                // created file, overwriting any local file of that name.
                RemoteInvoker.InvokeBIOfficeDownload(service.CookieContainer, url, "GET", fs);
                fs.Close();

                openDocByDir(fileDir);

                showCustomTaskPane();
                CurrentDoc.SetCustomerXml(resource.Value<string>("setting"));
                // The remote id has to be set after the document opens, because CurrentDoc then
                // refers to the newly opened document, and after the server's settings replace its own.
                CurrentDoc.RemoteFileNodeId = resource.Value<string>("id");
                //刷新临时目录树
                getResourcePane().getImportResourceCatalogTree().initTree(WebConnect, null);

                InitContentControls();
                if (activeRibbon) {
                    ActiveRibbonTab();
                }
            }
        }

        protected virtual void ActiveRibbonTab() {
        }

        /// <summary>
        /// Keeps a document file inside dir: only the file-name part of fileName is used, and the
        /// resolved full path must start with dir's full path plus a separator. "..\x.docx" becomes
        /// "&lt;dir&gt;\x.docx". An empty name, such as from "abc\", throws IOException. An empty
        /// dir resolves against the current directory.
        /// </summary>
        private static string CombineInDocumentDir(string dir, string fileName) {
            var name = Path.GetFileName(fileName);
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
            var prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(baseDir, name));
            if (string.IsNullOrEmpty(name) || !fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) {
                throw new IOException("Invalid file name: " + fileName);
            }
            // The returned path is built from dir as given, not from its full form, so a relative
            // dir stays relative.
            return Path.Combine(dir, name);
        }

        #endregion

        #region doOpenHelp 打开帮助
        /// <summary>
        /// Opens the help page in Internet Explorer. The URL comes from the resource string
        /// System.HelpUrl, with a built-in default when that string is absent.
        /// </summary>
        public void doOpenHelp() {
            var url = ResourceService.GetString("System.HelpUrl", "http://help.example:18081/");
            Process.Start(new ProcessStartInfo("IExplore.exe") {
                WindowStyle = ProcessWindowStyle.Normal,
                Arguments = url
            });
        }
        #endregion

        #region isLogged 判断是否登录成功
        public bool isLogged() {
            return WebConnect.isLogged();
        }
        #endregion

        #region CheckLogin 检查是否登录
        /// <summary>
        /// Delegates to the connection's own session check. CheckConnect wraps this to turn its
        /// exceptions into messages.
        /// </summary>
        public bool CheckLogin() {
            return WebConnect.CheckLogin(true);
        }
        #endregion

        /// <summary>
        /// Hook run before the document is saved and refreshed.
        /// </summary>
        virtual public void OnSync() {
        }
        #region doRefreshData

        /// <summary>
        /// Full refresh of a published document. It saves to the server, gathers the parameters of
        /// every valid report in the result tree, asks for their values once (or takes the current
        /// ones when the layout hides them all), maps the answers to each report's parameters, and
        /// refreshes every item.
        /// </summary>
        public void doRefreshData(Hashtable parameterValuesTable = null) {
            // An unpublished document, or one made static (RemoteFileNodeId cleared), cannot be
            // refreshed.
            if (string.IsNullOrEmpty(CurrentDoc.RemoteFileNodeId)) {
                MessageBox.Show(Resources.ActionBaseHandler_Refresh_Publish);
                return;
            }
            OnSync();
            doSaveDoc();

            //重新刷新数据的时候应先清空上次刷新的参数值,不然就会使用到原先的参数值
            CurrentDoc.parametersValueDic.Clear();


            var resPane = getResourcePane();
            var allNodes = new List<AsyncTreeNode>();
            foreach (AsyncTreeNode n in resPane.getImportResourceTree().Nodes) {
                // Report nodes marked with the invalid image are left out of the refresh.
                if (n.SelectedImageKey != ResourcePane.InvalidImageKey) {
                    allNodes.Add(n);
                }
            }

            var paramDic = new GlobalResObjDict();
            //加载参数面板元素
            WaitWindow.Show((s, e) => {
                paramDic.LoadParamNodes(allNodes, WebConnect, false, e.Window);
            }, Resources.ActionBaseHandler_GetParaming);//将参数面板加载的值放在刷新之前


            // With no merged parameters, the table passed in (null by default) goes through
            // unchanged, and doRefreshData_ then opens the public parameter panel itself.
            if (paramDic.MergeParams.Count > 0) {
                string jsonarray = "";
                var hashtable = new Hashtable();

                if (IsParamsAllHide()) {
                    // When the layout hides every parameter, the current values of all report
                    // parameters are sent in the same JSON shape the web dialog returns (id, name,
                    // alias, value, displayValue).
                    var list = paramDic.ReportParams.SelectMany(s => s.Value).Select(s => s.Value).Select(s => new { s.id, s.name, s.alias, s.value, s.displayValue });
                    jsonarray = Newtonsoft.Json.JsonConvert.SerializeObject(list);
                } else {
                    // The registry emulation is set before the dialog's embedded browser is
                    // created. Cancel ends the refresh with no data changed.
                    SetBrowserEmulation();
                    var dlg = new WebParameterSettingForm();
                    dlg.initWebBrower(WebConnect, CurrentDoc.RemoteFileNodeId);
                    if (dlg.ShowDialog() == DialogResult.OK) {
                        jsonarray = dlg.paramvalues;
                    } else {
                        //点击取消
                        return;
                    }
                }
                var jarray = JArray.Parse(jsonarray);
                // Builds one table per report key. Each report parameter takes the first returned
                // entry whose id tail after the last '.' equals its name, or whose alias equals
                // its alias. The stored list is [value, displayValue, alias].
                foreach (var report in paramDic.ReportParams.Keys) {
                    var htable = new Hashtable();
                    hashtable.Add(report, htable);
                    var reportParams = paramDic.ReportParams[report];
                    //查看获取到的参数面板参数和当前文档的参数进行匹配
                    foreach (var param in reportParams) {
                        var name = param.Value.name;
                        var alias = param.Value.alias;
                        for (int i = 0; i < jarray.Count; i++) {
                            var paramId = param.Key;
                            var returnedAlias = jarray[i].Value<string>("alias");
                            var returnedId = jarray[i].Value<string>("id");
                            var returnedName = returnedId.Substring(returnedId.LastIndexOf(".") + 1);
                            var value = jarray[i].Value<string>("value");
                            var displayValue = jarray[i].Value<string>("displayValue");
                            if (name == returnedName || alias == returnedAlias || (returnedId.Contains("BizViewOutField_")
                                && paramId.Contains("BizViewOutField_")
                                && returnedAlias == param.Value.alias)) {
                                var values = new List<string> {
                                     value,displayValue,returnedAlias
                                };
                                htable.Add(param.Value.alias, values);
                                break;
                            }
                        }
                    }
                }
                parameterValuesTable = hashtable;
            }
            try {
                // RefreshAll is set for the whole refresh so the per-report parameter dialogs are
                // not opened again, and reset even if the refresh throws.
                _currentOpr = Operation.RefreshAll;
                doRefreshData_(parameterValuesTable);
            } finally {
                _currentOpr = Operation.Unknow;
            }
        }




        //改页参数是否全部隐藏
        bool IsParamsAllHide() {
            // True only when layout settings exist and place no parameter cell. A document without
            // settings counts as showing parameters.
            bool isParamsAllHide = false;
            var settings = CurrentDoc.Settings;
            if (!string.IsNullOrEmpty(settings)) {
                var layout = ParamLayoutSetting.ParseXml(settings);
                if (layout.Cells.Count() == 0) {
                    isParamsAllHide = true;
                }
            }
            return isParamsAllHide;
        }

        /// <summary>
        /// Performs the refresh once values are known. A missing licence throws from CheckLicense,
        /// and an invalid session returns. A null table is filled from the public parameter panel,
        /// where a cancel gives null and ends the refresh, while an empty table proceeds without
        /// values.
        /// </summary>
        private void doRefreshData_(Hashtable parameterValuesTable = null) {
            CheckLicense();
            if (!CheckLogin()) {
                return;
            }
            if (parameterValuesTable == null) {
                parameterValuesTable = showPublicParameterPanel();
            }
            if (parameterValuesTable is null) {
                return;
            }

            var resPane = getResourcePane();

            var allNodes = new List<AsyncTreeNode>();
            foreach (AsyncTreeNode n in resPane.getImportResourceTree().Nodes) {
                if (n.SelectedImageKey != ResourcePane.InvalidImageKey) {
                    allNodes.Add(n);
                }
            }
            // Arguments are passed as pane, nodes, refreshFormat, refresh type and value table.
            // The callback re-invokes itself on the pane's thread when needed, and
            // SHOW_PARAMETER_PANEL is applied to every node for this refresh.
            WaitWindow.Show((s, e) => {
                var pane = (ResourcePane) e.Arguments[0];
                if (pane.InvokeRequired) {
                    pane.Invoke(new RefreshNodesDataDelegate(RefreshNodesData), (List<AsyncTreeNode>) e.Arguments[1],
                        (bool) e.Arguments[2], (RefreshType) e.Arguments[3], e.Arguments[4] as Hashtable, e.Window);
                    return;
                }

                RefreshNodesData((List<AsyncTreeNode>) e.Arguments[1], (bool) e.Arguments[2],
                    (RefreshType) e.Arguments[3], e.Arguments[4] as Hashtable, e.Window);

            }, Resources.Tip_Doing, getResourcePane(), allNodes, false, RefreshType.SHOW_PARAMETER_PANEL, parameterValuesTable);
        }

        /// <summary>
        /// Refreshes the items of one report node, with progress counted over its children, no wait
        /// window and a fresh parameter table.
        /// </summary>
        public void doRefreshData(AsyncTreeNode node, bool refreshFormat) {
            var cnt = new Counter(node.Nodes.Count);
            cnt.stopWatch.Start();
            RefreshNode(node, refreshFormat, new Hashtable(), null, cnt);
        }

        /// <summary>
        /// One context is built per report node and reused for all its items. A node without
        /// children returns before any server call.
        /// </summary>
        private void RefreshNode(AsyncTreeNode node, bool refreshFormat, Hashtable ht, WaitWindow window, Counter counter) {
            if (node.Nodes.Count == 0) {
                return;
            }
            using (var ctx = OperationContex.CreateTable(node, WebConnect, ht, window)) {
                foreach (AsyncTreeNode n in node.Nodes) {
                    try {
                        // Parameter-rule items are rebound to the report's current parameter
                        // objects, first by id and then by alias, so a rule keeps working after
                        // the parameter id changes on the server.
                        if (n.DisplayType == ReportDisplayType.CALCULATE_RULE && n.Rule.type == CalculateRuleType.PARAMETER && ctx.Params != null) {
                            //如果参数不相同，可能是公式发生了修改不使用
                            bool matched = false;
                            for (var i = 0; i < ctx.Params.Length; i++) {
                                if (ctx.Params[i].id == n.Rule.parameterName) {
                                    n.Param = ctx.Params[i];
                                    n.Rule.param = ctx.Params[i];
                                    matched = true;
                                    break;
                                }
                            }
                            if (!matched) {
                                //参数id变化,做兼容处理按照参数名取值
                                for (var i = 0; i < ctx.Params.Length; i++) {
                                    if (ctx.Params[i].alias == n.Rule.parameterAlias) {
                                        n.Param = ctx.Params[i];
                                        n.Rule.param = ctx.Params[i];
                                        matched = true;
                                        break;
                                    }
                                }
                            }
                        }

                        ctx.BookmarkName = n.BookmarkName;
                        ctx.RefreshNode = n;
                        ctx.ControlNode = n;
                        doRefreshNodeData(ctx, refreshFormat);
                    } catch (RemoteInvokerException) {
                        throw;
                    } catch (Exception ex) {
                        logger.Error(ex);
                    } finally {
                        if (counter is not null) {
                            counter.Current++;
                            // Elapsed time is shown in seconds: 4500 ms is 4.5. Percent is Current
                            // / Count, e.g. 3 of 12 → 0.25.
                            window?.SetMessage(string.Format(Resources.RefreshNode_Process, counter.Current, counter.Count, counter.stopWatch.ElapsedMilliseconds / 1000D), counter.Percent);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Progress counter shared across reports. The list constructor sums the children of every
        /// report node, and the int constructor takes a given total.
        /// </summary>
        private class Counter {
            public Counter(List<AsyncTreeNode> nodes) {
                foreach (AsyncTreeNode n in nodes) {
                    Count += n.Nodes.Count;
                }
            }

            public Counter(int n) {
                Count = n;
            }

            public Stopwatch stopWatch = new Stopwatch();
            public int Current;
            public int Count;
            private List<AsyncTreeNode> nodes;
            private int p;

            public double Percent {
                get {
                    return ((double) Current) / Count;
                }
            }
        }
        /// <summary>
        /// 刷新页面上的数据区域的数据（包括切换页签）
        /// </summary>
        /// <param name="nodes"></param>
        private void RefreshNodesData(List<AsyncTreeNode> nodes, bool refreshFormat, RefreshType rt, Hashtable parameterValuesTable, WaitWindow window) {
            // Refreshes each report node in turn. rt, unless Unknow, overrides each node's
            // RefreshType only for the duration of its refresh, and the node's own type is
            // restored in finally.
            var counter = new Counter(nodes);
            counter.stopWatch.Start();
            RefreshType ownRefreshType;
            foreach (AsyncTreeNode n in nodes) {
                ownRefreshType = n.RefreshType;
                try {
                    if (rt != RefreshType.Unknow) {
                        n.RefreshType = rt;
                    }
                    // 没有子节点就不刷新
                    RefreshNode(n, refreshFormat, parameterValuesTable, window, counter);
                } catch (RemoteInvokerException) {
                    throw;
                } catch (Exception ex) {
                    logger.Error(ex);
                } finally {
                    n.RefreshType = ownRefreshType;
                }
            }
        }

        private delegate void RefreshNodesDataDelegate(List<AsyncTreeNode> nodes, bool refreshFormat, RefreshType rt, Hashtable parameterValuesTable, WaitWindow window);
        #endregion


        #region OnRefreshDataEvent
        /// <summary>
        /// Pane handler that refreshes both data and formatting of the given nodes.
        /// </summary>
        public void OnRefreshDataAndFormatEvent(object sender, List<AsyncTreeNode> nodes) {
            RefreshData(nodes, true);
        }

        /// <summary>
        /// Pane handler that refreshes data only, leaving formatting as it is.
        /// </summary>
        public void OnRefreshDataEvent(object sender, List<AsyncTreeNode> nodes) {
            RefreshData(nodes, false);
        }

        /// <summary>
        /// An empty list does nothing. The fresh Hashtable is shared by all nodes of this refresh,
        /// so each report's parameter answer is cached and reused for its later items.
        /// </summary>
        private void RefreshData(List<AsyncTreeNode> nodes, bool refreshFormat) {
            if (nodes.Count == 0) {
                return;
            }

            if (!CheckLogin()) {
                return;
            }

            var resPane = getResourcePane();

            var hashTable = new Hashtable();
            // RefreshType.Unknow keeps each node's own refresh type.
            WaitWindow.Show(WaitRefreshNodes, Resources.Tip_Doing, getResourcePane(), nodes, refreshFormat, RefreshType.Unknow, hashTable);
        }

        /// <summary>
        /// Wait-window callback taking the same argument order as RefreshData passes. It re-invokes
        /// on the pane's thread when called from another thread.
        /// </summary>
        public void WaitRefreshNodes(object s, WaitWindowEventArgs e) {
            var resPane = (ResourcePane) e.Arguments[0];
            if (resPane.InvokeRequired) {
                resPane.Invoke(new RefreshNodesDataDelegate(RefreshNodesData), e.Arguments[1], e.Arguments[2],
                    e.Arguments[3], e.Arguments[4], e.Window);
                return;
            }

            RefreshNodesData((List<AsyncTreeNode>) e.Arguments[1], (bool) e.Arguments[2],
                (RefreshType) e.Arguments[3], e.Arguments[4] as Hashtable, e.Window);

        }

        #endregion

        #region doSaveDoc 发布
        /// <summary>
        /// Override to block publishing of an unsupported file format. doSaveDoc and SaveAs stop
        /// when it returns false.
        /// </summary>
        virtual public bool CheckFileFormat() {
            return true;
        }

        /// <summary>
        /// Uploads a document that already has a server id, replacing that resource's file and
        /// settings. A document without an id goes through SaveAs(false), the first publish.
        /// </summary>
        public void doSaveDoc() {
            if (!CheckFileFormat()) {
                return;
            }
            if (!CheckConnect()) {
                return;
            }
            if (!string.IsNullOrEmpty(CurrentDoc.RemoteFileNodeId)) {

                // Resources missing from the document are dropped before it is saved and uploaded.
                RemoveMissingResources();

                var catalogSrv = new CatalogService(WebConnect);
                var fileNode = catalogSrv.getCatalogElementById(CurrentDoc.RemoteFileNodeId);
                var resName = fileNode.name;
                // The alias falls back to the name, and the local file is named after the alias.
                var resAlias = string.IsNullOrEmpty(fileNode.alias) ? fileNode.name : fileNode.alias;
                String fileName = resAlias + "." + getFileExt();

                var op = "EDIT";
                var idParamName = "_resID";
                var id = CurrentDoc.RemoteFileNodeId;

                var filePath = CombineInDocumentDir(AddinSettings.Instance.MyDocumentDir, fileName);
                filePath = SaveCurrentDocument(filePath);
                var customerXml = CurrentDoc.GetCustomerXml();
                using (Stream stream = new FileStream(filePath, FileMode.Open,
                    FileAccess.Read, FileShare.ReadWrite)) {
                    var formFields = new NameValueCollection();
                    formFields.Add("_fileName", resName);
                    formFields.Add("_fileAlias", resAlias);
                    formFields.Add(idParamName, id);
                    formFields.Add("_fileSetting", customerXml);
                    // Multipart upload over the session cookies with the EDIT operation, carrying
                    // the file plus its name, alias, resource id and the document's settings XML.
                    string resp = RemoteInvoker.postMultipartData(WebConnect.CookieContainer, WebConnect.getServerInfo().serverURL + "/vision/FileResource?op=" + op + "&resType=" + (CatalogElementType.COM_EXCEL_2007_FILE).ToString(), "_file", fileName, stream, formFields);
                    // The server reply is a page whose script holds "var obj=<json>;" before
                    // "if(parent.dialog". The JSON runs to the last ';' before that marker and
                    // supplies the message box text and title. A reply without "var obj=" shows
                    // nothing.
                    var start = resp.IndexOf("var obj=");
                    if (start >= 0) {
                        start += "var obj=".Length;
                        var end = resp.LastIndexOf("if(parent.dialog");
                        end = resp.LastIndexOf(';', end);
                        JObject jObject = JObject.Parse(resp.Substring(start, end - start));
                        MessageBox.Show((string) jObject["msg"], (string) jObject["title"]);
                    }
                }
            } else {
                SaveAs(false);
            }
        }

        /// <summary>
        /// Publishes the document through the save dialog. It either overwrites a chosen resource
        /// (EDIT with its id) or creates a new one under the chosen folder (CREATE with the parent
        /// id). isSaveAs decides what happens after a new resource is created.
        /// </summary>
        public void SaveAs(bool isSaveAs = true) {
            if (!CheckFileFormat()) {
                return;
            }
            SaveDocDialog dialog = new SaveDocDialog(WebConnect);
            if (dialog.ShowDialog() == DialogResult.OK) {
                // 保证文件名的命名不会有问题
                string fileName = "temp" + "." + getFileExt();
                string resName = null;
                var resAlias = resName;
                var resDesc = "";
                var op = "";
                var pIdParamName = null as string;
                var pId = null as string;
                // 如果是覆盖已有文件
                if (dialog.overwriteNode is not null) {
                    resName = dialog.overwriteNode.name;
                    resAlias = dialog.overwriteNode.alias;
                    resDesc = dialog.resDesc;
                    fileName = dialog.overwriteNode.name + "." + getFileExt();
                    op = "EDIT";
                    pIdParamName = "_resID";
                    pId = dialog.overwriteNode.id;
                } else {
                    resName = dialog.resName;
                    resDesc = dialog.resDesc;
                    resAlias = resName;
                    fileName = dialog.resName + "." + getFileExt();
                    op = "CREATE";
                    pIdParamName = "_pResID";
                    pId = dialog.selectNode.NodeId;
                }

                string filePath = CombineInDocumentDir(AddinSettings.Instance.MyDocumentDir, fileName);

                RemoveMissingResources();

                filePath = SaveCurrentDocument(filePath);
                var customerXml = CurrentDoc.GetCustomerXml();
                using (Stream stream = new FileStream(filePath, FileMode.Open,
                    FileAccess.Read, FileShare.ReadWrite)) {
                    var formFields = new NameValueCollection();
                    formFields.Add("_fileName", resName);
                    formFields.Add("_fileAlias", resAlias);
                    formFields.Add("_fileDesc", resDesc);
                    formFields.Add(pIdParamName, pId);
                    formFields.Add("_fileSetting", customerXml);
                    string resp = RemoteInvoker.postMultipartData(WebConnect.CookieContainer, WebConnect.getServerInfo().serverURL + "/vision/FileResource?op=" + op + "&resType=" + (CatalogElementType.COM_EXCEL_2007_FILE).ToString(), "_file", fileName, stream, formFields);

                    // A reply with "var obj=" carries a message to show, parsed as in doSaveDoc.
                    // Without it, the resource id is recorded on the document.
                    var start = resp.IndexOf("var obj=");
                    if (start >= 0) {
                        start += "var obj=".Length;
                        var end = resp.LastIndexOf("if(parent.dialog");
                        end = resp.LastIndexOf(';', end);
                        var obj = JObject.Parse(resp.Substring(start, end - start));
                        MessageBox.Show((string) obj["msg"], (string) obj["title"]);
                    } else {
                        if (dialog.overwriteNode is not null) {
                            CurrentDoc.RemoteFileNodeId = dialog.overwriteNode.id;
                        } else {
                            // The new resource id is taken from the reply as a quoted token: 'I'
                            // followed by at least 32 letters or digits.
                            Regex r = new Regex("\'(I[0-9a-zA-Z]{32,})\'");
                            Match m = r.Match(resp);
                            if (m.Success) {
                                var fileNodeId = m.Groups[1].Value;
                                // For Save As, the current document is closed and the new file is
                                // reopened from the server, on this (the host's) thread. For the first
                                // publish, the id is stored on the open document instead.
                                if (isSaveAs) {
                                    hideResourcePane();
                                    closeCurrentDoc();
                                    // The upload's hold on the local file ends before the download rewrites it.
                                    stream.Close();
                                    // Passes the new id, the resource name and the id again.
                                    // doInOpenDocParam opens with the first two and stores the
                                    // third on the reopened document.
                                    doInOpenDocParam(new object[] { fileNodeId, resName, m.Groups[1].Value });

                                } else {
                                    CurrentDoc.RemoteFileNodeId = m.Groups[1].Value;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the given resource after a 10 ms pause and stores its id on the current document.
        /// Every exception is swallowed, so a failed reopen leaves no message.
        /// </summary>
        private void doInOpenDocParam(Object o) {
            try {
                Thread.Sleep(10);
                var args = (object[])o;
                doInOpenDoc((string)args[0], (string)args[1]);
                //设置资源id
                if (CurrentDoc != null) {
                    CurrentDoc.RemoteFileNodeId = (string)args[2];
                }
            } catch {
            }
        }
        #endregion

        /// <summary>
        /// Opens the settings dialog and reports whether it was confirmed with OK.
        /// </summary>
        public bool doSetting() {
            var dlg = new SettingsForm();
            return dlg.ShowDialog() == DialogResult.OK;
        }

        /// <summary>
        /// Always declines, so doLogin never repeats its server-info check.
        /// </summary>
        public bool doSetLogin() {
            return false;
        }

        #region doShowResourcePane 显示资源窗口
        /// <summary>
        /// Toggles the pane form, creating it first when needed.
        /// </summary>
        virtual public void doShowResourcePane() {
            initResourcePaneForm();
            if (resourcePaneForm.Visible) {
                resourcePaneForm.Hide();
            } else {
                resourcePaneForm.Show();
            }
        }
        #endregion
        #region doToStaticData 将数据抽取为静态数据
        /// <summary>
        /// 将数据抽取为静态数据
        /// </summary>
        public void doToStaticData() {
            // "浇注为静态数据后,将无法通过点击刷新数据来更新数据,是否浇注?"
            DialogResult r = MessageBox.Show(Resources.ActionBaseHandler_ToStaticData, StringResource.SystemTip, MessageBoxButtons.YesNo);
            // Only an explicit No cancels. Closing the dialog another way also goes ahead with the
            // conversion.
            if (r == DialogResult.No) {
                return;
            }

            var resPane = getResourcePane();
            foreach (TreeNode importNode in resPane.getImportResourceTree().Nodes) {
                // Each report node's items are converted recursively through OnConvertToStatic
                // before the result tree is emptied.
                OnConvertToStatic(importNode);
            }

            resPane.clearAllNodesFromImportResourceTree();

            // Clearing the server id makes doRefreshData refuse later refreshes and makes
            // doSaveDoc publish as new.
            CurrentDoc.RemoteFileNodeId = "";
        }
        #endregion

        #region getResourcePane
        /// <summary>
        /// Null until the pane form has been created. Callers that check it stop early when it is
        /// missing.
        /// </summary>
        virtual public ResourcePane getResourcePane() {
            if (resourcePaneForm is not null) {
                return resourcePaneForm.getResourcePane();
            } else {
                return null;
            }
        }
        #endregion

        #region hideResourcePane
        /// <summary>
        /// Creates the form first when needed, so hiding never meets a null form.
        /// </summary>
        virtual public void hideResourcePane() {
            initResourcePaneForm();

            resourcePaneForm.Hide();
        }
        #endregion

        #region OnCreateUI
        virtual public void OnCreateUI() {
        }
        #endregion

        #region OnUpateUI
        /// <summary>
        /// Raises UpdateUIEvent. Login and doLogout call it after changing hasLogging.
        /// </summary>
        virtual public void OnUpateUI() {
            if (UpdateUIEvent is not null) {
                UpdateUIEvent(this, EventArgs.Empty);
            }
        }
        #endregion

        #region openDocByDir 打开目录当中的文件
        /// <summary>
        /// Hook that opens a local file. doInOpenDoc calls it with the downloaded path.
        /// </summary>
        virtual public void openDocByDir(Object fileNameObj) {
        }
        #endregion

        #region showCustomTaskPane
        /// <summary>
        /// Creates the pane form when needed and shows it.
        /// </summary>
        virtual public void showCustomTaskPane() {
            initResourcePaneForm();
            resourcePaneForm.Show();
        }
        #endregion

        #region InitCheckBoxContentControl
        virtual public void InitContentControls() {
        }
        #endregion

        #region showPublicParameterPanel

        /// <summary>
        /// Loads the parameters of the given report nodes in a wait window and wraps them in the
        /// public parameter panel for the current document.
        /// </summary>
        private IParamPanel CreatePublicParamPanel(List<AsyncTreeNode> nodes) {
            var dict = new GlobalResObjDict();
            WaitWindow.Show((s, e) => {
                dict.LoadParamNodes(nodes, WebConnect, false, e.Window);
            }, Resources.ActionBaseHandler_GetParaming);

            return new PublicParameterPanelForm2(WebConnect, CurrentDoc, dict);
        }
        /// <summary>
        /// 参数面板
        /// </summary>
        /// <returns>是否需要重新加载</returns>
        public Hashtable showPublicParameterPanel() {
            // Asks for parameter values of every report that has items. No parameters gives an
            // empty table, which lets the refresh go ahead; OK gives values keyed by report node
            // id; Cancel gives null. The panel is released in finally.
            var resPane = getResourcePane();
            resPane.InitTree();
            var nodes = new List<AsyncTreeNode>();
            foreach (AsyncTreeNode n in resPane.getImportResourceTree().Nodes) {
                if (n.Nodes.Count > 0) {
                    nodes.Add(n);
                }
            }
            var pnlForm = CreatePublicParamPanel(nodes);
            try {
                if (!pnlForm.hasParameter()) {
                    return new Hashtable();
                }
                DialogResult dialogResult = pnlForm.OpenDialog();
                Hashtable result = null;
                if (dialogResult == DialogResult.OK) {
                    result = pnlForm.getReportsParametersValuesTable();
                    //将参数值放在本地
                    var subResult = new Dictionary<string, List<string>>();
                    // Values are also copied into the document's flat dictionary keyed by
                    // parameter id. When several reports share an id, the first report's values
                    // are kept.
                    foreach (string key in result.Keys) {
                        Hashtable parmHasht = (Hashtable) result[key];
                        foreach (string parmId in parmHasht.Keys) {
                            List<string> parmValues = (List<string>) parmHasht[parmId];
                            if (!subResult.ContainsKey(parmId)) {
                                subResult.Add(parmId, parmValues);
                            }

                        }

                    }
                    CurrentDoc.parametersValueDic = subResult;
                }
                return result;
            } finally {
                pnlForm.DisposeService();
                if (!pnlForm.IsDisposed) {
                    pnlForm.Dispose();
                }
            }

        }

        #endregion

        #region 结果树事件

        /// <summary>
        /// Hook that clears the data of one inserted item from the document.
        /// </summary>
        virtual protected void OnClearReportData(AsyncTreeNode tempNode) {
        }

        virtual protected void OnDeleteReport(AsyncTreeNode tempNode) {
        }

        /// <summary>
        /// Hook that rewrites one inserted item from ctx. RefreshNode and the rule editor call it
        /// with RefreshNode, ControlNode and BookmarkName already set on ctx.
        /// </summary>
        virtual protected void doRefreshNodeData(OperationContex ctx, bool refreshFormat) {
        }

        virtual protected void doSelectReportEvent(object sender, AsyncTreeNode node) {

        }
        /// <summary>
        /// Computes the text for a rule. A CELL rule reads a table cell by 1-based data position,
        /// where negative values count from the end. A PARAMETER rule reads the display value
        /// (index 1) from the document's parameter dictionary. Out-of-range cells and unknown rule
        /// types return null.
        /// </summary>
        public string getRuleValue(Table t, CalculateRule rule) {
            if (rule.type == CalculateRuleType.CELL) {
                var cntRow = t.RowCount - t.HeadRowCount;
                var row = rule.rowIndex;
                var col = rule.columnIndex;
                // Row 0, column 0 or a magnitude beyond the data rows or columns is rejected. With
                // 5 data rows, -5 through -1 and 1 through 5 are accepted.
                if (row == 0 || Math.Abs(row) > cntRow || col == 0 || Math.Abs(col) > t.ColCount) {
                    return null;
                }
                // Negative indexes count from the end: with 5 data rows, -1 becomes 5 and -5
                // becomes 1. Columns work the same against ColCount.
                row += row < 0 ? 1 + cntRow : 0;
                col += col < 0 ? t.ColCount + 1 : 0;
                if (row + t.HeadRowCount <= t.RowCount && col <= t.ColCount) {

                    // Data rows follow the header rows: with HeadRowCount 2, data row 1 is table
                    // row 3.
                    var cell = t[row + t.HeadRowCount, col];
                    if (cell.VerticalMerge == VMerge.NotMerged || cell.VerticalMerge == VMerge.Start) {
                        return cell.GetDisplayValue();
                    } else {
                        //垂直单元格合并需要取合并单元格的值
                        for (var i = cell.Row; i >= 0; i--) {
                            if (t[i, cell.ColFrom].VerticalMerge == VMerge.Start) {
                                return t[i, cell.ColFrom].GetDisplayValue();
                            }
                        }
                    }
                }
                return string.Empty;
            } else if (rule.type == CalculateRuleType.PARAMETER) {
                if (CurrentDoc.parametersValueDic.ContainsKey(rule.parameterName)) {
                    // For computed parameters the display value is cut before its first '#'.
                    if (rule.param?.componentType == ComponentType.COMPUTING && rule.param != null) {
                        var displayValue = CurrentDoc.parametersValueDic[rule.parameterName][1];
                        return displayValue.Substring(0,displayValue.IndexOf("#"));
                    } else {
                        return CurrentDoc.parametersValueDic[rule.parameterName][1];
                    }
                } else {
                    // 将ID抽取重试..
                    var index = rule.parameterName.LastIndexOf('.');
                    var pname = rule.parameterName.Substring(index + 1);
                    foreach (string id in CurrentDoc.parametersValueDic.Keys) {
                        var idx = id.LastIndexOf('.');
                        if (id.Substring(idx + 1) == pname) {
                            return CurrentDoc.parametersValueDic[id][1];
                        }
                    }
                    var alias = rule.parameterAlias;
                    foreach (string a in CurrentDoc.parametersValueDic.Keys) {
                        if (a == alias) {
                            return CurrentDoc.parametersValueDic[a][1];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Converts one sheet of an NPOI workbook into a Table of the rows from the first to the
        /// last row holding a non-blank cell, across all used columns. Merged regions become spans,
        /// pictures in .xls sheets are attached to their anchor cell, and hidden rows and columns
        /// are recorded. Returns null when the sheet has no non-blank cell.
        /// </summary>
        public static Table ExcelFileToTable(IWorkbook wb, int sheetIndex = -1) {
            IFormulaEvaluator evaluator = null;
            // Formula cells are evaluated with the evaluator for the workbook's own format, .xlsx
            // or .xls.
            if (wb is NPOI.XSSF.UserModel.XSSFWorkbook) {
                evaluator = new NPOI.XSSF.UserModel.XSSFFormulaEvaluator(wb);
            } else {
                evaluator = new HSSFFormulaEvaluator(wb);
            }
            // sheetIndex -1 means the workbook's active sheet.
            var sheet = (sheetIndex == -1) ? wb.GetSheetAt(wb.ActiveSheetIndex) : wb.GetSheetAt(sheetIndex);
            var rowMin = 0;
            var colMin = 0;
            //导出的excel图片行列位置生成
            var picturesPos = new Dictionary<RowColPos, HSSFPicture>();
            // Only .xls drawings are scanned. Each picture is keyed by the row and column of its
            // anchor's top-left cell.
            if (sheet.DrawingPatriarch is HSSFPatriarch patriarch) {
                foreach (var shape in patriarch) {
                    if (shape is HSSFPicture) {
                        if (shape.Anchor is HSSFClientAnchor anchor) {
                            var pos = new RowColPos(anchor.Row1, anchor.Col1);
                            picturesPos.Add(pos, (HSSFPicture) shape);
                        }
                    }
                }

            }
            var mergedRegions = new List<CellRangeAddress>();
            for (var i = 0; i < sheet.NumMergedRegions; i++) {
                mergedRegions.Add(sheet.GetMergedRegion(i));
            }

            var cells = new List<ExcelCellData>();
            var colFirst = int.MaxValue;
            var colMax = int.MinValue;
            var rowUsed = -1;
            var rowBlank = -1;
            // Rows are walked in order and cells in column order. The filter below depends on that
            // order to stop at the first cell past the last used row.
            for (rowMin = sheet.FirstRowNum; rowMin <= sheet.LastRowNum; rowMin++) {
                var row = sheet.GetRow(rowMin);
                if (row is not null) {
                    // LastCellNum is one past the last cell, so the loop stops before it. colFirst
                    // and colMax widen over every cell visited, blank or merged ones included.
                    for (colMin = row.FirstCellNum; colMin < row.LastCellNum; colMin++) {
                        colFirst = Math.Min(colFirst, colMin);
                        colMax = Math.Max(colMax, colMin);

                        int regionIndex = 0;
                        bool mergedBegin = false;
                        for (; regionIndex < mergedRegions.Count; regionIndex++) {
                            if (mergedRegions[regionIndex].IsInRange(rowMin, colMin)) {
                                mergedBegin = mergedRegions[regionIndex].FirstRow == rowMin
                                    && mergedRegions[regionIndex].FirstColumn == colMin;
                                break;
                            }
                        }

                        // A cell outside all merged regions is collected. A region's top-left cell
                        // is collected with its spans, e.g. rows 2–3 by columns 1–4 gives RowSpan
                        // 2, ColSpan 4. Other cells inside a region are skipped.
                        if (regionIndex == mergedRegions.Count) {
                            ICell cell = row.GetCell(colMin);
                            ExcelCellData data = cell is null ? null : AddCell(cells, cell, picturesPos, evaluator);
                            if (cell is not null && data.Cell.CellType != CellType.Blank) {
                                // rowBlank keeps the first row with a non-blank cell and rowUsed
                                // the latest one.
                                rowUsed = rowMin;
                                if (rowBlank == -1) {
                                    rowBlank = rowMin;
                                }
                            }
                        } else if (mergedBegin) {
                            ICell cell = row.GetCell(colMin);
                            ExcelCellData data = cell is null ? null : AddCell(cells, cell, picturesPos, evaluator);
                            if (cell is not null) {
                                data.RowSpan = mergedRegions[regionIndex].LastRow - mergedRegions[regionIndex].FirstRow + 1;
                                data.ColSpan = mergedRegions[regionIndex].LastColumn - mergedRegions[regionIndex].FirstColumn + 1;
                                if (data.Cell.CellType != CellType.Blank) {
                                    rowUsed = rowMin;
                                    if (rowBlank == -1) {
                                        rowBlank = rowMin;
                                    }
                                }
                            }
                        }
                    }
                }
                if (cells.Count > 0) {
                    // Marks the last collected cell as the end of its row. A row that adds nothing
                    // marks the same cell again.
                    cells[cells.Count - 1].IsRowEnd = true;
                }
            }

            if (rowBlank < 0) {
                return null;
            }

            var targetCells = new List<ExcelCellData>();
            foreach (var cell in cells) {
                if (cell.Cell.RowIndex >= rowBlank) {
                    if (cell.Cell.RowIndex > rowUsed) {
                        break;
                    } else {
                        targetCells.Add(cell);
                    }
                }
            }

            // The table spans rowBlank..rowUsed and colFirst..colMax, with those offsets passed
            // in. Non-blank rows 2 to 6 over columns 1 to 4 give a 5 by 4 table.
            var srcTable = Table.Build(rowUsed - rowBlank + 1, colMax - colFirst + 1, targetCells, rowBlank, colFirst);
            // Sheet data carries no header rows, so every row counts as data for getRuleValue.
            srcTable.HeadRowCount = 0;


            //插入列合并分两种情况：
            //1.由于存在隐藏的单元格，导致数据展示需要从隐藏的单元格后的第一个非隐藏单元格开始
            //2.需要隐藏的列存在合并单元格
            //第一种情况excle是一行连续的单元格存在隐藏的情况，所以可以忽略从第一个单元格
            //第二种情况不存在左侧的隐藏列，所以不需要添加colMin进行处理
            for (var i = colFirst; i <= colMax; i++) {
                var isColumnHiddin = sheet.IsColumnHidden(i);
                // Hidden columns are recorded 1-based relative to colFirst: with colFirst 1,
                // hidden sheet column 3 becomes index 3.
                var colIndex = i - colFirst + 1;
                if (isColumnHiddin) {
                    srcTable.ColumnsHidden.Add(colIndex);
                }
            }
            //插入行隐藏
            //1.由于存在merge区域导致，每一行的第一个单元格一定不能是隐藏的，如果第一个单元格是隐藏的就取其右侧紧挨的一个非隐藏的单元格作为第一列进行展示
            //所以导致行隐藏起点行分为两类
            //1）没有合并区域的情况，row的起始就是隐藏列后第一个非隐藏列
            //2）存在合并区域的情况，row起始是隐藏后的第一个合并区域，如果是一行混合着存在，则获取到的集合是每行的，所以综合考虑起始行应该是数组中最小的
            for (int i = rowBlank; i <= sheet.LastRowNum; i++) {
                var sheetRow = sheet.GetRow(i);
                var isRowHidden = sheetRow != null && sheetRow.ZeroHeight;
                // Rows hidden by zero height are recorded 1-based from rowBlank, scanning down to
                // the sheet's last row.
                var rowIndex = i - rowBlank + 1;
                if (isRowHidden) {
                    srcTable.RowsHidden.Add(rowIndex);
                }
            }
            return srcTable;
        }

        /// <summary>
        /// Wraps a cell with the evaluator, appends it, and attaches any picture anchored at that
        /// exact row and column as Base64 with its image size.
        /// </summary>
        private static ExcelCellData AddCell(List<ExcelCellData> cells, ICell cell, Dictionary<RowColPos, HSSFPicture> cellPictures, IFormulaEvaluator evaluator) {
            var data = new ExcelCellData {
                Cell = cell,
                FormulaEvaluator = evaluator
            };
            cells.Add(data);

            HSSFPicture pict;
            if (cellPictures.TryGetValue(new RowColPos(data.Cell.RowIndex, data.Cell.ColumnIndex), out pict)) {
                data.PictureData = Convert.ToBase64String(pict.PictureData.Data);
                pict.GetPreferredSize();
                data.PictureSize = pict.GetImageDimension();
            }
            return data;
        }
        /// <summary>
        /// Default inserts no Excel file and returns null, so an EXCEL_FILE drop adds no
        /// result-tree node unless a derived handler overrides it.
        /// </summary>
        protected virtual String InsertExcelFile(OperationContex ctx) {
            return null;
        }
        /// <summary>
        /// ITableCell view of an NPOI cell. Text is rendered through the formula evaluator and NPOI
        /// number formatting, and span, row-end and picture data are filled in by ExcelFileToTable.
        /// </summary>
        private class ExcelCellData : ITableCell {
            public ExcelCellData() {
                RowSpan = ColSpan = 1;
                IsRowEnd = false;
            }

            public ICell Cell { get; set; }

            public IFormulaEvaluator FormulaEvaluator { get; set; }

            public int RowSpan { get; set; }

            public int ColSpan { get; set; }

            public bool IsRowEnd { get; set; }

            public object CellStyle {
                get {
                    return Cell.CellStyle;
                }
            }

            public String GetText() {
                // A formula cell is rendered from its evaluated result type. When evaluation
                // throws, it falls through to the plain rendering below.
                if (Cell.CellType == CellType.Formula) {
                    try {
                        var formulaResultType = FormulaEvaluator.EvaluateFormulaCell(Cell);
                        switch (formulaResultType) {
                            case CellType.Boolean:
                                return Cell.BooleanCellValue.ToString();
                            case CellType.Numeric:
                                return GetNumberValue(Cell);
                            case CellType.String:
                                return Cell.StringCellValue;
                            default:
                                return Cell.ToString();
                        }

                    } catch (Exception) {
                        Cell.ToString();
                    }
                }
                var cellValue = Cell.ToString();
                switch (Cell.CellType) {
                    case CellType.Numeric:
                        // Date-formatted numbers use DateTime.ToString with the current culture.
                        // Other numbers keep the cell's number format.
                        if (DateUtil.IsCellDateFormatted(Cell)) {
                            cellValue = Cell.DateCellValue.ToString();
                        } else {
                            cellValue = GetNumberValue(Cell);
                        }
                        break;
                    default:
                        cellValue = Cell.ToString();
                        break;
                }
                return cellValue;
            }
            private static MethodInfo _method;
            static ExcelCellData() {
                // Looks up a non-public instance method of NPOI's DataFormatter once for all
                // cells. GetNumberValue only works while DataFormatter has that method taking the
                // cell.
                _method = typeof(DataFormatter).GetMethod("GetFormattedNumberString", BindingFlags.Instance | BindingFlags.NonPublic);
            }
            public static string GetNumberValue(ICell cell) {
                return _method.Invoke(new DataFormatter(), new object[] { cell }).ToString();
            }

            /// <summary>
            /// Raw value for string, numeric and boolean cells. Blank, formula, error and any other
            /// cell type all yield an empty string.
            /// </summary>
            public object GetValue() {
                if (Cell.CellType == CellType.String) {
                    return Cell.StringCellValue;
                } else if (Cell.CellType == CellType.Numeric) {
                    return Cell.NumericCellValue;
                } else if (Cell.CellType == CellType.Boolean) {
                    return Cell.BooleanCellValue;
                } else if (Cell.CellType == CellType.Blank) {
                    return string.Empty;
                }

                return string.Empty;
            }

            public int GetRowIndex() {
                return Cell.RowIndex;
            }

            public int GetColumnIndex() {
                return Cell.ColumnIndex;
            }

            public String PictureData { get; set; }
            public Size PictureSize { get; set; }
        }

        /// <summary>
        /// Value-type dictionary key for a cell position. Equal row and column mean equal keys.
        /// </summary>
        private class RowColPos {
            public int Row { get; set; }
            public int Col { get; set; }

            public RowColPos(int row, int col) {
                Row = row;
                Col = col;
            }

            public override bool Equals(object obj) {
                if (obj is null) {
                    return false;
                } else {
                    var otherPos = obj as RowColPos;
                    if (otherPos is null) {
                        return false;
                    } else {
                        return Row == otherPos.Row && Col == otherPos.Col;
                    }
                }
            }


            public override int GetHashCode() {
                // For example (1, 2) hashes to 28. (0, 28) also hashes to 28, and Equals tells
                // such keys apart.
                return 26 * Row + Col;
            }

        }

        /// <summary>
        /// Marks what the handler is doing. The parameter dialog methods read it through
        /// _currentOpr.
        /// </summary>
        private enum Operation {
            Unknow = 0,
            RefreshAll = 1,
        }

        #endregion

        #region 事件注册

        /// <summary>
        /// Connects the pane's selection, clear, delete, refresh, drag-drop and grid events to this
        /// handler. When the pane is disposed, most of them are unhooked again so the disposed pane
        /// does not keep calling in.
        /// </summary>
        protected void RegistCallbackEvent(ResourcePane resPane) {
            resPane.selectReportEvent += doSelectReportEvent;
            resPane.ClearDataEvent += ClearDataHandle;
            resPane.DeleteReportEvent += DeleteReportHandle;
            resPane.refreshDataAndFormatEvent += OnRefreshDataAndFormatEvent;
            resPane.refreshDataEvent += OnRefreshDataEvent;
            resPane.dragAndDropEvent += OnDragDrop;
            resPane.GetGridDataEvent += OnGetGridDataEvent;
            resPane.IsValidBookmark = IsValidBookmark;
            resPane.getImportResourceCatalogTree().editCalculatorRuleEvent += ActionBaseHandler_editCalculatorRuleEvent;
            resPane.getImportResourceCatalogTree().ConvertToStaticEvent += ActionBaseHandler_ConvertToStaticEvent;
            resPane.Disposed += (sender, e) => {
                //取消按回调
                resPane.selectReportEvent -= doSelectReportEvent;
                resPane.ClearDataEvent -= ClearDataHandle;
                resPane.DeleteReportEvent -= DeleteReportHandle;
                resPane.refreshDataAndFormatEvent -= OnRefreshDataAndFormatEvent;
                resPane.refreshDataEvent -= OnRefreshDataEvent;
                resPane.dragAndDropEvent -= OnDragDrop;
                resPane.GetGridDataEvent -= OnGetGridDataEvent;
                resPane.IsValidBookmark = null;
                resPane.getImportResourceCatalogTree().editCalculatorRuleEvent -= ActionBaseHandler_editCalculatorRuleEvent;
            };
            resPane.ImportResourceLabelAfterEdit += ImportResourceLabel_AfterEdit;
        }
        virtual public void ImportResourceLabel_AfterEdit(object sender, NodeLabelEditEventArgs e) {

        }

        /// <summary>
        /// The JSON is first read as a base control to learn DisplayType and NodeId, then read
        /// again as the matching concrete type. For CALCULATE_RULE, NodeId "grid" selects a cell
        /// control and "param" a parameter control, and any other type stays a base control. A tag
        /// without ContentControl yields null.
        /// </summary>
        public ContentControlNode DeserializeCtrl(String json) {
            var contentTag = Newtonsoft.Json.JsonConvert.DeserializeObject<ContentControlTag<ContentControlNode>>(json);
            if (contentTag.ContentControl == null) {
                return null;
            }

            var node = contentTag.ContentControl;
            if (node.DisplayType == ReportDisplayType.GRID.ToString()) {
                node = Newtonsoft.Json.JsonConvert.DeserializeObject<ContentControlTag<TableContentControl>>(json).ContentControl;
            }
            if (node.DisplayType == ReportDisplayType.CALCULATE_RULE.ToString()) {
                if (node.NodeId == "grid") {
                    node = Newtonsoft.Json.JsonConvert.DeserializeObject<ContentControlTag<CellContentControl>>(json).ContentControl;
                } else if (node.NodeId == "param") {
                    node = Newtonsoft.Json.JsonConvert.DeserializeObject<ContentControlTag<ParamContentControl>>(json).ContentControl;
                }
            }

            if (node.DisplayType == ReportDisplayType.EXCEL_CHART.ToString()) {
                node = Newtonsoft.Json.JsonConvert.DeserializeObject<ContentControlTag<ChartContentControl>>(json).ContentControl;
            }

            if (node.DisplayType == ReportDisplayType.IMAGE.ToString()) {
                node = Newtonsoft.Json.JsonConvert.DeserializeObject<ContentControlTag<ImageContentControl>>(json).ContentControl;
            }
            return node;
        }

        /// <summary>
        /// Builds the same control types from a tree node, chosen by the same DisplayType and
        /// NodeId rules as the JSON overload.
        /// </summary>
        public ContentControlNode DeserializeCtrl(AsyncTreeNode node) {
            var ctrl = new ContentControlNode {
                DisplayType = node.DisplayType.ToString(),
                NodeId = node.NodeId,
            };

            if (ctrl.DisplayType == ReportDisplayType.GRID.ToString()) {
                ctrl = new TableContentControl(node);
            }

            if (ctrl.DisplayType == ReportDisplayType.CALCULATE_RULE.ToString()) {
                if (ctrl.NodeId == "grid") {
                    ctrl = new CellContentControl(node);
                } else if (ctrl.NodeId == "param") {
                    ctrl = new ParamContentControl(node);
                }
            }

            if (ctrl.DisplayType == ReportDisplayType.EXCEL_CHART.ToString()) {
                ctrl = new ChartContentControl(node);
            }

            if (ctrl.DisplayType == ReportDisplayType.IMAGE.ToString()) {
                ctrl = new ImageContentControl(node);
            }
            return ctrl;
        }
        /// <summary>
        /// For each selected node, its own bookmark is converted first and then every bookmark
        /// below it.
        /// </summary>
        private void ActionBaseHandler_ConvertToStaticEvent(object sender, AsyncTreeNodeEventArgs e) {
            foreach (var node in e.Nodes) {
                if (!string.IsNullOrEmpty(node.BookmarkName)) {
                    OnConvertToStatic(node.BookmarkName);
                }
                if (node.Nodes.Count > 0) {
                    OnConvertToStatic(node);
                }
            }
        }

        /// <summary>
        /// Depth-first over the subtree. Each AsyncTreeNode with a bookmark is converted, then its
        /// children are visited.
        /// </summary>
        virtual protected void OnConvertToStatic(TreeNode n) {
            foreach (TreeNode tempNode in n.Nodes) {
                var tempAsyncTreeNode = tempNode as AsyncTreeNode;
                if (tempAsyncTreeNode != null &&
                    !string.IsNullOrEmpty(tempAsyncTreeNode.BookmarkName)) {
                    OnConvertToStatic(tempAsyncTreeNode.BookmarkName);
                }
                if (tempNode.Nodes.Count > 0) {
                    OnConvertToStatic(tempNode);
                }
            }
        }

        /// <summary>
        /// Hook that turns one bookmarked item into static content.
        /// </summary>
        virtual protected void OnConvertToStatic(String bookmarkName) {
        }

        /// <summary>
        /// Creates the form only when none exists or the old one was disposed, so events are
        /// registered once per form. Closing the form saves the tree into the document.
        /// </summary>
        private void initResourcePaneForm() {
            if (resourcePaneForm is null || resourcePaneForm.IsDisposed) {
                resourcePaneForm = new ResourcePaneForm(WebConnect);
                RegistCallbackEvent(resourcePaneForm.resPane);
                resourcePaneForm.doClosingEvent += doDocumentBeforeSave;
            }
        }

        /// <summary>
        /// Edits the rule of an item already in the result tree. The report's parameters and
        /// extended data table feed the rule dialog, and on OK the new rule and its parameter are
        /// set on the item, which is then refreshed without formatting.
        /// </summary>
        protected void ActionBaseHandler_editCalculatorRuleEvent(object sender, AsyncTreeNode selectedNode) {
            if (!CheckLogin()) {
                return;
            }
            var parentNode = (AsyncTreeNode) selectedNode.Parent;
            using var ctx = OperationContex.CreateTable(parentNode, WebConnect, null);
            var parameters = ctx.Params;
            if (!ctx.showParameterPanelResult) {
                return;
            }

            using (var ruleSelectForm = new CalculateRuleForm(parentNode, selectedNode, parameters, ctx.DataTableEx)) {
                if (ruleSelectForm.ShowDialog() == DialogResult.OK) {
                    ctx.RefreshNode = selectedNode;
                    var rule = ruleSelectForm.getCalculateRule();

                    selectedNode.Rule = rule;
                    selectedNode.Rule.param = ruleSelectForm.SelectParam;

                    doRefreshNodeData(ctx, false);
                }
            }
        }

        /// <summary>
        /// Sets parameter values for manage-type reports before a refresh. SHOW_PARAMETER_PANEL
        /// fetches each parameter's default from the server instead of asking. Otherwise cached
        /// answers in ht are applied, or the report's parameter dialog opens, and its OK or Cancel
        /// is cached under the report node id.
        /// </summary>
        internal bool showMangeReportParameterPanel(AsyncTreeNode resNode,
            ManageSimpleReportBean[] manageSimpleReportBean, RefreshType refreshType, Hashtable ht, WaitWindow win) {
            var webConnection = WebConnect;
            //弹出参数面板
            if (refreshType == RefreshType.SHOW_PARAMETER_PANEL) {
                foreach (var rep in manageSimpleReportBean) {
                    var parmPanel = new ParameterPanelService(rep.parameterPanelId, webConnection);
                    foreach (var parm in rep.@params) {
                        var parmValues = parmPanel.getParamDefaultValue(parm.id);
                        var value = new List<string>();
                        // The server default arrives as a pair, value then display value, stored
                        // in that order in the document's dictionary.
                        value.Add(parmValues[0]);
                        value.Add(parmValues[1]);
                        CurrentDoc.addParameterValueToDic(parm.id, value);
                    }
                }
                return true;
            } else {
                #region 处理公共参数或者自己选择的参数

                var resNodeId = resNode.NodeId;
                if (ht.ContainsKey(resNodeId)) {
                    // A cached false records an earlier Cancel for this report, so its items are
                    // skipped without asking again.
                    if (ht[resNodeId] is bool) {
                        return false;
                    } else {
                        var hashtable = (Hashtable) ht[resNodeId];
                        foreach (var rep in manageSimpleReportBean) {
                            var parmPanel = new ParameterPanelService(rep.parameterPanelId, webConnection);
                            foreach (var parm in rep.@params) {
                                if (hashtable.ContainsKey(parm.id)) {
                                    var parmValues = (List<string>) hashtable[parm.id];
                                    // Only [value, displayValue] pairs are applied, both to the
                                    // document dictionary and to the server panel.
                                    if (parmValues.Count == 2) {
                                        CurrentDoc.addParameterValueToDic(parm.id, parmValues);

                                        parmPanel.setParamValue(parm.id, parmValues[0], parmValues[1]);
                                    }
                                }
                            }
                        }
                    }
                    return true;
                } else {
                    //刷新数据会自动弹出参数框，如果弹出参数框点了取消数据刷新时就会再次弹出
                    //刷新数据不再弹出参数框，在RefreshNodesData进行处理，点击cancel或者异常终止循环
                    if (_currentOpr == Operation.RefreshAll) {
                        logger.Error("参数面板出现问题");
                        return false;
                    }

                    //显示报表的参数面板
                    var dlg = new ParameterPanelForm();
                    foreach (var rep in manageSimpleReportBean) {
                        var parmPanel = new ParameterPanelService(rep.parameterPanelId, webConnection);
                        //这个方法会请求服务器参数
                        dlg.initPanel(parmPanel, CurrentDoc, rep.@params, webConnection, resNode);
                    }
                    dlg.Text = resNode.NodeAlias;

                    if (win is not null) {
                        win.Visible = false;
                    }
                    try {
                        // 对选中的节点打开参数对话框
                        var result = dlg.ShowDialog();
                        if (win is not null) {
                            win.Visible = true;
                        }
                        if (result == DialogResult.OK) {
                            var parmValueTable = new Hashtable();
                            foreach (var rep in manageSimpleReportBean) {
                                var parmPanel = new ParameterPanelService(rep.parameterPanelId, webConnection);
                                foreach (var parm in rep.@params) {
                                    var parmValues = dlg.getParamValues(parm);
                                    if (parmValues.Count == 2) {
                                        CurrentDoc.addParameterValueToDic(parm.id, parmValues);
                                        parmPanel.setParamValue(parm.id, parmValues[0], parmValues[1]);
                                    }
                                    //以编码作为key保存每次的修改，在点击OK的时候统一设置
                                    if (!parmValueTable.ContainsKey(parm.id)) {
                                        parmValueTable.Add(parm.id, parmValues);
                                    }
                                }
                            }
                            if (!ht.ContainsKey(resNodeId)) {
                                ht.Add(resNodeId, parmValueTable);
                            }
                            return true;
                        } else {
                            // Caching false makes the report's remaining items skip without
                            // another prompt.
                            ht.Add(resNodeId, false);
                            return false;
                        }
                    } finally {
                        dlg.Dispose();
                    }




                }

                #endregion

            }
        }

        /// <summary>
        /// Writes a value under HKEY_CURRENT_USER, creating the key when it is missing. Returns 1
        /// on success and 0 when anything throws.
        /// </summary>
        public static int SetValueRegEdit(String path, String name, String value) {
            try {
                var currentUser = Microsoft.Win32.Registry.CurrentUser;
                var softKey = currentUser.OpenSubKey(path, true);
                if (softKey is null) {
                    softKey = currentUser.CreateSubKey(path);
                }
                softKey.SetValue(name, value, Microsoft.Win32.RegistryValueKind.DWord);
            } catch (Exception) {
                return 0;
            }
            return 1;
        }
        /// <summary>
        /// Reads a value under HKEY_CURRENT_USER as text. A missing key, a missing value or any
        /// other error yields an empty string.
        /// </summary>
        public static String getValueRegEdit(String path, String name) {
            String value;
            try {
                var currentUser = Microsoft.Win32.Registry.CurrentUser;
                var softKey = currentUser.OpenSubKey(path);
                value = softKey.GetValue(name).ToString();
            } catch (Exception) {
                return "";
            }
            return value;
        }

        private bool hasSetWebBrowserReg = false;

        /// <summary>
        /// Runs once per handler instance, guarded by hasSetWebBrowserReg. For each listed host
        /// process name, the value is written only when the stored one differs.
        /// </summary>
        private void SetBrowserEmulation() {
            if (!hasSetWebBrowserReg) {
                var value = getValueRegEdit(WebBrowserRegPath, "WebBrowser.exe");
                if (!"11000".Equals(value)) {
                    SetValueRegEdit(WebBrowserRegPath, "WebBrowser.exe", "11000");
                }

                value = getValueRegEdit(WebBrowserRegPath, "WINWORD.EXE");
                if (!"11000".Equals(value)) {
                    SetValueRegEdit(WebBrowserRegPath, "WINWORD.EXE", "11000");
                }

                value = getValueRegEdit(WebBrowserRegPath, "POWERPNT.EXE");
                if (!"11000".Equals(value)) {
                    SetValueRegEdit(WebBrowserRegPath, "POWERPNT.EXE", "11000");
                }

                value = getValueRegEdit(WebBrowserRegPath, "wpsoffice.exe");
                if (!"11000".Equals(value)) {
                    SetValueRegEdit(WebBrowserRegPath, "wpsoffice.exe", "11000");
                }

                value = getValueRegEdit(WebBrowserRegPath, "wps.exe");
                if (!"11000".Equals(value)) {
                    SetValueRegEdit(WebBrowserRegPath, "wps.exe", "11000");
                }
                hasSetWebBrowserReg = true;
            }
        }

        /// <summary>
        /// 参数面板
        /// </summary>
        /// <returns>是否需要重新加载</returns>
        public bool showParameterPanel(AsyncTreeNode resNode, ParameterPanelService paramService,
           Parameter[] reportParams, RefreshType refreshType, Hashtable ht, WaitWindow win) {

            //处理各页签切换的默认值
            var resNodeId = resNode.NodeId;
            // Sets one report's parameter values before its items refresh. Cached answers in ht
            // are applied first, with fallbacks for changed ids. A missing answer opens the web
            // dialog for supported report types, or the public parameter panel for the rest, and
            // the outcome is cached so the report is not asked again in the same refresh.
            if (ht.ContainsKey(resNodeId)) {
                if (ht[resNodeId] is bool) {
                    return false;
                } else {
                    var hashtable = (Hashtable) ht[resNodeId];
                    foreach (var parm in reportParams) {
                        if (hashtable.ContainsKey(parm.id)) {
                            var parmValues = (List<string>) hashtable[parm.id];
                            // At least value and display value are needed. A third element, when
                            // present, is the alias used by the fallback below.
                            if (parmValues.Count >= 2) {
                                CurrentDoc.addParameterValueToDic(parm.id, parmValues);
                                paramService.setParamValue(parm.id, parmValues[0], parmValues[1]);
                            }
                        } else {
                            //参数发生变化，取缓存的值为上次修改的
                            bool matched = false;
                            foreach (string tempParamId in hashtable.Keys) {
                                //每日执行的id会变化
                                var index = tempParamId.LastIndexOf('.');
                                // Fallback for ids that change on the server: a cached key whose
                                // part after the last '.' equals the parameter's name, e.g. key
                                // "r.20240101.Region" for name "Region", supplies the values.
                                if (tempParamId.Substring(index + 1) == parm.name) {
                                    var parmValues = (List<string>) hashtable[tempParamId];
                                    CurrentDoc.addParameterValueToDic(parm.id, parmValues);
                                    paramService.setParamValue(parm.id, parmValues[0], parmValues[1]);
                                    matched = true;
                                    break;
                                }
                            }
                            if (!matched) {
                                //参数id变化,做兼容处理按照参数名称取值
                                foreach (DictionaryEntry entry in hashtable) {
                                    var parmValues = entry.Value as List<string>;
                                    // Last fallback: a cached list whose third element equals the
                                    // parameter's alias. Those values are stored under the alias
                                    // instead of the id.
                                    if (parmValues is not null && parmValues.Count > 2 && parmValues[2] == parm.alias) {
                                        CurrentDoc.addParameterValueToDic(parm.alias, parmValues);
                                        paramService.setParamValue(parm.id, parmValues[0], parmValues[1]);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            } else {
                //刷新数据会自动弹出参数框，如果弹出参数框点了取消数据刷新时就会再次弹出
                //刷新数据不再弹出参数框，在RefreshNodesData进行处理，点击cancel或者异常终止循环
                if (_currentOpr == Operation.RefreshAll) {
                    logger.Error("参数面板出现问题");
                    return false;
                }

                // These report types use the web parameter dialog, whose answer is a JSON array of
                // id, value, alias and displayValue entries.
                if ("SPREADSHEET_REPORT".Equals(resNode.NodeType)
                    || "SIMPLE_REPORT".Equals(resNode.NodeType)
                    || "DashboardMap".Equals(resNode.NodeType)
                    || "Dashboard".Equals(resNode.NodeType)
                    || "OLAP_REPORT".Equals(resNode.NodeType)
                    || "COMBINED_QUERY".Equals(resNode.NodeType)
                    || "INSIGHT".Equals(resNode.NodeType)) {
                    if (win is not null) {
                        win.Visible = false;
                    }
                    // The document's parameter dictionary is emptied before the dialog, so only
                    // this report's new answers remain afterwards.
                    CurrentDoc.parametersValueDic.Clear();
                    SetBrowserEmulation();
                    var dlg = new WebParameterSettingForm();
                    //我的自定义框架中的webbrower的source不能直接赋值
                    dlg.initWebBrower(WebConnect, resNode.NodeId);
                    if (dlg.ShowDialog() == DialogResult.OK) {

                        #region 请求服务器设置参数
                        var allReportParams = paramService.getParameterList();
                        var hashtable = new Hashtable();

                        //浅析参数面板返回值
                        var parmsStr = dlg.paramvalues;
                        var parmPanelResolModel = JArray.Parse(parmsStr);

                        for (int i = 0; i < parmPanelResolModel.Count; i++) {
                            var id = parmPanelResolModel[i].Value<string>("id");
                            var value = parmPanelResolModel[i].Value<string>("value");
                            var alias = parmPanelResolModel[i].Value<string>("alias");
                            var displayValue = parmPanelResolModel[i].Value<string>("displayValue");
                            //如果都为空判断为全部隐藏了
                            if (value is not null && displayValue is not null) {
                                var parmValues = new List<string>();
                                parmValues.Add(value);
                                parmValues.Add(displayValue);
                                CurrentDoc.addParameterValueToDic(alias, parmValues);
                                //此处参数id做了变更，需要清除参数名发生变化的情况下参数id应该取服务器返回的实体字段名
                                string repId = null;
                                foreach (var param in allReportParams) {
                                    if (param.id == id) {
                                        repId = id;
                                        break;
                                    } else {
                                        // When an id returned by the web dialog is not among the
                                        // server's parameter ids, it is matched by the part from
                                        // its last '.' onward, dot included; ids without a '.'
                                        // have no such part. An exact id match stops the search.
                                        // Otherwise the last suffix match is used, and failing
                                        // that the returned id is used as is.
                                        var endIdx = id.LastIndexOf(".");
                                        var paramEndIdx = param.id.LastIndexOf(".");
                                        if (endIdx >= 0 && paramEndIdx >= 0 && id.Substring(endIdx) == param.id.Substring(paramEndIdx)) {
                                            repId = param.id;
                                        }
                                    }
                                }
                                if (repId is null) {
                                    repId = id;
                                }
                                paramService.setParamValue(repId, value, displayValue);
                                // Answers are cached under the id returned by the dialog, not the
                                // matched server id, and the first occurrence of an id wins.
                                if (!hashtable.ContainsKey(id)) {
                                    hashtable.Add(id, parmValues);
                                }
                            }
                        }

                        if (!ht.ContainsKey(resNodeId)) {
                            ht.Add(resNodeId, hashtable);
                        }
                        return true;
                        #endregion
                    } else {
                        //点击取消
                        return false;
                    }

                }
                #region 处理参数循环分为data参数面板循环和report参数面板循环
                else {

                    var nodes = new List<AsyncTreeNode>();
                    nodes.Add(resNode);
                    var pnlForm = CreatePublicParamPanel(nodes);
                    try {
                        if (win is not null) {
                            win.Visible = false;
                        }
                        // A report without parameters proceeds without caching anything in ht.
                        if (!pnlForm.hasParameter()) {
                            return true;
                        }
                        DialogResult dialogResult = pnlForm.OpenDialog();
                        Hashtable result = null;
                        if (dialogResult == DialogResult.OK) {
                            var hashtable = new Hashtable();
                            result = pnlForm.getReportsParametersValuesTable();
                            //将参数值放在本地
                            var subHashtable = (Hashtable) result[resNode.NodeId];
                            foreach (var parm in reportParams) {
                                var parmValues = (List<String>) subHashtable[parm.id];
                                //处理下匹配每日执行的时间或者
                                if (parmValues is null) {
                                    // The id is matched from its second '.' onward. "a.b.c.d"
                                    // compares ".c.d". Ids with fewer than two dots, or with no
                                    // match, are skipped.
                                    var index = parm.id.IndexOf('.');
                                    if (index < 0) {
                                        continue;
                                    }
                                    index = parm.id.IndexOf('.', index + 1);
                                    if (index < 0) {
                                        continue;
                                    }
                                    var idTail = parm.id.Substring(index);
                                    foreach (string key in subHashtable.Keys) {
                                        index = key.IndexOf('.');
                                        if (index >= 0) {
                                            index = key.IndexOf('.', index + 1);
                                            if (index >= 0) {
                                                var keyTail = key.Substring(index);
                                                if (keyTail == idTail) {
                                                    parmValues = (List<String>) subHashtable[key];
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (parmValues is null) {
                                        continue;
                                    }
                                }

                                // Only [value, displayValue] pairs are applied. The list is still
                                // cached, so later items of this report reuse it.
                                if (parmValues.Count == 2) {
                                    CurrentDoc.addParameterValueToDic(parm.id, parmValues);
                                    paramService.setParamValue(parm.id, parmValues[0], parmValues[1]);
                                }
                                //以编码作为key保存每次的修改，在点击OK的时候统一设置
                                if (!hashtable.ContainsKey(parm.id)) {
                                    hashtable.Add(parm.id, parmValues);
                                }
                            }
                            if (!ht.ContainsKey(resNodeId)) {
                                ht.Add(resNodeId, hashtable);
                            }
                            return true;
                        }
                        // Cancel is cached as false, so this report's later items are skipped
                        // without another prompt.
                        ht.Add(resNodeId, false);
                        return false;
                    } finally {
                        pnlForm.Dispose();
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// 参数布局: lays out the parameters the document's parameter panel shows (those the server
        /// displays, of the reports with inserted items) and keeps the layout in the document.
        /// </summary>
        public void ParamLayout() {
            // Only report nodes that have inserted items contribute parameters. Loading runs in a
            // wait window that also prepares the dialog, which is then shown modally.
            var resPane = getResourcePane();
            resPane.InitTree();
            var nodes = new List<AsyncTreeNode>();
            foreach (AsyncTreeNode n in resPane.getImportResourceTree().Nodes) {
                if (n.Nodes.Count > 0) {
                    nodes.Add(n);
                }
            }
            using (var dlg = new ParamLayoutForm()) {
                var dict = new GlobalResObjDict();
                WaitWindow.Show((s, e) => {
                    dict.LoadParamNodes(nodes, WebConnect, false, e.Window);
                    dlg.Init(CurrentDoc, dict, WebConnect);
                }, Resources.ActionBaseHandler_GetParaming);
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Same layout dialog, but its parameters come from GetGlobalResObjDict, which covers every
        /// report node in the result tree.
        /// </summary>
        public void WebParamLayout() {
            using (var dlg = new ParamLayoutForm()) {
                WaitWindow.Show((s, e) => {
                    dlg.Init(CurrentDoc, GetGlobalResObjDict(e.Window), WebConnect);

                }, Resources.ActionBaseHandler_GetParaming);
                dlg.ShowDialog();
            }

        }

        /// <summary>
        /// Unlike ParamLayout, report nodes without items are included here, and the loader is
        /// called with true.
        /// </summary>
        public GlobalResObjDict GetGlobalResObjDict(WaitWindow win = null) {
            var dict = new GlobalResObjDict();
            var resPane = getResourcePane();
            resPane.InitTree();
            var nodes = new List<AsyncTreeNode>();
            foreach (AsyncTreeNode n in resPane.getImportResourceTree().Nodes) {
                nodes.Add(n);
            }
            dict.LoadParamNodes(nodes, WebConnect, true, win);
            return dict;
        }

        #endregion

        #region HasLicense.授权文件,供插件文件中使用
        /// <summary>
        /// Starts true in the constructor. Login narrows it for Word and PowerPoint plugins, and
        /// CheckLicense refuses inserts and refreshes while it is false.
        /// </summary>
        public bool HasLicense { get; set; }
        #endregion


        #region 右键另存为体系化

        public virtual bool IsOfficeAddin {
            get {
                return false;
            }
        }

        public virtual Image GetMsoImage(string id, Size size) {
            return null;
        }


        /// <summary>
        /// Reading ctx.Service is the actual test. Only a RemoteInvokerException with that specific
        /// server result marks the view invalid, and any other exception leaves it valid.
        /// </summary>
        private bool checkBusinessView(OperationContex ctx) {

            var isValid = true;
            try {
                var service = ctx.Service;
            } catch (Exception e) {
                if (e is RemoteInvokerException rie && rie.Result.Equals("可视化查询或表已经删除")) {
                    isValid = false;
                }
            }
            return isValid;
        }

        #endregion
        #region 右键另存为体系化

        /// <summary>
        /// Hook called before the document is saved for upload, in both doSaveDoc and SaveAs.
        /// </summary>
        public virtual void RemoveMissingResources() {
        }

        #endregion

        #region WPS

        public virtual void Locate() {

        }

        public virtual bool IsWps() {
            return false;
        }

        #endregion
    }
}
