/*
 * Wraps a Parameter so it is shown by its alias, which ToString returns; the object stays
 * reachable through Param.
 */
using System.Windows.Forms;
using Talsarix.WebClient;

namespace WordAddInBase.Tree
{
    /// <summary>
    /// 包含参数信息的节点定义
    /// </summary>
    public class ParamValue
    {
        public Parameter Param;

        public ParamValue(Parameter p)
        {
            this.Param = p;
        }
        public override string ToString()
        {
            return Param.alias;
        }
    }
}
