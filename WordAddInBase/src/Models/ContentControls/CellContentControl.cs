/*
 * Describes a calculation-rule content control for a grid cell. Both building constructors copy
 * the rule's type, row and column as strings, taking them from the context's ResNode or from the
 * given AsyncTreeNode. They set NodeId to "grid" and DisplayType to CALCULATE_RULE. The empty
 * constructor leaves every property unset.
 */
using WordAddInBase.Tree;

namespace WordAddInBase.Models.ContentControls
{
    public class CellContentControl : ContentControlNode
    {
        public string RuleType { get; set; }
        public string RuleRow { get; set; }
        public string RuleColumn { get; set; }

        public CellContentControl()
        {
        }

        public CellContentControl(OperationContex ctx)
            : base(ctx)
        {
            NodeId = "grid";
            DisplayType = ReportDisplayType.CALCULATE_RULE.ToString();

            RuleType = ctx.ResNode.Rule.type.ToString();
            // Indices are stored as text, so a rowIndex of 3 becomes "3".
            RuleRow = ctx.ResNode.Rule.rowIndex.ToString();
            RuleColumn = ctx.ResNode.Rule.columnIndex.ToString();
        }

        public CellContentControl(AsyncTreeNode node):base(node)
        {
            NodeId = "grid";
            DisplayType = ReportDisplayType.CALCULATE_RULE.ToString();

            RuleType = node.Rule.type.ToString();
            RuleRow = node.Rule.rowIndex.ToString();
            RuleColumn = node.Rule.columnIndex.ToString();
        }

    }
}
