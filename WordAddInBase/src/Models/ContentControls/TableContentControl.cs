/*
 * Describes a grid display content control and records how many header rows its table has.
 */
using WordAddInBase.Tree;

namespace WordAddInBase.Models.ContentControls
{
    public class TableContentControl : ContentControlNode
    {
        public int HeadRowNum { get; set; }
        public TableContentControl()
        {
        }

        public TableContentControl(OperationContex ctx)
            : base(ctx)
        {
            NodeId = "grid";
            // Without a DataTable the count falls back to 0. For example, a HeadRowCount of 2
            // gives a HeadRowNum of 2.
            HeadRowNum = ctx.DataTable != null ? ctx.DataTable.HeadRowCount : 0;
            DisplayType = ReportDisplayType.GRID.ToString();
        }

        public TableContentControl(AsyncTreeNode node) : base(node)
        {
            NodeId = "grid";
            // This reads the node's stored count directly, without the DataTable fallback.
            HeadRowNum = node.HeadRowNum;
            DisplayType = ReportDisplayType.GRID.ToString();
        }
    }
}
