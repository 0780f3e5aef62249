/*
 * Describes an Excel chart content control under the "grid" node. It keeps the chart's field
 * names, taken from the context or from an AsyncTreeNode.
 */
using WordAddInBase.Tree;
namespace WordAddInBase.Models.ContentControls
{
    public class ChartContentControl : ContentControlNode
    {
        public string[] ChartFields { get; set; }
        public ChartContentControl()
        {
        }

        public ChartContentControl(OperationContex ctx)
            : base(ctx)
        {
            // Chart fields come from the context's RefreshNode, whereas the rule-based controls
            // read ResNode.
            ChartFields = ctx.RefreshNode.ChartFields;
            NodeId = "grid";
            DisplayType = ReportDisplayType.EXCEL_CHART.ToString();
        }

        public ChartContentControl(AsyncTreeNode node) : base(node)
        {
            ChartFields = node.ChartFields;
            NodeId = "grid";
            DisplayType = ReportDisplayType.EXCEL_CHART.ToString();
        }
    }
}
