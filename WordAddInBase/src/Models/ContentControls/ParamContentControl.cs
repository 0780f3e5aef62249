/*
 * Describes a calculation-rule content control bound to a named parameter. It copies the rule type
 * as a string and the parameter name, from the context's ResNode or the given tree node, under the
 * "param" node id.
 */
using WordAddInBase.Tree;

namespace WordAddInBase.Models.ContentControls
{
    public class ParamContentControl : ContentControlNode
    {
        public string RuleType { get; set; }
        public string RuleParameterName { get; set; }

        public ParamContentControl()
        {
        }
        public ParamContentControl(OperationContex ctx)
            : base(ctx)
        {
            NodeId = "param";
            // This shares the CALCULATE_RULE display type with CellContentControl. It differs by
            // NodeId "param" and by storing a parameter name instead of row and column.
            DisplayType = ReportDisplayType.CALCULATE_RULE.ToString();

            RuleType = ctx.ResNode.Rule.type.ToString();
            // The name is copied as is, so a null name stays null.
            RuleParameterName = ctx.ResNode.Rule.parameterName;
        }
        public ParamContentControl(AsyncTreeNode node) : base(node)
        {
            NodeId = "param";
            DisplayType = ReportDisplayType.CALCULATE_RULE.ToString();

            RuleType = node.Rule.type.ToString();
            RuleParameterName = node.Rule.parameterName;
        }
    }
}
