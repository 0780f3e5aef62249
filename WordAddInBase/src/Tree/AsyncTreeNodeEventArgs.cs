/*
 * Event data holding a list of AsyncTreeNode objects. The list starts empty, holds a single node,
 * or holds copies of every item from a sequence. Each constructor builds its own new list, so
 * later changes to the source sequence do not alter Nodes, though the nodes themselves are shared.
 */
using System;
using System.Collections.Generic;

namespace WordAddInBase.Tree
{
    /// <summary>
    /// 异步树节点事件参数
    /// </summary>
    public class AsyncTreeNodeEventArgs : EventArgs
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public AsyncTreeNodeEventArgs()
        {
            this.Nodes = new List<AsyncTreeNode>();
        }


        public AsyncTreeNodeEventArgs(AsyncTreeNode node)
        {
            this.Nodes = new List<AsyncTreeNode>();
            this.Nodes.Add(node);
        }

        public AsyncTreeNodeEventArgs(IEnumerable<AsyncTreeNode> nodes)
        {
            this.Nodes = new List<AsyncTreeNode>();
            // A null sequence throws here, while a null node passed to the single-node constructor
            // is stored as a null entry.
            foreach (AsyncTreeNode node in nodes)
            {
                this.Nodes.Add(node);
            }
        }

        /// <summary>
        /// 节点
        /// </summary>
        public List<AsyncTreeNode> Nodes { get; protected set; }
    }
}
