/*
 * Describes an image content control under the "Dashboard" node. It keeps the ChartInfo taken from
 * ChartIndex on the context or on the tree node.
 */
using WordAddInBase.Tree;

namespace WordAddInBase.Models.ContentControls
{
    public class ImageContentControl : ContentControlNode
    {
        public ChartInfo Chart { get; set; }

        public ImageContentControl()
        {
        }

        public ImageContentControl(OperationContex ctx)
            : base(ctx)
        {
            Chart = ctx.ChartIndex;
            // Image controls use "Dashboard", whereas table, chart and cell controls use "grid".
            NodeId = "Dashboard";
            DisplayType = ReportDisplayType.IMAGE.ToString();
        }

        public ImageContentControl(AsyncTreeNode node)
            : base(node)
        {
            Chart = node.ChartIndex;
            NodeId = "Dashboard";
            DisplayType = ReportDisplayType.IMAGE.ToString();
        }
    }
}
