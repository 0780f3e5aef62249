using WordAddInBase.Tree;

namespace WordAddInBase.Models.ContentControls
{
    /// <summary>
    /// The tree node behind an inserted item and its report (Parent), as kept in the JSON tag of the
    /// item's content control or shape, so that the import tree can be rebuilt from the document.
    /// Counts and flags are kept as text, like the rule fields of the subclasses.
    /// </summary>
    public class ContentControlNode
    {
        public string GUID { get; set; }
        public string NodeId { get; set; }
        public string NodeText { get; set; }
        public string NodeAlias { get; set; }
        public string NodeType { get; set; }
        public string ImportCount { get; set; }
        public string NodeChecked { get; set; }
        public string NodeDesc { get; set; }
        public string SheetName { get; set; }
        public string BookmarkName { get; set; }
        public string DisplayType { get; set; }
        public string RefreshType { get; set; }
        public ContentControlNode Parent { get; set; }

        public ContentControlNode()
        {
        }

        /// <summary>
        /// The item being inserted or refreshed (ControlNode, else RefreshNode) under the report the
        /// context was opened for, with the context's GUID and bookmark name.
        /// </summary>
        public ContentControlNode(OperationContex ctx)
            : this(ctx.ControlNode ?? ctx.RefreshNode, ctx.ResNode, ctx.GUID, ctx.BookmarkName)
        {
        }

        /// <summary>
        /// An item of the import tree under its report node.
        /// </summary>
        public ContentControlNode(AsyncTreeNode node)
            : this(node, node.Parent as AsyncTreeNode, node.GUID, node.BookmarkName)
        {
        }

        private ContentControlNode(AsyncTreeNode node, AsyncTreeNode parent, string guid, string bookmarkName)
        {
            GUID = guid;
            NodeId = node.NodeId;
            NodeText = node.Text;
            NodeAlias = node.NodeAlias;
            NodeType = node.NodeType;
            ImportCount = node.ImportCount.ToString();
            NodeChecked = node.NodeChecked.ToString();
            NodeDesc = node.NodeDesc;
            SheetName = node.SheetName;
            BookmarkName = bookmarkName;
            DisplayType = node.DisplayType.ToString();
            RefreshType = node.RefreshType.ToString();
            if (parent != null)
            {
                Parent = new ContentControlNode(parent, null, parent.GUID, parent.BookmarkName);
            }
        }
    }
}
