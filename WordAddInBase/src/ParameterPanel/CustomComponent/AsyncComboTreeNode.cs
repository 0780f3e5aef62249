using Talsarix.WebClient;

namespace WordAddInBase.ParameterPanel.CustomComponent
{
    /// <summary>
    /// 按需加载子节点的下拉树节点。未加载时带一个空的占位子节点，
    /// 展开时（hasFetch 为 false）由 BeforeExpand 的处理换成服务器返回的子节点。
    /// </summary>
    public class AsyncComboTreeNode : ComboTreeNode
    {
        public AsyncComboTreeNode()
        {
        }

        public AsyncComboTreeNode(string text) : base(text)
        {
        }

        /// <summary>
        /// 节点的值（参数值）
        /// </summary>
        public string NodeId { get; set; }

        /// <summary>
        /// 节点的显示值
        /// </summary>
        public string NodeAlias { get; set; }

        /// <summary>
        /// 节点类型：MEMBER、LEVEL、HIERARCHY
        /// </summary>
        public string NodeType { get; set; }

        public string NodeDesc { get; set; }

        /// <summary>
        /// 子节点是否已经加载
        /// </summary>
        public bool hasFetch;

        /// <summary>
        /// OLAP 参数的层次 id
        /// </summary>
        public string hierId;

        /// <summary>
        /// 节点所属的参数
        /// </summary>
        public Parameter param;

        public string bookmarkName;
    }
}
