/*
 * Hosts two catalog trees in tabs: a system resource tree to browse and import reports from, and
 * an imported-resource tree for what the document already uses, plus a read-only grid for
 * previewing data. The constructor wraps each tree in a catalog wrapper, and most wrapper events
 * are forwarded out through this control's own events. Trees are filled on the first InitTree call
 * and rebuilt after a login to a different server. A shared image list gives both trees their
 * icons. Owner-draw handlers update each node's image key as it is painted: a check mark for
 * imported reports, a delete mark for broken bookmarks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NLog;
using Talsarix.AutoUpdate;
using Talsarix.WebClient;
using ServActionType = Talsarix.WebClient.ServerAction;
using WordAddInBase.Tree;

namespace WordAddInBase.Resource
{
    public partial class ResourcePane : UserControl
    {
        #region Fields

        /// <summary>
        /// Logger for this class.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Delegates

        public delegate void selectReportEventHandler(object sender, AsyncTreeNode node);
        public event selectReportEventHandler selectReportEvent;

        public delegate void ClearDataEventHandler(object sender, AsyncTreeNode node);
        public event ClearDataEventHandler ClearDataEvent;


        public delegate void DeleteReportEventHandler(object sender, AsyncTreeNode node);
        public event DeleteReportEventHandler DeleteReportEvent;

        public delegate void refreshDataAndFormatEventHandler(object sender, List<AsyncTreeNode> nodes);
        public event refreshDataAndFormatEventHandler refreshDataAndFormatEvent;

        public delegate void refreshDataEventHandler(object sender, List<AsyncTreeNode> nodes);
        public event refreshDataEventHandler refreshDataEvent;

        public delegate void dragAndDropEventHandler(object sender, AsyncTreeNode node, WebConnect addInStatus);
        public event dragAndDropEventHandler dragAndDropEvent;

        public delegate void GetGridDataEventHandler(object sender, AsyncTreeNode node, DataGridView view);
        public event GetGridDataEventHandler GetGridDataEvent;

        /// <summary>
        /// Asked by the import tree's draw handler whether a node's bookmark still exists; the
        /// handler skips the check while this is unset.
        /// </summary>
        public delegate bool IsValidBookmarkEventHandler(string name);
        public IsValidBookmarkEventHandler IsValidBookmark;

        /// <summary>
        /// Called from the import tree's AfterLabelEdit with no null check, so it must be set
        /// before a label edit ends.
        /// </summary>
        public delegate void ImportResourceLabelAfterEditEvent(object sender, NodeLabelEditEventArgs args);
        public ImportResourceLabelAfterEditEvent ImportResourceLabelAfterEdit;

        #endregion

        #region Fields

        /// <summary>
        /// Image key used by SetImportImageKey for a calculation-rule node that has no rule
        /// attached.
        /// </summary>
        public const string InvalidImageKey = "Invalid";

        /// <summary>
        /// Connection passed to both trees on every rebuild; InitTree reads its server info, so it
        /// must be set before InitTree runs.
        /// </summary>
        public WebConnect addInStatus;
        /// <summary>
        /// Server the trees were last built for; a login to an equal server skips the rebuild.
        /// </summary>
        private ServerInfo _loginServ;
        /// <summary>
        /// Makes InitTreeInternal run its setup once per control.
        /// </summary>
        private Boolean _init;
        public SystemResourceTree systemCatalogTree;
        public ImportResourceTree importResourceCatalogTree;
        /// <summary>
        /// Set once the shared image cache has filled catalogImageList, so it is filled only once.
        /// </summary>
        private Boolean _initImage;
        #endregion

        #region Constructor

        public ResourcePane()
        {
            try
            {
                InitializeComponent();
                // Leaves the designer with bare controls and no trees or server subscription.
                if (DesignMode) return;
                BuildSystemResourceTree();
                BuildImportResourceTree();
                // The tab images rely on the "MAPAREA" and "Import" keys that initImage adds
                // later; until then IndexOfKey returns -1 and the tab shows no icon.
                systemResourceTabPage.ImageIndex = catalogImageList.Images.IndexOfKey("MAPAREA");
                importReportTabPage.ImageKey = "Import";
                DoubleBuffered = true;
                // The handler is global, so the subscription is removed on Disposed; otherwise the
                // handler would keep this disposed pane alive and keep getting login events.
                ActionBaseHandler.ThisActionHandler.ServerActionEvent += ThisActionHandler_ServerActionEvent;
                Disposed += delegate { ActionBaseHandler.ThisActionHandler.ServerActionEvent -= ThisActionHandler_ServerActionEvent; };
            }
            catch (Exception e)
            {
                // Any failure while building the pane is logged and shown to the user rather than
                // thrown, so the control can exist half-initialised.
                logger.Fatal(e);
                MessageBox.Show(Resources.ResourcePane_InitFailed, StringResource.SystemTip);
            }
        }

        #endregion

        #region Methods
        void ThisActionHandler_ServerActionEvent(object sender, ServerActionEventArgs e)
        {
            // The image cache is refreshed on every login, but the trees are rebuilt only when the
            // server differs from the last one (or none is known yet).
            if (e.Action == ServActionType.SERV_LOGIN)
            {
                InitImageCache();
                if (_loginServ == null || !_loginServ.Equals(e.ServInfo))
                {
                    rebuild();
                    _loginServ = e.ServInfo;
                }
            }
        }

        void InitImageCache()
        {
            // The login event may arrive off the UI thread; Invoke runs the work on the thread
            // that owns the control and waits for it to finish.
            if (InvokeRequired)
            {
                Invoke((MethodInvoker) (InitImageCacheInternal));
            }
            else
            {
                InitImageCacheInternal();
            }
        }

        void InitImageCacheInternal()
        {
            // Does nothing until the shared cache exists, so a call made before the cache is
            // created leaves _initImage false and a later call can still fill the list.
            if (!_initImage && ActionBaseHandler.ThisActionHandler.CatalogElementImageCache != null)
            {
                ActionBaseHandler.ThisActionHandler.CatalogElementImageCache.InitImageList(catalogImageList);
                _initImage = true;
                // The image list is assigned to both trees again once the cache has filled it.
                importResourceTree.ImageList = catalogImageList;
                systemResourceTree.ImageList = catalogImageList;
            }
        }

        /// <summary>
        /// 强制更新树的icon
        /// </summary>
        /// <param name="nodes"></param>
        public static void UpdateNodeImage(TreeNodeCollection nodes)
        {
            // Setting each key to null and then back makes the TreeView look the image up again,
            // for example after new images were added to the list. Recurses through the whole
            // subtree.
            foreach (TreeNode node in nodes)
            {
                if (!string.IsNullOrEmpty(node.ImageKey))
                {
                    var imageKey = node.ImageKey;
                    node.ImageKey = null;
                    node.ImageKey = imageKey;
                }
                if (!string.IsNullOrEmpty(node.SelectedImageKey))
                {
                    var imageKey = node.SelectedImageKey;
                    node.SelectedImageKey = null;
                    node.SelectedImageKey = imageKey;
                }
                if (node.Nodes.Count > 0)
                {
                    UpdateNodeImage(node.Nodes);
                }
            }
            
        }

        public void InitTree()
        {
            // Same UI-thread marshalling as InitImageCache.
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(InitTreeInternal));
            }
            else
            {
                InitTreeInternal();
            }
        }

        void InitTreeInternal()
        {
            // Only the first call does anything. It loads icons, records the current server so a
            // later login to the same server does not rebuild, and fills both trees.
            if (!_init)
            {
                initImage();
                _loginServ = addInStatus.getServerInfo();
                rebuild();
                _init = true;
            }
        }

        public AsyncTreeNode FindImportResNode(string resId)
        {
            // Searches only the top-level nodes of the import tree, not their children, and
            // returns null when no NodeId matches.
            var nodes = getImportResourceCatalogTree().getRootChildren();
            foreach (AsyncTreeNode node in nodes)
            {
                if (node.NodeId == resId)
                {
                    return node;
                }
            }

            return null;
        }

        void rebuild()
        {
            // Refreshes the image cache first so that nodes added by initTree find their icon
            // keys.
            InitImageCache();
            getSystemCatalogTree().initTree(addInStatus, null);
            getImportResourceCatalogTree().initTree(addInStatus, null);
        }

        /// <summary>
        /// get system Catalog Tree
        /// </summary>
        /// <returns></returns>
        public CatalogTree getSystemCatalogTree()
        {
            return systemCatalogTree;
        }

        /// <summary>
        /// get import Resource Catalog Tree
        /// </summary>
        /// <returns></returns>
        public ImportResourceTree getImportResourceCatalogTree()
        {
            return importResourceCatalogTree;
        }

        /// <summary>
        /// initialize image for tree node
        /// </summary>
        private void initImage()
        {
            // When the cache exists its images go into the list first, and the built-in icons
            // below are appended after them.
            if (ActionBaseHandler.ThisActionHandler.CatalogElementImageCache != null)
            {
                InitImageCache();
            }
            // 默认图标
            addCatalogImage(Resources.DEFAULT_TREENODE, CatalogElementType.DEFAULT_TYPE.ToString());

            //简单表
            addCatalogImage(Resources.SIMPLE_REPORT, CatalogElementType.SIMPLE_REPORT.ToString());

            //普通内置OLAP表
            addCatalogImage(Resources.BI3OLAP_REPORT, CatalogElementType.BI3_OLAP_REPORT.ToString());
            // "_CHECK" keys are the check-marked variants that SetNodeImageKey switches to for
            // reports already imported.
            addCatalogImage(Resources.BI3OLAP_REPORT_CHECK, CatalogElementType.BI3_OLAP_REPORT.ToString() + "_CHECK");

            //自由表
            addCatalogImage(Resources.FREE_REPORT, CatalogElementType.FREE_REPORT.ToString());

            //电子表格
            addCatalogImage(Resources.SPREADSHEET_REPORT, CatalogElementType.SPREADSHEET_REPORT.ToString());

            addCatalogImage(Resources.SIMPLE_REPORT_CHECK, CatalogElementType.SIMPLE_REPORT.ToString() + "_CHECK");
            //自由表
            addCatalogImage(Resources.FREE_REPORT_CHECK, CatalogElementType.FREE_REPORT.ToString() + "_CHECK");
            //电子表格
            addCatalogImage(Resources.SPREADSHEET_REPORT_CHECK, CatalogElementType.SPREADSHEET_REPORT.ToString() + "_CHECK");
            //资源目录，公共资源目录，以及个人目录 图标
            addCatalogImage(Resources.Resource, "MAPAREA");
            // The key "FREE_REPORT" is also given to the free-report icon above, so two images in
            // the list share this key.
            addCatalogImage(Resources.SelectRes, "FREE_REPORT");
            addCatalogImage(Resources.Import, "Import");
            addCatalogImage(Resources.Invalid, InvalidImageKey);
        }

        protected void addCatalogImage(Image image, string key)
        {
            // Adding the image first and then naming the last index ties the key to this image;
            // the list must not be changed between the two calls.
            catalogImageList.Images.Add(image);
            catalogImageList.Images.SetKeyName(catalogImageList.Images.Count - 1, key);
        }

        private void BuildSystemResourceTree()
        {
            // The wrapper's import and drag-drop events both lead to dragAndDropEvent. Only the
            // drag-drop path also increments the parent node's import count and repaints this
            // tree.
            systemCatalogTree = new SystemResourceTree(systemResourceTree);
            systemCatalogTree.importEvent += new SystemResourceTree.importEventHandler(doImportEvent);
            systemCatalogTree.dragAndDropEvent += new SystemResourceTree.dragAndDropEventHandler(doDragAndDropEventHandler);
            systemCatalogTree.editCalculatorRuleEvent += doEditCalculatorRule;
            // OwnerDrawText together with DrawDefault = true in the handler keeps the default
            // painting, while each paint gives the handler a chance to update the node's icon.
            systemResourceTree.DrawMode = TreeViewDrawMode.OwnerDrawText;
            systemResourceTree.DrawNode += systemResourceTree_DrawNode;
            systemCatalogTree.GetGridDataEvent += systemCatalogTree_GetGridDataEvent;
        }

        void systemCatalogTree_GetGridDataEvent(object sender, AsyncTreeNode node)
        {
            // Raised with no null check. The grid passed in is for the subscriber to fill, and the
            // text box shows the name of the node's parent, so the node must have a parent.
            GetGridDataEvent(sender, node, dataGridView1);
            textBoxResName.Text = node.Parent.Text;
        }

        /// <summary>
        /// 设置节点图片，如果在已导入列表，则额外添加一个对勾
        /// </summary>
        /// <param name="node"></param>
        /// <param name="check"></param>
        public void SetNodeImageKey(AsyncTreeNode node, bool check)
        {
            // Node types other than these six keep their current image. Example: a FREE_REPORT
            // node with check true gets the key "FREE_REPORT_CHECK" for both normal and selected
            // images.
            if (node.NodeType == CatalogElementType.SIMPLE_REPORT.ToString())
            {
                node.ImageKey = node.SelectedImageKey = "SIMPLE_REPORT" + (check ? "_CHECK" : "");
            }
            else if (node.NodeType == CatalogElementType.COLLECTION.ToString())
            {
                node.ImageKey = node.SelectedImageKey = "Dashboard" + (check ? "_CHECK" : "");
            }
            else if (node.NodeType == CatalogElementType.FREE_REPORT.ToString())
            {
                node.ImageKey = node.SelectedImageKey = "FREE_REPORT" + (check ? "_CHECK" : "");
            }
            else if (node.NodeType == CatalogElementType.SPREADSHEET_REPORT.ToString())
            {
                node.ImageKey = node.SelectedImageKey = "SPREADSHEET_REPORT" + (check ? "_CHECK" : "");
            }
            else if (node.NodeType == CatalogElementType.OLAP_REPORT.ToString())
            {
                node.ImageKey = node.SelectedImageKey = "OLAP_REPORT" + (check ? "_CHECK" : "");
            }
            else if (node.NodeType == CatalogElementType.BI3_OLAP_REPORT.ToString())
            {
                node.ImageKey = node.SelectedImageKey = "BI3_OLAP_REPORT" + (check ? "_CHECK" : "");
            }
        }

        void systemResourceTree_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Keeps check marks in line with the import tree each time a node is painted. Only
            // top-level import nodes are compared, by NodeId.
            e.DrawDefault = true;
            var node = e.Node as AsyncTreeNode;
            // A node marked as imported whose id is no longer among the import tree's top-level
            // nodes is switched back to its plain icon.
            if (node != null && node.ImageKey.IndexOf("_CHECK") >= 0)
            {
                foreach (TreeNode leftNode in importResourceTree.Nodes)
                {
                    var asyncNode = leftNode as AsyncTreeNode;
                    if (asyncNode != null && asyncNode.NodeId == node.NodeId)
                    {
                        return;
                    }
                }
                SetNodeImageKey(node, false);
            }
            else if (node != null)
            {
                // An unmarked node whose id is found among the import nodes gets its check-marked
                // icon.
                foreach (TreeNode leftNode in importResourceTree.Nodes)
                {
                    var asyncNode = leftNode as AsyncTreeNode;

                    if (asyncNode != null && asyncNode.NodeId == node.NodeId)
                    {
                        SetNodeImageKey(node, true);
                        break;
                    }
                }
            }
        }

        void doEditCalculatorRule(object sender, AsyncTreeNode node)
        {
            importResourceCatalogTree.updateCalculatorRule(node);
        }

        //导入资源目录
        private void BuildImportResourceTree()
        {
            // addInStatus is passed as it stands at construction, which is before any caller can
            // set it.
            importResourceCatalogTree = new ImportResourceTree(importResourceTree, addInStatus);
            importResourceCatalogTree.refreshDataEvent += new ImportResourceTree.refreshDataEventHandler(doRefreshDataEvent);
            importResourceCatalogTree.refreshDataAndFormatEvent += new ImportResourceTree.refreshDataAndFormatEventHandler(doRefreshDataAndFormatEvent);
            importResourceCatalogTree.deleteDataEvent += new ImportResourceTree.deleteDataEventHandler(doDeleteDataEvent);
            importResourceCatalogTree.deleteNodeEvent += new ImportResourceTree.deleteNodeEventHandler(doDeleteNodeEvent);
            importResourceCatalogTree.selectReportEvent += new ImportResourceTree.selectReportEventHandler(doSelectReportEvent);
            // OwnerDrawAll with DrawDefault = true keeps the default painting while the handler
            // updates bookmark-state icons.
            importResourceTree.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            importResourceTree.DrawNode += new DrawTreeNodeEventHandler(importResourceTree_DrawNode);
            importResourceTree.AfterLabelEdit += ImportResourceLabel_AfterEdit;
            // Back-reference from the wrapper to this pane.
            importResourceCatalogTree.ResPane = this;
        }

        private void ImportResourceLabel_AfterEdit(object sender, NodeLabelEditEventArgs args)
        {
            ImportResourceLabelAfterEdit(sender, args);
        }

        /// <summary>
        /// 设置节点图片，如果是计算规则，则添加一个删除标志
        /// </summary>
        /// <param name="node"></param>
        /// <param name="del"></param>
        public void SetImportImageKey(AsyncTreeNode node, bool del)
        {
            // A calculation-rule node without a rule always shows the Invalid icon, whatever del
            // is. Other nodes use their DisplayType as the key. Example: del true on a node whose
            // DisplayType prints as X gives "X_DEL".
            if (node.DisplayType == ReportDisplayType.CALCULATE_RULE && node.Rule == null)
            {
                // The key is written only when it differs, so repeated paints leave nodes that
                // already have the right key untouched.
                if (node.ImageKey != InvalidImageKey)
                {
                    node.ImageKey = node.SelectedImageKey = InvalidImageKey;
                }
            }
            else
            {
                var key = node.DisplayType + (del ? "_DEL" : "");
                if (key != node.ImageKey)
                {
                    node.ImageKey = node.SelectedImageKey = key;
                }
            }
        }

        void importResourceTree_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            e.DrawDefault = true;
            // Each node in this tree is cast to AsyncTreeNode, so a plain TreeNode added here
            // would throw during painting.
            var bookmarkName = ((AsyncTreeNode)e.Node).BookmarkName;
            if (!string.IsNullOrEmpty(bookmarkName) && IsValidBookmark != null)
            {
                // A bookmark that the callback rejects gives the node its "_DEL" icon; a valid
                // bookmark puts back the plain one.
                SetImportImageKey(((AsyncTreeNode)e.Node), !IsValidBookmark(bookmarkName));
            }
        }

        /// <summary>
        /// These forwarders raise the outer events with no null check, so each must have a
        /// subscriber before the wrapper fires it.
        /// </summary>
        private void doRefreshDataEvent(object sender, List<AsyncTreeNode> nodes)
        {
            refreshDataEvent(sender, nodes);
        }

        private void doRefreshDataAndFormatEvent(object sender, List<AsyncTreeNode> nodes)
        {
            refreshDataAndFormatEvent(sender, nodes);
        }

        private void doDeleteDataEvent(object sender, AsyncTreeNode node)
        {
            ClearDataEvent(sender, node);
        }

        private void doDeleteNodeEvent(object sender, AsyncTreeNode node)
        {
            DeleteReportEvent(sender, node);
        }

        private void doImportEvent(object sender, AsyncTreeNode node)
        {
            // The system tree's import path raises the same event as drag-drop, but leaves the
            // import count and repaint to doDragAndDropEventHandler.
            dragAndDropEvent(sender, node, addInStatus);
        }

        public void doSelectReportEvent(object sender, AsyncTreeNode node)
        {
            selectReportEvent(sender, node);
        }

        void doDragAndDropEventHandler(object sender, AsyncTreeNode node, WebConnect addInStatus)
        {
            ((AsyncTreeNode)node.Parent).addImportCount();
            this.OnDragAndDrop(sender, node, addInStatus);
            // Repainting runs systemResourceTree_DrawNode again, so the newly imported report
            // shows its check mark.
            systemResourceTree.Refresh();
        }

        public void OnDragAndDrop(object sender, AsyncTreeNode node, WebConnect addInStatus)
        {
            dragAndDropEvent(sender, node, addInStatus);
        }

        private void deleteData(AsyncTreeNode node)
        {
            this.ClearDataEvent(this, node);
        }

        public void removeReportNodeFromImportResourceTree(AsyncTreeNode node)
        {
            // Removes the node only from the import tree's top-level collection.
            importResourceTree.Nodes.Remove(node);
        }

        public TreeView getImportResourceTree()
        {
            return importResourceTree;
        }

        public int ImportReportCount
        {
            get
            {
                // Counts the direct children of each top-level node, not the top-level nodes
                // themselves or any deeper nodes. Example: two top-level nodes with 3 and 2
                // children give 5.
                var count = 0;
                foreach (TreeNode node in importResourceTree.Nodes)
                {
                    count += node.Nodes.Count;
                }
                return count;
            }

        }

        public void clearAllNodesFromImportResourceTree()
        {
            importResourceCatalogTree.clearAllNodes();
        }

        public void addTreeNodeToImportResourceTree(AsyncTreeNode node)
        {
            importResourceCatalogTree.addNodeToRoot(node);
        }

        public List<AsyncTreeNode> GetImportBookmarkNodes()
        {
            var bookmarkNodes = new List<AsyncTreeNode>();
            // Walks the whole import tree depth-first and collects, parent before child, every
            // node that has a bookmark name.
            Traverse(importResourceCatalogTree.getRootChildren(), bookmarkNodes);
            return bookmarkNodes;
        }

        /// <summary>
        /// 获得所有导入节点
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="bookmarks"></param>
        private void Traverse(List<AsyncTreeNode> nodes, List<AsyncTreeNode> bookmarks)
        {
            foreach (var node in nodes)
            {
                if (!string.IsNullOrEmpty(node.BookmarkName))
                {
                    bookmarks.Add(node);
                }
                if (node.Nodes.Count > 0)
                {
                    // node.Nodes is a TreeNodeCollection, so the recursion continues in the other
                    // overload.
                    Traverse(node.Nodes, bookmarks);
                }
            }
        }

        private void Traverse(TreeNodeCollection treeNodeCollection, List<AsyncTreeNode> bookmarks)
        {
            foreach (TreeNode node in treeNodeCollection)
            {
                // Child nodes are cast directly, so every node below the top level must be an
                // AsyncTreeNode.
                var asyncNode = (AsyncTreeNode)node;
                if (!string.IsNullOrEmpty(asyncNode.BookmarkName))
                {
                    bookmarks.Add(asyncNode);
                }
                if (asyncNode.Nodes.Count > 0)
                {
                    Traverse(asyncNode.Nodes, bookmarks);
                }
            }
        }

        //从模板打开的文档
        public void SyncImportNode(AsyncTreeNode node)
        {
            // Selects only while the import tab is showing; EnsureVisible expands the node's
            // parents and scrolls it into view first.
            if (tabControl1.SelectedTab == importReportTabPage)
            {
                node.EnsureVisible();
                importResourceTree.SelectedNode = node;
            }
        }

        #endregion
    }
}
