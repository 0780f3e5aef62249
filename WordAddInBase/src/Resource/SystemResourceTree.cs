/*
 * Shows the server's catalog of resources as a WinForms tree in a Word add-in and turns user
 * actions on its nodes into events for subscribers. initTree reads the account's licenses to
 * settle the type filter, then rebuilds the root nodes from the catalog service. Projects and
 * folders either come filled from a prebuilt cache or get a "temp" placeholder that initChildren
 * later replaces with the real children. Each leaf resource gets synthetic action children whose
 * DisplayType decides what happens next. Double-click, drag and the context menu send these nodes
 * to dragAndDropEvent, importEvent or GetGridDataEvent.
 */
using Newtonsoft.Json.Linq;
using Talsarix.WebClient;
using Talsarix.WebClient.Http;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WordAddInBase.Resource
{
    /// <summary>
    /// 系统资源目录树
    /// </summary>
    public class SystemResourceTree : WordAddInBase.Tree.CatalogTree
    {
        /// <summary>
        /// 拖动触发事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="node">拖动的节点</param>
        /// <param name="addinStatus">连接对象</param>
        public delegate void dragAndDropEventHandler(object sender, Tree.AsyncTreeNode node, WebConnect addinStatus);
        /// <summary>
        /// 拖动事件
        /// </summary>
        public event dragAndDropEventHandler dragAndDropEvent;

        /// <summary>
        /// Raised for a parameter node on double-click and for the IMPORT and IMPORTRULE menu
        /// commands; it receives the currently selected node.
        /// </summary>
        public delegate void importEventHandler(object sender, Tree.AsyncTreeNode node);
        public event importEventHandler importEvent;

        public delegate void editCalculatorRuleEventHandler(object sender, Tree.AsyncTreeNode node);
        public event editCalculatorRuleEventHandler editCalculatorRuleEvent;

        /// <summary>
        /// Raised for a pick-data node on double-click and for the GETGRIDDATA menu command.
        /// </summary>
        public delegate void GetGridDataEventHandler(object sender, WordAddInBase.Tree.AsyncTreeNode node);
        public event GetGridDataEventHandler GetGridDataEvent;

        /// <summary>
        /// Created on the first initTree call and reused by every later call.
        /// </summary>
        private UserManagerService userServ;
        /// <summary>
        /// Recreated on each initTree call and used by initChildren, so initTree has to run before
        /// any node is expanded.
        /// </summary>
        private CatalogService catalogService;
        private bool isDragging = false;
        /// <summary>
        /// Holds the catalog tree built from the action handler's element cache and trimmed by
        /// filterTypes; refresh looks nodes up in it by id.
        /// </summary>
        Talsarix.WebClient.Http.TreeNodeCache _cache = new TreeNodeCache();
        /// <summary>
        /// 初始化树
        /// </summary>
        /// <param name="treeView">树对象</param>
        public SystemResourceTree(TreeView treeView)
            : base(treeView)
        {
            // Sets the default element types the tree shows; initTree may append DashboardNetwork
            // to this list.
            base.filterTypes = new CatalogElementType[] { CatalogElementType.PROJECT, CatalogElementType.FOLDER, CatalogElementType.QUERY, CatalogElementType.DashboardChart, CatalogElementType.GRID, CatalogElementType.HYPERLINK, CatalogElementType.EXCELREPORT, CatalogElementType.WORDREPORT, CatalogElementType.DashboardMap, CatalogElementType.PARAMREPORT };
        }
        /// <summary>
        /// 初始化树
        /// </summary>
        /// <param name="status">连接状态实例</param>
        override public void initTree(WebConnect status, object[] args)
        {
            if (userServ==null)
            {
                userServ = new UserManagerService(status);
            }
            
                // Fetches the account info on every initTree call; only its "licenses" array is
                // read here.
                JToken obj = userServ.InvokeMethod<JObject>("getMyAccountInfo");
                string[] licenses = obj["licenses"].ToObject<string[]>() ;
                //增加看板的过滤
                foreach (var license in licenses)
                {
                    // An "EnterpriseInsight" license grows the filter by one slot. For example,
                    // the 10 default types become 11, with DashboardNetwork last. The break stops
                    // after the first match, so a duplicated license adds nothing more in this
                    // call.
                    if(license == "EnterpriseInsight"){
                        CatalogElementType[] tmpFilterTypes = new CatalogElementType[filterTypes.Length + 1];
                        System.Array.Copy(filterTypes, tmpFilterTypes, filterTypes.Length);
                        tmpFilterTypes[tmpFilterTypes.Length-1] = CatalogElementType.DashboardNetwork;
                        filterTypes = tmpFilterTypes;
                        break;
                    }
                }
            
            // The filter is final before this call, and before the cache below is built with it.
            base.initTree(status, args);

            // Clears the old roots so that a repeated initTree does not show each root twice.
            treeView.Nodes.Clear();
            catalogService = new CatalogService(addInStatus);

            // Repainting is suspended while many nodes are added. The finally block resumes it
            // even if a service call throws.
            treeView.BeginUpdate();
            try
            {
                var catalogElementCache = ActionBaseHandler.ThisActionHandler.CatalogElementCache;
                // The local tree is rebuilt only when the shared element cache has actually been
                // loaded; otherwise _cache keeps its previous content.
                if (catalogElementCache != null && catalogElementCache.Cached)
                    _cache.BuildAndRemoveEmpty(catalogElementCache, filterTypes);
                FillChild(catalogService.getRootElements(), treeView.Nodes);
            }
            finally
            {
                treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Copies a prebuilt subtree recursively. A node that has children is marked HasFetch, so
        /// initChildren leaves it alone. A node without children stays unfetched and gets no
        /// placeholder, because delay is false.
        /// </summary>
        private void FillChild(List<TreeData> list, TreeNodeCollection nodes)
        {
            foreach (var data in list)
            {
                var childnode = AddTreeNode(data.Node, nodes, false);
                if (data.Children != null && data.Children.Count > 0)
                {
                    childnode.HasFetch = true;
                    FillChild(data.Children, childnode.Nodes);
                }
            }
        }

        /// <summary>
        /// Adds only the elements that pass isTypeMatch. delay is true, so projects and folders get
        /// a placeholder and load their children on demand.
        /// </summary>
        private void FillChild(ICatalogElement[] elements, TreeNodeCollection nodes)
        {
            foreach (var data in elements)
            {
                if (isTypeMatch(data))
                    AddTreeNode(data, nodes, true);
            }
        }

        /// <summary>
        /// Builds one node showing the alias and copies id, type, name and alias from the element.
        /// A "temp" child is added only when delay is true and the node is a project or folder,
        /// which gives it an expand glyph before its children are known.
        /// </summary>
        private Tree.AsyncTreeNode AddTreeNode(ICatalogElement element, TreeNodeCollection nodes, bool delay)
        {
            Tree.AsyncTreeNode node = new Tree.AsyncTreeNode(element.alias);
            node.NodeId = element.id;
            node.NodeType = element.type;              // 节点类型
            node.NodeName = element.name;          // 节点名称
            node.NodeAlias = element.alias;
            // The image is picked by the type name, so the tree's image list needs keys equal to
            // the type strings. A key that is not found shows no image.
            node.ImageKey = node.SelectedImageKey = node.NodeType;
            //项目、文件夹需要动态加载其下子目录，增加加载动画占位
            if (node.NodeType == CatalogElementType.PROJECT.ToString() || node.IsType(CatalogElementType.FOLDER))
            {
                if (delay)
                {
                    node.Nodes.Add(new WordAddInBase.Tree.AsyncTreeNode("temp"));
                }
            }
            if (node != null) {
                nodes.Add(node);
            }
            return node;
        }

        /// <summary>
        /// 初始化鼠标右键菜单
        /// </summary>
        protected override void initTreeContextMenu()
        {
            // All four items are created once; resetTreeContextMenu decides which of them are
            // shown for a given node.
            contextMenuStrip.Items.Add(createMenuItem(Tree.TreeContextMenuCommand.REFRESH, Properties.Resources.SystemResourceTree_Refresh_Caption, Properties.Resources.SystemResourceTree_Refresh_Desc));
            contextMenuStrip.Items.Add(createMenuItem(Tree.TreeContextMenuCommand.PREVIEWREPORT, Properties.Resources.SystemResourceTree_Preview_Caption, Properties.Resources.SystemResourceTree_Preview_Desc));
            contextMenuStrip.Items.Add(createMenuItem(Tree.TreeContextMenuCommand.IMPORT, Properties.Resources.SystemResourceTree_Insert_Caption, Properties.Resources.SystemResourceTree_Insert_Desc));
            contextMenuStrip.Items.Add(createMenuItem(Tree.TreeContextMenuCommand.IMPORTRULE, Properties.Resources.SystemResourceTree_RefCell_Caption, Properties.Resources.SystemResourceTree_RefCell_Desc));
            
        }

        /// <summary>
        /// Turns an element's type string into an image-list index through the base class.
        /// </summary>
        private int getImageIndex(ICatalogElement node)
        {
            return base.getImageIndex(node.type);
        }

        /// <summary>
        /// 鼠标抬起时结束拖动
        /// </summary>
        /// <param name="sender">触发项</param>
        /// <param name="e">鼠标状态值</param>
        protected override void doOnMouseUp(object sender, MouseEventArgs e)
        {
            // A mouse-up that is not part of a drag returns at once; otherwise it only clears the
            // flag.
            if (!(isDragging))
            {
                return;
            }
            isDragging = false;
        }
        /// <summary>
        /// 双击添加东西
        /// </summary>
        /// <param name="sender">被双击对象</param>
        /// <param name="e">鼠标状态信息</param>
        protected override void doOnNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Every node in this tree is expected to be an AsyncTreeNode, because the cast throws
            // otherwise.
            Tree.AsyncTreeNode node = ((Tree.AsyncTreeNode)(e.Node));
            // DisplayType values below PARAM are inserted straight away through the drag handler;
            // higher ones (parameter, pick-data) go to their own events, and any other high value
            // does nothing.
            if (node.DisplayType < WordAddInBase.Tree.ReportDisplayType.PARAM)
            {
                dragAndDropEvent(this, node, addInStatus);
            }
            else
            {
                switch (node.DisplayType)
                {
                    case WordAddInBase.Tree.ReportDisplayType.PARAM:
                        // Passes the selected node rather than e.Node; doOnMouseDown selects the
                        // node under a left press, so the two normally match.
                        importEvent(this, (Tree.AsyncTreeNode)(treeView.SelectedNode));
                        break;
                    case WordAddInBase.Tree.ReportDisplayType.PICKDATA:
                        GetGridDataEvent(this, node);
                        break;
                }
            }
        }

        /// <summary>
        /// Loads a node's children on demand. Nodes already fetched return at once. Otherwise the
        /// placeholder is dropped and children are fetched by NodeId. They are filtered by license
        /// and type, and each leaf gets its synthetic action children. The node is marked fetched
        /// only after the loop.
        /// </summary>
        protected override void initChildren(WordAddInBase.Tree.AsyncTreeNode node)
        {
            if (node.HasFetch)
                return;
            // Removes the "temp" placeholder, and any other existing children, before the real
            // children are added.
            node.Nodes.Clear();
            ICatalogElement[] elements = catalogService.getChildElements(node.NodeId);

            if (elements == null)
            {
                // The node stays unfetched and empty, so a later call asks the service again.
                return;
            }
            foreach (var element in elements)
            {
                // These license checks compare the raw type strings and skip the element before
                // isTypeMatch is even consulted.
                if (element.type == "DashboardMap" && !ActionBaseHandler.ThisActionHandler.HasMapLicense) continue;
                if (element.type == "Dashboard" && !ActionBaseHandler.ThisActionHandler.HasChartLicense) continue;
                if (element.type == "OLAP_REPORT" && !ActionBaseHandler.ThisActionHandler.HasAnalysisLicense) continue;
                if (isTypeMatch(element))
                {
                    // Unlike AddTreeNode, this path sets the image by index rather than by
                    // ImageKey.
                    int imageIndex = getImageIndex(element);
                    Tree.AsyncTreeNode childnode = new Tree.AsyncTreeNode(element.alias, imageIndex, imageIndex);
                    childnode.NodeId = element.id;
                    childnode.NodeType = element.type;              // 节点类型
                    childnode.NodeName = element.name;          // 节点名称
                    childnode.NodeAlias = element.alias;
                    //项目、文件夹需要动态加载其下子目录，增加加载动画占位
                    if (childnode.NodeType == CatalogElementType.PROJECT.ToString() || childnode.NodeType == CatalogElementType.FOLDER.ToString())
                    {
                        // Gives the project or folder an expand glyph; its real children load when
                        // initChildren runs for it.
                        childnode.Nodes.Add(new WordAddInBase.Tree.AsyncTreeNode("temp"));
                    }
                    else
                    {
                        // Leaves are marked fetched at once, so initChildren never calls the
                        // service for them and keeps the action children added below.
                        childnode.HasFetch = true;
                        // 处理定制项
                        if (childnode.NodeType == CatalogElementType.QUERY.ToString() || childnode.NodeType == CatalogElementType.HYPERLINK.ToString() ||
                            childnode.IsType(CatalogElementType.DashboardChart) || childnode.IsType(CatalogElementType.DashboardMap)
                            || childnode.IsType(CatalogElementType.PARAMREPORT) || childnode.IsType(CatalogElementType.DashboardNetwork))
                        {
                            // A map gets only the parameter item and the image item. The other
                            // types here also get table, cell-rule, pick-data and chart items. For
                            // example, a QUERY ends up with 6 children and a DashboardMap with 2.
                            bool isMap = false;
                            if(childnode.IsType(CatalogElementType.DashboardMap))
                            {
                                isMap = true;
                            }


                            CreateNormalChild(childnode, isMap);


                            if (!isMap)
                            {
                                // 图表
                                Tree.AsyncTreeNode chartItem = new Tree.AsyncTreeNode(Properties.Resources.SystemResourceTree_Chart);
                                // The chart item shares the id "grid" with the table items; only
                                // DisplayType tells them apart.
                                chartItem.NodeId = "grid";
                                chartItem.NodeAlias = Properties.Resources.SystemResourceTree_Chart;
                                chartItem.NodeType = childnode.NodeType;
                                chartItem.DisplayType = WordAddInBase.Tree.ReportDisplayType.EXCEL_CHART;
                                chartItem.ImageKey = chartItem.SelectedImageKey = chartItem.DisplayType.ToString();
                                childnode.Nodes.Add(chartItem);
                            }

                            // 插入图片
                            Tree.AsyncTreeNode imageItem = new Tree.AsyncTreeNode(Properties.Resources.SystemResourceTree_ImportPic);
                            // NodeName stores the id of the folder being expanded, not the
                            // resource's own id, while NodeId is the constant "Dashboard".
                            imageItem.NodeName = node.NodeId;
                            imageItem.NodeId = "Dashboard";
                            imageItem.NodeAlias = Properties.Resources.SystemResourceTree_ImportPic;
                            imageItem.NodeType = childnode.NodeType;
                            imageItem.DisplayType = WordAddInBase.Tree.ReportDisplayType.IMAGE;
                            imageItem.ImageKey = imageItem.SelectedImageKey = imageItem.DisplayType.ToString();
                            childnode.Nodes.Add(imageItem);
                        }
                        else if(childnode.NodeType == CatalogElementType.GRID.ToString()
                            || childnode.NodeType == CatalogElementType.EXCELREPORT.ToString() || childnode.NodeType == CatalogElementType.WORDREPORT.ToString())
                        {
                            // GRID, EXCELREPORT and WORDREPORT get parameter, table, cell-rule,
                            // pick-data and image items, which makes 5 children and no chart. Leaf
                            // types in neither branch get no children.
                            CreateNormalChild(childnode, false);

                            // 插入图片
                            Tree.AsyncTreeNode imageItem = new Tree.AsyncTreeNode(Properties.Resources.SystemResourceTree_ImportPic);
                            imageItem.NodeName = node.NodeId;
                            imageItem.NodeId = "Dashboard";
                            imageItem.NodeAlias = Properties.Resources.SystemResourceTree_ImportPic;
                            imageItem.NodeType = childnode.NodeType;
                            imageItem.DisplayType = WordAddInBase.Tree.ReportDisplayType.IMAGE;
                            imageItem.ImageKey = imageItem.SelectedImageKey = imageItem.DisplayType.ToString();
                            childnode.Nodes.Add(imageItem);
                        }
                    
                    }
                    if (childnode != null)
                    {
                        node.Nodes.Add(childnode);
                    }
                }
            }
            // Set only when the service returned a list, even if every element in it was filtered
            // out.
            node.HasFetch = true;
        }

        /// <summary>
        /// Adds the parameter item in every case. Unless isMap is true, it also adds table,
        /// cell-rule and pick-data items. Each item copies the parent's NodeType, and its image key
        /// is the name of its DisplayType.
        /// </summary>
        private void CreateNormalChild(Tree.AsyncTreeNode addedNode, bool isMap)
        {
            // 插入参数
            Tree.AsyncTreeNode paramItem = new Tree.AsyncTreeNode(Properties.Resources.SystemResourceTree_ImportParam);
            paramItem.NodeId = "param";
            paramItem.NodeAlias = Properties.Resources.SystemResourceTree_ImportParam;
            paramItem.NodeType = addedNode.NodeType;
            paramItem.DisplayType = WordAddInBase.Tree.ReportDisplayType.PARAM;
            paramItem.ImageKey = paramItem.SelectedImageKey = paramItem.DisplayType.ToString();
            addedNode.Nodes.Add(paramItem);

            if (!isMap)
            {
                // 插入表格
                Tree.AsyncTreeNode gridItem = new Tree.AsyncTreeNode(Properties.Resources.SystemResourceTree_ImportTable);
                gridItem.NodeId = "grid";
                gridItem.NodeAlias = Properties.Resources.SystemResourceTree_ImportTable;
                gridItem.NodeType = addedNode.NodeType;
                gridItem.DisplayType = WordAddInBase.Tree.ReportDisplayType.GRID;
                gridItem.ImageKey = gridItem.SelectedImageKey = gridItem.DisplayType.ToString();
                addedNode.Nodes.Add(gridItem);

                // 单元格取数
                Tree.AsyncTreeNode cellItem = new Tree.AsyncTreeNode(Properties.Resources.SystemResourceTree_ImportCell);
                cellItem.NodeId = "grid";
                cellItem.NodeAlias = Properties.Resources.SystemResourceTree_ImportCell;
                cellItem.NodeType = addedNode.NodeType;
                cellItem.DisplayType = WordAddInBase.Tree.ReportDisplayType.CALCULATE_RULE;
                cellItem.ImageKey = cellItem.SelectedImageKey = cellItem.DisplayType.ToString();
                addedNode.Nodes.Add(cellItem);

                // 取数键
                cellItem = new Tree.AsyncTreeNode(Properties.Resources.SystemResourceTree_PickCell);
                cellItem.NodeId = "grid";
                cellItem.NodeAlias = Properties.Resources.SystemResourceTree_PickCell;
                cellItem.NodeType = addedNode.NodeType;
                cellItem.DisplayType = WordAddInBase.Tree.ReportDisplayType.PICKDATA;
                cellItem.ImageKey = cellItem.SelectedImageKey = cellItem.DisplayType.ToString();
                addedNode.Nodes.Add(cellItem);
            }
        }

        /// <summary>
        /// Shows menu items according to the node's DisplayType. NodeType must be a
        /// CatalogElementType name, since Enum.Parse throws ArgumentException for any other string.
        /// Action children copy the parent's type, so they parse as well.
        /// </summary>
        protected override void resetTreeContextMenu(TreeNode node)
        {
            var asyncNode = (WordAddInBase.Tree.AsyncTreeNode)node;
            CatalogElementType type = (CatalogElementType)Enum.Parse(typeof(CatalogElementType), asyncNode.NodeType);
            switch (asyncNode.DisplayType)
            {
                        case WordAddInBase.Tree.ReportDisplayType.GRID:
                            setContextMenuItemVisible(Tree.TreeContextMenuCommand.IMPORT, true);
                            break;
                        case WordAddInBase.Tree.ReportDisplayType.EXCEL_CHART:
                            setContextMenuItemVisible(Tree.TreeContextMenuCommand.IMPORT, true);
                            break;
                        case WordAddInBase.Tree.ReportDisplayType.CALCULATE_RULE:
                            setContextMenuItemVisible(Tree.TreeContextMenuCommand.IMPORTRULE, true);
                            break;
                        case WordAddInBase.Tree.ReportDisplayType.PARAM:
                            setContextMenuItemVisible(Tree.TreeContextMenuCommand.IMPORTRULE, true);
                            break;
                        case WordAddInBase.Tree.ReportDisplayType.IMAGE:
                            setContextMenuItemVisible(Tree.TreeContextMenuCommand.IMPORT, true);
                            break;
                        // Catalog nodes with the FOLDER display type get Refresh when they are
                        // projects or folders, and Preview for any other resource type.
                        case WordAddInBase.Tree.ReportDisplayType.FOLDER:
                            switch (type)
                            {
                                case CatalogElementType.PROJECT:
                                case CatalogElementType.FOLDER:
                                    setContextMenuItemVisible(Tree.TreeContextMenuCommand.REFRESH, true);
                                    break;
                                default:
                                    setContextMenuItemVisible(Tree.TreeContextMenuCommand.PREVIEWREPORT, true);
                                    break;
                            }
                            break;
                        case WordAddInBase.Tree.ReportDisplayType.EXCEL_FILE:
                        case WordAddInBase.Tree.ReportDisplayType.TYPECOUNT:
                            break;
            }
        }

        protected override void doOnItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            base.doOnItemClicked(sender, e);
            // Each item's Name holds the command's enum name, so the commands are matched by
            // comparing against ToString of the enum value.
            string cmd = e.ClickedItem.Name;
            contextMenuStrip.Close();
            if (cmd == Tree.TreeContextMenuCommand.PREVIEWREPORT.ToString())
            {
                ReviewReport(((Tree.AsyncTreeNode)(treeView.SelectedNode)).NodeId);
            }
            else if (cmd == Tree.TreeContextMenuCommand.REFRESH.ToString())
            {
                treeView.BeginUpdate();
                try
                {
                    var node = (Tree.AsyncTreeNode)(treeView.SelectedNode);
                    CatalogElementCache cache = ActionBaseHandler.ThisActionHandler.CatalogElementCache;
                    // With a loaded shared cache, the refresh reloads it from the server, rebuilds
                    // _cache and refills the node from its cached subtree. Without one, it clears
                    // HasFetch and asks the service again.
                    if (cache != null && cache.Cached)
                    {
                        cache.Cache(addInStatus);
                        _cache.BuildAndRemoveEmpty(cache, filterTypes); 
                        node.Nodes.Clear();
                        // If the node's id is no longer in the rebuilt tree, Find returns null and
                        // the node is left empty.
                        var treeData = _cache.Find(node.NodeId);
                        if (treeData != null)
                            FillChild(treeData.Children, node.Nodes);
                        
                    }
                    else
                    {
                        // Needed because initChildren returns immediately for a node that is
                        // already fetched.
                        node.HasFetch = false;
                        initChildren(node);
                    }
                }
                finally
                {
                    treeView.EndUpdate();
                }
            }
            else if (cmd == Tree.TreeContextMenuCommand.GETGRIDDATA.ToString()) //取数键
            {
                Tree.AsyncTreeNode dataNode = (Tree.AsyncTreeNode)treeView.SelectedNode;
                GetGridDataEvent(this, dataNode);
            }
            else
            {
                // Any other item is parsed back into its command; Enum.Parse throws if the name is
                // not a TreeContextMenuCommand.
                Tree.TreeContextMenuCommand command = (Tree.TreeContextMenuCommand)Enum.Parse(typeof(Tree.TreeContextMenuCommand), e.ClickedItem.Name);
                Tree.AsyncTreeNode selectedNode = (Tree.AsyncTreeNode)treeView.SelectedNode;
                switch (command)
                {
                    case Tree.TreeContextMenuCommand.EDIT:
                    case Tree.TreeContextMenuCommand.CREATECALCULATORRULE:
                        break;
                    case Tree.TreeContextMenuCommand.PREVIEWREPORT:
                        {
                            ReviewReport(selectedNode.NodeId);
                            break;
                        }
                    case Tree.TreeContextMenuCommand.DISPLAYASGRID:
                        {
                            treeView.BeginUpdate();
                            treeView.EndUpdate();
                            break;
                        }
                    case Tree.TreeContextMenuCommand.DISPLAYASCHART:
                        {
                            treeView.BeginUpdate();
                            treeView.EndUpdate();
                            break;
                        }case Tree.TreeContextMenuCommand.IMPORT:
                    case Tree.TreeContextMenuCommand.IMPORTRULE:
                        {
                            // The selected node is an action child here, so its parent is the
                            // resource node whose import counter goes up after the event.
                            importEvent(this, (Tree.AsyncTreeNode)(treeView.SelectedNode));
                            ((Tree.AsyncTreeNode)(treeView.SelectedNode.Parent)).addImportCount();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// 当鼠标按下时选中该条目
        /// </summary>
        /// <param name="sender">传过来的listener方法</param>
        /// <param name="e">鼠标事件的触发状态值</param>
        protected override void doOnMouseDown(object sender, MouseEventArgs e)
        {
            // Closes any open menu on every press. A left press selects the node under the cursor,
            // or clears the selection when it lands on empty space, because GetNodeAt then returns
            // null.
            contextMenuStrip.Close();
            if (e.Button == MouseButtons.Left)
            {
                TreeView treeView = ((TreeView)(sender));
                TreeNode node = treeView.GetNodeAt(e.X, e.Y);
                treeView.SelectedNode = node;
            }
        }
        /// <summary>
        /// 移动鼠标触发的动作
        /// </summary>
        /// <param name="sender">传过来的listener方法</param>
        /// <param name="e">鼠标事件的触发状态值</param>
        protected override void doOnMouseMove(object sender, MouseEventArgs e)
        {
            // The drag starts from the selected node, which doOnMouseDown set when the left button
            // went down.
            Tree.AsyncTreeNode node = ((Tree.AsyncTreeNode)(treeView.SelectedNode));
            if (node != null && e.Button == MouseButtons.Left)
            {
                //    ***    拖动添加数据    ***
                if (node.DisplayType >= WordAddInBase.Tree.ReportDisplayType.PARAM)
                {
                    // Parameter, pick-data and any higher items are never dragged; they act only
                    // through double-click or the menu.
                    return;
                }
                // DoDragDrop blocks until the drop ends, so the drag handler runs only after the
                // user releases the mouse, and only when the drop was taken.
                if (treeView.DoDragDrop(@"", DragDropEffects.Copy) != DragDropEffects.None)
                    dragAndDropEvent(this, node, addInStatus);
            }
        }
    }
}
