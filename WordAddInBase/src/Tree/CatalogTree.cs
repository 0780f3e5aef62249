/*
 * Base class that drives a WinForms TreeView of AsyncTreeNode items. It routes TreeView and
 * context-menu events to virtual doOn methods, filters server elements by type, looks up icons by
 * key, and converts the node tree to and from XML. The constructor wires events at once, but
 * addInStatus stays null until initTree runs, and server image downloads and ReviewReport need it.
 * Subclasses load children lazily by overriding initChildren, which the BeforeExpand handler
 * calls, and fill the menu through initTreeContextMenu and resetTreeContextMenu.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.IO;
using Talsarix.WebClient;
using Talsarix.WebClient.Http;

namespace WordAddInBase.Tree
{
    public class CatalogTree
    {
        protected WebConnect addInStatus;
        protected TreeView treeView;
        protected ContextMenuStrip contextMenuStrip;
        /// <summary>
        /// Read by isTypeMatch only when filterTypes is null.
        /// </summary>
        protected CatalogElementType[] denyTypes;
        protected CatalogElementType[] filterTypes;


        /// <summary>
        /// The virtual initTreeContextMenu runs before the subclass constructor body, so values
        /// that body assigns, such as SelectDocTree's filterTypes, are not yet set.
        /// clearTreeContextMenu then hides every item it added.
        /// </summary>
        public CatalogTree(TreeView treeView)
        {
            this.treeView = treeView;
            this.treeView.ItemHeight = 20;
            contextMenuStrip = new ContextMenuStrip(new System.ComponentModel.Container());
            this.treeView.ContextMenuStrip = contextMenuStrip;
            this.initTreeContextMenu();
            this.clearTreeContextMenu();
            this.addEventHandler();
        }

        public void addNodeToRoot(AsyncTreeNode node)
        {
            treeView.Nodes.Add(node);
        }

        /// <summary>
        /// Serializes every node under an element named rootName, after an XML declaration, and
        /// returns the markup as a string.
        /// </summary>
        public string changeTreeToXML(string rootName)
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlNode xmlnode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xmlDoc.AppendChild(xmlnode);

            XmlElement xmlElement = xmlDoc.CreateElement("", rootName, "");

            xmlDoc.AppendChild(xmlElement);

            this.treeNode2Xml(treeView.Nodes, xmlElement);

            return xmlDoc.InnerXml;
        }

        public void clearAllNodes()
        {
            treeView.Nodes.Clear();
        }

        /// <summary>
        /// Rebuilds the tree from the children of the document element, whatever that element is
        /// named. A null document only empties the tree. BeginUpdate and EndUpdate stop the
        /// TreeView from redrawing once per added node.
        /// </summary>
        public void FromXml(XmlDocument doc)
        {
            if (doc != null)
            {
                treeView.BeginUpdate();
                treeView.Nodes.Clear();
                this.xmlNode2TreeNode(doc.DocumentElement.ChildNodes, treeView.Nodes);

                treeView.EndUpdate();
            }
            else
            {
                treeView.Nodes.Clear();
            }
        }

        /// <summary>
        /// 获取根节点下的子节点
        /// </summary>
        /// <returns></returns>
        public List<AsyncTreeNode> getRootChildren()
        {
            // A new list, so later changes to the roots don't show in it. Each root is cast to
            // AsyncTreeNode.
            List<AsyncTreeNode> childrenNodes = new List<AsyncTreeNode>();
            for (int i = 0; i < treeView.Nodes.Count; i++)
            {
                childrenNodes.Add((AsyncTreeNode)treeView.Nodes[i]);
            }
            return childrenNodes;
        }

        public virtual void initTree(WebConnect status, Object[] args)
        {
            this.addInStatus = status;
        }

        /// <summary>
        /// 根据名称选中node
        /// </summary>
        /// <param name="nodeName"></param>
        public void selectNodeByName(string nodeName)
        {
            // Searches only the direct children of each root and stops at the first whose
            // BookmarkName equals nodeName. It expands that node's parent and selects it, and does
            // nothing when there is no match.
            foreach (AsyncTreeNode node in treeView.Nodes)
            {
                bool found = false;
                foreach (AsyncTreeNode childNode in node.Nodes)
                {
                    if (childNode.BookmarkName.Equals(nodeName))
                    {
                        node.Expand();
                        treeView.SelectedNode = childNode;
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same node format as changeTreeToXML under a fixed Tree root, which is the shape
        /// FromXml reads back.
        /// </summary>
        public XmlDocument ToXml()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Tree></Tree>");
            this.treeNode2Xml(treeView.Nodes, doc.DocumentElement);

            return doc;
        }

        /// <summary>
        /// Items are hidden, not removed, so each popup starts with nothing visible until
        /// resetTreeContextMenu shows the ones for the clicked node.
        /// </summary>
        protected virtual void clearTreeContextMenu()
        {
            foreach (ToolStripItem item in contextMenuStrip.Items)
            {
                item.Visible = false;
            }
        }

        protected ToolStripItem createMenuItem(TreeContextMenuCommand cmd, string text, string tipText)
        {
            ToolStripItem result = new ToolStripMenuItem();
            // The enum name becomes the item's Name, the key that getContextMenuItemByKey and the
            // setContextMenuItem methods look up.
            result.Name = cmd.ToString();
            result.Text = text;
            result.ToolTipText = tipText;
            return result;
        }

        protected ToolStripItem createMenuSeparator(string key)
        {
            ToolStripItem result = new ToolStripSeparator();
            // The key is stored in Text, not Name, so a lookup by key does not find the separator.
            result.Text = key;
            return result;
        }

        protected virtual void doOnAfterSelect(Object sender, TreeViewEventArgs e)
        {

        }

        protected virtual void doOnBeforeExpand(Object sender, TreeViewCancelEventArgs e)
        {
            // Expanding a node first lets the subclass fill its children through initChildren.
            AsyncTreeNode node = (AsyncTreeNode)e.Node;
            this.initChildren(node);
        }

        protected virtual void doOnContextMenuClose(Object sender, ToolStripDropDownClosedEventArgs e)
        {
            this.clearTreeContextMenu();
        }

        protected virtual void doOnItemClicked(Object sender, ToolStripItemClickedEventArgs e)
        {

        }

        protected virtual void doOnItemDrag(Object sender, ItemDragEventArgs e)
        {
        }

        protected virtual void doOnMouseClick(Object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                this.doOnPopupMenu(sender, e);
            }
        }

        protected virtual void doOnMouseDown(Object sender, MouseEventArgs e)
        {
        }

        protected virtual void doOnMouseMove(object sender, MouseEventArgs e)
        {
        }

        protected virtual void doOnMouseUp(Object sender, MouseEventArgs e)
        {
        }

        protected virtual void doOnNodeMouseClick(Object sender, TreeNodeMouseClickEventArgs e)
        {
        }

        protected virtual void doOnNodeMouseDoubleClick(Object sender, TreeNodeMouseClickEventArgs e)
        {
        }

        /// <summary>
        /// A right click on empty space leaves every item hidden. On a node it first selects the
        /// node, which raises AfterSelect if the selection changes, and then lets
        /// resetTreeContextMenu pick the items.
        /// </summary>
        protected virtual void doOnPopupMenu(Object sender, MouseEventArgs e)
        {
            this.clearTreeContextMenu();
            Point p = new Point(e.X, e.Y);
            TreeNode node = this.treeView.GetNodeAt(p);
            if (node == null)
            {
                return;
            }
            treeView.SelectedNode = node;
            this.resetTreeContextMenu(node);
        }

        /// <summary>
        /// Matches on item Name and returns null rather than throwing when no item has the key.
        /// </summary>
        protected ToolStripItem getContextMenuItemByKey(String key)
        {
            int index = contextMenuStrip.Items.IndexOfKey(key);
            if (index >= 0)
            {
                return contextMenuStrip.Items[index];
            }
            return null;
        }

        /// <summary>
        /// Appends imagePath to the server URL and returns a Bitmap copy of the download. It
        /// returns null if the download or decoding fails, because every exception is swallowed.
        /// </summary>
        protected Image getImageFromServer(String imagePath)
        {
            String serverUrl = addInStatus.getServerInfo().serverURL;

            MemoryStream ms = new MemoryStream();
            Image result = null;
            try
            {
                RemoteInvoker.getBOFResource(serverUrl + imagePath, ms, null);
                using (Image image = Image.FromStream(ms))
                    result = new Bitmap(image);
            }
            catch
            {
            }
            finally
            {
                // The stream is closed only after the image read from it has been copied.
                ms.Close();
            }
            return result;
        }

        /// <summary>
        /// Tries the key as given, then with ".png" appended, and otherwise falls back to index 0.
        /// For example, "BI_REPORT" matches a key of "BI_REPORT" or "BI_REPORT.png".
        /// </summary>
        protected int getImageIndex(string nodeType)
        {
            int startIndex = treeView.ImageList.Images.IndexOfKey(nodeType);
            if (startIndex < 0){
                startIndex = treeView.ImageList.Images.IndexOfKey(nodeType + ".png");
            }

            if (startIndex < 0)
            {
                startIndex = 0;
            }
            return startIndex;
        }

        protected virtual void initChildren(AsyncTreeNode node)
        {
        }

        protected virtual void initTreeContextMenu()
        {
        }

        /// <summary>
        /// A non-null filterTypes acts as an allow list and wins even when denyTypes is also set.
        /// denyTypes acts as a block list, and with neither set everything matches. The enum name
        /// is compared with node.type, so CatalogElementType.BI_REPORT matches the string
        /// "BI_REPORT".
        /// </summary>
        protected virtual bool isTypeMatch(ICatalogElement node)
        {
            if (filterTypes != null)
            {
                foreach (CatalogElementType type in filterTypes)
                {
                    if (type.ToString() == node.type)
                    {
                        return true;
                    }
                }
                return false;
            }
            else if (denyTypes != null)
            {
                foreach (CatalogElementType type in denyTypes)
                {
                    if (type.ToString() == node.type)
                    {
                        return false;
                    }
                }
                return true;
            }
            return true;
        }

        protected virtual void resetTreeContextMenu(TreeNode node)
        {
        }

        protected void ReviewReport(string nodeId)
        {
            addInStatus.NavigateResource(nodeId);
        }

        /// <summary>
        /// Does nothing when no menu item has the command's name.
        /// </summary>
        protected void setContextMenuItemImage(TreeContextMenuCommand cmd, Image image)
        {
            ToolStripItem item = getContextMenuItemByKey(cmd.ToString());
            if (item != null)
            {
                item.Image = image;
            }
        }

        protected void setContextMenuItemVisible(TreeContextMenuCommand cmd, bool visible)
        {
            setContextMenuItemVisible(cmd.ToString(), visible);
        }

        protected void setContextMenuItemVisible(String key, Boolean visible)
        {
            ToolStripItem item = getContextMenuItemByKey(key);
            if (item != null)
            {
                item.Visible = visible;
            }
        }

        protected virtual void xmlNode2TreeNode(XmlNodeList xmlNodes, TreeNodeCollection nodes)
        {
            this.xmlNode2TreeNode(xmlNodes, nodes, false);
        }

        /// <summary>
        /// Only elements named Node become tree nodes. Each one is filled by ReadFromXml and built
        /// with its children before being added. Other elements, text and comments are skipped
        /// along with everything beneath them.
        /// </summary>
        protected virtual void xmlNode2TreeNode(XmlNodeList xmlNodes, TreeNodeCollection nodes, Boolean showCheckBox)
        {


            foreach (XmlNode child in xmlNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    if (child.Name != "Node")
                    {
                        continue;
                    }
                    AsyncTreeNode node = new AsyncTreeNode();
                    node.ReadFromXml((XmlElement)child);
                    if (child.HasChildNodes)
                    {
                        this.xmlNode2TreeNode(child.ChildNodes, node.Nodes, showCheckBox);
                    }
                    nodes.Add(node);
                }
            }
        }

        /// <summary>
        /// 添加事件处理器
        /// </summary>
        private void addEventHandler()
        {
            // Every handler is a virtual doOn method, so subclasses change behaviour by overriding
            // instead of subscribing.
            treeView.MouseMove += doOnMouseMove;
            treeView.MouseUp += doOnMouseUp;
            treeView.LostFocus += doLostFocus;
            treeView.MouseDown += doOnMouseDown;
            treeView.MouseClick += doOnMouseClick;
            treeView.NodeMouseDoubleClick += doOnNodeMouseDoubleClick;
            treeView.NodeMouseClick += doOnNodeMouseClick;
            treeView.BeforeExpand += doOnBeforeExpand;
            treeView.AfterSelect += doOnAfterSelect;
            treeView.ItemDrag += doOnItemDrag;
            contextMenuStrip.ItemClicked += doOnItemClicked;
            contextMenuStrip.Closed += doOnContextMenuClose;
        }

        private void doLostFocus(Object sender, EventArgs e)
        {
            contextMenuStrip.Close();
        }

        /// <summary>
        /// Writes each node through WriteToXml as a Node element and nests its children inside it,
        /// depth first. Each node is cast to AsyncTreeNode.
        /// </summary>
        private void treeNode2Xml(TreeNodeCollection treeNodes, XmlNode xmlNode)
        {
            foreach (TreeNode child in treeNodes)
            {
                AsyncTreeNode node = (AsyncTreeNode)child;
                XmlElement nodeXml = xmlNode.OwnerDocument.CreateElement("Node");
                node.WriteToXml(nodeXml);
                xmlNode.AppendChild(nodeXml);
                if (child.Nodes.Count > 0)
                {
                    this.treeNode2Xml(child.Nodes, nodeXml);
                }
            }
        }
    }
}
