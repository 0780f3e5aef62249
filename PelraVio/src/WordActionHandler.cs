/*
 * Places report content from a remote service into the active Word or WPS document and keeps it
 * refreshable, using the NetOffice wrappers. Each report is marked either by a Word bookmark or by
 * a content control whose tag holds JSON with a bookmark name and, on newer hosts, the tree node
 * model. Insert methods mark new content with a control when _useContentCtrl is set and with a
 * bookmark otherwise. Refresh, clear, delete and select first look for a real bookmark and then,
 * on version 12 and later, for controls whose tag carries that name. Init must run before the pane
 * and catalog members are used, because it creates _taskPaneMgr and catalogService and hooks the
 * application events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi.Tools;
using System.Xml;
using NetOffice;
using System.Windows.Forms;
using WordAddInBase;
using WordAddInBase.Tree;
using WordAddInBase.Models;
using System.IO;
using Talsarix.WebClient;
using Newtonsoft.Json;
using WordAddInBase.Util;
using Talsarix.WebClient.Authentication;
using System.Drawing;
using Talsarix.WebClient.Http;
using Table = NetOffice.WordApi.Table;
using DataTable = Talsarix.WebClient.Data.Table;
using ContentControlModels = WordAddInBase.Models.ContentControls;

namespace PelraVio
{

    /// <summary>
    /// Word-specific implementation of the shared action handler. Document work goes through
    /// Application, which must be assigned before Init, and per-window task panes go through
    /// _taskPaneMgr.
    /// </summary>
    public class WordActionHandler : ActionBaseHandler
    {
        /// <summary>
        /// Created in Init. It maps each Word window to its custom task pane and is used by
        /// InstallPane, by the close handlers and by HideAllPanel, so pane methods cannot run
        /// before Init.
        /// </summary>
        TaskPaneManager _taskPaneMgr;
        /// <summary>
        /// Created in Init from WebConnect. Only FindNodeExpand reads it, to climb the catalog from
        /// a node id to its parents.
        /// </summary>
        CatalogService catalogService;
        /// <summary>
        /// Set to true in its initializer and not reassigned in this class. Because of that, every
        /// insert takes the content-control branch, and the bookmark branches run only when it is
        /// false.
        /// </summary>
        private static bool _useContentCtrl = true;
        public WordActionHandler():base()
        {
            // Publishes this instance through the base class's static ThisActionHandler. Shared
            // code can reach the Word handler that way, and a later construction replaces the
            // earlier one.
            ActionBaseHandler.ThisActionHandler = this;
        }
        #region 当前文档
        /// <summary>
        /// Cache of per-window DocumentData entries. GetWindowStatus matches entries by window
        /// index and ActiveReport matches them by remote file id. An entry whose window no longer
        /// exists throws when read and is removed in those two methods.
        /// </summary>
        List<DocumentData> _paneList = new List<DocumentData>();

        /// <summary>
        /// Gives the DocumentData for the active window. GetWindowStatus creates and caches one on
        /// first access, and the result is null when no window is open.
        /// </summary>
        public override DocumentData CurrentDoc
        {
            get
            {
                if (Application.Windows.Count == 0)
                    return null;
                return GetWindowStatus(Application.ActiveWindow);
            }

        }
        /// <summary>
        /// The Word application wrapper that every document operation goes through. Init subscribes
        /// to its events, so it has to be set first.
        /// </summary>
        public NetOffice.WordApi.Application Application
        {
            get;
            set;
        }
        /// <summary>
        /// When this is null, every pane method defers to the base-class implementation instead of
        /// the per-window custom task panes.
        /// </summary>
        public CustomTaskPaneCollection CustomTaskPanes { get; set; }

        /// <summary>
        /// False while not logged in, or when no window is open. Without custom task panes the base
        /// answer is used; otherwise the value is the Visible flag of the pane that the manager
        /// returns for the active window.
        /// </summary>
        public override bool IsPaneVisible
        {
            get
            {
                if (!WebConnect.hasLogging)
                    return false;
                if (CustomTaskPanes == null)
                    return base.IsPaneVisible;
                if (Application.Windows.Count == 0)
                    return false;
                CustomTaskPane cPane = InstallPane(this.Application.ActiveWindow);
                return cPane.Visible;
            }

        }
        #endregion

        public NetOffice.OfficeApi.IRibbonUI RibbionUi { get; set; }

        public WordAddin WordAddin { get; set; }

        /// <summary>
        /// Snapshot of the open documents, compared by count in Application_DocumentChangeEvent to
        /// tell opens from closes. It stays empty until the first document change event.
        /// </summary>
        List<Document> _docList = new List<Document>();

        /// <summary>
        /// Receives each catalog element FindNodeExpand passes while climbing toward a node already
        /// present in the tree.
        /// </summary>
        List<ICatalogElement> linkTree = new List<ICatalogElement>();

        /// <summary>
        /// After a node is renamed in the import tree, every content control whose tag names the
        /// node's bookmark gets its stored NodeText and NodeAlias set to the new label, and its tag
        /// is written again. An empty label or a cancelled edit returns before any control is read.
        /// </summary>
        public override void ImportResourceLabel_AfterEdit(object sender, NodeLabelEditEventArgs e)
        {
            string label = e.Label;
            if (string.IsNullOrEmpty(label) || e.CancelEdit)
                return;
            AsyncTreeNode editNode = (AsyncTreeNode)e.Node;
            foreach (ContentControl ctrl in Application.ActiveDocument.ContentControls)
            {
                string tag = ctrl.Tag;
                // Plain bookmark-name tags are skipped, because only the JSON form carries a node
                // model that has a text to rename.
                if (!ContentControlTag.IsCanParse(tag))
                    continue;
                ContentControlTag tagModel = GetContentControlTag(ctrl);
                if (tagModel.BookmarkName != editNode.BookmarkName)
                    continue;
                // When the tag yields no node model, the control's tag is left as it was.
                ContentControlModels.ContentControlNode ctrlNode = DeserializeCtrl(tag);
                if (ctrlNode != null)
                {
                    ctrlNode.NodeText = ctrlNode.NodeAlias = label;
                    ContentControlTag<ContentControlModels.ContentControlNode> newTag = new ContentControlTag<ContentControlModels.ContentControlNode> { BookmarkName = ctrlNode.BookmarkName, ContentControl = ctrlNode };
                    // SerializeTag clears the node model on Word 2010 and earlier outside WPS, so
                    // on those hosts the new label does not survive in the tag.
                    ctrl.Tag = SerializeTag(newTag);
                }
            }
        }

        /// <summary>
        /// Rebuilds the resource pane's tree from the document. Each JSON tag is read into a fresh
        /// node and parent pair, handed to AddNode, and the tag is rewritten for nodes that were
        /// added.
        /// </summary>
        public override void OnSync()
        {
            // Sync needs the full node model stored in the tag, and SerializeTag drops that model
            // on Word 2010 and earlier outside WPS.
            if (!IsWps() && this.ApplicationVersion <= 14)
                return;
            HashSet<string> guids = new HashSet<string>();
            WordAddInBase.Resource.ResourcePane resourcePane = getResourcePane();
            // The system catalog tree is requested before the control loop, so it has been
            // requested before the first AddNode call.
            resourcePane.getSystemCatalogTree();
            foreach (ContentControl ctrl in Application.ActiveDocument.ContentControls)
            {
                string tag = ctrl.Tag;
                if (string.IsNullOrEmpty(tag) || !ContentControlTag.IsCanParse(tag))
                    continue;
                AsyncTreeNode node = new AsyncTreeNode();
                AsyncTreeNode parentNode = new AsyncTreeNode();
                // ReadFromJson fills node from the tag text and sets parentNode through the ref
                // argument. The control model it returns is what the tag is rebuilt from.
                ContentControlModels.ContentControlNode ctrlNode = node.ReadFromJson(tag, ref parentNode);
                if (ctrlNode == null)
                    continue;
                // Two controls whose tags carry the same GUID get a new GUID on the second one.
                // This keeps node identities unique across the sync.
                if (!guids.Add(ctrlNode.GUID))
                {
                    ctrlNode.GUID = node.GUID = Guid.NewGuid().ToString();
                }
                // Only controls that AddNode accepted have their tag rewritten, so that the
                // bookmark name and GUID in the tag match the tree node.
                if (AddNode(parentNode, node, resourcePane))
                {
                    // The stored bookmark name is recomputed from the old name and the node's
                    // GUID, which may have just been replaced for a duplicate.
                    ctrlNode.BookmarkName = GetBookmarkName2(ctrlNode.BookmarkName, ctrlNode.GUID);
                    ContentControlTag<ContentControlModels.ContentControlNode> tagModel = new ContentControlTag<ContentControlModels.ContentControlNode> { BookmarkName = ctrlNode.BookmarkName, ContentControl = ctrlNode };
                    ctrl.Tag = SerializeTag(tagModel);
                }
            }
        }

        /// <summary>
        /// Upgrade pass for controls whose tag is still a plain bookmark name. Every control is
        /// compared with every child node one level below the roots of the import tree, so the cost
        /// grows with controls times nodes. A control whose tag equals a node's bookmark name gets
        /// a JSON tag built from that node.
        /// </summary>
        public override void InitContentControls()
        {
            WordAddInBase.Resource.ResourcePane resourcePane = getResourcePane();
            TreeView tree = resourcePane.getImportResourceTree();
            foreach (ContentControl ctrl in Application.ActiveDocument.ContentControls)
            {
                foreach (AsyncTreeNode parentNode in tree.Nodes)
                {
                    foreach (AsyncTreeNode node in parentNode.Nodes)
                    {
                        // A tag holding a plain bookmark name is upgraded here to the JSON tag
                        // form, which carries the full tree node.
                        if (ctrl.Tag == node.BookmarkName)
                        {
                            ContentControlModels.ContentControlNode ctrlNode = DeserializeCtrl(node);
                            ContentControlTag<ContentControlModels.ContentControlNode> tagModel = new ContentControlTag<ContentControlModels.ContentControlNode> { BookmarkName = ctrlNode.BookmarkName, ContentControl = ctrlNode };
                            // Only the JSON tag is written; the control's content and title stay
                            // the same.
                            ctrl.Tag = SerializeTag(tagModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the catalog from id, recursing until an ancestor is found in nodes. It then
        /// expands each level on the way back down, so parent ends up as the node for id.
        /// </summary>
        private void FindNodeExpand(List<AsyncTreeNode> nodes, string id, ref AsyncTreeNode parent)
        {
            // The parent lookup runs on every call, including the final call where id is already
            // in nodes.
            ICatalogElement parentElement = catalogService.getParentCatalogElement(id);
            parent = nodes.Find(n => n.NodeId == id);
            if (parent == null)
            {
                // Every ancestor visited on the way up is added to linkTree.
                linkTree.Add(parentElement);
                // The recursion stops only at an id that is present in nodes. Each return expands
                // one more level on the way back down.
                FindNodeExpand(nodes, parentElement.id, ref parent);
                // When the recursive call returns, parent is the node for the parent id, and its
                // children are searched for id. If none matches, parent stays on the parent id's
                // node.
                foreach (AsyncTreeNode child in parent.Nodes)
                {
                    if (child.NodeId == id)
                    {
                        parent = child;
                        if (!child.IsExpanded)
                        {
                            child.Expand();
                        }
                        break;
                    }
                }
            }
            else if (!parent.IsExpanded)
            {
                parent.Expand();
            }
        }

        /// <summary>
        /// Content can be dropped only while at least one Word window is open.
        /// </summary>
        public override bool CanDrop()
        {
            return Application.Windows.Count > 0;
        }

        /// <summary>
        /// Closes the active document. It reports true when there was nothing to close and false
        /// when Close threw. Word's own close prompts still apply.
        /// </summary>
        public override bool closeCurrentDoc()
        {
            try
            {
                if (Application.Documents.Count == 0)
                    return true;
                Application.ActiveDocument.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Switches the ribbon to the tab with id "PelraVio2007", and only when the add-in already
        /// holds a ribbon UI reference.
        /// </summary>
        protected override void ActiveRibbonTab()
        {
            if (WordAddin.RibbionUi != null)
            {
                WordAddin.RibbionUi.ActivateTab("PelraVio2007");
            }
        }

        /// <summary>
        /// Toggles the active window's pane. getResourcePane also calls InitTree, so the tree is
        /// initialized before the pane's visibility is flipped.
        /// </summary>
        public override void doShowResourcePane()
        {
            if (CustomTaskPanes == null)
            {
                base.doShowResourcePane();
                return;
            }
            CustomTaskPane cPane = InstallPane(Application.ActiveWindow);
            getResourcePane().InitTree();
            cPane.Visible = !cPane.Visible;
        }

        public string GetBookmakrName(string strName)
        {
            // Keeps the trailing "_N" counter and raises it until the name is not a bookmark in
            // the document. Example: "Sales_3" tries "Sales_3", then "Sales_4" and so on. A name
            // without "_" first becomes "Name_" and is tried, then "Name_1".
            int index = strName.LastIndexOf("_");
            int num = 1;
            if (index >= 0)
            {
                // When the suffix is not a number, TryParse leaves num at 0, so the first retry is
                // "Name_0".
                int.TryParse(strName.Substring(index + 1), out num);
            }
            else
            {
                strName = strName + "_";
                index = strName.LastIndexOf("_");
            }
            // The prefix keeps the underscore. Example: "Sales_" has an empty suffix, so num
            // becomes 0 and the names tried are "Sales_", then "Sales_0".
            string prefix = strName.Substring(0, index + 1);
            // Only real bookmarks in the active document are checked here. Names held in
            // content-control tags are checked by GetContentBookmakrName.
            while (Application.ActiveDocument.Bookmarks.Exists(strName))
            {
                strName = prefix + (num++).ToString();
            }
            return strName;
        }

        /// <summary>
        /// Returns the resource pane inside the active window's task pane and calls InitTree on
        /// every fetch. The result is null with no open window, and comes from the base class when
        /// CustomTaskPanes is null.
        /// </summary>
        public override WordAddInBase.Resource.ResourcePane getResourcePane()
        {
            if (CustomTaskPanes == null)
                return base.getResourcePane();
            if (Application.Windows.Count == 0)
                return null;
            CustomTaskPane cPane = InstallPane(Application.ActiveWindow);
            // The pane's content is cast directly, so every pane the manager gives out must host a
            // TaskPaneControl, which _taskPaneMgr_CreatePaneEvent also relies on.
            TaskPaneControl control = (TaskPaneControl)cPane.ContentControl;
            control.ResourcePane.InitTree();
            return control.ResourcePane;
        }

        /// <summary>
        /// Hides only the active window's pane and clears IsCustomTaskPaneVisible. With no open
        /// window nothing changes, and the flag is left as it was.
        /// </summary>
        public override void hideResourcePane()
        {
            if (CustomTaskPanes == null)
            {
                base.hideResourcePane();
                return;
            }
            if (Application.Windows.Count == 0)
                return;
            CustomTaskPane cPane = InstallPane(Application.ActiveWindow);
            cPane.Visible = false;
            IsCustomTaskPaneVisible = false;
        }

        /// <summary>
        /// Wires the add-in to Word. Calling it twice would subscribe each handler twice, because
        /// plain += is used here without a prior removal.
        /// </summary>
        public void Init()
        {
            Application.DocumentBeforeSaveEvent += Application_DocumentBeforeSaveEvent;
            Application.DocumentChangeEvent += Application_DocumentChangeEvent;
            Application.NewDocumentEvent += Application_NewDocumentEvent;
            Application.DocumentOpenEvent += Application_DocumentOpenEvent;
            Application.WindowSelectionChangeEvent += Application_WindowSelectionChangeEvent;
            // The pane manager is built after the application events are hooked, and its
            // CreatePaneEvent is subscribed before any pane is requested, so every pane is
            // configured when it is created.
            _taskPaneMgr = new TaskPaneManager(WordAddin, false);
            _taskPaneMgr.CreatePaneEvent += _taskPaneMgr_CreatePaneEvent;
            // WebConnect must already be set, because the catalog service is built from it.
            this.catalogService = new CatalogService(WebConnect);
        }

        /// <summary>
        /// Treats a document that is already open when startup completes as a new one, so its
        /// content-control events and the UI are hooked. Reading ActiveDocument with no document
        /// open can throw, and the empty catch ignores that.
        /// </summary>
        internal void OnStartupComplete()
        {
            try
            {
                if (Application.ActiveDocument != null)
                {
                    Application_NewDocumentEvent(Application.ActiveDocument);
                }
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Word raises this on document switches as well as opens and closes. With equal counts
        /// only the WPS pane step at the end runs.
        /// </summary>
        void Application_DocumentChangeEvent()
        {
            // A higher document count means a document was opened, so the cached list is rebuilt.
            // Word's Documents collection is 1-based, hence i + 1.
            if (_docList.Count < Application.Documents.Count)
            {
                _docList.Clear();
                for (int i = 0; i < Application.Documents.Count; i++)
                {
                    _docList.Add(Application.Documents[i + 1]);
                }
            }
            else if (_docList.Count > Application.Documents.Count)
            {
                List<Document> documents = new List<Document>();
                int i = 0;
                for (i = 0; i < Application.Documents.Count; i++)
                {
                    documents.Add(Application.Documents[i + 1]);
                }
                // A cached document that no longer appears in the current collection has been
                // closed, and its task pane is closed with it.
                foreach (var item in _docList)
                {
                    i = 0;
                    for (; i < documents.Count; i++)
                    {
                        if (item == documents[i])
                            break;
                    }
                    if (i == documents.Count)
                    {
                        // The pane manager closes the pane tied to the document that disappeared.
                        this._taskPaneMgr.CloseByDocument(item);
                    }
                }
                // The rebuilt list replaces the cache only after the closed entries have been
                // found.
                this._docList = documents;
                this.OnUpateUI();
            }
            // WPS needs the pane shown again after a document change.
            if (this.WebConnect.hasLogging && IsWps() && this.IsCustomTaskPaneVisible)
            {
                this.showCustomTaskPane();
            }
        }

        /// <summary>
        /// Sets up each pane the manager creates: docked right, hidden at first, 285 points wide,
        /// with visibility changes routed to PaneVisibleStateChangeEvent. Its resource pane then
        /// gets the connection object and the base callbacks.
        /// </summary>
        void _taskPaneMgr_CreatePaneEvent(object sender, TaskPaneEvent e)
        {
            CustomTaskPane pane = e.Pane;
            pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            pane.Visible = false;
            pane.Width = 285;
            pane.VisibleStateChangeEvent += PaneVisibleStateChangeEvent;
            TaskPaneControl control = pane.ContentControl as TaskPaneControl;
            WordAddInBase.Resource.ResourcePane resourcePane = control.ResourcePane;
            resourcePane.addInStatus = WebConnect;
            RegistCallbackEvent(resourcePane);
        }

        public override void OnCreateUI()
        {
        }
        #region 打开文件
        /// <summary>
        /// The argument is passed to Documents.Open as is, so it must be something Word accepts as
        /// a file name.
        /// </summary>
        public override void openDocByDir(object fileNameObj)
        {
            Application.Documents.Open(fileNameObj);
        }
        #endregion

        #region 文件保存
        /// <summary>
        /// Runs the pre-save work, then saves, and returns the path that was actually used. Both
        /// Save and SaveAs raise Word's BeforeSave event, whose handler calls doDocumentBeforeSave
        /// again while Saving is still true.
        /// </summary>
        public override string SaveCurrentDocument(string fileName)
        {
            // Saving stays true during the pre-save work and the save, and is reset even if saving
            // throws.
            Saving = true;
            try
            {
                doDocumentBeforeSave();
                // With no file name given, an existing file is saved in place. Otherwise SaveAs is
                // used.
                if (string.IsNullOrEmpty(fileName) && System.IO.File.Exists(Application.ActiveDocument.FullName))
                {
                    Application.ActiveDocument.Save();
                    return Application.ActiveDocument.FullName;
                }
                Application.ActiveDocument.SaveAs(fileName);
                return fileName;
            }
            finally
            {
                Saving = false;
            }
        }

        #endregion

        #region 面板显示隐藏
        /// <summary>
        /// In Word this always makes the active pane visible. In WPS it toggles the active window's
        /// pane and hides every other pane. The flag at the end is set in both cases.
        /// </summary>
        public override void showCustomTaskPane()
        {
            if (CustomTaskPanes == null)
            {
                base.showCustomTaskPane();
                return;
            }
            if (IsWps())
            {
                // In WPS each window has its own pane. Only the active window's pane is toggled;
                // every other pane is hidden so that only one shows.
                foreach (Window window in Application.Windows)
                {
                    CustomTaskPane cPane = InstallPane(window);
                    // The window is compared with ActiveWindow through COMObject equality to pick
                    // out the active one.
                    if ((window as COMObject) == Application.ActiveWindow)
                    {
                        getResourcePane().InitTree();
                        cPane.Visible = !cPane.Visible;
                    }
                    else
                    {
                      
                        cPane.Visible = false;
                    }
                }
            }
            else
            {
                CustomTaskPane cPane = this.InstallPane(this.Application.ActiveWindow);
                getResourcePane().InitTree();
                cPane.Visible = true;
            }
            
            IsCustomTaskPaneVisible = true;
        }
        #endregion

        #region 将范围的表（range下的第一张表，所以range中最好只含有一张表）清掉
        /// <summary>
        /// Empties every cell below the first headRow rows of the range's first table, keeping the
        /// row and column count. Example: headRow 2 on a 10-row table clears rows 3 through 10, and
        /// headRow 0 clears row 1 too.
        /// </summary>
        private void ClearGrid(Range range,int headRow)
        {
            Table table = range.Tables[1];
            int nRowsCount = table.Rows.Count;
            bool oldAllowAutoFit = table.AllowAutoFit;
            // Autofit is turned off while cells are emptied so that column widths stay as they
            // were. The old setting is restored afterwards.
            table.AllowAutoFit = false;
            // In tables with merged cells some row and column pairs do not exist. Cell throws for
            // them, and the empty catch skips those cells.
            int nColsCount = table.Columns.Count;
            //清空
            for (int nRow = 1 + headRow; nRow <= nRowsCount; nRow++)
            {
                for (int nCol = 1; nCol <= nColsCount; nCol++)
                {
                    try
                    {
                        // Cell (1,1) is cleared only when it holds something beyond the
                        // end-of-cell mark "\x07".
                        if (nRow == 1 && nCol == 1)
                        {
                            Range cellRange = table.Cell(nRow, nCol).Range;
                            if (cellRange.Text != string.Empty && cellRange.Text != "\x07")
                            {
                                cellRange.Text = string.Empty;
                            }
                        }
                        else
                        {
                            table.Cell(nRow, nCol).Range.Text = "";
                        }
                    }
                    catch
                    {
                    }
                }
            }
            table.AllowAutoFit = oldAllowAutoFit;
        }
        #endregion

        #region 删除指定报表
        /// <summary>
        /// 将指定报表的内容删掉
        /// </summary>
        /// <param name="refreshNode"></param>
        protected override void OnClearReportData(AsyncTreeNode refreshNode)
        {
            // Empties a report's content but keeps its marker, so the report can be refreshed into
            // the same place. The bookmark is tried first, then controls whose tag carries the
            // name, the latter only on version 12 and later.
            string bookmarkName = refreshNode.BookmarkName;
            if (Application.ActiveDocument.Bookmarks.Exists(bookmarkName))
            {
                object bookmarkName_obj = refreshNode.BookmarkName;
                NetOffice.WordApi.Bookmark oBookmark = Application.ActiveDocument.Bookmarks[bookmarkName_obj];
                Range bookmarkRange = oBookmark.Range;
                // The range is also held as an object for the Bookmarks.Add call that puts the
                // bookmark back on it.
                object oBookmarkContain = bookmarkRange;
                switch (refreshNode.DisplayType)
                {
                    case ReportDisplayType.Table:
                        // HeadRowNum header rows are kept, and only the rows below them are
                        // emptied.
                        ClearGrid(oBookmark.Range,refreshNode.HeadRowNum);
                        break;
                    case ReportDisplayType.Chart:
                        // Under WPS the Excel chart's "delete chart" menu can already have removed
                        // the inline shape. With no shape present, InlineShapes[1] would fail, so
                        // the method stops here.
                        if (oBookmark.Range.InlineShapes.Count == 0)
                        {
                            // 兼容Wps时，Excel图表的右键菜单中【删除图表】会把下面的InlineShape删除掉，所以这里做个预防
                            break;
                        }
                        ClearChart(oBookmark.Range);
                        break;
                    case ReportDisplayType.Cell:
                    case ReportDisplayType.Param:
                        // Setting Text collapses the range and drops the bookmark, so the bookmark
                        // is added again on the same range.
                        bookmarkRange.Text = "";
                        bookmarkRange.Bookmarks.Add(bookmarkName, oBookmarkContain);
                        break;
                    case ReportDisplayType.Image:
                        ClearImage(bookmarkRange, refreshNode);
                        break;
                    default:
                        break;
                }
            }
            else if(ApplicationVersion >= 12)
            {
                // Every control whose JSON tag carries the name is cleared, so one report placed
                // several times is cleared in each place.
                IList<ContentControl> ctrls = SelectContentControlsByBookname(bookmarkName);
                switch (refreshNode.DisplayType)
                {
                    case ReportDisplayType.Cell:
                    case ReportDisplayType.Param:
                        foreach (var control in ctrls)
                        {
                            control.Range.Text = String.Empty;
                        }
                        return;
                    case ReportDisplayType.Table:
                        foreach (var control in ctrls)
                        {
                            ClearGrid(control.Range, refreshNode.HeadRowNum);
                        }
                        return;
                    case ReportDisplayType.Image:
                        foreach (var control in ctrls)
                        {
                            ClearImage(control, refreshNode);
                        }
                        return;
                    case ReportDisplayType.Chart:
                        foreach (var control in ctrls)
                        {
                            ClearChart(control.Range);
                        }
                        return;
                    default:
                        return;
                }
            }
        }
        /// <summary>
        /// Empties the data behind a chart and keeps the chart shape. The range must hold at least
        /// one inline shape, because the first one is read without a count check.
        /// </summary>
        private void ClearChart(Range range)
        {
            InlineShape oShape = range.InlineShapes[1];
            // HasChart returns -1 (COM true) for a native chart. Any other shape is treated as an
            // MSGraph OLE chart.
            if (ComUtil.HasChart(this, oShape) == MsoTriState.msoTrue)
            {
                Chart oChart = ComUtil.GetChart(this, oShape);
                // Word 2013 and later (15+) use ActivateChartDataWindow. Older versions open the
                // data workbook with Activate.
                if (this.ApplicationVersion >= 15)
                {
                    oChart.ChartData.ActivateChartDataWindow();
                }
                else
                {
                    oChart.ChartData.Activate();
                }
                NetOffice.ExcelApi.Workbook oWorkbook = (NetOffice.ExcelApi.Workbook)oChart.ChartData.Workbook;
                // Chart data is expected on the first sheet of the chart's workbook.
                NetOffice.ExcelApi.Worksheet oWs = (NetOffice.ExcelApi.Worksheet)oWorkbook.Sheets[1];
                // The Excel window opened for the chart data is hidden while cells are cleared.
                oWorkbook.Application.Visible = false;
                try
                {
                    // Clears everything below the header row in columns A to Z, up to row 65535.
                    oWs.Cells.get_Range(oWs.Cells[2, 1], oWs.Cells[65535, 26]).Clear();
                    oChart.Refresh();
                    // The workbook is closed after the clear and the refresh, and then opened
                    // again below to reach its Excel application.
                    oWorkbook.Close();
                    if (this.ApplicationVersion >= 15)
                    {
                        oChart.ChartData.ActivateChartDataWindow();
                    }
                    else
                    {
                        oChart.ChartData.Activate();
                    }
                    // The workbook is activated a second time so that the Excel instance behind
                    // the chart data can be closed and quit.
                    oWorkbook = (NetOffice.ExcelApi.Workbook)oChart.ChartData.Workbook;
                    NetOffice.ExcelApi.Application application = oWorkbook.Application;
                    oWorkbook.Close();
                    application.Quit();
                }
                finally
                {
                    oChart.Refresh();
                    // Before Word 2013, activating the chart data moves focus to Excel, so focus
                    // is handed back to Word.
                    if (this.ApplicationVersion < 15)
                    {
                        Application.Activate();
                    }
                }
            }
            else  // 非 Excel 图表
            {
				//清空OLE图表数据
                PelraVio.OLE.Chart.Chart chart = ChartUtil.GetChart(oShape.OLEFormat);
                // The MSGraph datasheet is cleared in full, header row included, unlike the Excel
                // branch, which keeps row 1.
                chart.Application.DataSheet.Cells.Clear();
                chart.Application.Update();                
                // Quitting the chart server ends the OLE edit session that GetChart started.
                chart.Application.Quit();
            }
        }

        /// <summary>
        /// 清空图片
        /// </summary>
        /// <param name="refreshObj"></param>
        /// <param name="refreshNode"></param>
        private void ClearImage(object refreshObj, AsyncTreeNode refreshNode)
        {
            // Swaps the image for a blank picture of the same size, leaving the marker in place.
            // refreshObj may be a Range or a ContentControl, as refreshImage accepts both.
            string blankFile = null;
            DashboardService dashService = new DashboardService(WebConnect);
            try
            {
                // The blank image takes the dashboard's chart size. If the query fails, the catch
                // falls back to a 600x400 blank.
                dashService.openQuery(((AsyncTreeNode)refreshNode.Parent).NodeId);
                Size size = dashService.ChartSize;
                blankFile = DashboardService.getBlankImage(size.Width, size.Height);
                refreshImage(refreshObj, refreshNode.BookmarkName, blankFile);
            }
            catch (Exception)
            {
                blankFile = DashboardService.getBlankImage(600, 400);
                this.refreshImage(refreshObj, refreshNode.BookmarkName, blankFile);
                FileUitl.SafeDelete(blankFile);
            }
            finally
            {
                try
                {
                    // A failing closeQuery is ignored, so the temporary file is still removed
                    // below.
                    dashService.closeQuery();
                }
				catch (Exception)
                {
                }
                // The temporary blank image is deleted on both paths.
                FileUitl.SafeDelete(blankFile);
            }
        }
        #endregion

        #region 删除报表
        /// <summary>
        /// 删除报表对象
        /// </summary>
        /// <param name="node">要删除的报表对应的结点</param>
        protected override void OnDeleteReport(AsyncTreeNode node)
        {
            // Removes a report's content from the document. For bookmarks the removal depends on
            // the display type, and a type not listed changes nothing. For content controls, each
            // matching control is removed with its content whatever the type.
            string bookmarkName = node.BookmarkName;
            if (Application.ActiveDocument.Bookmarks.Exists(bookmarkName))
            {
                Bookmark oBookmark = Application.ActiveDocument.Bookmarks[bookmarkName];
                Range bookmarkRange = oBookmark.Range;
                if (node.DisplayType == ReportDisplayType.Table)
                {
                    if (bookmarkRange.Tables.Count > 0)
                    {
                        // A bookmarked table is deleted, but the bookmark itself is left in place.
                        foreach (Table table in oBookmark.Range.Tables)
                        {
                            table.Delete();
                        }
                    }
                }
                else if (node.DisplayType == ReportDisplayType.Chart || node.DisplayType == ReportDisplayType.Image)
                {
                    if (bookmarkRange.InlineShapes.Count > 0)
                    {
                        foreach (InlineShape s in oBookmark.Range.InlineShapes)
                        {
                            s.Delete();
                        }
                    }
                }
                else if (node.DisplayType == ReportDisplayType.Cell || node.DisplayType == ReportDisplayType.Param)
                {
                    // Setting Text on the range clears the value, which is the same step that
                    // drops the bookmark in OnClearReportData.
                    oBookmark.Range.Text = "";
                }
                else if(node.DisplayType == ReportDisplayType.PdfFile)
                {
                    // Embedded workbooks are removed with everything else in the bookmark's range.
                    oBookmark.Range.Delete();
                }
            }
            else if(ApplicationVersion >= 12)
            {
                IList<ContentControl> ctrls = SelectContentControlsByBookname(bookmarkName);
                foreach (var control in ctrls)
                {
                    Range range = control.Range;
                    if (range.Tables.Count > 0)
                    {
                        // Tables are deleted from the front until none remain, because deleting
                        // changes the collection's indexes.
                        while (range.Tables.Count > 0)
                        {
                            range.Tables[1].Delete();
                        }
                    }
                    // The control is deleted first, then its leftover range, so both the wrapper
                    // and the content go.
                    control.Delete();
                    range.Delete();
                }
            }
        }

        /// <summary>
        /// True when a real bookmark has the name, or when any control's JSON tag carries it. If
        /// Bookmarks.Exists throws, the result is false and controls are not checked. Unlike the
        /// other lookups, the control search here has no version test.
        /// </summary>
        protected override bool IsValidBookmark(string name)
        {
            try
            {
                if (Application.ActiveDocument.Bookmarks.Exists(name))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            IList<ContentControl> ctrls = SelectContentControlsByBookname(name);
            return ctrls.Count > 0;
        }
        #endregion

        #region 刷新报表
        /// <summary>
        /// Refreshes one report from ctx with new data. The bookmark path handles each display type
        /// in place. The content-control path, version 12 and later only, refreshes every control
        /// whose tag carries the name. refreshFormat chooses between rebuilding tables and charts
        /// and updating only their data.
        /// </summary>
        protected override void doRefreshNodeData(OperationContex ctx, bool refreshFormat)
        {
            AsyncTreeNode refreshNode = ctx.RefreshNode;
            //excel多sheet对应的自动刷新
            if (refreshNode.DisplayType == ReportDisplayType.Image || refreshNode.DisplayType == ReportDisplayType.Table
                || refreshNode.DisplayType == ReportDisplayType.Grid || (refreshNode.DisplayType == ReportDisplayType.Cell&&!string.IsNullOrEmpty(refreshNode.SheetName)))
            {
                ctx.CheckChangeToNodeSheetTable();
            }
            // A merged table, when present, takes priority over the plain data table.
            DataTable refreshTable = (ctx.MergedTable != null) ? ctx.MergedTable : ctx.DataTable;
            // Kept in a local because the cell branch can replace the name and needs the new one
            // for the tag.
            string bookmarkName = refreshNode.BookmarkName;
            if (Application.ActiveDocument.Bookmarks.Exists(refreshNode.BookmarkName))
            {
                object bookmarkObj = refreshNode.BookmarkName;
                NetOffice.WordApi.Bookmark oBookmark = Application.ActiveDocument.Bookmarks[bookmarkObj];
                Range bookmarkRange = oBookmark.Range;

                object bookmarkRangeContain = bookmarkRange;
                if (refreshNode.DisplayType == ReportDisplayType.Image)
                {
                    // Image, workbook and chart nodes whose bookmark holds no inline shape are
                    // left unchanged without a message.
                    if (oBookmark.Range.InlineShapes.Count == 0)
                        return;
                    // The image file is picked by the node's ChartIndex from the files ctx has
                    // prepared.
                    this.refreshImage(bookmarkRange, oBookmark.Name, ctx.GetImageFile(ctx.RefreshNode.ChartIndex));
                }
                else if (refreshNode.DisplayType == ReportDisplayType.PdfFile)
                {
                    if (oBookmark.Range.InlineShapes.Count == 0)
                        return;
                    this.refreshExcel(bookmarkRange, oBookmark.Name, ctx.ExcelFile);
                }
                else if (refreshNode.DisplayType == ReportDisplayType.Table)
                {
                    this.RefreshGrid(ctx, refreshFormat, bookmarkRange);
                }
                else if (refreshNode.DisplayType == ReportDisplayType.Chart)
                {
                    if (oBookmark.Range.InlineShapes.Count == 0)
                        return;
                    // A shape without a native chart is an MSGraph OLE chart.
                    if (ComUtil.HasChart(this, oBookmark.Range.InlineShapes[1]) != MsoTriState.msoTrue)
                    {
                        InlineShape shape = oBookmark.Range.InlineShapes[1];
                        // The OLE object is activated first so that GetChart can reach its chart
                        // server.
                        shape.OLEFormat.Activate();
                        PelraVio.OLE.Chart.Chart chart = ChartUtil.GetChart(shape.OLEFormat);
                        this.refreshChart(chart, refreshFormat, ctx);
                        return;
                    }
                    // Native charts are passed as the inline shape, and refreshChart then fills
                    // them through the Excel chart data workbook.
                    this.refreshChart(oBookmark.Range.InlineShapes[1], refreshFormat, ctx);
                }
                else if (refreshNode.DisplayType == ReportDisplayType.Cell || refreshNode.DisplayType == ReportDisplayType.Param)
                {
                    // On Word 2007+ a bookmarked cell value becomes a rich-text content control.
                    // Its bookmark name is replaced by a name that is unique among tags, and that
                    // name is written back to the node.
                    if (this.ApplicationVersion >= 12)
                    {
                        bookmarkRange.Text = string.Empty;
                        // The new control covers the same range object the bookmark had, so the
                        // value stays in place but is tracked through the tag from now on.
                        ContentControl ctrl = Application.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlRichText, bookmarkRangeContain);
                        // The rule value is computed from the merged table when there is one,
                        // otherwise from the data table.
                        SetText(ctrl, getRuleValue(refreshTable, refreshNode.Rule));

                        string title = null;
                        if (refreshNode.Rule.type == CalculateRuleType.Param)
                        {
                            if(refreshNode.Param != null && refreshNode.Param.alias != null)
                            {
                                title = String.Format(Resources.Ref_Report_Param, refreshNode.NodeAlias, refreshNode.Param.alias);
                            }
                            else
                            {
                                title = String.Format(Resources.Ref_Param, refreshNode.NodeAlias);
                            }
                        }
                        else
                        {
                            title = String.Format(Resources.Ref_Cell, refreshNode.NodeAlias);
                        }
                        // Titles are cut to 64 characters before being assigned to the control's
                        // Title.
                        if(title.Length > 64)
                        {
                            title = title.Substring(0, 64);
                        }
                        ctrl.Title = title;
                        // Example: with tags holding "Revenue_2" and "Revenue_3", the name
                        // "Revenue_2" becomes "Revenue_4". The node itself is updated, so later
                        // lookups use the new name.
                        refreshNode.BookmarkName = bookmarkName = GetContentBookmakrName(bookmarkName);
                        this.SetContentControlTag(ctrl, ctx, bookmarkName);
                        return;
                    }
                    // Before Word 2007 the text replaces the bookmark's range and the bookmark is
                    // added again over the same range.
                    bookmarkRange.Text = getRuleValue(refreshTable, refreshNode.Rule);
                    Application.ActiveDocument.Bookmarks.Add(bookmarkName, bookmarkRangeContain);
                }
            }
            else if (ApplicationVersion >= 12)
            {
                IList<ContentControl> ctrls = SelectContentControlsByBookname(bookmarkName);
                switch (refreshNode.DisplayType)
                {
                    case ReportDisplayType.Cell:
                    case ReportDisplayType.Param:
                        foreach (var control in ctrls)
                        {
                            // The null check keeps SetText's fallback from ever receiving a null
                            // string.
                            SetText(control, getRuleValue(refreshTable, refreshNode.Rule) ?? String.Empty);
                        }
                        return;
                    case ReportDisplayType.Table:
                        foreach (var control in ctrls)
                        {
                            RefreshGrid(ctx, refreshFormat, control);
                        }
                        return;
                    case ReportDisplayType.Image:
                        foreach (var control in ctrls)
                        {
                            // An image node without chart info falls back to the node id and the
                            // sheet index of this insert.
                            if(ctx.RefreshNode.ChartIndex == null)
                            {
                                // The fallback is written into RefreshNode, so later refreshes of
                                // this node reuse the same chart info.
                                ctx.RefreshNode.ChartIndex = new ChartInfo { ID = refreshNode.NodeId, Index = ctx.InsertSheetIndex};
                            }
                            refreshImage(control, bookmarkName, ctx.GetImageFile(ctx.RefreshNode.ChartIndex));                            
                        }
                        return;
                    case ReportDisplayType.Chart:
                        foreach (var control in ctrls)
                        {
                            // Each control's first inline shape is refreshed through refreshChart.
                            refreshChart(control, refreshFormat, ctx);
                        }
                        return;
                    case ReportDisplayType.PdfFile:
                       foreach(var control in ctrls)
                        {
                            refreshExcel(control, bookmarkName, ctx.ExcelFile);
                        }
                        return;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Updates a bookmarked table. With refreshFormat the table is rebuilt from scratch;
        /// without it, only the data changes and the existing formatting is kept as far as each
        /// version allows.
        /// </summary>
        private void RefreshGridRange(OperationContex ctx, bool refreshFormat, Range range)
        {
            if (refreshFormat)
            {
                //格式刷新，重新绘制报表
                range.Tables[1].Delete();
                // No control is passed, so InsertTable_ treats this as a fresh insert. With
                // _useContentCtrl set, it wraps the table in a new control and gives it a name
                // from GetContentBookmakrName.
                InsertTable_(range, ctx);
            }
            else
            {
                //只刷新数据，不刷新格式
                Table existTable = range.Tables[1];
                if (ApplicationVersion >= 12)
                {
                    OpenXml.OpenXmlTool openXmlTool = new OpenXml.OpenXmlTool();
                    // Only the data is merged into the existing table's OpenXML, so its formatting
                    // is kept.
                    string fragment = openXmlTool.UpdateTable(new DataTable[] { ctx.DataTable }, existTable.Range.WordOpenXML);
                    if (_useContentCtrl)
                    {
                        // The bookmarked table is replaced by a building-block gallery control
                        // limited to tables, and the rebuilt table goes inside it.
                        existTable.Delete();
                        ContentControl ctrl = Application.ActiveDocument.ContentControls.Add(
                            WdContentControlType.wdContentControlBuildingBlockGallery, range);
                        ctrl.BuildingBlockType = WdBuildingBlockTypes.wdTypeTables;
                        range = ctrl.Range;
                        // In the content-control path the tag holds only the bookmark name; no
                        // JSON is written.
                        ctrl.Tag = ctx.BookmarkName;
                        range.InsertXML(fragment);
                        // The title shows the node alias through the Ref_Table format.
                        ctrl.Title = String.Format(Resources.Ref_Table, ctx.ResNode.NodeAlias);
                    }
                    else
                    {
                        try
                        {
                            // An empty paragraph is typed after the table before it is deleted.
                            // Without it, InsertXML could merge into the following content. The
                            // paragraph is removed once the new table is in.
                            Range next = range.Next();
                            next.Application.Selection.SetRange(next.Start, next.Start);//插入表格前，先插入空行 
                            next.Application.Selection.TypeParagraph();
                        }
                        catch
                        {
                            //无法执行回车操作，可能表格在文档最后且没有空行
                        }
                        existTable.Delete();
                        range.InsertXML(fragment);//不用保留空行
                        existTable = range.Tables[1];
                        // Deleting the old table removed its bookmark, so the bookmark is put on
                        // the new table.
                        Application.ActiveDocument.Bookmarks.Add(ctx.BookmarkName, existTable.Range);
                        try
                        {
                            Range next = existTable.Range.Next();
                            next.Application.Selection.SetRange(next.Start, next.Start);
                            next.Application.Selection.Delete();//删除表格后的空行 
                        }
                        catch
                        {
                            //无法执行回车操作，可能表格在文档最后且没有空行
                        }
                    }
                }
                else
                {
                    // Without OpenXML support the existing table object is resized and overwritten
                    // directly.
                    DataTable refreshTable = ctx.DataTable;
                    // Before Word 2007 the table is resized row by row to match the data, then
                    // filled cell by cell.
                    if (existTable.Rows.Count < refreshTable.RowCount)
                    {
                        int oldrowcount = existTable.Rows.Count;
                        // Example: a 5-row table and 8 data rows give 3 added rows.
                        for (int k = 0; k < refreshTable.RowCount - oldrowcount; k++)
                        {
                            existTable.Rows.Add();
                        }
                    }
                    else if (existTable.Rows.Count > refreshTable.RowCount)
                    {
                        // Rows are deleted from the bottom up, so each index still points at a row
                        // that exists.
                        for (int k = existTable.Rows.Count; k > refreshTable.RowCount; k--)
                        {
                            existTable.Rows[k].Delete();
                        }
                    }
                    // The loop starts at HeadRowCount, so the last header row is also written.
                    for (int i = refreshTable.HeadRowCount; i <= refreshTable.RowCount; i++)
                    {
                        for (int j = 1; j <= refreshTable.ColCount; j++)
                        {
                            // DataTable cells are addressed from 1, like Word table cells, so i
                            // and j serve both.
                            existTable.Cell(i, j).Range.Text = refreshTable[i, j].GetDisplayValue();
                        }
                    }
                    // The bookmark is added on the range and then stretched to the table's exact
                    // start and end.
                    Bookmark newBookmark = Application.ActiveDocument.Bookmarks.Add(ctx.BookmarkName, range);
                    newBookmark.Start = existTable.Range.Start;
                    newBookmark.End = existTable.Range.End;
                }
            }
        }
        //刷新表格并保存相应书签或设置内容控件

        private void RefreshGrid(OperationContex ctx, bool refreshFormat, object obj)
        {
            if (obj is Range)
            {
                RefreshGridRange(ctx, refreshFormat, obj as Range);
            }
            else 
            if (obj is ContentControl)
            {
                ContentControl cControl = obj as ContentControl;
                // The count is taken before the delete so that a table left behind afterwards can
                // be detected.
                int tableNumber = cControl.Range.Tables.Count;
                object existStyle = null;
                if(tableNumber > 0)
                {
                    Table table = cControl.Range.Tables[1];
                    // The style object is kept so that it can be set on the rebuilt table.
                    existStyle = table.Style;
                    table.Delete();
                    // If deleting the table left the count unchanged, a nested or stray table
                    // remains; the control's content is selected and deleted so the insert starts
                    // empty.
                    if (tableNumber == cControl.Range.Tables.Count)
                    {
                        cControl.Range.Select();
                        Application.Selection.Delete();
                    }
                }
                // Passing the control makes InsertTable_ run in refresh mode, which fills the
                // control and leaves its tag and title alone.
                InsertTable_(cControl.Range, ctx, cControl);
                // The table's previous style is applied again unless it was the default style
                // named "普通表格".
                if (existStyle != null && (existStyle as Style).NameLocal != "普通表格")
                {
                    cControl.Range.Tables[1].Style = existStyle;
                }
            }
        }
        #endregion

        #region 刷新数据准备
        /// <summary>
        /// 选中指定报表
        /// </summary>
        /// <param name="node"></param>
        protected override void doSelectReportEvent(object sender, AsyncTreeNode node)
        {
            if (string.IsNullOrEmpty(node.BookmarkName))
                return;
            if (Application.ActiveDocument.Bookmarks.Exists(node.BookmarkName))
            {
                object name = node.BookmarkName;
                NetOffice.WordApi.Bookmark bookmark = Application.ActiveDocument.Bookmarks[name];
                bookmark.Select();
            }
            else
            {
                IList<ContentControl> ctrls = SelectContentControlsByBookname(node.BookmarkName);
                foreach(var control in ctrls)
                {
                    control.Range.Select();
                    break;
                }
            }
        }
        #endregion

        #region 插入时间处理
        /// <summary>
        /// 插入图表到指定位置
        /// </summary>
        protected override string InsertChart
            (OperationContex ctx)
        {
            // Charts are inserted as native Word charts backed by Excel data.
            return insertOfficeChart(ctx);
        }
        /// <summary>
        /// 插入图片
        /// </summary>
        protected override string InsertImage
            (OperationContex ctx)
        {
            // Puts the prepared image at the selection. With _useContentCtrl it goes into a
            // picture content control with a JSON tag; otherwise it gets a bookmark. The returned
            // name is the one finally assigned.
            if (_useContentCtrl)
            {
                string fileName = ctx.GetImageFile(ctx.ChartIndex);
                // Inserts after the first one move past the previous control and open a fresh
                // empty line, so controls do not nest.
                if (ctx.InsertCount > 0)
                {
                    Application.Selection.MoveRight(WdUnits.wdCharacter, 3);
                    Application.Selection.TypeParagraph();
                    Application.Selection.TypeParagraph();
                    Application.Selection.MoveUp(WdUnits.wdLine, 1);
                }
                Range range = Application.Selection.Range;
                ContentControl ctrl = Application.ActiveDocument.ContentControls.Add(
                    WdContentControlType.wdContentControlPicture, range);
                // The picture is added inside the control's range, so the control wraps it.
                ctrl.Range.InlineShapes.AddPicture(fileName);
                ctx.BookmarkName = GetContentBookmakrName(ctx.BookmarkName);
                // DisplayType is set before SetContentControlTag, which picks the tag's model
                // class from it.
                ctx.ResNode.DisplayType = ReportDisplayType.Image;
                SetContentControlTag(ctrl, ctx, ctx.BookmarkName);
                ctrl.Title = String.Format(Resources.Ref_Picture, ctx.ResNode.NodeAlias);
                return ctx.BookmarkName;
            }
            Range range2 = this.Application.Selection.Range;
            InlineShape inlineShape = range2.InlineShapes.AddPicture(ctx.GetImageFile(ctx.ChartIndex));
            object oBookmarkRangeContain = inlineShape.Range;
            ctx.BookmarkName = GetBookmakrName(ctx.BookmarkName);
            // The bookmark is created and then stretched to the picture's exact range.
            NetOffice.WordApi.Bookmark bookmark = range2.Bookmarks.Add(ctx.BookmarkName, oBookmarkRangeContain);
            bookmark.Start = inlineShape.Range.Start;
            bookmark.End = inlineShape.Range.End;
            return ctx.BookmarkName;
        }
        /// <summary>
        /// 插入Excel文件
        /// </summary>
        protected override string InsertExcelFile
            (OperationContex ctx)
        {
            // Embeds ctx.ExcelFile as an "Excel.Sheet" OLE object at the selection. Either branch
            // tells the current auth plugin, when it listens for OLE inserts, before and after the
            // embed.
            Range range = this.Application.Selection.Range;
            if (_useContentCtrl)
            {
                string fileName = ctx.ExcelFile;
                ContentControl ctrl = Application.ActiveDocument.ContentControls.Add(
                    WdContentControlType.wdContentControlBuildingBlockGallery, range);
                // An auth plugin that listens for OLE inserts is told before and after the
                // embedded workbook is added.
                IAuthPlugin authPlugin = AuthManager.CurrentPlugin;
                if (authPlugin is IAddOLEObjectListener)
                {
                    IAddOLEObjectListener listener = authPlugin as IAddOLEObjectListener;
                    listener.BeforeAddOLEObject();
                }
                ctrl.Range.InlineShapes.AddOLEObject("Excel.Sheet", fileName);
                if (authPlugin is IAddOLEObjectListener)
                {
                    IAddOLEObjectListener listener = authPlugin as IAddOLEObjectListener;
                    listener.AfterAddOLEObject();
                }
                ctx.BookmarkName = GetContentBookmakrName(ctx.BookmarkName);
                // Embedded workbooks are tracked with the PdfFile display type, which the refresh
                // and delete paths also use for them. It is set before the tag is written because
                // the tag model depends on it.
                ctx.ResNode.DisplayType = ReportDisplayType.PdfFile;
                SetContentControlTag(ctrl, ctx, ctx.BookmarkName);
                ctrl.Title = String.Format(Resources.Ref_ExcelFile, ctx.ResNode.NodeAlias);
                return ctx.BookmarkName;
            }
            else
            {
                IAuthPlugin authPlugin = AuthManager.CurrentPlugin;
                if (authPlugin is IAddOLEObjectListener)
                {
                    IAddOLEObjectListener listener = authPlugin as IAddOLEObjectListener;
                    listener.BeforeAddOLEObject();
                }
                InlineShape insertedInlineShape = range.InlineShapes.AddOLEObject("Excel.Sheet", ctx.ExcelFile);
                if (authPlugin is IAddOLEObjectListener)
                {
                    IAddOLEObjectListener listener = authPlugin as IAddOLEObjectListener;
                    listener.AfterAddOLEObject();
                }
                ctx.BookmarkName = GetBookmakrName(ctx.BookmarkName);    
                range.Bookmarks.Add(ctx.BookmarkName, insertedInlineShape.Range);
                return ctx.BookmarkName;
            }
        }

        #region Excel图表

        /// <summary>
        /// 插入Excel图表
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        protected string insertOfficeChart(OperationContex ctx)
        {
            Range range = this.Application.Selection.Range;
            if (_useContentCtrl)
            {
                ContentControl ctrl = Application.ActiveDocument.ContentControls.Add(
                    WdContentControlType.wdContentControlBuildingBlockGallery, range);
                InlineShape shape = Application.ActiveDocument.InlineShapes.AddChart(NetOffice.OfficeApi.Enums.XlChartType.xlColumnClustered, ctrl.Range);
                // New charts are 6.2 by 3.5 inches.
                shape.Width = Application.InchesToPoints(6.2f);
                shape.Height = Application.InchesToPoints(3.5f);
                Chart chart = ComUtil.GetChart(this, shape);
                if (ComUtil.HasChart(this, shape) == MsoTriState.msoTrue)
                {
                    // true makes the fill also reset the chart's source range to the written data.
                    FillOfficeChartData_Excel(chart, (ctx.MergedTable != null) ? ctx.MergedTable : ctx.DataTable, ctx.GetChartFieldsIndex(), true);
                }
                else
                {
                    // Without a native chart only a message is shown. The control, name and tag
                    // below are still set up.
                    MessageBox.Show(Resources.InsertOfficeChart_Error, StringResource.SystemTip);
                }
                ctx.BookmarkName = GetContentBookmakrName(ctx.BookmarkName);
                // The new chart is left selected.
                shape.Select();
                ctx.ResNode.DisplayType = ReportDisplayType.Chart;
                SetContentControlTag(ctrl, ctx, ctx.BookmarkName);
                ctrl.Title = String.Format(Resources.Ref_Chart, ctx.ResNode.NodeAlias);
            }
            else
            {
                InlineShape shape = Application.ActiveDocument.InlineShapes.AddChart(NetOffice.OfficeApi.Enums.XlChartType.xlColumnClustered, range);
                shape.Width = Application.InchesToPoints(6.2f);
                shape.Height = Application.InchesToPoints(3.5f);
                Chart chart = ComUtil.GetChart(this, shape);
                if (ComUtil.HasChart(this, shape) == MsoTriState.msoTrue)
                {
                    FillOfficeChartData_Excel(chart, ctx.DataTable, ctx.GetChartFieldsIndex(), true);
                }
                else
                {
                    MessageBox.Show(Resources.InsertOfficeChart_Error, StringResource.SystemTip);
                }
                ctx.BookmarkName = GetBookmakrName(ctx.BookmarkName);
                shape.Select();
                this.Application.ActiveDocument.Bookmarks.Add(ctx.BookmarkName, shape.Range);
            }
            return ctx.BookmarkName;
        }


        /// <summary>
        /// Fills a chart by rewriting its OpenXML instead of driving Excel. The source range ends
        /// at the table's column count and RowCount, so 10 rows give a range ending in row 10 of
        /// Sheet1.
        /// </summary>
        private void FillOfficeChartData(InlineShape shape, DataTable data)
        {
            DataTable preData = data;
            string src = null;
            Range range = shape.Range;
            // The selection reaches one character past the shape so that its WordOpenXML includes
            // the chart part.
            Application.Selection.SetRange(range.Start, range.End + 1);
            Range selectRange = Application.Selection.Range;
            OpenXml.OpenXmlTool openXmlTool = new OpenXml.OpenXmlTool();
            src = openXmlTool.UpdateChart(new DataTable[] { preData }, selectRange.WordOpenXML);
            int end = range.End;
            range.InsertXML(src);
            // InsertXML can move the range end, so the end is restored to keep the range on the
            // chart.
            range.End = end;
            range.InlineShapes[1].Chart.SetSourceData(
                    string.Format("'Sheet1'!$A$1:${0}${1}", ConvertUtil.ToExcelColumnName(preData.ColCount), preData.RowCount));
            // The shape is read again from the range because InsertXML put a new shape in place of
            // the old one.
            shape = range.InlineShapes[1];
            shape.Chart.Refresh();
        }
        //处理Excel图表
        private void FillOfficeChartData_Excel(Chart chart, DataTable data, int[] indexInts, bool setSourceData)
        {
            if (this.ApplicationVersion < 15)
            {
                // Word 2010 and earlier open chart data with Activate; later versions use
                // ActivateChartDataWindow.
                chart.ChartData.Activate();
            }
            else
            {
                chart.ChartData.ActivateChartDataWindow();
            }
            NetOffice.ExcelApi.Workbook oWorkbook = (NetOffice.ExcelApi.Workbook)chart.ChartData.Workbook;
            NetOffice.ExcelApi.Worksheet oWs = (NetOffice.ExcelApi.Worksheet)oWorkbook.Sheets[1];
            // The Excel window is hidden while the worksheet is filled.
            oWs.Application.Visible = false;
            try
            {
                // The worksheet layout written here is what the source range below assumes: one
                // header row followed by the data rows.
                ChartUtil.SetWorksheetData(oWs, data, indexInts);
                if (setSourceData)
                {
                    // The data rows are shifted up under a single header row. Example: 12 rows
                    // with 2 header rows and 4 chart fields give $A$1:$D$11.
                    string chartRangeStr = String.Format("'{0}'!$A$1:${1}${2}", oWs.Name, ConvertUtil.ToExcelColumnName(indexInts == null ? data.ColCount : indexInts.Length), data.RowCount - data.HeadRowCount + 1);
                    chart.SetSourceData(chartRangeStr);
                }
                chart.Refresh();
                oWorkbook.Close();
                // The chart wrapper is disposed here, so callers must not use the chart they
                // passed in after this call.
                chart.Dispose();
            }
            finally
            {
                try
                {
                    // Focus goes back to Word even if filling the chart failed.
                    Application.Activate();
                }
                catch (Exception)
                {
                }
            }
        }
        
        #endregion

        //处理OLE图表
        protected string insertOLEChart(OperationContex ctx)
        {
            Range range = this.Application.Selection.Range;
            object collapseDirection = WdCollapseDirection.wdCollapseEnd;

            object className = "MSGraph.Chart";

            // 插入OLE图表
            InlineShape shape = range.InlineShapes.AddOLEObject(className);
            shape.Width = Application.InchesToPoints(6.2f);
            shape.Height = Application.InchesToPoints(3.5f);
            PelraVio.OLE.Chart.Chart chart = ChartUtil.GetChart(shape.OLEFormat);

            // refreshChart quits the chart server and reactivates Word when it finishes, and the
            // shape is activated again afterwards.
            this.refreshChart(chart, true,ctx);
            shape.OLEFormat.Activate();
            object oBookmarkContain = shape.Range;
            ctx.BookmarkName = GetBookmakrName(ctx.BookmarkName);      
            range.Bookmarks.Add(ctx.BookmarkName, oBookmarkContain);
            // The range is moved to the shape's end and collapsed, so the cursor sits after the
            // chart.
            range.Start = shape.Range.Start;
            range.End = shape.Range.End;
            range.Collapse(collapseDirection);

            range.Select();
            return ctx.BookmarkName;
        }

        /// <summary>
        /// Works like GetBookmakrName, but checks the bookmark names stored in content-control tags
        /// instead of real Word bookmarks.
        /// </summary>
        public string GetContentBookmakrName(string strName)
        {
            int index = strName.LastIndexOf("_");
            int num = 1;
            if (index >= 0)
            {
                int.TryParse(strName.Substring(index + 1), out num);
            }
            else
            {
                strName = strName + "_";
                index = strName.LastIndexOf("_");
            }  
            // Every control in the document counts. A plain tag contributes itself as the name and
            // a missing tag contributes an empty name, through GetContentControlTag.
            ContentControls ctrls = Application.ActiveDocument.ContentControls;
            Dictionary<String, Object> dict = new Dictionary<string, object>();
            for (int i = 1; i <= ctrls.Count; i++)
            {
                var ctrl = ctrls[i];
                var tagModel = this.GetContentControlTag(ctrl);
                String tagBookmarkname = tagModel.BookmarkName;
                // Several controls can share one bookmark name, so duplicates are skipped before
                // they are added to the set.
                if (!dict.ContainsKey(tagBookmarkname))
                {
                    dict.Add(tagBookmarkname, null);
                }
            }
            string prefix = strName.Substring(0, index + 1);
            // Example: "Sales_2" with tags "Sales_2" and "Sales_3" tries "Sales_2" twice, because
            // num++ yields 2 first, then "Sales_3", and returns "Sales_4".
            while (dict.ContainsKey(strName))
            {
                strName = prefix + (num++).ToString();
            }
            return strName;
        }

        /// <summary>
        /// Writes text into a control's range. Callers on refresh pass a non-null string, since the
        /// fallback calls Replace on it.
        /// </summary>
        private static void SetText(ContentControl ctrl, string text)
        {
            try
            {
                ctrl.Range.Text = text;
            }
            catch (Exception)
            {
                // When plain assignment fails, the text is retried with all line breaks removed.
                ctrl.Range.Text = text.Replace("\r\n", "\r").Replace("\r", "").Replace("\n", "");
            }
        }

        /// <summary>
        /// Places a single calculated value at the selection. On version 12 and later it goes into
        /// a rich-text control with a title, a unique name and a JSON tag. Older versions insert
        /// plain text and bookmark it.
        /// </summary>
        protected override string InsertRuleValue(OperationContex ctx)
        {
            Range range = Application.Selection.Range;
            if (ApplicationVersion >= 12)
            {
                var ctrl = Application.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlRichText, range);              
                SetText(ctrl, ctx.RuleValue);
                String title = null;
                if (ctx.ResNode.Rule.type == CalculateRuleType.Param)
                {
                    // A Param rule's title uses the node alias and the parameter alias.
                    title = String.Format(Resources.Ref_Report_Param, ctx.ResNode.NodeAlias, ctx.ResNode.Param.alias);
                    
                }
                else
                {
                    title = String.Format(Resources.Ref_Cell, ctx.ResNode.NodeAlias);
                } 
                if (title.Length > 64)
                {
                    title = title.Substring(0, 64);
                }
                ctrl.Title = title;
                ctx.BookmarkName = GetContentBookmakrName(ctx.BookmarkName);
                // Report rules are stored as Cell; every other rule type is stored as Param. This
                // must happen before SetContentControlTag reads DisplayType.
                if (ctx.ResNode.Rule.type == CalculateRuleType.Report)
                {
                    ctx.ResNode.DisplayType = ReportDisplayType.Cell;
                }
                else
                {
                    ctx.ResNode.DisplayType = ReportDisplayType.Param;
                }
                SetContentControlTag(ctrl, ctx, ctx.BookmarkName);

                // The selection is restored to the original range, so the caret does not move.
                range.Select();
                return ctx.BookmarkName;
            }
            else
            {
                // InsertAfter extends the range over the new text, so the bookmark added next
                // covers the inserted value.
                range.InsertAfter(ctx.RuleValue);
                ctx.BookmarkName = GetBookmakrName(ctx.BookmarkName);
                range.Bookmarks.Add(ctx.BookmarkName, range);
                range.Select();
                return ctx.BookmarkName;
            }
        }

        /// <summary>
        /// 判断是否可以插入
        /// </summary>
        protected override bool CanInsert()
        {
            Selection selection = Application.Selection;
            if (selection.Tables.Count == 1)
            {
                // Errors while reading the row geometry are ignored, and the content-control check
                // still runs.
                try
                {
                    // A caret sitting at the end-of-row mark of a one-row table selection cannot
                    // take an insert.
                    if (selection.Range.Rows.Count == 1 && selection.Range.Rows[1].Range.End - 1 == selection.End && selection.Start == selection.End)
                    {
                        //光标在行末
                        MessageBox.Show(Resources.Word_LineEnd_CannotInsert, StringResource.SystemTip);
                        return false;
                    }
                }
                catch
                {
                }
            }
            // Report content is never nested inside an existing content control.
            if (selection.Range.ParentContentControl != null)
            {
                MessageBox.Show(Resources.ParentIsContentControl, StringResource.SystemTip);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Registration is decided by the shared RegTool instance.
        /// </summary>
        protected override bool CheckRegister()
        {
            return RegTool.Instance.CheckRegister();
        }
        #endregion

        #region 插入表格


        /// <summary>
        /// Inserts a table report and returns its name. An empty string means the user declined to
        /// insert inside a table.
        /// </summary>
        protected override string InsertTable(OperationContex ctx)
        {
            // Screen updating is off while the table is built and is turned back on even if
            // building fails.
            Application.ScreenUpdating = false;
            try
            {
                return insertTableImp(ctx);
            }
            finally
            {
                Application.ScreenUpdating = true;
            }
        }


        /// <summary>
        /// Replaces the first inline shape with the picture from fileName. With a Range the
        /// bookmark is added again on the new picture; with a ContentControl the control stays and
        /// only its content changes. A failure is shown in a message box and is not rethrown.
        /// </summary>
        protected void refreshImage(object rangeObj, string bookmarkName, string fileName)
        {
            try
            {
                if (rangeObj is Range)
                {
                    Range range = rangeObj as Range;
                    InlineShape oInlineShape = range.InlineShapes[1];
                    oInlineShape.Delete();
                    InlineShape insertedInlineShape = range.InlineShapes.AddPicture(fileName);
                    object BookmarkContain = insertedInlineShape.Range;
                    NetOffice.WordApi.Bookmark bookmark = range.Bookmarks.Add(bookmarkName, BookmarkContain);
                    bookmark.Start = insertedInlineShape.Range.Start;
                    bookmark.End = insertedInlineShape.Range.End;
                }
                else if (rangeObj is ContentControl)
                {
                    ContentControl ctrl = rangeObj as ContentControl;
                    InlineShape oInlineShape = ctrl.Range.InlineShapes[1];
                    oInlineShape.Delete();
                    ctrl.Range.InlineShapes.AddPicture(fileName);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString(), StringResource.SystemTip);
            }
        }
        #endregion

        #region 事件
        /// <summary>
        /// Runs the pre-save work for every document saved, whichever one it is. SaveAsUI and
        /// Cancel are left untouched.
        /// </summary>
        void Application_DocumentBeforeSaveEvent(NetOffice.WordApi.Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
             doDocumentBeforeSave();
        }

        /// <summary>
        /// An opened document gets the same hookup as a new one, and then the base open hook runs.
        /// </summary>
        void Application_DocumentOpenEvent(NetOffice.WordApi.Document doc)
        {
            Application_NewDocumentEvent(doc);
            OnOpenDocuemnt();
        }

 

        void Application_NewDocumentEvent(NetOffice.WordApi.Document doc)
        {
            //in Word2007+2010, conturol will be fired twice
            if (ApplicationVersion >= 12)
            {
                // Each handler is removed before it is added, so calling this more than once for
                // the same document leaves a single subscription.
                doc.ContentControlOnEnterEvent -= doc_ContentControlOnEnterEvent;
                doc.ContentControlOnExitEvent -= doc_ContentControlOnExitEvent;
                doc.ContentControlBeforeDeleteEvent -= doc_ContentControlBeforeDeleteEvent;
                doc.ContentControlAfterAddEvent -= doc_ContentControlAfterAddEvent;
                doc.ContentControlOnEnterEvent += doc_ContentControlOnEnterEvent;
                doc.ContentControlOnExitEvent += doc_ContentControlOnExitEvent;
                doc.ContentControlBeforeDeleteEvent += doc_ContentControlBeforeDeleteEvent;
                doc.ContentControlAfterAddEvent += doc_ContentControlAfterAddEvent;
            }

            OnUpateUI();
            // Runs for every new or opened document, after the UI refresh.
            LogConfigUtil.ConfigRemoteInvoker();
        }

        void doc_ContentControlAfterAddEvent(ContentControl NewContentControl, bool InUndoRedo)
        {
        }

        void doc_ContentControlBeforeDeleteEvent(ContentControl OldContentControl, bool InUndoRedo)
        {
        }

        void doc_ContentControlOnExitEvent(ContentControl ContentControl, ref bool Cancel)
        {
        }

        void doc_ContentControlOnEnterEvent(ContentControl ContentControl)
        {
        }
        /// <summary>
        /// Turns a report into static content. The bookmark and every control whose tag name
        /// matches are removed, while Word's ContentControl.Delete without arguments keeps the
        /// control's contents in the document.
        /// </summary>
        protected override void OnConvertToStatic(string bookmarkName)
        {
            if (Application.ActiveDocument.Bookmarks.Exists(bookmarkName))
            {
                Application.ActiveDocument.Bookmarks[bookmarkName].Delete();
            }
            ContentControls ctrs = Application.ActiveDocument.ContentControls;
            // Controls are walked from last to first because deleting one shifts the later
            // indexes.
            for (int i = ctrs.Count; i >= 1; i--)
            {
                var tagModel = GetContentControlTag(ctrs[i]);
                var tagBookmarkName = tagModel.BookmarkName;
                if (tagBookmarkName == bookmarkName)
                {
                    ctrs[i].Delete();
                }
            }
        }
        void doc_NewEvent()
        {
        }

       

        void Application_WindowActivateEvent(NetOffice.WordApi.Document Doc, Window Wn)
        {
        }


        void Application_WindowSelectionChangeEvent(Selection Sel)
        {
        }
        /// <summary>
        /// Closes the pane that the manager holds for the given window.
        /// </summary>
        private void CloseWindowData(Window window)
        {
            _taskPaneMgr.CloseByWindow(window);
        }
        #endregion

        /// <summary>
        /// Builds a table with a multi-level header. multiHeads holds one array per column, and
        /// multiHeads[j][i] is column j at header level i, so every array must be as long as
        /// multiHeads[0]. Data rows are written first, then header labels, then header cells are
        /// merged down and across.
        /// </summary>
        private Table generateMultiHeadTable(Range range, CellData[][] cellData, List<MultiHead[]> multiHeads)
        {
            // The table has one row per data row plus one row per header level, and one column per
            // entry in multiHeads. Example: 10 data rows with 3 header levels gives 13 rows.
            int rowCount = cellData.GetLength(0) + multiHeads[0].Length;
            int headLength = multiHeads[0].Length;
            int colLength = multiHeads.Count;
            Table newTable = range.Tables.Add(range, rowCount, colLength);
            try
            {
                newTable.AllowAutoFit = true;
                int rowIndex, columnIndex = 0;
                // Data rows are written before the header, so the merges below work on a fully
                // filled table.
                for (rowIndex = 0; rowIndex < cellData.GetLength(0); rowIndex++)
                {
                    for (columnIndex = 0; columnIndex < colLength; columnIndex++)
                    {
                        // Data rows start below the header block, so data row 0 lands in table row
                        // headLength + 1.
                        newTable.Cell(rowIndex + multiHeads[0].Length + 1, columnIndex + 1).Range.Text = cellData[rowIndex][columnIndex].displayValue;
                    }
                }
                int mergeStart = -1;
                int mergeEnd = -1;


                for(int i = 0; i < headLength; i++)
                {
                    for(int j = 0; j < colLength; j++)
                    {
                        // Leaf header cells show the field label; grouping cells show their group
                        // label.
                        if (multiHeads[j][i].Isleaf)
                        {
                            newTable.Cell(i + 1, j + 1).Range.Text = multiHeads[j][i].Fieldlabel;
                        }
                        else
                        {
                            newTable.Cell(i + 1, j + 1).Range.Text = multiHeads[j][i].Label;
                        }
                        newTable.Cell(i + 1, j + 1).Range.Bold = 1;
                        newTable.Cell(i + 1, j + 1).Range.Shading.BackgroundPatternColor = NetOffice.WordApi.Enums.WdColor.wdColorGray30;
           
                    }
                }


                // Merges header cells vertically, one column at a time, walking rows from bottom
                // to top. A run of equal Ids in adjacent rows is merged into one cell. The i == -1
                // pass flushes a run that reaches the top row. The text is saved first and written
                // back after the merge, because a merge joins the text of every merged cell.
                for (int j = colLength - 1; j >= 0; j--)
                {
                    mergeEnd = headLength - 1;
                    mergeStart = -1;
                    // Example: a column with level Ids A, A, B. At i=1, A differs from B, so
                    // mergeEnd becomes 1. At i=0, A equals A, so mergeStart becomes 0. The i=-1
                    // pass then merges table rows 1 and 2 of that column.
                    for (int i = headLength - 1; i >= -1; i--)
                    {
                        if(i == -1 && mergeStart != -1)
                        {
                            string bak = newTable.Cell(mergeStart + 1, j + 1).Range.Text;
                            newTable.Cell(mergeStart + 1, j + 1).Merge(newTable.Cell(mergeEnd + 1, j + 1));
                            newTable.Cell(mergeStart + 1, j + 1).Range.Text = bak;
                        }
                        else if(i != -1 && i != headLength - 1)
                        {
                            if(multiHeads[j][i].Id == multiHeads[j][i+1].Id)
                            {
                                mergeStart = i;
                            }
                            else {
                                if (mergeStart != -1)
                                {
                                    string bak = newTable.Cell(mergeEnd + 1, j + 1).Range.Text;
                                    newTable.Cell(mergeStart + 1, j + 1).Merge(newTable.Cell(mergeEnd + 1, j + 1));
                                    newTable.Cell(mergeStart + 1, j + 1).Range.Text = bak;
                                   
                                }
                                mergeEnd = i;
                                mergeStart = -1;
                            }
                        }
                    }
               
                }
                // Merges header cells horizontally, row by row, walking columns from right to
                // left. A run of equal Ids across adjacent columns becomes one cell labelled with
                // the Label of its leftmost column.
                for (int i = 0; i < headLength; i++)
                {
                    mergeEnd = colLength - 1;
                    mergeStart = -1;
                    for (int j = colLength - 1; j >= -1; j--)
                    {
                        if (j == -1 && mergeStart != -1)
                        {
                            newTable.Cell(i + 1, mergeStart + 1).Merge(newTable.Cell(i + 1, mergeEnd + 1));
                            newTable.Cell(i + 1, mergeStart + 1).Range.Text = multiHeads[j + 1][i].Label;
                        }
                        else if (j != -1 && j != colLength - 1)
                        {
                            if (multiHeads[j][i].Id == multiHeads[j+1][i].Id)
                            {
                                mergeStart = j;
                            }
                            else
                            {
                                if (mergeStart != -1)
                                {
                                    newTable.Cell(i + 1, mergeStart + 1).Merge(newTable.Cell(i + 1, mergeEnd + 1));
                                    newTable.Cell(i + 1, mergeStart + 1).Range.Text = multiHeads[j+1][i].Label;
                                }
                                mergeEnd = j;
                                mergeStart = -1;
                            }
                        }
                    }
                }

                // Borders, content autofit and centered rows are applied last, after every merge.
                newTable.Borders.Enable = 1;
                newTable.AutoFitBehavior(NetOffice.WordApi.Enums.WdAutoFitBehavior.wdAutoFitContent);
                newTable.Rows.Alignment = NetOffice.WordApi.Enums.WdRowAlignment.wdAlignRowCenter;

            }
            catch
            {}
            // Any failure while filling or merging is swallowed, so the caller may get a partly
            // filled table.
            return newTable;
        }

        /// <summary>
        /// Builds a table with a single header row from heads and one row per data row, with as
        /// many columns as heads. Example: 4 data rows and 3 heads give a 5-by-3 table.
        /// </summary>
        private Table generateTable(Range range, CellData[][] cellData, string[] heads)
        {
            // Row 1 holds the headers and the data starts at row 2, hence cellData[rowIndex - 2].
            Table newTable = range.Tables.Add(range, cellData.GetLength(0) + 1, heads.Length);
            newTable.AllowAutoFit = true;
            for (int rowIndex = 1; rowIndex <= cellData.GetLength(0) + 1; rowIndex++)
            {
                for (int columnIndex = 1; columnIndex <= heads.Length; columnIndex++)
                {
                    if (rowIndex == 1)
                    {
                        newTable.Cell(rowIndex, columnIndex).Range.Text = heads[columnIndex - 1];
                        newTable.Cell(rowIndex, columnIndex).Range.Bold = 1;
                        newTable.Cell(rowIndex, columnIndex).Range.Shading.BackgroundPatternColor = NetOffice.WordApi.Enums.WdColor.wdColorGray30;
                    }
                    else
                    {
                        newTable.Cell(rowIndex, columnIndex).Range.Text = cellData[rowIndex - 2][columnIndex - 1].displayValue;
                    }
                }
            }
            newTable.Borders.Enable = 1;
            newTable.AutoFitBehavior(NetOffice.WordApi.Enums.WdAutoFitBehavior.wdAutoFitContent);
            newTable.Rows.Alignment = NetOffice.WordApi.Enums.WdRowAlignment.wdAlignRowCenter;
            return newTable;
        }

        /// <summary>
        /// Brings up the window whose cached DocumentData has RemoteFileNodeId equal to resId and
        /// returns true. Cached entries for closed windows are dropped on the way, and false means
        /// no open window matched.
        /// </summary>
        protected override bool ActiveReport(String resId)
        {
            List<DocumentData> deleteItems = new List<DocumentData>();
            foreach (var item in _paneList)
            {
                try
                {
                    // Reading Index throws once a window has closed. Such entries are gathered and
                    // removed after the loop, because the list cannot change while it is being
                    // enumerated.
                    Document2007 window = item as Document2007;
                    int windowIndex = (window.Window as Window).Index;
                    if (window.RemoteFileNodeId == resId)
                    {
                        (window.Window as Window).Activate();
                        return true;
                    }
                }
                catch (Exception)
                {
                    deleteItems.Add(item);
                }
            }
            foreach (var item in deleteItems)
            {
                this._paneList.Remove(item);
            }
            return false;
        }

        protected override void HideAllPanel()
        {
            _taskPaneMgr.HideAllPanel();
        }

        /// <summary>
        /// Returns the cached DocumentData for a window, or creates and caches one. Entries whose
        /// window can no longer be read are removed before the new entry is added.
        /// </summary>
        private DocumentData GetWindowStatus(Window window)
        {
            List<DocumentData> deleteItems = new List<DocumentData>();
            foreach (var item in _paneList)
            {
                try
                {
                    Document2007 window2007 = item as Document2007;
                    // Cached window data is matched by window index. When no entry matches, a new
                    // one is created and cached.
                    if ((window2007.Window as Window).Index == window.Index)
                    {
                        return item;
                    }
                }
                catch (Exception)
                {
                    deleteItems.Add(item);
                }
            }
            foreach (var item in deleteItems)
            {
                this._paneList.Remove(item);
            }
            // The new entry wraps the window, so later lookups can compare its Index.
            DocumentData windowStatus = new Document2007(window);
            this._paneList.Add(windowStatus);
            return windowStatus;
        }
        //刷新excel
        protected void refreshExcel(object rangeObj, string bookmarkName, string fileName)
        {
            try
            {
                if (rangeObj is Range)
                {
                    Range range = rangeObj as Range;
                    InlineShape oInlineShape = range.InlineShapes[1];
                    oInlineShape.Delete();
                    IAuthPlugin authPlugin = AuthManager.CurrentPlugin;
                    if (authPlugin is IAddOLEObjectListener)
                    {
                        IAddOLEObjectListener listener = authPlugin as IAddOLEObjectListener;
                        listener.BeforeAddOLEObject();
                    }
                    InlineShape insertedInlineShape = range.InlineShapes.AddOLEObject("Excel.Sheet", fileName);
                    if (authPlugin is IAddOLEObjectListener)
                    {
                        IAddOLEObjectListener listener = authPlugin as IAddOLEObjectListener;
                        listener.AfterAddOLEObject();
                    }
                    object BookmarkContain = insertedInlineShape.Range;
                    NetOffice.WordApi.Bookmark bookmark = range.Bookmarks.Add(bookmarkName, BookmarkContain);
                    bookmark.Start = insertedInlineShape.Range.Start;
                    bookmark.End = insertedInlineShape.Range.End;
                }
                else if (rangeObj is ContentControl)
                {
                    ContentControl ctrl = rangeObj as ContentControl;
                    InlineShape oInlineShape = ctrl.Range.InlineShapes[1];
                    oInlineShape.Delete();

                    IAuthPlugin authPlugin = AuthManager.CurrentPlugin;
                    if (authPlugin is IAddOLEObjectListener)
                    {
                        IAddOLEObjectListener listener = authPlugin as IAddOLEObjectListener;
                        listener.BeforeAddOLEObject();
                    }
                    ctrl.Range.InlineShapes.AddOLEObject("Excel.Sheet", fileName);
                    if (authPlugin is IAddOLEObjectListener)
                    {
                        IAddOLEObjectListener listener = authPlugin as IAddOLEObjectListener;
                        listener.AfterAddOLEObject();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString(), StringResource.SystemTip);
            }
        }

		//导入片段报表，没有实现
        protected override string ImportFragment(OperationContex ctx)
        {
            return null;
        }

        #region 插入表格实现
        /// <summary>
        /// Moves the caret to a place where a new table can go, then hands off to InsertTable_.
        /// </summary>
        private string insertTableImp(OperationContex ctx)
        {
            Selection selection = Application.Selection;
            if (ctx.InsertCount > 0)
            {
                foreach (ContentControl control in Application.ActiveDocument.ContentControls)
                {
                    // For a repeated insert whose caret is inside a control, the caret moves to
                    // the last range after the caret and then one line down, so the new table
                    // lands outside the control.
                    if (selection.Range != null && selection.Start >= control.Range.Start && selection.Start <= control.Range.End)
                    {
                        Range next = selection.Range.Next();
                        // Next is followed until it returns null, so the caret ends on the last
                        // range reachable from the selection.
                        while (next.Next() != null)
                        {
                            next = next.Next();
                        }
                        next.Select();
                        selection.MoveDown(WdUnits.wdLine, 1);
                        break;
                    }
                }
            }
            else
            {
                Application.Selection.TypeParagraph();//插入表格之前插入空行 
                // The caret moves back before the paragraph mark it just typed, which leaves an
                // empty paragraph after the place where the table goes.
                Application.Selection.MoveLeft(WdUnits.wdCharacter, 1);
            }
            Range range;
            string result;
            try
            {
                // Inside table cells the user is asked to confirm, and No returns an empty name.
                // An error while asking is ignored and the insert goes on.
                if (selection.Cells.Count > 0 && MessageBox.Show(Resources.InsertTable_Confirm, StringResource.SystemTip, MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    result = string.Empty;
                    return result;
                }
            }
            catch { }
            // A paragraph that already has text gets a new paragraph, so the table sits on its own
            // line.
            if (selection.Paragraphs[1].Range.Text.Length > 1)
            {
                selection.TypeParagraph();

            }
            range = Application.Selection.Range;
            try
            {
                // A selection inside a table gets a new paragraph, and the range is taken again
                // from there.
                if (selection.Tables.Count > 0)
                {
                    Application.Selection.TypeParagraph();
                    range = Application.Selection.Range;
                }
                // A new paragraph is typed when a table follows directly, so the two tables do not
                // join.
                if (range.Next().Tables.Count > 0)
                {
                    selection.SetRange(range.Start, range.Start);
                    selection.TypeParagraph();
                }
            }
            catch
            {
            }
            return InsertTable_(range, ctx);
        }
        /// <summary>
        /// Fills a range or control with a table and, on a fresh insert, names and tags it. The
        /// table comes from ctx.WordFile when the service produced one, otherwise from OpenXML
        /// generated from the merged or plain data table.
        /// </summary>
        private string InsertTable_(Range range, OperationContex ctx, ContentControl ctrl = null)
        {
            // When a control is passed in, the call is a refresh: the tag, title and bookmark are
            // left as they are.
            bool internalProcess = ctrl != null;
            if (_useContentCtrl && ctrl == null)
            {
                ctrl = Application.ActiveDocument.ContentControls.Add(
                        WdContentControlType.wdContentControlBuildingBlockGallery, range);
                ctrl.BuildingBlockType = WdBuildingBlockTypes.wdTypeTables;
            }
            String wordFile = null;
            // Convert xls/xlsx/rtf/doc/docx to word fragment
            try
            {
                if (ctx.Service is Talsarix.WebClient.Http.SpreadSheetReportModuleService
                    && ctx.RefreshNode != null && !String.IsNullOrEmpty(ctx.RefreshNode.SheetName))
                {
                    // A spreadsheet report bound to a named sheet rebuilds its Word file from that
                    // sheet's index before the file is read.
                    ctx.ReInitWordFile(ctx.WorkBook.GetSheetIndex(ctx.RefreshNode.SheetName));
                }
                wordFile = ctx.WordFile;
            }
            catch (Exception)
            {
                // If preparing the Word file fails, the new control is deleted before the
                // exception goes up; a refreshed control passed in is kept.
                if (!internalProcess)
                    ctrl.Delete();
                throw;
            }
            if (wordFile != null)
            {
                // The source file is opened in Word and saved as Word XML to get an XML string
                // that InsertXML accepts. The temporary file is deleted afterwards.
                NetOffice.WordApi.Document doc = this.Application.Documents.Open(wordFile);
                string path = AddinSettings.Instance.GetTempFilePath(Path.GetTempFileName() + ".xml");
                doc.SaveAs(path, NetOffice.WordApi.Enums.WdSaveFormat.wdFormatXML);
                doc.Close();
                // The saved XML is read as UTF-8 before the temporary copy is deleted.
                string text = File.ReadAllText(path, Encoding.UTF8);
                FileUitl.SafeDelete(path);
                if (this.ApplicationVersion >= 12)
                {
                    if (ctrl != null)
                    {
                        ctrl.Range.InsertXML(text);
                        foreach (Paragraph p in ctrl.Range.Paragraphs)
                        {
                            // Page breaks ("\f" paragraphs) carried over from the source file are
                            // removed from the control.
                            if (p.Range.Text == "\f")
                                p.Range.Delete();
                        }
                    }
                    else
                    {
                        // With a null ctrl the XML goes into the range itself.
                        range.InsertXML(text);
                    }
                }
                else
                {
                    range.InsertXML(text);
                }
            }
            else
            {
                //根据数据生成表格
                string fragment = OpenXml.OpenXmlTool.GenerateTable(new DataTable[] { ctx.MergedTable ?? ctx.DataTable });
                if (this.ApplicationVersion >= 12)
                {
                    if (ctrl != null)
                    {
                        ctrl.Range.InsertXML(fragment);
                    }
                    else
                    {
                        range.InsertXML(fragment);
                    }
                }
                else
                {
                    // Word 2003 cannot take OpenXML, so the fragment is rewritten into the 2003
                    // WordML namespace, and w:vMerge becomes w:vmerge.
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.XmlResolver = null;
                    xdoc.LoadXml(fragment);
                    XmlNamespaceManager xm = new XmlNamespaceManager(xdoc.NameTable);
                    xm.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                    XmlElement root = (XmlElement)xdoc.SelectSingleNode("//w:document", xm);
                    root.SetAttribute("xmlns:w", "http://schemas.microsoft.com/office/word/2003/wordml");
                    foreach (XmlNode node in root.SelectNodes("//*"))
                    {
                        if (node is XmlElement)
                        {
                            (node as XmlElement).SetAttribute("xmlns:w", "http://schemas.microsoft.com/office/word/2003/wordml");
                            if (node.Name == "w:vMerge")
                            {
                                XmlElement newNode = node.OwnerDocument.CreateElement("w", "vmerge", "http://schemas.microsoft.com/office/word/2003/wordml");
                                foreach (XmlAttribute att in node.Attributes)
                                {
                                    newNode.Attributes.Append((XmlAttribute)att.CloneNode(true));
                                }
                                newNode.SetAttribute("xmlns:w", "http://schemas.microsoft.com/office/word/2003/wordml");
                                node.ParentNode.ReplaceChild(newNode, node);
                            }
                        }
                    }
                    range.InsertXML(root.OuterXml);
                }
            }
            // Refreshes stop here. Fresh inserts get a unique name and either a tag or a bookmark.
            if (!internalProcess)
            {
                if (ctrl != null)
                {
                    // For a generated table, the empty paragraph after the table inside the
                    // control is deleted.
                    if (ctx.WordFile == null)
                    //非文件插入时，删除内容控件末尾的空行
                        ctrl.Range.Tables[1].Range.Next(WdUnits.wdParagraph).Delete();
                    ctx.BookmarkName = GetContentBookmakrName(ctx.BookmarkName);
                    ctx.ResNode.DisplayType = ReportDisplayType.Table;
                    SetContentControlTag(ctrl, ctx, ctx.BookmarkName);
                    ctrl.Title = String.Format(Resources.Ref_Table, ctx.ResNode.NodeAlias);
                }
                else
                {
                    // Without a control the new table gets a bookmark that covers it exactly.
                    Table newTable = range.Tables[1];
                    ctx.BookmarkName = GetBookmakrName(ctx.BookmarkName);
                    range.Bookmarks.Add(ctx.BookmarkName, newTable.Range);
                }
            }
            return ctx.BookmarkName;
        }
        #endregion

        /// <summary>
        /// Every pane request goes through the manager, which holds one pane per window.
        /// </summary>
        private CustomTaskPane InstallPane(Window window)
        {
            return this._taskPaneMgr.GetPane(window);
        }


        /// <summary>
        /// Any pane shown or hidden refreshes the add-in UI.
        /// </summary>
        private void PaneVisibleStateChangeEvent(_CustomTaskPane CustomTaskPaneInst)
        {
            OnUpateUI();
        }

        /// <summary>
        /// Fills a chart from the merged table when there is one, otherwise from the data table. c
        /// may be an InlineShape, a ContentControl whose first inline shape is the chart, or an
        /// MSGraph chart object.
        /// </summary>
        private void refreshChart(object c, bool setPlotBy, OperationContex ctx)
        {
            DataTable updateData = (ctx.MergedTable != null) ? ctx.MergedTable : ctx.DataTable;
            if (c is InlineShape || c is ContentControl)
            {
                InlineShape shape = c is InlineShape ? (InlineShape)c : ((ContentControl)c).Range.InlineShapes[1];
                if (setPlotBy)
                {
                    // The COM chart object is held in a variable and not read through shape.Chart
                    // for each property, so Word 2003/XP does not create a new COM reference every
                    // time.
                    Chart chart = shape.Chart; //因为Word 2003 xp一个一个COM引用这样写 防止直接调用导致浪费内存
                    chart.ChartType = NetOffice.OfficeApi.Enums.XlChartType.xlColumnClustered;
                    chart.PlotBy = NetOffice.WordApi.Enums.XlRowCol.xlColumns;
                }
                // false keeps the chart's existing source range, so a refresh only rewrites the
                // worksheet data.
                FillOfficeChartData_Excel(shape.Chart, updateData, ctx.GetChartFieldsIndex(),false);
            }
            else
            {
                //填充OLE图表数据
                PelraVio.OLE.Chart.Chart oChart = (PelraVio.OLE.Chart.Chart)c;
                PelraVio.OLE.Chart.Application chartApp = oChart.Application;
                PelraVio.OLE.Chart.DataSheet datasheet = chartApp.DataSheet;
                PelraVio.OLE.Chart.Range range = datasheet.Cells;
                try
                {
                    oChart.Application.DataSheet.Cells.Clear();

                    if (setPlotBy)
                    {
                        oChart.ChartType = PelraVio.OLE.Chart.XlChartType.xlColumnClustered;
                        oChart.Application.PlotBy = PelraVio.OLE.Chart.XlRowCol.xlColumns;
                    }
                    // The OLE datasheet gets one header row, with one cell per head.
                    for (int col = 0; col < updateData.Heads.Length; col++)
                    {
                        range[1, col + 1] = updateData.Heads[col];
                    }
                    // OLE data rows start on datasheet row 2, right under the single header row,
                    // whatever the number of source header rows.
                    for (int row = updateData.HeadRowCount + 1; row <= updateData.RowCount; row++)
                    {
                        for (int col = 1; col <= updateData.ColCount; col++)
                        {
                            // Example: with HeadRowCount 2, source row 3 goes to datasheet row 2.
                            // A cell's Value is written when it has one, otherwise its Text.
                            range[row - updateData.HeadRowCount + 1, col] = updateData[row, col].Value != null ? updateData[row, col].Value : updateData[row, col].Text;
                        }
                    }
                }
                finally
                {
                    // The datasheet is applied, the chart server quits and Word gets focus back,
                    // even when filling failed.
                    chartApp.Update();
                    chartApp.Quit();
                    this.Application.Activate();
                }
            }
        }


        /// <summary>
        /// The open-document dialog accepts doc and docx files and shows the Select_WordFile
        /// message for its OK button.
        /// </summary>
        public override WordAddInBase.DocEdit.ConfigInfo getOpenDocConfig()
        {
            WordAddInBase.DocEdit.ConfigInfo config = new WordAddInBase.DocEdit.ConfigInfo();
            config.addExtName("doc");
            config.addExtName("docx");
            config.setClickOkButtonMessage(Resources.Select_WordFile);
            return config;
        }
        /// <summary>
        /// Version 12 and later save as docx; older versions save as doc.
        /// </summary>
        public override string getFileExt()
        {
            if (this.ApplicationVersion >= 12)
            {
                return "docx";
            }
            else
            {
                return "doc";
            }
        }

        public override PluginType PluginType
        {
            get
            {
                return PluginType.WordPlugin;
            }
        }

        public override bool IsOfficeAddin
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Ribbon images come from the add-in object.
        /// </summary>
        public override Image GetMsoImage(string id, Size size)
        {
            return WordAddin.GetMsoImage(id, size);
        }

        public override bool IsRegister
        {
            get
            {
                return RegTool.Instance.IsRegister;
            }
        }

        public override string UserName
        {
            get
            {
                return RegTool.Instance.UserName;
            }
        }
        /// <summary>
        /// Shows a message and returns false for any other save format, so callers can stop before
        /// report work begins.
        /// </summary>
        public override bool CheckFileFormat()
        {
            // Only documents whose SaveFormat is 12 or 16 pass the check.
            if (Application.ActiveDocument.SaveFormat == (int)WdSaveFormat.wdFormatXMLDocument || Application.ActiveDocument.SaveFormat == (int)WdSaveFormat.wdFormatDocumentDefault)
            {
                return true;

            }
            MessageBox.Show(Resources.CheckFileFormat_MustBeWord, StringResource.SystemTip);
            return false;
        }

        /// <summary>
        /// Drops import-tree entries whose report is no longer in the document. The tree is two
        /// levels deep. A child is missing when it has no bookmark and, on version 12 and later, no
        /// control tagged with its name. Top-level nodes left without children are removed too.
        /// </summary>
        public override void RemoveMissingResources()
        {
            System.Windows.Forms.TreeView tree = getResourcePane().getImportResourceTree();
            if (tree == null)
            {
                return;
            }
            for (int i = 0; i < tree.Nodes.Count; i++)
            {
                TreeNode node = tree.Nodes[i];
                if (node == null || node.Nodes == null) continue;
                for (int j = 0; j < node.Nodes.Count; j++)
                {
                    AsyncTreeNode child = node.Nodes[j] as AsyncTreeNode;
                    if (child != null && !string.IsNullOrEmpty(child.BookmarkName))
                    {
                        if (!Application.ActiveDocument.Bookmarks.Exists(child.BookmarkName))
                        {
                            if (ApplicationVersion >= 12)
                            {
                                IList<ContentControl> ctrls = SelectContentControlsByBookname(child.BookmarkName);
                                if(ctrls == null || ctrls.Count == 0)
                                {
                                    // j is stepped back after a removal so the next sibling, which
                                    // moves into this slot, is not skipped. The outer loop does
                                    // the same with i for top-level nodes left empty.
                                    j--;
                                    child.Remove();
                                }
                            }
                            else
                            {
                                j--;
                                child.Remove();
                            }
                        }
                    }
                }
                if (node.Nodes.Count == 0)
                {
                    node.Remove();
                    i--;
                }
            }
        }

        /// <summary>
        /// Collects every control whose tag parses as JSON and names bookmarkName, in the order of
        /// the document's collection. Plain-name tags never match, and an empty list means none was
        /// found.
        /// </summary>
        public IList<ContentControl> SelectContentControlsByBookname(String bookmarkName)
        {
            IList<ContentControl> list = new List<ContentControl>();
            foreach (ContentControl ctrl in Application.ActiveDocument.ContentControls)
            {
                string tag = ctrl.Tag;
                if (ContentControlTag.IsCanParse(tag))
                {
                    var cc = Newtonsoft.Json.JsonConvert.DeserializeObject<ContentControlTag<ContentControlModels.ContentControlNode>>(tag);
                    if(cc != null && cc.BookmarkName == bookmarkName)
                    {
                        list.Add(ctrl);
                    }
                }
            }
            return list;
        }

        public ContentControlTag GetContentControlTag(ContentControl ctrl)
        {
            
            // A tag that is not JSON is a plain bookmark name, as the data-only refresh writes it.
            // A tag that deserializes to null yields an empty bookmark name, so callers can
            // compare it without a null check.
            ContentControlTag tagModel = ContentControlTag.IsCanParse(ctrl.Tag) ? Newtonsoft.Json.JsonConvert.DeserializeObject<ContentControlTag<ContentControlModels.ContentControlNode>>(ctrl.Tag) : new ContentControlTag { BookmarkName = ctrl.Tag ?? "" };
            if (tagModel == null)
            {
                tagModel = new ContentControlTag { BookmarkName = "" };
            }
            return tagModel;
        }

        /// <summary>
        /// Builds the tag model class that fits ctx.ResNode.DisplayType, so callers set DisplayType
        /// first, and writes the serialized tag on the control.
        /// </summary>
        public void SetContentControlTag(ContentControl ctrl, OperationContex ctx, String bookmarkName)
        {
            ContentControlTag<ContentControlModels.ContentControlNode> tagModel = null;
            if(ctx.ResNode.DisplayType == ReportDisplayType.Table)
            {
                tagModel = new ContentControlTag<ContentControlModels.ContentControlNode> { BookmarkName = bookmarkName, ContentControl = new ContentControlModels.TableContentControl(ctx) };
            }
            else if (ctx.ResNode.DisplayType == ReportDisplayType.Cell)
            {
                tagModel = new ContentControlTag<ContentControlModels.ContentControlNode> { BookmarkName = bookmarkName, ContentControl = new ContentControlModels.CellContentControl(ctx) };
            }
            else if (ctx.ResNode.DisplayType == ReportDisplayType.Param)
            {
                tagModel = new ContentControlTag<ContentControlModels.ContentControlNode> { BookmarkName = bookmarkName, ContentControl = new ContentControlModels.ParamContentControl(ctx) };
            }
            else if(ctx.ResNode.DisplayType == ReportDisplayType.Image)
            {
                tagModel = new ContentControlTag<ContentControlModels.ContentControlNode> { BookmarkName = bookmarkName, ContentControl = new ContentControlModels.ImageContentControl(ctx) };
            }
            else if (ctx.ResNode.DisplayType == ReportDisplayType.Chart)
            {
                tagModel = new ContentControlTag<ContentControlModels.ContentControlNode> { BookmarkName = bookmarkName, ContentControl = new ContentControlModels.ChartContentControl(ctx) };
            }
            else if (ctx.ResNode.DisplayType == ReportDisplayType.PdfFile)
            {
                tagModel = new ContentControlTag<ContentControlModels.ContentControlNode> { BookmarkName = bookmarkName, ContentControl = new ContentControlModels.ContentControlNode(ctx) };
            }
            ctrl.Tag = SerializeTag(tagModel);
        }

        private String SerializeTag(ContentControlTag<ContentControlModels.ContentControlNode> tagModel)
        {
            // Outside WPS, Word 2010 and earlier keep only the bookmark name in the tag; the node
            // model is left out of the JSON.
            if (!IsWps() && this.ApplicationVersion <= 14)
            {
                // Dropping the node model keeps the tag down to the bookmark name on these
                // versions.
                tagModel.ContentControl = null;
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(tagModel);
        }

        /// <summary>
        /// Finds the tree node for the content control at the selection. It logs in first when
        /// needed and gives up if login fails. It then switches the pane to its second tab, expands
        /// the top-level node that holds the match and selects it.
        /// </summary>
        public override void Locate()
        {
            if(!WebConnect.hasLogging)
            {
                doLogin();
                if (!WebConnect.hasLogging)
                    return;
            }
            try
            {
                // With no parent content control, the lookup below fails and the catch ends Locate
                // without any change.
                var ctrl = Application.Selection.Range.ParentContentControl;
                var tagModel = GetContentControlTag(ctrl);
                // Each getResourcePane call runs InitTree, so the tree is initialized again before
                // the search.
                getResourcePane().tabControl1.SelectedIndex = 1;
                TreeView tree = getResourcePane().getImportResourceTree();
                foreach (AsyncTreeNode node in tree.Nodes)
                {
                    foreach(AsyncTreeNode item in node.Nodes)
                    {
                        // Only the two top levels of the import tree are searched, and the first
                        // match wins.
                        if(item.BookmarkName == tagModel.BookmarkName)
                        {
                            node.Expand();
                            tree.SelectedNode = item;
                            return;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        public override bool IsWps()
        {
            
            String path = Application.Path;
            // The host counts as WPS when its install path contains "wps office", compared without
            // case.
            if (path.ToLower().Contains("wps office"))
                return true;
            return false;
        }
       
    }
}
