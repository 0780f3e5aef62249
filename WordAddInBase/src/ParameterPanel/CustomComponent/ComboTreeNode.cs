/*
 * Holds the data for a drop-down tree. Each node carries text, a name, an expanded flag and a
 * check state, and owns a collection of child nodes. A collection is owned either by the box
 * itself (for root nodes) or by a node, and a node finds its box by climbing through its
 * collection and each owner above it. Text and check changes, adds and clears are reported to the
 * box through OnNodeChanged, OnNodesChanged and OnNodeRemoved; while a node is detached nothing is
 * reported. When the box cascades checks, a change is pushed down to every descendant and then
 * recomputed up the parent chain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WordAddInBase.ParameterPanel.CustomComponent
{
    /// <summary>
    /// 下拉树的节点。节点只保存数据，显示由所属的 ComboTreeBox 在下拉时生成。
    /// </summary>
    public class ComboTreeNode
    {
        private string _text = string.Empty;
        private CheckState _checkState = CheckState.Unchecked;

        public ComboTreeNode()
        {
            // Every node builds its own child collection, so Nodes is never null, and that
            // collection's owner is this node, which is how children get their Parent and their
            // box.
            Nodes = new ComboTreeNodeCollection(this);
        }

        public ComboTreeNode(string text) : this()
        {
            _text = text;
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // A detached node has no box, so the change goes unreported.
                OnChanged();
            }
        }

        public string Name { get; set; }

        public ComboTreeNodeCollection Nodes { get; private set; }

        internal ComboTreeNode Parent { get; set; }

        /// <summary>
        /// 是否展开。只有展开节点的子节点算作可见节点。
        /// </summary>
        internal bool Expanded { get; set; }

        /// <summary>
        /// Set by ComboTreeNodeCollection.Add and cleared by Clear; it is the only link from a node
        /// to its box.
        /// </summary>
        internal ComboTreeNodeCollection Collection { get; set; }

        /// <summary>
        /// 节点所在的下拉树；尚未加入下拉树时为 null。
        /// </summary>
        internal ComboTreeBox ComboTreeBox
        {
            get { return Collection == null ? null : Collection.Box; }
        }

        public bool Checked
        {
            get { return _checkState == CheckState.Checked; }
            set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
        }

        /// <summary>
        /// 勾选状态。下拉树的 CascadeCheckState 为 true 时，勾选会传给所有子节点，
        /// 父节点随子节点变为勾选、不勾选或部分勾选。
        /// </summary>
        public CheckState CheckState
        {
            get { return _checkState; }
            set
            {
                // Leaving on an equal value skips both the cascade and the change notification.
                if (_checkState == value)
                {
                    return;
                }
                _checkState = value;
                ComboTreeBox box = ComboTreeBox;
                // Indeterminate is only stored, never cascaded, because it just describes a mix of
                // children; cascading also needs the node to be inside a box.
                if (box != null && box.CascadeCheckState && value != CheckState.Indeterminate)
                {
                    foreach (ComboTreeNode child in Nodes)
                    {
                        // Children go through SetStateDown rather than the setter, so they neither
                        // recompute ancestors again nor raise their own notifications; only this
                        // node reports.
                        child.SetStateDown(value);
                    }
                    if (Parent != null)
                    {
                        // Example: with two unchecked siblings, checking one makes the parent
                        // Indeterminate and checking the second makes it Checked.
                        Parent.UpdateStateFromChildren();
                    }
                }
                OnChanged();
            }
        }

        /// <summary>
        /// Sets this node and all its descendants directly, with no equality check and no
        /// notifications.
        /// </summary>
        internal void SetStateDown(CheckState state)
        {
            _checkState = state;
            foreach (ComboTreeNode child in Nodes)
            {
                child.SetStateDown(state);
            }
        }

        /// <summary>
        /// Recomputes from direct children only, then repeats for each ancestor up to the root.
        /// Indeterminate children count as neither, so one of them makes the result Indeterminate;
        /// e.g. 3 children with 2 checked and 1 unchecked gives counts 2 and 1, neither equals 3,
        /// so Indeterminate.
        /// </summary>
        private void UpdateStateFromChildren()
        {
            int checkedCount = 0;
            int uncheckedCount = 0;
            foreach (ComboTreeNode child in Nodes)
            {
                if (child.CheckState == CheckState.Checked)
                    checkedCount++;
                else if (child.CheckState == CheckState.Unchecked)
                    uncheckedCount++;
            }
            // With no children both counts are zero and equal Count, so the first branch wins and
            // the node becomes Checked.
            if (checkedCount == Nodes.Count)
                _checkState = CheckState.Checked;
            else if (uncheckedCount == Nodes.Count)
                _checkState = CheckState.Unchecked;
            else
                _checkState = CheckState.Indeterminate;
            if (Parent != null)
            {
                Parent.UpdateStateFromChildren();
            }
        }

        private void OnChanged()
        {
            ComboTreeBox box = ComboTreeBox;
            if (box != null)
            {
                box.OnNodeChanged(this);
            }
        }

        public override string ToString()
        {
            return _text;
        }
    }

    /// <summary>
    /// 下拉树的节点集合，属于下拉树本身（根节点）或某个节点（子节点）。
    /// </summary>
    public class ComboTreeNodeCollection : IEnumerable<ComboTreeNode>
    {
        private readonly List<ComboTreeNode> _list = new List<ComboTreeNode>();
        private readonly ComboTreeNode _owner;
        private readonly ComboTreeBox _box;

        internal ComboTreeNodeCollection(ComboTreeNode owner)
        {
            _owner = owner;
        }

        internal ComboTreeNodeCollection(ComboTreeBox box)
        {
            _box = box;
        }

        /// <summary>
        /// A root collection holds the box directly; a child collection asks its owner, which asks
        /// its own collection, so every lookup climbs to the root and gives null for a detached
        /// subtree.
        /// </summary>
        internal ComboTreeBox Box
        {
            get
            {
                if (_box != null)
                    return _box;
                return _owner == null ? null : _owner.ComboTreeBox;
            }
        }

        public ComboTreeNode this[int index]
        {
            get { return _list[index]; }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public void Add(ComboTreeNode item)
        {
            // For root nodes _owner is null, so their Parent is null.
            item.Parent = _owner;
            item.Collection = this;
            // Children loaded under a checked node come in checked when checks cascade.
            ComboTreeBox box = Box;
            if (_owner != null && box != null && box.CascadeCheckState && _owner.CheckState == CheckState.Checked)
            {
                item.SetStateDown(CheckState.Checked);
            }
            _list.Add(item);
            // The box is told which owner's children changed (null for roots), not which item was
            // added.
            OnChanged();
        }

        public void Clear()
        {
            // The box is read once, before any links are cleared.
            ComboTreeBox box = Box;
            foreach (ComboTreeNode node in _list)
            {
                if (box != null)
                {
                    // Each node is reported as removed while it still points at this collection,
                    // before being detached.
                    box.OnNodeRemoved(node);
                }
                node.Parent = null;
                node.Collection = null;
            }
            _list.Clear();
            // A single notification covers the whole clear.
            OnChanged();
        }

        public IEnumerator<ComboTreeNode> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        private void OnChanged()
        {
            ComboTreeBox box = Box;
            if (box != null)
            {
                box.OnNodesChanged(_owner);
            }
        }
    }
}
