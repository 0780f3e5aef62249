/*
 * Carries the one node a drop-down tree event concerns, fixed when the arguments are built.
 */
using System;

namespace WordAddInBase.ParameterPanel.CustomComponent
{
    /// <summary>
    /// 下拉树节点事件的参数
    /// </summary>
    public class ComboTreeNodeEventArgs : EventArgs
    {
        public ComboTreeNodeEventArgs(ComboTreeNode node)
        {
            Node = node;
        }

        public ComboTreeNode Node { get; private set; }
    }
}
