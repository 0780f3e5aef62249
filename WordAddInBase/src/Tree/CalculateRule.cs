/*
 * Holds one calculation rule: either a grid rule that addresses a row and a column, or a parameter
 * rule that names a parameter. The type field records which kind the chosen constructor built.
 * AsyncTreeNode creates rules through these constructors when reading XML or JSON, and copies them
 * field by field in Clone. All fields are public, so callers may change type and its matching
 * fields independently.
 */
using Talsarix.WebClient;

namespace WordAddInBase.Tree
{
    /// <summary>
    /// 计算规则
    /// </summary>
    public class CalculateRule
    {
        /// <summary>
        /// 行、列、页
        /// </summary>
        public int rowIndex;
        public int columnIndex;
        /// <summary>
        /// No constructor sets pageIndex, so it stays 0 unless a caller assigns it.
        /// </summary>
        public int pageIndex;

        /// <summary>
        /// 计算规则的类型
        /// </summary>
        public CalculateRuleType type;

        /// <summary>
        /// 参数名
        /// </summary>
        public string parameterName;

        /// <summary>
        /// 计算规则名
        /// </summary>
        public string name;

        /// <summary>
        /// 计算规则描述
        /// </summary>
        public string desc;

        /// <summary>
        /// 计算规则要设置的参数
        /// </summary>
        public Parameter param;

        /// <summary>
        /// Leaves type at its enum default and every other field at 0 or null; AsyncTreeNode.Clone
        /// uses this constructor and then assigns the fields itself.
        /// </summary>
        public CalculateRule()
        {

        }

        /// <summary>
        /// 参数、规则初始化
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public CalculateRule(int row, int column)
        {
            this.rowIndex = row;
            this.columnIndex = column;
            // name and desc stay null; use the four-argument overload to set them.
            this.type = CalculateRuleType.GRID;
        }

        public CalculateRule(string ruleName, string ruleDesc, int row, int column)
        {
            this.rowIndex = row;
            this.columnIndex = column;
            this.type = CalculateRuleType.GRID;
            this.name = ruleName;
            this.desc = ruleDesc;
        }

        public CalculateRule(string ruleName, string ruleDesc, string paramName)
        {
            this.name = ruleName;
            this.desc = ruleDesc;
            // rowIndex and columnIndex stay 0 for parameter rules.
            this.type = CalculateRuleType.PARAMETER;
            this.parameterName = paramName;
        }
        /// <summary>
        /// 参数别名
        /// </summary>
        public string parameterAlias;
        /// <summary>
        ///参数
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="paramAlias"></param>
        public CalculateRule(string paramName, string paramAlias)
        {
            // Sets parameterAlias but leaves name and desc null, unlike the three-argument
            // parameter constructor.
            this.parameterAlias = paramAlias;
            this.type = CalculateRuleType.PARAMETER;
            this.parameterName = paramName;
        }

    }
}
