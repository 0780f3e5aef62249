/*
 * Keeps a tree pane of the resources imported into the current Word document, built on
 * CatalogTree. initTree rebuilds the nodes from an XML string stored as a long property of the
 * current document, then relabels each top-level node from the catalog service. Context menu
 * commands, Delete and F2 keys, clicks and drags are turned into events or ResPane calls, and the
 * subscribers do the document work. Label editing is switched on only by RENAME or F2, and is
 * switched off again once a non-empty name is accepted. resetTreeContextMenu picks which menu
 * items show for each node's DisplayType.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

using Talsarix.WebClient;
using Talsarix.WebClient.Http;
using WordAddInBase.Tree;

namespace WordAddInBase.Resource
{
    public class ImportResourceTree : CatalogTree
    {
        public delegate void selectReportEventHandler(object sender, AsyncTreeNode node);
        public event selectReportEventHandler selectReportEvent;

        public delegate void refreshDataAndFormatEventHandler(object sender, List<AsyncTreeNode> nodes);
        public event refreshDataAndFormatEventHandler refreshDataAndFormatEvent;

        public delegate void refreshDataEventHandler(object sender, List<AsyncTreeNode> nodes);
        public event refreshDataEventHandler refreshDataEvent;

        public delegate void deleteDataEventHandler(object sender, AsyncTreeNode node);
        public event deleteDataEventHandler deleteDataEvent;

        public delegate void deleteNodeEventHandler(object sender, AsyncTreeNode node);
        public event deleteNodeEventHandler deleteNodeEvent;

        public delegate void editCalculatorRuleEventHandler(object sender, AsyncTreeNode node);
        public event editCalculatorRuleEventHandler editCalculatorRuleEvent;

        public event EventHandler<AsyncTreeNodeEventArgs> ConvertToStaticEvent;

        public ResourcePane ResPane { get; set; }

        /// <summary>
        /// Hooks the after-label-edit and key-up handlers so that renames and the Delete and F2
        /// keys are routed through this class.
        /// </summary>
        public ImportResourceTree(System.Windows.Forms.TreeView treeView, WebConnect status) : base(treeView)
        {
            this.treeView.AfterLabelEdit += new NodeLabelEditEventHandler(treeView_AfterLabelEdit);

            treeView.KeyUp += new KeyEventHandler(treeView_KeyUp);
        }

        private void treeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // WinForms passes a null Label when the user cancels the edit or leaves the text
            // unchanged, so there is nothing to validate.
            if (e.Label == null)
                return;

            String tempText = e.Label.Trim();
            // A name of only spaces, such as "   ", trims to length 0. The edit is cancelled, a
            // message is shown, and editing restarts on the same node so the user must enter a
            // real name.
            if (tempText.Length == 0)
            {
                e.CancelEdit = true;
                MessageBox.Show(Resources.TreeNodeLabel_CannnotBeNull, StringResource.SystemTip);
                e.Node.BeginEdit();
            }
            else
            {
                e.Node.EndEdit(false);
                // Turning LabelEdit off stops a plain click on a label from starting an edit.
                // RENAME and F2 turn it back on before calling BeginEdit.
                this.treeView.LabelEdit = false;
            }
        }

        private void treeView_KeyUp(object sender, KeyEventArgs e)
        {
            // SelectedNode may be null here, so both keys check the node. The Delete key raises
            // deleteNodeEvent without a check on the handler.
            AsyncTreeNode node = (AsyncTreeNode)treeView.SelectedNode;
            if (e.KeyCode == Keys.Delete && node != null)
            {
                deleteNodeEvent(this, node);
            }
            else if (e.KeyCode == Keys.F2 && node != null)
            {
                // Same steps as the RENAME menu command: LabelEdit must be true before BeginEdit
                // can open the label editor.
                treeView.LabelEdit = true;
                node.BeginEdit();
            }
        }

        /// <summary>
        /// The base initialisation runs first. If there is no current document, or it has no
        /// "ImportResourceTree" property, the method returns without clearing the tree.
        /// </summary>
        public override void initTree(WebConnect status, Object[] args)
        {
            base.initTree(status, args);

            XmlDocument doc = new XmlDocument();
            string docStr = ActionBaseHandler.ThisActionHandler.CurrentDoc == null ? null : ActionBaseHandler.ThisActionHandler.CurrentDoc.getLongProperty("ImportResourceTree");
            if (docStr == null)
            {
                return;
            }
            
            // LoadXml parses the stored text, and the children of the root element become the
            // top-level tree nodes through xmlNode2TreeNode.
            doc.LoadXml(docStr);
            XmlNodeList nodes = doc.DocumentElement.ChildNodes;
            if (nodes == null)
                return;

            // Repopulation is wrapped in BeginUpdate/EndUpdate so the pane repaints once. If
            // xmlNode2TreeNode or a catalog lookup throws, EndUpdate still runs, so the control
            // does not stay frozen.
            treeView.BeginUpdate();
            try
            {
                treeView.Nodes.Clear();
                this.xmlNode2TreeNode(nodes, treeView.Nodes, true);

                // 设置显示名称
                CatalogService catalogService = new CatalogService(status);
                // Only top-level nodes are looked up in the catalog, and child nodes keep the text
                // set by xmlNode2TreeNode. Example: name "Sales" with an empty alias shows
                // "Sales", and alias "Q1" shows "Q1". If the element is not found, a fixed marker
                // is appended to the stored text instead.
                foreach (AsyncTreeNode n in treeView.Nodes)
                {
                    ICatalogElement e = catalogService.getCatalogElementById(n.NodeId);
                    if (e == null)
                        n.Text += "(已删除)";
                    else
                    {
                        n.Text = string.IsNullOrEmpty(e.alias) ? e.name : e.alias;
                    }
                }
            }
            finally
            {
                treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Names given to the menu separators so setContextMenuItemVisible can show them by key,
        /// the same way it shows commands.
        /// </summary>
        private static String REFRESH_SEPARATOR = "REFRESHSEPARATOR";
        private static String PARAM_SEPARATOR = "PARAM_SEPARATOR";
        private static String CONVERT_TO_STATIC_SEPARATOR = "CONVERT_TO_STATIC_SEPARATOR";

        /// <summary>
        /// Builds the menu items once. Each item's Name is the command name, which doOnItemClicked
        /// parses back into a TreeContextMenuCommand.
        /// </summary>
        protected override void initTreeContextMenu()
        {
            contextMenuStrip.Items.Add(createMenuItem(TreeContextMenuCommand.RENAME, Resources.ImportResourceTree_ModifyName_Caption, Resources.ImportResourceTree_ModifyName_Desc));
            contextMenuStrip.Items.Add(createMenuItem(TreeContextMenuCommand.EDIT, Resources.ImportResourceTree_Edit_Caption, Resources.ImportResourceTree_Edit_Desc));

            contextMenuStrip.Items.Add(createMenuItem(TreeContextMenuCommand.REFRESHDATA, Resources.ImportResourceTree_Refresh_Caption, Resources.ImportResourceTree_Refresh_Desc));
            contextMenuStrip.Items.Add(createMenuItem(TreeContextMenuCommand.REFRESHDATAANDSTYLE, Resources.ImportResourceTree_RefreshDataAndStyle_Caption, Resources.ImportResourceTree_RefreshDataAndStyle_Desc));
            contextMenuStrip.Items.Add(createMenuSeparator(REFRESH_SEPARATOR));

            contextMenuStrip.Items.Add(createMenuItem(TreeContextMenuCommand.CONVERTTOSTATIC, Resources.ImportResourceTree_Static_Caption, Resources.ImportResourceTree_Static_Desc));
            contextMenuStrip.Items.Add(createMenuSeparator(CONVERT_TO_STATIC_SEPARATOR));

            contextMenuStrip.Items.Add(createMenuItem(TreeContextMenuCommand.DELETEDATA, Resources.ImportResourceTree_DeleteData_Caption, Resources.ImportResourceTree_DeleteData_Desc));
            contextMenuStrip.Items.Add(createMenuItem(TreeContextMenuCommand.DELETEREPORT, Resources.ImportResourceTree_DeleteReport_Caption, Resources.ImportResourceTree_DeleteReport_Desc));

            contextMenuStrip.Items.Add(createMenuItem(TreeContextMenuCommand.DELETENODE, Resources.ImportResourceTree_Delete_Caption, Resources.ImportResourceTree_Delete_Desc));
        }

        /// <summary>
        /// Only makes items visible and hides none here. Folders get the refresh commands and the
        /// separators, while other nodes get convert and delete, plus EDIT for calculation rules
        /// and parameters. Enum.Parse throws ArgumentException if NodeType is not a
        /// CatalogElementType member name.
        /// </summary>
        protected override void resetTreeContextMenu(TreeNode treeNode)
        {
            AsyncTreeNode node = (AsyncTreeNode)treeNode;
            CatalogElementType type = (CatalogElementType)Enum.Parse(typeof(CatalogElementType), node.NodeType);

            setContextMenuItemVisible(TreeContextMenuCommand.RENAME, true);

            ReportDisplayType menuType = node.DisplayType;
            if (menuType == ReportDisplayType.FOLDER)
            {
                setContextMenuItemVisible(TreeContextMenuCommand.REFRESHDATA, true);
                setContextMenuItemVisible(TreeContextMenuCommand.REFRESHDATAANDSTYLE, true);
                setContextMenuItemVisible(TreeContextMenuCommand.PARAMSETTING, true);
                setContextMenuItemVisible(TreeContextMenuCommand.CONVERTTOSTATIC, true);
                setContextMenuItemVisible(TreeContextMenuCommand.DELETEDATA, true);
                setContextMenuItemVisible(TreeContextMenuCommand.DELETEREPORT, true);

                setContextMenuItemVisible(REFRESH_SEPARATOR, true);
                setContextMenuItemVisible(PARAM_SEPARATOR, true);
                setContextMenuItemVisible(CONVERT_TO_STATIC_SEPARATOR, true);
            }
            else
            {
                setContextMenuItemVisible(TreeContextMenuCommand.CONVERTTOSTATIC, true);
                setContextMenuItemVisible(TreeContextMenuCommand.DELETEDATA, true);
                setContextMenuItemVisible(TreeContextMenuCommand.DELETEREPORT, true);

                if (node.DisplayType == ReportDisplayType.CALCULATE_RULE || node.DisplayType == ReportDisplayType.PARAM)
                    setContextMenuItemVisible(TreeContextMenuCommand.EDIT, true);
            }
        }

        /// <summary>
        /// IndexOfKey returns -1 for an unknown key, and then nothing changes. An item found under
        /// the key must be a ToolStripMenuItem, or the cast throws.
        /// </summary>
        protected void SetDropDownMenuItemChecked(ToolStripItemCollection items, string key, bool check)
        {
            int index = items.IndexOfKey(key);
            if (index >= 0) ((ToolStripMenuItem)items[index]).Checked = check;
        }

        protected override void doOnMouseDown(object sender, MouseEventArgs e)
        {
            // Any open context menu is closed first. A left press selects the node under the
            // pointer, and GetNodeAt returns null over empty space, which clears the selection.
            contextMenuStrip.Close();
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                TreeView treeView = (TreeView)sender;
                TreeNode node = treeView.GetNodeAt(e.X, e.Y);
                treeView.SelectedNode = node;
            }
        }

        protected override void doOnMouseMove(object sender, MouseEventArgs e)
        {
            AsyncTreeNode item = (AsyncTreeNode)treeView.SelectedNode;
            // DisplayType is compared by its enum order, so PARAM and every member after it can't
            // be dragged.
            if (item == null || item.DisplayType >= ReportDisplayType.PARAM)
                return;

            // 拖动
            if (e.Button == MouseButtons.Left && ResPane.IsValidBookmark != null && !ResPane.IsValidBookmark(item.BookmarkName))
            {
                if (treeView.DoDragDrop("", DragDropEffects.Copy) != DragDropEffects.None)
                    ResPane.OnDragAndDrop(this, item, addInStatus);
            }
        }

        protected override void doOnItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The base handler runs first. Each command then acts on the selected node, which
            // doOnMouseDown sets under the pointer.
            base.doOnItemClicked(sender, e);

            TreeContextMenuCommand command = (TreeContextMenuCommand)Enum.Parse(typeof(TreeContextMenuCommand), e.ClickedItem.Name);
            AsyncTreeNode item = (AsyncTreeNode)treeView.SelectedNode;
            switch (command)
            {
                case TreeContextMenuCommand.RENAME:
                    treeView.LabelEdit = true;
                    item.BeginEdit();
                    break;
                // The refresh handlers take lists, so the single selected node is wrapped in a
                // one-item list.
                case TreeContextMenuCommand.REFRESHDATA:
                    List<AsyncTreeNode> dataNodes = new List<AsyncTreeNode>();
                    dataNodes.Add(item);
                    refreshDataEvent(this, dataNodes);
                    break;
                case TreeContextMenuCommand.REFRESHDATAANDSTYLE:
                    List<AsyncTreeNode> dataAndStyleNodes = new List<AsyncTreeNode>();
                    dataAndStyleNodes.Add(item);
                    refreshDataAndFormatEvent(this, dataAndStyleNodes);
                    break;
                case TreeContextMenuCommand.CONVERTTOSTATIC:
                    this.convertToStatic(item);
                    break;

                case TreeContextMenuCommand.DELETEDATA:
                    deleteDataEvent(this, item);
                    break;

                // DELETEREPORT and DELETENODE both raise deleteNodeEvent with the selected node.
                case TreeContextMenuCommand.DELETEREPORT:
                    deleteNodeEvent(this, item);
                    break;

                // The two parameter commands only change how the node is refreshed later, and they
                // raise no event.
                case TreeContextMenuCommand.USEDEFAULTPARAM:
                    item.RefreshType = RefreshType.DEFAULT_VALUE;
                    break;

                case TreeContextMenuCommand.USEPARAMPANEL:
                    item.RefreshType = RefreshType.SHOW_PARAMETER_PANEL;
                    break;

                case TreeContextMenuCommand.DELETENODE:
                    deleteNodeEvent(this, item);
                    break;
                case TreeContextMenuCommand.EDIT:
                    editCalculatorRuleEvent(this, item);
                    break;
            }
        }

        // 转换为静态
        private void convertToStatic(AsyncTreeNode node)
        {
            // The event is raised before the node is removed, so handlers still see it in the tree
            // with its Parent set.
            if (ConvertToStaticEvent != null)
            {
                this.ConvertToStaticEvent(this, new AsyncTreeNodeEventArgs(node));
            }

            // 移除节点
            AsyncTreeNode parent = (AsyncTreeNode)node.Parent;
            // A top-level node has no Parent and lives in treeView.Nodes, so it is removed from
            // there.
            if (parent != null)
                parent.Nodes.Remove(node);
            else
                treeView.Nodes.Remove(node);
        }

        protected override void doOnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            base.doOnMouseClick(sender, e);
            if (e.Button == MouseButtons.Left)
            {
                // Uses the clicked node from the event arguments, not SelectedNode, so the event
                // carries the node under the click.
                selectReportEvent(this, (AsyncTreeNode)e.Node);
            }
        }

        /// <summary>
        /// Scans only the second level of the tree, the children of top-level nodes, and copies the
        /// Rule onto every child whose NodeId matches. Top-level and deeper nodes are not checked,
        /// and Equals throws if a child's NodeId is null.
        /// </summary>
        public void updateCalculatorRule(AsyncTreeNode node)
        {
            for (int i = 0; i < treeView.Nodes.Count; i++)
            {
                AsyncTreeNode item = (AsyncTreeNode)treeView.Nodes[i];

                for (int j = 0; j < item.Nodes.Count; j++)
                {
                    AsyncTreeNode child = (AsyncTreeNode)item.Nodes[j];
                    if (child.NodeId.Equals(node.NodeId))
                    {
                        child.Rule = node.Rule;
                    }
                }
            }
        }
    }
}
