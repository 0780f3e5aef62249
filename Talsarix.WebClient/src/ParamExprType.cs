namespace Talsarix.WebClient
{
    /// <summary>
    /// Kind of expression behind a parameter's default, root or standby value.
    /// </summary>
    public enum ParamExprType
    {
        SQL,
        OBJECT,
        CONSTLIST,
        FUNC,
        MDX,
        MEMBERTREE,
        /// <summary>
        /// Expression kinds as the parameter panel names them; Func is distinct from FUNC.
        /// </summary>
        Specified_Value,
        Method,
        Func
    }
}
